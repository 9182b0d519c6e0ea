using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using RoutingProvider = SymeLor.GeoMarketing.Api.Routing.RoutingProvider;
using IRoutingIndex = SymeLor.GeoMarketing.Interfaces.IRoutingIndex;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Routing;
using System;
using SymeLor.GeoMarketing.Interfaces;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;



namespace SymeLor.GeoMarketing.RouterApi
{
    /// <summary>
    /// Provide functions for creating zones and isochrones.
    /// </summary>
    public class RouterApi : IRouterApi
    {

		/// <summary>
		/// Resource names looked up here must match the generated RouterApiStrings keys, such as
		/// "sp_medium".
		/// </summary>
		internal static StringTable StringTable = new StringTable("SymeLor.GeoMarketing.RouterApi.RouterApiStrings", Assembly.GetExecutingAssembly());

        private RegioApplication _RegioApplication;
		
		private List<SpeedProfile> _speedProfiles = new List<SpeedProfile>();
		
		/// <summary>
		/// Created independently of the list built by initSpeedProfiles, so it is a separate
		/// instance from the "sp_medium" entry in that list.
		/// </summary>
		private SpeedProfile _DefaultSpeedProfile = new SpeedProfile(
			RouterApi.StringTable.Get("sp_medium"), 
			SpeedProfileType.TRAVEL_SPEED_PROFILE_ESTIMATED);

        public RouterApi(RegioApplication app) {
            this._RegioApplication = app;
			initSpeedProfiles();
		}

        /// <summary>
        /// Builds fresh wrappers on every call; the array has one entry per backend index, in the
        /// backend's order, and is empty when the backend has none.
        /// </summary>
        public IRoutingProvider[] GetProviders() {
            IRoutingIndex[] backendRoutingIndices = _RegioApplication.InternalApplication.BackgroundRoutingIndices;
            RoutingProvider[] retProviders = new RoutingProvider[backendRoutingIndices.Length];
            for (int i = 0; i < retProviders.Length; i++) {
                retProviders[i] = new RoutingProvider(backendRoutingIndices[i]);
            }
            return retProviders;
        }

        /// <summary>
        /// The backend index order follows the caller's provider order; a null providers array
        /// throws before any lookup.
        /// </summary>
        public string[] GetDataColumnNames(IRoutingProvider[] providers) {
            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[providers.Length];
            for (int i = 0; i < providers.Length; i++) {
                backendRoutingIndices[i] = providers[i].InternalRouter;
            }
            return _RegioApplication.InternalApplication.GetActiveDataColumnNames(backendRoutingIndices);
        }

		public void CreateLocationZones(CreateZoneParams createZoneParams)
        {
            #region Check parameters

            // Zones can only be written into an unsegmented base layer; every other layer is
            // rejected before any work is done.
            if (!createZoneParams.ZoneLayer.IsBaseLayer || createZoneParams.ZoneLayer.IsSegmented)
            {
                throw new RegioApplicationException(ExceptionReason.IS_BASE_LAYER_ONLY);
            }

            if (createZoneParams.RoutingProviders == null ||
                createZoneParams.RoutingProviders.Length < 1)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            if (createZoneParams.ZoneParams == null ||
                createZoneParams.ZoneParams.Length < 1)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            if (createZoneParams.ZoneLocationParams == null ||
                createZoneParams.ZoneLocationParams.Length < 1)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            // A center layer is optional, but when given it has to be a point layer.
            if (createZoneParams.CenterLayer != null && 
                createZoneParams.CenterLayer.Type != LayerType.POINT_LAYER)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            // A missing speed profile is replaced on the caller's parameter object, so the caller
            // sees the default afterwards.
            if (createZoneParams.SpeedProfile == null)
            {
                createZoneParams.SpeedProfile = new SpeedProfile();
            }

            // Negative smoothing is clamped to 0 on the caller's object; positive values pass
            // through unchanged.
            if(createZoneParams.Smoothing < 0) {
                createZoneParams.Smoothing = 0;
            }
            #endregion

            // The parallel arrays built below keep the caller's order, so index i in each refers
            // to the same provider, zone or location.
            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[createZoneParams.RoutingProviders.Length];
            for (int i = 0; i < createZoneParams.RoutingProviders.Length; i++)
            {
                backendRoutingIndices[i] = createZoneParams.RoutingProviders[i].InternalRouter;
            }

            BrushDescription[] backendBrushDescriptions = new BrushDescription[createZoneParams.ZoneParams.Length];
            for (int i = 0; i < createZoneParams.ZoneParams.Length; i++)
            {
                // Each zone needs a non-null Brush, since its backend brush is read without a
                // check.
                backendBrushDescriptions[i] = createZoneParams.ZoneParams[i].Brush.InternalBrush;
            }

            Point[] locationCenterPoints = new Point[createZoneParams.ZoneLocationParams.Length];
            for (int i = 0; i < createZoneParams.ZoneLocationParams.Length; i++)
            {
                locationCenterPoints[i] = createZoneParams.ZoneLocationParams[i].CenterPoint;
            }

            string[] locationCenterPointNames = new string[createZoneParams.ZoneLocationParams.Length];
            for (int i = 0; i < createZoneParams.ZoneLocationParams.Length; i++)
            {
                locationCenterPointNames[i] = createZoneParams.ZoneLocationParams[i].CenterPointName;
            }

            // Data columns are used only when the caller supplies them and the "BackgroundData"
            // feature is available; otherwise the zones are bounded by distance alone.
            string[] pCols = new string[0];

            if(createZoneParams.DataColumnNames != null && FeatureManager.SupportsFeature("BackgroundData"))
            {
                pCols = createZoneParams.DataColumnNames;
            }

            List<int> potCols = new List<int>();


            // BoundColumnKeys pair with DataColumnNames by index, so it needs at least as many
            // entries as DataColumnNames whenever data columns are used; unparsable keys become
            // Int32.MinValue.
            if(createZoneParams.BoundColumnKeys != null)
            {
                for(int i = 0; i < createZoneParams.BoundColumnKeys.Length; i++)
                {
                    potCols.Add(item: ToBackendColumnKey(createZoneParams.BoundColumnKeys[i]));
                }
            }


            // Sized zones by data columns; with no data columns the second dimension is 0.
            IsochronBounds isochronBounds = new IsochronBounds(createZoneParams.ZoneParams.Length, pCols.Length);
            for (int i = 0; i < pCols.Length; i++)
            {
                isochronBounds.SetPotentialColumnName(i, pCols[i]);
                // Indexes potCols by the data column position, which is why BoundColumnKeys must
                // be at least as long as DataColumnNames.
                isochronBounds.SetPotentialTargetColumnId(i, potCols[i]);
            }
            isochronBounds.DistanceTargetColumnId = ToBackendColumnKey(createZoneParams.LimitColumnKey);

            for (int i = 0; i < createZoneParams.ZoneParams.Length; i++)
            {
                // With data columns, each zone's Limit bounds the first data column only; without
                // them the same Limit becomes a distance bound, cast from its numeric type to
                // float.
                if (pCols.Length > 0)
                {
                    isochronBounds.SetPotentialBound(i, 0, createZoneParams.ZoneParams[i].Limit);
                }
                else
                {
                    isochronBounds.SetDistanceBound(i, (float)createZoneParams.ZoneParams[i].Limit);
                }
            }

            ILayer centerLayer = null;

            if(createZoneParams.CenterLayer != null)
            {
                centerLayer = createZoneParams.CenterLayer.InternalLayer;
            }

            // The Int32.MinValue argument is the "no column" value produced by ToBackendColumnKey,
            // here -2147483648.
            createZoneParams.ZoneLayer.InternalLayer.InsertFreeIsochronAreas(
				backendRoutingIndices,
				locationCenterPoints,
				locationCenterPointNames, 
				createZoneParams.IsochronCalcMode, 
				createZoneParams.IsochronDirection, 
				backendBrushDescriptions, 
				createZoneParams.IsochronOverlapMode, 
				createZoneParams.SpeedProfile, 
				createZoneParams.MakeCompact,
                createZoneParams.Smoothing,
                ToBackendColumnKey(Int32.MinValue.ToString()),
				ToBackendColumnKey(createZoneParams.LocationColumnKey),
				isochronBounds,
				centerLayer,
				createZoneParams.CenterKeys,
				createZoneParams.DistanceFactors
            );

        }

        /// <summary>
        /// Performs the same checks and conversions as CreateLocationZones, but returns the keys of
        /// the inserted zones from the backend.
        /// </summary>
        public int[] CreateLocationZonesV12(CreateZoneParams createZoneParams)
        {
            #region Check parameters

            // Any change to these checks must also be made in CreateLocationZones so the two entry
            // points stay consistent.
            if (!createZoneParams.ZoneLayer.IsBaseLayer || createZoneParams.ZoneLayer.IsSegmented)
            {
                throw new RegioApplicationException(ExceptionReason.IS_BASE_LAYER_ONLY);
            }

            if (createZoneParams.RoutingProviders == null ||
                createZoneParams.RoutingProviders.Length < 1)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            if (createZoneParams.ZoneParams == null ||
                createZoneParams.ZoneParams.Length < 1)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            if (createZoneParams.ZoneLocationParams == null ||
                createZoneParams.ZoneLocationParams.Length < 1)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            if (createZoneParams.CenterLayer != null &&
                createZoneParams.CenterLayer.Type != LayerType.POINT_LAYER)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            if (createZoneParams.SpeedProfile == null)
            {
                createZoneParams.SpeedProfile = new SpeedProfile();
            }

            if (createZoneParams.Smoothing < 0)
            {
                createZoneParams.Smoothing = 0;
            }
            #endregion

            // Sizes from columns: the Backend takes one set of bounds for all centers, so each
            // location is routed alone, its zones' limits the values of the columns in its row.
            string[] sizeColumns = createZoneParams.ZoneColumnKeys;
            if (sizeColumns != null)
            {
                ZoneLocationParams[] locations = createZoneParams.ZoneLocationParams;
                ZoneParams[] zones = createZoneParams.ZoneParams;
                int[] centerKeys = createZoneParams.CenterKeys;
                Dictionary<long, float>[] factors = createZoneParams.DistanceFactors;
                Layer centers = createZoneParams.CenterLayer;
                List<int> unused = new List<int>();
                createZoneParams.ZoneColumnKeys = null;
                for (int i = 0; i < locations.Length; i++)
                {
                    int row = centers.GetObjectIndex(centerKeys[i]);
                    createZoneParams.ZoneParams = new ZoneParams[sizeColumns.Length];
                    for (int z = 0; z < sizeColumns.Length; z++)
                        createZoneParams.ZoneParams[z] = new ZoneParams(Convert.ToDouble(centers.GetValue(row, centers.Columns[sizeColumns[z]].Index)), zones[z].Brush);
                    createZoneParams.ZoneLocationParams = new ZoneLocationParams[] { locations[i] };
                    createZoneParams.CenterKeys = new int[] { centerKeys[i] };
                    createZoneParams.DistanceFactors = factors == null ? null : new Dictionary<long, float>[] { factors[i] };
                    int[] none = CreateLocationZonesV12(createZoneParams);
                    if (none != null && none.Length > 0)
                        unused.Add(i);
                }
                createZoneParams.ZoneColumnKeys = sizeColumns;
                createZoneParams.ZoneParams = zones;
                createZoneParams.ZoneLocationParams = locations;
                createZoneParams.CenterKeys = centerKeys;
                createZoneParams.DistanceFactors = factors;
                return unused.ToArray();
            }

            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[createZoneParams.RoutingProviders.Length];
            for (int i = 0; i < createZoneParams.RoutingProviders.Length; i++)
            {
                backendRoutingIndices[i] = createZoneParams.RoutingProviders[i].InternalRouter;
            }

            BrushDescription[] backendBrushDescriptions = new BrushDescription[createZoneParams.ZoneParams.Length];
            for (int i = 0; i < createZoneParams.ZoneParams.Length; i++)
            {
                backendBrushDescriptions[i] = createZoneParams.ZoneParams[i].Brush.InternalBrush;
            }

            Point[] locationCenterPoints = new Point[createZoneParams.ZoneLocationParams.Length];
            for (int i = 0; i < createZoneParams.ZoneLocationParams.Length; i++)
            {
                locationCenterPoints[i] = createZoneParams.ZoneLocationParams[i].CenterPoint;
            }

            string[] locationCenterPointNames = new string[createZoneParams.ZoneLocationParams.Length];
            for (int i = 0; i < createZoneParams.ZoneLocationParams.Length; i++)
            {
                locationCenterPointNames[i] = createZoneParams.ZoneLocationParams[i].CenterPointName;
            }

            // Data columns are used only when supplied and the "BackgroundData" feature is
            // available.
            string[] pCols = new string[0];
            if (createZoneParams.DataColumnNames != null
                && FeatureManager.SupportsFeature("BackgroundData"))
            {
                pCols = createZoneParams.DataColumnNames;
            }

            List<int> potCols = new List<int>();
            if (createZoneParams.BoundColumnKeys != null)
            {
                for (int i = 0; i < createZoneParams.BoundColumnKeys.Length; i++)
                {
                    potCols.Add(ToBackendColumnKey(createZoneParams.BoundColumnKeys[i]));
                }
            }


            // The column and bound set-up must stay identical to CreateLocationZones, since both
            // feed the same backend call.
            IsochronBounds isochronBounds = new IsochronBounds(createZoneParams.ZoneParams.Length, pCols.Length);
            for (int i = 0; i < pCols.Length; i++)
            {
                isochronBounds.SetPotentialColumnName(i, pCols[i]);
                isochronBounds.SetPotentialTargetColumnId(i, potCols[i]);
            }

            isochronBounds.DistanceTargetColumnId = ToBackendColumnKey(createZoneParams.LimitColumnKey);

            for (int i = 0; i < createZoneParams.ZoneParams.Length; i++)
            {
                if (pCols.Length > 0)
                {
                    isochronBounds.SetPotentialBound(i, 0, createZoneParams.ZoneParams[i].Limit);
                }
                else
                {
                    isochronBounds.SetDistanceBound(i, (float)createZoneParams.ZoneParams[i].Limit);
                }
            }

            ILayer centerLayer = null;

            if (createZoneParams.CenterLayer != null)
            {
                centerLayer = createZoneParams.CenterLayer.InternalLayer;
            }

            int[] zoneKeys = createZoneParams.ZoneLayer.InternalLayer.InsertFreeIsochronAreas(
                backendRoutingIndices,
                locationCenterPoints,
                locationCenterPointNames,
                createZoneParams.IsochronCalcMode,
                createZoneParams.IsochronDirection,
                backendBrushDescriptions,
                createZoneParams.IsochronOverlapMode,
                createZoneParams.SpeedProfile,
                createZoneParams.MakeCompact,
                createZoneParams.Smoothing,
                ToBackendColumnKey(Int32.MinValue.ToString()),
                ToBackendColumnKey(createZoneParams.LocationColumnKey),
                isochronBounds,
                centerLayer,
                createZoneParams.CenterKeys,
                createZoneParams.DistanceFactors
                );
            // Whatever the backend returns, including null, is passed to the caller unchanged.
            return zoneKeys;
        }

        /// <summary>
        /// Retrieve the object keys inside a drive time.
        /// </summary>
        /// <param name="mapLayer">The <see cref="MapLayer"/> that should be checked.</param>
        /// <param name="routingProviders">The routers that should be used.</param>
        /// <param name="centralPoint">The <see cref="System.Drawing.Point"/> to calculate from.</param>
        /// <param name="driveTime">The time in minutes.</param>
        /// <param name="speedProfile">The <see cref="SpeedProfile"/> that should be used.</param>
        /// <param name="direction">The <see cref="IsochronDirection"/> to calculate.</param>
        /// <param name="testInvisibleObjects">Whether or not invisible objects should be considered.</param>
        /// <returns>An <see cref="memberof:Array"/> of the matching keys for <code>mapLayer</code>.</returns>
        /// <example>The following example shows how to retrieve all BA codes of a map within 20 minutes drive time:
        /// <code>
        /// RegioApplication regApp = new RegioApplication();
        /// regApp.Start("LogFile.txt");
        /// regApp.CheckOut("MRun");
        /// Map workMap = regApp.NewMap();
        /// Selection worldSel = workMap.SelectByKey("90000");
        /// RouterApi api = (RouterApi)regApp.GetApi(Api.RouterApi.ApiName);
        /// RoutingProvider[] providers = api.GetProviders();
        /// int[] rProviders = new int[];
        /// for(int i = 0; i &lt; providers.Length; i++)
        /// {
        /// 	rProviders[i] = i;
        /// }
        /// int[] keys = api.GetObjectKeysInDriveTime(workMap.MapLayers[2], providers, worldSel.Coordinates[0], 20,
        /// 	SpeedProfile.TRAVEL_SPEED_PROFILE_RAIL, IsochronDirection.LeadsTo, true);
        /// regApp.CheckIn();
        /// regApp.Stop();
        /// </code>
        /// </example>
        public int[] GetObjectKeysInDriveTime(
            MapLayer mapLayer, 
            IRoutingProvider[] routingProviders, 
            Point centralPoint,
            float driveTime, 
            SpeedProfile speedProfile, 
            IsochronDirection direction, 
            bool testInvisibleObjects
            )
        {
            // Only the providers are checked here; a null mapLayer fails when its InternalMapLayer
            // is read.
            if (routingProviders == null || routingProviders.Length < 1)
            {
                throw new RegioApplicationException(SymeLor.GeoMarketing.Api.ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }
            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[routingProviders.Length];
            for (int i = 0; i < routingProviders.Length; i++)
            {
                backendRoutingIndices[i] = routingProviders[i].InternalRouter;
            }

            // The speed profile is handed on as given; unlike zone creation, a null profile is not
            // replaced with a default.
            return mapLayer.InternalMapLayer.GetObjectKeysInDriveTime(backendRoutingIndices,
                centralPoint,
                driveTime,
                speedProfile,
                direction,
                testInvisibleObjects
                );
        }

		/// <summary>
		/// Retrieve the object keys inside a drive time.
		/// </summary>
		/// <param name="mapLayers">The <see cref="MapLayer"/> that should be checked.</param>
		/// <param name="routingProviders">The routers that should be used.</param>
		/// <param name="centralPoint">The <see cref="System.Drawing.Point"/> to calculate from.</param>
		/// <param name="driveTime">The time in minutes.</param>
		/// <param name="speedProfile">The <see cref="SpeedProfile"/> that should be used.</param>
		/// <param name="direction">The <see cref="IsochronDirection"/> to calculate.</param>
		/// <param name="testInvisibleObjects">Whether or not invisible objects should be considered.</param>
		/// <returns>An <see cref="memberof:Array"/> of the matching keys for <code>mapLayer</code>.</returns>
		/// <example>The following example shows how to retrieve all BA codes of a map within 20 minutes drive time:
		/// <code>
		/// RegioApplication regApp = new RegioApplication();
		/// regApp.Start("LogFile.txt");
		/// regApp.CheckOut("MRun");
		/// Map workMap = regApp.NewMap();
		/// Selection worldSel = workMap.SelectByKey("90000");
		/// RouterApi api = (RouterApi)regApp.GetApi(Api.RouterApi.ApiName);
		/// RoutingProvider[] providers = api.GetProviders();
		/// int[] rProviders = new int[];
		/// for(int i = 0; i &lt; providers.Length; i++)
		/// {
		/// 	rProviders[i] = i;
		/// }
		/// int[] keys = api.GetObjectKeysInDriveTime(workMap,
		///  providers,
		///  worldSel.Coordinates[0], 
		///  20,
		///	 SpeedProfile.TRAVEL_SPEED_PROFILE_RAIL, 
		///	 IsochronDirection.LeadsTo, 
		///	 true);
		/// regApp.CheckIn();
		/// regApp.Stop();
		/// </code>
		/// </example>
		public int[][] GetObjectKeysInDriveTime(
            MapLayer[] mapLayers, 
            IRoutingProvider[] routingProviders, 
            Point centralPoint,
            float driveTime, 
            SpeedProfile speedProfile, 
            IsochronDirection direction, 
            bool testInvisibleObjects
            )
        {
            // A null layer array is an error, but an empty one is not; it is handled below.
            if (routingProviders == null || 
                routingProviders.Length < 1 || 
                mapLayers == null)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            // With no layers there is nothing to query, so an empty jagged array is returned
            // without calling the backend.
            if(mapLayers.Length == 0) {
                return new int[0][];
            }

            // All layers must belong to the first layer's map, because a single map-level query
            // covers them through the include mask.
            Map map = mapLayers[0].Map;
            for (int i = 1; i < mapLayers.Length; i++)
            {
                if (!mapLayers[i].Map.Equals(obj: map))
                {
                    throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
                }
            }
            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[routingProviders.Length];
            for (int i = 0; i < routingProviders.Length; i++)
            {
                backendRoutingIndices[i] = routingProviders[i].InternalRouter;
            }

            // The mask marks which of the map's layers the backend should search.
            return map.InternalMap.GetObjectKeysInDriveTime(
				backendRoutingIndices,
                centralPoint,
                driveTime,
                speedProfile,
                direction,
                testInvisibleObjects,
                GetIncludeLayers(
                    map, 
                    mapLayersToCheck: mapLayers
                    )
                );
        }

        /// <summary>
        /// Retrieve the object keys inside a drive distance.
        /// </summary>
        /// <param name="mapLayer">The <see cref="MapLayer"/> that should be checked.</param>
        /// <param name="routingProviders">The routers that should be used.</param>
        /// <param name="centralPoint">The <see cref="System.Drawing.Point"/> to calculate from.</param>
        /// <param name="kmDistance">The distance in kilometers.</param>
        /// <param name="direction">The <see cref="IsochronDirection"/> to calculate.</param>
        /// <param name="testInvisibleObjects">Whether or not invisible objects should be considered.</param>
        /// <returns>An <see cref="memberof:Array"/> of the matching keys for <code>mapLayer</code>.</returns>
        /// <example>The following example shows how to retrieve all BA codes of a map within 20 kilometers distance:
        /// <code>
        /// RegioApplication regApp = new RegioApplication();
        /// regApp.Start("LogFile.txt");
        /// regApp.CheckOut("MRun");
        /// Map workMap = regApp.NewMap();
        /// Selection worldSel = workMap.SelectByKey("90000");
        /// RouterApi api = (RouterApi)regApp.GetApi(Api.RouterApi.ApiName);
        /// RoutingProvider[] providers = api.GetProviders();
        /// int[] rProviders = new int[];
        /// for(int i = 0; i &lt; providers.Length; i++)
        /// {
        /// 	rProviders[i] = i;
        /// }
        /// int[] keys = api.GetObjectKeysInDriveDistance(workMap.MapLayers[2], providers, worldSel.Coordinates[0], 20,
        ///		IsochronDirection.LeadsTo, true);
        /// regApp.CheckIn();
        /// regApp.Stop();
        /// </code>
        /// </example>
        public int[] GetObjectKeysInDriveDistance(
            MapLayer mapLayer, 
            IRoutingProvider[] routingProviders,
            Point centralPoint,
            float kmDistance, 
            IsochronDirection direction, 
            bool testInvisibleObjects
            )
        {
            // Only the providers are checked here; a null mapLayer fails when its InternalMapLayer
            // is read.
            if (routingProviders == null || routingProviders.Length < 1)
            {
                throw new RegioApplicationException(SymeLor.GeoMarketing.Api.ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }
            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[routingProviders.Length];
            for (int i = 0; i < routingProviders.Length; i++)
            {
                backendRoutingIndices[i] = routingProviders[i].InternalRouter;
            }
            return mapLayer.InternalMapLayer.GetObjectKeysInDriveDistance(
                backendRoutingIndices,
                centralPoint,
                kmDistance,
                direction,
                testInvisibleObjects
                );
        }

		/// <summary>
		/// Retrieve the object keys inside a drive distance.
		/// </summary>
		/// <param name="mapLayers">The <see cref="MapLayer"/>s that should be checked.</param>
		/// <param name="routingProviders">The routers that should be used.</param>
		/// <param name="centralPoint">The <see cref="System.Drawing.Point"/> to calculate from.</param>
		/// <param name="kmDistance">The distance in kilometers.</param>
		/// <param name="direction">The <see cref="IsochronDirection"/> to calculate.</param>
		/// <param name="testInvisibleObjects">Whether or not invisible objects should be considered.</param>
		/// <returns>An <see cref="memberof:Array"/> of the matching keys for <code>mapLayers</code>.</returns>
		/// <example>The following example shows how to retrieve all BA codes of a map within 20 kilometers distance:
		/// <code>
		/// RegioApplication regApp = new RegioApplication();
		/// regApp.Start("LogFile.txt");
		/// regApp.CheckOut("MRun");
		/// Map workMap = regApp.NewMap();
		/// Selection worldSel = workMap.SelectByKey("90000");
		/// RouterApi api = (RouterApi)regApp.GetApi(Api.RouterApi.ApiName);
		/// RoutingProvider[] providers = api.GetProviders();
		/// int[] rProviders = new int[];
		/// for(int i = 0; i &lt; providers.Length; i++)
		/// {
		/// 	rProviders[i] = i;
		/// }
		/// int[] keys = api.GetObjectKeysInDriveDistance(workMap.MapLayers[2], providers, worldSel.Coordinates[0], 20,
		///		IsochronDirection.LeadsTo, true);
		/// regApp.CheckIn();
		/// regApp.Stop();
		/// </code>
		/// </example>
		public int[][] GetObjectKeysInDriveDistance(
            MapLayer[] mapLayers, 
            IRoutingProvider[] routingProviders,
            Point centralPoint,
            float kmDistance, 
            IsochronDirection direction, 
            bool testInvisibleObjects
            )
        {
            if (routingProviders == null || routingProviders.Length < 1 || mapLayers == null)
            {
                throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
            }

            // With no layers an empty jagged array is returned without calling the backend.
            if (mapLayers.Length == 0)
            {
                return new int[0][];
            }

            // All layers must share one map, since one query with a layer mask is issued against
            // it.
            Map map = mapLayers[0].Map;
            for (int i = 1; i < mapLayers.Length; i++)
            {
                if (!mapLayers[i].Map.Equals(obj: map))
                {
                    throw new RegioApplicationException(ExceptionReason.ARGUMENT_NULL_OR_EMPTY);
                }
            }
            IRoutingIndex[] backendRoutingIndices = new IRoutingIndex[routingProviders.Length];
            for (int i = 0; i < routingProviders.Length; i++)
            {
                backendRoutingIndices[i] = routingProviders[i].InternalRouter;
            }

            return map.InternalMap.GetObjectKeysInDriveDistance(backendRoutingIndices,
                centralPoint,
                kmDistance,
                direction,
                testInvisibleObjects,
                this.GetIncludeLayers(map, mapLayersToCheck: mapLayers)
                );
        }
        /// <summary>
        /// Convert a column key to a backend column key.
        /// </summary>
        /// <param name="key">The column key to convert.</param>
        /// <returns>An <see cref="memberof:int"/> describing the backend column key.</returns>
        internal static int ToBackendColumnKey(string key)
        {

            // Null or unparsable keys map to Int32.MinValue, which serves throughout as "no
            // column" and is passed on as such to the backend.
            if (key == null || !Tools.StringToInteger(key, out int colID))
            {
                // Parses back the string form of Int32.MinValue, so the result is -2147483648.
                return Int32.Parse(Int32.MinValue.ToString());
            }

            return colID;
        }

		private bool[] GetIncludeLayers(Map map, MapLayer[] mapLayersToCheck)
		{
			// One flag per layer of the map, indexed by layer position, all false at first.
			bool[] includedLayers = new bool[map.MapLayers.Count];

			for (int i = 0; i < includedLayers.Length; i++)
			{
				includedLayers[i] = false;
			}

			for (int i = 0; i < mapLayersToCheck.Length; i++)
			{
				Debug.Assert(mapLayersToCheck[i] != null);
				// Each layer's Index has to be a valid position in map.MapLayers, or this throws
				// IndexOutOfRangeException; duplicates just set the same flag again.
				includedLayers[mapLayersToCheck[i].Index] = true;
			}

			return includedLayers;
		}

		/// <summary>
		/// Fills the built-in list in a fixed order, which GetSpeedProfiles returns unchanged; any
		/// added custom profiles follow these entries.
		/// </summary>
		private void initSpeedProfiles()
		{
			_speedProfiles.Add(new SpeedProfile(
				StringTable.Get("sp_slow"), 
				SpeedProfileType.TRAVEL_SPEED_PROFILE_WALKING));

			_speedProfiles.Add(new SpeedProfile(
				StringTable.Get("sp_medium"), 
				SpeedProfileType.TRAVEL_SPEED_PROFILE_ESTIMATED));

			_speedProfiles.Add(new SpeedProfile(
				StringTable.Get("sp_fast"), 
				SpeedProfileType.TRAVEL_SPEED_PROFILE_RAIL));

			_speedProfiles.Add(new SpeedProfile(
				StringTable.Get("sp_truck"), 
				SpeedProfileType.TRAVEL_SPEED_PROFILE_MOTORBIKE));

			_speedProfiles.Add(new SpeedProfile(
				StringTable.Get("sp_pedestrian"), 
				SpeedProfileType.TRAVEL_SPEED_PROFILE_ECONOMIC));
		}

		/// <summary>
		/// Every added profile is forced to the custom type, overwriting the caller's setting on
		/// the same object; a null profile throws.
		/// </summary>
		public void AddSpeedProfile(SpeedProfile profile)
		{
			profile.Type = SpeedProfileType.TRAVEL_SPEED_PROFILE_CUSTOM;

			// No duplicate check is made, so adding the same profile twice lists it twice.
			_speedProfiles.Add(profile);
		}

		/// <summary>
		/// The setter accepts null; nothing here replaces a null default.
		/// </summary>
		public SpeedProfile DefaultSpeedProfile {
			get { return _DefaultSpeedProfile; }
			set { _DefaultSpeedProfile = value; }
		}


		/// <summary>
		/// Returns a new array each call, so changing it leaves the list alone, but the profile
		/// objects themselves are shared.
		/// </summary>
		public SpeedProfile[] GetSpeedProfiles()
		{
			return _speedProfiles.ToArray();
		}

	}
}
