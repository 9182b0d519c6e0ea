/*
 * Imports ESRI shapefiles into a project layer: CanImport, PreviewType and GetBoundingBox read
 * only the fixed .shp header, while Import creates the layer and fills it. ImportLicensed first
 * picks a text encoding from a sibling .cpg file and maps the .dbf field descriptors to layer
 * columns. It then calls CalcSizes, which walks every record (through the .shx index when
 * present), estimates storage and builds a sorted object list. A second pass seeks to each record
 * in that sorted order, writes its geometry through the per-shape Import helpers and copies the
 * matching .dbf row into the column streams. Any failure after the layer is created deletes it
 * again, and a sibling .shp.xml file can add layer metadata.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Xml;

namespace SymeLor.GeoMarketing.Filters
{
	public class ShpImportFilter : IImportFilter
	{
		/// <summary>
		/// Full English month names, matched case-sensitively by ConvertLayerVersion; a name's
		/// position plus one gives its month number.
		/// </summary>
		internal static readonly string[] MONTHS = new string[] {"January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"};

		/// <summary>
		/// Per-field import state, indexed by the field's position in the .dbf header. basicType
		/// starts as the dBase type code and may be rewritten to 'F', 'i' or ' ' so the row loop
		/// knows how to parse it. length is the field width in bytes and also the step to the next
		/// field in a row. layerColumn is the target column, or -1 for skipped fields. dataWriter
		/// is opened just before the row loop and closed after it.
		/// </summary>
		private struct ImportColumnType
		{
			public char basicType;
			public int length;
			public int layerColumn;
			public BinaryWriter dataWriter;
		}
		public ShpImportFilter()
		{
		}

		#region IImportFilter implementation
		/// <summary>
		/// Wildcard for file dialogs; CanImport checks the extension on its own.
		/// </summary>
		public string FileFilter
		{
			get { return "*.shp"; }
		}

		public string Name
		{
			get { return StringManager.GetString("Filter_Shp"); }
		}

		/// <summary>
		/// Streams are not supported, which is why both Stream overloads below throw
		/// NotSupportedException.
		/// </summary>
		public bool SupportsStreams
		{
			get { return false; }
		}

		public bool CanImport(Stream stream)
		{
			throw new NotSupportedException();
		}

		public ILayer[] Import(IBackend backend, IProject project, Stream stream, Progress outerProgress, IProjectFolder targetFolder)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Accepts the file only when the feature is licensed, the name ends in .SHP in any letter
		/// case, and the header holds the shapefile file code, version 1000 and one of the listed
		/// shape types.
		/// </summary>
		public bool CanImport(string filename)
		{
			if (!FeatureManager.SupportsFeature("ShpImport"))
				return false;
			if (!filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".SHP"))
				return false;
			FileStream file = null;
			BinaryReader reader = null;
			try
			{
				file = new FileStream(filename, FileMode.Open, FileAccess.Read);
				reader = new BinaryReader(file, Encoding.Default);
				// Header layout: 4-byte file code at offset 0, 24 bytes skipped, then the version
				// at offset 28 and the shape type at offset 32.
				uint magic = reader.ReadUInt32();
				reader.ReadBytes(24);
				uint version = reader.ReadUInt32();
				uint shapeType = reader.ReadUInt32();
				// The file code is stored big-endian while BinaryReader reads little-endian, so
				// the constant is byte-swapped before comparing: 9994 is 0x0000270A and Swab gives
				// 0x0A270000.
				if (magic != Swab(9994))
					return false;
				if (version != 1000)
					return false;
				switch (shapeType)
				{
					// ESRI shape type codes
					case 1: // POINT
					case 3: // POLYLINE
					case 5: // POLYGON
					case 8: // MULTIPOINT
					case 11: // POINTZ
					case 13: // POLYLINEZ
					case 15: // POLYGONZ
					case 18: // MULTIPOINTZ
					case 21: // POINTM
					case 23: // POLYLINEM
					case 25: // POLYGONM
					case 28: // MULTIPOINTM
						break;
					default:
						return false;
				}
				return true;
			}
            catch (EndOfStreamException)
            {
                // A file shorter than 36 bytes runs out during the header reads and is rejected
                // here rather than raising.
                return false;
            }
			finally
			{
				if (reader != null)
					reader.Close();
				if (file != null)
					file.Close();
			}
		}

		/// <summary>
		/// Throws when the feature is unlicensed, instead of returning the -1 value that
		/// PreviewTypeLicensed uses for unknown files.
		/// </summary>
		public LayerType PreviewType(string filename)
		{
			if (!FeatureManager.SupportsFeature("ShpImport"))
				throw new NotSupportedException();
			return PreviewTypeLicensed(filename);
		}

		/// <summary>
		/// Maps the shape type at offset 32 to a layer kind; multipoint files become point layers.
		/// Any read error or unlisted type yields (LayerType)(-1), which ImportLicensed checks
		/// before doing any work.
		/// </summary>
		private LayerType PreviewTypeLicensed(string filename)
		{
			FileStream file = null;
			BinaryReader reader = null;
			try
			{
				file = new FileStream(filename, FileMode.Open, FileAccess.Read);
				reader = new BinaryReader(file, Encoding.Default);
				reader.ReadBytes(32);
				uint shapeType = reader.ReadUInt32();
				switch(shapeType)
				{
					// ESRI shape type codes
					case 1: // POINT
					case 11: // POINTZ
					case 21: // POINTM
						return LayerType.PointObjects;
					case 8: // MULTIPOINT
					case 18: // MULTIPOINTZ
					case 28: // MULTIPOINTM
						return LayerType.PointObjects;
					case 3: // POLYLINE
					case 13: // POLYLINEZ
					case 23: // POLYLINEM
						return LayerType.LineObjects;
					case 5: // POLYGON
					case 15: // POLYGONZ
					case 25: // POLYGONM
						return LayerType.AreaObjects;
					default:
						return (LayerType) (-1);
				}
			}
			catch
			{
				return (LayerType) (-1);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (file != null)
					file.Close();
			}
		}
		
		public bool PreviewSegmented(string filename)
		{
			return false;
		}
		/// <summary>
		/// A shapefile counts as incomplete when no .dbf with the same base name sits beside it;
		/// import still runs without one.
		/// </summary>
		public bool IsIncomplete(string filename)
		{
			FileInfo dbffile = new FileInfo(Path.ChangeExtension(filename, ".dbf"));
			return (!dbffile.Exists);
		}
		public string GetName(string filename)
		{
			return Path.GetFileNameWithoutExtension(filename);
		}
		public IDictionary<string, string> GetMetadataPreview(string filename)
		{
			return new Dictionary<string, string>();
		}
		/// <summary>
		/// Reads the four header doubles at offset 36 (Xmin, Ymin, Xmax, Ymax) and scales them to
		/// integer millionths, so 13.405 becomes 13405000. No range check is made here, and any
		/// error yields an empty box.
		/// </summary>
		public BoundingBox GetBoundingBox(string filename)
		{
			if (!FeatureManager.SupportsFeature("ShpImport"))
				throw new NotSupportedException();
			FileStream file = null;
			BinaryReader reader = null;
			try
			{
				file = new FileStream(filename, FileMode.Open, FileAccess.Read);
				file.Position = 36;
				reader = new BinaryReader(file, Encoding.Default);
				double west = reader.ReadDouble();
				double south = reader.ReadDouble();
				double east = reader.ReadDouble();
				double north = reader.ReadDouble();
				return new BoundingBox((int) Math.Round(west * 1000000), (int) Math.Round(south * 1000000), (int) Math.Round(east * 1000000), (int) Math.Round(north * 1000000));
			}
			catch
			{
				return BoundingBox.CreateEmptyBoundingBox();
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (file != null)
					file.Close();
			}
		}
		#endregion
		/// <summary>
		/// Change endianness of uint32 value.
		/// </summary>
		/// <param name="value">The uint32 value.</param>
		/// <returns>The value with the bytes swapped (start-byte becomes stop-byte).</returns>
		internal static uint Swab(uint value)
		{
			// Each pass shifts ret up a byte and moves the low byte of value into it, so after
			// four passes the byte order is reversed: 0x11223344 becomes 0x44332211.
			uint ret = 0;
			for (int i = 0; i < 4; i++)
			{
				ret <<= 8;
				ret |= (byte) value;
				value >>= 8;
			}
			return ret;
		}
		/// <summary>
		/// Decodes a fixed-width .dbf text field and trims it. A negative length means up to the
		/// end of the buffer. Text stops at the first zero byte inside the field; IndexOf returns
		/// an absolute index, hence msb - offset. Example: bytes 'AB' then two zeros at offset 5
		/// with length 4 give msb 7, so 2 bytes are decoded as 'AB'.
		/// </summary>
		private string ExtractDBFString(byte[] buffer, int offset, int length, Encoding enc)
		{
			if (length < 0)
				length = (buffer.Length - offset);
			int msb = Array.IndexOf(buffer, (byte) 0, offset, length);
			if(msb < 0)
				return enc.GetString(buffer, offset, length).Trim();
			else
				return enc.GetString(buffer, offset, msb - offset).Trim();
		}
		/// <summary>
		/// First pass over the .shp file. Each record gets a description holding its original
		/// index, the stream position of its content, its bounding box and a Hilbert code of the
		/// box center, and the bytes the geometry block will need are added up. Progress is
		/// reported in thousandths of the file and cancellation is honored. The list is returned
		/// sorted by the description type's own ordering, which is the order the second pass writes
		/// objects in.
		/// </summary>
		private unsafe List<ImportObjectDescription> CalcSizes(BinaryReader shpReader, BinaryReader shxReader, EventProgressParam pp, out int objectCount, out long geoBlockSize)
		{
			shpReader.BaseStream.Position = 24;
			// The file length at offset 24 is a big-endian count of 16-bit words, so it is swapped
			// and doubled to give bytes.
			uint shpFileLength = Swab(shpReader.ReadUInt32()) * 2;
			// Records start after the 100-byte header in both the .shp and the .shx file.
			shpReader.BaseStream.Position = 100;
			if(shxReader != null)
				shxReader.BaseStream.Position = 100;
			objectCount = 0;
			geoBlockSize = 1024;	// Global geo block header
			List<ImportObjectDescription> objects = new List<ImportObjectDescription>();
			// With an index, each record position comes from its 8-byte .shx entry: a big-endian
			// word offset, then a content length that is read and discarded. An index with no
			// entries returns an empty list and a count of zero.
			if (shxReader != null)
			{
				if (shxReader.BaseStream.Position == shxReader.BaseStream.Length)
					return objects;
				uint offset = Swab(shxReader.ReadUInt32()) * 2;
				shpReader.BaseStream.Position = offset;
				shxReader.ReadInt32();
			}
			// Without an index the loop ends once the position reaches the declared file length;
			// with an index it also stops when the .shx entries run out.
			while (shpReader.BaseStream.Position < shpFileLength)
			{
				// At byte 500 of a 2000-byte file the step is 250 of 1000.
				pp.FireStep((int) (shpReader.BaseStream.Position * 1000.0 / (double) shpFileLength));
				if (pp.Cancelled)
					throw new TransactionCancelledException();
				ImportObjectDescription odesc = new ImportObjectDescription();
				odesc.ObjectIndex = objectCount++;
				// Every record, of any shape type, reserves one object header in the estimate;
				// sizeof on this struct is why the method is unsafe.
				geoBlockSize += sizeof(RGX_GeoObjectHeader);
				// Record header: a big-endian record number, which is ignored, then the content
				// length in 16-bit words, so a stored 10 means 20 bytes.
				shpReader.ReadInt32();
				uint contentLength = Swab(shpReader.ReadUInt32()) * 2;
				// TemplateOffset points at the shape type, which the second pass reads first after
				// seeking back here.
				odesc.TemplateOffset = shpReader.BaseStream.Position;
				long nextOffset = shpReader.BaseStream.Position + contentLength;
				int shapeType = shpReader.ReadInt32();
				BoundingBox bbox = new BoundingBox();
				switch (shapeType)
				{
					// ESRI shape type codes
					// For next section, see "Shapefile Technical Description", ESRI, July 1998, http://www.esri.com/library/whitepapers/pdfs/shapefile.pdf
					case 1: // POINT (Point)
					case 11: // POINTZ (Point, Z)
					case 21: // POINTM (Point, M)
						// Coordinates become integers in millionths. BackWest is west moved into
						// the range 0 to 360000000, so a point at -10 gets 350000000.
						bbox.West = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.South = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.East = bbox.West;
						bbox.North = bbox.South;
						bbox.BackWest = bbox.West;
						if (bbox.BackWest < 0)
							bbox.BackWest += 360000000;
						bbox.BackEast = bbox.BackWest;
						// Eight bytes: the point stored as two Int32 values.
						geoBlockSize += 8;
						odesc.BoundingBox = bbox;
						break;
					case 8: // MULTIPOINT (Multipoint)
					case 18: // MULTIPOINTZ (Multipoint, Z)
					case 28: // MULTIPOINTM (Multipoint, M)
						// Multipoints take the record's own box and the full 0 to 360000000 back
						// range; only 8 bytes are reserved because ImportMultiPoint stores a
						// single point.
						bbox.BackWest = 0;
						bbox.BackEast = 360000000;
						bbox.West = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.South = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.East = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.North = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						geoBlockSize += 8;
						shpReader.ReadInt32();
						odesc.BoundingBox = bbox;
						break;
					case 3: // POLYLINE (Polyline)
					case 13: // POLYLINEZ (Polyline, Z)
					case 23: // POLYLINEM (Polyline, M)
						bbox.BackWest = 0;
						bbox.BackEast = 360000000;
						bbox.West = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.South = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.East = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.North = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						{
							int numParts = shpReader.ReadInt32();
							int numPoints = shpReader.ReadInt32();
							// Checks the counts against the bytes left in the file before they
							// size the estimate.
							CheckPolyCounts(numParts, numPoints, shpReader.BaseStream.Length - shpReader.BaseStream.Position);
							// Each part adds one part header and each point 8 bytes; the long
							// casts keep large counts from overflowing int.
							geoBlockSize += sizeof(RGX_ObjectPartHeader) * (long) numParts;
							geoBlockSize += 8L * numPoints;
						}
						odesc.BoundingBox = bbox;
						break;
					case 5: // POLYGON (Polygon)
					case 15: // POLYGONZ (Polygon, Z)
					case 25: // POLYGONM (Polygon, M)
						bbox.BackWest = 0;
						bbox.BackEast = 360000000;
						bbox.West = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.South = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.East = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						bbox.North = (int) Math.Round(shpReader.ReadDouble() * 1000000);
						{
							int numParts = shpReader.ReadInt32();
							int numPoints = shpReader.ReadInt32();
							CheckPolyCounts(numParts, numPoints, shpReader.BaseStream.Length - shpReader.BaseStream.Position);
							geoBlockSize += sizeof(RGX_ObjectPartHeader) * (long) numParts;
							geoBlockSize += 8L * numPoints;
						}
						odesc.BoundingBox = bbox;
						break;
				}
				// The Hilbert code comes from the center of whichever box the switch set for this
				// record.
				odesc.HilbertCode = GeometryTools.CalcHilbertCode(odesc.BoundingBox.Center);
				objects.Add(odesc);
				if (shxReader != null)
				{
					if (shxReader.BaseStream.Position == shxReader.BaseStream.Length)
						break;
					uint offset = Swab(shxReader.ReadUInt32()) * 2;
					shpReader.BaseStream.Position = offset;
					shxReader.ReadInt32();
				}
				else
					shpReader.BaseStream.Position = nextOffset;
			}
			objects.Sort();
			return objects;
		}
		/// <summary>
		/// Public entry point; the license check is made once here, so ImportLicensed and
		/// PreviewTypeLicensed skip it.
		/// </summary>
		public ILayer[] Import(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{
			if (!FeatureManager.SupportsFeature("ShpImport"))
				throw new NotSupportedException();
			return ImportLicensed(backend, project, filename, outerProgress, targetFolder);
		}

		/// <summary>
		/// Runs the whole import inside a layer transaction. The progress object is built twice:
		/// once for the sizing pass (0 to 1000) and once for the writing pass (0 to objectCount).
		/// </summary>
		private ILayer[] ImportLicensed(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{
			LayerType type = PreviewTypeLicensed(filename);
			if (type == (LayerType) (-1))
				throw new InvalidOperationException(StringManager.GetString("Err_UnknownShapeType", filename));
			FileStream mainFile = null;
			string layerName = GetName(filename);
			Progress p;
			if (outerProgress == null)
				p = new Progress("Progress_AnalyzeTemplate", 0, 1000, 0, false);
			else
				p = outerProgress.CreateChild("Progress_AnalyzeTemplate", 0, 1000, false);
			p.SetFormatArgs(new object[] { layerName });
			p.IsLast = false;
			EventProgressParam progressParam = backend.CreateProgress(p);
			progressParam.FireStart();
			// Create layer
			ILayer layer = project.CreateLayer(layerName, type, targetFolder);
			layer.StartTransaction("");
			// Determine source encoding
			FileInfo cpgFile = new FileInfo(Path.ChangeExtension(filename, ".cpg"));
			Encoding enc = null;
			if (cpgFile.Exists)
			{
				using (StreamReader reader = new StreamReader(cpgFile.FullName, Encoding.Default))
				{
					string line = reader.ReadLine() ?? "";
					// Normalizes the first .cpg line: lower case, hyphens removed, only text
					// before any ';', split on spaces. So 'UTF-8' becomes 'utf8' and '8859-1'
					// becomes '88591'.
					line = line.Trim().ToLower().Replace("-", "");
					string[] parts = line.Split(';')[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					// Tokens are tried from last to first. Every case, default included, sets enc,
					// so only the last token decides. An empty line leaves enc null, and it falls
					// back to Encoding.Default below.
					Array.Reverse(parts);
					foreach (string part in parts)
					{
						switch (part.Trim().ToLowerInvariant())
						{
							case "oem":
								enc = Encoding.GetEncoding(437);
								break;
							case "437":
							case "708":
							case "720":
							case "737":
							case "775":
							case "850":
							case "852":
							case "855":
							case "857":
							case "860":
							case "861":
							case "862":
							case "863":
							case "864":
							case "865":
							case "866":
							case "869":
							case "932":
							case "936":
							case "950":
								// A bare number names the code page directly, so '850' gives code
								// page 850.
								enc = Encoding.GetEncoding(int.Parse(part));
								break;
							case "1250":
							case "1251":
							case "1252":
							case "1253":
							case "1254":
							case "1255":
							case "1256":
							case "1257":
							case "1258":
								enc = Encoding.GetEncoding("windows-" + part);
								break;
							case "windows1250":
							case "windows1251":
							case "windows1252":
							case "windows1253":
							case "windows1254":
							case "windows1255":
							case "windows1256":
							case "windows1257":
							case "windows1258":
								// Substring(7) drops 'windows', so 'windows1252' becomes
								// 'windows-1252'.
								enc = Encoding.GetEncoding("windows-" + part.Substring(7));
								break;
							case "big5":
								enc = Encoding.GetEncoding("big5");
								break;
							case "sjis":
								enc = Encoding.GetEncoding("shift_jis");
								break;
							case "88591":
							case "88592":
							case "88593":
							case "88594":
							case "88595":
							case "88596":
							case "88597":
							case "88598":
							case "88599":
							case "885910":
							case "885913":
							case "885915":
								// Rebuilds the ISO name from the hyphen-less token: '885915'
								// becomes 'ISO-8859-15'.
								enc = Encoding.GetEncoding("ISO-" + part.Substring(0, 4) + "-" + part.Substring(4));
								break;
							case "euc":
								enc = Encoding.GetEncoding("euc-jp");
								break;
							case "utf8":
								enc = Encoding.UTF8;
								break;
							case "ansi":
							case "iso":
							default:
								enc = Encoding.Default;
								break;
						}
						if (enc != null)
							break;
					}
				}
			}
			if (enc == null)
				enc = Encoding.Default;

			try
			{
				mainFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
				layer.WriteLock();
				project.DeactivateUndoForCurrentTransaction();
				// Read DBF column types
				FileStream attFile = null;
				ImportColumnType[] columnTypes = null;
				BinaryReader dbfReader = null;
				int columnCount = 0;
				int attRecordCount = 0;
				byte[] rowBuffer = null;
				int firstRowOffset = 0;
				try
				{
					string attFileName = Path.ChangeExtension(filename, ".dbf");
					if (File.Exists(attFileName))
					{
						// With a .dbf present, the layer's column at index 0 is removed so the
						// .dbf fields take its place.
						layer.RemoveColumn(layer.GetColumn(0).ColumnID);
						attFile = new FileStream(attFileName, FileMode.Open, FileAccess.Read);
						// dBase header: 8 bytes of version, date and record count are skipped,
						// then the header length at offset 8 and the row length at offset 10 are
						// read.
						attFile.Seek(8, SeekOrigin.Current); 
						dbfReader = new BinaryReader(attFile, Encoding.Default);
						// The header is 32 bytes, plus one 32-byte descriptor per field, plus one
						// terminator byte, so a header length of 161 gives (161 - 33) / 32 = 4
						// fields.
						columnCount = (dbfReader.ReadUInt16() - 33) / 32;
						columnTypes = new ImportColumnType[columnCount];
						// attRecordCount holds the row length in bytes, including the leading
						// deletion flag; it sizes rowBuffer and is the stride between rows.
						attRecordCount = dbfReader.ReadUInt16();
						rowBuffer = new byte[attRecordCount];
						// Skips the rest of the 32-byte header, leaving the reader on the first
						// field descriptor.
						dbfReader.ReadBytes(20);
						byte[] nameRawBuffer = new byte[11];
						int layerColumn = 0;
						bool idColumnCreated = false;
						for (int i = 0; i < columnCount; i++)
						{
							// Field descriptor, 32 bytes: 11-byte zero-padded name, type code, 4
							// skipped bytes, width, decimal count, 14 skipped bytes.
							dbfReader.Read(nameRawBuffer, 0, nameRawBuffer.Length);
							string name = ExtractDBFString(nameRawBuffer, 0, -1, enc);
							columnTypes[i].basicType = (char) dbfReader.ReadByte();
							dbfReader.ReadUInt32();
							columnTypes[i].length = dbfReader.ReadByte();
							int decimals = dbfReader.ReadByte();
							dbfReader.ReadBytes(14);
							// The target column is stored before the switch. Skipped fields
							// overwrite it with -1 and do not advance layerColumn, so layer
							// columns stay contiguous.
							columnTypes[i].layerColumn = layerColumn;
							switch (columnTypes[i].basicType)
							{
								// dBase column type codes
								case 'C': // character
									layer.AddColumn(layerColumn++, name, ColumnType.Character, columnTypes[i].length);
									layer.GetColumn(layerColumn - 1).StatCalculationActive = false;
									// The first character field becomes the layer's ID column.
									if (!idColumnCreated)
									{
										layer.IDColumn = layer.GetColumn(layerColumn - 1);
										idColumnCreated = true;
									}
									break;
								case 'D': // date
									layer.AddColumn(layerColumn++, name, ColumnType.Character, columnTypes[i].length);
									layer.GetColumn(layerColumn - 1).StatCalculationActive = false;
									break;
								case 'N': // number
									// Numeric fields with decimals become floats. Integral fields
									// wider than 9 characters also become floats, because
									// 999999999 is the largest 9-digit value and always fits in
									// Int32 while 10 digits may not.
									if (decimals > 0)
									{
										IColumn col = layer.AddColumn(layerColumn++, name, ColumnType.Float, 0);
										col.DecimalPlaces = decimals;
										col.StatCalculationActive = false;
										columnTypes[i].basicType = 'F';
									}
									else if (columnTypes[i].length > 9)
									{
										IColumn col = layer.AddColumn(layerColumn++, name, ColumnType.Float, 0);
										col.DecimalPlaces = 0;
										col.StatCalculationActive = false;
										columnTypes[i].basicType = 'F';
									}
									else
									{
										IColumn col = layer.AddColumn(layerColumn++, name, ColumnType.Integer, 0);
										col.StatCalculationActive = false;
										columnTypes[i].basicType = 'i';
									}
									break;
								case 'L': // logical
									// Logical fields are stored as text of width 5, the length of
									// TRUE_STRING minus its terminating slot.
									layer.AddColumn(layerColumn++, name, ColumnType.Character, TRUE_STRING.Length - 1);
									layer.GetColumn(layerColumn - 1).StatCalculationActive = false;
									break;
								case 'F': // float
									{
										IColumn col = layer.AddColumn(layerColumn++, name, ColumnType.Float, 0);
										col.DecimalPlaces = decimals;
										col.StatCalculationActive = false;
									}
									break;
								case 'E': // double
								case 'M': // memo
								default:
									// Unsupported fields get no layer column; the row loop has no
									// case for ' ', so it only steps over their bytes.
									columnTypes[i].basicType = ' ';
									columnTypes[i].layerColumn = -1;
									break;
							}
						}
						// skip terminator byte
						dbfReader.ReadByte();
						// save offset of first row
						firstRowOffset = (int) dbfReader.BaseStream.Position;
					}
					else
					{
						columnTypes = new ImportColumnType[0];
					}
				}
				catch (Exception ex)
				{
					// On a .dbf failure the files opened so far are closed before rethrowing; the
					// exception then reaches the outer catch, which deletes the layer.
					if (dbfReader != null)
					{
						dbfReader.Close();
						dbfReader = null;
					}
					if (attFile != null)
					{
						attFile.Close();
						attFile = null;
					}
					mainFile.Close();
					throw ex;
				}
                // Default styling depends on the layer kind: a light yellow fill with a light gray
                // outline for areas, a default pen for lines and a default symbol for points.
                ILayerRenderer renderer = project.CreateLayerRenderer(1, layer);
				layer.DefaultRenderer = renderer;
				if (type == LayerType.AreaObjects)
				{
					BrushDescription brushDescription = BrushDescription.CreateDefault();
					brushDescription.Foreground = Color.FromArgb(255, 255, 208);
					renderer.SetParameter("BRUSH", -3, brushDescription);
					PenDescription penDescription = PenDescription.CreateDefault();
					penDescription.Parts[0].Foreground = Color.FromArgb(192, 192, 192);
					renderer.SetParameter("PEN", -3, penDescription);
				}
				else if (type == LayerType.LineObjects)
				{
					PenDescription penDescription = PenDescription.CreateDefault();
					renderer.SetParameter("PEN", -3, penDescription);
				}
				else if (type == LayerType.PointObjects)
				{
					SymbolDescription symbolDescription = SymbolDescription.CreateDefault();
					renderer.SetParameter("SYMBOL", -3, symbolDescription);
				}
				BinaryReader shpReader = new BinaryReader(mainFile, Encoding.Default);
				try
				{
					int objectCount = 0;
					long geoBlockSize = 0;
					string indexFilename = Path.ChangeExtension(filename, ".shx");
					BinaryReader indexReader = null;
					// The .shx index is optional and used only by CalcSizes, so it is closed right
					// after that pass.
					if (File.Exists(indexFilename))
						indexReader = new BinaryReader(new FileStream(indexFilename, FileMode.Open, FileAccess.Read));
					List<ImportObjectDescription> odescs;
					try
					{
						odescs = CalcSizes(shpReader, indexReader, progressParam, out objectCount, out geoBlockSize);
					}
					finally
					{
						if (indexReader != null)
							indexReader.Close();
					}
					
					// Hands the object count and geometry estimate from the sizing pass to the
					// layer before any data is written.
					layer.AllocationHint(objectCount, layer.ColumnCount, geoBlockSize, 0);
					BoundingBox bounds = BoundingBox.CreateEmptyBoundingBox();
					// The projected box starts from infinite values and is grown with AddL for
					// each written point.
					RectF clientBoundsF = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

					IProjection virtualProjection = layer.DefaultProjection;
					long newGeometrySize = 0;
					
					// With no records nothing is written and no geo index is built; the layer
					// still gets an object count of zero and the empty bounds.
					if (objectCount > 0)
					{
                        // Write geo object data
                        LayerStreamBundle streams = layer.GetStreamBundle(false, false);
						BinaryWriter geodataWriter = new BinaryWriter(streams.GeoDataStream);
						BinaryWriter indexWriter = new BinaryWriter(streams.GeoPointerStream);
                        BinaryWriter keysWriter = new BinaryWriter(streams.ObjectKeyStream);
                        BinaryWriter keyIndexWriter = new BinaryWriter(streams.KeyIndexStream);
                        BinaryWriter sortWriter = new BinaryWriter(streams.SortOrderStream);
                        BinaryWriter sortIndexWriter = new BinaryWriter(streams.SortIndexStream);
                        BinaryWriter mapAnchorWriter = new BinaryWriter(streams.MapAnchorsStream);
                        layer.MarkDataBlocksDirty();
						// Writers are opened only for fields that received a layer column; Unicode
						// encoding makes each char written later take two bytes.
						for (int i = 0; i < columnTypes.Length; i++)
						{
							if (columnTypes[i].layerColumn >= 0)
								columnTypes[i].dataWriter = new BinaryWriter(layer.GetColumn(columnTypes[i].layerColumn).GetDataStream(false), Encoding.Unicode);
						}
                        progressParam.FireReset();
                        if (outerProgress == null)
							p = new Progress("Progress_Import", 0, objectCount, 0, false);
						else
							p = outerProgress.CreateChild("Progress_Import", 0, objectCount, false);
						p.SetFormatArgs(new object[] { layerName });
						progressParam = backend.CreateProgress(p);
						progressParam.FireStart();
						// Objects are written in sorted order: i is the storage position, and
						// odesc.ObjectIndex is the record's original position in the .shp and .dbf
						// files.
						for (int i = 0; i < objectCount; i++)
						{
							progressParam.FireStep(i);
							if (progressParam.Cancelled)
							{
								throw new TransactionCancelledException();
							}
							ImportObjectDescription odesc = odescs[i];
							// The geometry offset is stored back into the list, so CreateGeoIndex
							// can find each object's data.
							odesc.RgpOffset = geodataWriter.BaseStream.Position;
							odescs[i] = odesc;
							// Save sort index
							sortWriter.BaseStream.Position = (4L * odesc.ObjectIndex);
							sortWriter.Write(i);
							sortIndexWriter.Write(odesc.ObjectIndex);
                            keysWriter.Write(odesc.ObjectIndex);
                            keyIndexWriter.BaseStream.Position = (4L * odesc.ObjectIndex);
                            keyIndexWriter.Write(i);
							// Each object gets a zero map anchor and a pointer to where its
							// geometry starts in the geo data stream.
							mapAnchorWriter.Write((long) 0);
							indexWriter.Write(geodataWriter.BaseStream.Position);
							// Seeks back to the content position saved by CalcSizes; the shape
							// type is read here and the helpers read the rest.
							shpReader.BaseStream.Position = odesc.TemplateOffset;
							uint shapeType = shpReader.ReadUInt32();
							switch (shapeType)
							{
								// ESRI shape type codes
								// For next section, see "Shapefile Technical Description", ESRI, July 1998, http://www.esri.com/library/whitepapers/pdfs/shapefile.pdf
								case 0: // NULL
									// A null shape is written as a bare header with an empty box
									// and no coordinates.
									ImportNullShape(shpReader, geodataWriter, i);
									break;
								case 1: // POINT (Point)
								case 11: // POINTZ (Point, Z)
								case 21: // POINTM (Point, M)
									ImportPoint(shpReader, geodataWriter, virtualProjection, ref bounds, ref clientBoundsF, i);
									break;
								case 8: // MULTIPOINT (Multipoint)
								case 18: // MULTIPOINTZ (Multipoint, Z)
								case 28: // MULTIPOINTM (Multipoint, M)
									ImportMultiPoint(shpReader, geodataWriter, virtualProjection, ref bounds, ref clientBoundsF, i);
									break;
								case 3: // POLYLINE (Polyline)
								case 13: // POLYLINEZ (Polyline, Z)
								case 23: // POLYLINEM (Polyline, M)
									ImportPolyline(shpReader, geodataWriter, virtualProjection, ref bounds, ref clientBoundsF, i);
									break;
								case 5: // POLYGON (Polygon)
								case 15: // POLYGONZ (Polygon, Z)
								case 25: // POLYGONM (Polygon, M)
									ImportPolygon(shpReader, geodataWriter, virtualProjection, ref bounds, ref clientBoundsF, i);
									break;
							}
							if (dbfReader != null)
							{
								// The .dbf row is read by original index, so attributes stay with
								// their geometry even though objects are stored in sorted order.
								dbfReader.BaseStream.Position = (firstRowOffset + (long) attRecordCount * (long) odesc.ObjectIndex);
								dbfReader.Read(rowBuffer, 0, attRecordCount);
								// Offset starts at 1 to step over the row's deletion flag. The
								// loop's increment advances by every field's width, skipped fields
								// included.
								int offset = 1;
								for (int col = 0; col < columnTypes.Length; offset += columnTypes[col].length, col++)
								{
									// skip deleted flag
									switch (columnTypes[col].basicType)
									{
										case 'E': // double; not implemented
											break;
										case 'C': // character
										case 'D': // date
											{
												string value = ExtractDBFString(rowBuffer, offset, columnTypes[col].length, enc);
												// Text is written as a fixed block of width + 1
												// chars, zero-filled after the value, so a 10-byte
												// field always writes 11 chars.
												char[] d = new char[columnTypes[col].length + 1];
												value.CopyTo(0, d, 0, value.Length);
												columnTypes[col].dataWriter.Write(d);
											}
											break;
										case 'i': // integer
											{
												int value = 0;
												// Values that fail to parse, such as a blank field,
												// are stored as Int32.MinValue.
												if (Int32.TryParse(ExtractDBFString(rowBuffer, offset, columnTypes[col].length, enc), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
													columnTypes[col].dataWriter.Write(value);
												else
													columnTypes[col].dataWriter.Write(Int32.MinValue);
											}
											break;
										case 'L': // logical
											// Only the first byte of a logical field is checked: Y
											// or T in either case gives TRUE, N or F gives FALSE,
											// anything else '?'. All three arrays are 6 chars,
											// matching width 5 plus one.
											if (rowBuffer[offset] == 'Y' || rowBuffer[offset] == 'y' || rowBuffer[offset] == 'T' || rowBuffer[offset] == 't')
												columnTypes[col].dataWriter.Write(TRUE_STRING);
											else if (rowBuffer[offset] == 'N' || rowBuffer[offset] == 'n' || rowBuffer[offset] == 'F' || rowBuffer[offset] == 'f')
												columnTypes[col].dataWriter.Write(FALSE_STRING);
											else
												columnTypes[col].dataWriter.Write(UNKNOWN_STRING);
											break;
										case 'F': // float
											{
												double value = 0.0;
												// Unparseable numbers are stored as NaN.
												if (Double.TryParse(ExtractDBFString(rowBuffer, offset, columnTypes[col].length, enc), System.Globalization.NumberStyles.Any,  System.Globalization.CultureInfo.InvariantCulture, out value))
													columnTypes[col].dataWriter.Write(value);
												else
													columnTypes[col].dataWriter.Write(Double.NaN);
											}
											break;
									}
								}
							}
						}
						// The final stream position is the size of the written geometry, which is
						// passed to CreateGeoIndex.
						newGeometrySize = streams.GeoDataStream.Position;
						geodataWriter.Close();
						indexWriter.Close();
						keysWriter.Close();
						keyIndexWriter.Close();
						sortWriter.Close();
						sortIndexWriter.Close();
						mapAnchorWriter.Close();
					}
					layer.ObjectCount = objectCount;
					layer.SetBoundingBox(bounds, clientBoundsF);
					// 
					// Write DBF data and recalculate statistics
					// 
					for (int i = 0; i < columnTypes.Length; i++)
					{
						// Closes each column writer and turns statistics back on now that all rows
						// are written.
						if (columnTypes[i].layerColumn >= 0)
						{
							if (columnTypes[i].dataWriter != null)
								columnTypes[i].dataWriter.Close();
							IColumn col = layer.GetColumn(columnTypes[i].layerColumn);
							col.StatCalculationActive = true;
						}
					}
					if (objectCount > 0)
						layer.CreateGeoIndex(odescs, newGeometrySize, objectCount);
				}
				finally
				{
					if (shpReader != null)
						shpReader.Close();
					if (dbfReader != null)
						dbfReader.Close();
					mainFile.Close();
					if (attFile != null)
						attFile.Close();
					// Marks the progress as last and resets it whether or not the import
					// succeeded.
					progressParam.Progress.IsLast = true;
					progressParam.FireReset();
				}
                // Add ID column if no attribute file
                IColumn idCol = layer.IDColumn;
                // When no character field was found, or there was no .dbf, a 32-character ID
                // column is added at index 0. Otherwise the ID column drives the default quick
                // info and labels.
                if (idCol == null)
				{
					layer.AddColumn(0, StringManager.GetString("ColumnName_ID"), ColumnType.Character, 32);
					layer.IDColumn = layer.GetColumn(0);
				}
				else
				{
					QuickinfoLine[] quickinfo = new QuickinfoLine[1];
					quickinfo[0].ColumnID = idCol.ColumnID;
					quickinfo[0].Prefix = idCol.Name + ": ";
					quickinfo[0].Suffix = null;
					layer.DefaultQuickinfo = quickinfo;
					layer.DefaultLabelRenderer.SetParameter("COLUMNS", new object[] {new int[] {idCol.ColumnID}});
				}
				// Optional metadata sits beside the shapefile with '.xml' appended to the full
				// name, as in 'roads.shp.xml'.
				FileInfo importInfoFile = new FileInfo(filename + ".xml");
				if (importInfoFile.Exists)
				{
					string metadata = null;
					using (FileStream fs = importInfoFile.OpenRead())
					{
						using (StreamReader sr = new StreamReader(fs))
						{
							metadata = sr.ReadToEnd();
						}
					}

					try
					{
						XmlDocument doc = new XmlDocument();
						// With no resolver, external DTDs and entities referenced by the file are
						// not fetched.
						doc.XmlResolver = null;
						doc.LoadXml(metadata);
						XmlNode lyrKeyNode = doc.SelectSingleNode("metadata/SymeLor_lyr_id");
						if (lyrKeyNode != null)
							layer.Metadata["LayerKey"] = lyrKeyNode.InnerXml;
						XmlNode lyrLangNode = doc.SelectSingleNode("metadata/idinfo/descript/langdata");
						if (lyrLangNode != null)
							layer.Metadata["LayerLanguage"] = lyrLangNode.InnerXml;
						XmlNode lyrSourceNode = doc.SelectSingleNode("metadata/idinfo/citation/citeinfo/origin");
						if (lyrSourceNode != null)
							layer.Metadata["LayerSource"] = lyrSourceNode.InnerXml;
						XmlNode lyrVersionNode = doc.SelectSingleNode("metadata/idinfo/citation/citeinfo/pubdate");
						// The publication date is turned into a year-and-month string by
						// ConvertLayerVersion.
						if (lyrVersionNode != null)
							layer.Metadata["LayerVersion"] = this.ConvertLayerVersion(lyrVersionNode.InnerXml);
						layer.AutoFillMetadata();
					}
					catch
					{
					    // silently ignore exceptions.
					}
				}
				// Commit and save happen only after geometry, attributes and metadata are all in
				// place.
				layer.CommitTransaction();
				layer.Save();
				return new ILayer[] {layer};

			}
			catch
			{
				if (mainFile != null)
					mainFile.Close();
				// The transaction is committed before the layer is deleted, and the original
				// exception is rethrown.
				layer.CommitTransaction();
				project.DeleteMember(layer.Key);
				throw;
			}
		}
		
        /// <summary>
        /// Turns text of the form month name, comma, space, year into the year followed by a dot
        /// and a two-digit month. For 'March' the index is 2, so monthIdx is 3 and the result is
        /// the year token plus '.03'; 'November' gives '.11'. An unrecognized first token returns
        /// only the second token, a value without ', ' comes back unchanged, and any tokens after
        /// the second are ignored.
        /// </summary>
        private string ConvertLayerVersion(string esriVersion)
        {
            string datum = esriVersion;
            string[] tokens = datum.Split(new string[] { ", " }, StringSplitOptions.None);
            if (tokens.Length == 0)
                return "";
            if (tokens.Length == 1)
                return tokens[0];
            int monthIdx = Array.IndexOf(MONTHS, tokens[0]) + 1;
            if (monthIdx <= 0)
                return tokens[1]; // year

            if(monthIdx < 10)
                return String.Concat(tokens[1], ".0", monthIdx); // year + month
            
            return String.Concat(tokens[1], ".", monthIdx); // year + month
        }

		/// <summary>
		/// Writes a header-only object: empty box, centroid at 0,0, no children, and a size equal
		/// to the header alone. The reader is not touched.
		/// </summary>
		private unsafe void ImportNullShape(BinaryReader br, BinaryWriter geodataWriter, int rgxIndex)
		{
			RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
			header.ObjectIndex = rgxIndex;
			header.BoundingBox = new RGX_BoundingBox(BoundingBox.CreateEmptyBoundingBox());
			header.Centroid.X = 0;
			header.Centroid.Y = 0;
			header.ChildCount = 0;
			header.ObjectSize = sizeof(RGX_GeoObjectHeader);
			header.AggregationLocked = 0;
			header.WriteTo(geodataWriter);
		}

		/// <summary>
		/// Reads X then Y as longitude and latitude. A longitude outside ±360 or a latitude outside
		/// ±90 raises FormatException, which aborts the import. Longitudes beyond ±180 are shifted
		/// by 360, so 190 becomes -170. Both values are then scaled to millionths, so 52.52 becomes
		/// 52520000.
		/// </summary>
		private Point ReadGeoPoint(BinaryReader br)
		{
			double longitude = br.ReadDouble();
			if (longitude < -360 || longitude > 360)
				throw new FormatException("Err_NoGeoCoordinates");
			if (longitude < -180)
				longitude += 360;
			if (longitude > 180)
				longitude -= 360;
			double latitude = br.ReadDouble();
			if (latitude < -90 || latitude > 90)
				throw new FormatException("Err_NoGeoCoordinates");
			return new Point((int) Math.Round(longitude * 1000000), (int) Math.Round(latitude * 1000000));
		}

		/// <summary>
		/// Writes a one-point object: a header with the point's box and centroid, one child and a
		/// size of header plus 8, then X and Y as Int32. The point also extends the layer-wide box
		/// and, after projection, the projected box.
		/// </summary>
		private unsafe void ImportPoint(BinaryReader br, BinaryWriter geodataWriter, IProjection layerProjection, ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			Point point = ReadGeoPoint(br);
			geoBBox.Add(point);
			projectedBBox = projectedBBox.AddL(layerProjection.Project(point));
			RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
			header.ObjectIndex = rgxIndex;
			header.BoundingBox = new RGX_BoundingBox(new BoundingBox(point));
			header.Centroid = point;
			header.ChildCount = 1;
			header.ObjectSize = sizeof(RGX_GeoObjectHeader) + 8;
			header.AggregationLocked = 0;
			header.WriteTo(geodataWriter);
			geodataWriter.Write(point.X);
			geodataWriter.Write(point.Y);
		}

		/// <summary>
		/// Skips the record box, then reads and range-checks every point but keeps only the first.
		/// That point alone sets the object's box, its centroid and the layer boxes, and only it is
		/// written, matching the 8 bytes reserved by CalcSizes. With zero points the default Point
		/// is written and the box stays empty.
		/// </summary>
		private unsafe void ImportMultiPoint(BinaryReader br, BinaryWriter geodataWriter, IProjection layerProjection, ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			br.ReadDouble();	// minimum X
			br.ReadDouble();	// minimum Y
			br.ReadDouble();	// maximum X
			br.ReadDouble();	// maximum Y
			int numcoords = br.ReadInt32();
			Point[] coords = new Point[1];
			BoundingBox bounds = BoundingBox.CreateEmptyBoundingBox();
			for (int i = 0; i < numcoords; i++)
			{
				Point point = ReadGeoPoint(br);
				if (i == 0)
				{
					coords[0] = point;
					bounds.Add(point);
					geoBBox.Add(point);
					projectedBBox = projectedBBox.AddL(layerProjection.Project(point));
				}
			}
			RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
			header.ObjectIndex = rgxIndex;
			header.BoundingBox = new RGX_BoundingBox(bounds);
			header.Centroid = coords[0];
			header.ChildCount = 1;
			header.ObjectSize = sizeof(RGX_GeoObjectHeader) + 8;
			header.AggregationLocked = 0;
			header.WriteTo(geodataWriter);
			geodataWriter.Write(coords[0].X);
			geodataWriter.Write(coords[0].Y);
		}

		/// <summary>
		/// Gets the parts from ImportPolyX and lets UnboundGeoObject repair them and compute a
		/// centroid with line rules. It then writes the object header, followed by each part's
		/// header and coordinates.
		/// </summary>
		private unsafe void ImportPolyline(BinaryReader br, BinaryWriter geodataWriter, IProjection layerProjection, ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			BoundingBox bounds;
			BoundingBox[] partBounds;
			UnboundGeoObject ugo = this.ImportPolyX(br, out bounds, out partBounds);
			ugo.Repair(LayerType.LineObjects);
			ugo.CalcCentroid(LayerType.LineObjects);
			RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
			header.ObjectIndex = rgxIndex;
			header.BoundingBox = new RGX_BoundingBox(bounds);
			header.Centroid = ugo.Centroid;
			header.ChildCount = ugo.PartCount;
			// For 2 parts with 10 points in total, the size is one object header, plus two part
			// headers, plus 80 bytes of coordinates.
			header.ObjectSize = sizeof(RGX_GeoObjectHeader) + ugo.PartCount * sizeof(RGX_ObjectPartHeader) + 8 * ugo.TotalPointCount;
			header.AggregationLocked = 0;
			header.WriteTo(geodataWriter);
			for (int i = 0; i < ugo.PartCount; i++)
			{
				// Write RGO part header
				RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
				ph.BoundingBox = new RGX_BoundingBox(partBounds[i]);
				Point[] coords = ugo.GetCoords(i);
				ph.ChildCount = coords.Length;
				ph.ObjectSize = sizeof(RGX_ObjectPartHeader) + 8 * coords.Length;
				ph.WriteTo(geodataWriter);
				// geoBBox is the layer-wide box passed by reference; every written coordinate
				// extends it and the projected box.
				geoBBox.ResetExtend();
				for (int c = 0; c < coords.Length; c++)
				{
					geodataWriter.Write(coords[c].X);
					geodataWriter.Write(coords[c].Y);
					geoBBox.Extend(coords[c]);
					projectedBBox = projectedBBox.AddL(layerProjection.Project(coords[c]));
				}
			}
		}

		/// <summary>
		/// Same layout as ImportPolyline, except that Repair and CalcCentroid apply area rules.
		/// </summary>
		private unsafe void ImportPolygon(BinaryReader br, BinaryWriter geodataWriter, IProjection layerProjection, ref BoundingBox  geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			BoundingBox bounds;
			BoundingBox[] partBounds;
			UnboundGeoObject ugo = ImportPolyX(br, out bounds, out partBounds);
			ugo.Repair(LayerType.AreaObjects);
			ugo.CalcCentroid(LayerType.AreaObjects);
			RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
			header.ObjectIndex = rgxIndex;
			header.BoundingBox = new RGX_BoundingBox(bounds);
			header.Centroid = ugo.Centroid;
			header.ChildCount = ugo.PartCount;
			header.ObjectSize = sizeof(RGX_GeoObjectHeader) + ugo.PartCount * sizeof(RGX_ObjectPartHeader) + 8 * ugo.TotalPointCount;
			header.AggregationLocked = 0;
			header.WriteTo(geodataWriter);
			for (int i = 0; i < ugo.PartCount; i++)
			{
				// Write RGO part header
				RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
				ph.BoundingBox = new RGX_BoundingBox(partBounds[i]);
				Point[] coords = ugo.GetCoords(i);
				ph.ChildCount = coords.Length;
				ph.ObjectSize = sizeof(RGX_ObjectPartHeader) + 8 * coords.Length;
				ph.WriteTo(geodataWriter);
				geoBBox.ResetExtend();
				for (int c = 0; c < coords.Length; c++)
				{
					geodataWriter.Write(coords[c].X);
					geodataWriter.Write(coords[c].Y);
					geoBBox.Extend(coords[c]);
					projectedBBox = projectedBBox.AddL(layerProjection.Project(coords[c]));
				}
			}
		}

		/// <summary>
		/// Reads a polyline or polygon record after its shape type: the record box, which is
		/// ignored, the part and point counts, the part start indices, then all points. Part i gets
		/// starts[i+1] - starts[i] points and the last part gets the rest, so 10 points with starts
		/// 0 and 4 give parts of 4 and 6 points. Each part's box is built from its own points.
		/// </summary>
		private UnboundGeoObject ImportPolyX(BinaryReader br, out BoundingBox overallBBox, out BoundingBox[] partBoxes)
		{
			br.ReadDouble();	// minimum X
			br.ReadDouble();	// minimum Y
			br.ReadDouble();	// maximum X
			br.ReadDouble();	// maximum Y
			int numParts = br.ReadInt32();
			int numPoints = br.ReadInt32();
			CheckPolyCounts(numParts, numPoints, br.BaseStream.Length - br.BaseStream.Position);
			overallBBox = BoundingBox.CreateEmptyBoundingBox();
			partBoxes = new BoundingBox[numParts];
			for (int j = 0; j < partBoxes.Length; j++)
				partBoxes[j] = BoundingBox.CreateEmptyBoundingBox();
			Point[][] parts = new Point[numParts][];
			int[] partStarters = new int[numParts];

			for (int i = 0; i < numParts; i++)
			{
				// The first start must be 0, and each later start must lie between the previous
				// start and numPoints; anything else throws FormatException.
				partStarters[i] = br.ReadInt32();
				int minStart = (i > 0) ? partStarters[i-1] : 0;
				int maxStart = (i > 0) ? numPoints : 0;
				if (partStarters[i] < minStart || partStarters[i] > maxStart)
					throw new FormatException();
				if (i > 0)
					parts[i-1] = new Point[partStarters[i] - partStarters[i-1]];
			}
			if (numParts > 0)
				parts[numParts-1] = new Point[numPoints - partStarters[numParts-1]];

			int part = 0;
            int partIndex = 0;
            int overallIdx = 0;
			while (overallIdx < numPoints)
			{
				// A loop rather than a single check, so parts with equal start indices, which hold
				// zero points, are all stepped over at once.
				while (part + 1 < numParts && overallIdx == partStarters[part+1])
				{
					part++;
					partIndex = 0;
					overallBBox.ResetExtend();
				}
				parts[part][partIndex] = ReadGeoPoint(br);
				overallBBox.Extend(parts[part][partIndex]);
				partBoxes[part].Extend(parts[part][partIndex]);
				partIndex++;
				overallIdx++;
			}
			return new UnboundGeoObject(parts, Point.Empty);
		}

		/// <summary>
		/// Rejects negative counts, points without parts, and counts that need more bytes than
		/// remain: 4 per part index and 16 per point. For 2 parts and 10 points, 8 + 160 = 168
		/// bytes must remain; long arithmetic keeps huge counts from wrapping.
		/// </summary>
		private static void CheckPolyCounts(int numParts, int numPoints, long remaining)
		{
			if (numParts < 0 || numPoints < 0 || (numParts == 0 && numPoints > 0) || 4L * numParts + 16L * numPoints > remaining)
				throw new FormatException();
		}
		/// <summary>
		/// Lists the .shp file plus whichever companion files (.dbf, .shx, .cpg, .shp.xml) exist
		/// beside it, the same set the import reads.
		/// </summary>
		public string[] GetTouchedFiles(string filename)
		{
			string indexFilename = Path.ChangeExtension(filename, ".shx");
			string attFilename = Path.ChangeExtension(filename, ".dbf");
			string cpgFilename = Path.ChangeExtension(filename, ".cpg");
			string metaFilename = filename + ".xml";
			List<string> ret = new List<string>();
			ret.Add(filename);
			if (File.Exists(attFilename))
				ret.Add(attFilename);
			if (File.Exists(indexFilename))
				ret.Add(indexFilename);
			if (File.Exists(cpgFilename))
				ret.Add(cpgFilename);
			if (File.Exists(metaFilename))
				ret.Add(metaFilename);
			return ret.ToArray();
		}
        /// <summary>
        /// Fixed 6-char values for logical fields, padded with zero chars to the width of 5 plus
        /// one used for character columns.
        /// </summary>
        static readonly char[] TRUE_STRING = new char[] { 'T', 'R', 'U', 'E', '\0', '\0' };
        static readonly char[] FALSE_STRING = new char[] { 'F', 'A', 'L', 'S', 'E', '\0' };
        static readonly char[] UNKNOWN_STRING = new char[] { '?', '\0', '\0', '\0', '\0', '\0' };
    }
}
