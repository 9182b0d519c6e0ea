using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using OpenMcdf;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Storage;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Compatibility
{
    /// <summary>
    /// Reading of legacy Regio5 documents: a compound file whose container stream holds the
    /// projection, and the style records that the RX5 export writes and the reader reads.
    /// </summary>
    public class Regio5ReadingTests
    {
        [Fact]
        public void ContainerStream_ProjectionReadBackThroughStorage()
        {
            byte[] code = new byte[14];
            code[0] = 64;   // strongly stretched cylindrical, central meridian 10 degrees
            System.BitConverter.GetBytes(10000000).CopyTo(code, 2);
            Regio5Projection written = new Regio5Projection(code);

            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (RootStorage root = RootStorage.Create(file))
            {
                using (CfbStream s = root.CreateStream("Header"))
                    s.Write(new byte[128], 0, 128);
                using (CfbStream s = root.CreateStream("1"))
                using (BinaryWriter bw = new BinaryWriter(s))
                    written.WriteTo(bw);
            }

            Regio5Projection read;
            using (SS_Storage storage = new SS_Storage(file))
            {
                Assert.Equal(128, storage.OpenStream("Header").Length);
                using (BinaryReader br = new BinaryReader(storage.OpenStream("1")))
                    read = new Regio5Projection(br);
            }
            File.Delete(file);

            Assert.Equal(written.CreateProjectionCode(), read.CreateProjectionCode());
            Assert.Equal(10000000, System.BitConverter.ToInt32(read.CreateProjectionCode(), 2));
            Point p = new Point(1000000, 2000000);
            Assert.Equal(written.Unproject(p), read.Unproject(p));
        }

        [Fact]
        public unsafe void StyleRecords_KeepTheirFileSizeAndReadBack()
        {
            Assert.Equal(32, Marshal.SizeOf(typeof(TpBrush)));
            Assert.Equal(64, Marshal.SizeOf(typeof(TpPen)));
            Assert.Equal(276, Marshal.SizeOf(typeof(TpSymbol)));
            Assert.Equal(76, Marshal.SizeOf(typeof(TpFont)));
            Assert.Equal(24, Marshal.SizeOf(typeof(TpArrow)));
            Assert.Equal(20, Marshal.SizeOf(typeof(TpShadow)));

            TpBrush brush = new TpBrush { Type = 1, Color1 = 0x0000FF };
            TpPen pen = new TpPen { NumItems = 1, bFix = 1 };
            pen.Item1 = new TpPenItem { Style = 0, Width = 30, Color1 = 0xFF0000, BkMode = 1 };
            TpFont font = new TpFont { lfHeight = 12, lfWeight = 700, TextColor = 0x00FF00, BkMode = 1 };
            byte[] face = Encoding.Default.GetBytes("Arial");
            for (int i = 0; i < face.Length; i++)
                font._lfFaceName[i] = face[i];
            TpArrow arrow = new TpArrow { EndStyle = 3, EndWidth = 4, EndLength = 5 };
            TpShadow shadow = new TpShadow { szOffset = new Size(2, 3), Color = 0 };

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            brush.WriteTo(bw);
            pen.WriteTo(bw);
            font.WriteTo(bw);
            arrow.WriteTo(bw);
            shadow.WriteTo(bw);
            Assert.Equal(32 + 64 + 76 + 24 + 20, ms.Length);

            ms.Position = 0;
            BinaryReader br = new BinaryReader(ms);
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
            Assert.Equal(ms.Length, ms.Position);
        }
    }
}
