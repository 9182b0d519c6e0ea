/*
 * Exercises the layer-file import and export filters by reaching their non-public methods through
 * reflection and feeding them inputs built in memory. Call invokes a method by name and rethrows
 * the filter's own exception. TempFile puts byte content on disk for the tests that need a path.
 * Each test builds its own filter and input, so no state is shared between tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Filters
{
    /// <summary>
    /// The reading rules of the layer file filters that run without a project. The filters are
    /// licensed, and the licence always refuses here, so the tests call the code behind the check.
    /// Importing into a project and exporting a layer need the Backend's IProject and ILayer.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// Looks the method up by name alone, with no parameter types, so the name must not be
        /// overloaded among non-public instance methods.
        /// </summary>
        static object Call(object filter, string method, params object[] args)
        {
            try
            {
                return filter.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(filter, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception is what lets Assert.Throws<FormatException> in
                // the shapefile test see the filter's own exception instead of
                // TargetInvocationException.
                throw e.InnerException;
            }
        }

        static string TempFile(string extension, byte[] content)
        {
            // A random name keeps parallel or repeated runs from sharing a file, and the extension
            // is kept as given.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllBytes(file, content);
            return file;
        }

        [Fact]
        public void Native_HeaderGivesNameAndSegmentation_ButTheLicenceRefusesTheImport()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(0x1A4C4752u);              // RGL\x1A
            bw.Write((ushort)0x0C01);           // version
            bw.Write((ushort)0);
            bw.Write((byte)LayerType.Polygon);  // type at 8
            bw.Write((byte)1);                  // segmented at 9
            byte[] name = new byte[130];
            // UTF-16 "Districts" fills 18 bytes, and the rest of the 130-byte field stays zero.
            Encoding.Unicode.GetBytes("Districts").CopyTo(name, 0);
            bw.Write(name);                     // name at 10
            // 140 + 4 + 32 = 172, so the value written here equals the full length of the file
            // built.
            bw.Write(172);                      // header end at 140
            bw.Write(new byte[32]);
            string file = TempFile(".lay", ms.ToArray());

            NativeImportFilter filter = new NativeImportFilter();
            Assert.Equal("Districts", filter.GetName(file));
            Assert.True(filter.PreviewSegmented(file));
            Assert.False(filter.CanImport(file));
            File.Delete(file);
        }

        [Fact]
        public void Shp_PolygonRecordGivesItsPartsInMicroDegrees_AndBadCoordinatesAreRejected()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // The record body follows the shape type and starts with the box, the two counts, then
            // one start index per part.
            bw.Write(new byte[32]);             // bounding box
            bw.Write(2);                        // parts
            bw.Write(5);                        // points
            bw.Write(0);
            // Part starts 0 and 3 split the five points into parts of three and two.
            bw.Write(3);
            // Values are x,y pairs scaled by 1,000,000. So 8.5 becomes 8500000, and 190 becomes
            // 190 - 360 = -170, which is -170000000.
            foreach (double v in new double[] { 8.5, 50, 9, 50, 8.5, 50.5, 190, 10, -170.5, 10 })
                bw.Write(v);
            ms.Position = 0;

            ShpImportFilter filter = new ShpImportFilter();
            // The second and third elements are read back after the call, as Invoke writes ref and
            // out results into this array; args[2] then holds one box per part.
            object[] args = { new BinaryReader(ms), null, null };
            IGeoObject obj = (IGeoObject)Call(filter, "ImportPolyX", args);
            Assert.Equal(2, obj.PartCount);
            Assert.Equal(new[] { new Point(8500000, 50000000), new Point(9000000, 50000000), new Point(8500000, 50500000) }, obj.GetCoords(0));
            // longitudes past 180 degrees wrap around
            Assert.Equal(new[] { new Point(-170000000, 10000000), new Point(-170500000, 10000000) }, obj.GetCoords(1));
            Assert.Equal(2, ((BoundingBox[])args[2]).Length);

            ms = new MemoryStream();
            bw = new BinaryWriter(ms);
            bw.Write(8.5);
            // A latitude of 95 lies outside -90 to 90.
            bw.Write(95.0);
            ms.Position = 0;
            Assert.Throws<FormatException>(() => Call(filter, "ReadGeoPoint", new BinaryReader(ms)));
        }

        [Fact]
        public void MidMif_PenWidthAndPatternBecomeHostPens()
        {
            MidMifImportFilter filter = new MidMifImportFilter();

            // The arguments are pattern, width and colour. 0xFF0000 is read as red in the high
            // byte, and a width of 1 gives a zero-size layout pen.
            PenDescription hairline = (PenDescription)Call(filter, "TransformPen", 2, 1, 0xFF0000);
            Assert.Equal(SizeFixationType.Layout, hairline.Fixation);
            Assert.Equal(0f, hairline.Size);
            Assert.Equal(Color.FromArgb(255, 0, 0), hairline.Parts[0].Foreground);

            // A width of 5, below 10, is kept as a geographic size.
            PenDescription scaled = (PenDescription)Call(filter, "TransformPen", 2, 5, 0);
            Assert.Equal(SizeFixationType.Geo, scaled.Fixation);
            Assert.Equal(5f, scaled.Size);

            // widths from 10 on are tenths of a point above 10, and pattern 59 ends in an arrow
            PenDescription arrow = (PenDescription)Call(filter, "TransformPen", 59, 30, 0);
            Assert.Equal(SizeFixationType.Layout, arrow.Fixation);
            Assert.Equal((float)UnitConverter.PointToLayoutUnits(2), arrow.Size);
            Assert.Equal(ArrowStyle.TriangleArrow, arrow.EndArrow.Style);
        }

        [Fact]
        public void Kml_ColoursAreAlphaBlueGreenRed()
        {
            KMLImportFilter filter = new KMLImportFilter();
            // "7f0040ff" splits as alpha 7f, blue 00, green 40, red ff, giving ARGB(7f, ff, 40,
            // 00).
            Assert.Equal(Color.FromArgb(0x7f, 0xff, 0x40, 0x00), (Color)Call(filter, "Hex2Argb", "7f0040ff"));
            // A string too short for four bytes falls back to black.
            Assert.Equal(Color.Black, (Color)Call(filter, "Hex2Argb", "7f"));
        }

        // J9: a KML file written with no line break after its XML declaration is a KML file (the
        // template explorer listed it not, its kml element was read past).
        [Fact]
        public void Kml_WithNoLineBreakAfterTheDeclaration_CanBeImported()
        {
            string file = TempFile(".kml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><kml><Document><Placemark><Point><coordinates>8,50</coordinates></Point></Placemark></Document></kml>"));
            Assert.True((bool)Call(new KMLImportFilter(), "CanImportLicensed", file));
        }

        [Fact]
        public void FilterNamesAndLayerNamesComeFromTheResources()
        {
            Assert.Equal("SHP", new ShpImportFilter().Name);
            Assert.Equal("MID/MIF", new MidMifExportFilter().Name);
            Assert.Equal("GPX", new GPXImportFilter().Name);
            // The type is reached by name because it is not visible here; GetString formats the
            // resource text with "Shops" as its argument.
            Type strings = typeof(NativeImportFilter).Assembly.GetType("SymeLor.GeoMarketing.Filters.StringManager");
            string layerName = (string)strings.GetMethod("GetString").Invoke(null, new object[] { "Layername_KML_Areas", new object[] { "Shops" } });
            Assert.Equal("Shops KML areas", layerName);
        }
    }
}
