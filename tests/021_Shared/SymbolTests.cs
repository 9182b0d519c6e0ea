using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Shared
{
    /// <summary>
    /// The default symbol that points and pictograms are drawn with (J19).
    /// </summary>
    public class SymbolTests
    {
        // Its image shows pixels in the variable colour, which the symbol's colour replaces.
        [Fact]
        public void DefaultSymbol_DrawsInItsVariableColour()
        {
            SymbolDescription symbol = SymbolDescription.CreateDefault();
            int variable = 0;
            using (Bitmap image = new Bitmap(symbol.OriginalImage))
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if ((image.GetPixel(x, y).ToArgb() & 0xFFFFFF) == (symbol.VariableColor.ToArgb() & 0xFFFFFF) && image.GetPixel(x, y).A == 255)
                            variable++;
            Assert.True(variable > 100);
        }
    }
}
