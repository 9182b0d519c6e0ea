using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Filters
{
    /// <summary>
    /// J9 and J10 over the real Backend, created as the Api creates it. The filters are licensed and
    /// the licence refuses here, so the Directory the Backend reads lists none; the tests begin
    /// behind the check and call the filter code that runs after it.
    /// </summary>
    [Collection("Backend")]
    public class FilterBackendTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "f012-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;
        readonly IProject _project;

        public FilterBackendTests()
        {
            System.IO.Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"), null, false);
            _project = _backend.CreateProject(Path.Combine(_dir, "p.rgx"));
        }

        public void Dispose()
        {
            try { _project.Close(); }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                _backend.Dispose();
                try { System.IO.Directory.Delete(_dir, true); } catch (IOException) { }
            }
        }

        IProjectFolder Folder { get { return _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder; } }

        static object Call(object filter, string method, params object[] args)
        {
            try
            {
                foreach (MethodInfo m in filter.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (m.Name == method && m.GetParameters().Length == args.Length)
                        try { return m.Invoke(filter, args); }
                        catch (ArgumentException) { }
                throw new MissingMethodException(method);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Two objects of the type (in a layer named Shops, or as given), named in the ID column and with a column Sales: "North" 1000 and "South" 2500.
        ILayer CreateLayer(LayerType type, string name = "Shops")
        {
            ILayer layer = _project.CreateLayer(name, type, Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            layer.AddColumn(layer.ColumnCount, "Sales", ColumnType.Integer, 0);
            for (int i = 0; i < 2; i++)
            {
                int x = 8000000 + 1000000 * i;
                Point[] part = type == LayerType.Point ? new[] { new Point(x, 50000000) }
                    : type == LayerType.Line ? new[] { new Point(x, 50000000), new Point(x + 500000, 50500000) }
                    : new[] { new Point(x, 50000000), new Point(x + 500000, 50000000), new Point(x, 50500000), new Point(x, 50000000) };
                UnboundGeoObject obj = new UnboundGeoObject(new[] { part }, part[0]);
                obj.Repair(layer.Type);
                int index = layer.InsertGeoObject(obj);
                layer[0, index] = i == 0 ? "North" : "South";
                layer[layer.ColumnCount - 1, index] = i == 0 ? 1000 : 2500;
            }
            layer.CommitTransaction();
            return layer;
        }

        // Per object the type, the name in the ID column, the values of those of the columns the
        // layer has and the first point, as "Point North 1000 8000000,50000000", sorted.
        static string[] Rows(ILayer[] layers, params string[] columns)
        {
            System.Collections.Generic.List<string> rows = new System.Collections.Generic.List<string>();
            foreach (ILayer layer in layers)
            {
                layer.OpenOnce();
                for (int i = 0; i < layer.ObjectCount; i++)
                {
                    string row = layer.Type + " " + layer[0, i];
                    foreach (string column in columns)
                        for (int c = 0; c < layer.ColumnCount; c++)
                            if (string.Equals(layer.GetColumn(c).Name, column, StringComparison.OrdinalIgnoreCase))
                                row += " " + Convert.ToString(layer[c, i], System.Globalization.CultureInfo.InvariantCulture);
                    Point p = layer.GetGeoObject(i).GetCoords(0)[0];
                    rows.Add(row + " " + p.X + "," + p.Y);
                }
                layer.CloseOnce();
            }
            rows.Sort();
            return rows.ToArray();
        }

        [Fact]
        public void TheProjectFindsNoFilterWhileTheLicenceRefuses()
        {
            string file = Path.Combine(_dir, "shops.kml");
            File.WriteAllText(file, Kml);
            Assert.Empty(_backend.ImportFilters);
            Assert.Empty(_backend.ExportFilters);
            Assert.Null(_backend.GetTemplateFile(file));
            Assert.Throws<FormatException>(() => _project.ImportTemplate(file, null, Folder));
        }

        // The code each export filter runs after its licence check, as its Export(layer, filename, ...) calls it.
        void Export(object filter, ILayer layer, string file)
        {
            if (filter is NativeExportFilter)
                using (FileStream fs = new FileStream(file, FileMode.Create))
                    Call(filter, "ExportLicensed", layer, fs, _backend, _project, null, false, "Shops");
            else if (filter is ShpExportFilter)
                Call(filter, "ExportLicensed", layer, null, file, _backend, _project, null);
            else if (filter is KMLExportFilter)
                Call(filter, "ExportLicensed", layer, null, file, _backend, _project, null, false, "Shops");
            else if (filter is MidMifExportFilter)
                Call(filter, "ExportLicensed", layer, null, layer.DefaultRenderer, file, _backend, _project, null);
            else
                Call(filter, "ExportLicensed", file, layer, null, layer.DefaultRenderer, layer.DefaultLabelRenderer, layer.DefaultProjection, _project, null, layer.Name);
        }

        ILayer[] Import(object filter, string file)
        {
            if (!(filter is NativeImportFilter))
                return (ILayer[])Call(filter, "ImportLicensed", _backend, _project, file, null, Folder);
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                return (ILayer[])Call(filter, "ImportLicensed", _backend, _project, fs, null, Folder);
        }

        // The file name the ExportLayer tool's dialog proposes for the layer in the format; its Browse
        // button sets the format's filter as the file dialog's.
        string ExportDialogFileName(object exportFilter)
        {
            SymeLor.GeoMarketing.Api.LayerExportFormat format = (SymeLor.GeoMarketing.Api.LayerExportFormat)Activator.CreateInstance(typeof(SymeLor.GeoMarketing.Api.LayerExportFormat),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { null, exportFilter }, null);
            Type dialogType = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmExportLayerAsTemplate", true);
            using (System.Windows.Forms.SaveFileDialog browse = new System.Windows.Forms.SaveFileDialog())
                browse.Filter = format.FileFilter;
            using (System.Windows.Forms.Form dialog = (System.Windows.Forms.Form)Activator.CreateInstance(dialogType, true))
            {
                dialogType.GetMethod("Init").Invoke(dialog, new object[] { "Shops", new[] { format }, _dir });
                return (string)dialogType.GetProperty("Filename").GetValue(dialog);
            }
        }

        [Theory]
        [InlineData(typeof(NativeExportFilter), typeof(NativeImportFilter), ".lay", LayerType.Polygon)]
        [InlineData(typeof(NativeExportFilter), typeof(NativeImportFilter), ".lay", LayerType.Point)]
        [InlineData(typeof(ShpExportFilter), typeof(ShpImportFilter), ".shp", LayerType.Line)]
        [InlineData(typeof(MidMifExportFilter), typeof(MidMifImportFilter), ".mif", LayerType.Polygon)]
        [InlineData(typeof(KMLExportFilter), typeof(KMLImportFilter), ".kml", LayerType.Point)]
        [InlineData(typeof(Rx5ExportFilter), typeof(Rx5ImportFilter), ".rx5", LayerType.Polygon)]
        public void ExportedLayerImportsBackWithItsObjectsAndValues(Type exportFilter, Type importFilter, string extension, LayerType type)
        {
            ILayer layer = CreateLayer(type);
            // KML keeps the name of an object, no other values
            string[] columns = exportFilter == typeof(KMLExportFilter) ? new string[0] : new[] { "Sales", layer.OwnerColumn.Name };
            string[] expected = Rows(new[] { layer }, columns);
            object filter = Activator.CreateInstance(exportFilter);
            string file = ExportDialogFileName(filter);
            Assert.Equal(Path.Combine(_dir, "Shops" + extension), file);
            Export(filter, layer, file);

            ILayer[] imported = Import(Activator.CreateInstance(importFilter), file);
            Assert.Equal(expected, Rows(imported, columns));
            // numbers stay numbers (SHP reads its 11 digit integers as floating point)
            for (int c = 0; c < imported[0].ColumnCount; c++)
                if (imported[0].GetColumn(c).Name == "Sales")
                    Assert.Contains(imported[0].GetColumn(c).Type, new[] { ColumnType.Integer, ColumnType.FloatingPoint });
        }

        // J9/J10: a layer exported as SHP names its feature class in the metadata beside it by the file's name.
        [Fact]
        public void ShpExport_NamesTheFeatureClassByTheFileName()
        {
            string file = Path.Combine(_dir, "roads.shp");
            Export(new ShpExportFilter(), CreateLayer(LayerType.Line), file);
            Assert.Contains("<ftname Sync=\"TRUE\">roads</ftname>", File.ReadAllText(file + ".xml"));
        }

        // J10 native: with no logical name given, a layer name longer than 64 characters is written
        // under its first 64, so the header keeps its fixed layout and the file imports back.
        [Fact]
        public void NativeExport_WithoutLogicalNameOfALongLayerName_KeepsTheHeaderLayout()
        {
            string longName = new string('S', 70);
            ILayer layer = CreateLayer(LayerType.Point, longName);
            string file = Path.Combine(_dir, "shops.lay");
            using (FileStream fs = new FileStream(file, FileMode.Create))
                Call(new NativeExportFilter(), "ExportLicensed", layer, fs, _backend, _project, null, false, null);

            Assert.Equal(longName.Substring(0, 64), new NativeImportFilter().GetName(file));
            Assert.Contains("Point North 8000000,50000000", Rows(Import(new NativeImportFilter(), file)));
        }

        // J10/J12: a layer exported as native from its map (the ExportLayer tool exports the map
        // layer) imports back with its metadata, so a replaced layer keeps its LayerVersion.
        [Fact]
        public void NativeExportOfAMapLayer_ImportsBackWithTheLayersMetadata()
        {
            ILayer layer = CreateLayer(LayerType.Polygon);
            layer.Metadata["LayerKey"] = "Zonen Süd";
            layer.Metadata["LayerLanguage"] = "EN";
            layer.Metadata["LayerVersion"] = "2";
            ILayout layout = _project.CreateLayout("Page", new Size(2100, 2970), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IMapLayer mapLayer = layout.GetFirstPage().AddMap(new RECTANGLE(100, 1000, 1000, 100), new[] { layer })[0];
            string file = Path.Combine(_dir, "Shops.lay");
            using (FileStream fs = new FileStream(file, FileMode.Create))
                Call(new NativeExportFilter(), "ExportMapLayerLicensed", mapLayer, fs, _backend, _project, null, "Shops");

            ILayer imported = Assert.Single(Import(new NativeImportFilter(), file));
            Assert.Equal("Zonen Süd", imported.Metadata["LayerKey"]);
            Assert.Equal("EN", imported.Metadata["LayerLanguage"]);
            Assert.Equal("2", imported.Metadata["LayerVersion"]);
        }

        const string Mif = "Version 300\nCharset \"WindowsLatin1\"\nDelimiter \",\"\nCoordSys Earth Projection 1, 104\nColumns 2\n  Name Char(10)\n  Sales Integer\nData\n\n"
            + "Point 8 50\nPline 2\n8 50\n8.5 50.5\nRegion 1\n  4\n8 50\n8.5 50\n8 50.5\n8 50\n";
        // indented and with no empty points, as the KML and GPX readers expect
        const string Kml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2"">
  <Document>
    <name>Shops</name>
    <Placemark>
      <name>North</name>
      <Point><coordinates>8,50</coordinates></Point>
    </Placemark>
    <Placemark>
      <name>Mid</name>
      <LineString><coordinates>8,50 8.5,50.5</coordinates></LineString>
    </Placemark>
    <Placemark>
      <name>South</name>
      <Polygon><outerBoundaryIs><LinearRing><coordinates>8,50 8.5,50 8,50.5 8,50</coordinates></LinearRing></outerBoundaryIs></Polygon>
    </Placemark>
  </Document>
</kml>";
        const string Gpx = @"<?xml version=""1.0""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <wpt lat=""50"" lon=""8"">
    <ele>1000</ele>
    <name>North</name>
  </wpt>
  <rte>
    <name>Mid</name>
    <number>1500</number>
    <rtept lat=""50"" lon=""8""><ele>1</ele></rtept>
    <rtept lat=""50.5"" lon=""8.5""><ele>2</ele></rtept>
  </rte>
  <trk>
    <name>South</name>
    <number>2500</number>
    <trkseg>
      <trkpt lat=""50"" lon=""8""><ele>1</ele></trkpt>
      <trkpt lat=""50.5"" lon=""8.5""><ele>2</ele></trkpt>
    </trkseg>
  </trk>
</gpx>";

        // J10: an exported line or area read back from KML keeps its points to the microdegree, as a
        // point does: 8.2 is 8200000, not 8199999 (8.2 * 1E6 lies just below it in floating point).
        [Fact]
        public void Kml_LineAndAreaPointsReadBackToTheMicrodegree()
        {
            string file = Path.Combine(_dir, "shops.kml");
            File.WriteAllText(file, Kml.Replace("8,50 8.5,50.5", "8.2,50.2 8.5,50.5").Replace("8,50 8.5,50 8,50.5 8,50", "8.2,50.2 8.5,50 8,50.5 8.2,50.2"));
            string[] rows = Rows(Import(new KMLImportFilter(), file));
            Assert.Equal(2, rows.Count(r => r.EndsWith(" 8200000,50200000")));
        }

        // J9 GPX: the names of a route's points (rtept children) are the points', not the route's:
        // the route keeps its own name.
        [Fact]
        public void GpxRoute_KeepsItsNameOverItsPointsNames()
        {
            string file = Path.Combine(_dir, "route.gpx");
            File.WriteAllText(file, Gpx.Replace("<ele>1</ele></rtept>", "<name>First</name></rtept>").Replace("<ele>2</ele></rtept>", "<name>Last</name></rtept>"));
            Assert.Contains("Line Mid 1500 8000000,50000000", Rows(Import(new GPXImportFilter(), file), "Route number"));
        }

        // J9 GPX: track points written self-closing, as many GPS tools write them, are the track's points.
        [Fact]
        public void GpxTrack_KeepsItsSelfClosingPoints()
        {
            string file = Path.Combine(_dir, "track.gpx");
            File.WriteAllText(file, Gpx.Replace("><ele>1</ele></trkpt>", "/>").Replace("><ele>2</ele></trkpt>", "/>"));
            Assert.Contains("Line South 2500 8000000,50000000", Rows(Import(new GPXImportFilter(), file), "Track number"));
        }

        // J9 GPX: waypoints and route points written self-closing are imported as well.
        [Fact]
        public void GpxWaypointAndRoute_KeepTheirSelfClosingPoints()
        {
            string file = Path.Combine(_dir, "points.gpx");
            File.WriteAllText(file, Gpx.Replace(">\n    <ele>1000</ele>\n    <name>North</name>\n  </wpt>", "/>").Replace("><ele>1</ele></rtept>", "/>").Replace("><ele>2</ele></rtept>", "/>"));
            Assert.Equal(new[] { "Line Mid 1500 8000000,50000000", "Line South 2500 8000000,50000000", "Point  8000000,50000000" }, Rows(Import(new GPXImportFilter(), file), "Route number", "Track number"));
        }

        // J9 KMZ: of several KML files in the archive the first, its main document, is imported.
        [Fact]
        public void Kmz_WithSeveralKmlFiles_ImportsItsMainDocument()
        {
            string file = Path.Combine(_dir, "shops.kmz");
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("doc.kml", Kml);
                zip.AddEntry("other.kml", Kml.Replace("North", "Other"));
                zip.Save(file);
            }
            Assert.Contains("Point North 8000000,50000000", Rows(Import(new KMLImportFilter(), file)));
        }

        // J9 KMZ: the KML document may lie in a folder of the archive ("kmz.../doc.kml"); its placemark is imported all the same.
        [Fact]
        public void Kmz_WithItsKmlInAFolderOfTheArchive_ImportsItsPlacemarks()
        {
            string file = Path.Combine(_dir, "shops.kmz");
            string folderName = "kmz" + Guid.NewGuid().ToString("N");
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry(folderName + "/doc.kml", Kml.Replace("North", "Inner"));
                zip.Save(file);
            }
            try { Assert.Contains("Point Inner 8000000,50000000", Rows(Import(new KMLImportFilter(), file))); }
            finally { try { System.IO.Directory.Delete(Path.Combine(Path.GetTempPath(), folderName), true); } catch (IOException) { } }
        }

        // J9: an import cancelled while the file is read (here at its second object, a wizard's
        // progress cancels so) imports nothing, not the objects read before the cancel.
        [Theory]
        [InlineData(typeof(KMLImportFilter), "shops.kml", Kml)]
        [InlineData(typeof(GPXImportFilter), "shops.gpx", Gpx)]
        public void Import_CancelledWhileTheFileIsRead_ImportsNothing(Type filter, string name, string content)
        {
            string file = Path.Combine(_dir, name);
            File.WriteAllText(file, content);
            int steps = 0;
            ProgressHandler cancel = p => { if (p.ID == "Progress_AnalyzeTemplate" && ++steps == 2) p.CancelAll(); };
            _backend.ProgressStep += cancel;
            try { Assert.Empty(Import(Activator.CreateInstance(filter), file)); }
            finally { _backend.ProgressStep -= cancel; }
        }

        // J9 RX5: a layer named with umlauts imports back under its name (the file holds it in the code page of its texts).
        [Fact]
        public void Rx5_LayerNameWithUmlautsImportsBack()
        {
            ILayer layer = CreateLayer(LayerType.Polygon);
            layer.Name = "L\u00e4den S\u00fcd\u00df";
            string file = Path.Combine(_dir, "Shops.rx5");
            Export(new Rx5ExportFilter(), layer, file);
            Assert.Equal("L\u00e4den S\u00fcd\u00df", Assert.Single(Import(new Rx5ImportFilter(), file)).Name);
        }

        // J10 MID/MIF: a layer with umlauts in a column's name is taken as a template and imports back
        // (CanImport read the header as UTF-8 under Mono and failed on the name's Latin-1 bytes).
        [Fact]
        public void MidMif_ColumnNameWithUmlautsImportsBack()
        {
            ILayer layer = CreateLayer(LayerType.Polygon);
            layer.StartTransaction("TA_Test");
            layer.AddColumn(layer.ColumnCount, "Stra\u00dfe", ColumnType.String, 0);
            layer[layer.ColumnCount - 1, 0] = "M\u00fcllerstra\u00dfe 5";
            layer.CommitTransaction();
            string file = Path.Combine(_dir, "Shops.mif");
            Export(new MidMifExportFilter(), layer, file);
            Assert.True((bool)Call(new MidMifImportFilter(), "CanImportLicensed", file));
            Assert.Equal(Rows(new[] { layer }, "Stra\u00dfe", "Sales"), Rows(Import(new MidMifImportFilter(), file), "Stra\u00dfe", "Sales"));
        }

        // MID/MIF: an area's centroid inside the area (here off its middle) imports back as it was
        // (the export writes CENTER for a centroid inside the area; writing it only for a centroid
        // in a hole or outside would make the import compute a new one).
        [Fact]
        public void MidMif_CentroidInsideTheAreaImportsBack()
        {
            ILayer layer = _project.CreateLayer("Shops", LayerType.Polygon, Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            Point[] square = { new Point(8000000, 50000000), new Point(8500000, 50000000), new Point(8500000, 50500000), new Point(8000000, 50500000), new Point(8000000, 50000000) };
            UnboundGeoObject area = new UnboundGeoObject(new[] { square }, new Point(8100000, 50100000));
            area.Repair(layer.Type);
            layer[0, layer.InsertGeoObject(area)] = "North";
            layer.CommitTransaction();
            string file = Path.Combine(_dir, "Shops.mif");
            Export(new MidMifExportFilter(), layer, file);

            ILayer imported = Assert.Single(Import(new MidMifImportFilter(), file));
            imported.OpenOnce();
            Assert.Equal(new Point(8100000, 50100000), imported.GetGeoObject(0).Centroid);
        }

        // J9 MID/MIF: a text with quotes imports back as written (the MID file doubles each quote
        // inside a text, as the export writes it; the import kept both).
        [Fact]
        public void MidMif_TextWithQuotesImportsBack()
        {
            ILayer layer = CreateLayer(LayerType.Polygon);
            layer.StartTransaction("TA_Test");
            layer[0, 0] = "No \"1\"";
            layer.CommitTransaction();
            string file = Path.Combine(_dir, "Shops.mif");
            Export(new MidMifExportFilter(), layer, file);
            Assert.Equal(Rows(new[] { layer }, "Sales"), Rows(Import(new MidMifImportFilter(), file), "Sales"));
        }

        // J9 MID/MIF: a multipoint is taken as its first point (the object's header counted all its
        // points, one of them written: the next bytes were read as its other points).
        [Fact]
        public void MidMif_MultipointIsItsFirstPoint()
        {
            string file = Path.Combine(_dir, "multi.mif");
            File.WriteAllText(file, Mif.Remove(Mif.IndexOf("Point 8 50")) + "Multipoint 2\n8.5 52\n9.5 52\nPoint 8 50\n");
            File.WriteAllText(Path.ChangeExtension(file, ".mid"), "\"North\",1000\n\"Mid\",1500\n");
            ILayer points = Assert.Single(Import(new MidMifImportFilter(), file));
            Assert.Equal(new[] { "8500000,52000000", "8000000,50000000" }, new[] { 0, 1 }.Select(i => string.Join(" ", points.GetGeoObject(i).GetCoords(0).Select(p => p.X + "," + p.Y))));
        }

        [Fact]
        public void MidMif_ObjectsOfKindsNotImportedKeepTheirAttributeRows()
        {
            string file = Path.Combine(_dir, "kinds.mif");
            File.WriteAllText(file, Mif.Replace("Pline 2", "Ellipse 8 50 9 51\nText \"Hi\"\n8 50 9 51\nPline 2"));
            File.WriteAllText(Path.ChangeExtension(file, ".mid"), "\"North\",1000\n\"Oval\",1\n\"Note\",2\n\"Mid\",1500\n\"South\",2500\n");
            Assert.Equal(new[] { "Line Mid 1500 8000000,50000000", "Point North 1000 8000000,50000000", "Polygon South 2500 8000000,50000000" },
                Rows(Import(new MidMifImportFilter(), file), "Sales"));
        }

        // Files written as other programs write them: a point, a line and a polygon (GPX: a waypoint,
        // a route and a track), named North, Mid and South, with the values 1000, 1500 and 2500.
        [Theory]
        [InlineData(typeof(MidMifImportFilter), "shops.mif", Mif, "\"North\",1000\n\"Mid\",1500\n\"South\",2500\n", "Sales",
            "Line Mid 1500 8000000,50000000|Point North 1000 8000000,50000000|Polygon South 2500 8000000,50000000")]
        [InlineData(typeof(KMLImportFilter), "shops.kml", Kml, null, "",
            "Line Mid 8000000,50000000|Point North 8000000,50000000|Polygon South 8000000,50000000")]
        [InlineData(typeof(KMLImportFilter), "shops.kmz", Kml, null, "",
            "Line Mid 8000000,50000000|Point North 8000000,50000000|Polygon South 8000000,50000000")]
        [InlineData(typeof(GPXImportFilter), "shops.gpx", Gpx, null, "Elevation|Route number|Track number",
            "Line Mid 1500 8000000,50000000|Line South 2500 8000000,50000000|Point North 1000 8000000,50000000")]
        public void ImportGivesTheObjectsAndValues(Type importFilter, string name, string text, string mid, string columns, string expected)
        {
            string file = Path.Combine(_dir, name);
            if (name.EndsWith(".kmz"))
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("doc.kml", text);
                    zip.Save(file);
                }
            else
                File.WriteAllText(file, text);
            if (mid != null)
                File.WriteAllText(Path.ChangeExtension(file, ".mid"), mid);
            ILayer[] imported = Import(Activator.CreateInstance(importFilter), file);
            Assert.Equal(expected.Split('|'), Rows(imported, columns.Split('|')));
        }
    }
}
