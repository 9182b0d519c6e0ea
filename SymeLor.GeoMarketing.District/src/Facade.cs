/*
 * Gives callers one entry point for district work: it wraps backend layers, columns and distance
 * graphs into district layers, builds, loads and deletes distance graphs, keeps per-user district
 * preferences and draws locked objects on maps. Each method casts the interface arguments to the
 * concrete backend types and hands them to the backend or to StreetNetworkGraphRouter.
 * CreateInstance must run before Instance, Preferences through Instance or DrawLocks are used,
 * because DrawLocks reads the preferences through the stored instance. Graphs are built either
 * from temporary street index files named by a prefix, or from routing indices with a speed
 * profile.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
    public class Facade : IDistrictFacade
    {
        #region membervariables
        /// <summary>
        /// Null until CreateInstance runs; each later call of CreateInstance replaces it, so
        /// Instance returns the facade created last.
        /// </summary>
        private static Facade _instance;
        #endregion

        #region constructors
        /// <summary>
        /// The constructor only hooks the static DrawLocks into the backend's cosmetic drawing
        /// pass, so the backend calls it on every such pass.
        /// </summary>
        private Facade( Backend.Backend backend )
        {
            backend.CosmeticDraw += DrawLocks;
        }
        #endregion

        #region Interface IDistrictFacade
        #region factory methods
        /// <summary>
        /// Builds a new facade on every call and stores it as the shared instance.
        /// </summary>
        public static IDistrictFacade CreateInstance( Backend.Backend backend )
        {
            _instance = new Facade( backend );
            return _instance;
        }

        /// <summary>
        /// Returns null before CreateInstance has run; DrawLocks would then fail when it reads
        /// Preferences.
        /// </summary>
        public static Facade Instance { get { return _instance; } }

        public IDistrictLayer CreateDistrictLayer( ILayer layer )
        {
            // The casts in these factory methods throw InvalidCastException when the argument is
            // not the matching backend type.
            return new DistrictLayer( (Backend.Layer)layer );
        }

        public IDistrictLayer CreateDistrictLayer( IColumn memberColumn )
        {
            return new DistrictLayer( (Backend.Column)memberColumn );
        }

        public IDistrictLayer CreateDistrictLayer( IDistanceGraph distanceGraph )
        {
            return new DistrictLayer( (Backend.DistanceGraph)distanceGraph );
        }

        public IDistrictLayer CreateDistrictLayer( IColumn memberColumn, IDistanceGraph distanceGraph )
        {
            return new DistrictLayer( (Backend.Column)memberColumn, (Backend.DistanceGraph)distanceGraph );
        }
        #endregion

        #region creation and loading of stored distance graphs
        public bool HasDistanceGraph( ILayer layer )
        {
            Backend.Layer locationLayer = (Backend.Layer)layer;
            return locationLayer.HasDistanceGraph;
        }

        public IDistanceGraph CreateEmptyDistanceGraph( ILayer layer, GeoLengthUnit lengthUnit, bool isDriveTime )
        {
            Backend.Layer locationLayer = (Backend.Layer)layer;
            // The graph is created in Empty mode and gets its drive-time flag and length unit only
            // afterwards.
            Backend.DistanceGraph result = new Backend.DistanceGraph( locationLayer, Backend.DistanceGraphCreate.Empty );
            result.SetUnits( isDriveTime, lengthUnit );
            return result;
        }

        public IDistanceGraph LoadDistanceGraph( ILayer layer )
        {
            Backend.Layer locationLayer = (Backend.Layer)layer;
            // Load mode builds the graph from the one stored for this layer; HasDistanceGraph
            // tells whether such a graph exists.
            return new Backend.DistanceGraph( locationLayer, Backend.DistanceGraphCreate.Load );
        }

        public void DeleteStoredDistanceGraph( ILayer layer )
        {
            // The layer is write-locked and its stored graph cleared inside one named transaction;
            // on an exception the transaction is rolled back and the exception rethrown, and the
            // CommitTransaction in finally runs on both paths.
            Backend.Transaction transAction = ((Backend.Layer)layer).StartAndGetTransaction( "TA_DistrictDeleteDistanceGraph" );
            try
            {
                ((Backend.Layer)layer).WriteLock( transAction );
                ((Backend.Layer)layer).ClearDistanceGraph( transAction );
            }
            catch
            {
                ((IProjectMember)layer).RollbackTransaction();
                throw;
            }
            finally
            {
                ((IProjectMember)layer).CommitTransaction();
            }
        }

        public IDistanceGraph CreateBasicDistanceGraph( ILayer layer )
        {
            // Basic mode is the third construction mode, next to Empty and Load.
            return new Backend.DistanceGraph( (Backend.Layer)layer, Backend.DistanceGraphCreate.Basic );
        }
        #endregion

        #region calculation of street index files
        public void CreateStreetIndex( IProject project, IsochronesLayerData[] streetLayers,
            bool useSpeed, GeoLengthUnit lengthUnit,
            float globalDefaultSpeed, float minExpressSpeed,
            string fileNamePrefix )
        {
            // The router takes the two speeds before the length unit, so the arguments are
            // reordered here compared with this method's own signature.
            StreetNetworkGraphRouter.CreateStreetIndex( (Backend.Project)project, streetLayers,
                useSpeed, globalDefaultSpeed, minExpressSpeed, lengthUnit, fileNamePrefix );
        }
        #endregion
        #region creation of graph instances
        /// <summary>
        /// Writes a street index to temporary files, builds the graph from them, then removes the
        /// index files, which end in .sni and .xni. If index creation or graph building throws, the
        /// deletion steps are skipped and the files stay behind.
        /// </summary>
        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer locationLayer,
            IsochronesLayerData[] streetLayers,
            bool useSpeed, GeoLengthUnit lengthUnit,
            float globalDefaultSpeed, float minExpressSpeed )
        {
            // The street index is written to temporary files under this prefix and deleted after
            // the graph is built; each call uses its own prefix.
            string fileNamePrefix = System.IO.Path.Combine( Path.GetTempPath(), "streetIndex" + Guid.NewGuid().ToString( "N" ) );
            // The project comes from the base layer, so the base layer must also implement
            // IProjectMember.
            CreateStreetIndex( ((IProjectMember)baseLayer).Project, streetLayers, useSpeed, lengthUnit, globalDefaultSpeed, minExpressSpeed, fileNamePrefix );
            // Takes the overload that wraps the single location layer into an array and passes no
            // settlement areas.
            IDistanceGraph distanceGraph = CreateDistanceGraph( baseLayer, locationLayer, fileNamePrefix );
            // delete temporary files
            try
            {
                // Errors from deleting are swallowed, so a missing or still-open index file does
                // not fail a graph that was already built.
                System.IO.File.Delete( fileNamePrefix + ".sni" );
            }
            catch
            { }
            try
            {
                // Same rule for the second index file.
                System.IO.File.Delete( fileNamePrefix + ".xni" );
            }
            catch
            { }
            return distanceGraph;
        }

        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer locationLayer, string fileNamePrefix )
        {
            // Wraps the single location layer into a one-element array.
            return CreateDistanceGraph( baseLayer, new ILayer[] { locationLayer }, fileNamePrefix );
        }

        [Obsolete( "Use the method with settlement areas instead." )]
        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer[] locationLayers, string fileNamePrefix )
        {
            // Null settlement areas send the calculation down the path without them.
            return CreateDistanceGraph( baseLayer, locationLayers, null, fileNamePrefix );
        }

        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer[] locationLayers, 
            ILayer[] settlementAreas, string fileNamePrefix )
        {
            // Unlike the routing-index overload below, this one does not look at the base layer
            // type; it always runs the region calculation.
            Backend.DistanceGraph distanceGraph = new Backend.DistanceGraph( (Backend.Layer)baseLayer,
                Backend.DistanceGraphCreate.Empty );
            Backend.Layer[] locationLayers2 = new Backend.Layer[locationLayers.Length];
            // Array.Copy casts each element to Backend.Layer and throws InvalidCastException for
            // any element of another type.
            Array.Copy( locationLayers, locationLayers2, locationLayers2.Length );

            // Null and an empty array are treated alike: the router gets null for the settlement
            // areas.
            if (settlementAreas == null || settlementAreas.Length == 0)
            {
                StreetNetworkGraphRouter.CalculateForRegions( distanceGraph, locationLayers2, null, fileNamePrefix );
            }
            else
            {
                Backend.Layer[] settlementAreas2 = new Backend.Layer[settlementAreas.Length];
                // The settlement areas are copied and cast the same way as the location layers.
                Array.Copy( settlementAreas, settlementAreas2, settlementAreas.Length );
                StreetNetworkGraphRouter.CalculateForRegions( distanceGraph, locationLayers2, settlementAreas2, fileNamePrefix );
            }

            return distanceGraph;
        }

        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer locationLayer,
            IRoutingIndex[] routingIndices, SpeedProfile speedProfile )
        {
            // Wraps the single location layer into an array; no settlement areas and no file path
            // are passed.
            return CreateDistanceGraph( baseLayer, new ILayer[] { locationLayer }, routingIndices, speedProfile );
        }

        [Obsolete( "Use the method with settlement areas instead." )]
        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer[] locationLayers,
            IRoutingIndex[] routingIndices, SpeedProfile speedProfile )
        {
            // Null settlement areas lead to the region calculation without them when the base
            // layer is an area layer.
            return CreateDistanceGraph( baseLayer, locationLayers, null, routingIndices, speedProfile );
        }

        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer[] locationLayers, ILayer[] settlementAreas,
            IRoutingIndex[] routingIndices, SpeedProfile speedProfile )
        {
            // Passes null as the file path.
            return CreateDistanceGraph( baseLayer, locationLayers, settlementAreas, routingIndices, speedProfile, null );
        }

        /// <summary>
        /// The type of the base layer chooses the calculation. Area layers run the region
        /// calculation over the location layers and the optional settlement areas. Point layers run
        /// the point calculation, which uses only the routing indices and the speed profile, so the
        /// location layers, settlement areas and file path are ignored. For any other layer type
        /// the empty graph is returned without calculation.
        /// </summary>
        public IDistanceGraph CreateDistanceGraph( ILayer baseLayer, ILayer[] locationLayers, ILayer[] settlementAreas,
            IRoutingIndex[] routingIndices, SpeedProfile speedProfile, string filePath )
        {
            // create the distance graph instance
            Backend.DistanceGraph distanceGraph = new Backend.DistanceGraph( (Backend.Layer)baseLayer,
                Backend.DistanceGraphCreate.Empty );
            switch (baseLayer.Type)
            {
                case LayerType.Area:
                    // The location array is copied only for area layers, so for point layers its
                    // elements are never cast.
                    Backend.Layer[] locationLayers2 = new Backend.Layer[locationLayers.Length];
                    Array.Copy( locationLayers, locationLayers2, locationLayers2.Length );

                    if (settlementAreas == null || settlementAreas.Length == 0)
                    {
                        StreetNetworkGraphRouter.CalculateForRegions( distanceGraph, locationLayers2,
                            null, routingIndices, speedProfile, filePath );
                    }
                    else
                    {
                        Backend.Layer[] settlementAreas2 = new Backend.Layer[settlementAreas.Length];
                        Array.Copy( settlementAreas, settlementAreas2, settlementAreas.Length );
                        StreetNetworkGraphRouter.CalculateForRegions( distanceGraph, locationLayers2,
                            settlementAreas2, routingIndices, speedProfile, filePath );
                    }
                    break;
                case LayerType.Point:
                    // Works on the base layer's own points, as held by the graph.
                    StreetNetworkGraphRouter.CalculateForPoints( distanceGraph, routingIndices, speedProfile );
                    break;
            }

            // For layer types other than area and point this is still the graph exactly as created
            // in Empty mode.
            return distanceGraph;
        }

        #endregion
        #region preferences for map behaviour
        public DistrictPreferences Preferences
        {
            get
            {
                // When nothing is stored, a new default object is built on each read and nothing
                // is saved. Changes made to that object last only if it is assigned back through
                // the setter.
                object storedPreferences = MultiUserManager.GetUserObject( -1, "DistrictPreferences" );
                if (storedPreferences == null)
                    return DistrictPreferences.CreateDefault();
                else
                    return (DistrictPreferences)storedPreferences;
            }
            set
            {
                // Saves the object under the same user key that the getter reads.
                MultiUserManager.SetUserObject( -1, "DistrictPreferences", value );
            }
        }
        #endregion
        #endregion

        #region public static methods
        /// <summary>
        /// Called by the backend during cosmetic drawing; it does nothing unless lock display is
        /// switched on. For each visible area or point layer that lies within its scale bounds and
        /// overlaps geoBox, it marks every visible, aggregation-locked object in a temporary layer
        /// view. It then draws that selection with a hatch brush in the lock colour.
        /// </summary>
        public static void DrawLocks( Backend.Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance )
        {
            DistrictPreferences prefs = Instance.Preferences;
            if (!prefs.LockDisplayActive)
                return;

            // The draw manager takes the map's reference point, rectangle, transformation and
            // projection before anything is drawn.
            float scale = map.Scale;
            dm.ReferencePoint = map.CentralPoint;
            dm.EffectiveMapRectangle = map.EffectiveRectangle;
            dm.Transformation = map.Transformation;
            dm.Projection = map.Projection;
            // This brush replaces the normal selection look until ResetMarkBrush below restores
            // it.
            dm.SetupMarkBrush( HatchStyle.Percent30, HatchStyle.Percent50, prefs.LockColor );

            foreach (MapLayer mapLayer in map.MapLayers)
            {
                // Cancelling stops before the next layer; a layer already being scanned is
                // finished first.
                if (dm.Cancelled)
                    break;

                if (((MapItem)mapLayer).Visible)
                {
                    // Provede se redukce počtu zamčených objektů (které se kontrolují proti zadané geoBox).
                    // Redukce se provede ve dvou krocích:
                    // 1) ověří se, zda se prohlíží vrstva poloh nebo polygonů.
                    if (mapLayer.Layer.Type == LayerType.Area || mapLayer.Layer.Type == LayerType.Point)
                    {
                        // 2) ověří se měřítkové omezení.
                        VisibilityScaleBounds scaleBounds = mapLayer.VisibilityScaleBounds;
                        // A bound of zero or less means no limit, the minimum is inclusive and the
                        // maximum is exclusive. Example: with bounds 1000 and 5000, scale 1000 is
                        // drawn and scale 5000 is not.
                        if (scaleBounds.MinimumObjectScale <= 0 || scaleBounds.MinimumObjectScale <= scale)
                            if ((scaleBounds.MaximumObjectScale <= 0 || scaleBounds.MaximumObjectScale > scale))
                            {
                                Backend.Layer locationLayer = (Backend.Layer)mapLayer.Layer;

                                // Provede se hledání tiles.
                                BoundingBox layerBox = locationLayer.BoundingBox;
                                // Layers whose whole bounding box misses geoBox are skipped
                                // without scanning their objects.
                                if (layerBox.Overlaps( geoBox ))
                                {
                                    UserLayerView locationView = new UserLayerView( locationLayer );
                                    bool needsDraw = false;

                                    // With tiles, the objects of a tile lie in one contiguous
                                    // index range and the tiles come in index order; lastTileEnd
                                    // holds the index at which the next tile starts. Without
                                    // tiles, or with none, it stays -1, so the tile check below
                                    // never matches and tiles, which may be null, is never read.
                                    RGX_TileDescription[] tiles = null;
                                    int currentTile = -1;
                                    int lastTileEnd = -1;
                                    if (locationLayer.UseTiles_Impl)
                                    {
                                        tiles = locationLayer.GetTiles();
                                        if (tiles.Length > 0)
                                        {
                                            lastTileEnd = tiles[0].FirstObjectIndex;
                                            currentTile = 0;
                                        }
                                    }

                                    // - check which objects are locked and select these in the LayerView
                                    // - draw the corresponding selections
                                    for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++)
                                    {
                                        // Example: a first tile starting at 0 with 100 objects
                                        // sets lastTileEnd to 100 at i = 0. If its box misses
                                        // geoBox, i becomes 99 and the loop increment moves on to
                                        // 100, the start of the next tile. Once every tile has
                                        // been used, currentTile equals tiles.Length and no more
                                        // objects are skipped.
                                        if (i == lastTileEnd && currentTile < tiles.Length)
                                        {
                                            RGX_TileDescription tile = tiles[currentTile];
                                            currentTile++;
                                            lastTileEnd += tile.ObjectCount;
                                            if (!tile.BoundingBox.ToBoundingBox().Overlaps( geoBox ))
                                            {
                                                i = lastTileEnd - 1;
                                                continue;
                                            }
                                        }
                                        // Objects that are deleted, grouped or hidden by the map
                                        // layer are never marked, even when locked.
                                        if ((!locationLayer.IsDeletedOrGrouped_Impl( i ) && mapLayer.IsObjectVisible_Impl( i )))
                                        {
                                            if (locationLayer.IsObjectAggregationLocked_Unsorted_Impl( i ))
                                            {
                                                // The view is addressed by unsorted object index,
                                                // the same index the loop uses.
                                                locationView.SetSelected_Unsorted( i, true );
                                                needsDraw = true;
                                            }
                                        }
                                    }

                                    // The renderer is called only when at least one locked object
                                    // was marked.
                                    if (needsDraw)
                                    {
                                        ((IBackendRenderer)mapLayer.ActiveRenderer).DrawSelection( locationView, geoBox, dm, dmBuffer, safeGeoDistance, false );
                                    }
                                    // The temporary view is closed for every overlapping layer,
                                    // whether or not anything was drawn.
                                    locationView.CloseTemp();
                                }
                            }
                    }
                }
            }

            // Runs after the loop ends normally or through cancellation; an exception inside the
            // loop skips it.
            dm.ResetMarkBrush();
        }
        #endregion
    }
}
