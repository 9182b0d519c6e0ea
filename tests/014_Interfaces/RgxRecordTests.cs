using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Interfaces
{
    /// <summary>
    /// The project file stores the RGX_* records as raw bytes (WriteTo/ReadFrom copy sizeof(T)
    /// bytes, Backend seeks by these sizes), so each record must keep the size the format has.
    /// </summary>
    public class RgxRecordTests
    {
        [Fact]
        public unsafe void RgxRecords_KeepTheSizesTheProjectFileUses()
        {
            Assert.Equal(32, sizeof(RGX_ProjectHeader));
            Assert.Equal(12, sizeof(RGX_BlockHeader));
            Assert.Equal(150, sizeof(RGX_TocProjectMember));
            Assert.Equal(150, sizeof(RGX_TocLayer));
            Assert.Equal(150, sizeof(RGX_TocLayout));
            Assert.Equal(150, sizeof(RGX_TocResource));
            Assert.Equal(150, sizeof(RGX_TocFolder));
            Assert.Equal(16, sizeof(RGX_BoundingBox));
            Assert.Equal(44, sizeof(RGX_GeoObjectHeader));
            Assert.Equal(24, sizeof(RGX_ObjectPartHeader));
            Assert.Equal(40, sizeof(RGX_TileDescription));
            Assert.Equal(88, sizeof(RGX_LayerAllocationData));
            Assert.Equal(13, sizeof(RGX_SegmentReference));
            Assert.Equal(17, sizeof(RGX_BrushDescription));
            Assert.Equal(71, sizeof(RGX_PenDescription));
            Assert.Equal(40, sizeof(RGX_SymbolDescription));
            Assert.Equal(87, sizeof(RGX_FontDescription));
            Assert.Equal(21, sizeof(RGX_ShadowDescription));
        }

        // A family name of the full 32 chars leaves no NUL in the name area; reading it must stop
        // at the area's end and not run on into the style byte.
        [Fact]
        public void RgxFontDescription_KeepsAFamilyNameThatFillsTheNameArea()
        {
            FontDescription fd = FontDescription.CreateDefault();
            fd.FontFamily = "Abcdefghijklmnopqrstuvwxyz Sans1";
            fd.Style = FontStyle.Bold;

            FontDescription read = new RGX_FontDescription(fd).ToFontDescription();

            Assert.Equal(fd.FontFamily, read.FontFamily);
            Assert.Equal(FontStyle.Bold, read.Style);
        }
    }
}
