using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using GeoLengthUnit = SymeLor.GeoMarketing.Shared.GeoLengthUnit;
using LayerType = SymeLor.GeoMarketing.Shared.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;

namespace SymeLor.GeoMarketing.Tests.RouterApi
{
    /// <summary>
    /// J42/J52 over the real Backend, created as the Api creates it, with the RouterApi loaded by
    /// name as RegioApplication loads it: shops 1, 2 and 4 km along a small made-up road network.
    /// Routing is licensed: the tests begin behind the check, with the calls the Gui makes after it.
    /// </summary>
    [Collection("Backend")]
    public class RouterApiBackendTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        const int Km = 8993; // micro-degrees of latitude in one km
        readonly string _dir = Path.Combine(Path.GetTempPath(), "routerapi-" + Guid.NewGuid().ToString("N"));
        readonly IRouterApi _api;
        readonly IBackend _backend;
        readonly IProject _project;
        readonly Project _apiProject;
        readonly IRoutingProvider[] _providers;
        readonly MapLayer _shops;
        readonly int[] _shopKeys = new int[3];

        public RouterApiBackendTests()
        {
            Directory.CreateDirectory(_dir);
            IBackend backend = _backend = new SymeLor.GeoMarketing.Backend.Backend(_dir, null, false);
            RegioApplication app = (RegioApplication)FormatterServices.GetUninitializedObject(typeof(RegioApplication));
            typeof(RegioApplication).GetField("_InternalApplication", Private).SetValue(app, backend);
            _api = (IRouterApi)typeof(RegioApplication).GetMethod("LoadOptional", Private).Invoke(app,
                new object[] { "SymeLor.GeoMarketing.RouterApi", "SymeLor.GeoMarketing.RouterApi.RouterApi" });

            // The street network: a background project with a straight road of four 1 km segments
            // at 60 km/h (one minute each) and its routing index, as the program builds one.
            string netFile = Path.Combine(_dir, "net.rgx");
            IProject net = backend.CreateProject(netFile);
            ILayer roads = net.CreateLayer("Roads", LayerType.Line, net.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            IColumn speed = roads.AddColumn(0, "km/h", ColumnType.Integer, 0);
            for (int i = 0; i < 4; i++)
                speed[roads.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(i), At(i + 1) } }, At(i)))] = 60;
            net.CreateRoutingIndex("Net", new[] { roads }, 100);
            net.Close();
            backend.AddReferenceProject(netFile);
            _providers = _api.GetProviders();

            _project = backend.CreateProject(Path.Combine(_dir, "work.rgx"));
            _apiProject = (Project)Activator.CreateInstance(typeof(Project), Private, null, new object[] { app, "work.rgx", _project }, null);
            ILayer shops = _project.CreateLayer("Shops", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            int[] at = { 1, 2, 4 };
            for (int i = 0; i < 3; i++)
                _shopKeys[i] = shops.GetObjectKey(shops.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(at[i]) } }, At(at[i]))));
            IMap map = _project.CreateLayout("L", new Size(1000, 1000), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { shops });
            _shops = (MapLayer)Activator.CreateInstance(typeof(MapLayer), Private, null, new object[] { null, null, (IMapLayer)map.MapLayers[0], null }, null);
        }

        static Point At(int km) { return new Point(8000000, 50000000 + km * Km); }

        public void Dispose()
        {
            _project.Close();
            ((IDisposable)_backend).Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// J42 as the ZoneHandler asks for it: one drive-time zone around the center, in a zone
        /// layer of its own; the keys of the shops inside it, or null when no zone was made.
        /// </summary>
        int[] ShopsInZoneAround(Point center, double minutes)
        {
            ILayer zones = _project.CreateLayer("Zones " + center, LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            int[] unused = _api.CreateLocationZonesV12(new CreateZoneParams
            {
                ZoneLayer = (Layer)Activator.CreateInstance(typeof(Layer), Private, null, new object[] { _apiProject, zones, null }, null),
                RoutingProviders = _providers, IsochronCalcMode = IsochronCalcMode.Minutes, IsochronDirection = IsochronDirection.FromCenter,
                ZoneParams = new[] { new ZoneParams(minutes, new RgBrush(Color.Red)) },
                ZoneLocationParams = new[] { new ZoneLocationParams(center, "Filiale") },
            });
            int[] keys = zones.GetAllObjectKeys();
            Assert.Equal(keys.Length == 0 ? new[] { 0 } : new int[0], unused);
            return keys.Length == 0 ? null : _shops.InternalMapLayer.GetObjectKeysInObject(zones, Assert.Single(keys), true, null);
        }

        [Fact]
        public void TheZoneAroundAPoint_HoldsTheObjectsWithinTheDriveTime_AndNotThoseBeyond()
        {
            int[] within = { _shopKeys[0], _shopKeys[1] };
            Assert.Equal(within, ShopsInZoneAround(At(0), 2.5));
            // J52: the drive-time search of the info browser finds the same objects.
            Assert.Equal(within, _api.GetObjectKeysInDriveTime(_shops, _providers, At(0), 2.5f, new SpeedProfile(), IsochronDirection.FromCenter, true));
        }

        // The 2-minute zones of the centers in the zones wizard's default mode (nearest center).
        ILayer NearestCenterZones(string name, params ZoneLocationParams[] centers)
        {
            ILayer zones = _project.CreateLayer(name, LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            _api.CreateLocationZonesV12(new CreateZoneParams
            {
                ZoneLayer = (Layer)Activator.CreateInstance(typeof(Layer), Private, null, new object[] { _apiProject, zones, null }, null),
                RoutingProviders = _providers, IsochronCalcMode = IsochronCalcMode.Minutes, IsochronDirection = IsochronDirection.FromCenter,
                IsochronOverlapMode = IsochronOverlapMode.NearestCenter, ZoneParams = new[] { new ZoneParams(2, new RgBrush(Color.Red)) },
                ZoneLocationParams = centers,
            });
            return zones;
        }

        /// <summary>
        /// J42 in the zones wizard's default mode (nearest center): the zone of a center holds the road it
        /// stands on, so the shop at 2 km lies in the zone of the center at 2.5 km, not of the one at 1 km.
        /// </summary>
        [Fact]
        public void NearestCenterZones_HoldTheRoadTheirCenterStandsOn()
        {
            ILayer zones = NearestCenterZones("Nearest", new ZoneLocationParams(At(1), "A"), new ZoneLocationParams(new Point(At(2).X, At(2).Y + Km / 2), "M"));
            int[] shopsOfM = Enumerable.Range(0, zones.ObjectCount).Where(i => zones.IDColumn[i].ToString().Contains("M"))
                .SelectMany(i => _shops.InternalMapLayer.GetObjectKeysInObject(zones, zones.GetObjectKey(i), true, null)).Distinct().OrderBy(k => k).ToArray();
            Assert.Equal(new[] { _shopKeys[1], _shopKeys[2] }, shopsOfM);
        }

        /// <summary>
        /// J42 nearest-centre zones of shops at km 1 and 2 (2 minutes): both fronts enter the road
        /// between them and meet halfway, so each zone ends at km 1.5, mid-segment.
        /// </summary>
        [Fact]
        public void NearestCenterZones_SplitTheRoadBetweenTwoCenters_WhereTheirFrontsMeet()
        {
            ILayer zones = NearestCenterZones("Halfway", new ZoneLocationParams(At(1), "A"), new ZoneLocationParams(At(2), "B"));
            Func<string, Point[]> ring = id => zones.GetGeoObject(Enumerable.Range(0, zones.ObjectCount).Single(i => zones.IDColumn[i].ToString() == id)).GetCoords(0);
            int halfway = (At(1).Y + At(2).Y) / 2;
            Assert.InRange(ring("A 1").Max(p => p.Y), halfway - Km / 20, halfway + Km / 20);
            Assert.InRange(ring("B 1").Min(p => p.Y), halfway - Km / 20, halfway + Km / 20);
        }

        [Fact]
        public void TheObjectsInDistance_OfAMadeMapLayer_AreTheRightKeys()
        {
            Assert.Equal(new[] { _shopKeys[0] }, _api.GetObjectKeysInDriveDistance(_shops, _providers, At(0), 1.5f, IsochronDirection.FromCenter, true));
            Assert.Equal(_shopKeys, _api.GetObjectKeysInDriveDistance(_shops, _providers, At(0), 4.5f, IsochronDirection.FromCenter, true));
        }

        /// <summary>
        /// J42 with nearest-centre splitting: the shop at the road's end (km 4, snapped onto the
        /// end of the last segment) gets the road from km 3, where the shop at km 2 stops.
        /// </summary>
        [Fact]
        public void TheZoneOfTheShopAtTheRoadsEnd_ReachesTheMidpointToTheNextShop()
        {
            ILayer zones = _project.CreateLayer("Zones", LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            CreateZoneParams zoneParams = new CreateZoneParams
            {
                ZoneLayer = (Layer)Activator.CreateInstance(typeof(Layer), Private, null, new object[] { _apiProject, zones, null }, null),
                RoutingProviders = _providers, IsochronCalcMode = IsochronCalcMode.Minutes, IsochronDirection = IsochronDirection.FromCenter,
                ZoneParams = new[] { new ZoneParams(2, new RgBrush(Color.Red)) },
                ZoneLocationParams = new[] { new ZoneLocationParams(At(1), "A"), new ZoneLocationParams(At(2), "B"), new ZoneLocationParams(At(4), "C") },
                IsochronOverlapMode = IsochronOverlapMode.NearestCenter,
            };
            _api.CreateLocationZonesV12(zoneParams);
            int south = int.MaxValue;
            for (int i = 0; i < zones.ObjectCount; i++)
            {
                Point[] ring = zones.GetGeoObject(i).GetCoords(0);
                if (Array.Exists(ring, p => p.Y > At(4).Y))
                    south = Math.Min(south, Array.ConvertAll(ring, p => p.Y).Min());
            }
            Assert.InRange(south, At(3).Y - Km / 10, At(3).Y + Km / 10);
        }

        /// <summary>J48 "distance to next location", routed: the router counts kilometres; 2 next
        /// locations fill the second column with the second nearest shop, within the limit in km.</summary>
        [Fact]
        public void TheRoutedDistanceToTheNextShops_IsWrittenInTheChosenUnit_PerRank()
        {
            ILayer homes = _project.CreateLayer("Homes", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            IColumn distance = homes.AddColumn(homes.ColumnCount, "m", ColumnType.FloatingPoint, 0);
            IColumn second = homes.AddColumn(homes.ColumnCount, "m (2)", ColumnType.FloatingPoint, 0);
            foreach (int km in new[] { 0, 3 })
                homes.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(km) } }, At(km)));
            homes.CalculateRoutedDistanceToNearestLocation(_shops.InternalMapLayer.Layer, new[] { distance.ColumnID, second.ColumnID }, GeoLengthUnit.Meter, new int[0], -1,
                Array.ConvertAll(_providers, p => p.InternalRouter), 2.5f, IsochronDirection.FromCenter, false, 0.02f, 10, null);
            Assert.InRange(Convert.ToDouble(distance[0]), 990, 1010);
            Assert.InRange(Convert.ToDouble(distance[1]), 990, 1010);
            // From km 0 the second shop lies 2 km away (within the 2.5 km limit); from km 3 the
            // shops at km 2 and 4 are both 1 km away.
            Assert.InRange(Convert.ToDouble(second[0]), 1990, 2010);
            Assert.InRange(Convert.ToDouble(second[1]), 990, 1010);
        }

        [Fact]
        public void APointOffTheNetwork_IsSnappedOntoIt_AsSnapOnRoadSays()
        {
            // 10 m beside the road at 0.3 km: onto the segment there (within 0.02 km), so 0.9
            // minutes reach the shop at 1 km (from the vertex at 0 km they would not).
            Assert.Equal(new[] { _shopKeys[0] }, ShopsInZoneAround(new Point(At(0).X + 140, At(0).Y + Km * 3 / 10), 0.9));
            // 5 km beside the vertex at 2 km: onto that vertex (within 10 km).
            Assert.Equal(new[] { _shopKeys[1] }, ShopsInZoneAround(new Point(At(2).X + 70000, At(2).Y), 0.5));
            // 20 km away nothing is within 10 km: no zone.
            Assert.Null(ShopsInZoneAround(new Point(At(0).X + 280000, At(0).Y), 2.5));
        }
    }
}
