/*
 * Builds a reference project in a temp folder and shares it across the test class as an xUnit
 * fixture. RegioApplication is created without running its constructor and its private LoadBackend
 * gives the backend. Three parallel streets are written into a line layer and indexed with
 * CreateGeocoder. The file is then registered as a reference project. Finally the application's
 * private fields are filled by reflection so that the geocoder API loaded through LoadOptional
 * works against that backend. The order matters: the geocoder is written and the project closed
 * before the file is registered.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Shared.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;
using HouseNumberOrder = SymeLor.GeoMarketing.Backend.Geocoder.HouseNumberOrder;

namespace SymeLor.GeoMarketing.Tests.GeocoderApi
{
    /// <summary>
    /// The reference data of J61: a background project with a few streets of one made-up town
    /// and its geocoder, written by the program's own index-writing code (CreateGeocoder), over
    /// the Backend loaded by name as RegioApplication loads it.
    /// </summary>
    public class MusterstadtReference : IDisposable
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "geocoderapi-" + Guid.NewGuid().ToString("N"));
        public readonly RegioApplication App;
        /// <summary>
        /// Street i runs north from (8000000 + 3000·i, 50000000) to (8000000 + 3000·i, 50002000).
        /// S0 is at X 8000000, S1 at 8003000 and S2 at 8006000.
        /// </summary>
        public static readonly Point Start = new Point(8000000, 50000000), End = new Point(8000000, 50002000);

        public MusterstadtReference()
        {
            Directory.CreateDirectory(_dir);
            // Skips the constructor, so nothing in the application is set up except what the
            // reflection calls below assign.
            App = (RegioApplication)FormatterServices.GetUninitializedObject(typeof(RegioApplication));
            // The folder and false are passed by position to a private method, so a change to its
            // name or parameter list only fails here at run time.
            IBackend backend = (IBackend)typeof(RegioApplication).GetMethod("LoadBackend", Private).Invoke(App, new object[] { _dir, false });

            string file = Path.Combine(_dir, "de.rgx");
            IProject data = backend.CreateProject(file);
            ILayer streets = data.CreateLayer("Streets", LayerType.Line, data.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            string[] names = { "Hauptstraße", "Bahnhofstraße", "Lindenweg" };
            GeocoderSourceItem[] items = new GeocoderSourceItem[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                Point from = new Point(Start.X + 3000 * i, Start.Y), to = new Point(End.X + 3000 * i, End.Y);
                int index = streets.InsertGeoObject(new UnboundGeoObject(new[] { new[] { from, to } }, from));
                streets.IDColumn[index] = "S" + i;
                // Every street has odd numbers 1 to 9 on its left and even numbers 2 to 10 on its
                // right, all in city code 1 and postcode 12345.
                items[i] = new GeocoderSourceItem
                {
                    Id = "S" + i, Name = names[i], CityCodeLeft = "1", CityCodeRight = "1", CityNameLeft = "Musterstadt", CityNameRight = "Musterstadt",
                    PostcodeLeft = "12345", PostcodeRight = "12345", HouseNumberStructLeft = (byte)HouseNumberOrder.Odd, FromHouseNumberLeft = "1", ToHouseNumberLeft = "9",
                    HouseNumberStructRight = (byte)HouseNumberOrder.Even, FromHouseNumberRight = "2", ToHouseNumberRight = "10"
                };
            }
            int matches, mismatches;
            data.CreateGeocoder("DE", new[] { streets }, null, "DE", items, out matches, out mismatches);
            // Each of the three items is expected to pair with its line, whose ID column holds the
            // same "S" + i key.
            Assert.Equal(3, matches);
            // The project is closed before its file is registered below by name.
            data.Close();
            // The program sets the UI culture at start (StringTable); the project language comes from it.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            backend.AddReferenceProject(file);

            // Set by reflection because the constructor never ran. Dispose reads
            // App.InternalApplication and the tests read App.GeocoderApi.
            typeof(RegioApplication).GetField("_InternalApplication", Private).SetValue(App, backend);
            typeof(RegioApplication).GetField("_GeocoderApi", Private).SetValue(App, typeof(RegioApplication).GetMethod("LoadOptional", Private)
                .Invoke(App, new object[] { "SymeLor.GeoMarketing.GeocoderApi", "SymeLor.GeoMarketing.GeocoderApi.GeocoderApi" }));
        }

        public void Dispose()
        {
            ((IDisposable)App.InternalApplication).Dispose();
            // Runs after the backend is disposed. It removes the project file and everything the
            // geocoder wrote beside it.
            Directory.Delete(_dir, true);
        }
    }

    /// <summary>J61 over the real Backend, as frmGeocodeAddress asks each locator (behind its licence check).</summary>
    public class GeocoderApiBackendTests : IClassFixture<MusterstadtReference>
    {
        readonly IAddressLocator _locator;

        public GeocoderApiBackendTests(MusterstadtReference reference)
        {
            // Assert.Single fails unless exactly one locator is offered, and otherwise returns it.
            _locator = Assert.Single(reference.App.GeocoderApi.GetAvailableGeocoders());
        }

        [Fact]
        public void AMisspeltStreetOfTheReferenceTown_IsFoundWithItsCoordinates()
        {
            // House number 5 is odd, so it lies on the left side of Hauptstraße (S0).
            AddressGeocodeResult result = _locator.Geocode("Musterstadt", "12345", "Hauptstrase 5");

            Assert.Equal("DE", result.Country);
            Assert.Equal("12345", result.PostCode);
            Assert.Equal("Musterstadt", result.City);
            Assert.Equal("Hauptstraße", result.Street);
            Assert.Equal("5", result.HouseNumber);
            // The misspelling must keep the street quality between 50 and 99.
            Assert.InRange(result.StreetQuality, 50, 99);
            // The dialog shows the result as the locator formats it.
            Assert.Equal("Hauptstraße 5, 12345 Musterstadt", _locator.FormatAddress(result));
            // The position is a non-public field, so it is read by reflection.
            Point at = (Point)typeof(AddressGeocodeResult).GetField("GeoPosition", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(result);
            // Odd numbers lie on the left of the northbound segment: a little west of it.
            Assert.InRange(at.X, MusterstadtReference.Start.X - 200, MusterstadtReference.Start.X - 1);
            // Y must lie along S0, between 50000000 and 50002000.
            Assert.InRange(at.Y, MusterstadtReference.Start.Y, MusterstadtReference.End.Y);
        }

        [Fact]
        public void AnUnknownTown_ReturnsNoMatch()
        {
            // An unknown town with an empty postcode must give an address quality of 0.
            Assert.Equal(0, _locator.Geocode("Nirgendwo", "", "Hauptstraße 5").AddressQuality);
        }
    }
}
