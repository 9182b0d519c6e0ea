using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    [Collection("Started program")]
    public class ClipZonesTests
    {
        readonly StartedProgram _started;

        public ClipZonesTests(StartedProgram started)
        {
            _started = started;
            if (_started.App.Project == null)
                started.NewProject();
        }

        static Point[] Box(int west, int south, int east, int north)
        {
            return new[] { new Point(west, south), new Point(east, south), new Point(east, north), new Point(west, north), new Point(west, south) };
        }

        // J42 step 3 "Clip by position" (no columns), inside the zone transaction as the ZoneHandler
        // opens it: the location's zone is cut to the clip area at the location, and the
        // transaction commits (the editor session's layout, dropped inside it, had its pages
        // disposed while the transaction still held their changes).
        [Fact]
        public void ClipZonesByPosition_InTheZoneTransaction_CutsToTheAreaAtTheLocationAndCommits()
        {
            Project project = _started.App.Project;
            Layer zones = project.NewLayer("Clip zones", LayerType.Polygon, null);
            Layer areas = project.NewLayer("Clip areas", LayerType.Polygon, null);
            Layer shops = project.NewLayer("Clip shops", LayerType.Point, null);
            foreach (Layer layer in new[] { zones, areas, shops })
                project.LoadResource(layer);
            zones.AddGeoObject(Box(0, 0, 10000, 40000));
            areas.AddGeoObject(Box(0, 0, 10000, 20000));
            areas.AddGeoObject(Box(0, 20000, 10000, 40000));
            shops.AddGeoObject(new[] { new Point(5000, 10000) });
            // behind the Backend's Editor check (TryLoadEditor), as the editor's tests begin
            Backend.Backend backend = (Backend.Backend)_started.App.InternalApplication;
            FieldInfo facade = typeof(Backend.Backend).GetField("_editorFacade", BindingFlags.Instance | BindingFlags.NonPublic);
            object loaded = facade.GetValue(backend);
            facade.SetValue(backend, loaded ?? SymeLor.GeoMarketing.Editor.Facade.CreateInstance(backend));
            try
            {
                zones.StartTransaction("TA_CreateZones");
                project.ClipZones(zones, areas, shops, null, null, shops.GetAllObjectKeys());
                zones.CommitTransaction();
            }
            finally
            {
                facade.SetValue(backend, loaded);
            }
            Assert.Equal(20000, zones.GetGeoObjectBox(0).North);
        }
    }
}
