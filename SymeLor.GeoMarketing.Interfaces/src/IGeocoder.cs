/*
 * Address lookup for one country code. Geocode resolves postcode, city and street in a single
 * call. GetBestPlzCityCombinations returns candidate combinations that GetBestStreets then takes
 * to find street results. Formatting helpers build address strings, and HasPostcodeFormat checks a
 * postcode string.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    public interface IGeocoder : IProjectMember
    {
        GeocodeResult Geocode(string postcode, string city, string street);
        PlzCityCombi[] GetBestPlzCityCombinations(string postcode, string city);
        GeocodeResult[] GetBestStreets(PlzCityCombi combi, string street);
        ILayer[] ReferencedLayers
        {
            get; 
        }
        string CountryCode { get; }
        string FormatAddress(GeocodeResult result);
        bool Supported { get; }
        string FormatStreetAddress(string streetName, string houseNumber);
        string FormatCityAddress(string postcode, string cityName, string districtName);
        bool HasPostcodeFormat(string postCode);
    }
}
