using SymeLor.GeoMarketing.Backend;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    public class LayerKeyGuesserTests
    {
        // A city layer named with a size range in thousands groups gets the size suffix, as one in
        // K does ("5.000 - 10.000" never matched: the first number had to end in a bare separator).
        [Theory]
        [InlineData("orte 5.000 - 10.000")]
        [InlineData("orte 5k-10k")]
        public void CitySizeRangeGivesTheSizeSuffix(string layerName)
        {
            Assert.Equal("SymeLor.D.06.03.5_10K", LayerKeyGuesser.BuildCityKey(layerName, "D", "SymeLor.D.06.03"));
        }
    }
}
