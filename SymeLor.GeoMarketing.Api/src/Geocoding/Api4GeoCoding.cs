/*
 * Declares the geocoding contract of the API. IGeocoderApi lists the available address and IP
 * locators and creates an IAddressImportAdapter bound to one layer. The adapter's GeocodeData
 * overloads take raw address strings, or AddressGeocodeResult values already produced by an
 * IAddressLocator, and return a LayerImportResult.
 */
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
namespace SymeLor.GeoMarketing.Api.Geocoding
{
    /// <summary>
    /// The overloads come in two groups. One group takes a single address and the other a from/to
    /// pair, each as string parts, as prepared results, or as prepared results with their locators.
    /// Every overload also takes the row's values as object[].
    /// </summary>
    public interface IAddressImportAdapter
    {
        /// <summary>
        /// Only this member takes quality thresholds and a locator list; the string and
        /// plain-result overloads take neither.
        /// </summary>
        void BeginGeocodeAddress(int minCityQuality, int minStreetQuality, IAddressLocator[] geocoders);
        LayerImportResult GeocodeData(string postCode, string city, string street, object[] data);
        LayerImportResult GeocodeData(AddressGeocodeResult gcResult, object[] data);
        LayerImportResult GeocodeData(AddressGeocodeResult gcResult, IAddressLocator locator, object[] data);
        LayerImportResult GeocodeData(string fromPostCode, string fromCity, string fromStreet, string toPostCode, string toCity, string toStreet, object[] data);
        LayerImportResult GeocodeData(AddressGeocodeResult fromResult, AddressGeocodeResult toResult, object[] data);
        LayerImportResult GeocodeData(AddressGeocodeResult fromResult, AddressGeocodeResult toResult, IAddressLocator fromLocator, IAddressLocator toLocator, object[] data);
    }

    public interface IAddressLocator
    {
        string Name { get; }
        string CountryCode { get; }
        SymeLor.GeoMarketing.Interfaces.IGeocoder InternalGeocoder { get; }
        AddressGeocodeResult Geocode(string city, string zipcode, string street);
        /// <summary>
        /// The PlzCityCombi candidates returned here are the input that GetBestStreets expects,
        /// alongside a street string.
        /// </summary>
        PlzCityCombi[] GetBestPlzCityCombinations(string postcode, string city);
        AddressGeocodeResult[] GetBestStreets(PlzCityCombi combi, string street);
        string FormatStreetAddress(string street, string houseNumber);
        string FormatCityAddress(string postcode, string city, string district);
        string FormatAddress(AddressGeocodeResult result);
        bool HasPostcodeFormat(string postCode);
        string[] PostcodeColumnTerms { get; }
        string[] StreetColumnTerms { get; }
        string[] CityColumnTerms { get; }
        string[] LongtitudeColumnTerms { get; }
        string[] LatitudeColumnTerms { get; }
        string[] CustomerIdColumnTerms { get; }
    }

    public interface IGeocoderApi
    {
        IAddressImportAdapter CreateAddressImportAdapter(Layer layer);
        IAddressLocator[] GetAvailableGeocoders();
        IIPLocator[] GetAvailableIPGeocoders();
    }

    public interface IIPLocator
    {
        SymeLor.GeoMarketing.Interfaces.IIPGeocoder InternalIPGeocoder { get; }
        /// <summary>
        /// The returned Point alone does not say whether the address was located; the found out
        /// parameter reports that.
        /// </summary>
        System.Drawing.Point Geocode(string ipAddress, out bool found);
    }



}
