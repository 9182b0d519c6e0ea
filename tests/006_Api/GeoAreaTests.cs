using System.Drawing;
using SymeLor.GeoMarketing.Api;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// Areas and lengths through the Api come in (the square of) the distance display unit, as the
    /// district and compare-districts reports print them (the Backend gives metres).
    /// </summary>
    [Collection("Started program")]
    public class GeoAreaTests
    {
        readonly RegioApplication _app;

        public GeoAreaTests(StartedProgram started)
        {
            _app = started.App;
            if (_app.Project == null)
                started.NewProject();
        }

        [Fact]
        public void GetGeoAreaAndLength_AreInTheDisplayUnit()
        {
            Layer layer = _app.Project.NewLayer("Cell", LayerType.Polygon, null);
            _app.Project.LoadResource(layer);
            layer.AddGeoObject(new[] { new Point(0, 0), new Point(10000, 0), new Point(10000, 10000), new Point(0, 10000), new Point(0, 0) });
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            try
            {
                _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
                Assert.Equal(1.2392, layer.GetGeoArea(0), 3);
                Assert.Equal(4.4529, layer.GetGeoLength(0), 3);
                _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Meter;
                Assert.Equal(1.2392e6, layer.GetGeoArea(0), 1000.0);
            }
            finally
            {
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }
    }
}
