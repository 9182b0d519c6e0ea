/*
 * Declares the routing contract. IRouterApi lists the IRoutingProvider instances and speed
 * profiles. Its key queries take an array of providers, a central point, a time or distance limit,
 * an IsochronDirection and a flag for invisible objects. Each query has a single-layer form
 * returning int[] and a MapLayer[] form returning int[][].
 */
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api.Routing
{
    public interface IRouterApi
    {
        IRoutingProvider[] GetProviders();

        SpeedProfile[] GetSpeedProfiles();
        void AddSpeedProfile(SpeedProfile profile);
        SpeedProfile DefaultSpeedProfile { get; set; }
        void CreateLocationZones(CreateZoneParams createZoneParams);
        /// <summary>
        /// Takes the same CreateZoneParams as CreateLocationZones, but returns an int[] where that
        /// method returns nothing.
        /// </summary>
        int[] CreateLocationZonesV12(CreateZoneParams createZoneParams);

        /// <summary>
        /// Drive-time limits are given in minutes and drive-distance limits in kilometres; only the
        /// time queries take a SpeedProfile.
        /// </summary>
        int[] GetObjectKeysInDriveTime(MapLayer mapLayer, IRoutingProvider[] routingProviders, Point centralPoint, float minutes, SpeedProfile speedProfile, IsochronDirection direction, bool testInvisibleObjects);
        int[][] GetObjectKeysInDriveTime(MapLayer[] mapLayers, IRoutingProvider[] routingProviders, Point centralPoint, float driveTime, SpeedProfile speedProfile, IsochronDirection direction, bool testInvisibleObjects);
        int[] GetObjectKeysInDriveDistance(MapLayer mapLayer, IRoutingProvider[] routingProviders, Point centralPoint, float kmDistance, IsochronDirection direction, bool testInvisibleObjects);
        int[][] GetObjectKeysInDriveDistance(MapLayer[] mapLayers, IRoutingProvider[] routingProviders, Point centralPoint, float kmDistance, IsochronDirection direction, bool testInvisibleObjects);

        string[] GetDataColumnNames(IRoutingProvider[] routingProviders);
    }

    

    public interface IRoutingProvider
    {
        string Name { get; }
        
        string ToString();

        IRoutingIndex InternalRouter { get; }
    }
}
