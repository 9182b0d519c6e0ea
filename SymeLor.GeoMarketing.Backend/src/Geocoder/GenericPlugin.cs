using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Stored as a byte; describes how house numbers run along a street segment.
    /// </summary>
    public enum HouseNumberOrder : byte
    {
        NotApplicable,
        NoHouseNumbers,
        Even,
        Odd,
        Mixed,
        Irregular,
        AlphaNumericMixed,
    }
    public interface ICountryPlugin
    {
        // An ICountryPlugin defines the behaviour that is necessary to be able to search for addresses in a specific
        // country. They do not depend on the backend, if it is LBE or Geocoder.
        // Moreover, the behaviour is not yet shipped or incorporated into the backend; on the contrary:
        // we pass this python module file and include it later into the backends. Using Built Servlets
        // is another option, but needs a lot of work/investigation, so we use this module approach for
        // the first time. But one should not expect this a long term goal.

        string Normalize(string text);
        /// <summary>
        /// Input variant for user text, kept apart from normalisation of stored names.
        /// </summary>
        string NormalizeInputCityName(string cityName);
        string NormalizeCityName(string cityName);

        /// <summary>
        /// Significant words of a city name, used to match partial input.
        /// </summary>
        string[] GetCityMainWords(string cityName);

        /// <summary>
        /// The result is null for invalid input, so callers must test it before use.
        /// </summary>
        string NormalizePostcode(string postCode); // Normalize PLZ. Return null if PLZ has invalid format.
        bool   HasPostcodeFormat(string postCode); // Test if PLZ has valid format (true) or invalid (false).

        string NormalizeStreetName(string streetName);
        string NormalizeInputStreetName(string streetName);

        bool IsOnlyHouseNumber(string s);

        /// <summary>
        /// letter holds a suffix letter after the number, for example 12a gives 12 and a.
        /// </summary>
        void ParseHouseNumber(string houseNumber, out int number, out char letter);
        /// <summary>
        /// searchEnd selects the end of a house number range rather than its start.
        /// </summary>
        void FormatTomTomHouseNumber(string houseNumber, out int number, out char letter, bool searchEnd);

        /// <summary>
        /// Number between two house numbers, used to place a point on a segment.
        /// </summary>
        int MiddleHouseNumber(int houseNumber, int houseNumber2);

        string FormatStreet(string streetName, string houseNumber);
        string FormatCity(string postcode, string cityName, string districtName);
        string FormatCity(string cityName, string districtName);

        /// <summary>
        /// Returns true, if street name is a PO Box.
        /// </summary>
        /// <param name="streetName"></param>
        /// <returns></returns>
        bool IsPostbox(string streetName);

        /// <summary>
        /// Country this plugin serves; one plugin per country.
        /// </summary>
        string CountryCode { get; }

        /// <summary>
        /// If true, house number appears back to front, typical for combined street names/house number text boxes.
        /// eg. "7 Main St"
        /// </summary>
        /// <returns></returns>
        bool HouseNumberBeforeStreetName { get; }

        /// <summary>
        /// Prefix length that must match exactly before fuzzy matching applies.
        /// </summary>
        int GetNonFuzzyLength();

        string GetShortPostcode(string postcode);
        string BuildAddress(string postcode, string city, string district, string street, string houseNumber);

        bool IsLetter(char c);
        bool IsNumber(char c);
        bool UsesCountrySpecificAlphabet(string str);
        /// <summary>
        /// The beginning and ending arrays give text positions of each house number found in
        /// street.
        /// </summary>
        void ParsePossibleHouseNumbers(string street,
            out List<int> houseNumbers,
            out List<char> houseLetters,
            out int[] houseNumberBeginnings,
            out int[] houseNumberEndings);
        void SearchHouseNumber(string text, out int number, out char letter);
        string GetFormattedHouse(int houseNumber, char houseLetter);
        /// <summary>
        /// Order of languages tried when names exist in several languages.
        /// </summary>
        string[] GetLanguageOrder();
    }
}
