using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Interfaces;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    /// <summary>The Backend's IP geocoder: an address is located at the range that holds it.</summary>
    [Collection("Backend")]
    public class IPGeocoderTests
    {
        // An IPv6 address inside a range gets that range's position; ::180 lies in the range starting
        // at ::100 (the bytes of each 16-bit group were swapped, so it sorted before ::ff and got the range before).
        [Fact]
        public void AnIPv6AddressInsideARange_IsLocatedAtThatRange()
        {
            WithBackend((backend, dir) =>
            {
                string v6 = Path.Combine(dir, "v6.csv");
                File.WriteAllLines(v6, new[] { "2001:db8::,10,20", "2001:db8::100,30,40", "2001:db8::1:0,50,60" });
                IProject project = backend.CreateProject(Path.Combine(dir, "ip.rgx"));
                try
                {
                    IPGeocoder geocoder = (IPGeocoder)project.CreateIPGeocoder("IP", null, v6);
                    bool found;
                    Point at = geocoder.Geocode("2001:db8::180", out found);
                    Assert.True(found);
                    Assert.Equal(new Point(40000000, 30000000), at);
                }
                finally
                {
                    project.Close();
                }
            });
        }

        // A street name that shares only its first word with the one searched is no perfect match
        // (every name's first word combination held its first word twice, so "Karl Liebknecht"
        // matched "Karl Marx" as "Karl Karl" with 100).
        [Fact]
        public void StreetScore_OfANameSharingOnlyItsFirstWord_IsBelowAPerfectMatch()
        {
            MethodInfo score = typeof(SymeLor.GeoMarketing.Backend.Geocoder.Geocoder).GetMethod("GetStreetScore", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.InRange((int)score.Invoke(null, new object[] { "karl marx", "karl liebknecht", 0, DateTime.UtcNow.AddMinutes(1) }), 0, 99);
        }

        // the test, given a started Backend and a scratch folder, both gone afterwards
        static void WithBackend(Action<IBackend, string> test)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ci016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            try
            {
                test(backend, dir);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
