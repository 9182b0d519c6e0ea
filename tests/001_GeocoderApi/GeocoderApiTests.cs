/*
 * Checks the geocoder API layer of RegioApplication against Recorder doubles of the backend and
 * its geocoders. AppOver builds an application without running its constructor, puts the backend
 * into its private field and loads the API by reflection. Each test then drives the API and checks
 * what reached the doubles. Geocoder and Combi build geocoder doubles that answer a country code
 * and a fixed set of postcode and city combinations, and the tests compare merged, wrapped or
 * forwarded results against those answers.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using GeocoderApiClass = SymeLor.GeoMarketing.GeocoderApi.GeocoderApi;

namespace SymeLor.GeoMarketing.Tests.GeocoderApi
{
    /// <summary>
    /// The GeocoderApi's own rules under J61 and geocoding during J8 (the path over the real Backend
    /// is in GeocoderApiBackendTests). Geocoding is licensed, so these begin behind the check.
    /// </summary>
    public class GeocoderApiTests
    {
        /// <summary>
        /// Private instance members: used to reach the non-public fields and the LoadOptional
        /// method of RegioApplication, and the non-public Layer constructor.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>A RegioApplication over the given backend that loads the GeocoderApi by name, as its constructor does.</summary>
        internal static RegioApplication AppOver(IBackend backend)
        {
            // GetUninitializedObject skips the constructor, so every field starts unset; the
            // following lines set only the backend and the geocoder API, in that order.
            RegioApplication app = (RegioApplication)FormatterServices.GetUninitializedObject(typeof(RegioApplication));
            typeof(RegioApplication).GetField("_InternalApplication", Private).SetValue(app, backend);
            // LoadOptional takes an assembly name and a full type name, and the instance it
            // returns is stored in _GeocoderApi.
            object api = typeof(RegioApplication).GetMethod("LoadOptional", Private).Invoke(app,
                new object[] { "SymeLor.GeoMarketing.GeocoderApi", "SymeLor.GeoMarketing.GeocoderApi.GeocoderApi" });
            typeof(RegioApplication).GetField("_GeocoderApi", Private).SetValue(app, api);
            return app;
        }

        /// <summary>
        /// With no combinations the double answers null rather than an empty array, so
        /// Geocoder("FR") stands for a geocoder that finds nothing.
        /// </summary>
        static Recorder<IGeocoder> Geocoder(string country, params PlzCityCombi[] combis)
        {
            return new Recorder<IGeocoder>().Answer("get_CountryCode", a => country)
                .Answer("GetBestPlzCityCombinations", a => combis.Length == 0 ? null : combis);
        }

        static PlzCityCombi Combi(string postcode, int quality)
        {
            // Every combination shares the same city and the same first three constructor values;
            // only the postcode and Quality differ, so ordering in the tests depends on quality
            // alone.
            return new PlzCityCombi(1, 0, 2, "Musterstadt", postcode) { Quality = quality };
        }

        [Fact]
        public void WithoutABackend_NoGeocodersAreOffered_AndIPGeocodersAreWrappedInTheBackendsOrder()
        {
            // Each call builds a fresh application over a null backend, so the two throws are
            // checked independently of each other.
            Assert.Throws<ArgumentException>(() => AppOver(null).GeocoderApi.GetAvailableGeocoders());
            Assert.Throws<ArgumentException>(() => AppOver(null).GeocoderApi.GetAvailableIPGeocoders());

            // Two distinct doubles, so Assert.Same can tell which wrapper holds which geocoder.
            IIPGeocoder first = new Recorder<IIPGeocoder>().Object, second = new Recorder<IIPGeocoder>().Object;
            Recorder<IBackend> backend = new Recorder<IBackend>().Answer("get_BackgroundIPGeocoders", a => new[] { first, second });
            // Each IIPLocator exposes its wrapped geocoder as InternalIPGeocoder, and the indices
            // must follow the backend's array order.
            IIPLocator[] locators = AppOver(backend.Object).GeocoderApi.GetAvailableIPGeocoders();
            Assert.Same(first, locators[0].InternalIPGeocoder);
            Assert.Same(second, locators[1].InternalIPGeocoder);
        }

        [Fact]
        public void BestPostcodeCityCombinations_OfSeveralLocators_NameTheirCountryAndComeBestFirst()
        {
            // DE answers qualities 70 and 95, FR answers null, and AT answers 80.
            Recorder<IBackend> backend = new Recorder<IBackend>().Answer("get_BackgroundGeocoders", a => new[] {
                Geocoder("DE", Combi("12345", 70), Combi("12346", 95)).Object, Geocoder("FR").Object, Geocoder("AT", Combi("1234", 80)).Object });
            GeocoderApiClass api = (GeocoderApiClass)AppOver(backend.Object).GeocoderApi;
            IAddressLocator[] locators = api.GetAvailableGeocoders();

            // The expected merge is ordered by quality, highest first: 95 (12346, DE), 80 (1234,
            // AT), 70 (12345, DE). Each entry carries its own locator's country, and FR's null
            // adds nothing.
            PlzCityCombi[] combis = api.GetBestPlzCityCombinations(locators, "1234", "Musterstadt");
            Assert.Equal(new[] { "12346", "1234", "12345" }, Array.ConvertAll(combis, c => c.PostCode));
            Assert.Equal(new[] { "DE", "AT", "DE" }, Array.ConvertAll(combis, c => c.Country));

            // locators[1] is the FR double, whose null answer comes back as null rather than as an
            // empty array.
            Assert.Null(api.GetBestPlzCityCombinations(new[] { locators[1] }, "", "Nirgendwo"));
            // The double has no answer for streets, yet the locator's result is an empty
            // collection, not null.
            Assert.Empty(locators[1].GetBestStreets(Combi("1", 1), "Hauptstr."));
        }

        [Fact]
        public void AnImportRow_IsGeocodedOnTheLayersImportAdapter_WithThePickedAddress()
        {
            // NotFound with column 3 and row 7 must reach the LayerImportResult unchanged.
            Recorder<IImportAdapter> backendAdapter = new Recorder<IImportAdapter>()
                .Answer("GeocodeData", a => new ImportResult(ImportResultType.NotFound, 3, 7));
            Recorder<ILayer> backendLayer = new Recorder<ILayer>().Answer("CreateImportAdapter", a => backendAdapter.Object);
            // The Layer wraps the backend layer double, passed as its second constructor argument;
            // the other two arguments are null.
            Layer layer = (Layer)Activator.CreateInstance(typeof(Layer), Private, null, new object[] { null, backendLayer.Object, null }, null);
            // Joining the first two arguments with " Nr. " shows their order: street first, then
            // house number, giving "Hauptstr. Nr. 5".
            Recorder<IGeocoder> geocoder = Geocoder("DE").Answer("FormatStreetAddress", a => a[0] + " Nr. " + a[1]);
            RegioApplication app = AppOver(new Recorder<IBackend>().Answer("get_BackgroundGeocoders", a => new[] { geocoder.Object }).Object);
            IAddressLocator locator = app.GeocoderApi.GetAvailableGeocoders()[0];

            IAddressImportAdapter adapter = app.GeocoderApi.CreateAddressImportAdapter(layer);
            // A null locator list reaches the backend as an empty IGeocoder array in the third
            // argument, not as null.
            adapter.BeginGeocodeAddress(50, 60, null);
            Assert.Empty((IGeocoder[])backendAdapter.Last("BeginGeocodeAddress").Args[2]);
            // With a locator, the array holds the very geocoder object that the locator wraps.
            adapter.BeginGeocodeAddress(50, 60, new[] { locator });
            Assert.Same(geocoder.Object, ((IGeocoder[])backendAdapter.Last("BeginGeocodeAddress").Args[2])[0]);

            object[] row = { "K1" };
            // The picked result carries 60 and 40, but the backend call checked below receives 100
            // for both of its last two values.
            AddressGeocodeResult picked = new AddressGeocodeResult("Musterstadt", 60, new Point(7, 9), "5", "12345", "Hauptstr.", 40);
            LayerImportResult result = adapter.GeocodeData(picked, locator, row);

            // Argument order reaching the backend: point, the row itself, postcode, city, the
            // formatted street, then 100 twice.
            Assert.Equal(new object[] { new Point(7, 9), row, "12345", "Musterstadt", "Hauptstr. Nr. 5", 100, 100 },
                backendAdapter.Last("GeocodeData").Args);
            Assert.Equal(LayerImportResultType.NotFound, result.ResultType);
            Assert.Equal(3, result.ColumnIndex);
            Assert.Equal(7, result.RowIndex);
        }
    }
}
