/*
 * Builds a DataSet with one "Blocks" table that maps the project's .sta storage read through the
 * cache manager. It starts with a row for the 32-byte header. It then marks the TOC's metadata
 * blocks and walks every layer, layout, resource, relation, slide show, geocoder, IP geocoder,
 * GoTo index, routing index and route coupling index, marking each one's main block and the
 * sub-blocks it points to. Each kind of entity is read either as an XML block, whose dataBlock
 * elements carry hex offsets, or as binary data at fixed offsets. At the end the marked offsets
 * are sorted and each gap to the next offset, and finally to the file size, is handed to
 * CheckBlock.
 */
using System;
using System.Data;
using System.Xml;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource
	{
		/// <summary>
		/// Creates a DataSet that describes the structure of the .sta file.
		/// </summary>
		/// <returns>A DataSet that contains a DataTable for each block,
		/// including information on its offset, length and contents.</returns>
		private DataSet CreateStaDataSet()
		{
			// Every read below goes through this cache manager, keyed by _projectID, at absolute
			// byte offsets into the project data.
			var cacheManager = Backend.CacheManager;
			
			// A project without a name still gets a usable DataSet name.
			var dataSet = new DataSet(_name == null ? "Temporary Project" : _name);
			
			// The column headers are German display names. Later code reads rows back only through
			// "Offset", which must hold a boxed long for the cast in the final sort loop to
			// succeed.
			var blocksTable = new DataTable("Blocks");
			dataSet.Tables.Add(blocksTable);
			blocksTable.Columns.Add("Offset", typeof(long));
			blocksTable.Columns.Add("Länge", typeof(long));
			blocksTable.Columns.Add("Längeninfo", typeof(string));
			blocksTable.Columns.Add("Block-Owner", typeof(int));
			blocksTable.Columns.Add("Key", typeof(string));
			blocksTable.Columns.Add("Inhalt", typeof(string));
			blocksTable.Columns.Add("Blockformat", typeof(string));
			
			// Header fields are read directly: the long at offset 16 is used as the TOC position,
			// and the long at offset 8 is used as the free-byte count.
			long tocPosition = cacheManager.ReadLong(_projectID, 16);
			long freeBytes = cacheManager.ReadLong(_projectID, 8);
			// The header row is added by hand, not through MarkBlock, with offset 0 and length 32.
			// Its 32 bytes are also the lower bound for the first gap check at the end.
			DataRow row = blocksTable.NewRow();
			blocksTable.Rows.Add(row);
			row["Offset"] = 0L;
			row["Länge"] = 32L;
			row["Blockformat"] = "binär";
			// A non-negative value is shown as free bytes. A negative value holds the project end
			// as its bitwise complement; for example, -1001 gives ~(-1001) = 1000.
			if (freeBytes >= 0)
				row["Inhalt"] = "Projektheader; TOC: " + tocPosition + ", frei: " + freeBytes;
			else
				row["Inhalt"] = "Projektheader; TOC: " + tocPosition + ", Projektende: " + (~freeBytes);
			
			// A damaged TOC is skipped as a whole, but the header row has already been added and
			// the entity loops below still run. TOC blocks marked before an exception stay in the
			// table.
			try
			{
				// A nonzero byte at offset 6 selects the XML TOC layout; zero selects the binary
				// table of fixed-size entries.
				bool formatXml = cacheManager.ReadByte(_projectID, 6) != 0;
				
				// The TOC block itself is marked before parsing, so it appears even if parsing it
				// fails.
				MarkBlock(blocksTable, tocPosition, null, "TOC", formatXml);
				if (formatXml)
				{
					// The key passed here is a fixed string rather than a resource key, because
					// the TOC belongs to no resource.
					var tocDoc = LoadXmlBlock(tocPosition, "XX0");
					// Only the TOC root's direct child elements are read. A "metadata" child gives
					// the project metadata block. Any other child counts only if it has a
					// metadataOffset attribute, and it is then keyed by its id attribute.
					foreach (XmlElement tocNode in tocDoc.SelectNodes("toc/*"))
					{
						if (tocNode.Name.Equals("metadata"))
						{
							// Offsets in XML blocks are stored as hex attribute strings and are
							// converted with HexToOffset before marking.
							MarkBlock(blocksTable, XmlTools.HexToOffset(tocNode.GetAttribute("offset")), null, "Projekt-Metadaten", false);
						}
						else if (tocNode.HasAttribute("metadataOffset"))
						{
							MarkBlock(blocksTable, XmlTools.HexToOffset(tocNode.GetAttribute("metadataOffset")), tocNode.GetAttribute("id"),
							          "Metadaten: " + tocNode.GetAttribute("name"), false);
						}
					}
				}
				else
				{
					// The entry count is the int at offset 12 inside the TOC block.
					int tocEntries = cacheManager.ReadInt(_projectID, tocPosition + 12);
					for (int i = 0; i < tocEntries; i++)
					{
						// Entries are 150 bytes each and start 16 bytes into the TOC block; for
						// example, entry i = 2 starts at tocPosition + 16 + 300.
						long tocEntryPos = tocPosition + 16 + 150 * i;
						byte tocEntryType = cacheManager.ReadByte(_projectID, tocEntryPos);
						// Only entries whose first byte is 5 are marked; every other entry type is
						// skipped without reading its other fields.
						if (tocEntryType != 5) continue;
						
						long tocEntryDataOffset = cacheManager.ReadLong(_projectID, tocEntryPos + 12);
						int tocEntryId = cacheManager.ReadInt(_projectID, tocEntryPos + 4);
						// Byte 1 of the entry holds the resource type. The int at byte 4 holds the
						// id, and the long at byte 12 holds the data offset.
						var tocEntryResourceType = (ProjectResourceType)cacheManager.ReadByte(_projectID, tocEntryPos + 1);
						// An entry of type None is the project's own metadata, so it gets no key.
						if (tocEntryResourceType == ProjectResourceType.None)
							MarkBlock(blocksTable, tocEntryDataOffset, null, "Projekt-Metadaten", false);
						else
						{
							// The key is rebuilt from type and id so that the resource can be
							// looked up through the project indexer for its display name. A failed
							// lookup throws into the TOC catch and ends TOC parsing.
							string tocEntryKey = Tools.CreateResourceKey(tocEntryResourceType, tocEntryId);
							string tocEntryName = this[tocEntryKey].Name;
							
							MarkBlock(blocksTable, tocEntryDataOffset, tocEntryKey, "Metadaten: " + tocEntryName, false);
						}
					}
				}
			}
			catch
			{
				// Ignore damaged TOC.
			}
			
			// Each entity loop has its own try/catch per item. A corrupt entity loses only its
			// remaining sub-blocks, and the rows marked for it before the failure stay.
			foreach (Layer lay in Layers)
			{
				try
				{
					long layerOffset = lay.DataOffset;
					// A negative DataOffset means the layer has no stored block, so nothing is
					// marked for it.
					if (layerOffset < 0) continue;
					
					// XML layers are marked with the XML flag and then parsed for dataBlock
					// elements at any depth. Binary layers are decoded from fixed offsets instead.
					if (lay.StoredInXml)
					{
						MarkBlock(blocksTable, layerOffset, lay.Key, "Layer: " + lay.Name, true);
						var layerDoc = LoadXmlBlock(layerOffset, lay.Key);
						// Each dataBlock's type attribute selects the label. Unknown types fall to
						// the default case and are still marked, with the raw type as the label.
						foreach (XmlElement dataBlock in layerDoc.SelectNodes("//dataBlock"))
						{
							switch (dataBlock.GetAttribute("type"))
							{
								case "geoData":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Geodaten: " + lay.Name, false);
									break;
								case "geoIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Geoindex: " + lay.Name, false);
									break;
								case "segmentData":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Segmentdaten: " + lay.Name, false);
									break;
								case "sortOrder":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Sortierung: " + lay.Name, false);
									break;
								case "sortIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Rev. Sortierung: " + lay.Name, false);
									break;
								case "geoPointers":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Geozeiger: " + lay.Name, false);
									break;
								case "objectKeys":
									// The same objectKeys type means two things: directly under
									// the layer element it is the layer's object keys, and
									// anywhere else it is labelled as key matching for a format.
									if (dataBlock.ParentNode.Name.Equals("layer"))
										MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Objektschlüssel: " + lay.Name, false);
									else
										MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Schlüsselabgleich Format: " + lay.Name, false);
									break;
								case "objectKeyIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Rev. Objektschlüssel: " + lay.Name, false);
									break;
								case "mapAnchors":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Ankerpunkte: " + lay.Name, false);
									break;
								case "distanceMatrix":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Distanzmatrix: " + lay.Name, false);
									break;
								case "hiddenObjects":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Objektsichtbarkeiten: " + lay.Name, false);
									break;
								case "aggregationCells":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Aggregationszellen: " + lay.Name, false);
									break;
								case "aggregationCellRefs":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Aggregationszeiger: " + lay.Name, false);
									break;
								case "symbols":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Symbolformat: " + lay.Name, false);
									break;
								case "pens":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Linienformat: " + lay.Name, false);
									break;
								case "brushes":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Füllformat: " + lay.Name, false);
									break;
								case "formats":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, "Schriftformat: " + lay.Name, false);
									break;
								case "values":
									// Column blocks are keyed per column as "layerKey - columnId".
									// The id and name come from the parent element of the
									// dataBlock, and the parse is given 0 as its last argument.
									int colId = XmlTools.ParseIntAttribute(dataBlock.ParentNode as XmlElement, "id", 0);
									string colName = ((XmlElement)dataBlock.ParentNode).GetAttribute("name");
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key + " - " + colId,
									          "Spaltendaten: " + colName, false);
									break;
								case "lookupIndex":
									int lkId = XmlTools.ParseIntAttribute(dataBlock.ParentNode as XmlElement, "id", 0);
									string lkColName = ((XmlElement)dataBlock.ParentNode).GetAttribute("name");
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key + " - " + lkId,
									          "Suchindex: " + lkColName, false);
									break;
								default:
									// The default keeps unrecognised block types visible in the
									// map instead of dropping them.
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), lay.Key, dataBlock.GetAttribute("type") + ": " + lay.Name, false);
									break;
							}
						}
					}
					else
					{
						// In a binary layer, the layer block is followed by a header of eleven
						// longs, from offset 12 to 92 in steps of 8, each pointing to one
						// sub-block.
						MarkBlock(blocksTable, layerOffset, lay.Key, "Layer: " + lay.Name, false);
						// The pointer values are passed to MarkBlock as read, with no check here
						// for zero or negative values.
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 12), lay.Key, "Geodaten: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 20), lay.Key, "Geoindex: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 28), lay.Key, "Segmentdaten: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 36), lay.Key, "Sortierung: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 44), lay.Key, "Rev. Sortierung: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 52), lay.Key, "Geozeiger: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 60), lay.Key, "Objektschlüssel: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 68), lay.Key, "Rev. Objektschlüssel: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 76), lay.Key, "Ankerpunkte: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 84), lay.Key, "Distanzmatrix: " + lay.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, layerOffset + 92), lay.Key, "Objektsichtbarkeiten: " + lay.Name, false);
						
						// Column records start 236 bytes into the binary layer block. They are
						// variable-length, so each record must be walked in full to find the next
						// one.
						long colOffset = layerOffset + 236;
						foreach (Column col in lay.Columns)
						{
							string colName = col.Name;
							int colId = col.ColumnID;
							
							MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, colOffset), lay.Key + " - " + colId,
							          "Spaltendaten: " + colName, false);
							// Two shorts at record offsets 300 and 302 give the sizes of variable
							// parts that follow the fixed 308 bytes (6 + 300 + 2). The data
							// pointer is the long at the start of the record.
							int souvenirsSize = cacheManager.ReadShort(_projectID, colOffset + 300) + cacheManager.ReadShort(_projectID, colOffset + 302);
							colOffset += 6 + 300 + 2 + souvenirsSize;
							// After the fixed part, an int gives the length of a further section
							// that follows it. For example, shorts 10 and 4 move the offset by 322
							// bytes, and an int of 20 there adds 24 more.
							int keyColOfs = 4 + cacheManager.ReadInt(_projectID, colOffset);
							colOffset += keyColOfs;
						}
						
						// Only non-Line_2P layers are followed by the table and format section.
						// For Line_2P layers, colOffset is computed but not used further.
						if (lay.Type != LayerType.Line_2P)
						{
							// The table section starts with an entry count and is then walked
							// entry by entry, because every entry is variable-length.
							int tableEntries = cacheManager.ReadInt(_projectID, colOffset);
							colOffset += 4;
							for (int i = 0; i < tableEntries; i++)
							{
								// Each entry is an 8-byte head, whose length int sits at its
								// offset 4, and that many bytes. It is followed by a 4-byte length
								// and that many bytes.
								colOffset += 8 + cacheManager.ReadInt(_projectID, colOffset + 4);
								colOffset += 4 + cacheManager.ReadInt(_projectID, colOffset);
							}
							
							// A symbol format of 1 carries four block pointers at offsets 19, 27,
							// 35 and 43 of the format record; other values carry none that are
							// marked here.
							ushort symbolFormat = cacheManager.ReadUShort(_projectID, colOffset);
							if (symbolFormat == 1)
							{
								MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, colOffset + 19), lay.Key, "Füllformat: " + lay.Name, false);
								MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, colOffset + 27), lay.Key, "Linienformat: " + lay.Name, false);
								MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, colOffset + 35), lay.Key, "Symbolformat: " + lay.Name, false);
								MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, colOffset + 43), lay.Key, "Schlüsselabgleich Format: " + lay.Name, false);
							}
							// The symbol format record is skipped using the int length at its
							// offset 2 plus 6 bytes, whether or not its pointers were marked.
							colOffset += 6 + cacheManager.ReadInt(_projectID, colOffset + 2);
							ushort labelFormat = cacheManager.ReadUShort(_projectID, colOffset);
							// Only label format 2 carries the font format pointer, at offset 18.
							if (labelFormat == 2)
							{
								MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, colOffset + 18), lay.Key, "Schriftformat: " + lay.Name, false);
							}
						}
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// Layouts follow the same pattern as layers: either XML with dataBlock elements or a
			// binary block.
			foreach (Layout lau in Layouts)
			{
				try
				{
					long layoutOffset = lau.DataOffset;
					if (layoutOffset < 0) continue;
					
					if (lau.StoredInXml)
					{
						MarkBlock(blocksTable, layoutOffset, lau.Key, "Arbeitsblatt: " + lau.Name, true);
						var layoutDoc = LoadXmlBlock(layoutOffset, lau.Key);
						foreach (XmlElement dataBlock in layoutDoc.SelectNodes("//dataBlock"))
						{
							// The nearest enclosing map and layer context is found by walking up
							// from the dataBlock's parent until a "map" element or the document
							// root is reached.
							XmlElement ancestor = dataBlock.ParentNode as XmlElement;
							Layer lay = null;
							int layerId = 0;
							int mapId = 0;
							// If several ancestors below the map carry layerId, the last one
							// visited, the one nearest the map, sets lay and layerId. Without a
							// map ancestor, mapId stays 0.
							while (ancestor != null)
							{
								if (ancestor.HasAttribute("layerId"))
								{
									// The layer is looked up by its key through the project
									// indexer, and the cast returns null for a missing layer or
									// one that is not a Layer.
									lay = this[ancestor.GetAttribute("layerId")] as Layer;
									layerId = XmlTools.ParseIntAttribute(ancestor, "id", 0);
								}
								else if (ancestor.Name.Equals("map"))
								{
									mapId = XmlTools.ParseIntAttribute(ancestor, "id", 0);
									break;  // The element with the map tag is the last ancestor of interest.
								}
								ancestor = ancestor.ParentNode as XmlElement;
							}
							// A layer that cannot be resolved still gets its blocks marked, under
							// a placeholder name.
							string lyrName = (lay != null) ? lay.Name : "(Layer gelöscht?)";
							// The key joins layout, map and layer ids; for example, a block under
							// map 3 and layer entry 7 gets "layoutKey - 3 - 7".
							string resourceKey = lau.Key + " - " + mapId + " - " + layerId;
							switch (dataBlock.GetAttribute("type"))
							{
								case "objectVisibility":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Objektsichtbarkeiten: " + lau.Name, false);
									break;
								case "mapAnchors":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Ankerpunkte: " + lau.Name, false);
									break;
								case "symbols":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Symbolformat: " + lyrName, false);
									break;
								case "pens":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Linienformat: " + lyrName, false);
									break;
								case "brushes":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Füllformat: " + lyrName, false);
									break;
								case "shadows":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Schattenformat: " + lyrName, false);
									break;
								case "formats":
								// Both "formats" and "fonts" are labelled as font format.
								case "fonts":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Schriftformat: " + lyrName, false);
									break;
								case "objectKeys":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, "Schlüsselabgleich: " + lyrName, false);
									break;
								default:
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), resourceKey, dataBlock.GetAttribute("type") + ": " + lyrName, false);
									break;
							}
						}
					}
					else
					{
						// For a binary layout, the int at offset 20 gives the size of the element
						// area that starts at offset 32, and that area is handed to
						// ProcessBinaryLayoutElements.
						MarkBlock(blocksTable, layoutOffset, lau.Key, "Arbeitsblatt: " + lau.Name, false);
						// The size is read as given and not checked against the file size here.
						int size = cacheManager.ReadInt(_projectID, layoutOffset + 20);
						ProcessBinaryLayoutElements(blocksTable, layoutOffset + 32, size, lau.Key);
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// Embedded resources are marked only by their own data block; no sub-blocks are read.
			foreach (EmbeddedResource res in Resources)
			{
				try
				{
					long resourceOffset = res.DataOffset;
					if (resourceOffset < 0) continue;
					
					MarkBlock(blocksTable, resourceOffset, res.Key, "Ressourcendaten: " + res.Name, false);
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// The relation block is marked with its StoredInXml flag. It is then loaded as XML in
			// every case, and its dataBlock entries are marked under the relation's key.
			foreach (Relation rel in Relations)
			{
				try
				{
					long relationOffset = rel.DataOffset;
					if (relationOffset < 0) continue;
					
					MarkBlock(blocksTable, relationOffset, rel.Key, "Relation: " + rel.Name, rel.StoredInXml);
					// If loading the XML throws, the catch keeps the relation's own row and skips
					// its sub-blocks.
					var relationDoc = LoadXmlBlock(relationOffset, rel.Key);
					foreach (XmlElement dataBlock in relationDoc.SelectNodes("//dataBlock"))
					{
						switch (dataBlock.GetAttribute("type"))
						{
							case "fromToCache":
								MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rel.Key, "From-To-Cache: " + rel.Name, false);
								break;
							case "toFromCache":
								MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rel.Key, "To-From-Cache: " + rel.Name, false);
								break;
							default:
								MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rel.Key, dataBlock.GetAttribute("type") + ": " + rel.Name, false);
								break;
						}
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// Slide shows contribute only their main block.
			foreach (SlideShow ss in SlideShows)
			{
				try
				{
					long slideShowOffset = ss.DataOffset;
					if (slideShowOffset < 0) continue;
					
					// Block currently has no internal data to mark.
					MarkBlock(blocksTable, slideShowOffset, ss.Key, "Slideshow: " + ss.Name, ss.StoredInXml);
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// Geocoders use the same dual pattern. In XML, the type attribute picks one of the
			// known index labels. In binary form, eleven longs from offset 12 to 92 in steps of 8
			// point to the same index kinds.
			foreach (Geocoder.Geocoder geo in Geocoders)
			{
				try
				{
					long geocoderOffset = geo.DataOffset;
					if (geocoderOffset < 0) continue;
					
					MarkBlock(blocksTable, geocoderOffset, geo.Key, "Geocoder: " + geo.Name, geo.StoredInXml);
					// The main geocoder block is marked before this branch, so it appears in both
					// formats.
					if (geo.StoredInXml)
					{
						var geocoderDoc = LoadXmlBlock(geocoderOffset, geo.Key);
						foreach (XmlElement dataBlock in geocoderDoc.SelectNodes("//dataBlock"))
						{
							switch (dataBlock.GetAttribute("type"))
							{
								case "postcodeIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "PLZ-Index: " + geo.Name, false);
									break;
								case "cityMainWordIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "Hauptwort-Index: " + geo.Name, false);
									break;
								case "cityTrigramIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "Trigrammindex: " + geo.Name, false);
									break;
								case "cityPartPostcodeIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "PLZ-Index Ortsteile: " + geo.Name, false);
									break;
								case "streetIdIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "Straßen-IDs: " + geo.Name, false);
									break;
								case "sectionIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "Straßenabschnitte: " + geo.Name, false);
									break;
								case "postcodes":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "PLZ-Liste: " + geo.Name, false);
									break;
								case "cityNameIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "Ortsnamenindex: " + geo.Name, false);
									break;
								case "streetNames":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "Straßennamenliste: " + geo.Name, false);
									break;
								case "pgCentroidIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "PG-Zentroide: " + geo.Name, false);
									break;
								case "pgBBoxIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "PG-BBoxen: " + geo.Name, false);
									break;
								default:
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, dataBlock.GetAttribute("type") + ": " + geo.Name, false);
									break;
							}
						}
					}
					else
					{
						// The binary slots are marked in the same order as the XML cases above, so
						// both formats give matching labels.
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 12), geo.Key, "PLZ-Index: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 20), geo.Key, "Hauptwort-Index: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 28), geo.Key, "Trigrammindex: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 36), geo.Key, "PLZ-Index Ortsteile: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 44), geo.Key, "Straßen-IDs: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 52), geo.Key, "Straßenabschnitte: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 60), geo.Key, "PLZ-Liste: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 68), geo.Key, "Ortsnamenindex: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 76), geo.Key, "Straßennamenliste: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 84), geo.Key, "PG-Zentroide: " + geo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, geocoderOffset + 92), geo.Key, "PG-BBoxen: " + geo.Name, false);
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// IP geocoders are always loaded as XML here, with IPv4 and IPv6 range indexes
			// labelled and any other type marked under its raw name.
			foreach (IPGeocoder geo in IPGeocoders)
			{
				try
				{
					long geocoderOffset = geo.DataOffset;
					if (geocoderOffset < 0) continue;
					
					MarkBlock(blocksTable, geocoderOffset, geo.Key, "IPGeocoder: " + geo.Name, geo.StoredInXml);
					// If this load throws, only the IP geocoder's own row remains.
					var geocoderDoc = LoadXmlBlock(geocoderOffset, geo.Key);
					foreach (XmlElement dataBlock in geocoderDoc.SelectNodes("//dataBlock"))
					{
						switch (dataBlock.GetAttribute("type"))
						{
							case "ipV4Index":
								MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "IPv4-Ranges-Index: " + geo.Name, false);
								break;
							case "ipV6Index":
								MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, "IPv6-Ranges-Index: " + geo.Name, false);
								break;
							default:
								MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), geo.Key, dataBlock.GetAttribute("type") + ": " + geo.Name, false);
								break;
						}
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// GoTo indices have four sub-blocks: in XML as typed dataBlocks, in binary as longs at
			// offsets 12, 20, 28 and 36.
			foreach (GoToIndex goTo in GoToIndices)
			{
				try
				{
					long goToOffset = goTo.DataOffset;
					if (goToOffset < 0) continue;
					
					MarkBlock(blocksTable, goToOffset, goTo.Key, "GoTo-Index: " + goTo.Name, goTo.StoredInXml);
					if (goTo.StoredInXml)
					{
						var goToDoc = LoadXmlBlock(goToOffset, goTo.Key);
						foreach (XmlElement dataBlock in goToDoc.SelectNodes("//dataBlock"))
						{
							switch (dataBlock.GetAttribute("type"))
							{
								case "mainWordIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), goTo.Key, "Hauptwort-Index: " + goTo.Name, false);
									break;
								case "trigramIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), goTo.Key, "Trigrammindex: " + goTo.Name, false);
									break;
								case "nameVariantIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), goTo.Key, "Namensvarianten: " + goTo.Name, false);
									break;
								case "bboxes":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), goTo.Key, "Bounding-Boxen: " + goTo.Name, false);
									break;
								default:
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), goTo.Key, dataBlock.GetAttribute("type") + ": " + goTo.Name, false);
									break;
							}
						}
					}
					else
					{
						// The binary slot order matches the order of the XML cases: main word
						// index, trigram index, name variants, bounding boxes.
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, goToOffset + 12), goTo.Key, "Hauptwort-Index: " + goTo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, goToOffset + 20), goTo.Key, "Trigrammindex: " + goTo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, goToOffset + 28), goTo.Key, "Namensvarianten: " + goTo.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, goToOffset + 36), goTo.Key, "Bounding-Boxen: " + goTo.Name, false);
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// Routing indices have three sub-blocks: edges, vertices and tiles. In binary form
			// they are the longs at offsets 12, 20 and 28.
			foreach (RoutingIndex rot in RoutingIndices)
			{
				try
				{
					long routingIndexOffset = rot.DataOffset;
					if (routingIndexOffset < 0) continue;
					
					MarkBlock(blocksTable, routingIndexOffset, rot.Key, "Routingindex: " + rot.Name, rot.StoredInXml);
					if (rot.StoredInXml)
					{
						var routingIndexDoc = LoadXmlBlock(routingIndexOffset, rot.Key);
						foreach (XmlElement dataBlock in routingIndexDoc.SelectNodes("//dataBlock"))
						{
							switch (dataBlock.GetAttribute("type"))
							{
								case "edgeIndex":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rot.Key, "Kantenindex: " + rot.Name, false);
									break;
								case "vertices":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rot.Key, "Knotenindex: " + rot.Name, false);
									break;
								case "tiles":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rot.Key, "Kachelindex: " + rot.Name, false);
									break;
								default:
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rot.Key, dataBlock.GetAttribute("type") + ": " + rot.Name, false);
									break;
							}
						}
					}
					else
					{
						// The slots are read in order, so a failure at one slot still leaves the
						// earlier ones marked.
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, routingIndexOffset + 12), rot.Key, "Kantenindex: " + rot.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, routingIndexOffset + 20), rot.Key, "Knotenindex: " + rot.Name, false);
						MarkBlock(blocksTable, cacheManager.ReadLong(_projectID, routingIndexOffset + 28), rot.Key, "Kachelindex: " + rot.Name, false);
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// Route coupling indices have sub-blocks only in XML form. A binary one contributes
			// just its main block.
			foreach (RouteCouplingIndex rci in RouteCouplingIndices)
			{
				try
				{
					long rciOffset = rci.DataOffset;
					if (rciOffset < 0) continue;
					
					MarkBlock(blocksTable, rciOffset, rci.Key, "RouteCouplingIndex: " + rci.Name, rci.StoredInXml);
					// Only the two index types are named; any other type falls to the default case
					// with its raw name.
					if (rci.StoredInXml)
					{
						var rciDoc = LoadXmlBlock(rciOffset, rci.Key);
						foreach (XmlElement dataBlock in rciDoc.SelectNodes("//dataBlock"))
						{
							switch (dataBlock.GetAttribute("type"))
							{
								case "edgeToObject":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rci.Key, "Kante-Objekt-Index: " + rci.Name, false);
									break;
								case "objectToEdge":
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rci.Key, "Objekt-Kante-Index: " + rci.Name, false);
									break;
								default:
									MarkBlock(blocksTable, XmlTools.HexToOffset(dataBlock.GetAttribute("offset")), rci.Key, dataBlock.GetAttribute("type") + ": " + rci.Name, false);
									break;
							}
						}
					}
				}
				catch
				{
					// Project file is corrupt, continue analysis
				}
			}
			
			// The row offsets are copied next to their row indices so that sorting the offsets
			// keeps track of which row each sorted offset came from.
			long[] offsets = new long[blocksTable.Rows.Count];
			int[] indices = new int[blocksTable.Rows.Count];
			for (int rowIdx = 0; rowIdx < blocksTable.Rows.Count; rowIdx++)
			{
				offsets[rowIdx] = (long)blocksTable.Rows[rowIdx]["Offset"];
				indices[rowIdx] = rowIdx;
			}
			// Array.Sort(keys, items) reorders indices together with offsets, so indices[k] is the
			// row whose offset is offsets[k].
			Array.Sort(offsets, indices);
			
			// With only the header row there is nothing to compare, so no gap checks run.
			if (offsets.Length > 1)
			{
				// offsets[0] is taken as the header at 0, so the first gap is measured from the
				// header's end at 32. The -1 passes no row index for that span. A next block that
				// starts at exactly 32 leaves no gap to check.
				if (offsets[1] > 32)
					CheckBlock(32, offsets[1], -1, blocksTable);
				
				// Each pair from offsets[1] onward is checked with the row index of the earlier
				// block. For example, offsets 0, 32, 100 and 250 give checks (32, 100) and (100,
				// 250).
				for (int rowIdx = 2; rowIdx < offsets.Length; rowIdx++)
				{
					CheckBlock(offsets[rowIdx - 1], offsets[rowIdx], indices[rowIdx - 1], blocksTable);
				}
				// The last block is checked against the project file size; with the example above
				// and a size of 400, the span is (250, 400).
				CheckBlock(offsets[offsets.Length - 1], cacheManager.GetProjectFileSize(_projectID), indices[indices.Length - 1], blocksTable);
			}
			
			// The DataSet is returned even when parts of the file failed to parse, because every
			// failure was caught above.
			return dataSet;
		}
	}
}
