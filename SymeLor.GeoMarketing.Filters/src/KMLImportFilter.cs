namespace SymeLor.GeoMarketing.Filters {
    using System;
    using System.Drawing;
    using System.Xml;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.Compatibility;
    using System.Collections.Generic;
    using Shared.Compression;
    using Ionic.Zip;
    using ExtractExistingFileAction = Ionic.Zip.ExtractExistingFileAction;
    #region KMLImportFilter Class

    /// <summary>
    /// Implements the import-filter contract for KML with filename-based input only: the Stream
    /// overloads of CanImport and Import throw NotSupportedException. PreviewType,
    /// GetMetadataPreview, GetBoundingBox and Import(string) also throw NotSupportedException when
    /// the "KMLImport" feature is unavailable, while CanImport(string) returns false in that case
    /// instead.
    /// </summary>
    public class KMLImportFilter : IImportFilter {
        /// <summary>
        /// Caps the length of the Name ID column and of each stored name, so longer names are cut
        /// to 1024 characters; the same value also seeds the three geodata block-size estimates in
        /// ImportLicensed.
        /// </summary>
        private const int _MAX_COLUMN_LENGTH = 1024; // default is 1024
        /// <summary>
        /// Maps a Style or StyleMap id to the byte offset where its serialized Style begins in the
        /// style temp file. CollectStyles replaces it with an empty dictionary, CollectStyleMaps
        /// adds to it and returns early while it is null, and GetStyle reads it while placemarks
        /// are imported, so the collection passes must run first. The first definition of an id
        /// wins; later duplicates are skipped.
        /// </summary>
        public Dictionary<string, long> _Styles;

        #region IImportFilter Members

        /// <summary>
        /// File filter for the import dialog (e.g. "*.tab")
        /// </summary>
        public string FileFilter {
            get {
                // Both patterns share one filter string, separated by a semicolon.
                return "*.kml;*.kmz";
            }
        }

        /// <summary>
        /// Filter format name (e.g. "MapInfo File")
        /// </summary>
        public string Name {
            get {
                return StringManager.GetString("Filter_KML");
            }
        }

        /// <summary>
        /// Indicates, whether this import filter supports streams
        /// </summary>
        public bool SupportsStreams {
            get {
                // Callers that check this flag before picking an overload avoid the
                // NotSupportedException of the Stream versions; only the filename overloads of
                // CanImport and Import do any work.
                return false; // Stream is not supported (throw exception) 
            }
        }


        /// <summary>
        /// Checks whether the stream contents can be imported
        /// </summary>
        /// <param name="stream">Stream to check</param>
        /// <returns>Yes or No</returns>
        public bool CanImport(Stream stream) {
            // Stream input is rejected outright; CanImport(string) is the working check.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Try to import given stream. Throws exception if not successful.
        /// </summary>
        /// <param name="backend">Current backend</param>
        /// <param name="project">Current project</param>
        /// <param name="stream">Stream to import</param>
        /// <param name="outerProgress">Outer Progress object</param>
        /// <param name="targetFolder">Folder for the new layers</param>
        /// <returns>Imported layers. Null, if it could not be imported.</returns>
        public ILayer[] Import(IBackend backend, IProject project, Stream stream, Progress outerProgress, IProjectFolder targetFolder) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Retrieves the layer type from a file
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>Layer type</returns>
        public LayerType PreviewType(string filename) {
            // Unlike CanImport(string), the preview methods throw rather than return false when
            // the feature is missing.
            if (!FeatureManager.SupportsFeature("KMLImport"))
                throw new NotSupportedException();
            // The (LayerType)(-1) value is this method's answer for "no single layer type"; it is
            // also returned for unreadable files and for files that mix geometry kinds.
            if (!File.Exists(filename) || !CanImport(filename))
                return (LayerType)(-1);

            // One flag per geometry element kind; a layer type is reported only when exactly one
            // of them ends up set.
            bool isPoint = false, isLineString = false, isPolygon = false;
            bool isKML = false;

            XmlReader reader = null;
            try {
                // For a KMZ, the first .kml entry whose name resolves inside the temp folder is
                // extracted there and read in place of the archive; isKML marks that extracted
                // copy for deletion in the finally block. If no entry qualifies, filename still
                // names the archive, reading it as XML fails, and the catch turns that into
                // (LayerType)(-1).
                if (filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KMZ")) {
                    using (ZipFile zip = ZipFile.Read(filename)) {
                        foreach (ZipEntry entry in zip) {
                            if (entry.FileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KML") &&
                                IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                                // OverwriteSilently lets an existing file of the same name in the
                                // temp folder be replaced instead of making the extraction throw.
                                entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                                // Plain concatenation works because Path.GetTempPath ends with a
                                // directory separator; an entry inside a subfolder gives a path
                                // below the temp folder, matching where Extract writes it.
                                filename = Path.GetTempPath() + entry.FileName;
                                isKML = true;
                                break;
                            }
                        }
                        zip.Dispose();
                    }
                }

                // Create an XML reader for this file.
                reader = XmlReader.Create(filename);

                // The whole document is scanned; start and end tags both report their names, so an
                // element's presence anywhere, even nested inside a MultiGeometry, sets its flag.
                while (reader.Read()) {
                    if (reader.Name.Equals("Point"))
                        isPoint = true;
                    if (reader.Name.Equals("LineString"))
                        isLineString = true;
                    if (reader.Name.Equals("Polygon"))
                        isPolygon = true;
                }
            } catch {
                // Any extraction or XML read error means the file cannot be previewed; the finally
                // block still runs before this value is returned.
                return (LayerType)(-1);
            } finally {
                if (reader != null)
                    reader.Close();
                // Deletion failures are ignored so that a locked temp copy does not turn a
                // finished preview into an exception.
                if (isKML && File.Exists(filename))
                    try{ File.Delete(filename);} catch{}
            }

            // Example: a file with Point and Polygon placemarks sets two flags, matches none of
            // the three tests and falls through to (LayerType)(-1), although Import would create
            // both a point and a region layer from it.
            if (isPoint && !isLineString && !isPolygon)
                return LayerType.Point;
            if (isLineString && !isPoint && !isPolygon)
                return LayerType.Line;
            if (isPolygon && !isPoint && !isLineString)
                return LayerType.Region;

            return (LayerType)(-1);
        }

        /// <summary>
        /// Returns segmentation status of a layer
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>True, if layer is segmented, otherwise false</returns>
        public bool PreviewSegmented(string filename) {
            return false;
        }

        /// <summary>
        /// Checks if file is complete (all additional files are there)
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>Yes or No</returns>
        public bool IsIncomplete(string filename) {
            // Preview always return default values
            return false;
        }

        /// <summary>
        /// Retrieves the metadata that is available without import
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>Metadata dictionary, as it is created by the import</returns>
        public IDictionary<string, string> GetMetadataPreview(string filename) {
            // Once the feature check passes, the metadata preview is always an empty dictionary.
            if (!FeatureManager.SupportsFeature("KMLImport"))
                throw new NotSupportedException();
            // Preview always return default values
            Dictionary<string, string> result = new Dictionary<string, string>();
            return result;
        }

        /// <summary>
        /// Retrieves the bounding box
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>bounding box</returns>
        public BoundingBox GetBoundingBox(string filename) {
            if (!FeatureManager.SupportsFeature("KMLImport"))
                throw new NotSupportedException();
            // A missing or non-KML file yields default(BoundingBox), whereas a failure while
            // reading the coordinates yields BoundingBox.CreateEmptyBoundingBox() from the catch
            // below.
            if (!File.Exists(filename) || !CanImport(filename))
                return default(BoundingBox);

            XmlReader reader = null;
            BoundingBox result = default(BoundingBox);
            // The first coordinate creates the box and every later one extends it, so no empty box
            // has to be merged with real points.
            bool foundPoint = false;

            bool isKML = false;
            try {
                // Same KMZ handling as PreviewType: the first qualifying .kml entry is extracted
                // to the temp folder, read instead of the archive, and deleted again in finally.
                if (filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KMZ")) {
                    using (var zip = ZipFile.Read(filename)) {
                        foreach (var entry in zip) {
                            if (entry.FileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KML") &&
                                IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                                entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                                filename = Path.GetTempPath() + entry.FileName;
                                isKML = true;
                                break;
                            }
                        }
                        zip.Dispose();
                    }
                }    
                
                // Create an XML reader for this file.
                reader = XmlReader.Create(filename);

                char[] separator = {' '};
                char[] innerSeparator = {','};
                while (reader.Read()) {
                    // The reader is advanced once to reach the text node of the coordinates
                    // element; an empty coordinates element is skipped because it has no text.
                    if (reader.Name.Equals("coordinates") && !reader.IsEmptyElement) {
                        reader.Read();
                        string coordinates = reader.Value.Trim().Replace("\n", ",");
                        // Runs of spaces collapse to one, so the split on single spaces below does
                        // not produce empty tuples between separators; for example "8.5,47.3,0
                        // 9.1,47.0,0" becomes two tuples.
                        coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                        string[] coordinateList = coordinates.Split(separator);
                        foreach (string coordinate in coordinateList) {
                            string[] walueairs = coordinate.Split(innerSeparator);
                            double x, y;
                            // Values are parsed with the invariant culture and a failed TryParse
                            // leaves 0. A tuple without a comma makes walueairs[1] throw, and the
                            // catch then returns an empty box for the whole file.
                            double.TryParse(walueairs[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                            double.TryParse(walueairs[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                            // Degrees become integer micro-degrees by scaling by 10^6 and
                            // truncating toward zero: longitude 8.5 and latitude 47.3 give
                            // (8500000, 47300000).
                            Point p = new Point((int)(x * 1E6), (int)(y * 1E6));
                            if (foundPoint) {
                                result.Extend(p);
                            }   else {
                                foundPoint = true;
                                result = new BoundingBox(p);
                            }
                        }
                        // Steps past the text node so the next loop iteration meets the closing
                        // coordinates tag instead of re-reading the text.
                        reader.Read();
                    }
                }
            } catch {
                return BoundingBox.CreateEmptyBoundingBox();
            } finally {
                if (isKML && File.Exists(filename))
                    try{ File.Delete(filename);} catch{}
                if (reader != null)
                    reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Retrieves the name of a layer
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>Layer type</returns>
        public string GetName(string filename) {
            // For a KMZ this yields the archive's own name, the same rule ImportLicensed uses for
            // its layer name.
            return Path.GetFileNameWithoutExtension(filename);
        }

        #endregion

        /// <summary>
        /// Checks whether an archive entry name resolves to a location inside the given folder.
        /// </summary>
        /// <param name="folder">Extraction folder</param>
        /// <param name="entryName">Archive entry name</param>
        /// <returns>True, if the entry stays inside the folder</returns>
        private static bool IsWithinFolder(string folder, string entryName) {
            // Resolves both paths to absolute form and requires the combined entry path to start
            // with the folder path plus a trailing separator. Example: with folder C:\Temp, entry
            // "maps\doc.kml" resolves to C:\Temp\maps\doc.kml and passes, while "..\doc.kml"
            // resolves to C:\doc.kml and fails. Without the added separator, a sibling folder such
            // as C:\TempX would also pass; a rooted entry name replaces the base in Path.Combine
            // and so passes only if it points inside the folder.
            try {
                string basePath = Path.GetFullPath(folder);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                string target = Path.GetFullPath(Path.Combine(basePath, entryName));
                // The comparison ignores case, so C:\TEMP\ and C:\Temp\ count as the same folder.
                return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            } catch {
                // Invalid path characters or over-long paths make GetFullPath throw; such entries
                // are treated as lying outside the folder.
                return false;
            }
        }

        /// <summary>
        /// Helpfunction for HEX to ARGB conversion.
        /// </summary>
        /// <param name="color">HEX value in KML order: AABBGGRR.</param>
        /// <returns>ARGB</returns>
        private Color Hex2Argb(string color) {
            // KML colors are written alpha, blue, green, red, two hex digits each, so red and blue
            // are taken from swapped positions. Example: "ff0000ff" gives alpha 255, blue 0, green
            // 0 and red 255, an opaque red. A string shorter than eight characters makes the
            // indexer throw and the result is Color.Black; characters after the eighth are
            // ignored.
            try {
                int alpha = Char2Int(color[0]) * 16 + Char2Int(color[1]);
                int red = Char2Int(color[6]) * 16 + Char2Int(color[7]);
                int green = Char2Int(color[4]) * 16 + Char2Int(color[5]);
                int blue = Char2Int(color[2]) * 16 + Char2Int(color[3]);
                return Color.FromArgb(alpha, red, green, blue);
            } catch {
                return Color.Black;
            }
        }

        /// <summary>
        /// Helpfunction for the Hex2Argb function
        /// </summary>
        /// <param name="c">Inputchar.</param>
        /// <returns>Integer value.</returns>
        private int Char2Int(char c) {
            // Lower-cases first so "F" and "f" both give 15; any character that is not a hex digit
            // maps to 0 instead of failing, so "zz000000" parses as fully transparent black.
            c = Char.ToLower(c);
            switch (c) {
                case '0':
                    return 0x0;
                case '1':
                    return 0x1;
                case '2':
                    return 0x2;
                case '3':
                    return 0x3;
                case '4':
                    return 0x4;
                case '5':
                    return 0x5;
                case '6':
                    return 0x6;
                case '7':
                    return 0x7;
                case '8':
                    return 0x8;
                case '9':
                    return 0x9;
                case 'a':
                    return 0xA;
                case 'b':
                    return 0xB;
                case 'c':
                    return 0xC;
                case 'd':
                    return 0xD;
                case 'e':
                    return 0xE;
                case 'f':
                    return 0xF;
                default:
                    return 0x0;
            }
        }

        /// <summary>
        /// Returns false, rather than throwing as the preview methods do, when the feature is
        /// missing; otherwise the licensed check decides.
        /// </summary>
        public bool CanImport(string filename) {
            if (!FeatureManager.SupportsFeature("KMLImport"))
                return false;
            return CanImportLicensed(filename);
        }

        private bool CanImportLicensed(string filename) {
            // Cheap extension and existence checks run before any archive or XML is opened; the
            // extension is compared upper-cased with the invariant culture, so ".Kmz" is accepted
            // too.
            if (!(filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KML")) &&
                !(filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KMZ")))
                return false;
            if (!File.Exists(filename))
                return false;

             // Create XMLReader
            XmlReader reader = null;
            bool isKML = false;
            try {
                // A KMZ is judged by its first .kml entry that resolves inside the temp folder;
                // that entry is extracted, read, and deleted again in finally after the reader has
                // been closed.
                if (filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KMZ")) {
                    using (var zip = ZipFile.Read(filename)) {
                        foreach (var entry in zip) {
                            if (entry.FileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KML") &&
                                IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                                entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                                filename = Path.GetTempPath() + entry.FileName;
                                isKML = true;
                                break;
                            }
                        }
                        zip.Dispose();
                    }
                }    
                
                // Create an XML reader for this file.
                reader = XmlReader.Create(filename);
                // The first node named "kml" anywhere in the document accepts the file;
                // well-formed XML without that element is read to its end and rejected, and
                // malformed XML is rejected through the catch.
                while (reader.Read()) {
                    if (reader.Name.Equals("kml"))
                        return true;
                }
                return false;
            } catch {
                return false;
            } finally {
                if (reader != null)
                    reader.Close();
                if (isKML && File.Exists(filename))
                    try{ File.Delete(filename);} catch{}
            }
        }

        #region Filter specific functions

        /// <summary>
        /// Gets all other files that are necessary to read complete layer data.
        /// Especially useful for segmented layers, all segments should be harvested.
        /// </summary>
        /// <param name="filename">File to check</param>
        /// <returns>Array with one or more filenames. Must return null if not all files could be determined.</returns>
        public string[] GetTouchedFiles(string filename) {
            // none specifically needed here
            return null;
        }

        /// <summary>
        /// Imports a OE Point layer into the project
        /// </summary>
        /// <param name="point">Point</param>
        /// <param name="geodataWriter">BinaryWriter for the Geodata</param>
        /// <param name="layerProjection">Projection</param>
        /// <param name="geoBBox">Bounding Box of the imported layer</param>
        /// <param name="projectedBBox">Projected Bounding Box of the imported layer</param>
        /// <param name="rgxIndex">ObjectIndex</param>
        private unsafe void ImportPoint(Point point, BinaryWriter geodataWriter, IProjection layerProjection, ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex) {
            // Writes one point object in the layer's geodata format: a header, then X and Y as
            // 32-bit ints. The layer's geographic box and projected box are grown by this point
            // before anything is written.
            geoBBox.Add(point);
            projectedBBox = projectedBBox.AddL(layerProjection.Project(point));

            RGX_GeoObjectHeader pointInfo = new RGX_GeoObjectHeader();
            pointInfo.ObjectIndex = rgxIndex;
            pointInfo.BoundingBox = new RGX_BoundingBox(new BoundingBox(point));
            pointInfo.Centroid = point;
            pointInfo.ChildCount = 1;
            // Object size is the header plus 8 bytes for X and Y, the same amount WritePointToTemp
            // adds to the block-size estimate for each point.
            pointInfo.ObjectSize = sizeof(RGX_GeoObjectHeader) + 2 * sizeof(int);
            pointInfo.AggregationLocked = 0;

            pointInfo.WriteTo(geodataWriter);
            geodataWriter.Write(point.X);
            geodataWriter.Write(point.Y);
        }

        /// <summary>
        /// Imports a OE Line layer into the project
        /// </summary>
        /// <param name="multiLine">Line</param>
        /// <param name="geoDataWriter">BinaryWriter for the Geodata</param>
        /// <param name="layerProjection">Projection</param>
        /// <param name="geoBBox">Bounding Box of the imported layer</param>
        /// <param name="projectedBBox">Projected Bounding Box of the imported layer</param>
        /// <param name="rgxIndex">ObjectIndex</param>
        private unsafe void ImportMultiLine(Point[][] multiLine, BinaryWriter geoDataWriter, IProjection layerProjection, ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex) {
            // get overall bounding box and compile an array of part bounding boxes
            BoundingBox overallBBox = new BoundingBox(multiLine[0]);
            // The overall box starts from part 0 and merges every other part's box, so multiLine
            // must contain at least one part.
            BoundingBox[] partBoxes = new BoundingBox[multiLine.GetLength(0)];
            partBoxes[0] = overallBBox;
            for (int i=1; i < multiLine.GetLength(0); i++) {
                BoundingBox partBBox = new BoundingBox(multiLine[i]);
                partBoxes[i] = partBBox;
                overallBBox.Merge(partBBox);
            }

            // create array of parts
            UnboundGeoObject kmlObject = new UnboundGeoObject(multiLine, Point.Empty);
            // The header below takes its centroid, part count and total point count from kmlObject
            // after these two calls, so they must run before the header is built.
            kmlObject.Repair(LayerType.Line);
            kmlObject.CalcCentroid(LayerType.Line);

            // write RGX header
            RGX_GeoObjectHeader lineInfo = new RGX_GeoObjectHeader();
            lineInfo.ObjectIndex = rgxIndex;
            lineInfo.BoundingBox = new RGX_BoundingBox(overallBBox);
            lineInfo.Centroid = kmlObject.Centroid;
            lineInfo.ChildCount = kmlObject.PartCount;
            // Object size is the header, plus one part header per part, plus 8 bytes per point.
            // Example: two parts of 3 and 4 points give header + 2 part headers + 56 bytes.
            lineInfo.ObjectSize = sizeof(RGX_GeoObjectHeader) +
                kmlObject.PartCount * sizeof(RGX_ObjectPartHeader) +
                2 * sizeof(int) * kmlObject.TotalPointCount;
            lineInfo.AggregationLocked = 0;
            
            lineInfo.WriteTo(geoDataWriter);
            geoBBox.ResetExtend();
            
            // save all points and part bounding boxes as UINT32 values
            for (int i = 0; i < kmlObject.PartCount; i++) {
                // Each part's points follow its part header directly, X then Y as 32-bit ints;
                // every point also extends the geographic box and, after projection through
                // layerProjection, the projected box.
                Point[] line = kmlObject.GetCoords(i);
                // write RGX part header
                RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
                partHeader.BoundingBox = new RGX_BoundingBox(partBoxes[i]);
                partHeader.ChildCount = line.Length;
                partHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + line.Length * 2 * sizeof(int);
                partHeader.WriteTo(geoDataWriter);
                // save part points
                foreach (Point p in line) {
                    geoDataWriter.Write(p.X);
                    geoDataWriter.Write(p.Y);
                    geoBBox.Extend(p);
                    projectedBBox = projectedBBox.AddL(layerProjection.Project(p));
                }
            }

        }

        /// <summary>
        /// Imports a OE Area layer into the project
        /// </summary>
        /// <param name="multiPolygon">Area</param>
        /// <param name="geodataWriter">BinaryWriter for the Geodata</param>
        /// <param name="layerProjection">Projection</param>
        /// <param name="geoBBox">Bounding Box of the imported layer</param>
        /// <param name="projectedBBox">Projected Bounding Box of the imported layer</param>
        /// <param name="rgxIndex">ObjectIndex</param>
        private unsafe void ImportMultiPolygon(Point[][] multiPolygon, BinaryWriter geodataWriter, IProjection layerProjection, ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex) {
            // GetPolygon copies the rings and supplies the overall and per-part boxes from the
            // input points; the region header then uses the repaired object's centroid, part count
            // and point count, with the same size formula as for lines.
            BoundingBox objectBBox;
            BoundingBox[] partBoxes;
            UnboundGeoObject kmlRegion = GetPolygon(multiPolygon, out objectBBox, out partBoxes);
            kmlRegion.Repair(LayerType.Region);
            kmlRegion.CalcCentroid(LayerType.Region);

            // write RGX header
            RGX_GeoObjectHeader regionInfo = new RGX_GeoObjectHeader();
            regionInfo.ObjectIndex = rgxIndex;
            regionInfo.BoundingBox = new RGX_BoundingBox(objectBBox);
            regionInfo.Centroid = kmlRegion.Centroid;
            regionInfo.ChildCount = kmlRegion.PartCount;
            regionInfo.ObjectSize = sizeof(RGX_GeoObjectHeader) +
                kmlRegion.PartCount * sizeof(RGX_ObjectPartHeader) +
                2 * sizeof(int) * kmlRegion.TotalPointCount;
            regionInfo.AggregationLocked = 0;
            regionInfo.WriteTo(geodataWriter);

            // save part stuff & points
            for (int i = 0; i < kmlRegion.PartCount; i++) {
                // Each ring gets a part header with its box, point count and size (part header
                // plus 8 bytes per point), followed by its coordinates.
                RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
                partHeader.BoundingBox = new RGX_BoundingBox(partBoxes[i]);
                Point[] partPoints = kmlRegion.GetCoords(i);
                partHeader.ChildCount = partPoints.Length;
                partHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + partPoints.Length * 2 * sizeof(int);
                partHeader.WriteTo(geodataWriter);
                geoBBox.ResetExtend();
                for (int j = 0; j < partPoints.Length; j++) {
                    geodataWriter.Write(partPoints[j].X);
                    geodataWriter.Write(partPoints[j].Y);
                    geoBBox.Extend(partPoints[j]);
                    projectedBBox = projectedBBox.AddL(layerProjection.Project(partPoints[j]));
                }
            }
        }

        /// <summary>
        /// Returns a polygon from the importer.
        /// </summary>
        /// <param name="multiPolygon">Polygon with all parts.</param>
        /// <param name="overallBBox">Overall bounding box.</param>
        /// <param name="partBoxes">Boundingbox of each polygon part.</param>
        /// <returns>Polygon.</returns>
        private UnboundGeoObject GetPolygon(Point[][] multiPolygon, out BoundingBox overallBBox, out BoundingBox[] partBoxes) {
            // Builds a fresh jagged copy of the parts for the UnboundGeoObject and, point by
            // point, grows one box per part and one overall box, each starting from an empty box.
            // A part with no points keeps its empty box.
            int numberOfParts = multiPolygon.GetLength(0);
            overallBBox = BoundingBox.CreateEmptyBoundingBox();
            partBoxes = new BoundingBox[numberOfParts];
            Point[][] multiPolygon2 = new Point[numberOfParts][];

            for (int i = 0; i < partBoxes.Length; i++) {
                partBoxes[i] = BoundingBox.CreateEmptyBoundingBox();
                multiPolygon2[i] = new Point[multiPolygon[i].Length];
                for (int j = 0; j < multiPolygon[i].Length; j++) {
                    partBoxes[i].Extend(multiPolygon[i][j]);
                    overallBBox.Extend(multiPolygon[i][j]);
                    multiPolygon2[i][j] = multiPolygon[i][j];
                }
            }

            return new UnboundGeoObject(multiPolygon2, Point.Empty);
        }

        /// <summary>
        /// Colects all KML-Style and StyleMap information from the import file and all linked files and write these information into a temporary file.
        /// </summary>
        /// <param name="fileName">Import file</param>
        /// <param name="zipName">Import KMZ file</param>
        /// <param name="styleBW">Temporary file BinaryWriter</param>
        private void CollectStyleMaps(string fileName, string zipName, BinaryWriter styleBW, FileStream fs, string styleTemp) {
            // Second style pass, run after CollectStyles, whose dictionary it extends with
            // StyleMap ids. Only a pair whose key is "normal" registers the map's id; other pairs
            // are read and dropped. The id then points either at an existing style's offset, when
            // the pair's styleUrl names a collected id, or at a new record appended to the style
            // temp file.
            if (_Styles == null)
                return;
            // Re-validating the file reads it once more before the StyleMap scan starts.
            if (!File.Exists(fileName) || !CanImportLicensed(fileName))
                return;

            // Create an XML reader for this file.
            XmlReader reader = XmlReader.Create(fileName);
            try {
                while (reader.Read()) {
                    if (reader.Name.Equals("StyleMap") && !reader.IsEmptyElement) {
                        string id = reader.GetAttribute("id");
                        // A StyleMap without an id cannot be referenced, so the reader skips ahead
                        // to the next node named Style and one node beyond it.
                        if (string.IsNullOrEmpty(id)) {
                            // Skip to the next Style element
                            while (!reader.Name.Equals("Style"))
                                reader.Read();
                            reader.Read();
                            continue;
                        }

                        // From here the reader walks the map's children until it meets the node
                        // named StyleMap again, which is its closing tag.
                        reader.Read();  // 1 StyleMap          
                        while (!reader.Name.Equals("StyleMap")) {
                            if (reader.Name.Equals("Pair") && !reader.IsEmptyElement) {
                                bool normal = false;
                                Style styleTemp1 = new Style();
                                long stylePosition = -1;

                                reader.Read();  // 1 Pair          
                                // Within a pair, key, an inline Style and styleUrl may appear in
                                // any order; the collected values are only acted on once the
                                // closing Pair tag is reached.
                                while (!reader.Name.Equals("Pair")) {
                                    switch(reader.Name) {
                                        case "key":
                                            // Has to be read
                                            if (reader.IsEmptyElement)
                                                break;
                                            reader.Read(); // WhiteSpace
                                            // Only the exact text "normal" marks the pair as the
                                            // one to register; "highlight" or any other text
                                            // leaves normal false.
                                            if (reader.Value.Equals("normal"))
                                                normal = true;
                                            reader.Read();
                                            break;
                                        case "Style":
                                            if (reader.IsEmptyElement)
                                                break;
                                            reader.Read(); // WhiteSpace
                                            ReadStyle(fileName, zipName, reader, styleTemp1);
                                            break;
                                        case "styleUrl":
                                            if (reader.IsEmptyElement)
                                                break;
                                            reader.Read(); // WhiteSpace
                                            // If the value starts with '#' (or contains no '#')
                                            // and the text after its first character is an id
                                            // already collected, that style's offset is reused;
                                            // any other reference, such as "styles.kml#red", is
                                            // loaded by GetStyleFromFile into styleTemp1.
                                            if (!string.IsNullOrEmpty(reader.Value) && (reader.Value.StartsWith("#") || !reader.Value.Contains("#")) &&
                                                _Styles.ContainsKey(reader.Value.Substring(1))) {
                                                if (reader.Value.StartsWith("#"))
                                                    stylePosition = _Styles[reader.Value.Substring(1)];
                                                else
                                                    stylePosition = _Styles[reader.Value];
                                            } else {
                                                GetStyleFromFile(fileName, reader.Value, ref styleTemp1, zipName);
                                            }
                                            reader.Read(); // styleUrl
                                            break;
                                    }
                                    reader.Read();
                                }
                                // Registering only when the id is new keeps the first definition;
                                // an id already taken by a Style or an earlier StyleMap is not
                                // overwritten.
                                if (normal) { // WriteStyle so no Style exists OR WriteStylePosition
                                    if (stylePosition < 0) { // Neuer Style vorhanden
                                        if (!_Styles.ContainsKey(id)) {
                                            // fs.Position is read before the write, so the stored
                                            // value is the offset where this style's record
                                            // begins; LoadStyleFromTemp later seeks to exactly
                                            // that point. bw writes into fs, so the position
                                            // reflects every earlier record.
                                            _Styles.Add(id, fs.Position); // Save Filepointer to the Temp-Style
                                            WriteStyleToTemp(styleBW, styleTemp1);
                                        }
                                    } else { // Bestehenden Style verwenden
                                        if (!_Styles.ContainsKey(id))
                                            _Styles.Add(id, stylePosition); // Save Filepointer to the Temp-Style
                                    }
                                    
                                }
                                reader.Read(); // 1 Pair
                            }
                            reader.Read(); // 1 StyleMap
                        }
                        reader.Read(); // Document
                        continue;
                    }
                }
            } catch {
                // Malformed files end the collection
            } finally {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Colects all KML-Style information from the import file and all linked files and write these information into a temporary file.
        /// </summary>
        /// <param name="fileName">Import file</param>
        /// <param name="zipName">Import KMZ file</param>
        /// <param name="bw">Temporary file BinaryWriter</param>
        /// <param name="fs">Temporary file Stream</param>
        /// <param name="numberOfPlacemarks">Number of placemarks in the file</param>
        /// <param name="placemarkChilds">PlacemarkChildren List</param>
        private void CollectStyles(string fileName, string zipName, BinaryWriter bw, FileStream fs, out int numberOfPlacemarks, Dictionary<string, bool> placemarkChilds) {
            // First style pass: starts a new _Styles and serializes each Style element with an id
            // to the style temp file, recording its offset. In the same scan it counts elements
            // whose names are in placemarkChilds, which sizes the analysis progress bar. Styles
            // inside a placemark are not collected here, because the reader jumps over each
            // placemark body to its closing tag; the import loop reads those inline styles itself.
            _Styles = new Dictionary<string, long>();
            numberOfPlacemarks = 0;
            // _Styles and the count are reset before this check, so a rejected file leaves an
            // empty dictionary and zero placemarks rather than values from an earlier call.
            if (!File.Exists(fileName) || !CanImportLicensed(fileName))
                return;

            // Create an XML reader for this file.
            XmlReader reader = XmlReader.Create(fileName);
            try {
                while (reader.Read()) {
                    if (reader.Name.Equals("Style") && !reader.IsEmptyElement) {
                        string id = reader.GetAttribute("id");
                        if (!string.IsNullOrEmpty(id)) {
                            reader.Read();  // 1 Style          
                            Style normalStyle = new Style();
                            // Each child of the Style, such as IconStyle or LineStyle, is handed
                            // to ReadStyle, which reads it up to its own closing tag; the loop
                            // ends at the closing Style tag.
                            while (!reader.Name.Equals("Style")) {
                                ReadStyle(fileName, zipName, reader, normalStyle);
                                reader.Read();
                            }
                            if (!_Styles.ContainsKey(id)) {
                                _Styles.Add(id, fs.Position); // Save Filepointer to the Temp-Style
                                WriteStyleToTemp(bw, normalStyle);
                            }
                        }
                    }

                    // Count Placemarks
                    if (placemarkChilds.ContainsKey(reader.Name)) { // Count Objects
                        // Only start tags are counted: after a start tag the reader skips to the
                        // next node with a placemark name, normally the closing tag, so the end is
                        // not counted as a second placemark. An empty element counts but has
                        // nothing to skip.
                        numberOfPlacemarks++;
                        if (!reader.IsEmptyElement) {
                            reader.Read(); // Read XmlTextReader.ElementType
                            while (!placemarkChilds.ContainsKey(reader.Name))
                                reader.Read(); 
                        }
                    }
                }
            } catch {
                // Malformed files end the collection
            } finally {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Reads a complete style
        /// </summary>
        /// <param name="fileName">Import File</param>
        /// <param name="zipName">Import KMZ file</param>
        /// <param name="reader">XmlTextReader</param>
        /// <param name="style">Style</param>
        private void ReadStyle(string fileName, string zipName, XmlReader reader, Style style) {
            // Reads one style sub-element at the reader's current position into the matching part
            // of style; any other node, such as whitespace between elements, is ignored. Each
            // branch advances to the closing tag of its own element and leaves the reader on it,
            // so the caller's next Read moves past it. Values that fail to parse keep what the
            // style already holds, usually the constructor defaults.
            switch(reader.Name) {
                case "IconStyle":
                    if (reader.IsEmptyElement)
                        return;
                    reader.Read(); // WhiteSpace
                    while (!reader.Name.Equals("IconStyle")) {
                        // Color, scale and Icon are each tested once per loop pass, so they are
                        // picked up in any order as the reader moves through the IconStyle's
                        // children.
                        if (reader.Name.Equals("color") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try {
                                style.IconStyle.Color = Hex2Argb(reader.Value); // color n Argb
                            } catch {
                            }
                            reader.Read(); // color
                        }
                        if (reader.Name.Equals("scale") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try {
                                // Scale is parsed with the invariant culture, so "1.5" works while
                                // "1,5" throws and leaves the previous value.
                                style.IconStyle.Scale = float.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
                            } catch {
                                // no scale value is a valid case
                            }
                            reader.Read(); // scale
                        }
                        // The href inside Icon is resolved by GetIcon to image bytes, which fall
                        // back to the default symbol image when nothing can be read.
                        if (reader.Name.Equals("Icon") && !reader.IsEmptyElement) { // href
                            reader.Read(); // WhiteSpace
                            while (!reader.Name.Equals("Icon")) {
                                if (reader.Name.Equals("href") && !reader.IsEmptyElement) {
                                    reader.Read(); // WhiteSpace
                                    // Read icon 
                                    style.IconStyle.Icon = GetIcon(fileName, zipName, reader);
                                    reader.Read(); // href
                                }
                                reader.Read(); // Icon
                            }
                        }
                        reader.Read(); // IconStyle
                    }

                    #region Maps normalised colors to the icon

                    // workaround for achieving normalized colors
                    // takes the symbol, modifies each pixel and rewrites it
                    // the new symbol is written in an temp file, reread in binary format and discarded afterwards (no kml-file readout necessary)
                    if (style.IconStyle.Color.A == 255 && style.IconStyle.Color.R == 255 && 
                    	style.IconStyle.Color.G == 255 && style.IconStyle.Color.B == 255)
                    	break; // this means no color modification at all, so we can abort
                    	
                    // Tinting: the icon is decoded, each channel of every pixel is limited to the
                    // matching channel of the IconStyle color, and the result is encoded back into
                    // bytes. The opaque-white default would leave every pixel unchanged, which is
                    // why that case breaks out just above.
                    FileStream fs = null;
                    BinaryReader iconReader = null;
                    MemoryStream mstream = null;
                    string temp = string.Empty;
                    // Any failure in this block, including an empty or undecodable Icon array,
                    // replaces the icon with the default symbol image instead of keeping the
                    // untinted one.
                    try {
                        byte[] currentIcon = style.IconStyle.Icon;
                        mstream = new MemoryStream(currentIcon);
                        Bitmap bmp = new Bitmap(mstream);
                    	Rectangle rec = new Rectangle(0, 0, bmp.Width, bmp.Height);
                        // Locking as Format32bppArgb gives four bytes per pixel in memory order
                        // blue, green, red, alpha, whatever the source format was, so the loop
                        // below can step through the buffer four bytes at a time.
                        BitmapData bmpData = bmp.LockBits(rec, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                        IntPtr ptr = bmpData.Scan0;
                        int bytes = bmpData.Stride * bmp.Height;
                        byte[] argbValues = new byte[bytes];
                        Marshal.Copy(ptr, argbValues, 0, bytes);
                        // ARGB mode
                        for (int offset = 0; offset < argbValues.Length;) {
                            // Example: pixel bytes (B 200, G 100, R 50, A 255) with an icon color
                            // of alpha 128, red 255, green 0 and blue 255 become (200, 0, 50,
                            // 128); a channel can only get darker or more transparent.
                            argbValues[offset] = Math.Min(argbValues[offset], style.IconStyle.Color.B);
                            argbValues[offset + 1] = Math.Min(argbValues[offset + 1], style.IconStyle.Color.G);
                            argbValues[offset + 2] = Math.Min(argbValues[offset + 2], style.IconStyle.Color.R);
                            argbValues[offset + 3] = Math.Min(argbValues[offset + 3], style.IconStyle.Color.A);
                            offset += 4;
                        }
                        Marshal.Copy(argbValues, 0, ptr, bytes);
                        bmp.UnlockBits(bmpData);
                        // The tinted bitmap is saved to a temp file and read back so Icon holds an
                        // encoded image again rather than raw pixel data; the temp file is deleted
                        // in finally.
                        temp = Path.GetTempFileName();
                        bmp.Save(temp);
                        fs = new FileStream(temp, FileMode.Open);
                        iconReader = new BinaryReader(fs);
                        style.IconStyle.Icon = new byte[fs.Length];
                        for (int i = 0; i < fs.Length; i++)
                            style.IconStyle.Icon[i] = iconReader.ReadByte();
                    } catch {
                        // if you don't like the icon, take the default one
                        style.IconStyle.Icon = SymbolDescription.CreateDefault().RawImage;
                    } finally {
                        if (mstream != null)
                            mstream.Close();
                        if (iconReader != null)
                            iconReader.Close();
                        if (fs != null)
                            fs.Close();
                        if (!String.IsNullOrEmpty(temp) && File.Exists(temp))
                            File.Delete(temp);
                    }
                    
                    #endregion
                        
                    break;
                case "LineStyle":
                    if (reader.IsEmptyElement)
                        return;
                    reader.Read(); // WhiteSpace
                    while (!reader.Name.Equals("LineStyle")) {
                        if (reader.Name.Equals("color") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try {
                                style.LineStyle.Color = Hex2Argb(reader.Value); // color n Argb
                            } catch {
                            }
                            reader.Read(); // color
                        }
                        // Width is parsed with the invariant culture; an unparsable value keeps
                        // the width already set, 1 for a new LineStyle.
                        if (reader.Name.Equals("width") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try {
                                style.LineStyle.Width = float.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
                            } catch {
                                // Standardwert angeben
                            }
                            reader.Read(); // width
                        }

                        reader.Read(); // LineStyle
                    }
                    break;
                case "LabelStyle":
                    if (reader.IsEmptyElement)
                        return;
                    reader.Read(); // WhiteSpace
                    while (!reader.Name.Equals("LabelStyle")) {
                        if (reader.Name.Equals("color") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try {
                                style.LabelStyle.Color = Hex2Argb(reader.Value); // color n Argb
                            } catch {
                            }
                            reader.Read(); // color
                        }
                        if (reader.Name.Equals("scale") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try {
                                // Label scale is parsed like icon scale and later multiplies the
                                // default font size of the label.
                                style.LabelStyle.Scale = float.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
                            } catch {
                                // Standardwert angeben
                            }
                            reader.Read(); // scale
                        }

                        reader.Read(); // LabelStyle
                    }
                    break;
                case "PolyStyle":
                    if (reader.IsEmptyElement)
                        return;
                    reader.Read(); // WhiteSpace
                    while (!reader.Name.Equals("PolyStyle")) {
                        if (reader.Name.Equals("color") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            try{
                                style.PolyStyle.Color = Hex2Argb(reader.Value); // color n Argb
                            } catch {
                            }
                            reader.Read(); // color
                        }
                        if (reader.Name.Equals("outline") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            // Only the exact text "1" sets outline; "0", "true" or any other text
                            // clears it.
                            if (reader.Value.Equals("1"))
                                style.PolyStyle.Outline = true;
                            else
                                style.PolyStyle.Outline = false;
                            reader.Read(); // outline
                        }
                        if (reader.Name.Equals("fill") && !reader.IsEmptyElement) {
                            reader.Read(); // WhiteSpace
                            // Fill follows the same rule: only "1" turns it on, any other text
                            // turns it off.
                            if (reader.Value.Equals("1"))
                                style.PolyStyle.Fill = true;
                            else
                                style.PolyStyle.Fill = false;
                            reader.Read(); // fill
                        }
                        reader.Read(); // PolyStyle
                    }
                    break;
            }
        }
        private static byte[] GetIcon(string fileName, string zipName, XmlReader reader) {
            byte[] result = SymbolDescription.CreateDefault().RawImage;
            try {
                bool deleteTemp = false;
                string location = reader.Value;
                string imageFile = string.Empty;
                // WebImage
                if (location.StartsWith("http:")) {
                    System.Net.WebClient WebClient = new System.Net.WebClient();
                    imageFile = Path.GetTempPath() + Path.GetFileName(location);
                    WebClient.DownloadFile(location, imageFile);
                    deleteTemp = true;
                // Root Image
                } else if (!String.IsNullOrEmpty(location) && location.StartsWith("root://")) {
                        if (!string.IsNullOrEmpty(zipName))
                            location = Path.GetPathRoot(zipName) + location.Substring(7);
                        else
                            location = Path.GetPathRoot(fileName) + location.Substring(7);
                        if (File.Exists(location))
                            imageFile = location;
                } else if (!String.IsNullOrEmpty(location) && Path.IsPathRooted(location) && File.Exists(location)) {
                    // Fullpath Image
                    imageFile = location;
                } else if (!String.IsNullOrEmpty(location) && File.Exists(Path.GetDirectoryName(fileName) + location)) {
                    // Relative Image in the same directory
                    imageFile = Path.GetDirectoryName(fileName) + location;
                } else if (!String.IsNullOrEmpty(zipName)) { // Check relative Icons in the zip
                    // For a location starting with "../", the remaining text is split at the first
                    // ".kmz" (compared case-insensitively): the part before it is appended to the
                    // archive's directory and must exist as a file, and the part after it becomes
                    // the entry name to look for. A location without ".kmz" makes Substring throw,
                    // and the outer catch returns an empty array.
                    if (location.StartsWith("../")) {
                        string currentPath = Path.GetDirectoryName(zipName);
                        location = location.Substring(3);

                        int zipLocation = location.ToLower().IndexOf(".kmz");
                        string zipFile = currentPath + location.Substring(0, zipLocation);
                        location = location.Substring(zipLocation + 4);
                        if (!String.IsNullOrEmpty(zipFile) && File.Exists(zipFile)) {
                            using (var zip = ZipFile.Read(zipName)) {
                                foreach (var entry in zip) {
                                    if (entry.FileName.ToLower().Equals(location.ToLower()) &&
                                        IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                                        entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                                        deleteTemp = true;
                                        imageFile = Path.GetTempPath() + entry.FileName;
                                        break;
                                    }
                                }
                                zip.Dispose();
                            }
                        }
                    } else if (!String.IsNullOrEmpty(zipName) && File.Exists(zipName)) { // Direct Image in the zip File
                        // Otherwise the href is compared, ignoring case, with every entry name of
                        // the imported KMZ, and the first match that resolves inside the temp
                        // folder is extracted there.
                        using (var zip = ZipFile.Read(zipName)) {
                            foreach (var entry in zip) {
                                if (entry.FileName.ToLower().Equals(location.ToLower()) &&
                                    IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                                    entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                                    deleteTemp = true;
                                    imageFile = Path.GetTempPath() + entry.FileName;
                                    break;
                                }
                            }
                            zip.Dispose();
                        }
                    }
                }

                // The file is read byte by byte into an array of its full length; if opening or
                // reading fails the default symbol image is used, and a temp copy is deleted
                // either way once the streams are closed.
                if (File.Exists(imageFile)) {
                    FileStream fs = null;
                    BinaryReader imageReader = null;

                    try {
                        fs = new FileStream(imageFile, FileMode.Open);
                        imageReader = new BinaryReader(fs);
                        result = new byte[fs.Length];
                        for (int i = 0; i < fs.Length; i++) {
                            result[i] = imageReader.ReadByte();
                        }
                    } catch {
                        result = SymbolDescription.CreateDefault().RawImage;
                    } finally {
                        if (imageReader != null)
                            imageReader.Close();
                        if (fs != null)
                            fs.Close();
                    }
                    if (deleteTemp)
                        try {File.Delete(imageFile);} catch {}
                }
            } catch {
                result = new byte[0];
            }

            return result;
        }
        /// <summary>
        /// Turns a styleUrl into an offset in the style temp file, or -1 when the style must be
        /// stored inline. "#red" looks up the collected id "red"; "styles.kml#red" loads the style
        /// from that file into style and returns -1; a bare id that was collected returns its
        /// offset. An unknown or empty reference returns -1 and leaves style unchanged.
        /// </summary>
        private long GetStyle(string filename, string styleName, ref Style style, string zipName) {
            long stylePosition = -1;
            
            // InternalStyle
            if (styleName.StartsWith("#")) {
                styleName = styleName.Substring(1);
                if (_Styles.ContainsKey(styleName))
                    stylePosition = _Styles[styleName];
            // ExternalStyle
            } else if (styleName.Contains("#")) {
                GetStyleFromFile(filename, styleName, ref style, zipName);
            // DefaultStyle
            } else if (!String.IsNullOrEmpty(styleName) && _Styles.ContainsKey(styleName)) {
                stylePosition = _Styles[styleName];
            }
            return stylePosition;
        }

        /// <summary>
        /// Returns a StyleObject with the correct KML style.
        /// </summary>
        /// <param name="filename">KML file.</param>
        /// <param name="styleName">StyleURL.</param>
        private void GetStyleFromFile(string filename, string styleName, ref Style style, string zipName) {
            // Splits the reference at its first '#': "styles.kml#red" gives the file part
            // "styles.kml" and the id "red". A reference without '#' makes Substring throw, and
            // the exception propagates to the caller.
            int index = styleName.IndexOf("#");
            string kmlFileName = styleName.Substring(0, index);
            styleName = styleName.Remove(0, index + 1);

            string filenameKml = string.Empty;
            bool delete = false;
            // Get File
            if (kmlFileName.StartsWith("http:")) {
                try {
                    System.Net.WebClient WebClient = new System.Net.WebClient();
                    filenameKml = Path.GetTempFileName();
                    WebClient.DownloadFile(kmlFileName, filenameKml);
                    delete = true;
                } catch {
                    style = new Style();
                    return;
                }
            } else {
                // In ZipFile
                if (!string.IsNullOrEmpty(zipName)) {
                    // Inside a KMZ, a matching archive entry that resolves inside the temp folder
                    // is extracted there and marked for deletion; any archive error also leaves a
                    // default Style.
                    try {
                        using (var zip = ZipFile.Read(zipName)) {
                            foreach (var entry in zip) {
                                if (entry.FileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals((kmlFileName+styleName).ToUpper(System.Globalization.CultureInfo.InvariantCulture)) &&
                                    IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                                    entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                                    filenameKml = Path.GetTempPath() + entry.FileName;
                                    delete = true;
                                    break;
                                }
                            }
                            zip.Dispose();
                        }
                    } catch {
                        style = new Style();
                        return;
                    }
                } else { // In File
                    // Without an archive the path is built by string concatenation from the
                    // importing file's directory and the reference parts; no temp file is created,
                    // so nothing is deleted afterwards.
                    filenameKml = Path.GetDirectoryName(filename) + kmlFileName + styleName;
                }
            }

            // When no file was found, nothing is read and style stays as the caller passed it.
            if (!String.IsNullOrEmpty(filenameKml) && File.Exists(filenameKml)) {
                XmlReader reader = null;
                try {
                    // Get Style
                    reader = XmlReader.Create(filenameKml);
                    while (reader.Read()) {
                        // The first Style the scan meets whose id equals the requested id is read
                        // in full with ReadStyle and ends the scan; icon references in it are
                        // resolved against the importing file and archive, not the style file. If
                        // no id matches, style stays as the caller passed it.
                        if (reader.Name.Equals("Style") && !reader.IsEmptyElement) {
                            string id = reader.GetAttribute("id");
                            if (!String.IsNullOrEmpty(id) && id.Equals(styleName)) {  // Direct ID
                                style = new Style();
                                reader.Read();  // 1 Style          

                                while (!reader.Name.Equals("Style")) {
                                    ReadStyle(filename, zipName, reader, style);
                                    reader.Read();
                               }
                                break;
                            }
                            // Wrong StyleID
                        }
                        // Skip the other ELEMENTS
                        reader.Read();
                    }
                    reader.Close();
                } catch {
                    // Any read error yields a default Style; a downloaded or extracted copy is
                    // deleted in finally, and deletion errors are ignored.
                    style = new Style();
                } finally {
                    if (delete && File.Exists(filenameKml))
                        try {File.Delete(filenameKml);} catch{}
                }
            }
        }

        #endregion

        #region Filter IO

        public ILayer[] Import(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder) {
            // Public entry: throws when the feature is missing, otherwise returns the layers made
            // by ImportLicensed, which is null when the file is not an importable KML or KMZ.
            if (!FeatureManager.SupportsFeature("KMLImport"))
                throw new NotSupportedException();
            return ImportLicensed(backend, project, filename, outerProgress, targetFolder);
        }

        private ILayer[] ImportLicensed(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder) {
            // Validation reads the file first; for a KMZ it already extracts and deletes the KML
            // entry once, and the entry is extracted again below for the actual import.
            if (!File.Exists(filename) || !CanImportLicensed(filename))
                return null;

            string zipName = string.Empty;
            // zipName stays empty for plain KML; for a KMZ it keeps the archive path so icons and
            // style files can be looked up inside it, while filename switches to the extracted KML
            // in the temp folder.
            if (filename.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KMZ")) {
                using (var zip1 = ZipFile.Read(filename)) {
                    foreach (var entry in zip1) {
                        if (entry.FileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".KML") &&
                            IsWithinFolder(Path.GetTempPath(), entry.FileName)) {
                            entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                            zipName = filename;
                            filename = Path.GetTempPath() + entry.FileName;
                            break;
                        }
                    }
                    zip1.Dispose();
                }
            }
            
            #region Global Variables
                // For KMZ input the layer base name comes from the archive, so importing map.kmz
                // names the layers after map rather than after the KML file inside it.
                string layerName = string.Empty; 

                if (!String.IsNullOrEmpty(zipName))
                    layerName = Path.GetFileNameWithoutExtension(zipName);
                else
                    layerName = Path.GetFileNameWithoutExtension(filename);
                
                // Coordinate tuples are separated by spaces and the values inside a tuple by
                // commas.
                char[] separator = {' '};
                char[] innerSeparator = {','};

                // Helpfiles for styles
                string styleTemp = Path.GetTempFileName();
                // The style temp file receives each collected Style as a record; _Styles holds
                // offsets into it, and the object records written later refer to styles by these
                // offsets.
                FileStream fs = File.Create(styleTemp);
                BinaryWriter bw = new BinaryWriter(fs, System.Text.Encoding.UTF8);
                int numberOfPlacemarks;
                // Used as a set of element names that are counted and imported as placemarks; its
                // bool values are not read.
                Dictionary<string, bool> placemarkChilds = new Dictionary<string, bool>();
                // Order matters: the placemark element names must be known before CollectStyles
                // can count and skip placemarks, and CollectStyles must create _Styles before
                // CollectStyleMaps, which returns at once while it is null.
                CollectPlacemarkChilds(filename, zipName, placemarkChilds);
                CollectStyles(filename, zipName, bw, fs, out numberOfPlacemarks, placemarkChilds);
                CollectStyleMaps(filename, zipName, bw, fs, styleTemp);
                // Closing the writer and stream releases the style file, which LoadStyleFromTemp
                // opens again with FileMode.Open for each styled object.
                bw.Close();
                fs.Close();

                Progress pAnalyze;
                // The analysis progress runs from 0 to the placemark count found by CollectStyles,
                // on its own or nested under the caller's progress.
                if (outerProgress == null)
                    pAnalyze = new Progress("Progress_AnalyzeTemplate", 0, numberOfPlacemarks);
                else
                    pAnalyze = outerProgress.CreateChild("Progress_AnalyzeTemplate", 0, numberOfPlacemarks);
            #endregion
            #region Import objects
                pAnalyze.SetFormatArgs(layerName);
                // IsLast is false because a second progress phase, the layer creation, follows
                // this one.
                pAnalyze.IsLast = false;
                EventProgressParam pp = backend.CreateProgress(pAnalyze);
                pp.FireStart();
                // The object temp file receives one record per point, line or polygon object; the
                // three file-position lists hold each record's offset, indexed by the object's
                // running number within its kind.
                string objectTemp = Path.GetTempFileName();

                FileStream objectFileStream = File.Create(objectTemp);
                BinaryWriter geodataWriter = new BinaryWriter(objectFileStream, System.Text.Encoding.UTF8);

                // One description per object and kind, holding its running number, bounding box
                // and Hilbert code; the layer-creation methods sort these and build the geo index
                // from them.
                List<ImportObjectDescription> pointHilbertCodes = new List<ImportObjectDescription>();
                List<ImportObjectDescription> lineHilbertCodes = new List<ImportObjectDescription>();
                List<ImportObjectDescription> polygonHilbertCodes = new List<ImportObjectDescription>();

                List<long> pointFilePositions = new List<long>();
                List<long> lineFilePositions = new List<long>();
                List<long> polygonFilePositions = new List<long>();

                // Geodata size estimates for AllocationHint, each starting at _MAX_COLUMN_LENGTH
                // and grown by the matching write-to-temp method for every object.
                long pointGeoBlockSize = _MAX_COLUMN_LENGTH;
                long lineGeoBlockSize = _MAX_COLUMN_LENGTH;
                long polyGeoBlockSize = _MAX_COLUMN_LENGTH;

                // Running numbers per kind become ObjectIndex values, which index the matching
                // file-position list.
                int currentPointNumber = 0;
                int currentLineNumber = 0;
                int currentPolygonNumber = 0;

                // The longest name per kind sets the ID column length, capped at
                // _MAX_COLUMN_LENGTH.
                int maxPointNameLength = 0;
                int maxLineNameLength = 0;
                int maxPolygonNameLength = 0;

                XmlReader reader = null;
                try {
                    reader = XmlReader.Create(filename);
                    // MoveToContent positions the reader on the root element, so the loop starts
                    // from its first child.
                    reader.MoveToContent(); // go to root node
                    int currentCount = 0;
                    while (reader.Read()) {
                        // Get element name and switch on it.
                        if (!placemarkChilds.ContainsKey(reader.Name)) continue;
                        currentCount++;
                        // Progress steps once per placemark start tag, matching the count from
                        // CollectStyles; a cancel throws and is caught below.
                        pp.FireStep(currentCount);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        // An empty placemark has been counted for progress but has no content to
                        // import.
                        if (reader.IsEmptyElement) continue;
                        reader.Read(); // Read XmlTextReader.ElementType

                        // Per-placemark style state: style starts at the defaults and
                        // stylePosition at -1, meaning inline. Each styleUrl or normal StyleMap
                        // pair overwrites both; an inline Style changes style, which is only
                        // written out when stylePosition is still -1.
                        Style style = new Style();
                        long stylePosition = -1;
                        string name = string.Empty;
                        string coordinates = string.Empty;
                        // Save Name = name
                        // Save CurrentStyle = use latest style
                        // Save CreatedStyleObject = create a new styleobject, use it and discard it
                        // Save StyleObject to temp file = create a new style object, write it in the temp file and discard it
                        // Read to the ending
                        List<Point> pointParts = new List<Point>();
                        // Geometries are gathered per kind over the whole placemark, so a
                        // MultiGeometry with two points and a polygon yields two point objects and
                        // one polygon object.
                        List<Point[]> lineParts = new List<Point[]>();
                        List<Point[][]> polyParts = new List<Point[][]>();
                        // The body is read until the next node with a placemark name, which is
                        // this placemark's closing tag.
                        while (!placemarkChilds.ContainsKey(reader.Name)) {
                            switch (reader.Name) {
                                case "name":
                                    if (reader.IsEmptyElement)
                                        break;
                                    reader.Read(); // WhiteSpace
                                    name = reader.Value;
                                    reader.Read(); // name
                                    break;
                                case "styleUrl":
                                    if (reader.IsEmptyElement)
                                        break;
                                    reader.Read(); // WhiteSpace
                                    
                                    string styleName = reader.Value; // WhiteSpace
                                    // GetStyle returns an offset for collected ids and -1
                                    // otherwise; for an external "file.kml#id" reference it also
                                    // fills style.
                                    stylePosition = GetStyle(filename, styleName, ref style, zipName);
                                    
                                    reader.Read(); // styleUrl
                                    break;
                                case "StyleMap":
                                    if (reader.IsEmptyElement)
                                        break;
                                    reader.Read();  // 1 StyleMap          
                                    // An inline StyleMap is handled like one in CollectStyleMaps,
                                    // but no id is registered: the normal pair's style and offset
                                    // replace the placemark's, and other pairs are ignored.
                                    while (!reader.Name.Equals("StyleMap")) {
                                        if (reader.Name.Equals("Pair") && !reader.IsEmptyElement) {
                                            bool normal = false;
                                            Style styleTemp1 = new Style();
                                            long stylePosition1 = -1;

                                            reader.Read();  // 1 Pair          
                                            while (!reader.Name.Equals("Pair")) {
                                                switch(reader.Name) {
                                                    case "key":
                                                        // Has to be read
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        reader.Read(); // WhiteSpace
                                                        if (reader.Value.Equals("normal"))
                                                            normal = true;
                                                        reader.Read();
                                                        break;
                                                    case "Style":
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        reader.Read(); // WhiteSpace
                                                        // An inline Style inside a pair is read child by
                                                        // child until its closing tag, the same way as a
                                                        // Document-level Style.
                                                        while (!reader.Name.Equals("Style")) {
                                                            ReadStyle(filename, zipName, reader, styleTemp1);
                                                            reader.Read();
                                                        }
                                                        break;
                                                    case "styleUrl":
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        reader.Read(); // WhiteSpace
                                                        stylePosition1 = GetStyle(filename, reader.Value, ref styleTemp1, zipName);
                                                        reader.Read(); // styleUrl
                                                        break;
                                                }
                                                reader.Read();
                                            }
                                            // Highlight StyleMaps ignored
                                            if (normal) {
                                                style = styleTemp1;
                                                stylePosition = stylePosition1;
                                            }
                                        }
                                        reader.Read(); // 1 StyleMap
                                    }                                   
                                    break;
                                case "Style":
                                    if (reader.IsEmptyElement)
                                        break;
                                    reader.Read();
                                    // The placemark's own Style changes style in place; it only
                                    // reaches the output when no styleUrl or StyleMap offset was
                                    // found.
                                    while (!reader.Name.Equals("Style")) {
                                        ReadStyle(filename, zipName, reader, style);
                                        reader.Read();
                                    }
                                    break;
                                case "Point":
                                    if (reader.IsEmptyElement)
                                        break;
                                    Point point = default(Point);
                                    bool isPoint = false;
                                    reader.Read();  // 1 Point          
                                    while (!reader.Name.Equals("Point")) {
                                        if (reader.Name.Equals("coordinates") && !reader.IsEmptyElement) {
                                            reader.Read(); // WhiteSpace
                                            // Point coordinates are split at commas only:
                                            // "8.5,47.3,0" gives x 8.5 and y 47.3, and the
                                            // altitude is ignored. A Point listing several tuples
                                            // keeps the first two numbers.
                                            coordinates = reader.Value.Trim();
                                            coordinates = coordinates.Replace("\n", " ");
                                            coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                            string[] coordinateList = coordinates.Split(innerSeparator);
                                            double x, y;
                                            double.TryParse(coordinateList[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                            // Out-of-range values raise FormatException, which the
                                            // generic catch below turns into the end of reading:
                                            // objects from earlier placemarks are still imported,
                                            // this and later ones are not. A value that fails to
                                            // parse becomes 0 and passes the check.
                                            if (x < -180.0 || x > 180.0) {
                                                throw new FormatException("Err_NoGeoCoordinates");
                                            }
                                            double.TryParse(coordinateList[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                            if (y < -90.0 || y > 90.0) {
                                                throw new FormatException("Err_NoGeoCoordinates");
                                            }
                                            // Degrees are scaled to integer micro-degrees with
                                            // rounding: 8.5 becomes 8500000 and 47.3 becomes
                                            // 47300000. After the range check the results stay
                                            // within ±180000000, well inside int.
                                            point = new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6));
                                            isPoint = true;
                                            reader.Read(); // coordinates
                                        }
                                        reader.Read(); // MultiGeometry, coordinates, <kml:Point>, Whitespace
                                    }
                                    // A Point element without coordinates adds nothing to
                                    // pointParts.
                                    if (isPoint)
                                        pointParts.Add(point);
                                    break;
                                case "LineString":
                                    if (reader.IsEmptyElement)
                                        break;
                                    Point[] linestring = null;
                                    reader.Read();  // 1 LineString          
                                    while (!reader.Name.Equals("LineString")) {
                                        if (reader.Name.Equals("coordinates") && !reader.IsEmptyElement) {
                                            reader.Read(); // WhiteSpace
                                            coordinates = reader.Value.Trim();
                                            coordinates = coordinates.Replace("\n", " ");
                                            coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                            // LineString coordinates are space-separated tuples:
                                            // "1,2,0 3,4,0" gives two points, (1000000, 2000000)
                                            // and (3000000, 4000000). No range check is applied
                                            // here, and a tuple without a comma makes walueairs[1]
                                            // throw, which ends reading as described for points.
                                            string[] coordinateList = coordinates.Split(separator);
                                            linestring = new Point[coordinateList.Length];
                                            for (int i = 0; i < coordinateList.Length; i++) {
                                                string[] walueairs = coordinateList[i].Split(innerSeparator);
                                                double x, y;
                                                double.TryParse(walueairs[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                                double.TryParse(walueairs[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);

                                                linestring[i] = new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6));
                                            }
                                            reader.Read(); // coordinates
                                        }
                                        reader.Read(); // MultiGeometry, coordinates, <kml:LineString>, Whitespace
                                    }
                                    // Each LineString becomes one part of the placemark's line
                                    // object.
                                    if (linestring != null)
                                        lineParts.Add(linestring);
                                    break;
                                case "gx:Track":
                                    if (reader.IsEmptyElement)
                                        break;
                                    List<Point> track = new List<Point>();
                                    reader.Read();  // 1 gx:Track
                                    while (!reader.Name.Equals("gx:Track")) {
                                        if (reader.Name.Equals("gx:coord") && !reader.IsEmptyElement) {
                                            reader.Read(); // WhiteSpace
                                            coordinates = reader.Value.Trim();
                                            coordinates = coordinates.Replace("\n", " ");
                                            coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                            // gx:coord holds "lon lat alt" separated by spaces,
                                            // one point per element: "8.5 47.3 400" gives
                                            // (8500000, 47300000).
                                            string[] coordinateList = coordinates.Split(separator);
                                            double x, y;
                                            double.TryParse(coordinateList[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                            double.TryParse(coordinateList[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                            track.Add(new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6)));
                                            reader.Read(); // gx:coord
                                        }
                                        reader.Read(); // MultiGeometry, gx:coord, <kml:gx:Track>, Whitespace
                                    }
                                    // A track without any gx:coord adds nothing, so no empty part
                                    // reaches the line object.
                                    if (track.Count > 0)
                                        lineParts.Add(track.ToArray());
                                   break;
                                case "gx:MultiTrack":
                                    List<Point[]> multiTrackList = new List<Point[]>();
                                    // connectTracks starts false, so tracks stay separate parts
                                    // unless a gx:interpolate with a value other than "0" appears;
                                    // its position among the tracks does not matter because the
                                    // decision is made after the loop.
                                    bool connectTracks = false; // exist Track blocks
                                    if (reader.IsEmptyElement)
                                        break;
                                    reader.Read();  // 1 gx:MultiTrack
                                    while (!reader.Name.Equals("gx:MultiTrack")) {
                                        switch (reader.Name) {
                                            case "gx:Track":
                                                // Nested tracks are read the same way as a
                                                // stand-alone gx:Track.
                                                reader.Read();  // 1 gx:Track
                                                List<Point> track3 = new List<Point>();
                                                while (!reader.Name.Equals("gx:Track")) {
                                                    if (reader.Name.Equals("gx:coord") && !reader.IsEmptyElement) {
                                                        reader.Read(); // WhiteSpace
                                                        coordinates = reader.Value.Trim();
                                                        coordinates = coordinates.Replace("\n", " ");
                                                        coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                                        string[] coordinateList = coordinates.Split(separator);
                                                        double x, y;
                                                        double.TryParse(coordinateList[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                                        double.TryParse(coordinateList[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                                        track3.Add(new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6)));
                                                        reader.Read(); // gx:coord
                                                    }
                                                    reader.Read(); // MultiGeometry, gx:coord, <kml:gx:Track>, Whitespace
                                                }
                                                if (track3.Count > 0)
                                                    multiTrackList.Add(track3.ToArray());
                                               break;
                                            case "gx:interpolate":
                                                if (reader.IsEmptyElement)
                                                    break;
                                                reader.Read(); // Value
                                                if (reader.Value.Equals("0"))
                                                    connectTracks = false;
                                                else
                                                    connectTracks = true;
                                                reader.Read();
                                               break;
                                        }
                                        reader.Read();
                                    }
                                    if (multiTrackList.Count <= 0)
                                        break;
                                    // Interpolated tracks are joined end to end into one part.
                                    // Example: tracks of 3 and 2 points give one part of 5 points
                                    // instead of two parts.
                                    if (connectTracks) {
                                        List<Point> track4 = new List<Point>();
                                        foreach (Point[] list in multiTrackList) {
                                            for (int i = 0; i < list.Length; i++) {
                                                track4.Add(list[i]);
                                            }
                                        }
                                        lineParts.Add(track4.ToArray());
                                    } else {
                                        foreach (Point[] list in multiTrackList) {
                                            lineParts.Add(list);
                                        }
                                    }
                                   break;
                                case "LinearRing":
                                    if (reader.IsEmptyElement)
                                        break;
                                    // A stand-alone LinearRing becomes its own one-ring entry in
                                    // polyParts.
                                    Point[][] parts1 = null;
                                    reader.Read();  // 1 LinearRing
                                    while (!reader.Name.Equals("LinearRing")) {
                                        if (reader.Name.Equals("coordinates") && !reader.IsEmptyElement) {
                                            reader.Read(); // WhiteSpace
                                            coordinates = reader.Value.Trim();
                                            coordinates = coordinates.Replace("\n", " ");
                                            coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                            string[] coordinateList = coordinates.Split(separator);
                                            parts1 = new Point[1][];
                                            parts1[0] = new Point[coordinateList.Length];
                                            for (int i = 0; i < coordinateList.Length; i++) {
                                                string[] walueairs = coordinateList[i].Split(innerSeparator);
                                                double x, y;
                                                double.TryParse(walueairs[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                                double.TryParse(walueairs[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                                parts1[0][i] = new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6));
                                            }
                                            reader.Read(); // coordinates
                                        }
                                        reader.Read(); // LinearRing
                                    }
                                    if (parts1  != null)
                                        polyParts.Add(parts1);
                                    break;
                                case "Polygon":
                                    if (reader.IsEmptyElement)
                                        break;
                                    List <Point[]> multiparts1 = new List<Point[]>();
                                    reader.Read();  // 1 Polygon          
                                    while (!reader.Name.Equals("Polygon")) {
                                        // Outer rings are inserted at the front and inner rings
                                        // appended, so the ring list starts with the outer
                                        // boundary. Example: outer O, then inner I1 and I2, gives
                                        // [O, I1, I2].
                                        if (reader.Name.Equals("outerBoundaryIs") && !reader.IsEmptyElement) {
                                            reader.Read();  // 1 outerBoundaryIs          
                                            while (!reader.Name.Equals("outerBoundaryIs")) {
                                                if (reader.Name.Equals("LinearRing") && !reader.IsEmptyElement) {
                                                    reader.Read();  // 1 LinearRing          
                                                    while (!reader.Name.Equals("LinearRing")) {
                                                        if (reader.Name.Equals("coordinates") && !reader.IsEmptyElement) {
                                                            reader.Read(); // WhiteSpace
                                                            coordinates = reader.Value.Trim();
                                                            coordinates = coordinates.Replace("\n", " ");
                                                            coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                                            string[] coordinateList = coordinates.Split(separator);
                                                            Point[] polyPart = new Point[coordinateList.Length];
                                                            for (int i = 0; i < coordinateList.Length; i++) {
                                                                string[] walueairs = coordinateList[i].Split(innerSeparator);
                                                                double x, y;
                                                                double.TryParse(walueairs[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                                                double.TryParse(walueairs[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                                                polyPart[i] = new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6));
                                                            }
                                                            multiparts1.Insert(0, polyPart); // Insert on position 0 for a corrct polygons with holes
                                                            reader.Read(); // coordinates
                                                        }
                                                        reader.Read(); // Outerboundary
                                                    }
                                                }
                                                reader.Read(); // Polygon
                                            }
                                        }
                                        if (reader.Name.Equals("innerBoundaryIs") && !reader.IsEmptyElement) {
                                            reader.Read();  // 1 innerBoundaryIs          
                                            while (!reader.Name.Equals("innerBoundaryIs")) {
                                                if (reader.Name.Equals("LinearRing") && !reader.IsEmptyElement) {
                                                    reader.Read();  // 1 LinearRing          
                                                    while (!reader.Name.Equals("LinearRing")) {
                                                        if (reader.Name.Equals("coordinates") && !reader.IsEmptyElement) {
                                                            reader.Read(); // WhiteSpace
                                                            coordinates = reader.Value.Trim();
                                                            coordinates = coordinates.Replace("\n", " ");
                                                            coordinates = System.Text.RegularExpressions.Regex.Replace(coordinates, @"[ ]+", " ");
                                                            string[] coordinateList = coordinates.Split(separator);
                                                            Point[] polyPart = new Point[coordinateList.Length];
                                                            for (int i = 0; i < coordinateList.Length; i++) {
                                                                string[] walueairs = coordinateList[i].Split(innerSeparator);
                                                                double x, y;
                                                                double.TryParse(walueairs[0], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                                                double.TryParse(walueairs[1], System.Globalization.NumberStyles.Any,  System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                                                polyPart[i] = new Point((int)Math.Round(x * 1E6), (int)Math.Round(y * 1E6));
                                                            }
                                                            multiparts1.Insert(multiparts1.Count, polyPart); // Insert on last position for a corrct polygons with holes
                                                            reader.Read(); // coordinates
                                                        }
                                                        reader.Read(); // Innerboundary
                                                    }
                                                }
                                                reader.Read(); // Polygon
                                            }
                                        }
                                        reader.Read(); // Document
                                    }
                                    // The ring list is copied into an array; a Polygon from which
                                    // no ring was read adds nothing.
                                    Point[][] parts2 = new Point[multiparts1.Count][];
                                    for (int i = 0; i < multiparts1.Count; i++) {
                                        parts2[i] = multiparts1[i];
                                    }
                                    if (parts2.GetLength(0) > 0)
                                        polyParts.Add(parts2);
                                   break;
                            }
                            // Moves to the next child of the placemark; the branches above leave
                            // the reader on their own closing tags.
                            reader.Read();
                        }

                        #region WriteRGP
                            #region Point Parts
                            // Each point becomes a separate object sharing the placemark's name
                            // and style; from the second point on the name gets its index as
                            // suffix, so three points named Shop become "Shop", "Shop (1)" and
                            // "Shop (2)".
                            if (pointParts.Count > 0) {
                                KmlPoint kmlPoint = new KmlPoint();
                                kmlPoint.Style = style;
                                for (int i = 0; i < pointParts.Count; i++) {
                                    kmlPoint.Point = pointParts[i];
                                    if (i > 0)
                                        kmlPoint.Name = name + " (" + (Convert.ToString(i)) + ")";
                                    else
                                        kmlPoint.Name = name;
                                    if (kmlPoint.Name.Length > maxPointNameLength)
                                        maxPointNameLength = kmlPoint.Name.Length;
                                    // Save Filepointer to the RGP for this WriteRGP
                                    pointFilePositions.Add(objectFileStream.Position);
                                    // First write RGP, to local variables, get bounding box and real hilbert values
                                    WritePointToTemp(geodataWriter, ref pointGeoBlockSize, kmlPoint, stylePosition);
                                    // update bounding box
                                    ImportObjectDescription pointHilbertCode = new ImportObjectDescription();
                                    // Points get a box of zero size at their location. BackWest
                                    // and BackEast hold the longitude on a 0 to 360 degree scale
                                    // in micro-degrees: a point at -10 degrees (-10000000) gets
                                    // 350000000 by adding 360000 * 1000.
                                    pointHilbertCode.ObjectIndex = currentPointNumber;
                                    currentPointNumber++;
                                    BoundingBox bb = new BoundingBox();
                                    bb.West = kmlPoint.Point.X;
                                    bb.South = kmlPoint.Point.Y;
                                    bb.East = bb.West;
                                    bb.North = bb.South;
                                    bb.BackWest = bb.West;
                                    if (bb.BackWest < 0)
                                        bb.BackWest = bb.BackWest + 360000 * 1000;
                                    bb.BackEast = bb.BackWest;
                                    pointHilbertCode.BoundingBox = bb;
                                    // The Hilbert code of the box center is stored with the object
                                    // for the later sort and the geo index.
                                    pointHilbertCode.HilbertCode = GeometryTools.CalcHilbertCode(pointHilbertCode.BoundingBox.Center);
                                    pointHilbertCodes.Add(pointHilbertCode);
                                }
                            }
                            #endregion

                            #region Line Parts
                            // All line parts of the placemark become one multi-part line object
                            // with a single name and style.
                            if (lineParts.Count > 0) {
                                // save Multiline to RGX
                                Point[][] lines = new Point[lineParts.Count][];
                                for (int i = 0; i < lineParts.Count; i++) {
                                    lines[i] = lineParts[i];
                                }
                                KmlLine kmlLine = new KmlLine();
                                kmlLine.Line = lines;
                                kmlLine.Name = name;
                                kmlLine.Style = style;
                                if (kmlLine.Name.Length > maxLineNameLength)
                                    maxLineNameLength = kmlLine.Name.Length;
                                // Save Filepointer to the RGP for this WriteRGP
                                lineFilePositions.Add(objectFileStream.Position);
                                // First write RGP, to local variables, get bounding box and real hilbert values
                                WriteLineToTemp(geodataWriter, kmlLine, ref lineGeoBlockSize, stylePosition);
                                // First create correct bouding box from kmlline (without the real file offset)
                                // update bounding box
                                RememberLineHilbertCodes(ref currentLineNumber, ref kmlLine, ref lineHilbertCodes);
                            }
                            #endregion

                            #region Poly Parts
                            // The ring groups are flattened into one ring list for a single region
                            // object. Example: a Polygon with [O, I1] and a LinearRing [R] give
                            // [O, I1, R].
                            if (polyParts.Count > 0) {
                                int numberOfListParts = 0;
                                // numberOfListParts is the total ring count over all groups and
                                // sizes the flat array.
                                foreach (Point[][] polypart in polyParts) {
                                    numberOfListParts = numberOfListParts + (polypart.GetLength(0));
                                }
                                Point[][] polyTemp1 = new Point[numberOfListParts][];
                                int counterPoly = 0;
                                foreach (Point[][] polypart in polyParts) {
                                    for (int j = 0; j < polypart.GetLength(0); j++) {
                                        polyTemp1[counterPoly] = polypart[j];
                                        counterPoly++;
                                    }
                                }
                                KmlPolygon kmlPolygon = new KmlPolygon();
                                kmlPolygon.Name = name;
                                kmlPolygon.Style = style;
                                kmlPolygon.Polygon = polyTemp1;
                                if (kmlPolygon.Name.Length > maxPolygonNameLength)
                                    maxPolygonNameLength = kmlPolygon.Name.Length;
                                // Save Filepointer to the RGP for this WriteRGP
                                polygonFilePositions.Add(objectFileStream.Position);
                                // First write RGP, to local variables, get  bounding box and real hilbert values
                                WritePolygonToTemp(geodataWriter, kmlPolygon, ref polyGeoBlockSize, stylePosition);
                                // First create correct bouding box from kmlline (without the real file offset)
                                // update bounding box
                                RememberPolygonHilbertCodes(ref currentPolygonNumber, ref kmlPolygon, ref polygonHilbertCodes);
                            }
                            #endregion
                        #endregion
                    }
                } catch (TransactionCancelledException) {
                    // A cancel imports nothing, as one while the layers are created does
                    pointHilbertCodes.Clear();
                    lineHilbertCodes.Clear();
                    polygonHilbertCodes.Clear();
                } catch {
                    // Import what has been read so far
                } finally {
                    // The object temp file is closed in every case so the layer-creation methods
                    // can open it again for reading.
                    if (geodataWriter != null)
                        geodataWriter.Close();
                    if (objectFileStream != null)
                        objectFileStream.Close();
                    if (reader != null)
                        reader.Close();
                }

                // The analysis progress is reset and a second one, sized to the total object
                // count, drives layer creation; currentObjectNumber carries across the three
                // layers so the bar runs once from 0 to that total.
                pp.FireReset();
                // Create progress
                int maxValue = pointHilbertCodes.Count + lineHilbertCodes.Count + polygonHilbertCodes.Count;
                Progress pImport;
                if (outerProgress == null)
                    pImport = new Progress("Progress_Import", 0, maxValue);
                else
                    pImport = outerProgress.CreateChild("Progress_Import", 0, maxValue);
                pImport.SetFormatArgs(layerName);
                pp = backend.CreateProgress(pImport);
                pp.FireStart();
                int currentObjectNumber = 0;
            #endregion
            // Stays empty if layer creation fails, so the method then returns an empty array; null
            // is only returned for files rejected at the start.
            List<ILayer> layers = new List<ILayer>();
            ILayer pointLayer = null;
            ILayer lineLayer = null;
            ILayer polygonLayer = null;
            try {
                // Layers are created in the order point, line, region; each method commits its own
                // transaction and, on failure, deletes its layer and rethrows into the catch
                // below.
                if (pointHilbertCodes.Count > 0)
                    pointLayer = CreatePointLayer(pointHilbertCodes, objectTemp, styleTemp, pointFilePositions, pointGeoBlockSize, project, targetFolder, layerName, null, pp, ref currentObjectNumber, maxPointNameLength);

                if (lineHilbertCodes.Count > 0)
                    lineLayer = CreateLineLayer(lineHilbertCodes, objectTemp, styleTemp, lineFilePositions, lineGeoBlockSize, project, targetFolder, layerName, null, pp, ref currentObjectNumber, maxLineNameLength);

                if (polygonHilbertCodes.Count > 0) 
                    polygonLayer = CreatePolygonLayer(polygonHilbertCodes, objectTemp, styleTemp, polygonFilePositions, polyGeoBlockSize, project, targetFolder, layerName, null, pp, ref currentObjectNumber, maxPolygonNameLength);

                if (pointLayer != null) {
                    pointLayer.Save();
                    layers.Add(pointLayer);
                }
                if (lineLayer != null) {
                    lineLayer.Save();
                    layers.Add(lineLayer);
                }
                if (polygonLayer != null) {
                    polygonLayer.Save();
                    layers.Add(polygonLayer);
                }
            } catch {
                // Layers are only returned when all of them could be created
            } finally {
                // Close result
                pp.Progress.IsLast = true;
                pp.FireReset();
            }
            #region Delete temp files
                // The object and style temp files are removed here; deletion errors are ignored so
                // the result is still returned.
                try {
                    if (objectTemp != null && File.Exists(objectTemp))
                        File.Delete(objectTemp);
                    if (styleTemp != null && File.Exists(styleTemp))
                        File.Delete(styleTemp);
                } catch {
                }
            #endregion
            return layers.ToArray();
        }
        #endregion
        #region HelperForProgress
        /// <summary>
        /// Builds the set of element names treated as placemarks: "Placemark" itself, added before
        /// reading, plus the name of each Schema whose parent attribute is "Placemark", so
        /// documents using such schema-derived elements are counted and imported too. A duplicate
        /// name makes Add throw, which ends the scan through the catch and keeps the names found so
        /// far.
        /// </summary>
        private void CollectPlacemarkChilds(string fileName, string zipname, Dictionary<string, bool> placemarkChilds) {
            if (!File.Exists(fileName) || !CanImportLicensed(fileName))
                return;
            placemarkChilds.Add("Placemark", true);

            // Create an XML reader for this file.
            XmlReader reader = XmlReader.Create(fileName);
            try {
                while (reader.Read()) {
                    if (reader.Name.Equals("Schema")) {
                        if (reader.IsEmptyElement)
                            continue;
                        string parent = reader.GetAttribute("parent");
                        if (!string.IsNullOrEmpty(parent) && parent.Equals("Placemark")) {
                            string name = reader.GetAttribute("name");
                            if (!string.IsNullOrEmpty(name))
                                placemarkChilds.Add(name, true);
                        }
                        // After a Schema start tag the reader skips to the next node named Schema,
                        // its closing tag, so the schema's fields are not examined.
                        reader.Read(); // Document
                        // Skip to the end of the Schema
                        while (!reader.EOF && !reader.Name.Equals("Schema")) {
                            reader.Read();
                        }
                    }
                }
            } catch {
                // Malformed files end the collection
            } finally {
                if (reader != null)
                    reader.Close();
            }
        }
        /// <summary>
        /// Point record layout: name (length-prefixed UTF-8 string), X, Y, then a flag. With the
        /// flag true an Int64 offset into the style temp file follows; otherwise the label color
        /// (A, R, G, B bytes), label scale, icon color, icon scale, icon length and icon bytes
        /// follow. CreatePointLayer reads the fields back in exactly this order.
        /// </summary>
        private static unsafe void WritePointToTemp(BinaryWriter bw, ref long pointGeoBlockSize, KmlPoint kmlPoint, long filePosition) {
            bw.Write(kmlPoint.Name);
            bw.Write(kmlPoint.Point.X);
            bw.Write(kmlPoint.Point.Y);
            if (filePosition > -1) {
                bw.Write(true);
                bw.Write(filePosition);
            } else {
                bw.Write(false);
                bw.Write(kmlPoint.Style.LabelStyle.Color.A);
                bw.Write(kmlPoint.Style.LabelStyle.Color.R);
                bw.Write(kmlPoint.Style.LabelStyle.Color.G);
                bw.Write(kmlPoint.Style.LabelStyle.Color.B);
                bw.Write(kmlPoint.Style.LabelStyle.Scale);
                bw.Write(kmlPoint.Style.IconStyle.Color.A);
                bw.Write(kmlPoint.Style.IconStyle.Color.R);
                bw.Write(kmlPoint.Style.IconStyle.Color.G);
                bw.Write(kmlPoint.Style.IconStyle.Color.B);
                bw.Write(kmlPoint.Style.IconStyle.Scale);
                bw.Write(kmlPoint.Style.IconStyle.Icon.Length);
                for (int i = 0; i < kmlPoint.Style.IconStyle.Icon.Length; i++) {
                    bw.Write(kmlPoint.Style.IconStyle.Icon[i]);
                }
            }

            // Adds a header plus 8 bytes for the two coordinates to the estimate, the same size
            // ImportPoint writes for a point.
            pointGeoBlockSize = pointGeoBlockSize + sizeof(RGX_GeoObjectHeader) + 8;
        }
        /// <summary>
        /// Records the line's running number, a box merged over all its parts and the Hilbert code
        /// of the box center. The back coordinates are set to 0 and 360000 * 1000 before the other
        /// parts are merged in.
        /// </summary>
        private static void RememberLineHilbertCodes(ref int lineCounter, ref KmlLine kmlLine, ref List<ImportObjectDescription> lineHilbertCodes) {
            ImportObjectDescription lineHilbertCode = new ImportObjectDescription();
            lineHilbertCode.ObjectIndex = lineCounter;
            lineCounter++;
            BoundingBox lineBB = new BoundingBox(kmlLine.Line[0]);
            lineBB.BackWest = 0;
            lineBB.BackEast = 360000 * 1000;
            for (int i = 1; i < kmlLine.Line.GetLength(0); i++) {
                BoundingBox kmlLineBB = new BoundingBox(kmlLine.Line[i]);
                lineBB.Merge(kmlLineBB);
            }
            lineHilbertCode.BoundingBox = lineBB;
            lineHilbertCode.HilbertCode = GeometryTools.CalcHilbertCode(lineHilbertCode.BoundingBox.Center);
            lineHilbertCodes.Add(lineHilbertCode);
        }
        /// <summary>
        /// Same as for lines, except that the box is grown point by point over every ring instead
        /// of merging part boxes; the back coordinates are set to 0 and 360000 * 1000 first.
        /// </summary>
        private static void RememberPolygonHilbertCodes(ref int polygonCounter, ref KmlPolygon kmlPolygon, ref List<ImportObjectDescription> polygonHilbertCodes) {
            ImportObjectDescription polyHilbertCode = new ImportObjectDescription();
            polyHilbertCode.ObjectIndex = polygonCounter;
            polygonCounter++;
            BoundingBox polygonBB = new BoundingBox();
            polygonBB.BackWest = 0;
            polygonBB.BackEast = 360000 * 1000;
            for (int i = 0; i < kmlPolygon.Polygon.GetLength(0); i++) {
                for (int j = 0; j < kmlPolygon.Polygon[i].Length; j++) {
                    polygonBB.Extend(kmlPolygon.Polygon[i][j]);
                }
            }
            polyHilbertCode.BoundingBox = polygonBB;
            polyHilbertCode.HilbertCode = GeometryTools.CalcHilbertCode(polyHilbertCode.BoundingBox.Center);
            polygonHilbertCodes.Add(polyHilbertCode);
        }

        /// <summary>
        /// Style record layout: line width, line color, polygon fill and outline flags, polygon
        /// color, label color and scale, icon color and scale, icon length and icon bytes; each
        /// color is four bytes A, R, G, B. LoadStyleFromTemp must read the same fields in the same
        /// order, because records carry no field tags and are found only by their start offset.
        /// </summary>
        private static void WriteStyleToTemp(BinaryWriter bw, Style style) {
            bw.Write(style.LineStyle.Width);
            bw.Write(style.LineStyle.Color.A);
            bw.Write(style.LineStyle.Color.R);
            bw.Write(style.LineStyle.Color.G);
            bw.Write(style.LineStyle.Color.B);
            bw.Write(style.PolyStyle.Fill);
            bw.Write(style.PolyStyle.Outline);
            bw.Write(style.PolyStyle.Color.A);
            bw.Write(style.PolyStyle.Color.R);
            bw.Write(style.PolyStyle.Color.G);
            bw.Write(style.PolyStyle.Color.B);
            bw.Write(style.LabelStyle.Color.A);
            bw.Write(style.LabelStyle.Color.R);
            bw.Write(style.LabelStyle.Color.G);
            bw.Write(style.LabelStyle.Color.B);
            bw.Write(style.LabelStyle.Scale);
            bw.Write(style.IconStyle.Color.A);
            bw.Write(style.IconStyle.Color.R);
            bw.Write(style.IconStyle.Color.G);
            bw.Write(style.IconStyle.Color.B);
            bw.Write(style.IconStyle.Scale);
            bw.Write(style.IconStyle.Icon.Length);
            for (int i = 0; i < style.IconStyle.Icon.Length; i++) {
                bw.Write(style.IconStyle.Icon[i]);
            }
        }

        /// <summary>
        /// Opens the style temp file on every call, seeks to a record start taken from _Styles and
        /// reads one record in WriteStyleToTemp order. Any failure, such as a missing file or a
        /// truncated record, yields a default Style instead of an exception.
        /// </summary>
        private static Style LoadStyleFromTemp(string temp, long position) {
            Style result = new Style();
            FileStream fs = null;
            BinaryReader br = null;
            try {
                fs = new FileStream(temp, FileMode.Open);
                br = new BinaryReader(fs);
                fs.Seek(position, SeekOrigin.Begin);
                result.LineStyle.Width = br.ReadSingle();

                int r; int g; int b; int a;
                a = br.ReadByte();
                r = br.ReadByte();
                g = br.ReadByte();
                b = br.ReadByte();
                result.LineStyle.Color = Color.FromArgb(a, r, g, b);
                result.PolyStyle.Fill = br.ReadBoolean();
                result.PolyStyle.Outline = br.ReadBoolean();
                a = br.ReadByte();
                r = br.ReadByte();
                g = br.ReadByte();
                b = br.ReadByte();
                result.PolyStyle.Color = Color.FromArgb(a, r, g, b);
                a = br.ReadByte();
                r = br.ReadByte();
                g = br.ReadByte();
                b = br.ReadByte();
                result.LabelStyle.Color = Color.FromArgb(a, r, g, b);
                result.LabelStyle.Scale = br.ReadSingle();
                a = br.ReadByte();
                r = br.ReadByte();
                g = br.ReadByte();
                b = br.ReadByte();
                result.IconStyle.Color = Color.FromArgb(a, r, g, b);
                result.IconStyle.Scale = br.ReadSingle();
                
                int count = br.ReadInt32();
                byte[] icon = new byte[count];
                for (int j = 0; j < count; j++) {
                    icon[j] = br.ReadByte();
                }
                result.IconStyle.Icon = icon;
                return result;
            } catch {
                return new Style();
            } finally {
                if (br != null)
                    br.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Line record layout: name, flag, then either an Int64 style offset or an inline style
        /// (line width and color, label color and scale, polygon fill, outline and color), then the
        /// part count and, per part, its point count and X/Y pairs. The size estimate grows by one
        /// header, plus a part header and 8 bytes per point for each part: parts of 3 and 4 points
        /// add header + 2 part headers + 56.
        /// </summary>
        private static unsafe void WriteLineToTemp(BinaryWriter bw, KmlLine kmlLine, ref long lineGeoBlockSize, long stylePosition) {
            lineGeoBlockSize = lineGeoBlockSize + sizeof(RGX_GeoObjectHeader); 
            bw.Write(kmlLine.Name);
            if (stylePosition > -1) {
                bw.Write(true);
                bw.Write(stylePosition);
            } else {
                bw.Write(false);
                bw.Write(kmlLine.Style.LineStyle.Width);
                bw.Write(kmlLine.Style.LineStyle.Color.A);
                bw.Write(kmlLine.Style.LineStyle.Color.R);
                bw.Write(kmlLine.Style.LineStyle.Color.G);
                bw.Write(kmlLine.Style.LineStyle.Color.B);
                bw.Write(kmlLine.Style.LabelStyle.Color.A);
                bw.Write(kmlLine.Style.LabelStyle.Color.R);
                bw.Write(kmlLine.Style.LabelStyle.Color.G);
                bw.Write(kmlLine.Style.LabelStyle.Color.B);
                bw.Write(kmlLine.Style.LabelStyle.Scale);
                bw.Write(kmlLine.Style.PolyStyle.Fill);
                bw.Write(kmlLine.Style.PolyStyle.Outline);
                bw.Write(kmlLine.Style.PolyStyle.Color.A);
                bw.Write(kmlLine.Style.PolyStyle.Color.R);
                bw.Write(kmlLine.Style.PolyStyle.Color.G);
                bw.Write(kmlLine.Style.PolyStyle.Color.B);
            }
            bw.Write(kmlLine.Line.GetLength(0));
            for (int j = 0; j < kmlLine.Line.GetLength(0); j++) {
                lineGeoBlockSize = lineGeoBlockSize + sizeof(RGX_ObjectPartHeader);
                lineGeoBlockSize = lineGeoBlockSize + kmlLine.Line[j].Length * sizeof(int) * 2;
                bw.Write(kmlLine.Line[j].Length);
                for (int k = 0; k < kmlLine.Line[j].Length; k++) {
                    bw.Write(kmlLine.Line[j][k].X);
                    bw.Write(kmlLine.Line[j][k].Y);
                }
            }
        }
        /// <summary>
        /// Same record layout and size estimate as WriteLineToTemp, with rings in place of line
        /// parts; CreatePolygonLayer reads the records back.
        /// </summary>
        private static unsafe void WritePolygonToTemp(BinaryWriter bw, KmlPolygon kmlPolygon, ref long polygonGeoBlockSize, long filePosition) {
            polygonGeoBlockSize = polygonGeoBlockSize + sizeof(RGX_GeoObjectHeader);
            bw.Write(kmlPolygon.Name);
            if (filePosition > -1) {
                bw.Write(true);
                bw.Write(filePosition);
            } else {
                bw.Write(false); 
                bw.Write(kmlPolygon.Style.LineStyle.Width);
                bw.Write(kmlPolygon.Style.LineStyle.Color.A);
                bw.Write(kmlPolygon.Style.LineStyle.Color.R);
                bw.Write(kmlPolygon.Style.LineStyle.Color.G);
                bw.Write(kmlPolygon.Style.LineStyle.Color.B);
                bw.Write(kmlPolygon.Style.LabelStyle.Color.A);
                bw.Write(kmlPolygon.Style.LabelStyle.Color.R);
                bw.Write(kmlPolygon.Style.LabelStyle.Color.G);
                bw.Write(kmlPolygon.Style.LabelStyle.Color.B);
                bw.Write(kmlPolygon.Style.LabelStyle.Scale);
                bw.Write(kmlPolygon.Style.PolyStyle.Fill);
                bw.Write(kmlPolygon.Style.PolyStyle.Outline);
                bw.Write(kmlPolygon.Style.PolyStyle.Color.A);
                bw.Write(kmlPolygon.Style.PolyStyle.Color.R);
                bw.Write(kmlPolygon.Style.PolyStyle.Color.G);
                bw.Write(kmlPolygon.Style.PolyStyle.Color.B);
            }
            bw.Write(kmlPolygon.Polygon.GetLength(0));
            for (int j = 0; j < kmlPolygon.Polygon.GetLength(0); j++) {
                polygonGeoBlockSize = polygonGeoBlockSize + sizeof(RGX_ObjectPartHeader);
                polygonGeoBlockSize = polygonGeoBlockSize + kmlPolygon.Polygon[j].Length * sizeof(int) * 2;
                bw.Write(kmlPolygon.Polygon[j].Length);
                for (int k = 0; k < kmlPolygon.Polygon[j].Length; k++) {
                    bw.Write(kmlPolygon.Polygon[j][k].X);
                    bw.Write(kmlPolygon.Polygon[j][k].Y);
                }
            }
        }
        #endregion
        /// <summary>
        /// Builds the region layer from the collected descriptions: sorts them, then for each one
        /// in sorted order reads its record from the object temp file, writes its geometry, name
        /// and style, and fills the layer's index streams. Position i in the sorted list becomes
        /// the object's number in the layer, while ObjectIndex is its number in reading order. The
        /// incoming polygonLayer argument is replaced at once. On any failure the transaction is
        /// committed and the half-built layer deleted from the project before rethrowing.
        /// </summary>
        private ILayer CreatePolygonLayer(List<ImportObjectDescription> polygonHilbertCodes, string objectTemp, string styleTemp, List<long> polygonFilePositions, long geoBlockSize, IProject project, IProjectFolder targetFolder, string layerName, ILayer polygonLayer, EventProgressParam pp, ref int currentObjectNumber, int maxPolygonNameLength) {
            polygonLayer = project.CreateLayer(StringManager.GetString("Layername_KML_Areas", layerName), LayerType.Region, targetFolder);
            polygonLayer.StartTransaction("");
            FileStream fs = null;
            BinaryReader br = null;
            try {
                // prepare area layer
                polygonLayer.WriteLock();
                project.DeactivateUndoForCurrentTransaction();
                IColumn idColumn = polygonLayer.IDColumn;
                idColumn.Name = "Name";
                // The ID column length is the longest name, capped at 1024; names are cut to the
                // same length when stored below.
                if (maxPolygonNameLength > _MAX_COLUMN_LENGTH)
                    idColumn.Length = _MAX_COLUMN_LENGTH;
                else
                    idColumn.Length = maxPolygonNameLength;
                polygonLayer.IDColumn = idColumn;
                int[] columnIds = {idColumn.ColumnID};
                polygonLayer.DefaultRenderer = project.CreateLayerRenderer(1, polygonLayer);
                polygonLayer.DefaultLabelRenderer = project.CreateLayerRenderer(2, polygonLayer);
                // The label renderer is given the ID column's id, so labels show the stored names.
                polygonLayer.DefaultLabelRenderer.SetParameter("COLUMNS", columnIds);
                // AllocationHint receives the object count, the column count and the geodata size
                // estimated while the temp records were written.
                polygonLayer.AllocationHint(polygonHilbertCodes.Count, polygonLayer.ColumnCount, geoBlockSize, 0);

                // important values
                BoundingBox geoBBox = BoundingBox.CreateEmptyBoundingBox();
                RectF projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);
                IProjection layerProjection = polygonLayer.DefaultProjection;
                long rgpPosition = 0;

                // open geodata file for writing
                LayerStreamBundle bundle = polygonLayer.GetStreamBundle(false, false);
                BinaryWriter geodataWriter = new BinaryWriter(bundle.GeoDataStream);
                BinaryWriter rgpWriter = new BinaryWriter(bundle.GeoPointerStream);
                BinaryWriter objectKeyWriter = new BinaryWriter(bundle.ObjectKeyStream);
                BinaryWriter keyIndexWriter = new BinaryWriter(bundle.KeyIndexStream);
                BinaryWriter sortOrderWriter = new BinaryWriter(bundle.SortOrderStream);
                BinaryWriter sortIndexWriter = new BinaryWriter(bundle.SortIndexStream);
                BinaryWriter objectMapAnchorsWriter = new BinaryWriter(bundle.MapAnchorsStream);
                polygonLayer.MarkDataBlocksDirty();


                // Save GeoData
                {
                    // Sorting uses the descriptions' own ordering; from here on i is the layer
                    // position and ObjectIndex the reading-order number, and the temp record is
                    // found through polygonFilePositions[ObjectIndex].
                    polygonHilbertCodes.Sort();

                    fs = File.Open(objectTemp, FileMode.Open);
                    br = new BinaryReader(fs, System.Text.Encoding.UTF8);
                    polygonLayer.ObjectCount = polygonHilbertCodes.Count;

                    for (int i = 0; i < polygonHilbertCodes.Count; i++) {
                        currentObjectNumber++;
                        pp.FireStep(currentObjectNumber);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        ImportObjectDescription polyHilbertCode = polygonHilbertCodes[i];
                        // The geodata offset is set on a copy of the description and stored back
                        // into the list, so CreateGeoIndex later receives every object's offset.
                        polyHilbertCode.RgpOffset = geodataWriter.BaseStream.Position;
                        polygonHilbertCodes[i] = polyHilbertCode;

                        // wir können uns sicher sein, dass das gerade ein passender write ist, weil in der Region nichts gelöscht wurde...
                        sortOrderWriter.BaseStream.Position = 4 * polyHilbertCode.ObjectIndex;
                        // sortOrder and keyIndex map reading-order number to layer position
                        // through 4-byte slots, while sortIndex and objectKey list reading-order
                        // numbers in layer order. Example: if sorting yields ObjectIndex order [2,
                        // 0, 1], sortOrder becomes [1, 2, 0] and sortIndex [2, 0, 1].
                        sortOrderWriter.Write(i);
                        // Objects are saved at the End of the Stream.
                        sortIndexWriter.Write(polyHilbertCode.ObjectIndex);
                        objectKeyWriter.Write(polyHilbertCode.ObjectIndex);
                        keyIndexWriter.BaseStream.Position = 4 * polyHilbertCode.ObjectIndex;
                        keyIndexWriter.Write(i);
                        // Write List of 0's for the MapAnchors-Stream = MapAnchors
                        objectMapAnchorsWriter.Write((long) 0); 
                        // write pointer to rgpStream for our object
                        rgpWriter.Write(geodataWriter.BaseStream.Position);

                        // Read from temp and write to rgp
                        fs.Seek(polygonFilePositions[polyHilbertCode.ObjectIndex], SeekOrigin.Begin);
                        KmlPolygon kmlPolygon = new KmlPolygon();
                        // The record is read in WritePolygonToTemp order: name, flag, then either
                        // a style offset resolved through LoadStyleFromTemp or the inline style
                        // fields.
                        kmlPolygon.Name = br.ReadString();
                        kmlPolygon.Style = new Style();
                        bool fileLink = br.ReadBoolean();
                        if (fileLink) {
                            kmlPolygon.Style = LoadStyleFromTemp(styleTemp, br.ReadInt64());
                        } else {
                            kmlPolygon.Style.LineStyle.Width = br.ReadSingle();
                            // The four bytes are read in the order written and passed to FromArgb
                            // in that order, so argbr holds alpha, argbg red, argbb green and
                            // argba blue.
                            int argbr = br.ReadByte(); int argbg = br.ReadByte(); int argbb = br.ReadByte(); int argba = br.ReadByte();
                            kmlPolygon.Style.LineStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                            argbr = br.ReadByte(); argbg = br.ReadByte(); argbb = br.ReadByte(); argba = br.ReadByte();
                            kmlPolygon.Style.LabelStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                            kmlPolygon.Style.LabelStyle.Scale = br.ReadSingle();
                            kmlPolygon.Style.PolyStyle.Fill = br.ReadBoolean();
                            kmlPolygon.Style.PolyStyle.Outline = br.ReadBoolean();
                            argbr = br.ReadByte(); argbg = br.ReadByte(); argbb = br.ReadByte(); argba = br.ReadByte();
                            kmlPolygon.Style.PolyStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                        }

                        // Part count, then for each part a point count and its X/Y pairs, as
                        // WritePolygonToTemp wrote them.
                        int partsCount = br.ReadInt32();
                        kmlPolygon.Polygon = new Point[partsCount][]; // PartCount
                        for (int j = 0; j < partsCount; j++) {
                            int geoObjectCount = br.ReadInt32();
                            kmlPolygon.Polygon[j] = new Point[geoObjectCount];
                            for (int k = 0; k < geoObjectCount; k++) {
                                kmlPolygon.Polygon[j][k].X = br.ReadInt32();
                                kmlPolygon.Polygon[j][k].Y = br.ReadInt32();
                            }
                        }
                        // The geometry goes to the layer's geodata stream with i as the object
                        // index, growing geoBBox and projectedBBox.
                        ImportMultiPolygon(kmlPolygon.Polygon, geodataWriter, layerProjection, ref geoBBox, ref projectedBBox, i);

                        // Names longer than 1024 characters are cut to fit the ID column.
                        if (kmlPolygon.Name.Length > _MAX_COLUMN_LENGTH)
                            idColumn[i] = kmlPolygon.Name.Substring(0, _MAX_COLUMN_LENGTH);
                        else
                            idColumn[i] = kmlPolygon.Name;

                        // A polygon with fill off gets a transparent brush and one with outline
                        // off a transparent pen; the pen otherwise takes the line color, and its
                        // width is LineStyle.Width converted from points to layout units.
                        BrushDescription rdF = BrushDescription.CreateDefault();
                        if (kmlPolygon.Style.PolyStyle.Fill)
                            rdF.Foreground = kmlPolygon.Style.PolyStyle.Color;
                        else
                            rdF.Foreground = Color.Transparent;
                        PenDescription rdP = PenDescription.CreateDefault();
                        rdP.Fixation = SizeFixationType.Layout;

                        rdP.Size = (float) UnitConverter.PointToLayoutUnits(kmlPolygon.Style.LineStyle.Width);
                        if (kmlPolygon.Style.PolyStyle.Outline)
                            rdP.Parts[0].Foreground = kmlPolygon.Style.LineStyle.Color;
                        else
                            rdP.Parts[0].Foreground = Color.Transparent;
                        FontDescription fd = FontDescription.CreateDefault();
                        fd.Foreground = kmlPolygon.Style.LabelStyle.Color;
                        // Label size is the default font size times LabelStyle.Scale; a scale of
                        // 1.5 makes labels 50 % larger.
                        fd.Size = fd.Size * kmlPolygon.Style.LabelStyle.Scale;

                        // Descriptions are stored per object index, except that the first object's
                        // go to index -3.
                        if (i == 0) {
                            polygonLayer.DefaultRenderer.SetParameter("PEN_I", -3, rdP);
                            polygonLayer.DefaultRenderer.SetParameter("BRUSH_I", -3, rdF);
                            polygonLayer.DefaultLabelRenderer.SetParameter("FONT_I", -3, fd);
                        } else {
                            polygonLayer.DefaultRenderer.SetParameter("PEN_I", i, rdP);
                            polygonLayer.DefaultRenderer.SetParameter("BRUSH_I", i, rdF);
                            polygonLayer.DefaultLabelRenderer.SetParameter("FONT_I", i, fd);
                        }
                    }
                }

                // close geodata file
                br.Close();
                fs.Close();
                // The final geodata position, taken before the writer is closed, marks the end of
                // the geodata and is passed to CreateGeoIndex.
                rgpPosition = geodataWriter.BaseStream.Position;
                geodataWriter.Close();
                rgpWriter.Close();
                objectKeyWriter.Close();
                sortOrderWriter.Close();
                objectMapAnchorsWriter.Close();

                // final values for new layer
                idColumn.StatCalculationActive = true;
                polygonLayer.SetBoundingBox(geoBBox, projectedBBox);
                // The geo index is built from the sorted descriptions, which now carry their
                // geodata offsets.
                polygonLayer.CreateGeoIndex(polygonHilbertCodes, rgpPosition, polygonHilbertCodes.Count);

                polygonLayer.CommitTransaction();
                polygonLayer.Save();
            } catch {
                // Closing the temp reader here releases objectTemp so ImportLicensed can delete
                // it.
                if (br != null)
                    br.Close();
                if (fs != null)
                    fs.Close();
                polygonLayer.CommitTransaction();
                project.DeleteMember(polygonLayer.Key);
                throw;
            }
            return polygonLayer;
        }

        /// <summary>
        /// Same steps as CreatePolygonLayer for the line layer, reading WriteLineToTemp records;
        /// each line is styled with a pen only, color and width from LineStyle, plus a label font
        /// from LabelStyle.
        /// </summary>
        private ILayer CreateLineLayer(List<ImportObjectDescription> lineHilbertCodes, string objectTemp, string styleTemp, List<long> lineFilePositions, long geoBlockSize, IProject project, IProjectFolder targetFolder, string layerName, ILayer lineLayer, EventProgressParam pp, ref int currentObjectNumber, int maxLineNameLength) {
            lineLayer = project.CreateLayer(StringManager.GetString("Layername_KML_Line", layerName), LayerType.Line, targetFolder);
            lineLayer.StartTransaction("");
            try {
                // prepare line layer
                lineLayer.WriteLock();
                project.DeactivateUndoForCurrentTransaction();
                IColumn idColumn = lineLayer.IDColumn;
                idColumn.Name = "Name";
                if (maxLineNameLength > _MAX_COLUMN_LENGTH)
                    idColumn.Length = _MAX_COLUMN_LENGTH;
                else
                    idColumn.Length = maxLineNameLength;
                lineLayer.IDColumn = idColumn;
                int[] columnIds = {idColumn.ColumnID};
                lineLayer.DefaultRenderer = project.CreateLayerRenderer(1, lineLayer);
                lineLayer.DefaultLabelRenderer = project.CreateLayerRenderer(2, lineLayer);
                lineLayer.DefaultLabelRenderer.SetParameter("COLUMNS", columnIds);
                lineLayer.AllocationHint(lineHilbertCodes.Count, lineLayer.ColumnCount, geoBlockSize, 0);

                // important values
                BoundingBox geoBBox = BoundingBox.CreateEmptyBoundingBox();
                RectF projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);
                IProjection layerProjection = lineLayer.DefaultProjection;
                long rgpPosition = 0;

                // open geodata file for writing
                LayerStreamBundle bundle = lineLayer.GetStreamBundle(false, false);
                BinaryWriter geodataWriter = new BinaryWriter(bundle.GeoDataStream);
                BinaryWriter rgpWriter = new BinaryWriter(bundle.GeoPointerStream);
                BinaryWriter objectKeyWriter = new BinaryWriter(bundle.ObjectKeyStream);
                BinaryWriter keyIndexWriter = new BinaryWriter(bundle.KeyIndexStream);
                BinaryWriter sortOrderWriter = new BinaryWriter(bundle.SortOrderStream);
                BinaryWriter sortIndexWriter = new BinaryWriter(bundle.SortIndexStream);
                BinaryWriter objectMapAnchorsWriter = new BinaryWriter(bundle.MapAnchorsStream);
                lineLayer.MarkDataBlocksDirty();

                // save GeoData
                {
                    lineHilbertCodes.Sort();

                    FileStream fs = File.Open(objectTemp, FileMode.Open);
                    BinaryReader br = new BinaryReader(fs, System.Text.Encoding.UTF8);
                    lineLayer.ObjectCount = lineHilbertCodes.Count;

                    for (int i = 0; i < lineHilbertCodes.Count; i++) {
                        currentObjectNumber++;
                        pp.FireStep(currentObjectNumber);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        ImportObjectDescription lineHilbertCode = lineHilbertCodes[i];
                        lineHilbertCode.RgpOffset = geodataWriter.BaseStream.Position;
                        lineHilbertCodes[i] = lineHilbertCode;

                        // wir können uns sicher sein, dass das gerade ein passender write ist, weil in der Region nichts gelöscht wurde...
                        sortOrderWriter.BaseStream.Position = 4 * lineHilbertCode.ObjectIndex;
                        sortOrderWriter.Write(i);
                        // Objects are saved at the End of the Stream.
                        sortIndexWriter.Write(lineHilbertCode.ObjectIndex);
                        objectKeyWriter.Write(lineHilbertCode.ObjectIndex);
                        keyIndexWriter.BaseStream.Position = 4 * lineHilbertCode.ObjectIndex;
                        keyIndexWriter.Write(i);
                        // Write List of 0's for the MapAnchors-Stream = MapAnchors
                        objectMapAnchorsWriter.Write((long) 0); 
                        // write pointer to rgpStream for our object
                        rgpWriter.Write(geodataWriter.BaseStream.Position);

                        // Read from temp and write to rgp
                        fs.Seek(lineFilePositions[lineHilbertCode.ObjectIndex], SeekOrigin.Begin);
                        KmlLine kmlLine = new KmlLine();
                        kmlLine.Name = br.ReadString();
                        kmlLine.Style = new Style();
                        bool fileLink = br.ReadBoolean();
                        kmlLine.Style = new Style();
                        if (fileLink) {
                            kmlLine.Style = LoadStyleFromTemp(styleTemp, br.ReadInt64());
                        } else {
                            kmlLine.Style.LineStyle.Width = br.ReadSingle();
                            // Bytes come in the order alpha, red, green, blue, whatever the local
                            // names suggest, and FromArgb receives them in that order.
                            int argbr = br.ReadByte(); int argbg = br.ReadByte(); int argbb = br.ReadByte(); int argba = br.ReadByte();
                            kmlLine.Style.LineStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                            argbr = br.ReadByte(); argbg = br.ReadByte(); argbb = br.ReadByte(); argba = br.ReadByte();
                            kmlLine.Style.LabelStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                            kmlLine.Style.LabelStyle.Scale = br.ReadSingle();
                            kmlLine.Style.PolyStyle.Fill = br.ReadBoolean();
                            kmlLine.Style.PolyStyle.Outline = br.ReadBoolean();
                            argbr = br.ReadByte(); argbg = br.ReadByte(); argbb = br.ReadByte(); argba = br.ReadByte();
                            kmlLine.Style.PolyStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                        }
                        int Parts = br.ReadInt32();
                        kmlLine.Line = new Point[Parts][];
                        for (int j = 0; j < Parts; j++) {
                            int geoObjectCount = br.ReadInt32();
                            kmlLine.Line[j] = new Point[geoObjectCount];
                            for (int k = 0; k < geoObjectCount; k++) {
                                kmlLine.Line[j][k].X = br.ReadInt32();
                                kmlLine.Line[j][k].Y = br.ReadInt32();
                            }
                        }
                        // The multi-part line is written with i as its object index, growing both
                        // layer boxes.
                        ImportMultiLine(kmlLine.Line, geodataWriter, layerProjection, ref geoBBox, ref projectedBBox, i);

                        if (kmlLine.Name.Length > _MAX_COLUMN_LENGTH)
                            idColumn[i] = kmlLine.Name.Substring(0, _MAX_COLUMN_LENGTH);
                        else
                            idColumn[i] = kmlLine.Name;

                        PenDescription rdP = PenDescription.CreateDefault();
                        rdP.Fixation = SizeFixationType.Layout;
                        // Pen width is LineStyle.Width in points converted to layout units;
                        // without a width in the KML it is 1 from the LineStyle constructor.
                        rdP.Size = (float) UnitConverter.PointToLayoutUnits(kmlLine.Style.LineStyle.Width);
                        rdP.Parts[0].Foreground = kmlLine.Style.LineStyle.Color;
                        FontDescription fd = FontDescription.CreateDefault();
                        fd.Foreground = kmlLine.Style.LabelStyle.Color;
                        fd.Size = fd.Size * kmlLine.Style.LabelStyle.Scale;

                        if (i == 0) {
                            lineLayer.DefaultRenderer.SetParameter("PEN_I", -3, rdP);
                            lineLayer.DefaultLabelRenderer.SetParameter("FONT_I", -3, fd);
                        } else {
                            lineLayer.DefaultRenderer.SetParameter("PEN_I", i, rdP);
                            lineLayer.DefaultLabelRenderer.SetParameter("FONT_I", i, fd);
                        }
                    }

                    // close geodata file
                    br.Close();
                    fs.Close();
                    rgpPosition = geodataWriter.BaseStream.Position;
                    geodataWriter.Close();
                    rgpWriter.Close();
                    objectKeyWriter.Close();
                    sortOrderWriter.Close();
                    objectMapAnchorsWriter.Close();
                }

                // final values for new layer
                idColumn.StatCalculationActive = true;
                lineLayer.SetBoundingBox(geoBBox, projectedBBox);
                lineLayer.CreateGeoIndex(lineHilbertCodes, rgpPosition, lineHilbertCodes.Count);

                lineLayer.CommitTransaction();
                lineLayer.Save();
            } catch {
                lineLayer.CommitTransaction();
                project.DeleteMember(lineLayer.Key);
                throw;
            }
            return lineLayer;
        }
        /// <summary>
        /// Same steps as CreatePolygonLayer for the point layer, reading WritePointToTemp records;
        /// each point gets a symbol built from its icon bytes, color and scale, plus a label font
        /// from LabelStyle.
        /// </summary>
        private ILayer CreatePointLayer(List<ImportObjectDescription> pointHilbertCodes, string objectTemp, string styleTemp, List<long> pointFilePositions, long geoBlockSize, IProject project, IProjectFolder targetFolder, string layerName, ILayer pointLayer, EventProgressParam pp, ref int currentObjectNumber, int maxPointNameLength) {
            pointLayer = project.CreateLayer(StringManager.GetString("Layername_KML_Point", layerName), LayerType.Point, targetFolder);

            pointLayer.StartTransaction("");
            try {
                // prepare point layer
                pointLayer.WriteLock();
                project.DeactivateUndoForCurrentTransaction();
                IColumn idColumn = pointLayer.IDColumn;
                idColumn.Name = "Name";
                if (maxPointNameLength > _MAX_COLUMN_LENGTH)
                    idColumn.Length = _MAX_COLUMN_LENGTH;
                else
                    idColumn.Length = maxPointNameLength;
                pointLayer.IDColumn = idColumn;
                int[] columnIds = { idColumn.ColumnID };
                pointLayer.DefaultRenderer = project.CreateLayerRenderer(1, pointLayer);
                pointLayer.DefaultLabelRenderer = project.CreateLayerRenderer(2, pointLayer);
                pointLayer.DefaultLabelRenderer.SetParameter("COLUMNS", columnIds);
                pointLayer.AllocationHint(pointHilbertCodes.Count, pointLayer.ColumnCount, geoBlockSize, 0);

                // important values
                BoundingBox geoBBox = BoundingBox.CreateEmptyBoundingBox();
                RectF projectedBBox = new RectF(Single.PositiveInfinity, Single.NegativeInfinity, Single.NegativeInfinity, Single.PositiveInfinity);
                IProjection layerProjection = pointLayer.DefaultProjection;
                long rgpPosition = 0;

                // open geodata file for writing
                LayerStreamBundle bundle = pointLayer.GetStreamBundle(false, false);
                BinaryWriter geodataWriter = new BinaryWriter(bundle.GeoDataStream);
                BinaryWriter rgpWriter = new BinaryWriter(bundle.GeoPointerStream);
                BinaryWriter objectKeyWriter = new BinaryWriter(bundle.ObjectKeyStream);
                BinaryWriter keyIndexWriter = new BinaryWriter(bundle.KeyIndexStream);
                BinaryWriter sortOrderWriter = new BinaryWriter(bundle.SortOrderStream);
                BinaryWriter sortIndexWriter = new BinaryWriter(bundle.SortIndexStream);
                BinaryWriter objectMapAnchorsWriter = new BinaryWriter(bundle.MapAnchorsStream);
                pointLayer.MarkDataBlocksDirty();

                // save GeoData
                {
                    pointHilbertCodes.Sort();

                    FileStream fs = File.Open(objectTemp, FileMode.Open);
                    BinaryReader br = new BinaryReader(fs, System.Text.Encoding.UTF8);
                    pointLayer.ObjectCount = pointHilbertCodes.Count;

                    for (int i = 0; i < pointHilbertCodes.Count; i++) {
                        currentObjectNumber++;
                        pp.FireStep(currentObjectNumber);
                        if (pp.Cancelled)
                            throw new TransactionCancelledException();

                        ImportObjectDescription pointHilbertCode = pointHilbertCodes[i];
                        pointHilbertCode.RgpOffset = geodataWriter.BaseStream.Position;
                        pointHilbertCodes[i] = pointHilbertCode;

                        // wir können uns sicher sein, dass das gerade ein passender write ist, weil in der Region nichts gelöscht wurde...
                        sortOrderWriter.BaseStream.Position = 4 * pointHilbertCode.ObjectIndex;
                        sortOrderWriter.Write(i);
                        sortIndexWriter.Write(pointHilbertCode.ObjectIndex);
                        objectKeyWriter.Write(pointHilbertCode.ObjectIndex);
                        keyIndexWriter.BaseStream.Position = 4 * pointHilbertCode.ObjectIndex;
                        keyIndexWriter.Write(i);
                        // Write List of 0's for the MapAnchors-Stream = MapAnchors
                        objectMapAnchorsWriter.Write((long)0);
                        // write pointer to rgpStream for our object
                        rgpWriter.Write(geodataWriter.BaseStream.Position);

                        // Read from temp and write to rgp
                        fs.Seek(pointFilePositions[pointHilbertCode.ObjectIndex], SeekOrigin.Begin);
                        KmlPoint kmlPoint = new KmlPoint();
                        kmlPoint.Name = br.ReadString();
                        // Point records carry their coordinates before the style, unlike line and
                        // polygon records.
                        kmlPoint.Point.X = br.ReadInt32();
                        kmlPoint.Point.Y = br.ReadInt32();
                        bool fileLink = br.ReadBoolean();
                        kmlPoint.Style = new Style();
                        if (fileLink) {
                            kmlPoint.Style = LoadStyleFromTemp(styleTemp, br.ReadInt64());
                        } else {
                            int argbr = br.ReadByte(); int argbg = br.ReadByte(); int argbb = br.ReadByte(); int argba = br.ReadByte();
                            kmlPoint.Style.LabelStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                            kmlPoint.Style.LabelStyle.Scale = br.ReadSingle();
                            argbr = br.ReadByte(); argbg = br.ReadByte(); argbb = br.ReadByte(); argba = br.ReadByte();
                            kmlPoint.Style.IconStyle.Color = Color.FromArgb(argbr, argbg, argbb, argba);
                            kmlPoint.Style.IconStyle.Scale = br.ReadSingle();

                            int count = br.ReadInt32();
                            kmlPoint.Style.IconStyle.Icon = new byte[count];
                            for (int j = 0; j < count; j++) {
                                kmlPoint.Style.IconStyle.Icon[j] = br.ReadByte();
                            }
                        }
                        ImportPoint(kmlPoint.Point, geodataWriter, layerProjection, ref geoBBox, ref projectedBBox, i);

                        SymbolDescription SymbolDescription = SymbolDescription.CreateDefault();
                        // Symbol size is the default size times IconStyle.Scale; the icon bytes
                        // come from ReadStyle, which already applied any IconStyle tint.
                        SymbolDescription.Size = SymbolDescription.Size * kmlPoint.Style.IconStyle.Scale;
                        SymbolDescription.RawImage = kmlPoint.Style.IconStyle.Icon;
                        SymbolDescription.Color = kmlPoint.Style.IconStyle.Color;
                        FontDescription fd = FontDescription.CreateDefault();
                        fd.Foreground = kmlPoint.Style.LabelStyle.Color;
                        fd.Size = fd.Size * kmlPoint.Style.LabelStyle.Scale;
                        if (i == 0) {
                            pointLayer.DefaultRenderer.SetParameter("SYMBOL_I", -3, SymbolDescription);
                            pointLayer.DefaultLabelRenderer.SetParameter("FONT_I", -3, fd);
                        } else {
                            pointLayer.DefaultRenderer.SetParameter("SYMBOL_I", i, SymbolDescription);
                            pointLayer.DefaultLabelRenderer.SetParameter("FONT_I", i, fd);
                        }

                        if (kmlPoint.Name.Length > _MAX_COLUMN_LENGTH)
                            idColumn[i] = kmlPoint.Name.Substring(0, _MAX_COLUMN_LENGTH);
                        else
                            idColumn[i] = kmlPoint.Name;
                    }

                    // close geodata file
                    br.Close();
                    fs.Close();
                    rgpPosition = geodataWriter.BaseStream.Position;
                    geodataWriter.Close();
                    rgpWriter.Close();
                    objectKeyWriter.Close();
                    sortOrderWriter.Close();
                    objectMapAnchorsWriter.Close();
                }

                // final values for new layer
                idColumn.StatCalculationActive = true;
                pointLayer.SetBoundingBox(geoBBox, projectedBBox);
                pointLayer.CreateGeoIndex(pointHilbertCodes, rgpPosition, pointHilbertCodes.Count);

                pointLayer.CommitTransaction();
                pointLayer.Save();
            } catch {
                pointLayer.CommitTransaction();
                project.DeleteMember(pointLayer.Key);
                throw;
            }
            return pointLayer;
        }
        #region KML object structures

        /// <summary>
        /// Style Substructure.
        /// </summary>
        public class Style {
            /// <summary>
            /// The constructor creates every sub-style, so code can assign fields such as
            /// style.IconStyle.Color without null checks.
            /// </summary>
            public LineStyle LineStyle;
            public PolyStyle PolyStyle;
            public IconStyle IconStyle;
            public LabelStyle LabelStyle;

            public Style() {
                LineStyle = new LineStyle();
                PolyStyle = new PolyStyle();
                IconStyle = new IconStyle();
                LabelStyle = new LabelStyle();
            }
        }

        /// <summary>
        /// Icon Substructure.
        /// </summary>
        public class IconStyle {
            public Color Color;
            public float Scale;
            public byte[] Icon;

            /// <summary>
            /// Defaults are scale 1, the default symbol image and opaque white; ReadStyle treats
            /// opaque white as no tint and leaves the icon bytes as they are.
            /// </summary>
            public IconStyle() {
                // Create defaultStyle
                SymbolDescription SymbolDescription = SymbolDescription.CreateDefault();
                Scale = 1;
                Icon = SymbolDescription.RawImage;
                Color = Color.White;
            }
        }

        /// <summary>
        /// LineStyle Substructure.
        /// </summary>
        public class LineStyle {
            public Color Color;
            public float Width;

            public LineStyle() {
                Color = Color.Black;
                Width = 1;
            }
        }

        /// <summary>
        /// PolyStyle Substructure.
        /// </summary>
        public class PolyStyle {
            public Color Color;
            public bool Outline;
            public bool Fill;

            /// <summary>
            /// Fill and outline default to true, so a region without a PolyStyle is drawn filled
            /// black with a black outline.
            /// </summary>
            public PolyStyle() {
                Color = Color.Black;
                Outline = true;
                Fill = true;
            }
        }

        /// <summary>
        /// LabelStyle Substructure.
        /// </summary>
        public class LabelStyle {
            public Color Color;
            public float Scale;

            public LabelStyle() {
                Color = Color.Black;
                Scale = 1;
            }
        }

        /// <summary>
        /// KmlLine object.
        /// </summary>
        public struct KmlLine {
            /// <summary>
            /// Line holds one point array per part, in micro-degrees.
            /// </summary>
            public string Name;
            public Point[][] Line;
            public Style Style;
        }
        /// <summary>
        /// KmlPoint object.
        /// </summary>
        public struct KmlPoint {
            public string Name;
            /// <summary>
            /// Coordinates in micro-degrees, X from the first KML coordinate value and Y from the
            /// second.
            /// </summary>
            public Point Point;
            public Style Style;
        }
        /// <summary>
        /// KmlPolygon object.
        /// </summary>
        public struct KmlPolygon {
            public string Name;
            /// <summary>
            /// Polygon holds rings with each outer boundary before its holes, as built in
            /// ImportLicensed.
            /// </summary>
            public Point[][] Polygon;
            public Style Style;
        }

        #endregion
    }
    #endregion
}
