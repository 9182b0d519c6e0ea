/*
 * Bridges the public geocoding API to the internal backend. GeocoderApi reads the backend's
 * address and IP geocoders from the application and wraps each one in a Geocoder or IPGeocoder,
 * and it also creates import adapters for layers. Its internal static helpers convert results
 * between public and backend types and are shared with AddressImportAdapter and Geocoder. Geocoder
 * forwards each locator call to its single backend geocoder and converts arguments and results on
 * the way. The position reaches the backend through ExtractPosition, which reads a non-public
 * field by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Reflection;

namespace SymeLor.GeoMarketing.GeocoderApi
{
  public class GeocoderApi : IGeocoderApi
  {
    /// <summary>
    /// Taken from the application at construction, and both GetAvailable methods throw
    /// ArgumentException while it is null.
    /// </summary>
    private Interfaces.IBackend _InternalApplication;

    public GeocoderApi(RegioApplication application)
    {
      _InternalApplication = application.InternalApplication;
    }

    public IAddressImportAdapter CreateAddressImportAdapter(Layer layer)
    {
      var adapter = layer.InternalLayer.CreateImportAdapter();
      return new AddressImportAdapter(adapter);
    }

    public IAddressLocator[] GetAvailableGeocoders()
    {
      if (_InternalApplication == null)
        throw new ArgumentException("GeocoderApi not initialized");

      // Each call builds new wrappers, one per backend geocoder and in the same order, so two
      // calls return different wrapper objects around the same backend geocoders.
      Interfaces.IGeocoder[] backendGeocoders = _InternalApplication.BackgroundGeocoders;

      Geocoder[] resultGeocoders = new Geocoder[backendGeocoders.Length];

      for (int i = 0; i < backendGeocoders.Length; i++)
        resultGeocoders[i] = new Geocoder(backendGeocoders[i]);

      return resultGeocoders;
    }

    /// <summary>
    /// Asks every given locator for its best postcode/city combinations. Each combination is marked
    /// with the country code of the locator that found it, so the caller can pick that locator
    /// for GetBestStreets; the best ones come first. Null when no locator finds any.
    /// </summary>
    public PlzCityCombi[] GetBestPlzCityCombinations(IAddressLocator[] geocoders, string postcode, string city)
    {
      List<PlzCityCombi> result = new List<PlzCityCombi>();
      foreach (IAddressLocator locator in geocoders)
      {
        PlzCityCombi[] combis = locator.GetBestPlzCityCombinations(postcode, city);
        if (combis == null) continue;
        foreach (PlzCityCombi combi in combis)
        {
          // This writes into the objects the locator returned and overwrites any country they
          // already carried.
          combi.Country = locator.CountryCode;
          result.Add(combi);
        }
      }
      if (result.Count == 0) return null;
      // OrderByDescending is a stable sort, so ties keep locator order and then each locator's own
      // order, e.g. 80 from the first locator and 90, 80 from the second come out as 90, then the
      // first locator's 80, then the second's 80.
      return result.OrderByDescending(combi => combi.Quality).ToArray();
    }

    public IIPLocator[] GetAvailableIPGeocoders()
    {
      if (_InternalApplication == null)
        throw new ArgumentException("GeocoderApi not initialized");

      Interfaces.IIPGeocoder[] backendGeocoders = _InternalApplication.BackgroundIPGeocoders;

      // One public wrapper per internal IP geocoder, in the same order.
      IPGeocoder[] resultGeocoders = new IPGeocoder[backendGeocoders.Length];

      for (int i = 0; i < backendGeocoders.Length; i++)
        resultGeocoders[i] = new IPGeocoder(backendGeocoders[i]);

      return resultGeocoders;
    }

    internal static SymeLor.GeoMarketing.Api.LayerImportResult ToApi(ImportResult ir)
    {
      // Only the result type, column index and row index are carried over.
      return new SymeLor.GeoMarketing.Api.LayerImportResult()
          {
            ResultType = ToApi(ir.ResultType),
            ColumnIndex = ir.ColumnIndex,
            RowIndex = ir.RowIndex
          };
    }

    /// <summary>
    /// A plain numeric cast, so it holds only while both enums give each member the same underlying
    /// value.
    /// </summary>
    internal static SymeLor.GeoMarketing.Api.LayerImportResultType ToApi(ImportResultType irt) { return (SymeLor.GeoMarketing.Api.LayerImportResultType)irt; }

    internal static AddressGeocodeResult ToApi(Interfaces.GeocodeResult result)
    {
      AddressGeocodeResult n = new AddressGeocodeResult(result.City, result.CityQuality, result.GeoPosition,
        result.HouseNumber, result.Postcode, result.Street, result.District, result.StreetQuality);
      n.Country = result.Country;
      return n;
    }

    internal static Interfaces.GeocodeResult ToBackend(AddressGeocodeResult result)
    {
      // Starts from an empty backend result, so any field not copied below keeps its empty
      // default.
      Interfaces.GeocodeResult n = Interfaces.GeocodeResult.CreateEmpty();
      n.Country = result.Country;
      n.Street = result.Street;
      n.HouseNumber = result.HouseNumber;
      n.Postcode = result.PostCode;
      n.City = result.City;
      n.District = result.District;
      n.GeoPosition = ExtractPosition(result);
      n.CityQuality = result.CityQuality;
      n.StreetQuality = result.StreetQuality;
      n.AddressQuality = result.AddressQuality;
      return n;
    }

    internal static Point ExtractPosition(AddressGeocodeResult result)
    {
      // GeoPosition is not public, so it is read by reflection. DeclaredOnly means the field must
      // be declared on the runtime type of result itself, and the boxed value is unboxed to Point.
      return (Point)result.GetType().GetField("GeoPosition", 
        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GetValue(result);
    }

  }

  /// <summary>
  /// Public locator that holds one backend geocoder. InternalGeocoder exposes that geocoder so
  /// AddressImportAdapter can hand it to the backend.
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
      // The public signature takes city before zipcode, but the backend takes zipcode first, so
      // the two are swapped here.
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

      // Callers get an empty array rather than null when the backend finds no streets.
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

    public string FormatAddress(AddressGeocodeResult result)
    {
      // The public result is first copied into a backend GeocodeResult, position included, before
      // it is formatted.
      return _BackendGeocoder.FormatAddress(GeocoderApi.ToBackend(result));
    }

    public string FormatCityAddress(string postcode, string city, string district)
    {
      return _BackendGeocoder.FormatCityAddress(postcode, city, district);
    }

    public override string ToString()
    {
      return _BackendGeocoder.Name;
    }

    public bool HasPostcodeFormat(string postCode)
    {
      return _BackendGeocoder.HasPostcodeFormat(postCode);
    }

    /// <summary>
    /// These column terms come from ImportTools by content type and do not use the backend
    /// geocoder, so every Geocoder returns the same terms.
    /// </summary>
    public string[] PostcodeColumnTerms
    {
      get
      {
        return ImportTools.GetColumnTerms(ColumnContentType.PostCode);
      }
    }

    public string[] StreetColumnTerms
    {
      get
      {
        return ImportTools.GetColumnTerms(ColumnContentType.Street);
      }
    }

    public string[] CityColumnTerms
    {
      get
      {
        return ImportTools.GetColumnTerms(ColumnContentType.City);
      }
    }

    public string[] LongtitudeColumnTerms
    {
      get
      {
        return ImportTools.GetColumnTerms(ColumnContentType.Longtitude);
      }
    }

    public string[] LatitudeColumnTerms
    {
      get
      {
        return ImportTools.GetColumnTerms(ColumnContentType.Latitude);
      }
    }

    public string[] CustomerIdColumnTerms
    {
      get
      {
        return ImportTools.GetColumnTerms(ColumnContentType.Id);
      }
    }
  }

  /// <summary>
  /// Public locator wrapping one internal IP geocoder; all members delegate to it.
  /// </summary>
  public class IPGeocoder : IIPLocator
  {
    private Interfaces.IIPGeocoder _BackendIPGeocoder;

    internal IPGeocoder(Interfaces.IIPGeocoder backendIPGeocoder)
    {
      _BackendIPGeocoder = backendIPGeocoder;
    }

    public Interfaces.IIPGeocoder InternalIPGeocoder { get { return _BackendIPGeocoder; } }

    /// <summary>
    /// The backend call sets found, and the point is returned exactly as the backend gives it.
    /// </summary>
    public Point Geocode(string ipAddress, out bool found)
    {
      return _BackendIPGeocoder.Geocode(ipAddress, out found);
    }
  }
}
