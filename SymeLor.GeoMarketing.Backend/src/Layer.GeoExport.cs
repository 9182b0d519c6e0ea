/*
 * Writes one or more layers into a binary export stream. First it gathers the layers and their
 * default and label renderers, and each renderer writes its resources up front. Then it writes a
 * header for each layer, in either a UTF-8/XML form or a fixed-size binary form, followed by a
 * fixed sequence of length-prefixed blocks: geometry, tile tree, per-object offsets, segment data,
 * key and sort tables, anchors, hidden bits, distance matrix, owner data, column data and renderer
 * blocks. Each layer's objects are sorted once, and that list fixes the object order in every
 * later block. A shared segment B-tree is filled only for the first layer and rewrites segment
 * offsets during the geometry and segment copies.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend {
	partial class Layer {
		#region Layervarianten exportieren
		/// <summary>
		/// Without formatFrom, exports this layer and, when withOwners is set, the owner layers
		/// reached through its columns. With formatFrom, exports only this layer, using the map
		/// layer's individual renderer, label renderer, quickinfo, projection, visibility and scale
		/// bounds. The lists exportRenderer, exportParams, exportLabelRenderer, exportLabelParams
		/// and exported run in parallel by layer index l. When exportedMembers is not null, it
		/// collects every exported layer and related member.
		/// </summary>
		private unsafe void ExportGeoLayer_Impl(Stream destination, ObjectOrderDictionary exportedKeys, MapLayer formatFrom, bool withOwners, string logicalName, List<IProjectMember> exportedMembers, Transaction ta) {
			List<IBackendRenderer> exportRenderer = new List<IBackendRenderer>();
			List<object> exportParams = new List<object>();
			List<IBackendRenderer> exportLabelRenderer = new List<IBackendRenderer>();
			List<object> exportLabelParams = new List<object>();
			List<Layer> exported = new List<Layer>();
			// Depth-first walk with an explicit stack. index is taken before the Add calls, so
			// entry index of each parallel list belongs to the layer just popped.
			if (formatFrom == null) {
				Stack<Layer> layerStack = new Stack<Layer>();
				layerStack.Push(this);
				while (layerStack.Count > 0) {
					int index = exported.Count;
					Layer currentLayer = layerStack.Pop();
					exported.Add(currentLayer);
					exportRenderer.Add(currentLayer._defaultRenderer);
					if (exportRenderer[index] != null) {
						object param = null;
						// ExportResources writes renderer resources into destination before any
						// layer data. The param it returns is handed back later to GetDataSize,
						// SaveTo and ExportBlocks for the same layer.
						exportRenderer[index].ExportResources(destination, exportedKeys, out param, exportedMembers);
						exportParams.Add(param);
					} else
						exportParams.Add(null);
					exportLabelRenderer.Add(currentLayer._labelRenderer);
					if (exportLabelRenderer[index] != null) {
						object param = null;
						exportLabelRenderer[index].ExportResources(destination, exportedKeys, out param, exportedMembers);
						exportLabelParams.Add(param);
					} else
						exportLabelParams.Add(null);
					// Owners are pushed from the last column to the first, so the first column's
					// owner is popped next. For example, owner layers A (column 0) and B (column
					// 1) are pushed as B then A, so A is exported first.
					if (withOwners)
						for (int i = currentLayer._columns.Count - 1; i >= 0; i--)
							if (currentLayer._columns[i].OwnerLayer != null)
								layerStack.Push(currentLayer._columns[i].OwnerLayer as Layer);
				}
			} else {
				// The layout that owns the map is read-locked under ta before the map layer's
				// renderers and settings are read.
				exported.Add(this);
				((Layout)((ILayoutElement)formatFrom.Map).Owner).ReadLock(ta);
				// Only the first IndividualRenderer among the map layer's renderers is exported.
				// The loop stops at the first match.
				foreach (ILayerRenderer r in formatFrom.Renderers) {
					IBackendRenderer ibr = (IBackendRenderer)r;
					if (ibr is IndividualRenderer) {
						exportRenderer.Add(ibr);
						object param = null;
						ibr.ExportResources(destination, exportedKeys, out param, exportedMembers);
						exportParams.Add(param);
						break;
					}
				}
				// Adds a null placeholder so that exportRenderer[0] and exportParams[0] exist for
				// the single layer even when no individual renderer was found.
				if (exportRenderer.Count == 0) {
					exportRenderer.Add(null);
					exportParams.Add(null);
				}
				exportLabelRenderer.Add((IBackendRenderer)formatFrom.LabelRenderer);
				if (exportLabelRenderer[0] != null) {
					object param = null;
					exportLabelRenderer[0].ExportResources(destination, exportedKeys, out param, exportedMembers);
					exportLabelParams.Add(param);
				} else
					exportLabelParams.Add(null);
			}
			CacheManager cm = Backend.CacheManager;
			// newSegments maps old segment descriptions to new segment offsets. It stays empty
			// unless ReorderSegments_Impl fills it for the first layer.
			using (CachedBTree<SGO_SegmentDescription, long> newSegments = new CachedBTree<SGO_SegmentDescription, long>(cm, false)) {
				using (BinaryWriter bw = new BinaryWriter(new StreamCloseBlocker(destination))) {
					// Before the layer count, writes a marker byte for every linked-in column of
					// every exported layer, followed by its link reminder XML when one exists.
					for (int l = 0; l < exported.Count; l++) {
						Layer layer = exported[l];
						foreach (Column column in layer._columns) {
							if (column.IsLinkedIn) {
								bw.Write((byte)101);
								XmlDocument linkReminder = column.GetLinkReminder();
								if (linkReminder != null) {
									Project.WriteXmlBlock(linkReminder, bw);
									if (exportedMembers != null)
										((Relation)column.LinkRelation).PrepareExport(exportedMembers);
								}
							}
						}
					}
					bw.Write((byte)1);
					// The layer count is cast to one byte, so only its low 8 bits are stored. For
					// example, 256 layers would be written as 0.
					bw.Write((byte)exported.Count);
					for (int l = 0; l < exported.Count; l++) {
						Layer currentLayer = exported[l];
						// The progress range is ColumnCount + 15: the code below fires 15 fixed
						// steps plus one step per column.
						Progress progress = new Progress("Progress_ExportLayer", 0, currentLayer.ColumnCount + 15, 0);
						progress.SetFormatArgs(currentLayer.Name);
						if (exportedMembers != null && !exportedMembers.Contains(currentLayer))
							exportedMembers.Add(currentLayer);
						EventProgressParam eventProgress = _project.Backend.CreateProgress(progress);
						eventProgress.FireStart();
						try {
							BTreeIteratorCallback<long, SGO_SegmentDescription> cbRefresh = null;
							int step = 0;
							eventProgress.FireStep(step++);
							// Cancellation is checked after every progress step. The exception
							// leaves the method through the finally block and the using blocks.
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Collects every physical slot that is neither deleted nor grouped.
							// TemplateOffset holds the object's geometry size in bytes, and
							// allocLength sums these sizes to give the geometry block size.
							List<ImportObjectDescription> allObjects = new List<ImportObjectDescription>(currentLayer.LogicalObjectCount_Impl);
							long allocLength = 0;
							for (int i = 0; i < currentLayer.PhysicalObjectCount_Impl; i++) {
								if (!currentLayer.IsDeletedOrGrouped_Impl(i)) {
									ImportObjectDescription io = new ImportObjectDescription();
									io.BoundingBox = currentLayer.GetGeoObjectBox_Unsorted_Impl(i);
									io.HilbertCode = GeometryTools.CalcHilbertCode(io.BoundingBox.Center);
									io.ObjectIndex = i;
									io.TemplateOffset = currentLayer.GetGeoObjectSize_Unsorted_Impl(i);
									allObjects.Add(io);
									allocLength += io.TemplateOffset;
								}
							}
							// The sort uses ImportObjectDescription's own ordering; each entry
							// carries the Hilbert code of its box center. From here on, position i
							// in allObjects is the object's exported index. The same list is
							// stored in exportedKeys under the layer key.
							allObjects.Sort();
							exportedKeys[currentLayer.Key] = allObjects;
							RGX_LayerAllocationData outAllocData = currentLayer._allocData;
							int segmentCount = 0;
							// Only the first exported layer (l == 0) keeps a geo index and may
							// keep segment data. Owner layers get -1 for both, and -1 makes the
							// block writers below skip those blocks.
							if (l == 0) {
								if (_segmented || currentLayer.IsPointLayerWithCells_Impl) {
									// Jetzt NEU segmentieren
									outAllocData.GeoIndexOffset = 0;
									outAllocData.SegmentDataOffset = BaseLayer._allocData.SegmentDataOffset;
									segmentCount = SegmentPointCount;
									newSegments.Clear();
									int lastSegmentEnd;
									// ReorderSegments_Impl fills newSegments and reports whether
									// the new segmentation differs from the old one. An empty tree
									// later means the old segment data is copied unchanged. For
									// point layers with cells the tree is always emptied, and
									// segmentCount stays at SegmentPointCount.
									bool neueSegmentierung = ReorderSegments_Impl(allObjects, newSegments, out lastSegmentEnd);
									if (currentLayer.IsPointLayerWithCells_Impl) {
										newSegments.Clear();
									} else {
										if (!neueSegmentierung)
											newSegments.Clear();	// Neuer Index wäre mit dem alten identisch
										segmentCount = lastSegmentEnd;			// Eventuell verkleinern
									}
								} else {
									outAllocData.SegmentDataOffset = -1;
								}
							} else {
								outAllocData.GeoIndexOffset = -1;
								outAllocData.SegmentDataOffset = -1;
							}
							// These offsets are zeroed in the allocation data written to the
							// header. Later blocks are tested with >= 0, and those at -1 are left
							// out of the stream.
							outAllocData.GeoDataOffset = 0;
							outAllocData.GeoPointerListOffset = 0;
							outAllocData.MapAnchorsOffset = 0;
							outAllocData.ObjectKeyIndexOffset = 0;
							outAllocData.ObjectKeyOffset = 0;
							outAllocData.SortIndexOffset = 0;
							outAllocData.SortOrderOffset = 0;
							// A distance matrix whose stored count, read just after the block
							// header, is zero is dropped by setting its offset to -1.
							if (outAllocData.DistanceMatrixOffset >= 0) {
								int count = _project.ReadInt(outAllocData.DistanceMatrixOffset, sizeof(RGX_BlockHeader), currentLayer._key);
								if (count == 0)
									outAllocData.DistanceMatrixOffset = -1;
							}
							// With formatFrom, the hidden block is enabled (offset 1) unless
							// formatFrom.IsObjectVisible(-3) is true. Without formatFrom, an
							// existing hidden block is dropped when
							// IsObjectDefaultVisible_Impl(-3) is true.
							if (formatFrom != null) {
								if (formatFrom.IsObjectVisible(-3))
									outAllocData.HiddenObjectsOffset = -1;
								else
									outAllocData.HiddenObjectsOffset = 1;
							} else if (outAllocData.HiddenObjectsOffset >= 0 && IsObjectDefaultVisible_Impl(-3))
								outAllocData.HiddenObjectsOffset = -1;
							// The supplied logicalName applies only to the first layer. Owner
							// layers, or every layer when logicalName is null, use their own
							// names.
							string newLogicalName = logicalName;
							if (logicalName == null || l > 0)
								newLogicalName = currentLayer.Name;
							// Chooses between two header formats. The UTF-8/XML form, marked by
							// adding 0x80 to the layer type, is used when GetMinimumVersion
							// exceeds 2816 or the name is longer than 64 characters. Otherwise the
							// fixed binary form below is used.
							if (GetMinimumVersion(true, withOwners) > 2816 || newLogicalName.Length > 64) {
								// speziell (am 1.9.2006)
								bw.Write(Tools.GetIntKey(currentLayer._key));
								bw.Write((byte)((int)currentLayer._layerType + 0x80));
								byte[] array = Encoding.UTF8.GetBytes(newLogicalName);
								bw.Write(array.Length);
								bw.Write(array);
								eventProgress.FireStep(step++);
								if (eventProgress.Cancelled)
									throw new TransactionCancelledException();
								// Only the first layer receives formatFrom. Each layer gets its
								// own renderer params by index l.
								XmlDocument xd = currentLayer.CreateXml(false, (l == 0) ? formatFrom : null, exportParams[l], exportLabelParams[l], outAllocData, segmentCount, l == 0, withOwners);
								Project.WriteXmlBlock(xd, bw);
							} else {
								// ... necessary for compatibility to RGX and HGX 1.0
								bw.Write(Tools.GetIntKey(currentLayer._key));
								bw.Write((byte)currentLayer._layerType);
								// The legacy name field is UTF-16 padded with zeros to 130 bytes.
								// Since at most 64 characters reach this branch (128 bytes), at
								// least two zero bytes always follow. For example, "Roads" takes
								// 10 bytes, followed by 120 zeros.
								byte[] array = Encoding.Unicode.GetBytes(newLogicalName);
								bw.Write(array);
								for (int i = array.Length; i < 130; i++)	// len('LogicalName     ') + 1 = 130
									bw.Write((byte)0);
								eventProgress.FireStep(step++);
								if (eventProgress.Cancelled)
									throw new TransactionCancelledException();
								// sizeNeeded precomputes the header body size so its length can be
								// written before the body. The terms follow the writes below:
								// allocation data and layer description, the saved columns, 4
								// bytes for the quickinfo count plus 12 bytes and the UTF-8 prefix
								// and suffix bytes per line, 12 fixed bytes, and each renderer's
								// GetDataSize. A null renderer writes 6 bytes (Int16 + Int32), so
								// two null renderers make 12.
								long sizeNeeded = sizeof(RGX_LayerAllocationData) + sizeof(RGX_LayerVariableDescription);
								foreach (var column in currentLayer._columns) {
									if (!(column.IsAlternativeOwnerColumn && !withOwners))
										sizeNeeded += column.SpaceNeeded();
								}
								QuickinfoLine[] ql = (formatFrom == null) ? currentLayer._defaultQuickinfo : formatFrom.Quickinfo;
								sizeNeeded += 4;
								for (int i = 0; i < ql.Length; i++) {
									sizeNeeded += 12;
									if (ql[i].Prefix != null)
										sizeNeeded += Encoding.UTF8.GetByteCount(ql[i].Prefix);
									if (ql[i].Suffix != null)
										sizeNeeded += Encoding.UTF8.GetByteCount(ql[i].Suffix);
								}
								sizeNeeded += 12;
								if (exportRenderer[l] != null)
									sizeNeeded += exportRenderer[l].GetDataSize(exportParams[l]);
								if (exportLabelRenderer[l] != null)
									sizeNeeded += exportLabelRenderer[l].GetDataSize(exportLabelParams[l]);
								// The written length includes sizeof(RGX_BlockHeader). currentPos
								// marks where the body starts, so the loop at the end can pad the
								// body with zeros up to sizeNeeded.
								bw.Write(sizeNeeded + sizeof(RGX_BlockHeader));
								long currentPos = bw.BaseStream.Position;
								// The column count drops by one for each alternative owner column
								// skipped without owners. This keeps it in step with the size loop
								// above and the SaveTo loop below.
								var layerDescription = currentLayer.CreateLayerDescription();
								foreach (var column in currentLayer._columns) {
									if (column.IsAlternativeOwnerColumn && !withOwners)
										layerDescription.ColumnCount--;
								}
								layerDescription.SegmentPointCount = segmentCount;
								// Flag 2 is set only on the first exported layer and cleared on
								// the others.
								if (l == 0)
									layerDescription.Flags |= 2;
								else
									layerDescription.Flags &= unchecked((Byte)(~2));
								outAllocData.WriteTo(bw);
								// Deleted and grouped objects are not exported, so the exported
								// physical count equals the logical count.
								layerDescription.PhysicalObjectCount = layerDescription.LogicalObjectCount;
								if (formatFrom != null) {
									// When the map projection differs from the layer default, its
									// projection code is copied raw into the description's fixed
									// buffer starting at _DefaultProjectionStart. The bounding
									// box, scale bounds and the flags 4, 0x10 and 0x8 come from
									// formatFrom's projection, scale bounds and its pens, fonts
									// and symbols layout-fixed settings.
									IProjection proj = formatFrom.Map.Projection;
									if (!proj.Equals(currentLayer.DefaultProjection)) {
										byte[] code = proj.ProjectionCode;
										System.Runtime.InteropServices.Marshal.Copy(code, 0, new IntPtr(&layerDescription._DefaultProjectionStart), code.Length);
									}
									layerDescription.ProjectedBoundingBox = currentLayer.CalcProjectedBoundingBox(formatFrom, proj);
									var bounds = formatFrom.VisibilityScaleBounds;
									layerDescription.MinObjectScale = bounds.MinimumObjectScale;
									layerDescription.MaxObjectScale = bounds.MaximumObjectScale;
									layerDescription.MinLabelScale = bounds.MinimumLabelScale;
									layerDescription.MaxLabelScale = bounds.MaximumLabelScale;
									if (formatFrom.PensAreLayoutFixed)
										layerDescription.Flags |= 4;
									else
										layerDescription.Flags &= unchecked((Byte)(~4));
									if (formatFrom.FontsAreLayoutFixed)
										layerDescription.Flags |= 0x10;
									else
										layerDescription.Flags &= unchecked((Byte)(~0x10));
									if (formatFrom.SymbolsAreLayoutFixed)
										layerDescription.Flags |= 0x8;
									else
										layerDescription.Flags &= unchecked((Byte)(~0x8));
								}
								layerDescription.WriteTo(bw);
								foreach (var column in currentLayer._columns) {
									if (!(column.IsAlternativeOwnerColumn && !withOwners))
										column.SaveTo(bw, false);
								}
								// Each quickinfo line writes its ColumnID, then a length-prefixed
								// UTF-8 prefix and suffix. A null prefix or suffix is written as
								// length 0 with no bytes.
								bw.Write(ql.Length);
								for (int i = 0; i < ql.Length; i++) {
									bw.Write(ql[i].ColumnID);
									if (ql[i].Prefix == null)
										bw.Write(0);
									else {
										byte[] prefix = Encoding.UTF8.GetBytes(ql[i].Prefix);
										bw.Write(prefix.Length);
										bw.Write(prefix);
									}
									if (ql[i].Suffix == null)
										bw.Write(0);
									else {
										byte[] suffix = Encoding.UTF8.GetBytes(ql[i].Suffix);
										bw.Write(suffix.Length);
										bw.Write(suffix);
									}
								}
								// A null renderer is written as an Int16 0 and an Int32 0, so a
								// reader sees an empty renderer record.
								if (exportRenderer[l] != null)
									exportRenderer[l].SaveTo(bw, false, exportParams[l]);
								else {
									bw.Write((Int16)0);
									bw.Write(0);
								}
								if (exportLabelRenderer[l] != null)
									exportLabelRenderer[l].SaveTo(bw, false, exportLabelParams[l]);
								else {
									bw.Write((Int16)0);
									bw.Write(0);
								}
								while (bw.BaseStream.Position < currentPos + sizeNeeded)
									bw.Write((byte)0);
							}
							#region Eigentliche GeoObjekte
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Platz für Blockgröße reservieren
							bw.Write(Math.Max(8, allocLength) + sizeof(RGX_BlockHeader));
							bw.Flush();
							// Rgp mitschreiben und Geo kopieren
							long currentStart = bw.BaseStream.Position;
							// This branch copies raw geometry in runs. Objects whose source bytes
							// are adjacent and whose index is unchanged are merged into one
							// BlockExport. RgpOffset adds totalSize because the current run is
							// still pending and not yet written. For example, unmoved objects 0
							// and 1 of 40 and 60 bytes get offsets 0 and 40, and one 100-byte
							// copy.
							if (newSegments.Count == 0 || !currentLayer._segmented) {
								// Sonderfall ohne segmentierung
								long currentDataStart = -1;
								long totalSize = 0;
								for (int i = 0; i < allObjects.Count; i++) {
									ImportObjectDescription io = allObjects[i];
									io.RgpOffset = bw.BaseStream.Position - currentStart + totalSize;
									allObjects[i] = io;
									// GeoPointerListOffset holds one 8-byte pointer per physical
									// slot. ObjectIndex selects the slot, and the pointer is
									// relative to the data block body.
									long RgpStart = sizeof(RGX_BlockHeader) + 8 * io.ObjectIndex;
									long GeoStart = sizeof(RGX_BlockHeader) + _project.ReadLong(currentLayer._allocData.GeoPointerListOffset, RgpStart, currentLayer._key);
									// A new run starts at the first object, at a gap in the source
									// data, or when the object's exported index differs from its
									// old index. Any pending run is flushed first.
									if (currentDataStart < 0 || currentDataStart + totalSize != GeoStart || io.ObjectIndex != i) {
										if (totalSize > 0)
											_project.BlockExport(currentLayer._allocData.GeoDataOffset, currentDataStart, bw.BaseStream, totalSize, currentLayer._key);
										currentDataStart = GeoStart;
										totalSize = 0;
									}
									// An object whose index changes gets its header rewritten with
									// ObjectIndex = i. Its remaining bytes start a new run right
									// after the header.
									if (io.ObjectIndex == i)
										totalSize += io.TemplateOffset;
									else {
										// Index neu, Pointer (und ObjectIndex) ändern
										RGX_GeoObjectHeader goh = new RGX_GeoObjectHeader();
										_project.ReadTo(currentLayer._allocData.GeoDataOffset, currentDataStart, &goh, sizeof(RGX_GeoObjectHeader), currentLayer._key);
										goh.ObjectIndex = i;
										goh.WriteTo(bw);
										currentDataStart += sizeof(RGX_GeoObjectHeader);
										totalSize = io.TemplateOffset - sizeof(RGX_GeoObjectHeader);
									}
								}
								if (totalSize > 0)
									_project.BlockExport(currentLayer._allocData.GeoDataOffset, currentDataStart, bw.BaseStream, totalSize, currentLayer._key);
							} else {
								// Segmented branch: each object is copied header by header. Every
								// segment reference gets its new offset from newSegments, looked
								// up by old offset, length and Forward = true.
								for (int i = 0; i < allObjects.Count; i++) {
									ImportObjectDescription io = allObjects[i];
									io.RgpOffset = bw.BaseStream.Position - currentStart;
									allObjects[i] = io;
									long RgpStart = sizeof(RGX_BlockHeader) + 8 * io.ObjectIndex;
									long GeoStart = sizeof(RGX_BlockHeader) + _project.ReadLong(currentLayer._allocData.GeoPointerListOffset, RgpStart, currentLayer._key);
									// Eigentliche Kopie
									RGX_GeoObjectHeader goh = new RGX_GeoObjectHeader();
									_project.ReadTo(currentLayer._allocData.GeoDataOffset, GeoStart, &goh, sizeof(RGX_GeoObjectHeader), currentLayer._key);
									goh.ObjectIndex = i;
									goh.WriteTo(bw);
									GeoStart += sizeof(RGX_GeoObjectHeader);
									for (int j = 0; j < goh.ChildCount; j++) {
										RGX_ObjectPartHeader oph = new RGX_ObjectPartHeader();
										_project.ReadTo(currentLayer._allocData.GeoDataOffset, GeoStart, &oph, sizeof(RGX_ObjectPartHeader), currentLayer._key);
										oph.WriteTo(bw);
										GeoStart += sizeof(RGX_ObjectPartHeader);
										for (int k = 0; k < oph.ChildCount; k++) {
											RGX_SegmentReference sr = new RGX_SegmentReference();
											_project.ReadTo(currentLayer._allocData.GeoDataOffset, GeoStart, &sr, sizeof(RGX_SegmentReference), currentLayer._key);
											SGO_SegmentDescription sd = new SGO_SegmentDescription();
											sd.Offset = sr.Offset;
											sd.Forward = true;
											sd.Length = sr.Length;
											bool exists;
											sr.Offset = newSegments.Search(sd, out exists);
											sr.WriteTo(bw);
											GeoStart += sizeof(RGX_SegmentReference);
										}
									}
								}
							}
							while (bw.BaseStream.Position < currentStart + Math.Max(8, allocLength))
								bw.Write((byte)0xFF);
							#endregion
							#region Kachelbaum exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Kachelbaum exportieren
							if (outAllocData.GeoIndexOffset >= 0) {
								// The tile tree is built only when a geo index is kept (first
								// layer). An empty tree writes an 8-byte zero body.
								List<RGX_TileDescription> tree = CreateTiles(allObjects, 0, allObjects.Count, 0, allocLength, 0, 0);
								if (tree.Count == 0) {
									bw.Write((Int64)8 + sizeof(RGX_BlockHeader));
									bw.Write((Int64)0);
								} else {
									bw.Write((Int64)tree.Count * sizeof(RGX_TileDescription) + 4 + sizeof(RGX_BlockHeader));
									bw.Write(tree.Count);
									for (int j = 0; j < tree.Count; j++)
										tree[j].WriteTo(bw);
								}
							}
							#endregion
							#region RGP-Offsets exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// RGP exportieren
							bw.Write(Math.Max(8L, 8L * allObjects.Count) + sizeof(RGX_BlockHeader));
							currentStart = bw.BaseStream.Position;
							for (int i = 0; i < allObjects.Count; i++) {
								ImportObjectDescription io = allObjects[i];
								bw.Write(io.RgpOffset);
							}
							while (bw.BaseStream.Position < currentStart + Math.Max(8, 8 * allObjects.Count))
								bw.Write((byte)0xFF);
							#endregion
							#region Segmentdaten exportieren
							// Segmente exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							if (outAllocData.SegmentDataOffset >= 0) {
								long blockSize = 8 * segmentCount + sizeof(RGX_BlockHeader);
								bw.Write(blockSize);
								bw.Flush();
								if (newSegments.Count == 0) {
									_project.BlockExport(outAllocData.SegmentDataOffset, sizeof(RGX_BlockHeader), bw.BaseStream, blockSize - sizeof(RGX_BlockHeader), currentLayer.BaseLayer._key);
								} else {
									using (CachedBTree<long, SGO_SegmentDescription> reverseDict = new CachedBTree<long, SGO_SegmentDescription>(Backend.CacheManager, false)) {
										BTreeIteratorCallback<SGO_SegmentDescription, long> cb = delegate(SGO_SegmentDescription sd, long newOffset) {
											// Umgekehrtes Wörterbuch
											reverseDict.Insert(newOffset, sd);
										};
										newSegments.ForEach(cb);
										if (cbRefresh == null)
											cbRefresh = delegate(long offset, SGO_SegmentDescription sd) {
												_project.BlockExport(outAllocData.SegmentDataOffset, sizeof(RGX_BlockHeader) + sd.Offset, bw.BaseStream, 8 * sd.Length, currentLayer.BaseLayer._key);
											};
										reverseDict.ForEach(cbRefresh);
									}
								}
							}
							#endregion
							#region RGPid2Index+... exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// RGPid2Index exportieren
							bw.Write(Math.Max(8L, 4L * allObjects.Count) + sizeof(RGX_BlockHeader));
							currentStart = bw.BaseStream.Position;
							int[] indices = new int[allObjects.Count];
							int[] keys = new int[allObjects.Count];
							for (int i = 0; i < allObjects.Count; i++) {
								ImportObjectDescription io = allObjects[i];
								indices[i] = i;
								keys[i] = currentLayer.UnsortedIndexToKey_Impl(io.ObjectIndex);
								bw.Write(keys[i]);
							}
							while (bw.BaseStream.Position < currentStart + Math.Max(8, 4 * allObjects.Count))
								bw.Write((byte)0);
							// RGPIndex2ID exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Sorting keys together with indices gives the export indices in
							// ascending key order. For example, keys [7, 3, 5] produce indices [1,
							// 2, 0].
							Array.Sort(keys, indices);
							bw.Write(Math.Max(8L, 4L * allObjects.Count) + sizeof(RGX_BlockHeader));
							currentStart = bw.BaseStream.Position;
							for (int i = 0; i < allObjects.Count; i++)
								bw.Write(indices[i]);
							while (bw.BaseStream.Position < currentStart + Math.Max(8, 4 * allObjects.Count))
								bw.Write((byte)0);
							// RGPid2IndexSort exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							bw.Write(Math.Max(8L, 4L * allObjects.Count) + sizeof(RGX_BlockHeader));
							currentStart = bw.BaseStream.Position;
							for (int i = 0; i < allObjects.Count; i++) {
								ImportObjectDescription io = allObjects[i];
								// indices is reset to 0..n-1 because the previous Array.Sort
								// permuted it.
								indices[i] = i;
								keys[i] = currentLayer.UnsortedIndexToSortedIndex_Impl(io.ObjectIndex);
								bw.Write(keys[i]);
							}
							while (bw.BaseStream.Position < currentStart + Math.Max(8, 4 * allObjects.Count))
								bw.Write((byte)0);
							// RGPIndex2ID exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Same pairing as for the keys, now for sort positions: the indices
							// come out in ascending sort-index order.
							Array.Sort(keys, indices);
							bw.Write(Math.Max(8L, 4L * allObjects.Count) + sizeof(RGX_BlockHeader));
							currentStart = bw.BaseStream.Position;
							for (int i = 0; i < allObjects.Count; i++)
								bw.Write(indices[i]);
							while (bw.BaseStream.Position < currentStart + Math.Max(8, 4 * allObjects.Count))
								bw.Write((byte)0);
							#endregion
							#region Anker exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Two Int32 values per object (X, Y), so the body is 8 bytes per
							// object, with at least 8 bytes.
							bw.Write(Math.Max(8L, 8L * allObjects.Count) + sizeof(RGX_BlockHeader));
							bw.Flush();
							currentStart = bw.BaseStream.Position;
							for (int i = 0; i < allObjects.Count; i++) {
								ImportObjectDescription io = allObjects[i];
								Point anchor = currentLayer.GetRelativeMapAnchor_Unsorted_Impl(io.ObjectIndex);
								bw.Write(anchor.X);
								bw.Write(anchor.Y);
							}
							while (bw.BaseStream.Position < currentStart + Math.Max(8, 8 * allObjects.Count))
								bw.Write((byte)0);
							#endregion
							#region Hidden exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							if (outAllocData.HiddenObjectsOffset >= 0) {
								// Bit i is set when the object at export position i is hidden. The
								// byte array has at least 8 bytes. For example, 10 objects need
								// (10 + 7) / 8 = 2 bytes, which is raised to 8. BitArray.CopyTo
								// fills each byte from its least significant bit.
								BitArray ba = new BitArray(allObjects.Count);
								if (formatFrom != null) {
									for (int i = 0; i < allObjects.Count; i++) {
										ImportObjectDescription io = allObjects[i];
										ba[i] = !formatFrom.IsObjectVisible_Impl(io.ObjectIndex);
									}
								} else {
									for (int i = 0; i < allObjects.Count; i++) {
										ImportObjectDescription io = allObjects[i];
										ba[i] = !currentLayer.IsObjectDefaultVisible_Impl(io.ObjectIndex);
									}
								}
								byte[] data = new byte[Math.Max((allObjects.Count + 7) / 8, 8)];
								ba.CopyTo(data, 0);
								long blockSize = data.Length + sizeof(RGX_BlockHeader);
								bw.Write(blockSize);
								bw.Write(data);
								bw.Flush();
							}
							#endregion
							#region DistanceMatrix exportieren
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// The first pass only reads the matrix to compute the block size: 8
							// bytes for the counts plus, per node, 8 bytes and 8 bytes per edge.
							// For example, nodes of degree 3 and 1 give 8 + 32 + 16 = 56 plus the
							// header. The second pass rewinds to offset 8 and copies the matrix
							// with its node IDs remapped.
							if (outAllocData.DistanceMatrixOffset >= 0) {
								currentStart = bw.BaseStream.Position;
								long blockSize = 4 + 4 + sizeof(RGX_BlockHeader);
								using (CacheBlockStream cbs = new CacheBlockStream(_project, outAllocData.DistanceMatrixOffset, currentLayer._key, true)) {
									using (BinaryReader br = new BinaryReader(cbs)) {
										Int32 nodeCount = br.ReadInt32();
										Int32 indexCount = br.ReadInt32();
										for (int i = 0; i < nodeCount; i++) {
											Int32 oldNodeID = br.ReadInt32();	// Im BackendNodeManagement processNode2ID ignorieren
											Int32 nodeDegree = br.ReadInt32();
											blockSize += 8 + 8 * nodeDegree;
											br.ReadBytes(8 * nodeDegree);
										}
										// Jetzt wirklich exportieren
										bw.Write(blockSize);
										cbs.Position = 8;
										bw.Write(nodeCount);
										bw.Write(indexCount);
										Dictionary<Int32, Int32> nodeIDMapping = new Dictionary<Int32, Int32>();
										// nodeIDMapping is built from the sorted objects.
										// unknownGraphNodeID is passed by ref so that every
										// ConvertMatrixNodeID call of this layer shares the same
										// counter.
										currentLayer.InitMatrixNodeIDs(nodeIDMapping, allObjects);
										Int32 unknownGraphNodeID = -1;
										for (int i = 0; i < nodeCount; i++) {
											Int32 oldNodeID = br.ReadInt32();	// Im BackendNodeManagement processNode2ID ignorieren
											Int32 newNodeID = currentLayer.ConvertMatrixNodeID(oldNodeID, nodeIDMapping, ref unknownGraphNodeID);
											bw.Write(newNodeID);
											Int32 nodeDegree = br.ReadInt32();
											bw.Write(nodeDegree);
											// Knoten exportieren
											for (int j = 0; j < nodeDegree; j++) {
												Int32 oldTargetNodeID = br.ReadInt32();	// Im BackendNodeManagement processNode2ID ignorieren
												Int32 newTargetNodeID = currentLayer.ConvertMatrixNodeID(oldTargetNodeID, nodeIDMapping, ref unknownGraphNodeID);
												bw.Write(newTargetNodeID);
												Single distance = br.ReadSingle();
												bw.Write(distance);
											}
										}
									}
								}
							}
							#endregion
							#region Ownerdaten exportieren
							// Owner data is written only for point layers with cells, and only
							// when withOwners is set. The cell block ends after the furthest
							// referenced cell record: the largest reference plus 4 bytes plus that
							// record's count times sizeof(RGX_SegmentReference).
							if (currentLayer.IsPointLayerWithCells_Impl) {
								// Nur im lokalen Backend
								if (withOwners) {
									// Jetzt noch Alloc- und Refdaten exportieren
									long maxPos = -1;
									for (int i = 0; i < currentLayer.PhysicalObjectCount_Impl; i++) {
										if (!currentLayer.IsDeletedOrGrouped_Impl(i))
											maxPos = Math.Max(maxPos, _project.ReadLong(currentLayer._aggregationCellRefOffset, sizeof(RGX_BlockHeader) + 8 * i, currentLayer._key));
									}
									if (maxPos >= 0) {
										maxPos += 4 + _project.ReadInt(currentLayer._aggregationCellOffset, sizeof(RGX_BlockHeader) + maxPos, currentLayer._key) * sizeof(RGX_SegmentReference);
										bw.Write(maxPos + sizeof(RGX_BlockHeader));
										_project.BlockExport(currentLayer._aggregationCellOffset, sizeof(RGX_BlockHeader), bw.BaseStream, maxPos, currentLayer._key);
									} else {
										bw.Write((Int64)8 + sizeof(RGX_BlockHeader));
										bw.Write((Int64)0);
									}
									// The reference table holds one Int64 per sorted object, read
									// from its old slot. An empty layer writes a single -1
									// instead.
									if (allObjects.Count == 0) {
										bw.Write((Int64)8 + sizeof(RGX_BlockHeader));
										bw.Write((Int64)(-1));
									} else {
										bw.Write((Int64)8 * allObjects.Count + sizeof(RGX_BlockHeader));
										foreach (ImportObjectDescription io in allObjects) {
											int i = io.ObjectIndex;
											long value = _project.ReadLong(currentLayer._aggregationCellRefOffset, sizeof(RGX_BlockHeader) + 8 * i, currentLayer._key);
											bw.Write(value);
										}
									}
								}
							}
							#endregion
							#region Sonstige exportieren
							// exportCache is shared by the ExportData calls of all columns and
							// disposed in the finally block.
							CachedList<int> exportCache = null;
							try {
								foreach (var column in currentLayer._columns) {
									eventProgress.FireStep(step++);
									if (eventProgress.Cancelled)
										throw new TransactionCancelledException();
									// Ownerspalten werden möglicherweise nicht exportiert, der Baum aber muss passen
									if (column.IsOwnerColumn && !withOwners) {
										if (column.DataOffset >= 0) {
											bw.Write(Math.Max(8L, 4L * allObjects.Count) + sizeof(RGX_BlockHeader));
											for (int i = 0; i < Math.Max(2, allObjects.Count); i++)
												bw.Write((Int32)(-1));
										}
									} else if (!column.IsAlternativeOwnerColumn || withOwners)
										column.ExportData(allObjects, ref exportCache, bw);
								}
							} finally {
								if (exportCache != null)
									exportCache.Dispose();
							}
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							// Renderer blocks are written last and receive the sorted allObjects,
							// so their per-object data follows the export order.
							if (exportRenderer[l] != null)
								exportRenderer[l].ExportBlocks(bw.BaseStream, allObjects, exportParams[l]);
							eventProgress.FireStep(step++);
							if (eventProgress.Cancelled)
								throw new TransactionCancelledException();
							if (exportLabelRenderer[l] != null)
								exportLabelRenderer[l].ExportBlocks(bw.BaseStream, allObjects, exportLabelParams[l]);
							#endregion
						} finally {
							// Runs even after a cancellation or error, so this layer's progress is
							// always reset.
							eventProgress.FireReset();
						}
					}
				}
			}
		}
		#endregion
	}
}
