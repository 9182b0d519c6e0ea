/*
 * Tests the RouterApi as a RegioApplication hands it out, without running the application's
 * constructor. AppOver builds an uninitialized application, sets its backend field and loads the
 * router through the private LoadOptional, as the summary describes. Recorders answer chosen calls
 * for routing indices and layers and keep the calls made to them. The tests then read either the
 * arguments the RouterApi passed to InsertFreeIsochronAreas or the ExceptionReason it threw. Each
 * test builds a fresh application, so no test sees another's profiles or recorded calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using ExceptionReason = SymeLor.GeoMarketing.Api.ExceptionReason;
using LayerType = SymeLor.GeoMarketing.Shared.LayerType;

namespace SymeLor.GeoMarketing.Tests.RouterApi
{
    /// <summary>
    /// The RouterApi's own rules for J42 zones and J52 drive-time searches, up to the Backend.
    /// Routing is licensed, so these begin behind the check; the Backend's routing indices and
    /// layers are recorded, to see what the RouterApi hands on and what it refuses.
    /// </summary>
    public class RouterApiTests
    {
        /// <summary>
        /// Instance and non-public together reach the private fields, the LoadOptional method and
        /// Layer's non-public constructor used below.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>A RegioApplication over the given backend that loads the RouterApi by name, as its constructor does.</summary>
        static RegioApplication AppOver(IBackend backend)
        {
            // GetUninitializedObject runs no constructor, so only the two fields set here hold
            // values and every other field of the application stays at its default.
            RegioApplication app = (RegioApplication)FormatterServices.GetUninitializedObject(typeof(RegioApplication));
            // The recorded backend goes in before the router is loaded and before any RouterApi
            // call, so the provider and column tests see the recorder's answers through the
            // RouterApi.
            typeof(RegioApplication).GetField("_InternalApplication", Private).SetValue(app, backend);
            // LoadOptional gets an assembly name and a type name and returns the created object,
            // which is stored in _RouterApi for the tests to reach through the RouterApi property.
            object api = typeof(RegioApplication).GetMethod("LoadOptional", Private).Invoke(app,
                new object[] { "SymeLor.GeoMarketing.RouterApi", "SymeLor.GeoMarketing.RouterApi.RouterApi" });
            typeof(RegioApplication).GetField("_RouterApi", Private).SetValue(app, api);
            return app;
        }

        static Layer LayerOver(Recorder<ILayer> backendLayer)
        {
            // Of the three constructor arguments only the middle one is given, the recorder's
            // object, so every call the Layer makes on its backend layer lands in that recorder.
            return (Layer)Activator.CreateInstance(typeof(Layer), Private, null, new object[] { null, backendLayer.Object, null }, null);
        }

        static RegioApplication AppWithProviders(params string[] names)
        {
            // Each name becomes one recorded routing index whose Name getter answers that name, in
            // the order the names were given.
            IRoutingIndex[] indices = Array.ConvertAll(names, n => new Recorder<IRoutingIndex>().Answer("get_Name", a => n).Object);
            // GetActiveDataColumnNames answers "Kaufkraft" and then the number of indices it
            // received, so with two providers the list reads Kaufkraft, "2" and shows how many
            // reached the backend.
            return AppOver(new Recorder<IBackend>().Answer("get_BackgroundRoutingIndices", a => indices)
                .Answer("GetActiveDataColumnNames", a => new[] { "Kaufkraft", ((IRoutingIndex[])a[0]).Length.ToString() }).Object);
        }

        static CreateZoneParams Zones(Layer zoneLayer, IRoutingProvider[] providers)
        {
            // Two zones with limits 10 and 20 and one location (5,6) named "Filiale 1"; the zone
            // test finds the point and name as arguments 1 and 2 and the limits as the distance
            // bounds.
            return new CreateZoneParams
            {
                ZoneLayer = zoneLayer, RoutingProviders = providers,
                ZoneParams = new[] { new ZoneParams(10, new RgBrush(Color.Red)), new ZoneParams(20, new RgBrush(Color.Blue)) },
                ZoneLocationParams = new[] { new ZoneLocationParams(new Point(5, 6), "Filiale 1") },
            };
        }

        [Fact]
        public void RegioApplicationRouterApi_OffersTheBuiltInSpeedProfiles_AndAddedOnesAsCustom()
        {
            // A null backend is enough here, as the speed profiles come from the RouterApi alone.
            IRouterApi api = AppOver(null).RouterApi;

            SpeedProfile[] profiles = api.GetSpeedProfiles();
            Assert.Equal(new[] { "slow", "medium", "fast", "truck", "pedestrian" }, Array.ConvertAll(profiles, p => p.Name));
            Assert.Equal(new[] { SpeedProfileType.SlowCar, SpeedProfileType.MediumCar, SpeedProfileType.FastCar, SpeedProfileType.Truck, SpeedProfileType.Pedestrian },
                Array.ConvertAll(profiles, p => p.Type));
            Assert.Equal(SpeedProfileType.MediumCar, api.DefaultSpeedProfile.Type);
            // A pedestrian walks 4 km/h, 15 minutes a km, on a slow road as on a fast one.
            Assert.Equal(new[] { 15f, 15f }, new[] { profiles[4].MinuteFactor(5), profiles[4].MinuteFactor(130) });

            SpeedProfile own = new SpeedProfile("own", SpeedProfileType.FastCar);
            // Adding retypes the profile as Custom, whatever type it was made with, and appends
            // the same object after the five built-in ones, so it sits at index 5.
            api.AddSpeedProfile(own);
            Assert.Equal(SpeedProfileType.Custom, own.Type);
            Assert.Same(own, api.GetSpeedProfiles()[5]);
        }

        [Fact]
        public void Providers_WrapTheBackgroundRoutingIndicesInOrder_AndTheirDataColumnsAreAskedOfThem()
        {
            IRouterApi api = AppWithProviders("Netz A", "Netz B").RouterApi;

            IRoutingProvider[] providers = api.GetProviders();
            Assert.Equal(new[] { "Netz A", "Netz B" }, Array.ConvertAll(providers, p => p.ToString()));
            // The "2" shows that both providers' indices were handed to the backend in one call.
            Assert.Equal(new[] { "Kaufkraft", "2" }, api.GetDataColumnNames(providers));
        }

        [Fact]
        public void Zones_AreInsertedIntoTheZoneLayer_WithTheirLimitsAsDistanceBounds()
        {
            IRouterApi api = AppWithProviders("Netz A").RouterApi;
            // The recorder answers {0}, and CreateLocationZonesV12 returns that array unchanged.
            Recorder<ILayer> backendLayer = new Recorder<ILayer>().Answer("InsertFreeIsochronAreas", a => new[] { 0 });
            CreateZoneParams zones = Zones(LayerOver(backendLayer), api.GetProviders());
            zones.Smoothing = -3;
            // The key "12" reaches the backend as the integer 12 in argument 11.
            zones.LocationColumnKey = "12";
            zones.DataColumnNames = new[] { "Kaufkraft" };
            zones.BoundColumnKeys = new[] { "4" };
            zones.DistanceFactors = new[] { new Dictionary<long, float> { { 7L, 0.5f } } };

            Assert.Equal(new[] { 0 }, api.CreateLocationZonesV12(zones));

            // Last gives the latest recorded call of that name; Args keeps the order of
            // InsertFreeIsochronAreas' parameters.
            object[] args = backendLayer.Last("InsertFreeIsochronAreas").Args;
            // A provider hands on its InternalRouter itself, the same routing index object the
            // backend gave.
            Assert.Same(api.GetProviders()[0].InternalRouter, ((IRoutingIndex[])args[0])[0]);
            Assert.Equal(new[] { new Point(5, 6) }, args[1]);
            Assert.Equal(new[] { "Filiale 1" }, args[2]);
            Assert.Equal(2, ((BrushDescription[])args[5]).Length);
            // SpeedProfile was never set, yet after the call it is not null and is the very object
            // passed as argument 7, so the call fills it in before handing it on.
            Assert.Same(zones.SpeedProfile, args[7]);
            Assert.NotNull(zones.SpeedProfile);
            Assert.Equal(0, args[9]);
            Assert.Equal(int.MinValue, args[10]);
            Assert.Equal(12, args[11]);
            // Data columns are a licensed feature, off here: the limits bound the distance.
            IsochronBounds bounds = (IsochronBounds)args[12];
            Assert.Equal(0, bounds.DimensionCount);
            Assert.Equal(new[] { 10f, 20f }, new[] { bounds.GetDistanceBound(0), bounds.GetDistanceBound(1) });
            // With no target column the id is int.MinValue, the same value as argument 10.
            Assert.Equal(int.MinValue, bounds.DistanceTargetColumnId);
            // The distance factors go on as the same dictionary array, not as a copy.
            Assert.Same(zones.DistanceFactors, args[15]);
        }

        [Fact]
        public void ZonesAndDriveSearches_RefuseWhatTheyCannotWorkOn()
        {
            IRouterApi api = AppWithProviders("Netz A").RouterApi;
            IRoutingProvider[] providers = api.GetProviders();
            // Runs the action, requires a RegioApplicationException and returns its Reason, so
            // each refusal is checked by reason and not only by type.
            Func<Action, ExceptionReason> reason = a => Assert.Throws<RegioApplicationException>(a).Reason;

            // A layer whose backend answers a member layer is refused, and so is a segmented one;
            // the older call and V12 give the same IS_BASE_LAYER_ONLY.
            Layer member = LayerOver(new Recorder<ILayer>().Answer("get_MemberLayer", a => new Recorder<ILayer>().Object));
            Assert.Equal(ExceptionReason.IS_BASE_LAYER_ONLY, reason(() => api.CreateLocationZones(Zones(member, providers))));
            Layer segmented = LayerOver(new Recorder<ILayer>().Answer("get_Segmented", a => true));
            Assert.Equal(ExceptionReason.IS_BASE_LAYER_ONLY, reason(() => api.CreateLocationZonesV12(Zones(segmented, providers))));

            Recorder<ILayer> backendLayer = new Recorder<ILayer>();
            // An empty provider array is refused with ARGUMENT_NULL_OR_EMPTY.
            Assert.Equal(ExceptionReason.ARGUMENT_NULL_OR_EMPTY, reason(() => api.CreateLocationZones(Zones(LayerOver(backendLayer), new IRoutingProvider[0]))));
            CreateZoneParams fromPolygons = Zones(LayerOver(backendLayer), providers);
            // A polygon layer as centre layer is refused with the same reason,
            // ARGUMENT_NULL_OR_EMPTY.
            fromPolygons.CenterLayer = LayerOver(new Recorder<ILayer>().Answer("get_Type", a => LayerType.Polygon));
            Assert.Equal(ExceptionReason.ARGUMENT_NULL_OR_EMPTY, reason(() => api.CreateLocationZonesV12(fromPolygons)));
            // Last returns null when no such call was recorded, so neither refused call reached
            // the insert.
            Assert.Null(backendLayer.Last("InsertFreeIsochronAreas"));

            // Null providers and null layers are refused, but an empty layer array with providers
            // gives an empty result rather than an error.
            Assert.Equal(ExceptionReason.ARGUMENT_NULL_OR_EMPTY, reason(() => api.GetObjectKeysInDriveTime(new MapLayer[0], null, Point.Empty, 10, api.DefaultSpeedProfile, IsochronDirection.FromCenter, false)));
            Assert.Equal(ExceptionReason.ARGUMENT_NULL_OR_EMPTY, reason(() => api.GetObjectKeysInDriveDistance((MapLayer[])null, providers, Point.Empty, 5, IsochronDirection.FromCenter, false)));
            Assert.Empty(api.GetObjectKeysInDriveDistance(new MapLayer[0], providers, Point.Empty, 5, IsochronDirection.FromCenter, false));
        }
    }
}
