using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Reflection;

namespace SymeLor.GeoMarketing.GeocoderApi
{
  /// <summary>
  /// Entry point that exposes the application's internal geocoders through the public address API.
  /// </summary>
  public class GeocoderApi : IGeocoderApi
  {
    private Interfaces.IBackend _InternalApplication;

    public GeocoderApi(RegioApplication application)
    {
      _InternalApplication = application.InternalApplication;
    }

    public IAddressImportAdapter CreateAddressImportAdapter(Layer layer)
    {
      var adapter = layer.InternalLayer.CreateImportAdapter();
      AddressImportAdapter result = new AddressImportAdapter(adapter);

      return result;
    }

    public IAddressLocator[] GetAvailableGeocoders()
    {
      // Stays null if the application passed to the constructor had no internal application.
      if (_InternalApplication == null)
        throw new ArgumentException("GeocoderApi not initialized");

      Interfaces.IGeocoder[] backendGeocoders = _InternalApplication.BackgroundGeocoders;

      // One public wrapper per internal geocoder, in the same order; an empty internal list gives
      // an empty array.
      Geocoder[] resultGeocoders = new Geocoder[backendGeocoders.Length];

      for (int i = 0; i < backendGeocoders.Length; i++)
        resultGeocoders[i] = new Geocoder(backendGeocoders[i]);

      return resultGeocoders;
    }

    /// <summary>
    /// Copies only result type, row and column, which identify the cell the result refers to.
    /// </summary>
    internal static SymeLor.GeoMarketing.Api.LayerImportResult ToApi(ImportResult ir)
    {
      return new SymeLor.GeoMarketing.Api.LayerImportResult()
          {
            ResultType = ToApi(ir.ResultType),
            ColumnIndex = ir.ColumnIndex,
            RowIndex = ir.RowIndex
          };
    }

    /// <summary>
    /// Plain numeric cast, so both enums must keep matching underlying values.
    /// </summary>
    internal static SymeLor.GeoMarketing.Api.LayerImportResultType ToApi(ImportResultType irt) { return (SymeLor.GeoMarketing.Api.LayerImportResultType)irt; }

    internal static AddressGeocodeResult ToApi(Interfaces.GeocodeResult result)
    {
      AddressGeocodeResult n = new AddressGeocodeResult(result.City, result.CityQuality, result.GeoPosition,
        result.HouseNumber, result.Postcode, result.Street, result.District, result.StreetQuality);
      return n;
    }

    internal static Point ExtractPosition(AddressGeocodeResult result)
    {
      // The position is read by reflection from a non-public field named GeoPosition declared on
      // the runtime type itself. Renaming that field, or passing a subclass that does not declare
      // it, makes GetField return null and the call fails.
      return (Point)result.GetType().GetField("GeoPosition", 
        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GetValue(result);
    }

  }

  /// <summary>
  /// Public locator wrapping one internal geocoder; all members delegate to it.
  /// </summary>
  public class Geocoder : IAddressLocator
  {
    private Interfaces.IGeocoder _BackendGeocoder;

    internal Geocoder(Interfaces.IGeocoder backendGeocoder)
    {
      _BackendGeocoder = backendGeocoder;
    }

    public string Name { get { return _BackendGeocoder.Name; } }

    public string CountryCode { get { return _BackendGeocoder.CountryCode; } }

    public Interfaces.IGeocoder InternalGeocoder { get { return _BackendGeocoder; } }

    public AddressGeocodeResult Geocode(string city, string zipcode, string street)
    {
      // The backend takes postcode before city, the reverse of this method's parameter order.
      Interfaces.GeocodeResult res = _BackendGeocoder.Geocode(zipcode, city, street);
      return GeocoderApi.ToApi(res);
    }

    public PlzCityCombi[] GetBestPlzCityCombinations(string postcode, string city)
    {
      return _BackendGeocoder.GetBestPlzCityCombinations(postcode, city);
    }

    public AddressGeocodeResult[] GetBestStreets(PlzCityCombi combi, string street)
    {
      Interfaces.GeocodeResult[] backendResult = _BackendGeocoder.GetBestStreets(combi, street);

      // A null backend result is reported as an empty array.
      if (backendResult == null) return new AddressGeocodeResult[0];

      AddressGeocodeResult[] result = new AddressGeocodeResult[backendResult.Length];

      for (int i = 0; i < backendResult.Length; i++)
        result[i] = GeocoderApi.ToApi(backendResult[i]);
      return result;
    }

    public string FormatStreetAddress(string street, string houseNumber)
    {
      return _BackendGeocoder.FormatStreetAddress(street, houseNumber);
    }

    public override string ToString()
    {
      return _BackendGeocoder.Name;
    }

    public bool HasPostcodeFormat(string postCode)
    {
      return _BackendGeocoder.HasPostcodeFormat(postCode);
    }

    public string[] PostcodeColumnTerms
    {
      get
      {
        return _BackendGeocoder.GetPostcodeColumnTerms();
      }
    }

    public string[] StreetColumnTerms
    {
      get
      {
        return _BackendGeocoder.GetStreetColumnTerms();
      }
    }

    public string[] CityColumnTerms
    {
      get
      {
        return _BackendGeocoder.GetCityColumnTerms();
      }
    }

    public string[] LongtitudeColumnTerms
    {
      get
      {
        return _BackendGeocoder.GetLongitudeColumnTerms();
      }
    }

    public string[] LatitudeColumnTerms
    {
      get
      {
        return _BackendGeocoder.GetLatitudeColumnTerms();
      }
    }

    public string[] CustomerIdColumnTerms
    {
      get
      {
        // Backs the customer ID column terms.
        return _BackendGeocoder.GetCostumerNumColumnTerms();
      }
    }
  }
}
