using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SymeLor.GeoMarketing.Backend.Geocoder;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Countries
{
    /// <summary>
    /// J61 (geocode an address) and geocoding during J8. Geocoding is licensed
    /// (SupportsFeature("Geocoder")), so these begin behind the check: at the country plug-ins the
    /// Backend loads by name and its geocoder calls.
    /// </summary>
    public class CountryPluginTests
    {
        /// <summary>The Backend, which loads the plug-ins in its constructor (LoadGeocoderCountryModules): the
        /// assembly by full name with its own version and key token.</summary>
        static readonly Lazy<Backend.Backend> Backend = new Lazy<Backend.Backend>(() =>
            new Backend.Backend(Path.Combine(Path.GetTempPath(), "countries-" + Guid.NewGuid().ToString("N"))));

        static ICountryPlugin Plugin(string code)
        {
            return Backend.Value.GetCountryPlugin(code);
        }

        /// <summary>The address as the geocoder splits it (GeocodeStreet): postcode, city main words of
        /// the normalised city, and the normalised street cut at the first house number that
        /// ParsePossibleHouseNumbers finds, with that house number formatted.</summary>
        static string[] Parse(ICountryPlugin plugin, string postcode, string city, string street)
        {
            street = plugin.NormalizeInputStreetName(street);
            List<int> numbers; List<char> letters; int[] starts, ends;
            plugin.ParsePossibleHouseNumbers(street, out numbers, out letters, out starts, out ends);
            return new[] { plugin.NormalizePostcode(postcode),
                string.Join("|", plugin.GetCityMainWords(plugin.NormalizeInputCityName(city))),
                street.Substring(0, starts[0]).Trim(), plugin.GetFormattedHouse(numbers[0], letters[0]) };
        }

        [Fact]
        public void Backend_LoadsEveryCountryPlugin_OnePerCountryCode()
        {
            // One failing constructor stops the Backend's loading, so every plug-in must come up.
            string[] codes = Backend.Value.GetGeocoderCountryCodes();

            Assert.True(codes.Length >= 48);
            Assert.Equal(codes.Length, codes.Select(c => c.ToLowerInvariant()).Distinct().Count());
            Assert.Equal("GermanyCountryPlugin", Plugin("de").GetType().Name);
            Assert.Equal("NL", Plugin("nl").CountryCode.ToUpperInvariant());
        }

        [Fact]
        public void GermanAddress_IsSplitIntoItsParts()
        {
            // Four-digit postcode padded, "am" ends the city, umlaut and "strasse" folded, "Nr." dropped.
            Assert.Equal(new[] { "01067", "frankfurt", "hauptstr", "12a" },
                Parse(Plugin("DE"), "1067", "Frankfurt am Main", "Hauptstraße Nr. 12a"));
        }

        [Fact]
        public void DutchAddress_IsSplitIntoItsParts()
        {
            // Postcode letters dropped, "op" left out of the city, "straat" folded, "bis" kept.
            Assert.Equal(new[] { "1234", "bergen|zoom", "kerkstr", "12bis" },
                Parse(Plugin("NL"), "1234 AB", "Bergen op Zoom", "Kerkstraat 12bis"));
        }

        [Theory]
        [InlineData("BG", "Bulevard Mitropolit Simeon 5", "bul mit simeon 5")]
        [InlineData("BG", "Квартал Лозенец 5", "кв лозенец 5")]
        [InlineData("HU", "Fő utca hrsz 1234", "fo u")]
        public void StreetNames_AreNormalisedWithTheirTitleWordsAbbreviated(string country, string street, string expected)
        {
            // Title words become their abbreviations, a lot marker goes with its lot number.
            Assert.Equal(expected, Plugin(country).NormalizeInputStreetName(street));
        }

        // A Swedish street named with the written-out saint ("Sankt", "Sankta") normalises as the
        // same street written with its usual abbreviation ("S:t", "S:ta"), so the two forms match.
        [Theory]
        [InlineData("Sankt Eriksgatan 5", "S:t Eriksgatan 5")]
        [InlineData("Sankta Gertruds väg 3", "S:ta Gertruds väg 3")]
        public void Sweden_SaintWrittenOut_NormalisesAsItsAbbreviation(string writtenOut, string abbreviated)
        {
            ICountryPlugin plugin = Plugin("SE");
            Assert.Equal(plugin.NormalizeInputStreetName(abbreviated), plugin.NormalizeInputStreetName(writtenOut));
            Assert.Equal(plugin.NormalizeStreetName(abbreviated), plugin.NormalizeStreetName(writtenOut));
        }

        [Fact]
        public void DutchPostcode_HasThePostcodeFormat()
        {
            // Four digits and two letters, as NormalizePostcode reads it.
            Assert.True(Plugin("NL").HasPostcodeFormat("1234 AB"));
        }

        [Fact]
        public void MexicanHouseNumberRange_IsReducedToOneNumberOfTheRange()
        {
            int number; char letter;
            Plugin("MX").ParseHouseNumber("10-20", out number, out letter);
            Assert.InRange(number, 10, 20);
        }

        [Theory]
        [InlineData("GR", "  ΟΔΟΣ  Ερμού - Αθηνάς, ", "οδοσ ερμου-αθηνασ")]
        [InlineData("UA", "  ВУЛ  Шевченка - Одеса, ", "вул шевченка-одеса")]
        [InlineData("TH", "  Thanon  สีลม - บางรัก, ", "thanon สีลม-บางรัก")]
        [InlineData("TW", "  Da'an  台北 - Rd, ", "daan 台北-rd")]
        public void NonLatinCityNames_AreFoldedByTheirScriptFilter(string country, string city, string expected)
        {
            // Leading and trailing separators go, a run becomes one blank, a dash wins over the blank.
            Assert.Equal(expected, Plugin(country).NormalizeInputCityName(city));
        }
    }
}
