/*
 * Writes small Regio5 compound files with OpenMcdf, converts them through a real Backend into .rgx
 * projects, and checks the result. For a point layer it checks type, count, projection, column
 * name, values and centroids; for a layer it checks the name, and for an empty layout its size.
 * WriteLegacyPointProject lays out a "Header" stream and one layer container stream in the order
 * the reader consumes them. The remaining tests run without a backend: transverse cylindrical
 * unprojection, charset round trips for each supported encoding, and the style structs keeping
 * their marshalled sizes and reading back through Regio5AttributeTable. Each backend test uses its
 * own temp directory, closes the project, runs pending finalizers, disposes the backend, and then
 * deletes the directory, ignoring IOException.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using OpenMcdf;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Compatibility
{
    /// <summary>
    /// Reading of legacy Regio5 documents: a compound file converted into a project (J17), and
    /// the style records that the RX5 export writes and the reader reads.
    /// </summary>
    [Collection("Backend")]
    public class Regio5ReadingTests
    {
        [Fact]
        public void LegacyPointLayer_ConvertsIntoProjectWithValuesAndProjection()
        {
            // A 14-byte code; bytes 2 to 5 hold the central meridian in millionths of a degree, so
            // 10000000 is the 10 degrees in the comment.
            byte[] code = new byte[14];
            code[0] = 64;   // strongly stretched cylindrical, central meridian 10 degrees
            System.BitConverter.GetBytes(10000000).CopyTo(code, 2);
            Regio5Projection projection = new Regio5Projection(code);
            // Each point pairs with the sales value at the same index.
            Point[] points = { new Point(1000000, 2000000), new Point(1500000, 2500000) };
            int[] sales = { 1000, 2500 };

            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string legacy = Path.Combine(dir, "old.rg5");
            WriteLegacyPointProject(legacy, projection, points, sales);

            // As the Api's RegioApplication creates the Backend and converts (ConvertRg6Project).
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                // The converted project is closed at once and reopened from disk, so the checks
                // read what was written, not state still held in memory.
                backend.ConvertOldProject(legacy, Path.Combine(dir, "new.rgx")).Close();
                project = backend.OpenProject(Path.Combine(dir, "new.rgx"));
                ILayer layer = (ILayer)project.MemberByName("Shops");
                // OpenOnce and CloseOnce bracket every read of the layer.
                layer.OpenOnce();
                Assert.Equal(LayerType.Point, layer.Type);
                Assert.Equal(2, layer.ObjectCount);
                // The converted layer must carry the code that the same Regio5Projection creates.
                Assert.Equal(projection.CreateProjectionCode(), layer.DefaultProjection.ProjectionCode);
                // "Sales" is expected as the last column.
                int column = layer.ColumnCount - 1;
                Assert.Equal("Sales", layer.GetColumn(column).Name);
                for (int i = 0; i < 2; i++)
                {
                    // The object key serves as the index into sales and points, so values are
                    // matched to their source whatever order the layer holds them in.
                    int original = layer.GetObjectKey(i);
                    Assert.Equal(sales[original], System.Convert.ToInt32(layer[column, i]));
                    // The centroid is compared with the projection's own Unproject of the written
                    // point, so this test does not fix the formula itself.
                    Assert.Equal(projection.Unproject(points[original]), layer.GetObjectCentroid(i));
                }
                layer.CloseOnce();
            }
            finally
            {
                if (project != null)
                    project.Close();
                // Runs pending finalizers of objects the test has dropped before the backend is
                // disposed and the directory deleted.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                // An IOException while deleting is swallowed, so a leftover locked file does not
                // fail the test.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // J17: a legacy layer named with umlauts keeps its name (Regio5 wrote it in the code page of the layer's texts).
        [Fact]
        public void LegacyLayerNamedWithUmlauts_ConvertsUnderItsName()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The name goes through the writer, which encodes it with code page 1252.
            WriteLegacyPointProject(Path.Combine(dir, "old.rg5"), new Regio5Projection(new byte[14]), new[] { new Point(1000000, 2000000) }, new[] { 1000 }, "L\u00e4den S\u00fcd");
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            try
            {
                IProject project = backend.ConvertOldProject(Path.Combine(dir, "old.rg5"), Path.Combine(dir, "new.rgx"));
                // The layer is looked up under its Unicode name, so the reader must decode the
                // name with the same code page.
                Assert.NotNull(project.MemberByName("L\u00e4den S\u00fcd"));
                project.Close();
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // J17: a legacy layout without elements converts into a layout of its size.
        [Fact]
        public void LegacyEmptyLayout_ConvertsIntoLayoutOfItsSize()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // A hand-built document: the "Header" stream lists one resource that points to stream
            // "7".
            using (RootStorage root = RootStorage.Create(Path.Combine(dir, "old.rg5")))
            {
                using (CfbStream s = root.CreateStream("Header"))
                using (BinaryWriter bw = new BinaryWriter(s))
                {
                    bw.Write(new byte[128]); bw.Write(5); bw.Write(1); bw.Write(0L);
                    bw.Write((short)1); bw.Write((short)0); bw.Write(0); bw.Write(0);
                    byte[] resource = new byte[124];   // resource record of a layout
                    // The id 7 matches the stream created as "7", and the name at offset 4 is the
                    // one looked up through MemberByName below.
                    System.BitConverter.GetBytes(7).CopyTo(resource, 0);
                    Encoding.Default.GetBytes("Empty page").CopyTo(resource, 4);
                    bw.Write(resource.Length); bw.Write(resource);
                }
                using (CfbStream s = root.CreateStream("7"))
                using (BinaryWriter bw = new BinaryWriter(s))
                {
                    bw.Write(new byte[128]); bw.Write(5); bw.Write(1); bw.Write(0L);
                    // The two values written after the leading fields are the size the converted
                    // layout must report.
                    bw.Write(21000); bw.Write(29700); bw.Write(new byte[36]);   // layout header: no elements
                    bw.Write((short)0);   // no layer containers
                }
            }
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                backend.ConvertOldProject(Path.Combine(dir, "old.rg5"), Path.Combine(dir, "new.rgx")).Close();
                project = backend.OpenProject(Path.Combine(dir, "new.rgx"));
                ILayout layout = (ILayout)project.MemberByName("Empty page");
                Assert.NotNull(layout);
                layout.OpenOnce();
                Assert.Equal(new Size(21000, 29700), layout.Size);
                layout.CloseOnce();
            }
            finally
            {
                if (project != null)
                    project.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // A Regio5 document as Regio5Project reads it: the "Header" stream lists one layer
        // container (stream "1") that holds one point layer "Shops" with an integer column "Sales".
        internal static void WriteLegacyPointProject(string file, Regio5Projection projection, Point[] points, int[] values, string layerName = "Shops")
        {
            // Per-object attribute data: one int column takes 4 bytes. Each object record states
            // its length as 80 + tableSize and holds exactly one int value.
            const int tableSize = 4;
            using (RootStorage root = RootStorage.Create(file))
            {
                using (CfbStream s = root.CreateStream("Header"))
                using (BinaryWriter bw = new BinaryWriter(s))
                {
                    bw.Write(new byte[128]); bw.Write(5); bw.Write(1); bw.Write(0L);
                    bw.Write((short)1); bw.Write((short)0); bw.Write(0); bw.Write(0);
                    // The buffer covers the three parts in the comment. The type at offset 104 and
                    // the name at 124 + 264 + 2 + 4 both fall inside it.
                    byte[] resource = new byte[124 + 264 + 2 + 106];   // resource record, container head, one layer entry
                    // The id 1 matches the container stream created below as "1".
                    System.BitConverter.GetBytes(1).CopyTo(resource, 0);
                    System.BitConverter.GetBytes((short)1).CopyTo(resource, 104);   // layer container
                    Encoding.GetEncoding(1252).GetBytes(layerName).CopyTo(resource, 124 + 264 + 2 + 4);
                    bw.Write(resource.Length); bw.Write(resource);
                }
                using (CfbStream s = root.CreateStream("1"))
                using (BinaryWriter bw = new BinaryWriter(s))
                {
                    // Container stream: the same leading fields as the header, then the projection
                    // via WriteTo.
                    bw.Write(new byte[128]); bw.Write(5); bw.Write(1); bw.Write(0L); bw.Write(new byte[260]);
                    bw.Write((short)1); bw.Write((short)0);
                    projection.WriteTo(bw);
                    bw.Write(0); bw.Write(0L);   // no shared point block

                    bw.Write((short)2); bw.Write((short)0); bw.Write(0L); bw.Write(0L); bw.Write(new byte[100]);   // point layer
                    bw.Write(points.Length); bw.Write((short)1); bw.Write((short)0);
                    // The total object data, points.Length * (80 + tableSize), must agree with the
                    // per-object lengths written in the loop.
                    bw.Write(points.Length * (80 + tableSize)); bw.Write(0L); bw.Write(0); bw.Write(tableSize);
                    // The same symbol and font are written both into the layer's defaults and into
                    // the attribute table at the end.
                    TpSymbol symbol = new TpSymbol { ResourceID = 1, lSize = 10 };
                    TpFont font = new TpFont { lfHeight = 10, BkMode = 1 };
                    symbol.WriteTo(bw); new TpBrush().WriteTo(bw); new TpPen().WriteTo(bw);
                    font.WriteTo(bw); new TpArrow().WriteTo(bw); new TpShadow().WriteTo(bw);
                    bw.Write(1); bw.Write(0); bw.Write(0);
                    bw.Write(0.0); bw.Write(40000.0); bw.Write(0.0); bw.Write(40000.0);
                    font.WriteTo(bw); bw.Write(0L);

                    // The column record is padded to 200 bytes: the id (4), the 32-byte name and
                    // three shorts (6) make 42, hence 200 - 42.
                    bw.Write(new byte[12]); bw.Write(1);   // one column, original ID 3, integer, visible
                    byte[] name = new byte[32];
                    Encoding.Default.GetBytes("Sales").CopyTo(name, 0);
                    bw.Write(3); bw.Write(name); bw.Write((short)1); bw.Write((short)0); bw.Write((short)1);
                    bw.Write(new byte[200 - 42]);
                    bw.Write(new byte[16]); bw.Write(3); bw.Write(0L); bw.Write(0); bw.Write(1); bw.Write(3);
                    bw.Write(0); bw.Write(0);   // no labels of objects, no label table

                    for (int i = 0; i < points.Length; i++)
                    {
                        // Each object starts with its record length and an id counting up from
                        // 100.
                        bw.Write(80 + tableSize); bw.Write(100 + i); bw.Write((short)4); bw.Write((short)0);
                        bw.Write(new byte[24]); bw.Write(0); bw.Write(0);
                        // This int is the 4 bytes counted in tableSize.
                        bw.Write(values[i]);
                        for (int k = 0; k < 3; k++)
                        {
                            bw.Write(points[i].X); bw.Write(points[i].Y);
                        }
                        bw.Write(i); bw.Write(0L);
                    }
                    // A count followed by the indices 0 to n-1.
                    bw.Write(points.Length);
                    for (int i = 0; i < points.Length; i++)
                        bw.Write(i);

                    // Attribute table: one brush, pen, symbol and font, no arrows, no shadows.
                    bw.Write(new byte[16]); bw.Write(1); new TpBrush().WriteTo(bw);
                    bw.Write(new byte[12]); bw.Write(1); new TpPen().WriteTo(bw);
                    bw.Write(new byte[12]); bw.Write(1); symbol.WriteTo(bw);
                    bw.Write(new byte[12]); bw.Write(1); font.WriteTo(bw);
                    bw.Write(new byte[12]); bw.Write(0);
                    bw.Write(new byte[12]); bw.Write(0);
                }
            }
        }

        // A point projected transverse cylindrical (code 192, the spherical transverse Mercator,
        // central meridian 9 degrees) unprojects back to itself (the latitude was its cosine).
        [Fact]
        public void TransverseCylindricalProjection_UnprojectsAProjectedPointBack()
        {
            byte[] code = new byte[14];
            code[0] = 192;
            System.BitConverter.GetBytes(9000000).CopyTo(code, 2);
            Regio5Projection projection = new Regio5Projection(code);
            // The origin unprojects to the central meridian on the equator: 9 degrees, latitude 0.
            Assert.Equal(new Point(9000000, 0), projection.Unproject(new Point(0, 0)));
            // the central meridian keeps its length: the radius in logical units from its point at y = 2e8
            double r = 2e8 / (projection.Unproject(new Point(0, 200000000)).Y * 1e-6 * Math.PI / 180);
            // 12 degrees east is 3 degrees east of the 9-degree central meridian.
            double lambda = 3 * Math.PI / 180, phi = 50 * Math.PI / 180;   // 12 E 50 N
            // The spherical transverse Mercator forward step: x = r·atanh(b) and y = r·atan(tan φ
            // / cos λ). For 50 N and 3 degrees east, b = 0.64279 × 0.052336 ≈ 0.033641.
            double b = Math.Cos(phi) * Math.Sin(lambda);
            Point back = projection.Unproject(new Point((int)Math.Round(r * 0.5 * Math.Log((1 + b) / (1 - b))), (int)Math.Round(r * Math.Atan(Math.Tan(phi) / Math.Cos(lambda)))));
            // A tolerance of 3 millionths of a degree absorbs the rounding of x and y to integers.
            Assert.InRange(back.X, 12000000 - 3, 12000000 + 3);
            Assert.InRange(back.Y, 50000000 - 3, 50000000 + 3);
        }

        // The charset byte the RX5 export writes for each encoding it offers reads back as that
        // encoding (Japanese and Korean were written as the default charset 1).
        [Fact]
        public void SupportedEncodings_ReadBackFromTheirCharSet()
        {
            // Each supported encoding is turned into its charset byte and back, and it must come
            // back as the same encoding.
            foreach (Encoding encoding in Regio5AttributeTable.SupportedEncodings)
                Assert.Equal(encoding, Regio5AttributeTable.CharSetToEncoding(Regio5AttributeTable.EncodingToCharSet(encoding)));
        }

        [Fact]
        public unsafe void StyleRecords_KeepTheirFileSizeAndReadBack()
        {
            // The marshalled sizes must stay fixed, because the records are read and written at
            // these lengths.
            Assert.Equal(32, Marshal.SizeOf(typeof(TpBrush)));
            Assert.Equal(64, Marshal.SizeOf(typeof(TpPen)));
            Assert.Equal(276, Marshal.SizeOf(typeof(TpSymbol)));
            Assert.Equal(76, Marshal.SizeOf(typeof(TpFont)));
            Assert.Equal(24, Marshal.SizeOf(typeof(TpArrow)));
            Assert.Equal(20, Marshal.SizeOf(typeof(TpShadow)));

            // Colors are stored as 0x00BBGGRR, so 0x0000FF reads back as red and, in the pen,
            // 0xFF0000 reads back as blue.
            TpBrush brush = new TpBrush { Type = 1, Color1 = 0x0000FF };
            TpPen pen = new TpPen { NumItems = 1, bFix = 1 };
            // BkMode 1 reads back as a transparent background for the pen part.
            pen.Item1 = new TpPenItem { Style = 0, Width = 30, Color1 = 0xFF0000, BkMode = 1 };
            // lfWeight 700 reads back with the Bold style bit set.
            TpFont font = new TpFont { lfHeight = 12, lfWeight = 700, TextColor = 0x00FF00, BkMode = 1 };
            byte[] face = Encoding.Default.GetBytes("Arial");
            // The face name is copied byte by byte into the fixed buffer, which is why the method
            // is unsafe.
            for (int i = 0; i < face.Length; i++)
                font._lfFaceName[i] = face[i];
            TpArrow arrow = new TpArrow { EndStyle = 3, EndWidth = 4, EndLength = 5 };
            // The offset (2, 3) reads back as (2, -3), with the y sign flipped.
            TpShadow shadow = new TpShadow { szOffset = new Size(2, 3), Color = 0 };

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            brush.WriteTo(bw);
            pen.WriteTo(bw);
            font.WriteTo(bw);
            arrow.WriteTo(bw);
            shadow.WriteTo(bw);
            // 32 + 64 + 76 + 24 + 20 = 216 bytes; the symbol is not written here, so only these
            // five records are read.
            Assert.Equal(32 + 64 + 76 + 24 + 20, ms.Length);

            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms);
            // Records are read in the order they were written; the arrow is read into the pen
            // description's EndArrow.
            BrushDescription b = BrushDescription.CreateDefault();
            Regio5AttributeTable.ReadBrushDescription(br, ref b);
            PenDescription pd = PenDescription.CreateDefault();
            Regio5AttributeTable.ReadPenDescription(br, ref pd);
            FontDescription fd = FontDescription.CreateDefault();
            float angle = 0;
            Encoding encoding = null;
            Regio5AttributeTable.ReadFontDescription(br, ref fd, ref angle, ref encoding);
            Regio5AttributeTable.ReadArrowDescription(br, ref pd);
            ShadowDescription sd = ShadowDescription.CreateDefault();
            Regio5AttributeTable.ReadShadowDescription(br, ref sd);

            Assert.Equal(BrushType.Solid, b.Type);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), b.Foreground.ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), pd.Parts[0].Foreground.ToArgb());
            Assert.Equal(Color.Transparent, pd.Parts[0].Background);
            Assert.Equal("Arial", fd.FontFamily);
            Assert.True((fd.Style & FontStyle.Bold) != 0);
            Assert.Equal(ArrowStyle.VArrow, pd.EndArrow.Style);
            Assert.Equal(new PointF(2, -3), sd.Offset);
            // The reader ending exactly at the stream's length shows that every read consumed its
            // record's full size.
            Assert.Equal(ms.Length, ms.Position);
        }
    }
}
