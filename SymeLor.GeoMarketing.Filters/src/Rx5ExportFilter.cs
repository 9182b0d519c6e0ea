/*
 * Writes a vector layer to a binary .rx5 file, using either a map layer's active renderers and map
 * projection or the layer's own default renderers and projection. Both file-based Export overloads
 * lead into ExportLicensed, which runs inside a layer transaction that is committed after the file
 * is closed and rolled back on any exception. ExportLicensed picks one encoding for all text and
 * writes a transformed 140-byte header, then layer counts, projection and layer-wide defaults,
 * column metadata, label-column lists, and each object's flags, anchors, style indices, attributes
 * and geometry. It ends with a stream directory of brush, pen, symbol, font, arrow and shadow
 * tables. CreateAttributeList must run before any object is written, because per-object style
 * indices are looked up in the mappings it builds, and the layer-wide defaults are taken from its
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Filters {
	/// <summary>
	/// Export filter for .rx5 files; only the filename-based Export overloads produce output, and
	/// every export path first checks the "Rx5Export" feature.
	/// </summary>
	public class Rx5ExportFilter : IExportFilter {
		/// <summary>
		/// Holds the deduplicated style tables of one export: each list is written as a table in
		/// the stream directory, and each mapping turns a renderer description into an index into
		/// its list.
		/// </summary>
		private class ConvertedAttributes {
			public List<TpBrush> Brushes = new List<TpBrush>();
			/// <summary>
			/// Several brush descriptions can map to the same index when they convert to records
			/// that IndexOf treats as equal.
			/// </summary>
			public Dictionary<BrushDescription, int> BrushMapping = new Dictionary<BrushDescription, int>();
			public List<TpPen> Pens = new List<TpPen>();
			public List<TpArrow> Arrows = new List<TpArrow>();
			/// <summary>
			/// A pen description maps to two indices: element 0 points into Pens and element 1 into
			/// Arrows, because a description yields one record of each.
			/// </summary>
			public Dictionary<PenDescription, PairOf<int>> PenMapping = new Dictionary<PenDescription, PairOf<int>>();
			public List<TpFont> Fonts = new List<TpFont>();
			/// <summary>
			/// Fonts are keyed by description and label angle together, since the angle is stored
			/// in the converted font's escapement, so one description at two angles gives two font
			/// records.
			/// </summary>
			public Dictionary<KeyValuePair<FontDescription, float>, int> FontMapping = new Dictionary<KeyValuePair<FontDescription, float>, int>();
			public List<TpSymbol> Symbols = new List<TpSymbol>();
			public Dictionary<SymbolDescription, int> SymbolMapping = new Dictionary<SymbolDescription, int>();
		}

		public string Name => StringManager.GetString("Filter_Rx5");

		public string FileFilter => "*.rx5";

		/// <summary>
		/// A map layer can be exported only if the feature is enabled, the layer is not a bitmap
		/// layer and its active renderer can answer attribute queries; the per-object style queries
		/// depend on that last condition.
		/// </summary>
		public bool CanExport(IMapLayer mapLayer) {
			if(!FeatureManager.SupportsFeature("Rx5Export")) return false;
			if(mapLayer.Layer.Type == LayerType.Bitmap) return false;
			ILayerRenderer objectRenderer = mapLayer.ActiveRenderer;
			return objectRenderer.SupportsAttributeQuery;
		}

		/// <summary>
		/// Unlike the map-layer overload, this one does not check the renderer, so the layer's
		/// default renderer must answer the style queries at export time.
		/// </summary>
		public bool CanExport(ILayer layer) {
			if(!FeatureManager.SupportsFeature("Rx5Export")) return false;
			if(layer.Type == LayerType.Bitmap) return false;
			return true;
		}

		public bool SupportsHierarchies => false;

		public bool IsDefault => false;

		public bool SupportsStreams => false;

		public bool SupportsLogicalNames => true;

		/// <summary>
		/// Stream targets are rejected here, which agrees with SupportsStreams returning false.
		/// </summary>
		public void Export(IMapLayer mapLayer, Stream targetStream, IBackend backend, IProject project, Progress outerProgress, string logicalName) {
			throw new NotSupportedException();
		}

		public void Export(ILayer layer, Stream targetStream, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Uses the map layer's active object and label renderers and the map's projection, so the
		/// file shows the layer as it is drawn on that map, including per-map visibility and
		/// anchors.
		/// </summary>
		public void Export(IMapLayer mapLayer, string filename, IBackend backend, IProject project, Progress outerProgress, string logicalName) {
			Export(filename, mapLayer.Layer, mapLayer, mapLayer.ActiveRenderer, mapLayer.LabelRenderer, mapLayer.Map.Projection, project, outerProgress, logicalName);
		}

		/// <summary>
		/// Without a map layer, the layer's default renderers and projection are used, and
		/// visibility, fixed-layout flags and scale bounds come from the layer itself.
		/// </summary>
		public void Export(ILayer layer, string filename, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName) {
			Export(filename, layer, null, layer.DefaultRenderer, layer.DefaultLabelRenderer, layer.DefaultProjection, project, outerProgress, logicalName);
		}

		/// <summary>
		/// Checks the feature again, so a caller that skipped CanExport still gets
		/// NotSupportedException before any file is created.
		/// </summary>
		private unsafe void Export(string filename, ILayer layer, IMapLayer mapLayer, ILayerRenderer objectRenderer, ILayerRenderer labelRenderer, IProjection projection, IProject project, Progress outerProgress, string logicalName) {
			if(!FeatureManager.SupportsFeature("Rx5Export")) throw new NotSupportedException();
			ExportLicensed(filename, layer, mapLayer, objectRenderer, labelRenderer, projection, project, outerProgress, logicalName);
		}

		/// <summary>
		/// Writes the whole file in one pass. The only back-patches are the stream-directory size
		/// and the offset and size at file position 380, which are written once the directory has
		/// been written.
		/// </summary>
		private unsafe void ExportLicensed(string filename, ILayer layer, IMapLayer mapLayer, ILayerRenderer objectRenderer, ILayerRenderer labelRenderer, IProjection projection, IProject project, Progress outerProgress, string logicalName) {

			// The transaction covers the whole export; the catch block below rolls it back and
			// rethrows on any failure, including I/O errors.
			layer.StartTransaction(null);
			try {
				// FileMode.Create truncates an existing file, so a failed export leaves whatever
				// bytes had been written up to that point.
				using(FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
				using(BinaryWriter writer = new BinaryWriter(fileStream)) {
					// The layer's table is given to the finder, and OrderEncodings sorts the
					// supported encodings in place; the first one is then used for the logical
					// name, column names and string values, and its charset byte goes into every
					// font.
					CodePageFinder codePageFinder = new CodePageFinder();
					codePageFinder.AddLayerTable(layer);
					Encoding[] encodings = Regio5AttributeTable.SupportedEncodings;
					codePageFinder.OrderEncodings(encodings, out int[] charSets);
					Encoding encoding = encodings[0];
					byte charSet = Regio5AttributeTable.EncodingToCharSet(encodings[0]);

					#region ---------- Write header file ----------

					// Header-Info schreiben
					byte[] headerLog = new byte[140];
					// Header layout: bytes 0–11 hold a fixed identifier, 12–15 the data version 5,
					// 16–19 the flag 0, 20–23 the file type and 24–122 the logical name; the rest
					// stays zero until the transform below runs.
					byte[] magicID = Tools.ConvertStringToAsciiBytes("MACONREGIO50");
					Array.Copy(magicID, 0, headerLog, 0, 12);
					Array.Copy(BitConverter.GetBytes(5), 0, headerLog, 12, 4);	// Xfr data version
					Array.Copy(BitConverter.GetBytes(0), 0, headerLog, 16, 4);	// bEncrypted = 0

					// File type codes: 0 for segmented area layers, 4 for other area layers, 1 for
					// lines and 2 for points. Any other layer type stays 0, so it is then treated
					// as segmented everywhere below.
					int objType = 0;
					switch(layer.Type) {
					case LayerType.Area:
						if(layer.Segmented) objType = 0;
						else objType = 4;
						break;
					case LayerType.Line: objType = 1; break;
					case LayerType.Point: objType = 2; break;
					}
					Array.Copy(BitConverter.GetBytes(objType), 0, headerLog, 20, 4);	// iFileType

					// Layer-Name als Ansi-String schreiben
					byte[] ansiName = encoding.GetBytes(logicalName);
					// At most 99 bytes of the encoded name are copied, so a longer name is cut off
					// and at least one zero byte remains before offset 123.
					Array.Copy(ansiName, 0, headerLog, 24, Math.Min(99, ansiName.Length));	// cLogicalName

					// Verschleierung des Headers
					fixed(byte* chpHead = headerLog) {
						// Transforms the header in place in three stages. First the first six
						// 32-bit words (bytes 0–23) are XORed with a constant. Then bytes 0–19 are
						// XORed with bytes 24–43. Last, starting at byte 20, each following 16-bit
						// word up to byte 119 is XORed with the previous word's new value and with
						// i multiplied by a constant. The stages must run in this order, because
						// each one reads bytes the previous one has already changed.
						long lLength = 50;
						uint* lpLong = (uint*)chpHead;
						unchecked {
							for(int i = 0; i < 6; ++i) *lpLong++ ^= 0xDEADBEEF;
							for(int i = 0; i < 20; ++i) chpHead[i] ^= chpHead[24 + i];
							ushort* usGen = (ushort*)(chpHead + 20);
							ushort usShifter = *usGen++;
							for(int i = 1; i < lLength; ++i, ++usGen) {
								ushort usH = usShifter;
								*usGen ^= (ushort)(usH ^ (short)(i * 52774));
								usShifter = *usGen;
							}
						}
					}
					// The header is written only after the transform, so exactly 140 transformed
					// bytes start the file.
					writer.Write(headerLog);

					#endregion

					// ObjectCount is an int, ColumnCount is cast to short, and the compression
					// flag is always 0.
					writer.Write(layer.ObjectCount);	// iObjects Objektanzahl
					writer.Write((short)layer.ColumnCount);	// iColumns Spaltenanzahl
					writer.Write((short)0);	// bCompressed

					// Berechne die Speicherplatzgröße der aktuellen Datentabelle
					int dataSize = 0;
					// Computes the size of one attribute record so that it matches what the object
					// loop writes: 4 bytes for Byte columns, written as Int32; 8 for numeric
					// columns, written as doubles; 1 for owner columns; and the encoded column
					// length plus one for strings. For example, one Byte column, one Double column
					// and a string column of encoded length 20 give 4+8+21 = 33.
					for(int c = 0; c < layer.ColumnCount; c++) {
						IColumn col = layer.GetColumn(c);
						switch(col.Type) {
						case ColumnType.Byte:
							dataSize += 4;
							break;
						case ColumnType.LongInteger:
						case ColumnType.Double:
						case ColumnType.Decimal:
							dataSize += 8;
							break;
						case ColumnType.String:
							if(col.IsOwnerColumn) ++dataSize;
							else dataSize += CodePageFinder.GetColLength(col.Length, encoding) + 1;
							break;
						}
					}
					// The free-space field is always written as 0.
					writer.Write(dataSize);	// lBytes
					writer.Write(0);	// lFreeSpace

					// Geometriestreambundle
					LayerStreamBundle streamBundle = layer.GetStreamBundle(true, true);
					int segmentUnits = 0;
					// Only segmented area layers store shared segment points; for every other file
					// type the count is 0 and no segment data follows.
					if(objType == 0) segmentUnits = layer.SegmentPointCount;

					writer.Write(segmentUnits);	// iSegPoints Stützpunktanzahl

					// Projektionsdaten schreiben
					{
						// Init Projection
						Regio5Projection oldProj = new Regio5Projection(projection.ProjectionCode);

						// The projection record is written from the layer's projection code and is
						// then also used to convert geo-fixed sizes in every style record.
						oldProj.WriteTo(writer);

						// Attributumformatierung
						ConvertedAttributes attrs = CreateAttributeList(layer, objectRenderer, labelRenderer, oldProj, charSet);

						// Skip Filter info
						writer.Write(0);
						writer.Write(0);
						// Prüfe, welche Labelspalten angezeigt werden sollen
						writer.Write(layer.ColumnCount);
						// Legende-Kram. Reserved
						writer.Write(new byte[16]);

						// The fixed-layout flags come from the map layer when there is one and
						// from the layer otherwise, and are written below as shorts with value 0
						// or 1.
						bool symbolsFixed, pensFixed, fontsFixed;
						if(mapLayer != null) {
							symbolsFixed = mapLayer.SymbolsAreLayoutFixed;
							pensFixed = mapLayer.PensAreLayoutFixed;
							fontsFixed = mapLayer.FontsAreLayoutFixed;
						} else {
							symbolsFixed = layer.SymbolsAreLayoutFixed;
							pensFixed = layer.PensAreLayoutFixed;
							fontsFixed = layer.FontsAreLayoutFixed;
						}

						TpSymbol symbol;
						// The layer-wide default of each kind is the last entry of its list.
						// CreateAttributeList adds a default when a list would otherwise be empty,
						// so it is normally the last distinct style found.
						if(attrs.Symbols.Count > 0) {
							symbol = attrs.Symbols[attrs.Symbols.Count - 1];
							symbol.WriteTo(writer);
						} else {
							symbol = ConvertSymbol(SymbolDescription.CreateDefault(), oldProj);
							symbol.WriteTo(writer);
						}

						TpBrush brush;
						if(attrs.Brushes.Count > 0) {
							brush = attrs.Brushes[attrs.Brushes.Count - 1];
							brush.WriteTo(writer);
						} else {
							brush = ConvertBrush(BrushDescription.CreateDefault());
							brush.WriteTo(writer);
						}

						if(attrs.Pens.Count > 0) {
							TpPen pen = attrs.Pens[attrs.Pens.Count - 1];
							pen.WriteTo(writer);
						} else {
							PenDescription penDesc = PenDescription.CreateDefault();
							ConvertPen(penDesc, out TpPen pen, out _, oldProj);
							pen.WriteTo(writer);
						}

						TpFont font;
						if(attrs.Fonts.Count > 0) {
							font = attrs.Fonts[attrs.Fonts.Count - 1];
							font.WriteTo(writer);
						} else {
							font = ConvertFont(FontDescription.CreateDefault(), 0, oldProj, charSet);
							font.WriteTo(writer);
						}

						if(attrs.Arrows.Count > 0) {
							TpArrow arrow = attrs.Arrows[attrs.Arrows.Count - 1];
							arrow.WriteTo(writer);
						} else {
							PenDescription penDesc = PenDescription.CreateDefault();
							ConvertPen(penDesc, out _, out TpArrow arrow, oldProj);
							arrow.WriteTo(writer);
						}

						// The layer-wide shadow record differs from the shadow table at the end of
						// the file, which holds a single record with color 0.
						TpShadow shadow = new TpShadow();
						shadow.Color = -1;	// Shadow ist keine Farbe, aber die Datenstruktur ist so, daß -1 für nicht Vordergrund steht
						shadow.WriteTo(writer);

						// The table font of column 0 stands for the whole table, converted with
						// angle 0.
						TpFont tableFont = ConvertFont(layer.GetColumn(0).TableFont, 0, oldProj, charSet);
						tableFont.WriteTo(writer);

						// Three fixed-layout flags and one zero short follow, each as a 2-byte
						// value.
						writer.Write((short)(symbolsFixed ? 1 : 0));
						writer.Write((short)(pensFixed ? 1 : 0));
						writer.Write((short)(fontsFixed ? 1 : 0));
						writer.Write((short)0);

						// Each scale bound is written divided by 3367 when it is positive.
						// Otherwise the lower bounds default to 0 and the upper bounds to 50000;
						// for example, a minimum object scale of 33670 is written as 10.0.
						VisibilityScaleBounds scaleBoundsLayer;
						if(mapLayer != null) scaleBoundsLayer = mapLayer.VisibilityScaleBounds;
						else scaleBoundsLayer = layer.VisibilityScaleBounds;

						if(scaleBoundsLayer.MinimumObjectScale > 0) writer.Write(scaleBoundsLayer.MinimumObjectScale / 3367d);
						else writer.Write(0d);
						if(scaleBoundsLayer.MaximumObjectScale > 0) writer.Write(scaleBoundsLayer.MaximumObjectScale / 3367d);
						else writer.Write(50000d);

						if(scaleBoundsLayer.MinimumLabelScale > 0) writer.Write(scaleBoundsLayer.MinimumLabelScale / 3367d);
						else writer.Write(0d);
						if(scaleBoundsLayer.MaximumLabelScale > 0) writer.Write(scaleBoundsLayer.MaximumLabelScale / 3367d);
						else writer.Write(50000d);

						// Counts parts, vertices and segments for the whole layer. Point layers
						// count one item and one vertex per object. Unsegmented layers add each
						// part's coordinate count. Segmented area layers count segments and add
						// each segment's length minus one; for example, segments of 4 and 3 points
						// give 5 vertices.
						int numItems = 0, numVertices = 0;
						int numSegs = 0;

						if(layer.Type == LayerType.Point) {
							numItems = numVertices = layer.ObjectCount;
						} else {
							for(int o = 0; o < layer.ObjectCount; o++) {
								IGeoObject obj = layer.GetGeoObject(o);
								ISegmentedGeoObject sobj = null;

								// The cast assumes that every object of a segmented area layer
								// implements ISegmentedGeoObject; a cast failure ends up in the
								// rollback path.
								if(objType == 0) sobj = (ISegmentedGeoObject)obj;

								numItems += obj.PartCount;
								for(int p = 0; p < obj.PartCount; p++) {
									if(sobj == null) {
										numVertices += obj.GetCoords(p).Length;
									} else {
										var segs = sobj.GetSegmentedCoords(p);
										foreach(var segDesc in segs) {
											++numSegs;
											numVertices += segDesc.Length - 1; // Overlapping points are only stored once, therefore decrement the segment size by one
										}
									}
								}
							}
						}

						writer.Write(numItems);
						writer.Write(numVertices);
						writer.Write(numSegs);	// iSegments
						// The file-end field is written as 0 and is not back-patched.
						writer.Write(0L);	// lFileEnd

						// Copies the shared segment points as pairs of Int32 values read from the
						// segment stream, writing each value multiplied by 0.000001 as a double,
						// the same scaling used for all coordinates below. For example, 12500000
						// becomes 12.5.
						if(objType == 0) {
							using(BinaryReader segmentReader = new BinaryReader(streamBundle.SegmentDataStream)) {
								for(int i = 0; i < segmentUnits * 2; i++) {
									var value = segmentReader.ReadInt32();
									double uturn = 0.000001 * value;
									writer.Write(uturn);
								}
							}
						}

						// Spaltenmetadaten schreiben
						short[] colTypes = new short[layer.ColumnCount];	// 0: Owner, positiv: int-Länge, negativ: -String-Länge
						// Every table uses the same 16-byte header: offset and size, both 16 plus
						// record size times count, a short flag of 1, a short record size and an
						// int count. Here the records are 200-byte column descriptions.
						writer.Write(16 + 200 * layer.ColumnCount);	// Offs
						writer.Write(16 + 200 * layer.ColumnCount);	// Size
						writer.Write((short)1);	// Flags
						writer.Write((short)200);	// Interrec-Size
						writer.Write(layer.ColumnCount);	// Interrec-Count

						// Each column record starts with its position, not its ColumnID, and then
						// holds up to 32 bytes of encoded name, zero-padded.
						for(int c = 0; c < layer.ColumnCount; c++) {
							IColumn col = layer.GetColumn(c);
							writer.Write(c);	// Column ID
							byte[] ansiColName = new byte[32];
							// Math.Min limits the number of characters, not bytes, so a multi-byte
							// encoding can produce more bytes than the 32-byte buffer holds.
							encoding.GetBytes(col.Name, 0, Math.Min(32, col.Name.Length), ansiColName, 0);
							writer.Write(ansiColName);	// Sz
							switch(col.Type) {
							case ColumnType.Byte:
								writer.Write((short)1);	// iDataType = short
								colTypes[c] = 1; // Int
								writer.Write((short)0);	// iDecPlaces
								break;
							case ColumnType.LongInteger:
							case ColumnType.Double:
							case ColumnType.Decimal:
								writer.Write((short)2);	// iDataType = double
								colTypes[c] = 2; // Double
								writer.Write((short)col.DecimalPlaces);	// iDecPlaces
								break;
							case ColumnType.String:
								writer.Write((short)3);	// iDataType = String
								if(col.IsOwnerColumn) {
									colTypes[c] = 0; // Owner
									writer.Write((short)1);	// iLength
								} else {
									// For example, an encoded length of 20 gives an iLength of 21
									// and a colTypes entry of ~21 = -22, which the object loop
									// turns back into a 21-byte field.
									colTypes[c] = (short)~(CodePageFinder.GetColLength(col.Length, encoding) + 1); // Text
									writer.Write((short)(CodePageFinder.GetColLength(col.Length, encoding) + 1));	// iLength
								}
								break;
							}

							writer.Write((short)(col.IsVisible ? 1 : 0));	// bVisible
							writer.Write((short)(col.IsLocked ? 1 : 0));	// bLocked
							// The display width is converted from layout units to points and then
							// divided by 6.5.
							writer.Write(UnitConverter.LayoutUnitsToPoint(col.DisplayWidth) / 6.5);	// dWidth
							// Center alignments map to 2 and right alignments to 1; left and any
							// other alignment map to 0.
							switch(col.Alignment) {
							case ContentAlignment.TopCenter:
							case ContentAlignment.MiddleCenter:
							case ContentAlignment.BottomCenter:
								writer.Write((short)2);	// iAlignment center
								break;
							case ContentAlignment.TopRight:
							case ContentAlignment.MiddleRight:
							case ContentAlignment.BottomRight:
								writer.Write((short)1);	// iAlignment right
								break;
							case ContentAlignment.TopLeft:
							case ContentAlignment.MiddleLeft:
							case ContentAlignment.BottomLeft:
							default:
								writer.Write((short)0);	// iAlignment left
								break;
							}

							writer.Write((short)(col.ShowThousandSeparator ? 1 : 0));	// bTausender
							writer.Write((short)(col.IsMultiline ? 1 : 0));	// bMultiline
							writer.Write((short)0);	// bID
							writer.Write((short)0);	// bOwner
							writer.Write((short)0);	// bThematic
							// SFI-Block
							writer.Write(new byte[100]);
							writer.Write((short)0);	// Abbreviation
							writer.Write((short)0);	// bReadOnly

							// Column Sums
							writer.Write((double)col.ColumnSum);

							// Col statistics
							if(col.Type == ColumnType.String) writer.Write((short)0);
							else writer.Write((short)1);

							writer.Write(col.IsIDColumn ? (short)1 : (short)0);
							writer.Write(col.IsOwnerColumn ? (short)1 : (short)0);

							// Attribute-Related
							writer.Write((short)0);
							// The table font colors are stored as color references for each
							// column.
							writer.Write(Regio5AttributeTable.ConvertToColorRef(col.TableFont.Foreground));
							writer.Write(Regio5AttributeTable.ConvertToColorRef(col.TableFont.Background));
							writer.Write(0L);	// lReserved1
						}

						// Whichever columns have been chosen to be shown as label columns
						writer.Write(layer.ColumnCount * 4 + 16);
						writer.Write(layer.ColumnCount * 4 + 16);
						writer.Write((short)1);
						writer.Write((short)4);
						writer.Write(layer.ColumnCount);
						for(int c = 0; c < layer.ColumnCount; c++) writer.Write(c);

						// Without a label renderer, an empty label-column table is written: 16
						// bytes of header and a count of 0.
						if(labelRenderer == null) {
							writer.Write(16);
							writer.Write(16);
							writer.Write((short)1);
							writer.Write((short)4);
							writer.Write(0);
						} else {
							// The renderer's COLUMNS parameter holds ColumnIDs, which are turned
							// into column positions here. IDs that match no column are dropped,
							// and the order follows the renderer's list.
							int[] labelColumnIndices = (int[])labelRenderer.GetParameter("COLUMNS");
							List<int> labelCols = new List<int>();
							foreach(int idx in labelColumnIndices) {
								for(int c = 0; c < layer.ColumnCount; ++c) {
									if(layer.GetColumn(c).ColumnID == idx) {
										// The indices from C# are 0-based
										labelCols.Add(c);
										break;
									}
								}
							}
							writer.Write(labelCols.Count * 4 + 16);
							writer.Write(labelCols.Count * 4 + 16);
							writer.Write((short)1);
							writer.Write((short)4);
							writer.Write(labelCols.Count);
							foreach(int c in labelCols) writer.Write(c);
						}

						_ = project.Backend.DistrictFacade;

						#region ---------- Write Objects ----------

						// Objekte scheiben
						for(int o = 0; o < layer.ObjectCount; o++) {
							int objKey = layer.GetObjectKey(o);
							int objIndex = layer.SortedIndexToUnsortedIndex_Impl(o);

							// ------------------
							IGeoObject obj = layer.GetGeoObject(o);

							// iPoints
							switch(objType) {
							// The per-object type code differs from the header file type: file
							// types 0, 1, 2 and 4 become 2, 1, 0 and 3.
							case 0: writer.Write(2); break;
							case 1: writer.Write(1); break;
							case 2: writer.Write(0); break;
							case 4: writer.Write(3); break;
							}

							// Flags
							int flags = 0;	// Visibility, Aggregation, Anchor, Legend, reserved
							// Bit 1 marks an invisible object, bit 4096 an aggregation-locked one,
							// 8 a label whose position is not Free, the values 16 to 80 encode a
							// free label's outer alignment, and 4 a label that is not set to
							// Never. For example, a hidden object with a free TopLeft label that
							// may be shown gives 1|56|4 = 61.
							if(mapLayer != null) {
								if(!mapLayer.IsObjectVisible(objKey)) flags |= 1;
							} else {
								if(!layer.IsObjectDefaultVisible(o)) flags |= 1;
							}
							if(layer.IsObjectAggregationLocked(o)) flags |= 4096;

							// Beschriftung / Lage
							Point anchor = obj.Centroid;
							float labelAngle = 0;
							// Without a label renderer, the label anchor stays at the centroid
							// with angle 0, and no label bits are set.
							if(labelRenderer != null) {
								LabelPosition labelPos = (LabelPosition)labelRenderer.GetParameter("POSITION", objKey);
								anchor = labelPos.LabelAnchor;
								labelAngle = labelPos.Angle;
								if(labelPos.PositionType == LabelPositionType.Free) {
									switch(labelPos.OuterAlignment) {
									case ContentAlignment.TopLeft: flags |= 56; break;
									case ContentAlignment.TopCenter: flags |= 32; break;
									case ContentAlignment.TopRight: flags |= 80; break;
									case ContentAlignment.MiddleLeft: flags |= 16; break;
									case ContentAlignment.MiddleCenter: flags |= 48; break;
									case ContentAlignment.MiddleRight: flags |= 24; break;
									case ContentAlignment.BottomLeft: flags |= 64; break;
									case ContentAlignment.BottomCenter: flags |= 40; break;
									case ContentAlignment.BottomRight: flags |= 72; break;
									}
								} else flags |= 8;
								if(labelPos.Visibility != LabelVisibility.Never) flags |= 4; // Wertung: Legendeneintrag anzeigen
							}

							// The geo anchor is the centroid unless a map layer supplies its own
							// anchor point for the object.
							Point geoAnchor = obj.Centroid;
							if(mapLayer != null) geoAnchor = mapLayer.GetGeoAnchorPoint(objKey);

							writer.Write(flags);

							// Coordinates are written as doubles scaled by 0.000001, label anchor
							// first and geo anchor second, followed by 8 reserved bytes.
							writer.Write(anchor.X * 0.000001);
							writer.Write(anchor.Y * 0.000001);

							writer.Write(geoAnchor.X * 0.000001);
							writer.Write(geoAnchor.Y * 0.000001);

							writer.Write(0L);	// reserved, alignment

							// Style
							switch(objType) {
							case 0: // Polygon
							case 4: // Polyline
							{
								// Query cur brush
								BrushDescription brushD = (BrushDescription)objectRenderer.GetParameter("Q_BRUSH", objIndex);
								int brushIdx = attrs.BrushMapping[brushD];
								writer.Write(brushIdx);

								PenDescription penD = (PenDescription)objectRenderer.GetParameter("Q_PEN", objIndex);
								PairOf<int> penArrowIdx = attrs.PenMapping[penD];
								int penIdx = penArrowIdx[0];
								writer.Write(penIdx);

								int fontIdx = 0;
								if(labelRenderer != null) {
									FontDescription fontD = (FontDescription)labelRenderer.GetParameter("FONT_I", objIndex);
									// The key must match a pair CreateAttributeList stored; it
									// used the POSITION_I parameter with the unsorted index, while
									// this angle comes from POSITION with the object key.
									fontIdx = attrs.FontMapping[new KeyValuePair<FontDescription, float>(fontD, labelAngle)];
								}
								writer.Write(fontIdx);
							}
							break;
							case 1: // Linie
							{
								// Query cur brush
								PenDescription penD = (PenDescription)objectRenderer.GetParameter("Q_PEN", objIndex);
								PairOf<int> penArrowIdx = attrs.PenMapping[penD];
								int penIdx = penArrowIdx[0];
								writer.Write(penIdx);

								int fontIdx = 0;
								if(labelRenderer != null) {
									FontDescription fontD = (FontDescription)labelRenderer.GetParameter("FONT_I", objIndex);
									fontIdx = attrs.FontMapping[new KeyValuePair<FontDescription, float>(fontD, labelAngle)];
								}
								writer.Write(fontIdx);

								// The arrow index is the second element of the pen's pair, so a
								// line's pen and arrow always come from the same pen description.
								int arrowIdx = penArrowIdx[1];
								writer.Write(arrowIdx);
							}
							break;
							case 2: // Symbol
							{
								SymbolDescription symbolD = (SymbolDescription)objectRenderer.GetParameter("Q_SYMBOL", objIndex);
								int symbolIdx = attrs.SymbolMapping[symbolD];
								writer.Write(symbolIdx);

								int fontIdx = 0;
								if(labelRenderer != null) {
									FontDescription fontD = (FontDescription)labelRenderer.GetParameter("FONT_I", objIndex);
									fontIdx = attrs.FontMapping[new KeyValuePair<FontDescription, float>(fontD, labelAngle)];
								}
								writer.Write(fontIdx);
							}
							break;
							}

							// Attributes
							for(int c = 0; c < layer.ColumnCount; c++) {
								object value = layer[c, o];
								switch(colTypes[c]) {
								case 1:
									if(value == null || Convert.IsDBNull(value)) writer.Write(0);
									else writer.Write(Convert.ToInt32(value));
									break;
								case 2:
									if(value == null || Convert.IsDBNull(value)) writer.Write(0.0);
									else writer.Write(Convert.ToDouble(value));
									break;
								case 0:
									writer.Write((byte)0);
									break;
								default:
									// The string field has a fixed width, so a value encoded to
									// fewer bytes is padded with zeros. GetBytes throws if the
									// encoded value is longer than the field.
									byte[] ansiVal = new byte[~colTypes[c]];
									if(value != null && !Convert.IsDBNull(value)) {
										string valueStr = value.ToString();
										encoding.GetBytes(valueStr, 0, valueStr.Length, ansiVal, 0);
									}
									writer.Write(ansiVal);
									break;
								}
							}

							// Geometrie
							switch(objType) {
							case 0: // Polygon
								// For segmented areas, each part lists the segments it references
								// instead of coordinates; the point count per part sums the full
								// segment lengths.
								ISegmentedGeoObject sobj = (ISegmentedGeoObject)obj;

								writer.Write(sobj.PartCount);		// lCount
								foreach(var part in sobj.GetSegmentedCoords()) {
									writer.Write(part.Length);		// lSegments
									int partPoints = 0;
									foreach(var segDesc in part) partPoints += segDesc.Length;
									writer.Write(partPoints);
									foreach(var segDesc in part) {
										writer.Write(segDesc.Length);	// lPoints
										// Each segment reference is the offset shifted left by
										// one, with bit 31 set for backward segments. For example,
										// offset 5 read backward gives 10 | 0x80000000 =
										// 0x8000000A.
										uint segRef = (uint)(int)segDesc.Offset;
										segRef <<= 1;
										if(!segDesc.Forward) segRef |= (1U << 31);
										writer.Write(segRef);
									}
								}
								break;
							case 1: // Line
								// Lines and unsegmented areas write the part count, then each
								// part's point count and its scaled X/Y pairs.
								writer.Write(obj.PartCount);		// lCount
								foreach(Point[] part in obj.GetCoords()) {
									writer.Write(part.Length);		// lPoints
									foreach(Point p in part) {
										writer.Write(p.X * 0.000001);
										writer.Write(p.Y * 0.000001);
									}
								}
								break;
							case 2: // Point
								// A point object writes a count of 1 and only the first coordinate
								// of its first part.
								writer.Write(1);		// lCount

								Point pt = obj.GetCoords(0, 0);
								writer.Write(pt.X * 0.000001);
								writer.Write(pt.Y * 0.000001);
								break;
							case 4: // Polyline
								writer.Write(obj.PartCount);
								foreach(Point[] part in obj.GetCoords()) {
									writer.Write(part.Length);
									foreach(Point p in part) {
										writer.Write(p.X * 0.000001);
										writer.Write(p.Y * 0.000001);
									}
								}
								break;
							}
						}
						#endregion
						// Stream-Directory-Größe distHeader.iObjectsOffs

						long streamDirDataLocation = fileStream.Position;
						writer.Write(0);	// writte actual Size later

						// Wir schreiben einfach alles - schaden kann es nicht und in den alten Formaten (z.Bsp Eigene Filter!) ist es anscheinend auch so.
						// Brush-Table
						writer.Write(16 + 32 * attrs.Brushes.Count);
						writer.Write(16 + 32 * attrs.Brushes.Count);
						writer.Write((short)1);
						writer.Write((short)32);
						writer.Write(attrs.Brushes.Count);
						foreach(TpBrush b in attrs.Brushes) b.WriteTo(writer);

						// Pen-Table
						writer.Write(16 + 64 * attrs.Pens.Count);
						writer.Write(16 + 64 * attrs.Pens.Count);
						writer.Write((short)1);
						writer.Write((short)64);
						writer.Write(attrs.Pens.Count);
						foreach(var p in attrs.Pens) p.WriteTo(writer);

						// Symbol-Table
						writer.Write(16 + 276 * attrs.Symbols.Count);
						writer.Write(16 + 276 * attrs.Symbols.Count);
						writer.Write((short)1);
						writer.Write((short)276);
						writer.Write(attrs.Symbols.Count);
						foreach(var s in attrs.Symbols) s.WriteTo(writer);

						// Font-Table
						writer.Write(16 + 76 * attrs.Fonts.Count);
						writer.Write(16 + 76 * attrs.Fonts.Count);
						writer.Write((short)1);
						writer.Write((short)76);
						writer.Write(attrs.Fonts.Count);
						foreach(var f in attrs.Fonts) f.WriteTo(writer);

						// Arrow-Table
						writer.Write(16 + 24 * attrs.Arrows.Count);
						writer.Write(16 + 24 * attrs.Arrows.Count);
						writer.Write((short)1);
						writer.Write((short)24);
						writer.Write(attrs.Arrows.Count);
						foreach(var a in attrs.Arrows) a.WriteTo(writer);

						// Shadow-Table
						writer.Write(36);
						writer.Write(36);
						writer.Write((short)1);
						writer.Write((short)20);
						writer.Write(1);
						// The shadow table always holds exactly one 20-byte record with color 0,
						// zero reserved fields and a zero offset, which gives 16+20 = 36.
						TpShadow shade = new TpShadow();
						shade.Color = 0;
						shade.lReserved1 = shade.lReserved2 = 0;
						shade.szOffset = new Size(0, 0);
						shade.WriteTo(writer);

						// Update size of stream directory
						long dirSize = fileStream.Position - streamDirDataLocation;

						fileStream.Position = streamDirDataLocation;
						writer.Write((int)dirSize);

						// Update iObjectsOffs
						fileStream.Position = 380;
						writer.Write((int)streamDirDataLocation);

						// Rewrite write string size for backwards compatibility
						writer.Write((int)dirSize);
						// The stream is moved back to the end of the directory so that its
						// position is at the end of the written data when the writer is disposed.
						fileStream.Position = streamDirDataLocation + dirSize;
					}
				}
				// The commit happens only after both using blocks have closed the file.
				layer.CommitTransaction();
			} catch {
				// Any exception, including one from the transaction code, rolls back the layer
				// transaction and is rethrown unchanged.
				layer.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Walks every object in sorted order, queries the renderers by unsorted index and fills
		/// the style tables. Lookups are two-level: a description already in a mapping is skipped,
		/// otherwise it is converted, and a converted record equal to one already in the list
		/// reuses that index. Each list then gets a default entry if it is still empty, so the
		/// brush, pen, arrow, font and symbol lists are never empty.
		/// </summary>
		private static ConvertedAttributes CreateAttributeList(ILayer layer, ILayerRenderer objRenderer, ILayerRenderer labelRenderer, Regio5Projection oldProj, byte charset) {
			ConvertedAttributes result = new ConvertedAttributes();

			// Brushes, Pens (incl. Marker) and Symbols per object
			for(int i = 0; i < layer.ObjectCount; ++i) {
				int objIndex = layer.SortedIndexToUnsortedIndex_Impl(i);
				// Build brush/pen/symbol table
				if(layer.Type == LayerType.Area) {
					BrushDescription brushD = (BrushDescription)objRenderer.GetParameter("Q_BRUSH", objIndex);
					if(!result.BrushMapping.ContainsKey(brushD)) {
						TpBrush step2 = ConvertBrush(brushD);
						int tpBrushIdx = result.Brushes.IndexOf(step2);
						if(tpBrushIdx < 0) {
							tpBrushIdx = result.Brushes.Count;
							result.Brushes.Add(step2);
						}
						result.BrushMapping[brushD] = tpBrushIdx;
					}
				}

				if(layer.Type == LayerType.Point) {
					SymbolDescription symDesc = (SymbolDescription)objRenderer.GetParameter("Q_SYMBOL", objIndex);
					if(!result.SymbolMapping.ContainsKey(symDesc)) {
						TpSymbol step2 = ConvertSymbol(symDesc, oldProj);
						int tpSymIdx = result.Symbols.IndexOf(step2);
						if(tpSymIdx < 0) {
							tpSymIdx = result.Symbols.Count;
							result.Symbols.Add(step2);
						}
						result.SymbolMapping[symDesc] = tpSymIdx;
					}
				} else {
					PenDescription penD = (PenDescription)objRenderer.GetParameter("Q_PEN", objIndex);
					if(!result.PenMapping.ContainsKey(penD)) {
						// The pen and arrow from one description are deduplicated on their own, so
						// two pens can share an arrow index and the reverse.
						ConvertPen(penD, out TpPen pen, out TpArrow arrow, oldProj);
						int penIdx = result.Pens.IndexOf(pen);
						if(penIdx < 0) {
							penIdx = result.Pens.Count;
							result.Pens.Add(pen);
						}

						int arrowIdx = result.Arrows.IndexOf(arrow);
						if(arrowIdx < 0) {
							arrowIdx = result.Arrows.Count;
							result.Arrows.Add(arrow);
						}

						result.PenMapping[penD] = new PairOf<int>(penIdx, arrowIdx);
					}
				}

				// Fonts are collected only when there is a label renderer; the angle from
				// POSITION_I becomes part of both the key and the converted record.
				if(labelRenderer != null) {
					FontDescription fontD = (FontDescription)labelRenderer.GetParameter("FONT_I", objIndex);
					LabelPosition labelPos = (LabelPosition)labelRenderer.GetParameter("POSITION_I", objIndex);
					KeyValuePair<FontDescription, float> fontPlus = new KeyValuePair<FontDescription, float>(fontD, labelPos.Angle);
					if(!result.FontMapping.ContainsKey(fontPlus)) {
						TpFont step2 = ConvertFont(fontD, labelPos.Angle, oldProj, charset);
						int tpFontIdx = result.Fonts.IndexOf(step2);
						if(tpFontIdx < 0) {
							tpFontIdx = result.Fonts.Count;
							result.Fonts.Add(step2);
						}
						result.FontMapping[fontPlus] = tpFontIdx;
					}
				}
			}

			// The default brush, pen, font and symbol entries are also added to the mappings, with
			// index 0 and angle 0 for the font, so they can be looked up like any other
			// description.
			if(result.Brushes.Count == 0) {
				BrushDescription brushD = BrushDescription.CreateDefault();
				result.Brushes.Add(ConvertBrush(brushD));
				result.BrushMapping[brushD] = 0;
			}
			if(result.Pens.Count == 0) {
				PenDescription penD = PenDescription.CreateDefault();
				ConvertPen(penD, out TpPen pen, out TpArrow arrow, oldProj);
				result.Pens.Add(pen);
				result.Arrows.Add(arrow);
				result.PenMapping[penD] = new PairOf<int>(0, 0);
			}
			if(result.Fonts.Count == 0) {
				FontDescription fontD = FontDescription.CreateDefault();
				result.Fonts.Add(ConvertFont(fontD, 0, oldProj, charset));
				result.FontMapping[new KeyValuePair<FontDescription, float>(fontD, 0)] = 0;
			}
			if(result.Symbols.Count == 0) {
				SymbolDescription symbolD = SymbolDescription.CreateDefault();
				result.Symbols.Add(ConvertSymbol(symbolD, oldProj));
				result.SymbolMapping[symbolD] = 0;
			}

			return result;
		}

		/// <summary>
		/// Converts a symbol description into a symbol record with resource ID 1.
		/// </summary>
		private static TpSymbol ConvertSymbol(SymbolDescription sd, Regio5Projection oldProj) {
			TpSymbol item = new TpSymbol();

			item.Color = (int)Regio5AttributeTable.ConvertToColorRef(sd.Color);
			// The color becomes -1 unless the symbol uses a variable color and not its original
			// color.
			if(!sd.UsesVariableColor || sd.UsesOriginalColor) item.Color = -1;
			item.ResourceID = 1;
			// Geo-fixed symbols get bFix 0 and a size converted from map units through the
			// projection; all other symbols get bFix 1 and their size rounded as given.
			if(sd.Fixation == SizeFixationType.Geo) {
				item.bFix = 0; item.lSize = (int)Math.Round(oldProj.ConvertFromMapUnits(sd.Size));
			} else {
				item.bFix = 1; item.lSize = (int)Math.Round(sd.Size);
			}

			return item;
		}

		/// <summary>
		/// Converts a brush description; the background mode is 2 by default and becomes 1 when the
		/// background converts to -1, in which case Color2 is set to white.
		/// </summary>
		private static TpBrush ConvertBrush(BrushDescription bd) {
			TpBrush item = new TpBrush();

			item.BkMode = 2;
			item.Color1 = (int)Regio5AttributeTable.ConvertToColorRef(bd.Foreground);
			item.Color2 = (int)Regio5AttributeTable.ConvertToColorRef(bd.Background);

			if(item.Color2 == -1) {
				item.BkMode = 1;
				item.Color2 = 0xFFFFFF;
			}

			// A foreground that converts to -1 gives brush type 0 with color 0 and returns before
			// the pattern or gradient fields are set.
			if(item.Color1 == -1) {
				item.Type = 0;
				item.Color1 = 0;
				return item;
			}

			switch(bd.Type) {
			case BrushType.Solid: item.Type = 1; break;
			case BrushType.Pattern: item.Type = 3;
				byte[] bitPattern = bd.BitPattern;
				// Wandle 8byte-BitPattern in 16byte-BitPattern
				byte[] bitmapData = new byte[16];
				for(int l = 0; l < 8; l++) {
					bitmapData[2 * l] = bitPattern[l];
					bitmapData[2 * l + 1] = 0;
				}
				item.Info1 = BitConverter.ToUInt64(bitmapData, 0);
				item.Info2 = BitConverter.ToUInt64(bitmapData, 8);
				break;
			case BrushType.Gradient:
				item.Type = 4;
				switch(bd.GradientType) {
				// The angle is brought into [0, 360) and sorted into 45° sectors centred on
				// multiples of 45°. Sectors from 112.5° to 292.5° reuse the codes of the opposite
				// direction and swap the two colors. For example, -30 becomes 330 and gives 6 with
				// colors unchanged, while 180 gives 0 with colors swapped.
				case GradientType.Linear:
					while(bd.GradientAngle < 0) bd.GradientAngle += 360; // Define order also for edge cases at 0°
					while(bd.GradientAngle >= 360) bd.GradientAngle -= 360;
					// These assignments change bd.GradientAngle on the passed description.
					if(bd.GradientAngle < 22.5 || bd.GradientAngle >= 360 - 22.5) item.Info1 = 0;
					else if(bd.GradientAngle >= 22.5 && bd.GradientAngle < 67.5) item.Info1 = 4;
					else if(bd.GradientAngle >= 67.5 && bd.GradientAngle < 112.5) item.Info1 = 2;
					else if(bd.GradientAngle >= 112.5 && bd.GradientAngle < 157.5) {
						item.Info1 = 6;
						int swap = item.Color1; item.Color1 = item.Color2; item.Color2 = swap;
					} else if(bd.GradientAngle >= 157.5 && bd.GradientAngle < 157.5 + 45) {
						item.Info1 = 0;
						int swap = item.Color1; item.Color1 = item.Color2; item.Color2 = swap;
					} else if(bd.GradientAngle >= 202.5 && bd.GradientAngle < 202.5 + 45) {
						item.Info1 = 4;
						int swap = item.Color1; item.Color1 = item.Color2; item.Color2 = swap;
					} else if(bd.GradientAngle >= 247.5 && bd.GradientAngle < 247.5 + 45) {
						item.Info1 = 2;
						int swap = item.Color1; item.Color1 = item.Color2; item.Color2 = swap;
					} else if(bd.GradientAngle >= 247.5 + 45 && bd.GradientAngle < 247.5 + 90) {
						item.Info1 = 6;
					}
					break;
				case GradientType.LinearOut:
					while(bd.GradientAngle < 0) bd.GradientAngle += 180; // Define order also for edge cases at 0°
					while(bd.GradientAngle >= 180) bd.GradientAngle -= 180;
					// Outward linear gradients are symmetric, so the angle is taken modulo 180 and
					// mapped to 1, 5, 3 or 7 with no color swap.
					if(bd.GradientAngle < 22.5 || bd.GradientAngle >= 157.5) item.Info1 = 1;
					else if(bd.GradientAngle >= 22.5 && bd.GradientAngle < 67.5) item.Info1 = 5;
					else if(bd.GradientAngle >= 67.5 && bd.GradientAngle < 112.5) item.Info1 = 3;
					else if(bd.GradientAngle >= 112.5 && bd.GradientAngle <= 157.5) item.Info1 = 7;
					break;
				// The circle, rectangle and balloon gradients have fixed codes 8, 9 and 11; any
				// other gradient type leaves Info1 unset.
				case GradientType.CircleOut: item.Info1 = 8; break;
				case GradientType.RectangleOut: item.Info1 = 9; break;
				case GradientType.Balloon: item.Info1 = 11; break;
				}
				break;
			// Texture brushes store the internal texture ID in Info1.
			case BrushType.Texture: item.Type = 5; item.Info1 = (uint)bd.InternalTextureID; break;
			}
			return item;
		}

		/// <summary>
		/// Converts a pen description into a pen record of up to three layered parts, plus an arrow
		/// record for its start and end markers.
		/// </summary>
		private static void ConvertPen(PenDescription pd, out TpPen pen, out TpArrow arrow, Regio5Projection oldProj) {
			pen = new TpPen();
			arrow = new TpArrow();

			int numParts = 0;
			// Only leading parts count: counting stops at the first part that is beyond the array,
			// fully transparent, or not of positive width, which also covers NaN. For example,
			// widths of 60, 40 and 0 percent give 2 parts.
			for(int i = 0; i < 3; ++i) {
				if(pd.Parts.Length <= i || pd.Parts[i].Foreground.A <= 0 || !(pd.Parts[i].PercentWidth > 0)) break;
				++numParts;
			}

			// Parts fill Item1, Item2 and Item3 in order, each scaled by the pen's overall size
			// and fixation.
			if(numParts > 0) {
				ConvertPenPart(pd.Parts[0], pd.Size, pd.Fixation, ref pen.Item1, oldProj);
				if(numParts > 1) {
					ConvertPenPart(pd.Parts[1], pd.Size, pd.Fixation, ref pen.Item2, oldProj);
					if(numParts > 2) {
						ConvertPenPart(pd.Parts[2], pd.Size, pd.Fixation, ref pen.Item3, oldProj);
					}
				}
			}
			if(pd.Fixation == SizeFixationType.Geo) {
				pen.bFix = 0;
			} else {
				pen.bFix = 1;
			}
			pen.NumItems = (short)numParts;
			// The start and end style codes differ: TriangleArrow is 3 at the start and 2 at the
			// end, and FancyArrow is 2 at the start and 4 at the end.
			switch(pd.StartArrow.Style) {
			case ArrowStyle.None: arrow.StartStyle = 0; break;
			case ArrowStyle.VArrow: arrow.StartStyle = 1; break;
			case ArrowStyle.TriangleArrow: arrow.StartStyle = 3; break;
			case ArrowStyle.FancyArrow: arrow.StartStyle = 2; break;
			case ArrowStyle.Circle: arrow.StartStyle = 6; break;
			case ArrowStyle.Diamond: arrow.StartStyle = 7; break;
			}
			switch(pd.EndArrow.Style) {
			case ArrowStyle.None: arrow.EndStyle = 0; break;
			case ArrowStyle.VArrow: arrow.EndStyle = 1; break;
			case ArrowStyle.TriangleArrow: arrow.EndStyle = 2; break;
			case ArrowStyle.FancyArrow: arrow.EndStyle = 4; break;
			case ArrowStyle.Circle: arrow.EndStyle = 6; break;
			case ArrowStyle.Diamond: arrow.EndStyle = 7; break;
			}

			// Arrow sizes are rounded as given, without projection conversion, whatever the pen's
			// fixation.
			arrow.StartWidth = (int)Math.Round(pd.StartArrow.Width);
			arrow.StartLength = (int)Math.Round(pd.StartArrow.Length);
			arrow.EndWidth = (int)Math.Round(pd.EndArrow.Width);
			arrow.EndLength = (int)Math.Round(pd.EndArrow.Length);
		}

		/// <summary>
		/// Fills one pen layer: a foreground that converts to -1 becomes black, and a background
		/// that converts to -1 gives background mode 1 with white.
		/// </summary>
		private static void ConvertPenPart(PenPartDescription part, float outerSize, SizeFixationType fixation, ref TpPenItem penItem, Regio5Projection oldProj) {
			penItem.Color1 = (int)Regio5AttributeTable.ConvertToColorRef(part.Foreground);
			if(penItem.Color1 == -1) penItem.Color1 = 0;
			penItem.Color2 = (int)Regio5AttributeTable.ConvertToColorRef(part.Background);
			if(penItem.Color2 == -1) {
				penItem.BkMode = 1;
				penItem.Color2 = 0xFFFFFF;
			}
			// The width is the outer size times the part's percentage, converted through the
			// projection for geo-fixed pens. For example, a fixed size of 10 at 50% gives 5.
			if(fixation == SizeFixationType.Geo) {
				penItem.Width = (int)Math.Round(oldProj.ConvertFromMapUnits(outerSize * part.PercentWidth / 100f));
			} else {
				penItem.Width = (int)Math.Round(outerSize * part.PercentWidth / 100f);
			}
			// Style codes: 1 for dashes, 3 for dash-dot, 4 for dash-dot-dot and 2 for dots; solid
			// and any other dash style keep 0.
			penItem.Style = 0;
			switch(part.DashStyle) {
			case RegioDashStyle.Dash: case RegioDashStyle.LongDash: case RegioDashStyle.ShortDash: case RegioDashStyle.DenseDash: case RegioDashStyle.SparseDash:
				penItem.Style = 1;
				break;
			case RegioDashStyle.DashDot: case RegioDashStyle.LongDashDot:
				penItem.Style = 3;
				break;
			case RegioDashStyle.DashDotDot: case RegioDashStyle.LongDashDotDot: case RegioDashStyle.ShortDashDotDot:
				penItem.Style = 4;
				break;
			case RegioDashStyle.Dot: case RegioDashStyle.DenseDot:
				penItem.Style = 2;
				break;
			case RegioDashStyle.Solid:
				penItem.Style = 0;
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Converts a font description and label angle into a font record whose remaining fields
		/// are filled from the description or set to 0.
		/// </summary>
		private unsafe static TpFont ConvertFont(FontDescription fd, float angle, Regio5Projection oldProj, byte charset) {
			TpFont item = new TpFont();
			item.TextColor = (int)Regio5AttributeTable.ConvertToColorRef(fd.Foreground);
			item.BackgroundColor = (int)Regio5AttributeTable.ConvertToColorRef(fd.Background);
			// The background color is kept only for outline text; otherwise mode 1 with white is
			// used, and for outline text mode 2 with its converted background.
			if(fd.Effect != FontEffect.Outline) item.BackgroundColor = -1; // Hintergrund nur für Outline-Text
			// Setup background mode
			if(item.BackgroundColor == -1) {
				item.BkMode = 1;
				item.BackgroundColor = 0xFFFFFF;
			} else
				item.BkMode = 2;

			// The face name is encoded with Encoding.Default, not with the encoding chosen for the
			// file, and copied byte by byte into the face name buffer.
			byte[] ansiFontName = Encoding.Default.GetBytes(fd.FontFamily);
			for(int i = 0; i < ansiFontName.Length; ++i) item._lfFaceName[i] = ansiFontName[i];

			item.bFix = fd.Fixation == SizeFixationType.Geo ? (short)0 : (short)1;
			item.lfCharSet = charset;
			item.lfClipPrecision = 0;
			// Escapement is in tenths of a degree with the sign reversed, and orientation gets the
			// same value; for example, an angle of 45 gives -450.
			item.lfEscapement = (int)(-10 * angle);
			// Geo-fixed fonts convert their size from map units through the projection; all others
			// convert layout units to points.
			if(item.bFix == 0) item.lfHeight = (int)Math.Round(oldProj.ConvertFromMapUnits(fd.Size));
			else item.lfHeight = (int)Math.Round(UnitConverter.LayoutUnitsToPoint(fd.Size));
			item.lfItalic = (byte)((fd.Style & System.Drawing.FontStyle.Italic) == 0 ? 0 : 1);
			item.lfOrientation = item.lfEscapement;
			item.lfOutPrecision = 0;
			item.lfPitchAndFamily = 0;
			item.lfQuality = 0;
			item.lfStrikeOut = (byte)((fd.Style & System.Drawing.FontStyle.Strikeout) == 0 ? 0 : 1);
			item.lfUnderline = (byte)((fd.Style & System.Drawing.FontStyle.Underline) == 0 ? 0 : 1);
			item.lfWeight = (fd.Style & System.Drawing.FontStyle.Bold) == 0 ? 400 : 700; // levels of bold (normal, semi, bold) NOT considered
			item.lfWidth = 0;
			return item;
		}
	}
}
