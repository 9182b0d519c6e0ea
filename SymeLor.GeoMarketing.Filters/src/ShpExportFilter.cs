/*
 * Writes a map layer as an ESRI shapefile set: geometry (.shp), index (.shx), attribute table
 * (.dbf), code page (.cpg), a fixed WGS 84 projection (.prj) and an FGDC-style .shp.xml metadata
 * document. The public Export overloads that take a file name lead to ExportLicensed; the stream
 * overloads throw. ExportLicensed opens a layer transaction, picks one text encoding used by both
 * the .cpg and every .dbf string, and writes fixed-size headers with placeholders. It then writes
 * one .shp record, one .shx entry and one .dbf row per exported object, and seeks back to patch
 * the lengths, bounding boxes and record count. The transaction is committed only after the XML
 * metadata is saved and is rolled back on any exception.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Text;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Filters
{
	/// <summary>
	/// Shapefile export filter; it works only on named files, and only when the "ShpExport" feature
	/// is enabled.
	/// </summary>
	public class ShpExportFilter : IExportFilter
	{
		#region Constants

		const string PRJ_CONTENT =
			@"GEOGCS[""GCS_WGS_1984"",DATUM[""D_WGS_1984"",SPHEROID[""WGS_1984""," +
			  @"6378137.0,298.257223563]],PRIMEM[""Greenwich"",0.0],UNIT[""Degree""," +
			  @"0.0174532925199433]]";

		#endregion

		/// <summary>
		/// Only the .shp path is chosen by the user; the sibling files are derived from it in
		/// ExportLicensed.
		/// </summary>
		public string FileFilter => "*.shp";

		public string Name => StringManager.GetString("Filter_Shp");

		/// <summary>
		/// Object layers are refused because the header code writes shape types only for point,
		/// line and polygon layers.
		/// </summary>
		public bool CanExport(IMapLayer mapLayer) =>
			FeatureManager.SupportsFeature("ShpExport") &&
			mapLayer.Layer.Type != LayerType.Object;

		public bool CanExport(ILayer layer) =>
			FeatureManager.SupportsFeature("ShpExport") &&
			layer.Type != LayerType.Object;

		public bool SupportsHierarchies => false;

		public bool IsDefault => false;

		public bool SupportsStreams => false;

		public bool SupportsLogicalNames => false;

		/// <summary>
		/// Passes the map layer twice: as the data source, and as the visibility filter that
		/// decides which objects are written.
		/// </summary>
		public void Export(IMapLayer mapLayer, string filename, IBackend backend, IProject project,
			Progress outerProgress, string logicalName)
		{
			Export(mapLayer.Layer, mapLayer, filename, backend, project, outerProgress);
		}

		/// <summary>
		/// Stream targets are not supported, in line with SupportsStreams returning false.
		/// </summary>
		public void Export(IMapLayer mapLayer, Stream targetStream, IBackend backend, IProject project,
			Progress outerProgress, string logicalName)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// A null map layer means no visibility filter, so every object of the layer is exported.
		/// </summary>
		public void Export(ILayer layer, string filename, IBackend backend, IProject project,
			Progress outerProgress, bool withOwners, string logicalName)
		{
			Export(layer, null, filename, backend, project, outerProgress);
		}

		public void Export(ILayer layer, Stream targetStream, IBackend backend, IProject project,
			Progress outerProgress, bool withOwners, string logicalName)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The feature check is repeated here because this overload is public and can be called
		/// without CanExport.
		/// </summary>
		public void Export(ILayer layer, IMapLayer mapLayer, string filename, IBackend backend,
			IProject project, Progress outerProgress)
		{
			if (!FeatureManager.SupportsFeature("ShpExport"))
			{
				throw new NotSupportedException();
			}
			ExportLicensed(layer, mapLayer, filename, backend, project, outerProgress);
		}

		/// <summary>
		/// Writes all output files for the layer in one pass; every derived name assumes that
		/// filename ends in a three-letter extension such as ".shp".
		/// </summary>
		private void ExportLicensed(ILayer layer, IMapLayer mapLayer, string filename, IBackend backend, IProject project, Progress outerProgress)
		{

			// Any exception below rolls this transaction back and is rethrown; files already
			// written stay on disk.
			layer.StartTransaction(null);
			try
			{
				// Replaces only the three extension letters and keeps the dot, so "roads.shp"
				// gives "roads.dbf" and "roads.cpg".
				var dbfName = string.Concat(filename.Substring(0, filename.Length - 3), "dbf");
				var cpgName = string.Concat(filename.Substring(0, filename.Length - 3), "cpg");
				// Swaps just the final character, so "roads.shp" gives "roads.shx".
				var shx = string.Concat(filename.Substring(0, filename.Length - 1), "x");
				var prjName = string.Concat(filename.Substring(0, filename.Length - 3), "prj");
				// The metadata name is appended rather than substituted, giving "roads.shp.xml";
				// CreateXmlMetadata relies on that 8-character suffix.
				var xmlName = string.Concat(filename, ".xml");

				// we need to find the codepage first
				var cpf = new CodePageFinder();
				// The finder is fed the layer's table before OrderEncodings, so the ordering can
				// reflect the actual data.
				cpf.AddLayerTable(layer);
				var encodings = new[]
				{
					Encoding.GetEncoding("windows-1252"),
					Encoding.GetEncoding("windows-1250"),
					Encoding.GetEncoding("windows-1251"),
					Encoding.GetEncoding("windows-1257"),
					Encoding.GetEncoding("windows-1253"),
					Encoding.GetEncoding("windows-1254"),
					Encoding.GetEncoding("windows-1255"),
					Encoding.GetEncoding("utf-8"),
				};
				// The order of this array matters: after OrderEncodings, only entry 0 is used.
				cpf.OrderEncodings(encodings, out _);

				// This one encoding sizes string columns, encodes field names and values in the
				// .dbf, and is declared in the .cpg, so readers decode the table with the same
				// code page it was written in.
				var gisEnc = encodings[0];
				using (var cpgw = new StreamWriter(cpgName, false, Encoding.ASCII))
				{
					// Maps the encoding's web name to the spelling written to the .cpg; the eight
					// cases cover exactly the eight candidate encodings above.
					switch (gisEnc.WebName.ToLower())
					{
						case "windows-1250":
							cpgw.WriteLine("Windows-1250");
							break;
						case "windows-1251":
							cpgw.WriteLine("Windows-1251");
							break;
						case "windows-1252":
							cpgw.WriteLine("Windows-1252");
							break;
						case "windows-1253":
							cpgw.WriteLine("Windows-1253");
							break;
						case "windows-1254":
							cpgw.WriteLine("Windows-1254");
							break;
						case "windows-1255":
							cpgw.WriteLine("Windows-1255");
							break;
						case "windows-1257":
							cpgw.WriteLine("Windows-1257");
							break;
						case "utf-8":
							cpgw.WriteLine("UTF-8");
							break;
					}
				}

				// Only numbers and byte arrays go through these writers, never strings, so the
				// Encoding.Default argument does not change the bytes written.
				using (var shp = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write),
					Encoding.Default))
				using (var dbf = new BinaryWriter(new FileStream(dbfName, FileMode.Create, FileAccess.Write),
					Encoding.Default))
				using (var shx2 = new BinaryWriter(new FileStream(shx, FileMode.Create, FileAccess.Write),
					Encoding.Default))
				{
					// write file headers
					shp.Write(ShpImportFilter.Swab(9994));
					// These six zero ints fill bytes 4 to 27: five unused header fields, then the
					// file length at byte 24, which is patched once the records are written.
					shp.Write(0);
					shp.Write(0);
					shp.Write(0);
					shp.Write(0);
					shp.Write(0);
					shp.Write(0);
					// Version 1000 at byte 28, followed by the shape type at byte 32: 1 point, 3
					// polyline, 5 polygon.
					shp.Write(1000);
					switch (layer.Type)
					{
						case LayerType.Point:
							shp.Write(1);
							break;
						case LayerType.Line:
							shp.Write(3);
							break;
						case LayerType.Polygon:
							shp.Write(5);
							break;
					}

					// Eight zero doubles reserve the X/Y/Z/M ranges, bringing the header to 100
					// bytes; the X/Y box at byte 36 is overwritten at the end.
					shp.Write(0.0d);
					shp.Write(0.0d);
					shp.Write(0.0d);
					shp.Write(0.0d);
					shp.Write(0.0d);
					shp.Write(0.0d);
					shp.Write(0.0d);
					shp.Write(0.0d);
					// The .shx header repeats the .shp header layout, so the same offsets 24 and
					// 36 are patched later.
					shx2.Write(ShpImportFilter.Swab(9994));
					shx2.Write(0);
					shx2.Write(0);
					shx2.Write(0);
					shx2.Write(0);
					shx2.Write(0);
					shx2.Write(0);
					shx2.Write(1000);
					switch (layer.Type)
					{
						case LayerType.Point:
							shx2.Write(1);
							break;
						case LayerType.Line:
							shx2.Write(3);
							break;
						case LayerType.Polygon:
							shx2.Write(5);
							break;
					}

					shx2.Write(0.0d);
					shx2.Write(0.0d);
					shx2.Write(0.0d);
					shx2.Write(0.0d);
					shx2.Write(0.0d);
					shx2.Write(0.0d);
					shx2.Write(0.0d);
					shx2.Write(0.0d);
					// A dBASE III table without a memo file starts with the version byte 0x03.
					dbf.Write((byte)0x03);
					// The last-update date is stored as three bytes: year minus 1900, month and
					// day.
					var dt = DateTime.Now;
					dbf.Write((byte)(dt.Year - 1900));
					dbf.Write((byte)dt.Month);
					dbf.Write((byte)dt.Day);
					// Record count placeholder at byte 4, overwritten with actObject once the rows
					// are written.
					dbf.Write(0);
					// Owner columns are dropped only when there is no owner layer or it has no
					// objects; the same test filters columns in the count, the sizing, the
					// descriptors and the rows, and these must agree for the header to be correct.
					var ignoreOwner = layer.OwnerLayer == null || layer.OwnerLayer.ObjectCount == 0;
					// Header length is 32 bytes for the fixed part, plus 32 per written field
					// descriptor, plus 1 terminator byte (32 + 32n + 1 = 33 + 32n).
					var writtenColumns = 0;
					for (var c = 0; c < layer.ColumnCount; c++)
					{
						if (!layer.GetColumn(c).IsOwnerColumn || !ignoreOwner)
						{
							writtenColumns++;
						}
					}

					// With 3 written columns, for example, this gives 33 + 96 = 129 bytes.
					dbf.Write((short)(33 + 32 * writtenColumns));

					// Record length starts at 1 for the deletion flag byte that begins each row.
					var reclen = 1;
					// Indexed by the layer's column number, so skipped owner columns just leave a
					// 0 entry.
					var collen = new int[layer.ColumnCount];
					for (var i = 0; i < layer.ColumnCount; i++)
					{
						var column = layer.GetColumn(i);
						if (!column.IsOwnerColumn || !ignoreOwner)
						{
							switch (column.Type)
							{
								case ColumnType.String:
									// A string width is the widest encoded value found, at least
									// the declared length, but capped at 255 because the
									// descriptor stores the width in one byte.
									collen[i] = Math.Min(GetEncodedLength(layer, column, gisEnc), 255);
									break;
								case ColumnType.Int:
									collen[i] = 11;
									break;
								case ColumnType.Double:
								case ColumnType.Decimal:
									// Floating and decimal columns get a fixed width of 40
									// characters, with their decimal places stored in the
									// descriptor.
									collen[i] = 40;
									break;
								default:
									collen[i] = 100;
									break;
							}

							// For example, a 20-byte string and an int column give reclen = 1 + 20
							// + 11 = 32.
							reclen += collen[i];
						}
					}

					// The record length is followed by five zero ints, the 20 reserved bytes that
					// complete the 32-byte header.
					dbf.Write((short)reclen);
					dbf.Write(0);
					dbf.Write(0);
					dbf.Write(0);
					dbf.Write(0);
					dbf.Write(0);
					for (var i = 0; i < layer.ColumnCount; i++)
					{
						var column = layer.GetColumn(i);
						if (!column.IsOwnerColumn || !ignoreOwner)
						{
							var name = column.Name;
							// Runs of whitespace become one underscore, so "Sales Area" is written
							// as "Sales_Area".
							name = WHITESPACE_REGEX.Replace(name, "_");
							// Names are cut or zero-padded to exactly 11 bytes in the chosen
							// encoding, which is the size of the descriptor's name field.
							var bName = GetDbfString(name, gisEnc, 11, 0);
							dbf.Write(bName);
							switch (column.Type)
							{
								case ColumnType.String:
									dbf.Write((byte)'C');
									// This zero int fills the 4-byte field data address; the width
									// byte and the decimal-count byte follow it.
									dbf.Write(0);
									dbf.Write((byte)collen[i]);
									dbf.Write((byte)0);
									break;
								case ColumnType.Int:
									dbf.Write((byte)'N');
									dbf.Write(0);
									dbf.Write((byte)11);
									dbf.Write((byte)0);
									break;
								case ColumnType.Double:
								case ColumnType.Decimal:
									dbf.Write((byte)'N');
									dbf.Write(0);
									dbf.Write((byte)40);
									dbf.Write((byte)column.DecimalPlaces);
									break;
								default:
									dbf.Write((byte)'C');
									dbf.Write(0);
									dbf.Write((byte)100);
									dbf.Write((byte)0);
									break;
							}

							// A short and three ints add 14 zero bytes, so each descriptor is 11 +
							// 1 + 4 + 1 + 1 + 14 = 32 bytes, the size the header-length formula
							// assumes.
							dbf.Write((short)0);
							dbf.Write(0);
							dbf.Write(0);
							dbf.Write(0);
						}
					}

					// 0x0d ends the descriptor array, and the data rows start right after it.
					dbf.Write((byte)0x0d);

					// actObject counts only the written objects; it becomes the 1-based record
					// number, and the .dbf row order follows the same sequence.
					var actObject = 0;
					// These four accumulators collect the layer-wide box that is later patched
					// into both headers.
					var minMinX = double.PositiveInfinity;
					var minMinY = double.PositiveInfinity;
					var minMaxX = double.NegativeInfinity;
					var minMaxY = double.NegativeInfinity;
					for (var recordIndex = 0; recordIndex < layer.ObjectCount; recordIndex++)
					{
						// Hidden objects are skipped entirely, so no geometry, index entry or row
						// is written for them and record numbers stay contiguous.
						if (mapLayer != null && !mapLayer.IsObjectVisible(recordIndex))
						{
							continue;
						}

						actObject++;
						var geoObj = layer.GetGeoObject(recordIndex);
						var coords = geoObj.GetCoords();
						var noPoints = 0;
						var objMinX = double.PositiveInfinity;
						var objMinY = double.PositiveInfinity;
						var objMaxX = double.NegativeInfinity;
						var objMaxY = double.NegativeInfinity;
						// Each inner array is one part or ring; the per-object box computed here
						// is written into polyline and polygon records.
						foreach (var coord in coords)
						{
							noPoints += coord.Length;
							foreach (var point in coord)
							{
								objMinX = Math.Min(objMinX, ToDoubleCoord(point.X));
								objMaxX = Math.Max(objMaxX, ToDoubleCoord(point.X));
								objMinY = Math.Min(objMinY, ToDoubleCoord(point.Y));
								objMaxY = Math.Max(objMaxY, ToDoubleCoord(point.Y));
							}
						}

						minMinX = Math.Min(minMinX, objMinX);
						minMaxX = Math.Max(minMaxX, objMaxX);
						minMinY = Math.Min(minMinY, objMinY);
						minMaxY = Math.Max(minMaxY, objMaxY);
						// write SHX entry
						shx2.Write(ShpImportFilter.Swab((uint)(shp.BaseStream.Position / 2)));
						// The index entry's offset was taken just before this record header,
						// measured in 16-bit words as the format requires.
						shp.Write(ShpImportFilter.Swab((uint)actObject));
						switch (layer.Type)
						{
							case LayerType.Point:
								// A point record has 20 content bytes (type 4, X 8, Y 8), which is
								// 10 words; only the first coordinate of the first part is
								// written.
								shx2.Write(ShpImportFilter.Swab(10));
								shp.Write(ShpImportFilter.Swab(10));
								// write SHP entry
								shp.Write(1);
								shp.Write(ToDoubleCoord(coords[0][0].X));
								shp.Write(ToDoubleCoord(coords[0][0].Y));
								break;
							case LayerType.Line:
							case LayerType.Polygon:
								// Content length in bytes: type 4, box 32, part and point counts
								// 8, one 4-byte start index per part and 16 bytes per point.
								var length = 4;
								length += 32;
								length += 8;
								// For example, one 5-point line part gives 4 + 32 + 8 + 4 + 80 =
								// 128 bytes, a length of 64 words.
								length += 4 * coords.Length;
								length += 16 * noPoints;
								if (layer.Type == LayerType.Line)
								{
									shx2.Write(ShpImportFilter.Swab((uint)(length / 2)));
									shp.Write(ShpImportFilter.Swab((uint)(length / 2)));
									// write SHP entry
									shp.Write(3);
								}
								else
								{
									// Polygon rings need a set orientation, so each ring's hole
									// status is computed before anything is written.
									var holes = UnboundGeoObject.CalcHoles(coords);
									for (var i = 0; i < coords.Length; i++)
									{
										// A ring is reversed when its hole flag equals its
										// clockwise test, so non-holes end up clockwise and holes
										// counterclockwise, which is the shapefile ring rule; the
										// coordinate arrays are reversed in place.
										if (holes[i] == GeometryTools.RunsClockwise(coords[i]))
										{
											Array.Reverse(coords[i]);
										}
									}

									// Every ring gets an extra closing point, a copy of its first
									// vertex, so each ring adds 16 bytes and one point to the
									// counts.
									length += 16 * coords.Length;
									noPoints += coords.Length;
									shx2.Write(ShpImportFilter.Swab((uint)(length / 2)));
									shp.Write(ShpImportFilter.Swab((uint)(length / 2)));
									// write SHP entry
									shp.Write(5);
								}

								// The object's box was computed before any ring reversal, and
								// reversal leaves the box unchanged.
								shp.Write(objMinX);
								shp.Write(objMinY);
								shp.Write(objMaxX);
								shp.Write(objMaxY);
								shp.Write(coords.Length);
								shp.Write(noPoints);
								// Each part's start index in the shared point array; polygon rings
								// also count their closing point, so rings of 4 and 6 points start
								// at 0 and 5.
								var offset = 0;
								foreach (var coord in coords)
								{
									shp.Write(offset);
									offset += coord.Length;
									if (layer.Type == LayerType.Polygon)
									{
										offset += 1;
									}
								}

								// Points are written in the order the offsets assume, with each
								// polygon ring followed by its closing copy of the first vertex.
								foreach (var coord in coords)
								{
									foreach (var point in coord)
									{
										shp.Write(ToDoubleCoord(point.X));
										shp.Write(ToDoubleCoord(point.Y));
									}

									if (layer.Type == LayerType.Polygon)
									{
										shp.Write(ToDoubleCoord(coord[0].X));
										shp.Write(ToDoubleCoord(coord[0].Y));
									}
								}

								break;
						}

						// Each row starts with a space, the flag byte for a record that is not
						// deleted.
						dbf.Write((byte)0x20);
						for (var i = 0; i < layer.ColumnCount; i++)
						{
							var column = layer.GetColumn(i);
							if (!column.IsOwnerColumn || !ignoreOwner)
							{
								// Attribute values are read by the original object index, not by
								// actObject, so a row stays paired with its geometry even when
								// hidden objects are skipped.
								var data = layer[i, recordIndex];
								string sValue;
								// Nulls and DBNull values are written as all spaces.
								if (data == null || Convert.IsDBNull(data))
								{
									sValue = "";
								}
								else
								{
									switch (column.Type)
									{
										case ColumnType.String:
											sValue = (string)data;
											break;
										case ColumnType.Int:
											// Numbers are formatted with the invariant culture, so
											// the decimal separator is always a dot whatever the
											// machine's locale.
											sValue = ((int)data).ToString(CultureInfo.InvariantCulture);
											break;
										case ColumnType.Double:
											// The "f" format with DecimalPlaces matches the
											// decimal count declared in the descriptor; 3.14159
											// with 2 places becomes "3.14".
											sValue = ((double)data).ToString("f" + column.DecimalPlaces,
												CultureInfo.InvariantCulture);
											break;
										case ColumnType.Decimal:
											sValue = ((decimal)data).ToString("f" + column.DecimalPlaces,
												CultureInfo.InvariantCulture);
											break;
										default:
											sValue = data.ToString();
											break;
									}
								}

								// Each value is cut or space-padded to exactly its column width in
								// encoded bytes, so every row is exactly reclen bytes long.
								var bValue = GetDbfString(sValue, gisEnc, collen[i], 32);
								dbf.Write(bValue);
							}
						}
					}

					// fix SHP file length field
					var shpLength = (int)(shp.BaseStream.Position / 2);
					// The total length in words, taken at end of file, goes into byte 24, and the
					// layer box goes into bytes 36 to 67.
					shp.BaseStream.Position = 24;
					shp.Write(ShpImportFilter.Swab((uint)shpLength));
					shp.BaseStream.Position = 36;
					shp.Write(minMinX);
					shp.Write(minMinY);
					shp.Write(minMaxX);
					shp.Write(minMaxY);

					// fix SHX file length field
					shx2.BaseStream.Position = 24;
					// The index is always 100 header bytes (50 words) plus 8 bytes (4 words) per
					// record; with 3 records that is 62 words.
					shx2.Write(ShpImportFilter.Swab((uint)(50 + 4 * actObject)));
					shx2.BaseStream.Position = 36;
					shx2.Write(minMinX);
					shx2.Write(minMinY);
					shx2.Write(minMaxX);
					shx2.Write(minMaxY);

					// fix DBF record count field
					dbf.BaseStream.Position = 4;
					// Byte 4 receives the number of rows actually written, which is below
					// layer.ObjectCount when objects were hidden.
					dbf.Write(actObject);
				}

				// write PRJ file
				using (var prj = new StreamWriter(prjName, false, Encoding.ASCII))
				{
					// The same WGS 84 definition is written whatever the layer holds.
					prj.WriteLine(PRJ_CONTENT);
				}

				// Metadata is written last, inside the try block, so a failure here also rolls the
				// transaction back.
				CreateXmlMetadata(layer, xmlName);
				layer.CommitTransaction();
			}
			catch
			{
				// Rolls back, then rethrows the original exception unchanged with `throw;`.
				layer.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Builds the .shp.xml metadata tree: mostly fixed content, plus the layer's name, type,
		/// object count, columns, bounding box and any LayerLanguage, LayerSource, LayerVersion or
		/// LayerKey metadata values.
		/// </summary>
		private void CreateXmlMetadata(ILayer layer, string xmlName)
		{
			var doc = new XmlDocument();
			var metadata = doc.CreateElement("metadata");
			// Without an attribute namespace, "xml:lang" is set on the element under its literal
			// name.
			metadata.SetAttribute("xml:lang", "en");
			doc.AppendChild(metadata);

			var dt = DateTime.Now;
			var creaDate = dt.ToString("yyyyMMdd");
			// The last two digits are the literal "00", filling the hundredths of a second that
			// the time string expects.
			var creaTime = dt.ToString("HHmmss00");
			var esri = doc.CreateElement("Esri");
			AddSimpleChild(esri, "CreaDate", creaDate, false);
			AddSimpleChild(esri, "CreaTime", creaTime, false);
			AddSimpleChild(esri, "SyncOnce", "FALSE", false);
			AddSimpleChild(esri, "ModDate", creaDate, false);
			AddSimpleChild(esri, "ModTime", creaTime, false);
			AddSimpleChild(esri, "SyncDate", creaDate, false);
			AddSimpleChild(esri, "SyncTime", creaTime, false);
			AddSimpleChild(esri, "MetaID", "{" + Guid.NewGuid().ToString() + "}", false);
			metadata.AppendChild(esri);

			var idInfo = doc.CreateElement("idinfo");
			var descript = doc.CreateElement("descript");
			var langData = "en";
			// Layer metadata entries override the built-in defaults; a missing key keeps the
			// default.
			if (layer.Metadata.ContainsKey("LayerLanguage"))
			{
				langData = layer.Metadata["LayerLanguage"];
			}

			AddSimpleChild(descript, "langdata", langData, false);
			idInfo.AppendChild(descript);
			AddSimpleChild(idInfo, "accconst", "Individual Authorized User", false);
			AddSimpleChild(idInfo, "useconst", "License required", false);
			var citation = doc.CreateElement("citation");
			var citeInfo = doc.CreateElement("citeinfo");
			var origin = "SymeLor GeoMarketing GmbH";
			if (layer.Metadata.ContainsKey("LayerSource"))
			{
				origin = layer.Metadata["LayerSource"];
			}

			AddSimpleChild(citeInfo, "origin", origin, false);
			// The publication date defaults to the current year; a LayerVersion containing a dot
			// is read as "year.month" and passed to ConvertToEsri.
			var edition = dt.Year.ToString();
			if (layer.Metadata.ContainsKey("LayerVersion"))
			{
				edition = layer.Metadata["LayerVersion"];
				if (edition.Contains("."))
				{
					// Only the first two dot-separated parts are used; any further parts are
					// ignored.
					var split = edition.Split('.');
					edition = ConvertToEsri(split[1], split[0]);
				}
			}

			AddSimpleChild(citeInfo, "pubdate", edition, false);
			AddSimpleChild(citeInfo, "onlink", "http://www.mapvendor.example/digital_maps.htm", false);
			AddSimpleChild(citeInfo, "geoform", "vector digital data", true);
			// Takes the name after the last separator and removes the 8-character ".shp.xml"
			// suffix, so "C:\\out\\roads.shp.xml" gives "roads".
			var filePos = xmlName.LastIndexOf(Path.DirectorySeparatorChar);
			// With no directory separator, filePos is -1, so the substring starts at 0 and just
			// drops the ".shp.xml" suffix.
			AddSimpleChild(citeInfo, "ftname",
				xmlName.Substring(filePos + 1, xmlName.Length - 8 - filePos - 1), true);
			AddSimpleChild(citeInfo, "title", layer.Name, true);
			citation.AppendChild(citeInfo);
			idInfo.AppendChild(citation);
			var ptContac = doc.CreateElement("ptcontac");
			// Fixed contact block assigned as raw markup; the distributor block below repeats it
			// and adds office hours.
			ptContac.InnerXml =
				@"<cntinfo><cntorgp><cntper>Ms. Jane Sample</cntper><cntorg>SymeLor GeoMarketing GmbH</cntorg></cntorgp>" +
				@"<cntpos>Sales International</cntpos><cntaddr><addrtype>physical address</addrtype>" +
				@"<address>Sample Street 1, Building 1</address>" +
				@"<city>Sampletown</city><state>Sample State</state>" +
				@"<postal>00000</postal><country>Germany</country></cntaddr><cntvoice>+49(0)000/ 0000 000</cntvoice>" +
				@"<cntfax>+49(0)000/ 0000 001</cntfax><cntemail>sales@mapvendor.example</cntemail></cntinfo>";
			idInfo.AppendChild(ptContac);
			AddSimpleChild(idInfo, "natvform", "Shapefile", true);
			var spDom = doc.CreateElement("spdom");
			spDom.SetAttribute("Sync", "TRUE");
			var boundingBox = layer.BoundingBox;
			// The box is stored in millionths of a degree; multiplying by the decimal 0.000001
			// gives degrees, and "f6" prints them with six decimals.
			var dblNorth = 0.000001m * boundingBox.North;
			var dblSouth = 0.000001m * boundingBox.South;
			var dblWest = 0.000001m * boundingBox.West;
			var dblEast = 0.000001m * boundingBox.East;
			var lBounding = doc.CreateElement("lboundng");
			lBounding.SetAttribute("Sync", "TRUE");
			AddSimpleChild(lBounding, "leftbc", dblWest.ToString("f6", CultureInfo.InvariantCulture), true);
			AddSimpleChild(lBounding, "rightbc", dblEast.ToString("f6", CultureInfo.InvariantCulture), true);
			AddSimpleChild(lBounding, "bottombc", dblSouth.ToString("f6", CultureInfo.InvariantCulture), true);
			AddSimpleChild(lBounding, "topbc", dblNorth.ToString("f6", CultureInfo.InvariantCulture), true);
			spDom.AppendChild(lBounding);
			var bounding = doc.CreateElement("bounding");
			bounding.SetAttribute("Sync", "TRUE");
			AddSimpleChild(bounding, "westbc", dblWest.ToString("f6", CultureInfo.InvariantCulture), true);
			AddSimpleChild(bounding, "eastbc", dblEast.ToString("f6", CultureInfo.InvariantCulture), true);
			AddSimpleChild(bounding, "northbc", dblNorth.ToString("f6", CultureInfo.InvariantCulture), true);
			AddSimpleChild(bounding, "southbc", dblSouth.ToString("f6", CultureInfo.InvariantCulture), true);
			spDom.AppendChild(bounding);
			idInfo.AppendChild(spDom);
			metadata.AppendChild(idInfo);
			var metaInfo = doc.CreateElement("metainfo");
			AddSimpleChild(metaInfo, "langmeta", "en", false);
			AddSimpleChild(metaInfo, "metstdn", "FGDC Content Standards for Digital Geospatial Metadata", true);
			AddSimpleChild(metaInfo, "metstdv", "FGDC-STD-001-1998", true);
			AddSimpleChild(metaInfo, "mettc", "local time", true);
			AddSimpleChild(metaInfo, "metd", creaDate, true);
			var metaExtns = doc.CreateElement("metextns");
			AddSimpleChild(metaExtns, "onlink", "http://www.esri.com/metadata/esriprof80.html", true);
			AddSimpleChild(metaExtns, "metprof", "ESRI Metadata Profile", true);
			metaInfo.AppendChild(metaExtns);
			metadata.AppendChild(metaInfo);
			var distInfo = doc.CreateElement("distinfo");
			var distrib = doc.CreateElement("distrib");
			distrib.InnerXml =
				@"<cntinfo><cntorgp><cntper>Ms. Jane Sample</cntper><cntorg>SymeLor GeoMarketing GmbH</cntorg></cntorgp>" +
				@"<cntpos>Sales International</cntpos><cntaddr><addrtype>physical address</addrtype>" +
				@"<address>Sample Street 1, Building 1</address>" +
				@"<city>Sampletown</city><state>Sample State</state>" +
				@"<postal>00000</postal><country>Germany</country></cntaddr><cntvoice>+49(0)000/ 0000 000</cntvoice>" +
				@"<cntfax>+49(0)000/ 0000 001</cntfax><cntemail>sales@mapvendor.example</cntemail>" +
				@"<hours>8:00 - 17:00 (GMT+01:00)</hours></cntinfo>";
			distInfo.AppendChild(distrib);
			AddSimpleChild(distInfo, "distliab",
				"The information depicted in this GIS layer is the result of digital analyses performed " +
				@"on a database consisting of information from a variety of governmental and other credible sources.  " +
				@"The accuracy of the information presented is limited to the collective accuracy of the database on the " +
				@"date of the analysis.  The information is believed accurate and reasonable efforts have been made to " +
				@"ensure the accuracy of the data.  However, the  expressly disclaims responsibility for damages or " +
				@"liability that may arise from use of this data.  This product is the property of the " +
				@"SymeLor GeoMarketing GmbH and its use is hereby restricted.", false);
			metadata.AppendChild(distInfo);
			var spdoInfo = doc.CreateElement("spdoinfo");
			AddSimpleChild(spdoInfo, "direct", "Vector", true);
			var ptVctInf = doc.CreateElement("ptvctinf");
			var esriTerm = doc.CreateElement("esriterm");
			esriTerm.SetAttribute("Name", layer.Name);
			AddSimpleChild(esriTerm, "efeatyp", "Simple", true);
			// These switches add nothing for layer types other than polygon, line and point.
			switch (layer.Type)
			{
				case LayerType.Polygon:
					AddSimpleChild(esriTerm, "efeageom", "Polygon", true);
					break;
				case LayerType.Line:
					AddSimpleChild(esriTerm, "efeageom", "Polyline", true);
					break;
				case LayerType.Point:
					AddSimpleChild(esriTerm, "efeageom", "Point", true);
					break;
			}

			AddSimpleChild(esriTerm, "esritopo", "FALSE", true);
			// This count covers every object of the layer, including objects hidden in the map
			// layer and not exported.
			AddSimpleChild(esriTerm, "efeacnt", layer.ObjectCount.ToString(), true);
			AddSimpleChild(esriTerm, "spindex", "FALSE", true);
			AddSimpleChild(esriTerm, "linrefer", "FALSE", true);
			ptVctInf.AppendChild(esriTerm);
			var sdtsTerm = doc.CreateElement("sdtsterm");
			sdtsTerm.SetAttribute("Name", layer.Name);
			switch (layer.Type)
			{
				case LayerType.Polygon:
					AddSimpleChild(sdtsTerm, "sdtstype", "G-polygon", true);
					break;
				case LayerType.Line:
					AddSimpleChild(sdtsTerm, "sdtstype", "String", true);
					break;
				case LayerType.Point:
					AddSimpleChild(sdtsTerm, "sdtstype", "Point", true);
					break;
			}

			AddSimpleChild(sdtsTerm, "ptvctcnt", layer.ObjectCount.ToString(), true);
			ptVctInf.AppendChild(sdtsTerm);
			spdoInfo.AppendChild(ptVctInf);
			metadata.AppendChild(spdoInfo);
			var eaInfo = doc.CreateElement("eainfo");
			var detailed = doc.CreateElement("detailed");
			detailed.SetAttribute("Name", layer.Name);
			var enttyp = doc.CreateElement("enttyp");
			AddSimpleChild(enttyp, "enttypt", "Feature Class", true);
			AddSimpleChild(enttyp, "enttypc", layer.ObjectCount.ToString(), true);
			detailed.AppendChild(enttyp);
			// The two built-in fields come first: the feature ID and the geometry field.
			AddAttrElement(detailed, "OID", 4, 0, 0, "Internal feature number.", "ESRI",
				"Sequential unique whole numbers that are automatically generated.", "FID");
			AddAttrElement(detailed, "Geometry", 0, 0, 0, "Feature geometry.", "ESRI",
				"Coordinates defining the features.", "Shape");
			// Only string, int and double columns are described; other column types get no attr
			// element.
			for (var columnIndex = 0; columnIndex < layer.ColumnCount; columnIndex++)
			{
				var column = layer.GetColumn(columnIndex);
				switch (column.Type)
				{
					case ColumnType.String:
						AddAttrElement(detailed, "String", column.Length, -1, -1, null, null, null, column.Name);
						break;
					case ColumnType.Int:
						AddAttrElement(detailed, "Integer", 11, 11, 0, null,
							null, null, column.Name);
						break;
					case ColumnType.Double:
						AddAttrElement(detailed, "Double", 20, 20, column.DecimalPlaces, null, null,
							null, column.Name);
						break;
				}
			}

			eaInfo.AppendChild(detailed);
			metadata.AppendChild(eaInfo);
			var spRef = doc.CreateElement("spref");
			// Spatial reference details for the same WGS 84 system that the .prj file declares.
			spRef.InnerXml =
				@"<horizsys><cordsysn><geogcsn Sync=""TRUE"">GCS_WGS_1984</geogcsn></cordsysn>" +
				@"<geograph><geogunit Sync=""TRUE"">Decimal degrees</geogunit><latres Sync=""TRUE"">0.000000</latres>" +
				@"<longres Sync=""TRUE"">0.000000</longres></geograph><geodetic>" +
				@"<horizdn Sync=""TRUE"">D_WGS_1984</horizdn><ellips Sync=""TRUE"">WGS_1984</ellips>" +
				@"<semiaxis Sync=""TRUE"">6378137.000000</semiaxis>" +
				@"<denflat Sync=""TRUE"">298.257224</denflat></geodetic></horizsys>";
			metadata.AppendChild(spRef);
			// The layer key is added only when present, as the last child of the root.
			if (layer.Metadata.ContainsKey("LayerKey"))
			{
				AddSimpleChild(metadata, "SymeLor_lyr_id", layer.Metadata["LayerKey"], false);
			}

			// Save writes the document to the .shp.xml path and overwrites any existing file.
			doc.Save(xmlName);
		}

		/// <summary>
		/// Adds one attr element; a negative width, precision or scale and a null definition,
		/// source or domain are left out, so string columns (-1 and -1) get only a width.
		/// </summary>
		private void AddAttrElement(XmlElement element, string type, int width, int prec, int scale,
			string def, string defs, string dom, string name)
		{
			var attr = element.OwnerDocument.CreateElement("attr");
			element.AppendChild(attr);
			AddSimpleChild(attr, "attrtype", type, true);
			if (width >= 0)
			{
				AddSimpleChild(attr, "attwidth", width.ToString(), true);
			}

			if (prec >= 0)
			{
				AddSimpleChild(attr, "atprecis", prec.ToString(), true);
			}

			if (scale >= 0)
			{
				AddSimpleChild(attr, "attscale", scale.ToString(), true);
			}

			if (def != null)
			{
				AddSimpleChild(attr, "attrdef", def, true);
			}

			if (defs != null)
			{
				AddSimpleChild(attr, "attrdefs", defs, true);
			}

			if (dom != null)
			{
				var attrDomv = element.OwnerDocument.CreateElement("attrdomv");
				attr.AppendChild(attrDomv);
				AddSimpleChild(attrDomv, "udom", dom, true);
			}

			// Labels use the same whitespace-to-underscore rule as the .dbf field names, so the
			// labels match the field names before those are cut to 11 bytes.
			AddSimpleChild(attr, "attrlabl", WHITESPACE_REGEX.Replace(name, "_"), true);
			AddSimpleChild(attr, "attalias", WHITESPACE_REGEX.Replace(name, "_"), true);
		}

		/// <summary>
		/// Matches any run of whitespace characters, so "a  b" becomes "a_b".
		/// </summary>
		private static readonly Regex WHITESPACE_REGEX = new Regex(@"\s+");

		/// <summary>
		/// Returns the month name and year, or just the year when the month part is not a number
		/// from 1 to 12.
		/// </summary>
		private string ConvertToEsri(string monthNum, string year)
		{
			var month = 0;
			if (!int.TryParse(monthNum, out month))
			{
				return year;
			}

			if (month <= 0 || month > 12)
			{
				return year;
			}

			// The 1-based month picks the matching MONTHS entry; for example, month "7" uses index
			// 6.
			return ShpImportFilter.MONTHS[month - 1] + ", " + year;
		}

		/// <summary>
		/// Adds a child element with text content; it also sets Sync="TRUE" when sync is true.
		/// </summary>
		private void AddSimpleChild(XmlElement parent, string name, string contents, bool sync)
		{
			var child = parent.OwnerDocument.CreateElement(name);
			child.AppendChild(parent.OwnerDocument.CreateTextNode(contents));
			if (sync)
			{
				child.SetAttribute("Sync", "TRUE");
			}

			parent.AppendChild(child);
		}

		/// <summary>
		/// Stored coordinates are integers in millionths of a degree, so 12345678 becomes
		/// 12.345678.
		/// </summary>
		private static double ToDoubleCoord(int coord)
		{
			return 0.000001 * coord;
		}

		/// <summary>
		/// Returns the widest encoded value, never less than the column's declared length. Every
		/// non-null record's value is converted with ToString before its bytes are counted; a
		/// null counts as empty.
		/// </summary>
		private static int GetEncodedLength(ILayer layer, IColumn column, Encoding encoding)
		{
			// Starting from the declared length means a column with short or no values keeps at
			// least that width.
			var max = column.Length;
			for (var unsortRecord = 0; unsortRecord < layer.ObjectCount; unsortRecord++)
			{
				// Every object is scanned, visible or not, so the width can fit any row that is
				// written.
				var sortedIndex = layer.SortedIndexToUnsortedIndex_Impl(unsortRecord);
				var strData = column[sortedIndex]?.ToString() ?? "";
				max = Math.Max(encoding.GetByteCount(strData), max);
			}

			return max;
		}

		/// <summary>
		/// Returns exactly length bytes: longer encodings are cut and shorter ones padded with
		/// fillByte, so "ab" with length 5 and fill 32 gives 'a', 'b' and three spaces.
		/// </summary>
		private static byte[] GetDbfString(string str, Encoding encoding, int length, byte fillByte)
		{
			var bytes = encoding.GetBytes(str);
			// An exact fit returns the encoded array as it is, with no copy.
			if (bytes.Length == length)
			{
				return bytes;
			}

			var fill = new byte[length];
			// Copies at most length bytes, which cuts off any excess.
			for (var i = 0; i < Math.Min(bytes.Length, length); i++)
			{
				fill[i] = bytes[i];
			}

			// This loop runs only when the encoding is shorter than length; otherwise its start
			// index is already at or beyond length.
			for (var i = bytes.Length; i < length; i++)
			{
				fill[i] = fillByte;
			}

			return fill;
		}
	}
}
