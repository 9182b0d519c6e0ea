using System;
using System.IO;
using SymeLor.GeoMarketing.Backend.Geocoder;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Countries
{
    /// <summary>
    /// J61 and geocoding during J8 in Sweden: a street named with the written-out saint ("Sankt",
    /// "Sankta") normalises as the same street written with its usual abbreviation ("S:t",
    /// "S:ta"), so the two forms match.
    /// </summary>
    public class SwedenSaintAbbreviationTests
    {
        static readonly Lazy<Backend.Backend> Backend = new Lazy<Backend.Backend>(() =>
            new Backend.Backend(Path.Combine(Path.GetTempPath(), "countries-" + Guid.NewGuid().ToString("N"))));

        [Theory]
        [InlineData("Sankt Eriksgatan 5", "S:t Eriksgatan 5")]
        [InlineData("Sankta Gertruds väg 3", "S:ta Gertruds väg 3")]
        public void Sweden_SaintWrittenOut_NormalisesAsItsAbbreviation(string writtenOut, string abbreviated)
        {
            ICountryPlugin plugin = Backend.Value.GetCountryPlugin("SE");
            Assert.Equal(plugin.NormalizeInputStreetName(abbreviated), plugin.NormalizeInputStreetName(writtenOut));
            Assert.Equal(plugin.NormalizeStreetName(abbreviated), plugin.NormalizeStreetName(writtenOut));
        }
    }
}
