using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    public class SettingsTests
    {
        [Fact]
        public void CopyWithCheck_CarriesTheEditedOptionsOver()
        {
            Settings edited = new Settings(null);
            Settings current = new Settings(null);
            edited.SnapOnGrid = !current.SnapOnGrid;
            edited.LayoutSnapSize = current.LayoutSnapSize + 100;
            edited.TerritoryLayerNames_de = new string[] { "Gebiete", "Bezirke" };

            edited.CopyWithCheck(current);

            Assert.Equal(edited.SnapOnGrid, current.SnapOnGrid);
            Assert.Equal(edited.LayoutSnapSize, current.LayoutSnapSize);
            Assert.Equal(new string[] { "Gebiete", "Bezirke" }, current.TerritoryLayerNames_de);
        }
    }
}
