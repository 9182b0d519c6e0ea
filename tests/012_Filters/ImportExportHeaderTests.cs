using System;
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
    /// J9 and J10 over the real Backend: a KMZ whose KML lies in a folder of the archive, and the
    /// fixed name field of the native layer file header. The filters are licensed and the licence
    /// refuses here, so the tests call the filter code that runs after the check.
    /// </summary>
    [Collection("Backend")]
    public class ImportExportHeaderTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "f012h-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;
        readonly IProject _project;

        public ImportExportHeaderTests()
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

        const string Kml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2"">
  <Document>
    <name>Shops</name>
    <Placemark>
      <name>North</name>
      <Point><coordinates>8,50</coordinates></Point>
    </Placemark>
  </Document>
</kml>";

        // J9 KMZ: the KML document of the archive may lie in a folder of it ("files/doc.kml"); its
        // placemark is imported all the same.
        [Fact]
        public void Kmz_WithItsKmlInAFolderOfTheArchive_ImportsItsPlacemarks()
        {
            string file = Path.Combine(_dir, "shops.kmz");
            string folderName = "kmz" + Guid.NewGuid().ToString("N");
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry(folderName + "/doc.kml", Kml);
                zip.Save(file);
            }
            try
            {
                ILayer[] layers = (ILayer[])Call(new KMLImportFilter(), "ImportLicensed", _backend, _project, file, null, Folder);
                ILayer layer = Assert.Single(layers);
                layer.OpenOnce();
                Assert.Equal(1, layer.ObjectCount);
                Assert.Equal("North", layer[0, 0]);
                layer.CloseOnce();
            }
            finally
            {
                try { System.IO.Directory.Delete(Path.Combine(Path.GetTempPath(), folderName), true); } catch (IOException) { }
            }
        }

        // J10 native: with no logical name given, a layer whose name is longer than 64 characters
        // is written under its first 64 characters, so the header keeps its fixed layout and the
        // file imports back.
        [Fact]
        public void NativeExport_WithoutLogicalNameOfALongLayerName_KeepsTheHeaderLayout()
        {
            string longName = new string('S', 70);
            ILayer layer = _project.CreateLayer(longName, LayerType.Point, Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            UnboundGeoObject obj = new UnboundGeoObject(new[] { new[] { new System.Drawing.Point(8000000, 50000000) } }, new System.Drawing.Point(8000000, 50000000));
            obj.Repair(layer.Type);
            int index = layer.InsertGeoObject(obj);
            layer[0, index] = "North";
            layer.CommitTransaction();
            Assert.Equal(longName, layer.Name);

            string file = Path.Combine(_dir, "shops.lay");
            using (FileStream fs = new FileStream(file, FileMode.Create))
                Call(new NativeExportFilter(), "ExportLicensed", layer, fs, _backend, _project, null, false, null);

            Assert.Equal(longName.Substring(0, 64), new NativeImportFilter().GetName(file));
            ILayer[] imported;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                imported = (ILayer[])Call(new NativeImportFilter(), "ImportLicensed", _backend, _project, fs, null, Folder);
            ILayer back = Assert.Single(imported);
            back.OpenOnce();
            Assert.Equal(1, back.ObjectCount);
            Assert.Equal("North", back[0, 0]);
            back.CloseOnce();
        }
    }
}
