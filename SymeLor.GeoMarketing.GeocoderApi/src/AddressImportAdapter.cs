/*
 * Wraps an internal import adapter so public callers can geocode the rows of a layer import.
 * BeginGeocodeAddress gives the backend the internal geocoders behind the public locators. Each
 * GeocodeData overload then turns its public inputs into the backend's position, address text and
 * quality arguments, and converts the backend's import result back with GeocoderApi.ToApi.
 * Overloads that take raw address strings leave geocoding to the backend, while those taking
 * AddressGeocodeResult pass a position already found, for one address or a from/to pair.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.GeocoderApi
{
  public class AddressImportAdapter : ImportAdapter, IAddressImportAdapter
  {
    /// <summary>
    /// BackendAdapter comes from ImportAdapter, and every method here calls through it.
    /// </summary>
    internal AddressImportAdapter(Interfaces.IImportAdapter myAdapter)
    {
      BackendAdapter = myAdapter;
    }

    public void BeginGeocodeAddress(int minCityQuality, int minStreetQuality, IAddressLocator[] geocoders)
    {
      Interfaces.IGeocoder[] backendgeocoders;
      // A null geocoder array becomes an empty one, so the loop below never reads geocoders and
      // the backend receives zero geocoders.
      if (geocoders != null)
      {
        backendgeocoders = new SymeLor.GeoMarketing.Interfaces.IGeocoder[geocoders.Length];
      }
      else
        backendgeocoders = new SymeLor.GeoMarketing.Interfaces.IGeocoder[0];

      for (int i = 0; i < backendgeocoders.Length; i++)
        backendgeocoders[i] = geocoders[i].InternalGeocoder;

      BackendAdapter.BeginGeocodeAddress(minCityQuality, minStreetQuality, backendgeocoders);
    }

    public LayerImportResult GeocodeData(string postCode, string city, string street, object[] data)
    {
      return GeocoderApi.ToApi(BackendAdapter.GeocodeData(postCode, city, street, data));
    }

    [Obsolete("Please use version with locator instead.")]
    public LayerImportResult GeocodeData(AddressGeocodeResult gcResult, object[] data)
    {

      // Street and house number are joined with a single space, e.g. "Main St" and "5" give "Main
      // St 5", and the result's own city and street qualities are passed on.
      return GeocoderApi.ToApi(BackendAdapter.GeocodeData(GeocoderApi.ExtractPosition(gcResult), data, gcResult.PostCode,
        gcResult.City, gcResult.Street + " " + gcResult.HouseNumber, gcResult.CityQuality, gcResult.StreetQuality));

    }
    public LayerImportResult GeocodeData(AddressGeocodeResult gcResult, IAddressLocator locator, object[] data)
    {
      // The locator formats the street line instead, and both qualities are passed as a fixed 100
      // rather than the result's own values.
      return GeocoderApi.ToApi(BackendAdapter.GeocodeData(GeocoderApi.ExtractPosition(gcResult), data, gcResult.PostCode,
        gcResult.City, locator.FormatStreetAddress(gcResult.Street, gcResult.HouseNumber), 100, 100));
    }

    public LayerImportResult GeocodeData(string fromPostCode, string fromCity, string fromStreet, string toPostCode, string toCity, string toStreet, object[] data)
    {
      return GeocoderApi.ToApi(BackendAdapter.GeocodeData(fromPostCode, fromCity, fromStreet, toPostCode, toCity, toStreet, data));
    }

    [Obsolete("Please use version with locators instead.")]
    public LayerImportResult GeocodeData(AddressGeocodeResult fromResult, AddressGeocodeResult toResult, object[] data)
    {

      // Arguments run from-position, to-position, data, then from address text, then to address
      // text, then four qualities in from-city, from-street, to-city, to-street order.
      return GeocoderApi.ToApi(BackendAdapter.GeocodeData(GeocoderApi.ExtractPosition(fromResult),
        GeocoderApi.ExtractPosition(toResult), data, fromResult.PostCode, fromResult.City,
        fromResult.Street + " " + fromResult.HouseNumber, toResult.PostCode, toResult.City,
        toResult.Street + " " + toResult.HouseNumber, fromResult.CityQuality, fromResult.StreetQuality,
        toResult.CityQuality, toResult.StreetQuality));
    }

    public LayerImportResult GeocodeData(AddressGeocodeResult fromResult, AddressGeocodeResult toResult, IAddressLocator fromLocator, IAddressLocator toLocator, object[] data)
    {

      // As in the single-address locator overload, each side's locator formats its own street
      // line, and all four qualities are fixed at 100.
      return GeocoderApi.ToApi(BackendAdapter.GeocodeData(GeocoderApi.ExtractPosition(fromResult), 
        GeocoderApi.ExtractPosition(toResult), data, fromResult.PostCode, fromResult.City,
        fromLocator.FormatStreetAddress(fromResult.Street, fromResult.HouseNumber), toResult.PostCode, toResult.City,
        toLocator.FormatStreetAddress(toResult.Street, toResult.HouseNumber), 100, 100,
        100, 100));
    }
  }
}
