/*
 * Reads an RX5 layer file into a new layer of the project. IsRX5Template undoes the XOR passes
 * over the 140-byte header, checks the identifier and yields the logical name, file type and
 * encrypted flag; CanImport and the preview methods use nothing else. ImportLicensed copies the
 * file into memory, passing the body through MixupStream when the encrypted flag is set, and reads
 * the layer head. One Analyze method per file type then records each object's offset, bounding box
 * and Hilbert code and sorts them. In that sorted order the matching Import…Object method writes
 * geometry, the data record and the renderer styles, all inside one layer transaction that an
 * exception rolls back.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Drawing;
using System.Text;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Shared;
#endregion

namespace SymeLor.GeoMarketing.Filters
{
    /// <summary>
    /// Handles import of the legacy RX5 file format.
    /// </summary>
	public class Rx5ImportFilter : IImportFilter
	{
		/// <summary>
		/// Creates a new instance of the <see cref="Rx5ImportFilter"/> class.
		/// </summary>
		public Rx5ImportFilter()
		{
		}

		/// <summary>
		/// Reads the first 140 bytes and reverses three XOR passes in place, then tests the 12-byte
		/// identifier at offset 0. It returns false on any I/O exception, on a file shorter than
		/// 140 bytes or on a wrong identifier; in those cases the out values keep -1, null and
		/// false, except that the name and type are only set on success. Every call opens the file
		/// again, so each preview method reads the header anew.
		/// </summary>
		private static bool IsRX5Template(string path, out int type, out string LogicalName, out bool encrypted)
		{
			type = -1;
			LogicalName = null;
			encrypted = false;
			FileStream fs;
			BinaryReader br = null;
			byte[] buffer = null;
			try
			{
				fs = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				br = new BinaryReader(fs, System.Text.Encoding.Default);
				// ReadBytes returns a shorter array at the end of the file instead of throwing,
				// which the length test below catches.
				buffer = br.ReadBytes(140);
				// Closing the BinaryReader also closes the FileStream underneath it, so no
				// separate close of fs is needed on this path.
				br.Close();
				br = null;
			}
			catch
			{
				if (br != null)
				{
					br.Close();
					br = null;
				}
				return false;
			}
			if (buffer == null)
				return false;
			// All index arithmetic below reaches byte 139, so anything shorter is rejected before
			// any pass runs.
			if (buffer.Length < 140)
				return false;

			// First pass, over words at offsets 22 through 138: each stored word is XORed with the
			// stored word before it and with count times a fixed constant cut to 16 bits. The loop
			// runs 59 times, from currentByte 20 (count 1, writing bytes 22-23) to currentByte 136
			// (count 59, writing bytes 138-139); bytes 20-21 are only read here. The largest
			// product, 59 * 52774, still fits in an int before the cast.
			int count = 1;
			UInt16 PrevWord = BitConverter.ToUInt16(buffer, 20);
			for (int currentByte = 20; currentByte <= 136; currentByte = currentByte + 2)
			{
				int nextByte = currentByte + 2;
				UInt16 CurrentWord = BitConverter.ToUInt16(buffer, nextByte);
				CurrentWord = (UInt16)(CurrentWord ^ (PrevWord ^ (UInt16)(count * 52774)));
				// PrevWord is taken from the buffer before the write-back below, so the next word
				// is combined with this word's stored bytes and not with its restored value.
				PrevWord = BitConverter.ToUInt16(buffer, nextByte);

				// Writes the restored word back over the same two bytes in BitConverter's byte
				// order, matching ToUInt16 above.
				for (int n = 0; n < BitConverter.GetBytes(CurrentWord).Length; n++)
					buffer[nextByte + n] = BitConverter.GetBytes(CurrentWord)[n];

				count++;
			}

			// Second pass: bytes 0-19 are XORed with bytes 24-43, which the first pass has already
			// restored. The loop only writes below 20 and only reads from 24 upward, so its
			// direction has no effect on the result.
			for (int i = 19; i >= 0; i--)
				buffer[i] = (byte)(buffer[i] ^ buffer[i + 24]);

			// Third pass: the six 32-bit words at offsets 0, 4, 8, 12, 16 and 20 (bytes 0-23) are
			// XORed with one fixed constant, which also restores the flag word at 16 and the type
			// word at 20.
			for (int i = 0; i <= 20; i += 4)
			{
				UInt32 value1 = BitConverter.ToUInt32(buffer, i);
				UInt32 value2 = (UInt32)(value1 ^ 0xDEADBEEF);
				byte[] bytes2 = BitConverter.GetBytes(value2);
				for (int n = 0; n < bytes2.Length; n++)
					buffer[n + i] = bytes2[n];
			}
			// The identifier occupies the first 12 restored bytes; the logical name follows from
			// byte 24, up to 100 bytes ending at its first zero.
			string id = Tools.ConvertAsciiBytesToString(buffer, 0, 12);
			// With the R5Import feature, a path ending in .r5 must carry one identifier and every
			// other path the second; without the feature only the second one is accepted, whatever
			// the extension.
			if (FeatureManager.SupportsFeature("R5Import"))
			{
				if (path.ToLower().EndsWith(".r5"))
				{
					if (id.CompareTo("MACONVORLAGE") != 0)
						return false;
				}
				else
				{
					if (id.CompareTo("MACONREGIO50") != 0)
						return false;
				}
			}
			else
			{
				if (id.CompareTo("MACONREGIO50") != 0)
					return false;
			}

			// read logical name, written in the code page of the file's texts: its bytes as Latin-1 characters
			LogicalName = Encoding.GetEncoding(28591).GetString(buffer, 24, 100).Split('\0')[0];

			// read type
			type = BitConverter.ToInt32(buffer, 20);
			// A nonzero word at offset 16 makes ImportLicensed read everything after the header
			// through MixupStream; CanImport, the previews and GetName discard this flag.
			encrypted = BitConverter.ToInt32(buffer, 16) != 0;

			return true;
		}
		#region IImportFilter Members

		/// <summary>
		/// Gets the file filter.
		/// </summary>
		/// <value>The file filter.</value>
		public string FileFilter
		{
			// The dialog pattern lists .r5 only when R5Import is licensed, matching the extensions
			// that CanImport accepts.
			get
			{
				if (FeatureManager.SupportsFeature("R5Import"))
					return "*.rx5;*.r5";
				return "*.rx5";
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			// Looked up in the string resources on every access, so the name follows the current
			// language.
			get { return StringManager.GetString("Filter_Rx5", new object[0]); }
		}

		/// <summary>
		/// Returns a value indicating if a file can be imported by this filter or not.
		/// </summary>
		/// <param name="filename">The name of the file.</param>
		/// <returns>
		/// True if it can be imported by this filter, otherwise false.
		/// </returns>
		public bool CanImport(string filename)
		{
            // The license test comes first and the extension test second, so the file is opened
            // only for a licensed filter and a matching name.
            if (!FeatureManager.SupportsFeature("Rx5Import"))
                return false;

            // Extensions are compared after an invariant-culture upper-casing, so .Rx5 and .RX5
            // both pass.
            if (FeatureManager.SupportsFeature("R5Import"))
            {
                if (!filename.ToUpper(CultureInfo.InvariantCulture).EndsWith(".RX5") &&
                    !filename.ToUpper(CultureInfo.InvariantCulture).EndsWith(".R5"))
                    return false;
            }
            else
            {
                if (!filename.ToUpper(CultureInfo.InvariantCulture).EndsWith(".RX5"))
                    return false;
            }

			int legacyType;
			string logicalName;
			// Only the result matters here; the type, name and flag read from the header are
			// discarded.
			return IsRX5Template(filename, out legacyType, out logicalName, out _);
		}

        /// <summary>
        /// Returns whether the this filter supports stream-based import operations.
        /// </summary>
		public bool SupportsStreams
		{
			// False, so callers use the filename overloads; both stream overloads throw
			// NotSupportedException.
			get { return false; }
		}

		/// <summary>
		/// Returns a value indicating if a stream can be imported by this filter or not.
		/// </summary>
		/// <param name="stream">The stream to examine.</param>
		/// <returns>
		/// True if it can be imported by this filter, otherwise false.
		/// </returns>
		public bool CanImport(Stream stream)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Imports a file into the current project. After the 140-byte header the file holds the
		/// layer head (object count, column count, record length, point pool size, projection,
		/// offset of the style tables, default styles, fixation flags, scale bounds), the point
		/// pool of a segmented layer, the table structure, the objects and, at the stored offset,
		/// the style tables.
		/// </summary>
		/// <param name="backend">The backend of the project</param>
		/// <param name="project">The target project.</param>
		/// <param name="filename">The file to import.</param>
		/// <param name="outerProgress">The outer progress.</param>
		/// <param name="targetFolder">The target folder.</param>
		/// <returns>The imported layer.</returns>
		public ILayer[] Import(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{
			// The public entry only checks the license; all reading happens in ImportLicensed.
			if (!FeatureManager.SupportsFeature("Rx5Import"))
				throw new NotSupportedException();
			return ImportLicensed(backend, project, filename, outerProgress, targetFolder);
		}

		/// <summary>
		/// Works in three phases over an in-memory copy of the file: layer head and default styles,
		/// then one analysis pass over all objects, then one write pass in sorted order. The header
		/// is read twice more before any layer is created, once here and once inside
		/// PreviewTypeLicensed.
		/// </summary>
		private ILayer[] ImportLicensed(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{

			int legacyType;
			string logicalName;
			bool encrypted;
			// The resource key is the exception message; nothing has been created yet, so there is
			// nothing to roll back.
			if (!IsRX5Template(filename, out legacyType, out logicalName, out encrypted))
				throw new FormatException("Err_TemplateFormat");
			// An unknown type value comes back as (LayerType)(-1) and is passed on unchanged to
			// CreateEmptyLayer.
			LayerType type = PreviewTypeLicensed(filename);

			// The objects are read twice and in another order, so the whole file is held in
			// memory; an encrypted file is decrypted behind its header.
			MemoryStream data = new MemoryStream();
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				byte[] header = new byte[140];
				fs.Read(header, 0, 140);
				// The header is copied unchanged and only the bytes after it go through
				// MixupStream, so every position in data equals the file offset. That lets
				// attribTableOffset and each TemplateOffset be used directly as stream positions
				// below.
				data.Write(header, 0, 140);
				(encrypted ? new MixupStream(fs) : (Stream)fs).CopyTo(data);
			}
			// Reading starts right after the header, which is not parsed again; its values came
			// from IsRX5Template.
			data.Position = 140;

			// With no outer progress a standalone progress is created, otherwise a child of it, so
			// the analysis shows up inside a larger operation.
			Progress p = outerProgress == null
				? new Progress("Progress_AnalyzeTemplate", 0, 1, 0, false)
				: outerProgress.CreateChild("Progress_AnalyzeTemplate", 0, 1, false);
			// The name inserted here is still the Latin-1 reading from the header; it is decoded
			// again with the file's encoding below.
			p.SetFormatArgs(logicalName);
			p.IsLast = false;
			EventProgressParam pp = backend.CreateProgress(p);
			pp.FireStart();

			// Disposing the reader at the end of this block also disposes the in-memory copy.
			using (BinaryReader br = new BinaryReader(data))
			{
				// The head fields are read in file order; skipped fields must still be read so
				// that every later field lands at the right position.
				int objCount = br.ReadInt32();
				br.ReadInt16(); // iColumns
				br.ReadInt16(); // bCompressed
				int recordLength = br.ReadInt32();
				br.ReadInt32(); // lFreeSpace
				int segPoints = br.ReadInt32();
				// The projection reads its own bytes from br, so it must stay between segPoints
				// and the style table offset.
				Regio5Projection originalProjection = new Regio5Projection(br);
				// Absolute offset of the style tables; it is used only after all objects have been
				// analysed, when br seeks there.
				int attribTableOffset = br.ReadInt32();
				br.ReadInt32(); // size of the style tables
				br.ReadInt32(); // label column count
				// Sixteen bytes between the head fields and the default styles are skipped unread.
				br.ReadBytes(16);

				// default styles; the default font gives the encoding of the texts
				SymbolDescription symbol = SymbolDescription.CreateEmpty();
				// The default styles come in a fixed order: symbol, brush, pen, font, arrow (into
				// the same pen), shadow, table font; each reader advances br by its own size.
				Regio5AttributeTable.ReadSymbolDescription(br, ref symbol);
				BrushDescription brush = BrushDescription.CreateDefault();
				Regio5AttributeTable.ReadBrushDescription(br, ref brush);
				PenDescription pen = PenDescription.CreateDefault();
				Regio5AttributeTable.ReadPenDescription(br, ref pen);
				FontDescription font = FontDescription.CreateDefault();
				float angle = 0;
				Encoding encoding = null;
				// Reading the default font also yields the encoding of the file's texts; angle is
				// overwritten again by the table font read below.
				Regio5AttributeTable.ReadFontDescription(br, ref font, ref angle, ref encoding);
				Regio5AttributeTable.ReadArrowDescription(br, ref pen);
				ShadowDescription shadow = ShadowDescription.CreateDefault();
				Regio5AttributeTable.ReadShadowDescription(br, ref shadow);
				FontDescription tableFont = FontDescription.CreateDefault();
				Encoding tableEncoding = null;
				Regio5AttributeTable.ReadFontDescription(br, ref tableFont, ref angle, ref tableEncoding);
				// If the default font named no encoding, the platform's Encoding.Default is used
				// for all texts, including the column names.
				if (encoding == null)
					encoding = Encoding.Default;
				// The header name was decoded as Latin-1, which maps each byte to the character
				// with the same code; encoding it back as Latin-1 restores the raw bytes, which
				// are then decoded with the file's own encoding. For example byte 0xE4 became
				// U+00E4, returns to 0xE4 and is then read through encoding's code page.
				logicalName = encoding.GetString(Encoding.GetEncoding(28591).GetBytes(logicalName));

				// Three fixation flags, each stored as a 16-bit word, followed by one more word
				// that is skipped.
				bool symbolsFix = br.ReadInt16() != 0;
				bool pensFix = br.ReadInt16() != 0;
				bool fontsFix = br.ReadInt16() != 0;
				br.ReadInt16();

				VisibilityScaleBounds bounds = new VisibilityScaleBounds();
				// A minimum of zero or below, or a maximum of 50000 or above, leaves that bound at
				// its default; any other value is multiplied by 3367. For example a minObjectScale
				// of 10 sets MinimumObjectScale to 33670.
				double minObjectScale = br.ReadDouble();
				double maxObjectScale = br.ReadDouble();
				double minLabelScale = br.ReadDouble();
				double maxLabelScale = br.ReadDouble();
				if (minObjectScale > 0) bounds.MinimumObjectScale = (float)(minObjectScale * 3367.0);
				if (maxObjectScale < 50000) bounds.MaximumObjectScale = (float)(maxObjectScale * 3367.0);
				if (minLabelScale > 0) bounds.MinimumLabelScale = (float)(minLabelScale * 3367.0);
				if (maxLabelScale < 50000) bounds.MaximumLabelScale = (float)(maxLabelScale * 3367.0);

				// Three counts and a file end position are read only to advance br to the point
				// pool.
				br.ReadInt32(); // iItems
				br.ReadInt32(); // iVertices
				br.ReadInt32(); // iSegments
				br.ReadInt64(); // lFileEnd

				// The last argument is true only for type 0, the only type that gets segment data
				// in this import.
				ILayer layer = project.CreateEmptyLayer(logicalName, type, targetFolder, legacyType == 0);
				// Started outside the try so that the catch below can always roll it back.
				layer.StartTransaction("");
				try
				{
					layer.WriteLock();
					project.DeactivateUndoForCurrentTransaction();
					// The layer projection is built from the file's projection code and is also
					// used by the analysis to project every point into projectedBBox.
					IProjection layerProjection = backend.CreateProjection(originalProjection.CreateProjectionCode());
					layer.DefaultProjection = layerProjection;
					layer.VisibilityScaleBounds = bounds;
					layer.AdjustFixation(pensFix, symbolsFix, fontsFix);

					// point pool of a segmented layer, kept for the analysis and written to the layer
					MemoryStream segments = new MemoryStream();
					// Converts the pool to integer points, 8 bytes per point; with segPoints 0
					// nothing is read and segments stays empty.
					ReadSegments(br, segPoints, new BinaryWriter(segments));
					// The reader shares the MemoryStream with the writer; both region methods seek
					// to an absolute position before every read, so the position the writer left
					// at the end does not matter.
					BinaryReader segmentReader = new BinaryReader(segments);

					// The table structure follows the point pool and is read with the text
					// encoding found in the default font.
					Regio5ColumnDescription[] cols = Regio5Project.ReadTableStructure(br, encoding, false);

					BoundingBox layerBBox;
					RectF projectedBBox;
					List<ImportObjectDescription> objDescrs;
					// Each analysis reads every object in file order and leaves br after the last
					// one; type 0 reads its points from the pool, and the default branch covers 4
					// and any other value.
					switch (legacyType)
					{
						case 0: objDescrs = AnalyzeRegionLayer(objCount, recordLength, br, pp, segmentReader, layerProjection, out layerBBox, out projectedBBox); break;
						case 1: objDescrs = AnalyzeLineLayer(objCount, recordLength, br, pp, layerProjection, out layerBBox, out projectedBBox); break;
						case 2: objDescrs = AnalyzePointLayer(objCount, recordLength, br, pp, layerProjection, out layerBBox, out projectedBBox); break;
						default: objDescrs = AnalyzeAreaLayer(objCount, recordLength, br, pp, layerProjection, out layerBBox, out projectedBBox); break;
					}
					layer.SetBoundingBox(layerBBox, projectedBBox);

					// The seek is valid because data holds every byte at its file offset.
					br.BaseStream.Position = attribTableOffset;
					Regio5AttributeTable attribTable = new Regio5AttributeTable(br);

					layer.AllocationHint(objCount, cols.Length, br.BaseStream.Length, segments.Length);
					LayerStreamBundle bundle = layer.GetStreamBundle(false, false);
					// Only the segmented type copies the converted pool into the layer; the
					// geometry of the other types is written inline per object.
					if (legacyType == 0)
					{
						segments.WriteTo(bundle.SegmentDataStream);
						bundle.SegmentDataStream.Close();
					}
					BinaryWriter geoDataWriter = new BinaryWriter(bundle.GeoDataStream);
					BinaryWriter geoPointerWriter = new BinaryWriter(bundle.GeoPointerStream);
					BinaryWriter objectKeyWriter = new BinaryWriter(bundle.ObjectKeyStream);
					BinaryWriter keyIndexWriter = new BinaryWriter(bundle.KeyIndexStream);
					BinaryWriter sortOrderWriter = new BinaryWriter(bundle.SortOrderStream);
					BinaryWriter sortIndexWriter = new BinaryWriter(bundle.SortIndexStream);
					BinaryWriter mapAnchorsWriter = new BinaryWriter(bundle.MapAnchorsStream);
					// From here on the writers below fill the layer's data blocks directly.
					layer.MarkDataBlocksDirty();

					// columns in their display order
					for (int i = 0; i < cols.Length; i++)
					{
						// For each display position i, the inner loop looks for the column whose
						// ColumnPosition equals i; break keeps only the first such column, so a
						// duplicate position is skipped and a position outside 0 to n-1 matches no
						// i.
						for (int j = 0; j < cols.Length; j++)
						{
							if (cols[j].ColumnPosition != i)
								continue;
							// The stored byte length is reduced by one and clamped at zero: a
							// ByteLength of 21 gives 20, a ByteLength of 0 gives 0.
							IColumn col = layer.AddColumn(i, cols[j].Name, cols[j].Type, Math.Max(cols[j].ByteLength - 1, 0));
							// Statistics are switched off while rows are written and switched on
							// again after the writers are closed.
							col.StatCalculationActive = false;
							col.DecimalPlaces = cols[j].Decimals;
							col.Alignment = cols[j].Alignment;
							col.DisplayWidth = cols[j].DisplayWidth;
							col.IsVisible = cols[j].Visible;
							col.IsLocked = cols[j].Locked;
							col.IsMultiline = cols[j].Multiline;
							col.ShowThousandSeparator = cols[j].UseSeparator;
							// The table font is read, changed and assigned back so that the new
							// colours reach the column.
							FontDescription fd = col.TableFont;
							fd.Foreground = cols[j].ForeColor;
							fd.Background = cols[j].BackColor;
							col.TableFont = fd;
							// An ID column becomes the layer's ID column; an owner column keeps
							// its mode so it can hold the owner key written by ImportDataRecord.
							if (cols[j].AggregationMode == ColumnAggregationMode.IDColumn)
								layer.IDColumn = col;
							// the owner column holds the owner key that ImportDataRecord writes
							else if (cols[j].AggregationMode == ColumnAggregationMode.OwnerColumn)
								col.AggregationMode = ColumnAggregationMode.OwnerColumn;
							cols[j].TargetObject = col;
							// ImportDataRecord writes each object's cell values through this
							// writer, which uses UTF-16 for its strings.
							cols[j].TargetWriter = new BinaryWriter(col.GetDataStream(false), Encoding.Unicode);
							break;
						}
					}

					// Renderer 1 takes the per-object styles and renderer 2 the labels; reference
					// fixing stays off while the styles are set and is switched on again after the
					// loop.
					ILayerRenderer individualRenderer = project.CreateLayerRenderer(1, layer);
					ILayerRenderer labelRenderer = project.CreateLayerRenderer(2, layer);
					layer.DefaultRenderer = individualRenderer;
					layer.DefaultLabelRenderer = labelRenderer;
					individualRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", false);
					List<int> labelColumns = new List<int>();
					// Collects column IDs in ascending LabelOrder; a column whose LabelOrder is
					// not in 0 to n-1 gets no label.
					for (int i = 0; i < cols.Length; i++)
						for (int j = 0; j < cols.Length; j++)
							if (cols[j].LabelOrder == i)
								labelColumns.Add(cols[j].TargetObject.ColumnID);
					// The ID array is wrapped in a one-element object array, the form SetParameter
					// takes its arguments in.
					labelRenderer.SetParameter("COLUMNS", new object[] { labelColumns.ToArray() });

					// objects in the order of their Hilbert codes, keyed by their place in the file
					List<int> hiddenObjects = new List<int>();
					// index is the object's place in sorted order and becomes its index in the
					// layer; ObjectIndex is its place in the file.
					for (int index = 0; index < objDescrs.Count; index++)
					{
						pp.FireStep(index);
						if (pp.Cancelled)
							throw new TransactionCancelledException();
						ImportObjectDescription objDescr = objDescrs[index];
						// The start of this object's geometry is stored back into the list because
						// CreateGeoIndex reads RgpOffset from it.
						objDescr.RgpOffset = geoDataWriter.BaseStream.Position;
						objDescrs[index] = objDescr;
						geoPointerWriter.Write(objDescr.RgpOffset);
						objectKeyWriter.Write(objDescr.ObjectIndex);
						// The key index and sort order are addressed by file position, while the
						// sort index is appended in sorted order. If file object 5 sorts first,
						// bytes 20-23 of both key streams receive 0 and the first int of the sort
						// index is 5.
						keyIndexWriter.BaseStream.Position = 4 * objDescr.ObjectIndex;
						keyIndexWriter.Write(index);
						sortOrderWriter.BaseStream.Position = 4 * objDescr.ObjectIndex;
						sortOrderWriter.Write(index);
						sortIndexWriter.Write(objDescr.ObjectIndex);

						// TemplateOffset points just past the object's 4-byte id, at the status
						// word that each Import…Object reads first.
						br.BaseStream.Position = objDescr.TemplateOffset;
						switch (legacyType)
						{
							case 0:
								ImportRegionObject(objDescr, recordLength, br, cols, attribTable, individualRenderer, labelRenderer, geoDataWriter, segmentReader, index, pensFix, fontsFix, originalProjection, hiddenObjects);
								// A zero anchor of 8 bytes is written for every object that is not
								// a point, so the anchor stream keeps one entry per object in
								// sorted order.
								mapAnchorsWriter.Write((long)0);
								break;
							case 1:
								ImportLineObject(objDescr, recordLength, br, cols, attribTable, individualRenderer, labelRenderer, geoDataWriter, index, pensFix, fontsFix, originalProjection, hiddenObjects);
								mapAnchorsWriter.Write((long)0);
								break;
							case 2:
								// The point branch writes its own 8-byte anchor entry inside
								// ImportPointObject.
								ImportPointObject(objDescr, recordLength, br, cols, attribTable, individualRenderer, labelRenderer, geoDataWriter, index, symbolsFix, fontsFix, originalProjection, mapAnchorsWriter, hiddenObjects);
								break;
							default:
								ImportAreaObject(objDescr, recordLength, br, cols, attribTable, individualRenderer, labelRenderer, geoDataWriter, index, pensFix, fontsFix, originalProjection, hiddenObjects);
								mapAnchorsWriter.Write((long)0);
								break;
						}
					}
					individualRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", true);

					// The geometry length is taken before the writer is closed and is passed to
					// CreateGeoIndex.
					long geoDataLength = geoDataWriter.BaseStream.Position;
					geoDataWriter.Close();
					geoPointerWriter.Close();
					objectKeyWriter.Close();
					keyIndexWriter.Close();
					sortOrderWriter.Close();
					sortIndexWriter.Close();
					mapAnchorsWriter.Close();
					foreach (Regio5ColumnDescription col in cols)
					{
						col.TargetWriter.Close();
						col.TargetObject.StatCalculationActive = true;
					}

					layer.ObjectCount = objDescrs.Count;
					// The spatial index is built only when there is at least one object.
					if (objDescrs.Count > 0)
						layer.CreateGeoIndex(objDescrs, geoDataLength, objDescrs.Count);
					// hiddenObjects holds sorted indices; they are sorted and applied from the
					// highest index down.
					hiddenObjects.Sort();
					for (int i = hiddenObjects.Count - 1; i >= 0; i--)
						layer.SetObjectDefaultHidden_Impl(hiddenObjects[i]);
					layer.AutoFillMetadata();
				}
				catch
				{
					// Any exception, including a cancellation from the progress, rolls back the
					// layer and is passed on.
					layer.RollbackTransaction();
					throw;
				}
				finally
				{
					// The progress is reset on success and on failure alike.
					pp.FireReset();
				}
				// Reached only when the try block finished; the commit comes after the progress
				// reset.
				layer.CommitTransaction();
				return new ILayer[] { layer };
			}
		}

		/// <summary>
		/// Imports a file into the current project.
		/// </summary>
		/// <param name="backend">The backend of the project</param>
		/// <param name="project">The target project.</param>
		/// <param name="stream">The file to import.</param>
        /// <param name="outerProgress">The outer progress.</param>
		/// <param name="targetFolder">The target folder.</param>
		/// <returns>
		/// The imported layers on success,
		/// null on failure.
		/// </returns>
		public ILayer[] Import(IBackend backend, IProject project, Stream stream, Progress outerProgress, IProjectFolder targetFolder)
		{
			// Stream import is not available, as SupportsStreams reports.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the type of the layer contained in the project.
		/// </summary>
		/// <returns>The type of the layer.</returns>
		public LayerType PreviewType(string filename)
		{
            if (!FeatureManager.SupportsFeature("Rx5Import"))
                throw new NotSupportedException();
            return PreviewTypeLicensed(filename);
		}

		/// <summary>
		/// Maps the header's type word without any license check, so ImportLicensed can call it
		/// after Import has checked the license.
		/// </summary>
		private LayerType PreviewTypeLicensed(string filename)
		{

			int legacyType;
			string logicalName;
			if (!IsRX5Template(filename, out legacyType, out logicalName, out _))
				return (LayerType)(-1);

			// File types as Rx5ExportFilter writes them: 0 segmented area, 1 line, 2 point,
			// 4 unsegmented area.
			switch (legacyType)
			{
				case 0:
				case 4:
					return LayerType.Polygon;
				case 1:
					return LayerType.LineLayer;
				case 2:
					return LayerType.Point;
				default:
					// Type 3 and any other value give (LayerType)(-1).
					return (LayerType)(-1);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the layer is segmented.
		/// </summary>
		public bool PreviewSegmented(string filename)
		{
            // Only type 0 is reported as segmented, the same type for which ImportLicensed writes
            // segment data.
            if (!FeatureManager.SupportsFeature("Rx5Import"))
                throw new NotSupportedException();

			int legacyType;
			string logicalName;
			if(!IsRX5Template(filename, out legacyType, out logicalName, out _))
				return false;

			switch (legacyType)
			{
				case 0:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// gets a value indicating whether the preview of the layer is incomplete, ie more objects in the layer than those previewed.
		/// </summary>
		/// <param name="filename">The file.</param>
		/// <returns></returns>
		public bool IsIncomplete(string filename)
		{
			// the Rx5 preview is always complete
			return false;
		}

		/// <summary>
		/// Gets the name contained in the project.
		/// </summary>
		/// <returns>The name contained in the project.</returns>
		public string GetName(string filename)
		{
			// The name returned here is the Latin-1 reading of the header, without the decoding by
			// the file's own encoding that ImportLicensed applies.
			int legacyType;
			string logicalName;
			if (!IsRX5Template(filename, out legacyType, out logicalName, out _))
				return null;
			return logicalName;
		}

		/// <summary>
		/// Gets a preview of the metadata contained in the file.
		/// </summary>
		/// <param name="filename">The file.</param>
		/// <returns>An empty dictionary, as the file holds no metadata.</returns>
		public IDictionary<string, string> GetMetadataPreview(string filename)
		{
			// Always a new empty dictionary.
			return new Dictionary<string, string>();
		}

		/// <summary>
		/// Gets the bounding box of the data.
		/// </summary>
		/// <param name="filename">Filename of the project to examine.</param>
		/// <returns>The precalculated bounding box, which may be invalid (empty if containing no data, or infinite).</returns>
		public BoundingBox GetBoundingBox(string filename)
		{
			// the bounding box of the RX5 file is unknown.
            return BoundingBox.CreateEmptyBoundingBox();
        }

		#endregion

        #region Files touched
        /// <summary>
        /// Gets a collection of names of the files this filter may touch.
        /// </summary>
        /// <param name="filename">Name of the project.</param>
        /// <returns>An array of file name. Cannot be null.</returns>
        public string[] GetTouchedFiles(string filename)
        {
            // Import reads only the one named file, so it is the only entry.
            string[] retValue = new string[1];
            retValue[0] = filename;
            return retValue;
        }

        #endregion

		/// <summary>
		/// Produces the body of a file with the encrypted flag by XORing each byte of the base
		/// stream with a byte of a key stream. The key stream comes in 4-byte blocks from two
		/// generators whose state advances with every byte read, so the stream must be read once,
		/// in order, from the first byte after the header. It does not seek, and setting Position
		/// moves the base stream without changing the generator state.
		/// </summary>
		class MixupStream : Stream
		{
			Stream _baseStream;

			byte[] _mixupBuffer;
			int _bufferLeft;

			/// <summary>
			/// Initial generator states; both advance before the first block is produced.
			/// </summary>
			int _lcg1 = 25081907;
			int _lcg2 = 24101999;

			public MixupStream(Stream baseStream)
			{
				_baseStream = baseStream;
			}

			#region Stream Members

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override void Flush()
			{
				_baseStream.Flush();
			}

			public override long Length
			{
				// Reports the base stream's length, which includes the header bytes already read
				// before this stream was created.
				get { return _baseStream.Length; }
			}

			public override long Position
			{
				get
				{
					return _baseStream.Position;
				}
				set
				{
					_baseStream.Position = value;
				}
			}

			#endregion

			#region Stream Methods

			/// <summary>
			/// Copies byte by byte through ReadByte and returns the number of bytes placed before
			/// the base stream ended, or count if it did not end.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				for (int i = offset; i < offset + count; i++)
				{
					int n = ReadByte();
					if (n < 0)
						return i - offset;
					buffer[i] = (byte)n;
				}
				return count;
			}

			/// <summary>
			/// At the end of the stream -1 is returned unchanged and no key byte is consumed.
			/// </summary>
			public override int ReadByte()
			{
				int n = _baseStream.ReadByte();
				if (n >= 0)
					n ^= NextMixupByte();
				return n;
			}

			#endregion

			/// <summary>
			/// Returns the block's bytes in order: with 4 left it returns byte 0, with 1 left byte
			/// 3, and at 0 left a new block is made first.
			/// </summary>
			private byte NextMixupByte()
			{
				if (_bufferLeft == 0)
					FillBuffer();
				int pos = 4 - _bufferLeft;
				_bufferLeft--;
				return _mixupBuffer[pos];
			}

			/// <summary>
			/// Advances both generators one step and makes the block from the four bytes of their
			/// difference, in BitConverter's byte order; a negative difference gives its two's
			/// complement bytes.
			/// </summary>
			private void FillBuffer()
			{
				_lcg1 = ModMult(53668, 40014, 12211, 2147483563, _lcg1);
				_lcg2 = ModMult(52774, 40692, 3791, 2147483399, _lcg2);
				_mixupBuffer = BitConverter.GetBytes(_lcg1 - _lcg2);
				_bufferLeft = 4;
			}

			/// <summary>
			/// Computes b * s mod m without overflowing an int by splitting s into a * q plus a
			/// remainder. For both calls a equals m / b and c equals m % b (40014 * 53668 + 12211 =
			/// 2147483563), so b * remainder - c * q is congruent to b * s modulo m, and adding m
			/// once brings a negative result into range.
			/// </summary>
			private int ModMult(int a, int b, int c, int m, int s)
			{
				int q = s / a;
				int res = b * (s - a * q) - c * q;
				if (res < 0)
					res += m;
				return res;
			}

			#region Not implemented
			/// <summary>
			/// CanSeek and CanWrite are false, so callers that check them never reach these
			/// methods.
			/// </summary>
			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}

			public override void SetLength(long value)
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
			#endregion
		}

		#region Import layers
		/// <summary>
		/// Reads count points of two doubles each and writes them as integers scaled by 1e6 and
		/// rounded; for example 7.123456789 becomes 7123457. In the pool each point takes 8 bytes,
		/// so point k starts at byte 8k.
		/// </summary>
		private void ReadSegments(BinaryReader br, int count, BinaryWriter bw)
		{
			for (int i = 0; i < count; ++i)
			{
				bw.Write((int)Math.Round(br.ReadDouble() * 1000000.0));
				bw.Write((int)Math.Round(br.ReadDouble() * 1000000.0));
			}
		}
		#endregion

		#region Import Points

		/// <summary>
		/// For each object it reads the id, records where the rest begins, skips the fixed fields
		/// and the data record, and reads the points to build its bounding box and Hilbert code. It
		/// leaves br after the last object, where the caller expects nothing further before the
		/// seek to the style tables.
		/// </summary>
		private List<ImportObjectDescription> AnalyzePointLayer(int objCount, int recordLength, BinaryReader br,
			EventProgressParam pp, IProjection layerProjection, out BoundingBox layerBBox, out RectF projectedBBox)
		{
			List<ImportObjectDescription> retValue = new List<ImportObjectDescription>(objCount);
			layerBBox = BoundingBox.CreateEmptyBoundingBox();
            // Starts from infinite bounds that AddL grows with each projected point.
            projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);

            for (int objectIndex = 0; objectIndex < objCount; objectIndex++)
            {
                pp.FireStep(objectIndex);
                if (pp.Cancelled)
                    throw new TransactionCancelledException();
				ImportObjectDescription record = new ImportObjectDescription();

				br.ReadInt32(); // point id () - skip it.

				record.TemplateOffset = br.BaseStream.Position;

				// Skips 52 fixed bytes, the status word (4), position (16), map anchor (16), user
				// number (8), symbol index (4) and font index (4), which ImportPointObject reads
				// in this order, and then the data record.
				br.ReadBytes(52 + recordLength);

				int numPoints = br.ReadInt32();

                BoundingBox objBBox = BoundingBox.CreateEmptyBoundingBox();

                Point p = new Point();

				// create point
                for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
                {
                    p.X = (int)Math.Round(br.ReadDouble() * 1e6);
                    p.Y = (int)Math.Round(br.ReadDouble() * 1e6);
                    objBBox.Add(p);
                    layerBBox.Add(p);
                    projectedBBox = projectedBBox.AddL(layerProjection.Project(p));
                }
                record.ObjectIndex = objectIndex;
                record.BoundingBox = objBBox;
                // The sort below uses ImportObjectDescription's own ordering; the resulting order
                // decides each object's index in the layer.
                record.HilbertCode = GeometryTools.CalcHilbertCode(objBBox.Center);
                retValue.Add(record);
            }
            retValue.Sort();
			return retValue;
		}

		/// <summary>
		/// Reads the fields that AnalyzePointLayer skipped, in the same order, from br positioned
		/// at the object's TemplateOffset. It writes the geometry header and the points, appends an
		/// 8-byte map anchor and sets the symbol, font and label position for index rgxIndex.
		/// </summary>
		private unsafe void ImportPointObject(ImportObjectDescription objDescr,
			int recordLength,
			BinaryReader br,
			Regio5ColumnDescription[] cols,
			Regio5AttributeTable attribTable,
			ILayerRenderer individualRenderer, ILayerRenderer labelRenderer,
			BinaryWriter geoDataWriter, int rgxIndex,
			bool symbolsFix, bool fontsFix, Regio5Projection originalProjection,
			BinaryWriter mapAnchorWriter, List<int> hiddenObjects)
		{
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.ObjectIndex = rgxIndex;

			//objStatus
			int objStatus = br.ReadInt32();
			// Bit 0 of the status marks an object that is hidden by default; it is applied after
			// all objects are written.
			if ((objStatus & 1) != 0) // hidden
				hiddenObjects.Add(rgxIndex);
			
			//pos
			double posX = br.ReadDouble();
			double posY = br.ReadDouble();
			Point pos = new Point((int)Math.Round(posX * 1e6), (int)Math.Round(posY * 1e6));

			//mapAnchor
			double mapAnchorX = br.ReadDouble();
			double mapAnchorY = br.ReadDouble();
            Point mapAnchor = new Point((int)Math.Round(mapAnchorX * 1e6), (int)Math.Round(mapAnchorY * 1e6));

			//UserNo
			br.ReadUInt64();
			//SymbolIndex
			int symbolIndex = br.ReadInt32();
			//FontIndex
			int fontIndex = br.ReadInt32();

			SymbolDescription symbol = attribTable.GetSymbol(symbolIndex, symbolsFix, originalProjection);
			FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);

			// The data record follows the fixed fields and is read into the column writers before
			// the points.
			Regio5Project.ImportDataRecord(br, recordLength, cols);

			int numChildren = br.ReadInt32();

			// read points
			Point[] pointArr = new Point[numChildren];
			for (int i = 0; i < numChildren; ++i)
			{
				pointArr[i].X = (int)Math.Round(br.ReadDouble() * 1e6);
				pointArr[i].Y = (int)Math.Round(br.ReadDouble() * 1e6);
			}

			// The first point becomes the centroid and the base of the anchor offset.
			geoDataHeader.Centroid = pointArr[0];
			LabelPosition labelPos = CreateLabelPosition(pos, geoDataHeader.Centroid, objStatus,
				attribTable.GetFontAngle(fontIndex));

			geoDataHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
			geoDataHeader.ChildCount = numChildren;
			// The size counts the header plus 8 bytes per point, two ints each.
			geoDataHeader.ObjectSize = (int)(sizeof(RGX_GeoObjectHeader) + 8 * numChildren);
			// Status bit 0x1000 sets the aggregation lock.
			if ((objStatus & 0x1000) != 0)
				geoDataHeader.AggregationLocked = 1;
			else
				geoDataHeader.AggregationLocked = 0;
			geoDataHeader.WriteTo(geoDataWriter);
			// write points
			for (int i = 0; i < numChildren; ++i)
			{
				geoDataWriter.Write(pointArr[i].X);
				geoDataWriter.Write(pointArr[i].Y);
			}
			// The anchor is stored as an offset from the first point; for example an anchor at
			// (10000000, 5000000) and a first point at (9000000, 5000000) give (1000000, 0).
			mapAnchorWriter.Write(mapAnchor.X - pointArr[0].X);
			mapAnchorWriter.Write(mapAnchor.Y - pointArr[0].Y);

			// The first object in sorted order also supplies the style under key -3, next to its
			// own entry.
			if (rgxIndex == 0)
			{
				individualRenderer.SetParameter("SYMBOL_I", new object[] { -3, symbol });
				labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
			}

			individualRenderer.SetParameter("SYMBOL_I", new object[] { rgxIndex, symbol });
			labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
			labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, labelPos });
		}

		/// <summary>
		/// Works like AnalyzePointLayer, but skips 56 fixed bytes (three 4-byte style indices
		/// instead of two) and reads several parts, each with its own point count.
		/// </summary>
		private List<ImportObjectDescription> AnalyzeLineLayer(int objCount, int recordLength, BinaryReader br,
			EventProgressParam pp, IProjection layerProjection, out BoundingBox layerBBox, out RectF projectedBBox)
		{
			List<ImportObjectDescription> retValue = new List<ImportObjectDescription>(objCount);
			layerBBox = BoundingBox.CreateEmptyBoundingBox();
            projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);

            for (int objectIndex = 0; objectIndex < objCount; objectIndex++)
            {
                pp.FireStep(objectIndex);
                if (pp.Cancelled)
                    throw new TransactionCancelledException();
				ImportObjectDescription record = new ImportObjectDescription();

				br.ReadInt32(); // line id () - skip it.

				record.TemplateOffset = br.BaseStream.Position;

				br.ReadBytes(56 + recordLength);

				int numLines = br.ReadInt32();
                Point p = new Point();
                BoundingBox objBBox = BoundingBox.CreateEmptyBoundingBox();
                for (int partIndex = 0; partIndex < numLines; partIndex++)
                {
                    int numPoints = br.ReadInt32();

                    objBBox.ResetExtend();
                    layerBBox.ResetExtend();

					// create line
                    for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
                    {
                        p.X = (int)Math.Round(br.ReadDouble() * 1e6);
                        p.Y = (int)Math.Round(br.ReadDouble() * 1e6);

                        objBBox.Extend(p);
						layerBBox.Extend(p);
                        projectedBBox = projectedBBox.AddL(layerProjection.Project(p));
                    }
				}
				record.ObjectIndex = objectIndex;
				record.BoundingBox = objBBox;
                record.HilbertCode = GeometryTools.CalcHilbertCode(objBBox.Center);
                retValue.Add(record);
            }
            retValue.Sort();
			return retValue;
		}

		private unsafe void ImportLineObject(ImportObjectDescription objDescr,
			int recordLength,
			BinaryReader br,
			Regio5ColumnDescription[] cols,
			Regio5AttributeTable attribTable,
			ILayerRenderer individualRenderer, ILayerRenderer labelRenderer,
			BinaryWriter geoDataWriter, int rgxIndex,
			bool pensFix, bool fontsFix, Regio5Projection originalProjection, 
			List<int> hiddenObjects)
		{
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.ObjectIndex = rgxIndex;

			//objStatus
			int objStatus = br.ReadInt32();
			if ((objStatus & 1) != 0) // hidden
				hiddenObjects.Add(rgxIndex);

			//pos
			double posX = br.ReadDouble();
			double posY = br.ReadDouble();
			Point pos = new Point((int)Math.Round(posX * 1e6), (int)Math.Round(posY * 1e6));

			//mapAnchor
			double mapAnchorX = br.ReadDouble();
			double mapAnchorY = br.ReadDouble();
			Point mapAnchor = new Point((int)Math.Round(mapAnchorX * 1e6), (int)Math.Round(mapAnchorY * 1e6));
			// For lines, areas and regions the map anchor becomes the centroid, while points use
			// their first point.
			geoDataHeader.Centroid = mapAnchor;
			//UserNo
			br.ReadUInt64();
			//PenIndex
			int penIndex = br.ReadInt32();
			//FontIndex
			int fontIndex = br.ReadInt32();
			//FillPenIndex
			int fillPenIndex = br.ReadInt32();

			// The fill pen index is passed along with the pen index; areas and regions pass -1 in
			// its place.
			PenDescription pen = attribTable.GetPen(penIndex, fillPenIndex, pensFix, originalProjection);
			FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);

			LabelPosition labelPos = CreateLabelPosition(pos, mapAnchor, objStatus,
				attribTable.GetFontAngle(fontIndex));

			Regio5Project.ImportDataRecord(br, recordLength, cols);

			//numChildren
			int numChildren = br.ReadInt32();
			// All parts are read before writing because the header's size and each part's bounding
			// box must be known first.
			Point[][] lines = new Point[numChildren][];
			BoundingBox[] partsBBox = new BoundingBox[numChildren];
			int numPoints = 0;
			for (int i = 0; i < numChildren; ++i)
			{
				int partSize = br.ReadInt32();
				lines[i] = new Point[partSize];
				partsBBox[i] = BoundingBox.CreateEmptyBoundingBox();
				for (int j = 0; j < partSize; ++j)
				{
					++numPoints;
					lines[i][j].X = (int)Math.Round(br.ReadDouble() * 1e6);
					lines[i][j].Y = (int)Math.Round(br.ReadDouble() * 1e6);
					partsBBox[i].Extend(lines[i][j]);
				}
			}
			geoDataHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
			geoDataHeader.ChildCount = numChildren;
			// The size counts the header, one part header per part and 8 bytes per point; two
			// parts of 3 and 4 points add twice the part header and 56 bytes.
			geoDataHeader.ObjectSize = (int)(sizeof(RGX_GeoObjectHeader) + numChildren * sizeof(RGX_ObjectPartHeader) + 8 * numPoints);
			if ((objStatus & 0x1000) != 0)
				geoDataHeader.AggregationLocked = 1;
			else
				geoDataHeader.AggregationLocked = 0;
			geoDataHeader.WriteTo(geoDataWriter);
			for (int i = 0; i < numChildren; ++i)
			{
				RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
				partHeader.BoundingBox = new RGX_BoundingBox(partsBBox[i]);
				partHeader.ChildCount = lines[i].Length;
				// Each part's size counts its own header and 8 bytes per point.
				partHeader.ObjectSize = (int)(sizeof(RGX_ObjectPartHeader) + 8 * lines[i].Length);
				partHeader.WriteTo(geoDataWriter);
				for (int j = 0; j < lines[i].Length; ++j)
				{
					geoDataWriter.Write(lines[i][j].X);
					geoDataWriter.Write(lines[i][j].Y);
				}
			}

			if (rgxIndex == 0)
			{
				individualRenderer.SetParameter("PEN_I", new object[] { -3, pen });
				labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
			}
			individualRenderer.SetParameter("PEN_I", new object[] { rgxIndex, pen });
			labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
			labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, labelPos });
		}

		#endregion

		#region Import Area
		/// <summary>
		/// Same layout as lines: the id, 56 fixed bytes, the data record, then parts with their
		/// point counts.
		/// </summary>
		private List<ImportObjectDescription> AnalyzeAreaLayer(int objCount, int recordLength, BinaryReader br,
			EventProgressParam pp, IProjection layerProjection, out BoundingBox layerBBox, out RectF projectedBBox)
		{
			List<ImportObjectDescription> retValue = new List<ImportObjectDescription>(objCount);
			layerBBox = BoundingBox.CreateEmptyBoundingBox();
            projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);

            for (int objectIndex = 0; objectIndex < objCount; objectIndex++)
            {
                pp.FireStep(objectIndex);
                if (pp.Cancelled)
                    throw new TransactionCancelledException();
				ImportObjectDescription record = new ImportObjectDescription();

				br.ReadInt32(); // area id () - skip it.

				record.TemplateOffset = br.BaseStream.Position;

				br.ReadBytes(56 + recordLength);

				int numLines = br.ReadInt32();
                Point p = new Point();
                BoundingBox objBBox = BoundingBox.CreateEmptyBoundingBox();
                for (int partIndex = 0; partIndex < numLines; partIndex++)
                {
                    int numPoints = br.ReadInt32();

                    objBBox.ResetExtend();
                    layerBBox.ResetExtend();

					// create line
					for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
					{
						p.X = (int)Math.Round(br.ReadDouble() * 1e6);
						p.Y = (int)Math.Round(br.ReadDouble() * 1e6);

						objBBox.Extend(p);
						layerBBox.Extend(p);
						projectedBBox = projectedBBox.AddL(layerProjection.Project(p));
					}
				}
				record.ObjectIndex = objectIndex;
				record.BoundingBox = objBBox;
				record.HilbertCode = GeometryTools.CalcHilbertCode(objBBox.Center);
				retValue.Add(record);
            }
            retValue.Sort();
            return retValue;
        }

		/// <summary>
		/// Like ImportLineObject, with a brush index first and no fill pen, and with brush, pen and
		/// font styles set for the object.
		/// </summary>
		private unsafe void ImportAreaObject(ImportObjectDescription objDescr,
			int recordLength,
			BinaryReader br,
			Regio5ColumnDescription[] cols,
			Regio5AttributeTable attribTable,
			ILayerRenderer individualRenderer, ILayerRenderer labelRenderer,
			BinaryWriter geoDataWriter, int rgxIndex,
			bool pensFix, bool fontsFix, Regio5Projection originalProjection, 
			List<int> hiddenObjects)
		{
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.ObjectIndex = rgxIndex;

			//objStatus
			int objStatus = br.ReadInt32();
			if ((objStatus & 1) != 0) // hidden
				hiddenObjects.Add(rgxIndex);

			//pos
			double posX = br.ReadDouble();
			double posY = br.ReadDouble();
			Point pos = new Point((int)Math.Round(posX * 1e6), (int)Math.Round(posY * 1e6));

			//mapAnchor
			double mapAnchorX = br.ReadDouble();
			double mapAnchorY = br.ReadDouble();
			Point mapAnchor = new Point((int)Math.Round(mapAnchorX * 1e6), (int)Math.Round(mapAnchorY * 1e6));
			geoDataHeader.Centroid = mapAnchor;
			//UserNo
			br.ReadUInt64();
			//BrushIndex
			int brushIndex = br.ReadInt32();
			//PenIndex
			int penIndex = br.ReadInt32();
			//FontIndex
			int fontIndex = br.ReadInt32();

			BrushDescription brush = attribTable.GetBrush(brushIndex);
			// -1 in place of a fill pen index, since area records carry none.
			PenDescription pen = attribTable.GetPen(penIndex, -1, pensFix, originalProjection);
			FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);

			LabelPosition labelPos = CreateLabelPosition(pos, mapAnchor, objStatus,
				attribTable.GetFontAngle(fontIndex));

			Regio5Project.ImportDataRecord(br, recordLength, cols);
			int numChildren = br.ReadInt32();
			Point[][] lines = new Point[numChildren][];
			BoundingBox[] partsBBox = new BoundingBox[numChildren];
			int numPoints = 0;
			// read lines
			for (int i = 0; i < numChildren; ++i)
			{
				int numSubPoints = br.ReadInt32();
				lines[i] = new Point[numSubPoints];
				partsBBox[i] = BoundingBox.CreateEmptyBoundingBox();
				for (int j = 0; j < numSubPoints; ++j)
				{
					++numPoints;
					lines[i][j].X = (int)Math.Round(br.ReadDouble() * 1e6);
					lines[i][j].Y = (int)Math.Round(br.ReadDouble() * 1e6);
					partsBBox[i].Extend(lines[i][j]);
				}
			}
			geoDataHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
			geoDataHeader.ChildCount = numChildren;
			// The same size rule as for lines: header, one part header per part, 8 bytes per
			// point.
			geoDataHeader.ObjectSize = (int)(sizeof(RGX_GeoObjectHeader) + numChildren * sizeof(RGX_ObjectPartHeader) + 8 * numPoints);
			if ((objStatus & 0x1000) != 0)
				geoDataHeader.AggregationLocked = 1;
			else
				geoDataHeader.AggregationLocked = 0;
			geoDataHeader.WriteTo(geoDataWriter);
			for (int i = 0; i < numChildren; ++i)
			{
				RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
				partHeader.BoundingBox = new RGX_BoundingBox(partsBBox[i]);
				partHeader.ChildCount = lines[i].Length;
				partHeader.ObjectSize = (int)(sizeof(RGX_ObjectPartHeader) + 8 * lines[i].Length);
				partHeader.WriteTo(geoDataWriter);
				for (int j = 0; j < lines[i].Length; ++j)
				{
					geoDataWriter.Write(lines[i][j].X);
					geoDataWriter.Write(lines[i][j].Y);
				}
			}

			if (rgxIndex == 0)
			{
				individualRenderer.SetParameter("BRUSH_I", new object[] { -3, brush });
				individualRenderer.SetParameter("PEN_I", new object[] { -3, pen });
				labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
			}
			individualRenderer.SetParameter("BRUSH_I", new object[] { rgxIndex, brush });
			individualRenderer.SetParameter("PEN_I", new object[] { rgxIndex, pen });
			labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
			labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, labelPos });
		}
		#endregion

		#region Import Region

		/// <summary>
		/// For each object it reads the segment references of every part and takes their points
		/// from the pool, so segmentReader must already hold the converted pool.
		/// </summary>
		private List<ImportObjectDescription> AnalyzeRegionLayer(int objCount, int recordLength, BinaryReader br,
            EventProgressParam pp, BinaryReader segmentReader, IProjection layerProjection,
			out BoundingBox layerBBox, out RectF projectedBBox)
		{
            layerBBox = BoundingBox.CreateEmptyBoundingBox();
            projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);
            List<ImportObjectDescription> retValue = new List<ImportObjectDescription>(objCount);

            for (int objectIndex = 0; objectIndex < objCount; objectIndex++)
            {
                pp.FireStep(objectIndex);
                if (pp.Cancelled)
                    throw new TransactionCancelledException();
                ImportObjectDescription record = new ImportObjectDescription();

                br.ReadInt32();    // area id () - skip it.

                record.TemplateOffset = br.BaseStream.Position;

                // Skips the same 56 fixed bytes that ImportRegionObject reads: status, position,
                // anchor, user number, brush, pen and font.
                br.ReadBytes(56 + recordLength);

                int numLines = br.ReadInt32();
                BoundingBox region = BoundingBox.CreateEmptyBoundingBox();
                Point p = new Point();

                for (int partIndex = 0; partIndex < numLines; partIndex++)
                {
                    int numPoints = br.ReadInt32();     // number of points
					// A word per part that is skipped here and in ImportRegionObject.
					br.ReadInt32();    // closed

					region.ResetExtend();
					for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
					{
						int segmentSize = br.ReadInt32();
						uint segmentOffset = br.ReadUInt32(); // file offset
						// The top bit is masked off and the value halved to reach the pool's
						// layout of 8 bytes per point instead of the file's 16; for example 160
						// becomes 80, the start of the eleventh point.
						long index = (long)(segmentOffset & 0x7FFFFFFF) / 2;
						segmentReader.BaseStream.Seek(index, SeekOrigin.Begin);

						layerBBox.ResetExtend();

						for (int n = 0; n < segmentSize; ++n)
						{
							p.X = segmentReader.ReadInt32();
							p.Y = segmentReader.ReadInt32();

							region.Extend(p);
							layerBBox.Extend(p);
							projectedBBox = projectedBBox.AddL(layerProjection.Project(p));

						}
					}
				}
				record.ObjectIndex = objectIndex;
                record.BoundingBox = region;
                record.HilbertCode = GeometryTools.CalcHilbertCode(region.Center);
                retValue.Add(record);
            }
            retValue.Sort();
			
            return retValue;
		}

		/// <summary>
		/// Reads the fixed fields and the data record like ImportAreaObject, then replaces each
		/// segment with a reference into the pool. A segment whose points are all equal, which
		/// includes any segment of one point or none, is dropped, and a part left without segments
		/// is dropped too, so the header counts only what is written.
		/// </summary>
		private unsafe void ImportRegionObject(ImportObjectDescription objDescr,
			int recordLength,
			BinaryReader br,
			Regio5ColumnDescription[] cols,
			Regio5AttributeTable attribTable,
			ILayerRenderer individualRenderer, ILayerRenderer labelRenderer,
			BinaryWriter geoDataWriter, BinaryReader segmentReader,
			int rgxIndex,
			bool pensFix, bool fontsFix, Regio5Projection originalProjection, 
			List<int> hiddenObjects)
		{
			RGX_GeoObjectHeader geoDataHeader = new RGX_GeoObjectHeader();
			geoDataHeader.ObjectIndex = rgxIndex;

			//objStatus
			int objStatus = br.ReadInt32();
			if ((objStatus & 1) != 0) // hidden
				hiddenObjects.Add(rgxIndex);

			//pos
			double posX = br.ReadDouble();
			double posY = br.ReadDouble();
			Point pos = new Point((int)Math.Round(posX * 1e6), (int)Math.Round(posY * 1e6));

			//mapAnchor
			double mapAnchorX = br.ReadDouble();
			double mapAnchorY = br.ReadDouble();
			Point mapAnchor = new Point((int)Math.Round(mapAnchorX * 1e6), (int)Math.Round(mapAnchorY * 1e6));
			geoDataHeader.Centroid = mapAnchor;
			//UserNo
			br.ReadUInt64();
			//Brush
			int brushIndex = br.ReadInt32();
			//Pen
			int penIndex = br.ReadInt32();
			//FontIndex
			int fontIndex = br.ReadInt32();

			BrushDescription brush = attribTable.GetBrush(brushIndex);
			PenDescription pen = attribTable.GetPen(penIndex, -1, pensFix, originalProjection);
			FontDescription font = attribTable.GetFont(fontIndex, fontsFix, originalProjection);

			LabelPosition labelPos = CreateLabelPosition(pos, mapAnchor, objStatus,
				attribTable.GetFontAngle(fontIndex));

			Regio5Project.ImportDataRecord(br, recordLength, cols);
			int numChildren = br.ReadInt32();
			List<List<SGO_SegmentDescription>> segments = new List<List<SGO_SegmentDescription>>();
			List<BoundingBox> partsBBox = new List<BoundingBox>();
			int segmentCount = 0;
			// read segments
			for (int i = 0; i < numChildren; ++i)
			{
				int segmentSize = br.ReadInt32();
				br.ReadInt32();

				List<SGO_SegmentDescription> sgoSegments = new List<SGO_SegmentDescription>();
				BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();

				for (int j = 0; j < segmentSize; ++j)
				{
					SGO_SegmentDescription sgoSeg = new SGO_SegmentDescription();
					sgoSeg.Length = br.ReadInt32();
					uint segmentOffset = br.ReadUInt32(); // file offset
					// The masked value is halved as in AnalyzeRegionLayer; a clear top bit marks a
					// segment that runs forward.
					sgoSeg.Offset = (uint)(segmentOffset & 0x7FFFFFFF) / 2;
					sgoSeg.Forward = (segmentOffset & 0x80000000) == 0;

					segmentReader.BaseStream.Seek(sgoSeg.Offset, SeekOrigin.Begin);

					// same stays true while every point equals the first one; for example a
					// segment of three equal points is dropped.
					bool same = true;
					Point p = Point.Empty;
					for (int n = 0; n < sgoSeg.Length; ++n)
					{
						Point tempP = new Point();
						tempP.X = segmentReader.ReadInt32();
						tempP.Y = segmentReader.ReadInt32();
						if (n != 0 && tempP != p)
							same = false;
						p = tempP;
						// Points of a dropped segment still widen the part's bounding box.
						bbox.Extend(tempP);
					}
					if (!same)
					{
						sgoSegments.Add(sgoSeg);
						++segmentCount;
					}
				}
				if (sgoSegments.Count != 0)
				{
					segments.Add(sgoSegments);
					partsBBox.Add(bbox);
				}
			}
			// From here on numChildren counts only the parts that kept a segment, so partsBBox and
			// segments line up by index.
			numChildren = segments.Count;
			geoDataHeader.BoundingBox = new RGX_BoundingBox(objDescr.BoundingBox);
			geoDataHeader.ChildCount = numChildren;
			// segmentCount counts only the kept segments, which is exactly the number of
			// references written below.
			geoDataHeader.ObjectSize = (int)(sizeof(RGX_GeoObjectHeader) +
				numChildren * sizeof(RGX_ObjectPartHeader) +
				segmentCount * sizeof(RGX_SegmentReference));
			if ((objStatus & 0x1000) != 0)
				geoDataHeader.AggregationLocked = 1;
			else
				geoDataHeader.AggregationLocked = 0;
			geoDataHeader.WriteTo(geoDataWriter);
			for (int i = 0; i < numChildren; ++i)
			{
				RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
				partHeader.BoundingBox = new RGX_BoundingBox(partsBBox[i]);
				partHeader.ChildCount = segments[i].Count;
				partHeader.ObjectSize = (int)(sizeof(RGX_ObjectPartHeader) +
					segments[i].Count * sizeof(RGX_SegmentReference));
				partHeader.WriteTo(geoDataWriter);
				for (int j = 0; j < segments[i].Count; ++j)
				{
					RGX_SegmentReference segRef = new RGX_SegmentReference();
					segRef.Offset = segments[i][j].Offset; 
					segRef.Length = segments[i][j].Length;
					segRef.Forward = (byte)(segments[i][j].Forward ? 1 : 0);
					segRef.WriteTo(geoDataWriter);
				}
			}

            if (rgxIndex == 0)
            {
                individualRenderer.SetParameter("BRUSH_I", new object[] { -3, brush });
                individualRenderer.SetParameter("PEN_I", new object[] { -3, pen });
                labelRenderer.SetParameter("FONT_I", new object[] { -3, font });
            }
            individualRenderer.SetParameter("BRUSH_I", new object[] { rgxIndex, brush });
            individualRenderer.SetParameter("PEN_I", new object[] { rgxIndex, pen });
            labelRenderer.SetParameter("FONT_I", new object[] { rgxIndex, font });
            labelRenderer.SetParameter("POSITION_I", new object[] { rgxIndex, labelPos });
		}
		#endregion

		/// <summary>
		/// Builds a free label at labelPoint with the font's angle, then reads the placement code
		/// from bits 3-6 of the status (mask 0x78) and visibility from bit 2. For example a status
		/// of 0x1015 gives 0x10, MiddleLeft, and bit 0x04 is set, so the label is always visible.
		/// </summary>
		private LabelPosition CreateLabelPosition(Point labelPoint, Point centroid, int objStatus, float angle)
		{
			LabelPosition labelPos = new LabelPosition();
			labelPos.PositionType = LabelPositionType.Free;
			labelPos.LabelAnchor = labelPoint;
			labelPos.Angle = angle;
			switch (objStatus & 0x78)
			{
				// Only code 0x8 switches to an aligned position; every other code keeps the free
				// position and only sets the outer alignment.
				case 0x8:
					labelPos.OuterAlignment = ContentAlignment.MiddleCenter;
					labelPos.PositionType = LabelPositionType.Aligned;
					break;
				case 0x10:
					labelPos.OuterAlignment = ContentAlignment.MiddleLeft;
					break;
				case 0x18:
					labelPos.OuterAlignment = ContentAlignment.MiddleRight;
					break;
				case 0x20:
					labelPos.OuterAlignment = ContentAlignment.TopCenter;
					break;
				case 0x28:
					labelPos.OuterAlignment = ContentAlignment.BottomCenter;
					break;
				case 0x30:
					labelPos.OuterAlignment = ContentAlignment.MiddleCenter;
					break;
				case 0x38:
					labelPos.OuterAlignment = ContentAlignment.TopRight;
					break;
				case 0x40:
					labelPos.OuterAlignment = ContentAlignment.BottomRight;
					break;
				case 0x48:
					labelPos.OuterAlignment = ContentAlignment.BottomLeft;
					break;
				case 0x50:
					labelPos.OuterAlignment = ContentAlignment.TopLeft;
					break;
				// Code 0 and codes from 0x58 upward keep the LabelPosition's default outer
				// alignment.
				default:
					break;
			}
			labelPos.InnerAlignment = ContentAlignment.MiddleCenter;
			// A clear bit 2 hides the label; a set bit makes it always visible.
			if ((objStatus & 0x04) == 0)     // visible
				labelPos.Visibility = LabelVisibility.Hidden;
			else
				labelPos.Visibility = LabelVisibility.AlwaysVisible;
			return labelPos;
		}
	}
}
