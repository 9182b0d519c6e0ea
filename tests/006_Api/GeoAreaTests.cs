using System.Drawing;
using System.Linq;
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

        // J41 with "radii from columns": shops with radii 2 and 3 km in a column get circles of
        // pi*4 and pi*9 square km (the Api passed no radii to the Backend, which threw).
        [Fact]
        public void CreateCircles_RadiiFromAColumn_EachLocationGetsItsOwnRadius()
        {
            Layer shops = _app.Project.NewLayer("Radius shops", LayerType.Point, null);
            _app.Project.LoadResource(shops);
            Column radius = shops.InsertColumn("Radius", LayerColumnType.FloatingPoint, -1, 0);
            for (int i = 0; i < 2; i++)
                shops.SetValue(shops.AddGeoObject(new[] { new Point(8000000 + 100000 * i, 50000000) }), radius.Index, 2.0 + i);
            Layer circles = _app.Project.NewLayer("Radius circles", LayerType.Polygon, null);
            _app.Project.LoadResource(circles);
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            try
            {
                _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
                circles.CreateCircles(shops, false, new[] { radius.Key }, GeoLengthUnit.Kilometer, null, null, null, null);
                Assert.Equal(2, circles.ObjectCount);
                double[] areas = new[] { circles.GetGeoArea(0), circles.GetGeoArea(1) }.OrderBy(a => a).ToArray();
                Assert.Equal(4 * System.Math.PI, areas[0], 1);
                Assert.Equal(9 * System.Math.PI, areas[1], 1);
            }
            finally
            {
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }
    }
}
