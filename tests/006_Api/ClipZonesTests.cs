using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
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
            InTheZoneTransaction(zones, () => project.ClipZones(zones, areas, shops, null, null, shops.GetAllObjectKeys()));
            Assert.Equal(20000, zones.GetGeoObjectBox(0).North);
        }

        // Behind the Backend's Editor check (TryLoadEditor), as the editor's tests begin: the job
        // in the transaction that the ZoneHandler opens on the zone layer, then committed.
        void InTheZoneTransaction(Layer zones, Action job)
        {
            Backend.Backend backend = (Backend.Backend)_started.App.InternalApplication;
            FieldInfo facade = typeof(Backend.Backend).GetField("_editorFacade", BindingFlags.Instance | BindingFlags.NonPublic);
            object loaded = facade.GetValue(backend);
            facade.SetValue(backend, loaded ?? SymeLor.GeoMarketing.Editor.Facade.CreateInstance(backend));
            try
            {
                zones.StartTransaction("TA_CreateZones");
                job();
                zones.CommitTransaction();
            }
            finally
            {
                facade.SetValue(backend, loaded);
            }
        }

        // J42 "The zones overlap", clip by position: 3 km zones of shops at km 1, 3 and 7 of the
        // road, clip areas every 2 km. Every piece of a shop's zones is cut to the areas of its
        // shops, not only the pieces over a shop (the Z1-only piece reached south of A1, the
        // Z3-only one into A3); the piece of Z1 and Z3 keeps its part in Z3's area A2.
        [Fact]
        public void ClipZonesByPosition_OverlappingZones_CutsEveryPieceToTheAreasOfItsLocations()
        {
            using (new BackgroundTown(_started))
            {
                Project project = _started.App.Project;
                Layer zones = project.NewLayer("Overlap zones", LayerType.Poi, null);
                Layer areas = project.NewLayer("Overlap areas", LayerType.Polygon, null);
                Layer shops = project.NewLayer("Overlap shops", LayerType.Point, null);
                foreach (Layer layer in new[] { zones, areas, shops })
                    project.LoadResource(layer);
                for (int km = 0; km < 8; km += 2)
                    areas.AddGeoObject(Box(BackgroundTown.At(km).X - BackgroundTown.Km, BackgroundTown.At(km).Y, BackgroundTown.At(km).X + BackgroundTown.Km, BackgroundTown.At(km + 2).Y));
                int[] kms = { 1, 3, 7 };
                foreach (int km in kms)
                    shops.AddGeoObject(new[] { BackgroundTown.At(km) });
                Column location = zones.InsertColumn("Location", LayerColumnType.String, -1, 32);
                CreateZoneParams czp = new CreateZoneParams
                {
                    ZoneLayer = zones, RoutingProviders = _started.App.RouterApi.GetProviders(), IsochronCalcMode = IsochronCalcMode.Kilometers,
                    IsochronOverlapMode = IsochronOverlapMode.AsOverlap, IsochronDirection = IsochronDirection.FromCenter, LocationColumnKey = location.Key,
                    ZoneParams = new[] { new ZoneParams(3, new RgBrush(Color.Red)) }, DataColumnNames = new string[0], BoundColumnKeys = new string[0],
                    ZoneLocationParams = Array.ConvertAll(kms, km => new ZoneLocationParams(BackgroundTown.At(km), "Z" + km)),
                    CenterLayer = shops, CenterKeys = shops.GetAllObjectKeys(),
                };
                InTheZoneTransaction(zones, delegate
                {
                    _started.App.RouterApi.CreateLocationZonesV12(czp);
                    project.ClipZones(zones, areas, shops, null, null, shops.GetAllObjectKeys());
                });
                Dictionary<string, GeoBox> pieces = new Dictionary<string, GeoBox>();
                for (int i = 0; i < zones.ObjectCount; i++)
                    pieces[zones.GetFormattedValue(i, location.Index)] = zones.GetGeoObjectBox(i);
                Assert.True(pieces["Z1"].South >= BackgroundTown.At(0).Y, "Z1 south " + pieces["Z1"].South);
                Assert.True(pieces["Z3"].North <= BackgroundTown.At(4).Y, "Z3 north " + pieces["Z3"].North);
                Assert.True(pieces["Z1 / Z3"].North > BackgroundTown.At(3.9).Y, "Z1 / Z3 north " + pieces["Z1 / Z3"].North);
            }
        }
    }
}
