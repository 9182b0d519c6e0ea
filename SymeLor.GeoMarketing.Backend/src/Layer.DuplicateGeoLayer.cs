/*
 * Copies one layer into another project and reorders its objects along the way. Live objects are
 * sorted spatially, and their geometry is written into the target in that order. Every per-object
 * block is then rebuilt to follow that same order: pointer list, tiles, keys, sort indices, map
 * anchors, hidden flags, distance matrix, aggregation cells, columns and renderers. The target
 * layer must be created and registered after the header block is written but before the per-object
 * blocks are allocated. If anything fails or is cancelled, the whole new layer hierarchy is
 * removed from the target project again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Compatibility;
using IO = System.IO;

namespace SymeLor.GeoMarketing.Backend
{
	using Interfaces;
    using System.Linq;


    /// <summary>
    /// <para>Representation of a single layer in the project.</para>
    /// <para>A layer typically has a certain geometric description of the object that make up
    /// a map. For example, a layer with polygon geometries of countries of the world, a layer
    /// with point database information markers, or a layers with polyline geographic features
    /// such as rivers.</para>
    /// <para>In addition, a layer has a member column. This is a special textual description for
    /// each object in a layer. For example, in a polygon layer of countries a member column
    /// would contain the position of the object in the layer or the ID used to reference a
    /// country in the world. Every layer must have a member column, which is always present in
    /// the <see cref="Columns"/> collection and thus can be queried from the
    /// <see cref="MemberColumn"/> property. Member columns can be mapped to evaluation data from
    /// a member column of an evaluation data layer.</para>
    /// <para>Further <b>attribute</b> <b>data</b> for objects is loaded from <b>columns</b>.
    /// A column can be a column present in the source database backing a certain
    /// type of map such as the Large Scale Polygons data for districts of Germany, or data mapped
    /// to this layer from an attached evaluation data layer, such as gaining or losing population
    /// values from a demographic layer. The rows in the attribute table correspond to the objects
    /// in this layer.</para>
    /// <para>If an option <see cref="HasQuadkeys"/> in the <see cref="Layer"/> is set,
    /// the structure of the GeoObjects is different. The layer has to be childlayer and the FIRST
    /// childlayer (ChildLayers[0]) must be used to access quadkey informations. The additional field
    /// <see cref="QuadkeyPosition"/> in <see cref="RGX_GeoObjectHeader"/> contains the position in
    /// the byte array of <see cref="Quadkeys"/>.</para>
    /// </summary>
    public partial class Layer : ProjectMember, ILayer
    {
		/// <summary>
		/// Returns the new layer, whose objects are renumbered 0..n-1 in sorted order. When
		/// copiedMemberColumn is null, the geometry, segments and tiles are copied and the layer
		/// goes into a folder. Otherwise the new layer is built on that column with no tiles and no
		/// segment block. The objectOrders dictionary receives this layer's sorted order under Key.
		/// segmentMapping is cleared and refilled here when segments are reordered.
		/// </summary>
		private unsafe Layer DuplicateGeoLayer_Impl(Project newProject, Progress outerProgress, ObjectOrderDictionary objectOrders,
            Column copiedMemberColumn, CachedBTree<SGO_SegmentDescription, long> segmentMapping, bool createNewKey,
			bool temporary)
		{
			string newKey;

			// Reusing _key keeps the same resource key in the target project; otherwise a fresh
			// member key is minted there.
			if (createNewKey)
				newKey = Tools.CreateResourceKey(ProjectResourceType.Layer, newProject.CreateMemberKey());
			else
				newKey = _key;

			// Try to clone as newest file format as possible (so we can guarantee exactly this data and highest compatibility)
			ushort minVersion = GetMinimumVersion(false);
			// The target project is raised to at least the version this layer needs, so the header
			// format chosen below can be stored there.
			newProject.ForceMinimumVersion(minVersion);
			// Version boundary that decides the header format: above it, the header is saved as an
			// XML block; at or below it, as a packed binary block.
			const ushort segmentThreshold = 0xB00;
			// The step count must match the FireStep calls below so the child progress reaches its
			// end: the base steps, one per column, and one per renderer.
			int stepCount = BLOCKCODE_HIDDENOBJECTS;
			
			// Extra steps are counted for the segment block and for the aggregation cell blocks.
			if (_memberColumn == null)
			{
				++stepCount;

				if (Segmented)
					++stepCount;
				else if (IsPointLayerWithCells_Impl)
					stepCount += 3;
			}

			stepCount += _columns.Count;

			if (_defaultRenderer != null)
				++stepCount;
			if (_labelRenderer != null)
				++stepCount;

			Layer targetLayer = null;
			// Child progress of the caller's progress; it is reset in the finally block and marked
			// last only on failure.
			Progress outP = outerProgress.CreateChild("Progress_ReorgLayer", 0, stepCount);
			outP.IsLast = false;
			outP.SetFormatArgs(_name);
            var newProgress = _project.Backend.CreateProgress(outP);
            newProgress.FireStart();
            int step = 0;

			try
			{
				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// Sizes the binary header in the same order it is written below: allocation data,
				// layer description, columns, quickinfo, then both renderers.
				long headerSize = sizeof(RGX_LayerAllocationData) + sizeof(RGX_LayerVariableDescription);
				foreach (Column column in _columns)
					headerSize += column.SpaceNeeded();
				QuickinfoLine[] quickinfo = _defaultQuickinfo;
				// Leading int that holds the quickinfo line count.
				headerSize += (int)sizeof(int);
				for (int i = 0; i < quickinfo.Length; i++)
				{
					// Each quickinfo line takes two shorts and two ints plus its UTF-8 text. For
					// example, one line with Prefix "ab" and no suffix adds 12 + 2 = 14 bytes
					// after the 4-byte count.
					headerSize += (int)2 * sizeof(short) + (int)2 * sizeof(int);
					if (quickinfo[i].Prefix != null)
						headerSize += System.Text.Encoding.UTF8.GetByteCount(quickinfo[i].Prefix);
					if (quickinfo[i].Suffix != null)
						headerSize += System.Text.Encoding.UTF8.GetByteCount(quickinfo[i].Suffix);
				}
				// Space for the two short-type/int-size pairs written when a renderer is absent.
				headerSize += 2 * ((int)sizeof(short) + (int)sizeof(int));
				object data = null;
				object sData = null;
				if (_defaultRenderer != null)
				{
					// The exported renderer data is kept in data/sData, because it is reused for
					// the XML header, SaveTo and DuplicateBlocks.
					_defaultRenderer.ExportResources(null, null, out data, null);
					headerSize += _defaultRenderer.GetDataSize(data);
				}
				if (_labelRenderer != null)
				{
					_labelRenderer.ExportResources(null, null, out sData, null);
					headerSize += _labelRenderer.GetDataSize(sData);
				}

				// Sort object order by the Hilbert code of the bounding box
				// of the objects to get a spatially sorted access to the objects.
				IList<ImportObjectDescription> objectOrder;
				long objectSpace = 0;
				ImportObjectDescription temp;
				using (CachedList<ImportObjectDescription> Sortable = new CachedList<ImportObjectDescription>(Backend.CacheManager, new ComparerFromComparison<ImportObjectDescription>(ImportObjectDescription.Compare)))
				{
					// Deleted or grouped objects are left out, so the copy holds only live
					// objects. ObjectIndex keeps the source unsorted index, and TemplateOffset
					// holds the object's byte size until RgpOffset is assigned.
					for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
					{
						temp = new ImportObjectDescription();
						if (IsDeletedOrGrouped_Impl(i))
							continue;

						temp.BoundingBox = GetGeoObjectBox_Unsorted_Impl(i);
						temp.HilbertCode = GeometryTools.CalcHilbertCode(temp.BoundingBox.Center);
						temp.ObjectIndex = i;
						temp.TemplateOffset = GetGeoObjectSize_Unsorted_Impl(i);
						Sortable.Add(temp);
						// objectSpace is the total geometry size of the kept objects, which
						// becomes the size of the target geometry block.
						objectSpace += temp.TemplateOffset;
					}
					Sortable.Sort();

					// The sorted list is published to the caller's dictionary, and objectOrder is
					// read back from it.
					objectOrders[Key] = Sortable;
					objectOrder = objectOrders[Key];
				}
				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();

				// RGX_LayerAllocationData is an unmanaged struct, so this is a copy. Changing the
				// offsets below does not alter the source layer.
				RGX_LayerAllocationData allocData = _allocData;

				long headerOffset = -1;
				int segmentCount = 0;
				bool useReorderedSegments = false;

				// Geometry already exists
				if (copiedMemberColumn == null)
				{
					// A non-negative GeoIndexOffset marks that tiles must be built later; the real
					// offset is assigned when the tile block is allocated.
					allocData.GeoIndexOffset = 0;
					useReorderedSegments = true;

					if (Segmented)
					{
						allocData.SegmentDataOffset = BaseLayer.SegmentBlockOffset;
						segmentCount = SegmentPointCount;
						segmentMapping.Clear();

						// If reordering fails, the mapping is emptied, so the segment block and
						// geometry are later copied unchanged.
						if (!ReorderSegments_Impl(objectOrder, segmentMapping, out segmentCount))
							segmentMapping.Clear();
					}
					else if (IsPointLayerWithCells_Impl)
						segmentCount = SegmentPointCount;
					else
						allocData.SegmentDataOffset = -1;
				}
				else
				{
					allocData.GeoIndexOffset = -1;
					allocData.SegmentDataOffset = -1;
				}

				// An empty distance matrix (item count 0) is not carried over.
				if (allocData.DistanceMatrixOffset >= 0)
				{
					int itemCount = _project.ReadInt(allocData.DistanceMatrixOffset, sizeof(RGX_BlockHeader), _key);
					if (itemCount == 0)
						allocData.DistanceMatrixOffset = -1;
				}
				// When the check for -3 reports visible, the hidden-objects block is dropped and
				// no hidden bitmap is written for the target.
				if (allocData.HiddenObjectsOffset >= 0 && IsObjectDefaultVisible_Impl(-3))
				{
					allocData.HiddenObjectsOffset = -1;
				}

				bool newFileFormat = minVersion > segmentThreshold;
				if (newFileFormat)
				{
					XmlDocument doc = CreateXml(false, null, data, sData, allocData, segmentCount, useReorderedSegments, true);
                    headerOffset = newProject.SaveXmlBlock(doc, -1, newKey);
                }
				else
				{
					// compose new header
					RGX_LayerVariableDescription layerDescription = CreateLayerDescription();
					// The block is sized to headerSize plus the block header; any bytes not
					// written are zero-filled at the end.
					headerOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey), headerSize + sizeof(RGX_BlockHeader));
					using (CacheBlockStream stream = new CacheBlockStream(newProject, headerOffset, newKey, false, null))
					using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
					{
						long headerBodyOffset = writer.BaseStream.Position;
						allocData.WriteTo(writer);
						// FLAG_USETILES follows useReorderedSegments, which is true only when
						// geometry is copied.
						if (useReorderedSegments)
							layerDescription.Flags |= FLAG_USETILES;
						else
							layerDescription.Flags &= unchecked((byte)~FLAG_USETILES);
						layerDescription.SegmentPointCount = segmentCount;
						// The physical count is set to the logical count, because the copy
						// contains no deleted or grouped slots.
						layerDescription.PhysicalObjectCount = layerDescription.LogicalObjectCount;
						layerDescription.WriteTo(writer);

						foreach (Column column in _columns)
							column.SaveTo(writer, false);

						// Quickinfo text is stored as an int length followed by UTF-8 bytes; a
						// null prefix or suffix is stored as length 0.
						writer.Write(quickinfo.Length);
						for (int i = 0; i < quickinfo.Length; i++)
						{
							writer.Write(quickinfo[i].ColumnID);
							if (quickinfo[i].Prefix == null)
								writer.Write((int)0);
							else
							{
								byte[] tempData = System.Text.Encoding.UTF8.GetBytes(quickinfo[i].Prefix);
								writer.Write(tempData.Length);
								writer.Write(tempData);
							}

							if (quickinfo[i].Suffix == null)
								writer.Write((int)0);
							else
							{
								byte[] suffixData = System.Text.Encoding.UTF8.GetBytes(quickinfo[i].Suffix);
								writer.Write(suffixData.Length);
								writer.Write(suffixData);
							}
						}
						if (_defaultRenderer != null)
							_defaultRenderer.SaveTo(writer, false, data);
						else
						{
							writer.Write((short)0); // type
							writer.Write(0); // size
						}
						if (_labelRenderer != null)
							_labelRenderer.SaveTo(writer, false, sData);
						else
						{
							writer.Write((short)0); // type
							writer.Write(0); // size
						}
						// Pads up to the precomputed headerSize so the block is filled exactly to
						// the size that was allocated.
						while (writer.BaseStream.Position < headerBodyOffset + headerSize)
							writer.Write((byte)0);
					}
				}

                // All allocations that should be done on the source layer must be
                // done _before_ the creation of the target layer, because the target
                // layer wants to allocate blocks by itself.
                if (copiedMemberColumn == null)
                {
                    // The copy goes into the folder with the same key in the target project, or
                    // into the layer root folder if no such folder exists.
                    var folder = newProject.GetFolder(_parentFolder.Key);
                    if (folder == null)
                        folder = newProject.GetFolder(Tools.CreateRootFolderKey(ProjectResourceType.Layer));

                    targetLayer = new Layer(newProject, Tools.GetIntKey(newKey), _name, folder, Type, headerOffset, newFileFormat);
                }
                else
                {
                    targetLayer = new Layer(Tools.GetIntKey(newKey), _name, copiedMemberColumn, Type, headerOffset, newFileFormat, temporary);
                }

                // The layer must be registered before its blocks are allocated under newKey;
                // LoadExtendedData reads back the header just written.
                newProject.AddMember(targetLayer);
                targetLayer.LoadExtendedData();

                newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();

				// Space for all kept object geometry, with at least 8 bytes so an empty layer
				// still gets a block.
				targetLayer._allocData.GeoDataOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey), Math.Max(8, objectSpace) + sizeof(RGX_BlockHeader));

				// Without a segment mapping, geometry bytes are copied as-is. Source objects that
				// are adjacent and keep their index are merged into one CopyBlockTo run. For
				// example, objects 0, 1 and 2 in place and contiguous become a single copy of
				// their combined size.
				if (segmentMapping.Count == 0)
				{
					long first = -1;
					long segSize = 0;
					long n = 0;
					for (int i = 0; i < objectOrder.Count; ++i)
					{
						temp = objectOrder[i];
						// RgpOffset is the object's start in the target block, relative to the
						// data after the block header; it feeds the pointer list.
						temp.RgpOffset = n + segSize;
						objectOrder[i] = temp;
						// The source pointer list holds one 8-byte offset per unsorted object
						// index.
						long sourcePointerOffset = sizeof(RGX_BlockHeader) + 8 * temp.ObjectIndex;
						long sourceOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset, sourcePointerOffset, _key);
						// The current run is flushed when the next object does not follow it
						// directly in the source or must be renumbered.
						if ((first < 0) || (first + segSize != sourceOffset) || (temp.ObjectIndex != i))
						{
							if (segSize > 0)
							{
								_project.CopyBlockTo(_allocData.GeoDataOffset, first, newProject, targetLayer._allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + n, segSize, false, _key, newKey);
								n += segSize;
							}
							first = sourceOffset;
							segSize = 0;
						}
						if (temp.ObjectIndex == i)
							segSize += temp.TemplateOffset;
						else
						{
							// A renumbered object gets its header rewritten with ObjectIndex set
							// to its new position. Its remaining bytes then start a new run. For
							// example, if slot 1 holds source object 5, the header is written with
							// index 1 and only the body is copied.
							RGX_GeoObjectHeader sourceObject = new RGX_GeoObjectHeader();
						    _project.ReadTo(_allocData.GeoDataOffset, first, &sourceObject, sizeof(RGX_GeoObjectHeader), _key);
                            sourceObject.ObjectIndex = i;
							newProject.WriteFrom(targetLayer._allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + n, &sourceObject, sizeof(RGX_GeoObjectHeader), newKey);
                            n += sizeof(RGX_GeoObjectHeader);
							first += sizeof(RGX_GeoObjectHeader);
							segSize = temp.TemplateOffset - sizeof(RGX_GeoObjectHeader);
						}
					}
					if (segSize > 0)
						_project.CopyBlockTo(_allocData.GeoDataOffset, first, newProject, targetLayer._allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + n, segSize, false, _key, newKey);
				}
				else
				{
					// With a segment mapping, each object's header, part headers and segment
					// references are rewritten one by one. Only the segment offsets change.
					long geoDataAdditionalOffset = sizeof(RGX_BlockHeader);
					for (int i = 0; i < objectOrder.Count; ++i)
					{
						ImportObjectDescription objectOrderEntry = objectOrder[i];
						objectOrderEntry.RgpOffset = geoDataAdditionalOffset - sizeof(RGX_BlockHeader);
						objectOrder[i] = objectOrderEntry;
						long sourcePointerOffset = sizeof(RGX_BlockHeader) + 8 * objectOrderEntry.ObjectIndex;
						long geoDataOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset, sourcePointerOffset, _key);
						RGX_GeoObjectHeader geoObjectHeader = new RGX_GeoObjectHeader();
						_project.ReadTo(_allocData.GeoDataOffset, geoDataOffset, &geoObjectHeader, sizeof(RGX_GeoObjectHeader), _key);
						geoObjectHeader.ObjectIndex = i;
						newProject.WriteFrom(targetLayer._allocData.GeoDataOffset, geoDataAdditionalOffset, &geoObjectHeader, sizeof(RGX_GeoObjectHeader), newKey);
						geoDataOffset += sizeof(RGX_GeoObjectHeader);
						geoDataAdditionalOffset += sizeof(RGX_GeoObjectHeader);

						// Each object header has ChildCount part headers, and each part header is
						// followed by its ChildCount segment references.
						for (int j = 0; j < geoObjectHeader.ChildCount; ++j)
						{
							RGX_ObjectPartHeader geoObjectPartHeader = new RGX_ObjectPartHeader();
							_project.ReadTo(_allocData.GeoDataOffset, geoDataOffset, &geoObjectPartHeader, sizeof(RGX_ObjectPartHeader), _key);
							newProject.WriteFrom(targetLayer._allocData.GeoDataOffset, geoDataAdditionalOffset, &geoObjectPartHeader, sizeof(RGX_ObjectPartHeader), newKey);
							geoDataOffset += sizeof(RGX_ObjectPartHeader);
							geoDataAdditionalOffset += sizeof(RGX_ObjectPartHeader);
							for (int k = 0; k < geoObjectPartHeader.ChildCount; ++k)
							{
								RGX_SegmentReference segmentReference = new RGX_SegmentReference();
								_project.ReadTo(_allocData.GeoDataOffset, geoDataOffset, &segmentReference, sizeof(RGX_SegmentReference), _key);
								SGO_SegmentDescription segmentDescription = new SGO_SegmentDescription();
								segmentDescription.Offset = segmentReference.Offset;
								segmentDescription.Forward = true;
								segmentDescription.Length = segmentReference.Length;
								bool sameDirection = false;

								// Each reference is looked up by its source offset and length,
								// with the direction set to forward. The offset found in the
								// mapping becomes the reference's new offset into the reordered
								// segment block.
								segmentReference.Offset = segmentMapping.Search(segmentDescription, out sameDirection);

								newProject.WriteFrom(targetLayer._allocData.GeoDataOffset, geoDataAdditionalOffset, &segmentReference, sizeof(RGX_SegmentReference), newKey);
								geoDataOffset += sizeof(RGX_SegmentReference);
								geoDataAdditionalOffset += sizeof(RGX_SegmentReference);
							}
						}
					}
				}

				// Copy object tiles (if any)
				if (allocData.GeoIndexOffset >= 0)
				{
					newProgress.FireStep(step++);
					if (newProgress.Cancelled)
						throw new TransactionCancelledException();
					// Tiles are built over all sorted objects from their computed offsets and the
					// total geometry size.
					List<RGX_TileDescription> tiles = CreateTiles(objectOrder, 0, objectOrder.Count, 0 /*no offset*/,
						objectSpace, 0, 0);

					// If no tiles result, the target is marked as untiled instead of getting an
					// empty index block.
					if (tiles.Count == 0)
					{
						targetLayer._allocData.GeoIndexOffset = -1;
						targetLayer._useTiles = false;
					}
					else
					{
						// Tile block layout: an int count, then one RGX_TileDescription per tile.
						targetLayer._allocData.GeoIndexOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
								(long)tiles.Count * sizeof(RGX_TileDescription) + 4 + sizeof(RGX_BlockHeader));
						using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.GeoIndexOffset,
								newKey, false, null))
						using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
						{
							writer.Write(tiles.Count);
							for (int i = 0; i < tiles.Count; ++i)
								tiles[i].WriteTo(writer);
						}
					}
				}
				else
					targetLayer._useTiles = false;

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// Pointer list in new object order, 8 bytes per object. Unused space is filled
				// with 0xFF, so zero objects give a minimum block of eight 0xFF bytes.
				targetLayer._allocData.GeoPointerListOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
						Math.Max(8, 8 * objectOrder.Count) + sizeof(RGX_BlockHeader));
				using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.GeoPointerListOffset,
						newKey, false, null))
				using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
				{
					long starter = writer.BaseStream.Position;
					for (int i = 0; i < objectOrder.Count; i++)
						writer.Write((long)(objectOrder[i].RgpOffset));
					while (writer.BaseStream.Position < starter + Math.Max(8, 8 * objectOrder.Count))
						writer.Write((byte)0xFF);
				}

				// Only set when geometry is copied for segmented layers or point layers with
				// cells.
				if (allocData.SegmentDataOffset >= 0)
				{
					newProgress.FireStep(step++);
					if (newProgress.Cancelled)
						throw new TransactionCancelledException();

					// Each segment point takes 8 bytes, and segmentCount is either the source
					// count or the count produced by reordering.
					long blockSize = sizeof(long) * segmentCount + sizeof(RGX_BlockHeader);

					targetLayer._allocData.SegmentDataOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey), blockSize);

					if (segmentMapping.Count == 0)
					{
						_project.CopyBlockTo(allocData.SegmentDataOffset, sizeof(RGX_BlockHeader), newProject,
							targetLayer._allocData.SegmentDataOffset, sizeof(RGX_BlockHeader), blockSize - sizeof(RGX_BlockHeader),
							false, _key, newKey);
					}
					else
					{
						// Each mapped segment's points, sd.Length times 8 bytes, are moved from
						// the source offset to the new offset.
						segmentMapping.ForEach(delegate(SGO_SegmentDescription sd, long offset)
							{
								_project.CopyBlockTo(allocData.SegmentDataOffset, sizeof(RGX_BlockHeader) + sd.Offset,
									newProject, targetLayer._allocData.SegmentDataOffset, sizeof(RGX_BlockHeader) + offset,
									sizeof(long) * sd.Length, false, _key, newKey);
							});
					}
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// indices and keys are reused as scratch arrays for the key index and sort-order
				// blocks.
				int[] indices = new int[objectOrder.Count];
				int[] keys = new int[objectOrder.Count];
				// Object key block: the object key of each new position, stored as 4 bytes each
				// with at least 8 bytes and zero padding.
				targetLayer._allocData.ObjectKeyOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
						Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
				using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.ObjectKeyOffset,
						newKey, false, null))
				using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
				{
					long starter = writer.BaseStream.Position;
					for (int i = 0; i < objectOrder.Count; i++)
					{
						ImportObjectDescription desc = objectOrder[i];
						indices[i] = i;
						keys[i] = UnsortedIndexToKey_Impl(desc.ObjectIndex);
						writer.Write(keys[i]);
					}
					while (writer.BaseStream.Position < starter + Math.Max(8, 4 * objectOrder.Count))
						writer.Write((byte)0);
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// Sorting positions by key gives the positions in ascending key order. For
				// example, keys [30, 10, 20] give indices [1, 2, 0], which are written as the key
				// index block.
				Array.Sort(keys, indices);
				targetLayer._allocData.ObjectKeyIndexOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
						Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
				using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.ObjectKeyIndexOffset,
						newKey, false, null))
				using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
				{
					long starter = writer.BaseStream.Position;
					for (int i = 0; i < objectOrder.Count; i++)
						writer.Write((Int32)(indices[i]));
					while (writer.BaseStream.Position < starter + Math.Max(8, 4 * objectOrder.Count))
						writer.Write((byte)0);
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// For each new position, the object's sorted index in the source; indices is reset
				// to identity so the next sort starts fresh.
				targetLayer._allocData.SortIndexOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
						Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
				using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.SortIndexOffset,
						newKey, false, null))
				using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
				{
					long starter = writer.BaseStream.Position;
					for (int i = 0; i < objectOrder.Count; i++)
					{
						ImportObjectDescription desc = objectOrder[i];
						indices[i] = i;
						keys[i] = UnsortedIndexToSortedIndex_Impl(desc.ObjectIndex);
						writer.Write(keys[i]);
					}
					while (writer.BaseStream.Position < starter + Math.Max(8, 4 * objectOrder.Count))
						writer.Write((byte)0);
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// Inverts the sort index into a sort order: new positions listed in ascending
				// sorted index.
				Array.Sort(keys, indices);
				targetLayer._allocData.SortOrderOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
						Math.Max(8, 4 * objectOrder.Count) + sizeof(RGX_BlockHeader));
				using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.SortOrderOffset,
						newKey, false, null))
				using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
				{
					long starter = writer.BaseStream.Position;
					for (int i = 0; i < objectOrder.Count; i++)
						writer.Write((Int32)(indices[i]));
					while (writer.BaseStream.Position < starter + Math.Max(8, 4 * objectOrder.Count))
						writer.Write((byte)0);
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				// Map anchors are two Int32 values (X, Y) per object in new order, taken from the
				// source's relative anchor.
				targetLayer._allocData.MapAnchorsOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey),
						Math.Max(8, 8 * objectOrder.Count) + sizeof(RGX_BlockHeader));
				using (CacheBlockStream stream = new CacheBlockStream(newProject, targetLayer._allocData.MapAnchorsOffset,
						newKey, false, null))
				using (IO.BinaryWriter writer = new IO.BinaryWriter(stream))
				{
					long starter = writer.BaseStream.Position;
					for (int i = 0; i < objectOrder.Count; i++)
					{
						ImportObjectDescription objectDescription = objectOrder[i];
						Point mapAnchor = GetRelativeMapAnchor_Unsorted_Impl(objectDescription.ObjectIndex);
						writer.Write((Int32)(mapAnchor.X));
						writer.Write((Int32)(mapAnchor.Y));
					}
					while (writer.BaseStream.Position < starter + Math.Max(8, 8 * objectOrder.Count))
						writer.Write((byte)0);
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				if (allocData.HiddenObjectsOffset >= 0)
				{
					// Bit i is set when new position i is not visible by default. BitArray.CopyTo
					// packs bit i into byte i/8, least significant bit first.
					BitArray hiddenObjects = new BitArray(objectOrder.Count);
					for (int i = 0; i < objectOrder.Count; ++i)
					{
						ImportObjectDescription desc = objectOrder[i];
						hiddenObjects[i] = !IsObjectDefaultVisible_Impl(desc.ObjectIndex);
					}
					// The byte array is at least 8 bytes: 10 objects need (10+7)/8 = 2 bytes, so 8
					// are used.
					byte[] hiddenObjectByteArray = new byte[Math.Max((objectOrder.Count + 7) / 8, 8)];
					hiddenObjects.CopyTo(hiddenObjectByteArray, 0);
					long blockSize = hiddenObjectByteArray.Length + sizeof(RGX_BlockHeader);
					// This block is written and saved directly through the target layer's own
					// project and key.
					targetLayer._allocData.HiddenObjectsOffset = ((Project)targetLayer.Project).AllocateBlock(Tools.GetIntKey(targetLayer.Key),
							blockSize);
                    fixed (byte* p = hiddenObjectByteArray)
                    {
                        ((Project)targetLayer.Project).WriteFrom(targetLayer._allocData.HiddenObjectsOffset, sizeof(RGX_BlockHeader), p, hiddenObjectByteArray.Length, targetLayer._key);
                        ((Project)targetLayer.Project).Save(targetLayer._allocData.HiddenObjectsOffset, targetLayer._key);
                    }
				}

				newProgress.FireStep(step++);
				if (newProgress.Cancelled)
					throw new TransactionCancelledException();
				if (allocData.DistanceMatrixOffset >= 0)
				{
					// The first pass measures the matrix to size the new block. It counts 8 bytes
					// for item count and extra int, then 8 bytes per node header plus 8 bytes per
					// neighbour (int key and float distance).
					int blockSize = 8 + (int)sizeof(RGX_BlockHeader);
					using (CacheBlockStream oldStream = new CacheBlockStream(_project, allocData.DistanceMatrixOffset, _key, true, null))
					using (IO.BinaryReader reader = new IO.BinaryReader(oldStream))
					{
						int itemCount = reader.ReadInt32();
						Int32 extraInt = reader.ReadInt32();
						for (int i = 0; i < itemCount; ++i)
						{
							Int32 currentKey = reader.ReadInt32();
							Int32 connectedCount = reader.ReadInt32();
							blockSize += 8 + 8 * connectedCount;
							byte[] neighbouringDistanceArray = reader.ReadBytes((int)(8 * connectedCount));
						}
						targetLayer._allocData.DistanceMatrixOffset = newProject.AllocateBlock(Tools.GetIntKey(newKey), blockSize);
						// Rewinds to just past the item count and extra int, so the second pass
						// starts at the first node.
						oldStream.Position = 8;
						using (CacheBlockStream newStream = new CacheBlockStream(newProject, targetLayer._allocData.DistanceMatrixOffset, newKey, false, null))
						using (IO.BinaryWriter writer = new IO.BinaryWriter(newStream))
						{
							writer.Write((Int32)(itemCount));
							writer.Write((Int32)(extraInt));
							Dictionary<Int32, Int32> writeMapping = new Dictionary<Int32, Int32>();
							// The mapping is seeded from the new object order so node keys can be
							// converted for the target. Temp carries state across all
							// ConvertMatrixNodeID calls.
							InitMatrixNodeIDs(writeMapping, objectOrder);
							int Temp = -1;
							for (int i = 0; i < itemCount; i++)
							{
								int nodeKey = reader.ReadInt32();
								int nodeID = ConvertMatrixNodeID(nodeKey, writeMapping, ref Temp);
								writer.Write((Int32)(nodeID));

								int connectedCount = reader.ReadInt32();
								writer.Write((Int32)(connectedCount));
								for (int j = 0; j < connectedCount; j++)
								{
									int keyNeighbour = reader.ReadInt32();
									int destNodeID = ConvertMatrixNodeID(keyNeighbour, writeMapping, ref Temp);
									writer.Write((Int32)(destNodeID));

									// Distances are copied unchanged; only the node and neighbour
									// identifiers are converted.
									float distance = reader.ReadSingle();
									writer.Write((float)(distance));
								}
							}
						}
					}
				}
				if (IsPointLayerWithCells_Impl)
				{
					if (PhysicalObjectCount_Impl == 0)
					{
						// Both steps are still fired so the progress count stays aligned even when
						// no cell blocks exist.
						newProgress.FireStep(step++);
						targetLayer._aggregationCellOffset = -1;
						newProgress.FireStep(step++);
						targetLayer._aggregationCellRefOffset = -1;
					}
					else
					{
						// The cell block is copied up to the end of the record with the largest
						// offset referenced by a live object. For example, a largest reference of
						// 100 with 3 entries gives 100 + 4 + 3 × sizeof(RGX_SegmentReference).
						long aggregationCellSize = -1;
						for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
						{
							if (IsDeletedOrGrouped_Impl(i))
								continue;
							aggregationCellSize = Math.Max(aggregationCellSize, _project.ReadLong(_aggregationCellRefOffset, sizeof(RGX_BlockHeader) + 8 * i, _key));
						}
						aggregationCellSize += 4 + _project.ReadInt(_aggregationCellOffset, sizeof(RGX_BlockHeader) + aggregationCellSize, _key) * sizeof(RGX_SegmentReference);

						newProgress.FireStep(step++);
						targetLayer._aggregationCellOffset = newProject.AllocateBlock(Tools.GetIntKey(targetLayer._key), aggregationCellSize + sizeof(RGX_BlockHeader));
						// Cell data is copied byte for byte, so the stored cell offsets remain
						// valid in the target.
						_project.CopyBlockTo(_aggregationCellOffset, sizeof(RGX_BlockHeader), newProject, targetLayer._aggregationCellOffset, sizeof(RGX_BlockHeader), aggregationCellSize, false, _key, targetLayer.Key);

						newProgress.FireStep(step++);
						// The reference block is rebuilt in new object order, 8 bytes per object,
						// with each offset read from the object's source index.
						targetLayer._aggregationCellRefOffset = newProject.AllocateBlock(Tools.GetIntKey(targetLayer._key), 8 * (long)objectOrder.Count + sizeof(RGX_BlockHeader));

						for (int i = 0; i < objectOrder.Count; ++i)
						{
							int objIndex = objectOrder[i].ObjectIndex;
							long aggregationCellRef = _project.ReadLong(_aggregationCellRefOffset, sizeof(RGX_BlockHeader) + 8 * objIndex, _key);
							newProject.WriteLong(targetLayer._aggregationCellRefOffset, sizeof(RGX_BlockHeader) + 8 * i, aggregationCellRef, targetLayer._key);
						}
					}
				}

				CachedList<int> tempList = null;
				try
				{
					// Each column copies its blocks into the target column at the same index,
					// which relies on the target header listing the columns in the same order.
					// tempList is a scratch list shared across all columns.
					for (int i = 0; i < _columns.Count; ++i)
					{
						newProgress.FireStep(step++);
						if (newProgress.Cancelled)
							throw new TransactionCancelledException();
						_columns[i].DuplicateBlocks(objectOrder, ref tempList, targetLayer._columns[i]);
					}
				}
				finally
				{
					// The shared scratch list is disposed even when a column copy fails or is
					// cancelled.
					if (tempList != null)
					{
						tempList.Dispose();
						tempList = null;
					}
				}
				if (_defaultRenderer != null)
				{
					newProgress.FireStep(step++);
					if (newProgress.Cancelled)
						throw new TransactionCancelledException();
					// The renderer copy uses the same object order and the data exported when
					// sizing the header.
					this._defaultRenderer.DuplicateBlocks(targetLayer._defaultRenderer, objectOrder, data);
				}

				if (_labelRenderer != null)
				{
					newProgress.FireStep(step++);
					if (newProgress.Cancelled)
						throw new TransactionCancelledException();
					this._labelRenderer.DuplicateBlocks(targetLayer._labelRenderer, objectOrder, sData);
				}

                return targetLayer;
			}
			catch
			{
				// Every layer in the new layer's hierarchy is removed and the TOC saved, so no
				// partial copy remains. The layers are collected into a list first, so removal
				// does not happen while the hierarchy is being enumerated.
				if (targetLayer != null)
				{
                    var memberList = new List<Layer>();
                    foreach (var baseMember in targetLayer.BaseLayer.AllLayersInHierarchy)
                        memberList.Add(baseMember);
                    foreach (var baseMember in memberList)
                        newProject.RemoveMember(baseMember);
					newProject.SaveTOC();
				}

				// The failure is marked as the last progress step, and the original exception is
				// rethrown.
				newProgress.Progress.IsLast = true;
				throw;
			}
			finally
			{
				// The child progress is reset on success, failure and cancellation alike.
				newProgress.FireReset();
			}
		}
	}
}
