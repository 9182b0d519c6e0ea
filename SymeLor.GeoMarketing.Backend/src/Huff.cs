using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend;
using System.Drawing;
using SymeLor.GeoMarketing.Shared.Huff;
using SymeLor.GeoMarketing.LowLevelBackend;
using Infragistics.Documents.Report.Document;
using Infragistics.Documents.Report.Text;

namespace SymeLor.GeoMarketing.Backend {
    /// <summary>
    /// Huff Backend Interface implemenation
    /// </summary>
    public partial class Huff
        : IHuff, IDisposable {
        #region Fields

        private bool _disposed;

        private bool _allocationValidForIs;
        private bool _allocationValidForWhatIf;

        /// <summary>
        /// User defined layer containing the locations.
        /// </summary>
        private Layer _locationLayer;
        /// <summary>
        /// Name column of <see cref="LocationLayer"/>
        /// </summary>
        private Column _locationNameColumn;
        /// <summary>
        /// Attractivity column of <see cref="LocationLayer"/>.
        /// </summary>
        private Column _locationAttractivityColumn;
        /// <summary>
        /// Competitor column of  <see cref="LocationLayer"/>
        /// </summary>
        private Column _locationCompetitionColumn;

        /// <summary>
        /// User defined layer with the potential.
        /// </summary>
        private Layer _potentialLayer;
        /// <summary>
        /// Potential column of <see cref="PotentialLayer"/>.
        /// </summary>
        private Column _potentialColumn;
        /// <summary>
        /// Set of columns to apply huff calculation on (absolute, turnover, sales, uses <see cref="_potentialColumn"/>). If not set, only this is used for calculation!
        /// </summary>
        private Column[] _allPotentialColumns;

        /// <summary>
        /// The use indices.
        /// </summary>
        private IRoutingIndex[] _routingIndices;

        /// <summary>
        /// The speed profile.
        /// </summary>
        private SpeedProfile _speedProfile;

        /// <summary>
        /// The type of the huff function.
        /// </summary>
        private HuffFunctions _function;

        /// <summary>
        /// Maximum distance between two points (in meters) to check distance during routing rally.
        /// </summary>
        private double _maximumDistance = double.PositiveInfinity;

        /// <summary>
        /// The lambda exponent of the huff function;
        /// </summary>
        private double _functionLambda = 1.0;
        /// <summary>
        /// The factor of the huff function;
        /// </summary>
        private double _functionFactor = 1.0;

        private CalculationMethods _calculationMethod = CalculationMethods.PowerApproach;

        /// <summary>
        /// Sorted indices of selected locations for which the huff application should be constrained to.
        /// If null or no indices are selected, everything is computed.
        /// </summary>
        private int[] _focusedSortedIndices;
        /// <summary>
        /// Unsortet indices of selected locations for which the huff application should be constrained to.
        /// If null or no indices are selected, everything is computed.
        /// </summary>
        private int[] _focusedUnsortedIndices;
        /// <summary>
        /// Keys of selected locations for which the huff application should be constrained to.
        /// If null or no indices are selected, everything is computed.
        /// </summary>
        private int[] _focusedKeys;


        /// <summary>
        /// What if locations additionally to the locations in the location Layer.
        /// </summary>
        private HuffWhatIfLocation[] _additionalLocations;

        /// <summary>
        /// Sorted indices of locations to remove in what if scenario.
        /// </summary>
        private int[] _removedLocationIndices;

        /// <summary>
        /// Maps location window indices to routing vertices for what if locations.
        /// This is needed to deal with snapping errors.
        /// If the location is not snappable, the value is a null type.
        /// </summary>
        private Dictionary<int, RoutingVertex?> _locationSnaps = new Dictionary<int, RoutingVertex?>();
        /// <summary>
        /// Maps a vertex to a value describing if it is a snapsite or a real routing vertex.
        /// If the value in the map is <c>true</c>, the vertex is a snapsite.
        /// If the value in the map is <c>false</c>, the vertex is a routingvertex.
        /// </summary>
        private Dictionary<RoutingVertex, bool> _locationSnapSites = new Dictionary<RoutingVertex, bool>();

        /// <summary>
        /// Keeps mapping from candidate routing index key to True or False.
        /// True if full routing has been calculated on this index.
        /// False otherwise.
        /// </summary>
        private Dictionary<int, bool> _routingCompleteFor = new Dictionary<int, bool>();

        /// <summary>
        /// Computed Upon request.
        /// Keys locations to unserviced edges, distances to unserviced locations only.
        /// Only edges are serviced, for which a route distance to at least one location does
        /// not fit <see cref="_maximumDistance"/>.
        /// </summary>
        private RouteCouplingIndex _rci;
        /// <summary>
        /// Temporary RCI for computing new routes on the fly.
        /// </summary>
        private CachedBTree<MultiRouterEdgeId, int> _tempRCI;
        /// <summary>
        /// Newly computed distances that do not fit the RCI.
        /// Key is the sorted edge index.
        /// </summary>
        private CachedBTree<EdgeLocationPair, float> _routedDistances;

        // we are using CachedBTree for memory efficiency!
        // we use MultiRouterEdgeId, because the _same_ edges will be accessed for all indices repeatedly
        /// <summary>The allocation percentage of a location on the edges for the case that we are computing the status quo.
        /// Is shared among VectorMap and MapDirect.
        /// Is computed in CalculatePotential_Is.
        /// </summary>
        CachedBTree<LocationEdgePair,double> _allocationPercentageIs;

        /// <summary>
        /// The coverage of the locations for each edge if we are computing the status quo.
        /// </summary>
        CachedBTree<MultiRouterEdgeId,double> _coverageIs;

        /// <summary>The allocation percentage of a location on the edges for the case that we are computing the what if scenario.
        /// Is shared among VectorMap and MapDirect.
        /// Is computed in CalculatePotential_What_If.
        /// </summary>
        CachedBTree<LocationEdgePair, double> _allocationPercentageWhatIf;

        /// <summary>
        /// The coverage of the locations for each edge if we are computing the what if scenario.
        /// </summary>
        CachedBTree<MultiRouterEdgeId,double> _coverageWhatIf;

        /// <summary>
        /// The delta of the allocation percentage. Used only by Direct Map.
        /// </summary>
        CachedBTree<EdgeLocationPair, double> _delta;

        /// <summary>
        /// Reallocation flows between pairs of locations.
        /// </summary>
        private Dictionary<PairOf<int>, double> _reallocationFlows;

        /// <summary>
        /// Mapping the poylgon id to the number of all streets in this polygon.
        /// Just store this info to not compute this several times.
        /// </summary>
        Dictionary<int, int> _polygonStreetCount; // {polygon=>streets}

        /// <summary>
        /// Mapping multi router edge id to polygon key.
        /// Just store this info to not compute this several times (in threads).
        /// </summary>
        CachedBTree<MultiRouterEdgeId,int> _streetPolygonMapping; // {(router,edge,location)=>polygon key}

        /// <summary>
        /// Position of the unallocated location.
        /// </summary>
        private Point _unallocatedLocation = Point.Empty;

        /// <summary>
        /// The huff calculations are performed on the locations of <see cref="LocationLayer"/>
        /// with the potential <paramref name="PotentialColumn"/> of the <see cref="PotentialLayer"/>.
        /// The results will be stored in a new folder of <see cref="LocationLayer"/>
        /// named <paramref name="parameters.FolderName"/>.
        /// The folder key of the created folder (for possibility of undo)
        /// will be returned to the caller.
        ///
        /// CAUTION: When the feature is scheduled in the course of a batch the parameters are
        /// (only the references still around)!
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="result">(computed) Huff results</param>
        /// <param name="extendLocationLayer"></param>
        /// <returns></returns>
        public bool RunHuff(HuffParameters parameters, out HuffResult result, bool extendLocationLayer) {
            if(!FeatureManager.SupportsFeature("Huff")) throw new NotSupportedException("Huff calculation not supported");
            return RunHuffLicensed(parameters, out result, extendLocationLayer);
        }

        /// <summary>
        /// RunHuff behind its licence check.
        /// </summary>
        bool RunHuffLicensed(HuffParameters parameters, out HuffResult result, bool extendLocationLayer) {
            bool generateAllocationLayer = true;
            result = new HuffResult();
            result.OuterProgress = null;
            result.CoverageLayerKey = String.Empty;
            result.CoverageColumnID = -1;
            result.AllocatedPotentialColumnIDs = null;
            result.AllocatedMarketShareColumnIDs = null;
            result.MarketShareLayerKey = String.Empty;
            result.SalesZonesLayerKey = String.Empty;
            result.AllocationLayerKeys = null;
            result.ResultColumnIDs = new int[] { };
            result.SourceKeys = new int[] { };
            result.OwnSourceKeys = new int[] { };
            result.FocusedKeys = new int[] { };
            result.BalkXValues = new string[] { };
            result.BalkPotential = new double[][] { };
            result.BalkTotalPotential = new double[][] { };
            result.MarketShareZonesSourceColumnKey = string.Empty;
            result.SalesZonesSourceColumnKey = string.Empty;
            result.MarketShareZonesIndices = null;
            result.SalesZonesIndices = null;
            result.RelocationBruttoChanges = null;
            // Clears any what-if state left over from an earlier run on this instance, so this run
            // computes only the status quo. Both setters also clear the caches.
            AdditionalLocations = null;
            RemovedLocationIndices = null;

            // When a route coupling index is given, only its single routing index is used.
            // Otherwise every routing index of the reference project is used.
            RouteCouplingIndex rci = (RouteCouplingIndex)parameters.RouteCouplingIndex;

            // 1. set the members according to the inputs and do some checks
            LocationLayer = ((Column)parameters.SourceNameColumn).Layer;
            LocationNameColumn = parameters.SourceNameColumn;
            _locationLayer.LoadNow();
            Project locationProject=(Project)_locationLayer.Project;
            
            LocationAttractivityColumn = parameters.AttractionColumn;
            LocationCompetitionColumn = parameters.CompetitionColumn;

            // The potential layer is set before AllPotentialColumns. The AllPotentialColumns
            // setter drops every column that does not belong to the current potential layer, so
            // reversing the order could discard the absolute columns.
            PotentialLayer = ((Column)parameters.PotentialColumn).Layer;
            PotentialColumn = parameters.PotentialColumn;
            _potentialLayer.LoadNow();
            LayerType pot_prt = _potentialLayer.Type;
            AllPotentialColumns = parameters.AbsoluteColumns;
            Function = parameters.FunctionType;
            FunctionLambda = parameters.Lambda;
            FunctionFactor = parameters.Factor;
            CalculationMethod = parameters.CalculationMethod;
            // this is the case where only one row in the location layer is chosen (selected)
            if(parameters.RepresentationType.ChosenLocation >= 0)
                FocusedIndices = new int[] { parameters.RepresentationType.ChosenLocation };
            else if(parameters.RepresentationType.Selection) {
                FocusedIndices = _locationLayer.CurrentUserView.SelectedIndices;
                if(FocusedIndices.Length == 0) FocusedIndices=null;
            } else FocusedIndices = null;
            ColorByLocation = parameters.RepresentationType.ColorPerLocation;
            Colors = parameters.Colors;
            DistanceUnitText = parameters.DistanceUnitString;
            DistanceUnit = parameters.GeoLengthUnit;
            Project refProj = (Project)parameters.ReferenceProject;
            // Attractivity is optional. When it is present, it must be numeric, the same as the
            // potential column.
            if(_locationAttractivityColumn != null)
                if(_locationAttractivityColumn.Type != ColumnType.Double &&
                    _locationAttractivityColumn.Type != ColumnType.Byte &&
                    _locationAttractivityColumn.Type != ColumnType.LongInteger) return false;
            if(_potentialColumn.Type != ColumnType.Double &&
                    _potentialColumn.Type != ColumnType.Byte &&
                    _potentialColumn.Type != ColumnType.LongInteger) return false;
            if(_locationNameColumn.Type != ColumnType.String) return false;
            // At least one location is required. An empty location layer ends the run with false
            // before any folder is created.
            if(_locationLayer.ObjectCount<1) return false;
            if(locationProject==null) return false;
            {
              if (rci!=null)
                  RoutingIndices = new IRoutingIndex[] { rci.RoutingIndex };
              else
              {
                  if (refProj == null) return false;
                  List<IRoutingIndex> indices = new List<IRoutingIndex>();
                  foreach (RoutingIndex ri in refProj.RoutingIndices)
                      indices.Add((IRoutingIndex)ri);
                  RoutingIndices = indices.ToArray();
              }

            }
            SpeedProfile = parameters.SpeedProfile;
            MaximumDistance = parameters.RoutingLimit;
            if(_routingIndices == null || _routingIndices.Length == 0) return false;
            // The default is positive infinity, which means no limit. Any negative value is
            // rejected.
            if(_maximumDistance < 0) return false;
            if(refProj == null) return false;
            if(String.IsNullOrEmpty(parameters.FolderName)) return false;
            // The factor and lambda of the huff function are only accepted in the range 0 to 100,
            // inclusive at both ends.
            if(_functionFactor < 0 || _functionFactor > 100 ||
                _functionLambda < 0 || _functionLambda > 100) return false;

            // create folder
            string folderName = parameters.FolderName;
            // Appends "(1)", "(2)", … to the requested name until no sibling folder of the
            // location layer has that name, so an existing result folder is never reused or
            // overwritten. For a name "Huff" with "Huff" and "Huff(1)" present, the result is
            // "Huff(2)".
            for(int i = 1;
                _locationLayer.Folder.Folders.Exist(folderName);
                folderName = parameters.FolderName + "(" + i + ")", ++i) { }

          // The setter turns any folder whose key is not of layer type into null, so every layer
          // created later depends on this folder being a layer folder.
          LayerTargetFolder = _locationLayer.Folder.Folders.Add(folderName);
         
        // 2. Go for real
            try {
                // Seven steps are always reported: routing, potential, location columns, market
                // share, sales zones, chart data and column names. The coverage step and the
                // single-location allocation step each add one. This count has to match the number
                // of FireStep calls below, or the progress bar will not reach its end.
                int progressLen = 7; // compute several times

                // add one for each layer to create
                if(generateAllocationLayer) ++progressLen;
                // An allocation layer is built only when exactly one location is focused, because
                // it shows how the potential is shared for that one location.
                if(FocusedUnsortedIndices != null && FocusedUnsortedIndices.Length == 1) ++progressLen;

                result.OuterProgress = new SymeLor.GeoMarketing.Shared.Progress("Progress_ComputeHuff", 0, progressLen, 1);
                EventProgressParam progress = ((IProgress)_potentialLayer.Project.Backend).CreateProgress(result.OuterProgress);
                // fire start, for starting invokation
                progress.FireStart();

                int progressCount = 0;
                int[] ownSourceLayerKeys = null;

                // start transaction because of long running process
                Transaction transaction = _locationLayer.StartAndGetTransaction(null);
                try {
                    // Holds a read lock for the whole routing and potential pass so the locations
                    // cannot change while distances and allocations are being computed.
                    _locationLayer.ReadLock(transaction);

                    progress.FireStep(progressCount++);
                    // now set the hyphotesis coverage
                    if(FocusedUnsortedIndices == null) {
                        // if not all are computed yet
                        if(!RoutingCompleteForIs_Complete)
                            RouteAll(transaction, result.OuterProgress);
                    } else if(!RoutingCompleteForIs_Focused)
                        RouteFocusedLocations(transaction, result.OuterProgress);

                    // canceling
                    if(_routedDistances == null) {
                        _locationLayer.CommitTransaction();
                        return false;
                    }

                    // now the remaining potential
                    progress.FireStep(progressCount++);
                    // The allocation is recomputed only when an earlier run has not already left a
                    // valid status-quo allocation. Changing the function, lambda, factor or
                    // attractivity clears that state.
                    if(!_allocationValidForIs) CalculatePotential_Is(transaction, result.OuterProgress);

                    ownSourceLayerKeys = GetOwnLocationKeys(parameters.OwnLocationsString, parameters.CompetitionColumn);
                    _locationLayer.CommitTransaction();
                } catch {
                    _locationLayer.RollbackTransaction();
                    throw;
                }
                result.OwnSourceKeys = ownSourceLayerKeys;

                // generate coverage layer
                if(generateAllocationLayer) {
                    ILayer potentialLayerCalculated = null;
                    IColumn coverageColumn = null;
                    progress.FireStep(progressCount++);
                    CreateCoverageLayer(false,
                        parameters.CoverageLayerName,
                        _locationLayer.DefaultProjection,
                        parameters.CoverageColumnName,
                        result.OuterProgress,
                        out potentialLayerCalculated,
                        out coverageColumn);
                    result.CoverageLayerKey = potentialLayerCalculated.Key;
                    result.CoverageColumnID = coverageColumn.ColumnID;
                }

                // generate allocation layer
                if(FocusedUnsortedIndices != null && FocusedUnsortedIndices.Length == 1) {

                    ILayer allocationLayer = null;
                    IColumn allocatedPotentialColumn = null;
                    IColumn allocatedMarketShareColumn = null;
                    progress.FireStep(progressCount++);
                    this.CreateAllocationLayer(false,
                        parameters.AllocationLayerName + " " + _locationNameColumn[FocusedUnsortedIndices[0]],
                        FocusedIndices[0],
                        _locationLayer.DefaultProjection,
                        parameters.ProbabilityString,
                        parameters.CompletePotentialString,
                        parameters.AllocatedPotentialString,
                        result.OuterProgress,
                        out allocationLayer,
                        out allocatedPotentialColumn,
                        out allocatedMarketShareColumn);
                    result.AllocationLayerKeys = new string[] { allocationLayer.Key };
                    result.AllocatedPotentialColumnIDs = new int[] { allocatedPotentialColumn.ColumnID };
                    result.AllocatedMarketShareColumnIDs = new int[] { allocatedMarketShareColumn.ColumnID };
                }

                // write location layer columns
                IColumn[] potentialColumns;
                {
                    progress.FireStep(progressCount++);
                    // The ids of these columns are kept. When the location layer is not to be
                    // extended, the same columns are removed again further down.
                    potentialColumns = WriteDataToLocationLayer(false, result.OuterProgress);
                    result.ResultColumnIDs = new int[potentialColumns.Length];
                    for(int i = 0; i < potentialColumns.Length; i++)
                        result.ResultColumnIDs[i] = potentialColumns[i].ColumnID;
                }

                // formats for aggregated layers
                string formatStringNoChecksumAggregated = "{0} - {1}% - " + parameters.ZoneAround + "\n{2}";
                string formatStringChecksumAggregated = "{0} - {1} {2}";

                // market share
                ILayer marketShareLayerCalculated = null;
                IColumn marketShareSourceColumn = null;
                progress.FireStep(progressCount++);
                CreateMarketShareLayer(false,
                    parameters.MarketShareLayerName,
                    _locationLayer.DefaultProjection,
                    parameters.OwnerColumnName,
                    parameters.MarketShareColumnName,
                    formatStringNoChecksumAggregated,
                    parameters.Total,
                    result.OuterProgress,
                    out marketShareLayerCalculated,
                    out marketShareSourceColumn,
                    out result.MarketShareZonesIndices);
                result.MarketShareLayerKey = marketShareLayerCalculated.Key;
                result.MarketShareZonesSourceColumnKey = marketShareSourceColumn.ColumnID.ToString();

                // sales zones
                ILayer salesZonesLayerCalculated = null;
                IColumn salesZonesSourceColumn = null;
                progress.FireStep(progressCount++);
                CreateSalesZonesLayer(false,
                    parameters.SalesZonesLayerName,
                    _locationLayer.DefaultProjection,
                    parameters.OwnerColumnName,
                    formatStringNoChecksumAggregated,
                    formatStringChecksumAggregated,
                    parameters.DistanceColumnName,
                    parameters.Total,
                    result.OuterProgress,
                    out salesZonesLayerCalculated,
                    out salesZonesSourceColumn,
                    out result.SalesZonesIndices);
                result.SalesZonesLayerKey = salesZonesLayerCalculated.Key;
                result.SalesZonesSourceColumnKey = salesZonesSourceColumn.ColumnID.ToString();

                // chart data
                progress.FireStep(progressCount++);
                // Chart data is requested with 50 as an argument, and the same value is passed on
                // every run.
                HuffReportData reportData = this.GetChartData(false, 50, result.OuterProgress);
                result.BalkXValues = reportData.XValues;
                result.BalkPotential = reportData.Potential;
                result.BalkTotalPotential = reportData.TotalPotential;
                result.SourceKeys = reportData.ObjectKeys;
                result.SourceNames = reportData.ObjectNames;
                result.FocusedKeys = FocusedKeys;

                // column names
                progress.FireStep(progressCount++);
                result.ColumnNames = new string[this._allPotentialColumns.Length];
                for(int i = 0; i < this._allPotentialColumns.Length; i++)
                    result.ColumnNames[i] = _allPotentialColumns[i].Name;

                // update location layer
                if(extendLocationLayer)
                    _locationLayer.Save();
                else {
                    string chosenLocationsLayerKey;
                    // create subset with all chosen (actual) locations
                    this.CreateChosenLocationsLayer(out chosenLocationsLayerKey, parameters.UnchangedLocationsLayerName, result.ResultColumnIDs, result.OuterProgress);
                    result.UnchangedLocationsLayerKey = chosenLocationsLayerKey;

                    // remove added potential columns
                    for(int i = 0; i < result.ResultColumnIDs.Length; i++)
                        _locationLayer.RemoveColumn(result.ResultColumnIDs[i]);
                    _locationLayer.Save();

                    // toggle selection to show actual (unchanged) locations
                    Layer unchangedLocationsLayer = (Layer)_locationLayer.Project.GetLayer(chosenLocationsLayerKey);
                    System.Collections.Generic.Dictionary<int, bool> unchangedKeysMap = new System.Collections.Generic.Dictionary<int, bool>();
                    // Adding to this dictionary throws if the chart data ever returns the same
                    // object key twice.
                    for(int i = 0; i < result.SourceKeys.Length; i++) {
                        unchangedKeysMap.Add(result.SourceKeys[i], true);
                    }
                    UserLayerView uv = (UserLayerView)unchangedLocationsLayer.CurrentUserView;
                    uv.DeselectAll();
                    // Locations that do not appear in the chart data are selected, and every
                    // charted location is left unselected.
                    foreach(int uKey in unchangedLocationsLayer.GetAllObjectKeys())
                        if(!unchangedKeysMap.ContainsKey(uKey))
                            uv.SetSelectedByKey(uKey, true);

                    // delete the calulated location
                    unchangedLocationsLayer.DeleteObject(-2);
                    unchangedLocationsLayer.Save();
                }

                return true;
            } catch {
                // A failed or cancelled run also removes its columns on the locations.
                foreach(int id in result.ResultColumnIDs) _locationLayer.RemoveColumn(id);
                DeleteLayerTargetFolder();
                throw;
            }
        }

        /// <summary>
        /// As each Create*Layer deletes its own half-built layer, a failed or cancelled run
        /// deletes the layers it made before (all in its folder) and its folder.
        /// </summary>
        void DeleteLayerTargetFolder() {
            foreach(ProjectMember layer in _locationLayer.Project.Layers.Cast<ProjectMember>().ToList())
                if(layer.Folder == _layerTargetFolder) _locationLayer.Project.DeleteMember(layer.Key);
            _locationLayer.Folder.Folders.Remove(_layerTargetFolder.Key);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Huff() {
            if(!FeatureManager.SupportsFeature("Huff")) throw new NotSupportedException("Huff calculation not supported");
            _disposed = false;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Huff() {
            // The finalizer calls the same Dispose path, so the caches are released even when
            // Dispose was never called. The _disposed flag keeps this from running twice.
            if(!_disposed) Dispose();
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose() {
            if(_disposed) return;
            // GC.SuppressFinalize is called only after the caches are released, so an exception in
            // Uncache leaves the finalizer registered.
            Uncache();
            GC.SuppressFinalize(this);
            _disposed = true;
        }
        #endregion

        #region Properties
        public ILayer LocationLayer {
            get { return _locationLayer; }
            set {
                // Assigning a different layer clears any name or attractivity column that belongs
                // to another layer, but keeps the competition column. It always drops every cache
                // and registers the events again.
                _locationLayer = value as Layer;
                // reset everything which depends on the locationlayer
                if(_locationNameColumn != null) {
                    if(_locationNameColumn.Layer != _locationLayer)
                        _locationNameColumn = null;
                }
                if(_locationAttractivityColumn != null) {
                    if(_locationAttractivityColumn.Layer != _locationLayer)
                        _locationAttractivityColumn = null;
                }
                Uncache();
                DeregisterEvents();
                RegisterEvents();
            }
        }
        #region location columns
        public IColumn LocationNameColumn {
            get { return _locationNameColumn; }
            set {
                _locationNameColumn = value as Column;
                // Setting a column also moves the location layer to that column's layer. The layer
                // setter then clears the other column fields if they belong to a different layer.
                if(_locationNameColumn != null) LocationLayer = _locationNameColumn.Layer; // sets the layer too
            }
        }

        public IColumn LocationAttractivityColumn {
            get { return _locationAttractivityColumn; }
            set {
                _locationAttractivityColumn = value as Column;
                if(_locationAttractivityColumn != null) LocationLayer = _locationAttractivityColumn.Layer; // sets the layer too
                // Only the allocation depends on attractivity, so the routed distances stay
                // cached.
                UncacheAllocation();
                DeregisterEvents();
                RegisterEvents();
            }
        }
        public IColumn LocationCompetitionColumn {
            get { return _locationCompetitionColumn; }
            set {
                _locationCompetitionColumn = value as Column;
                if(_locationCompetitionColumn != null) LocationLayer = _locationCompetitionColumn.Layer; // sets the layer too
            }
        }
        #endregion

        #region potential columns
        // primary column
        public ILayer PotentialLayer {
            get { return _potentialLayer; }
            set {
                _potentialLayer = value as Layer;
                // reset everything which depends on the potentiallayer
                if(_potentialColumn != null) {
                    if(_potentialColumn.Layer != _potentialLayer)
                        _potentialColumn = null;
                }
                UncacheFlows();
                DeregisterEvents();
                RegisterEvents();
            }
        }
        public IColumn PotentialColumn {
            get { return _potentialColumn; }
            set {
                _potentialColumn = value as Column;
                if(_potentialColumn != null) {
                    PotentialLayer = _potentialColumn.Layer; // sets the layer too
                    // Assigning the property to itself runs the setter again with the current
                    // list. This puts the new primary column at the front when it is missing and
                    // drops columns from another layer.
                    AllPotentialColumns = AllPotentialColumns; // final!
                }
                UncacheFlows();
                DeregisterEvents();
                RegisterEvents();
            }
        }
        // additional columns
        public IColumn[] AllPotentialColumns {
            get {
                if(_allPotentialColumns == null) return null;
                IColumn[] ret = new IColumn[_allPotentialColumns.Length];
                System.Array.Copy(_allPotentialColumns, ret, ret.Length);
                return ret;
            }
            set {
                // When no set of columns is given, the result is the primary column alone, or null
                // when there is no primary column either.
                if(value == null) {
                    if(_potentialColumn != null)
                        _allPotentialColumns = new Column[] { _potentialColumn };
                    else
                        _allPotentialColumns = null;
                    return;
                }
                List<Column> list = new List<Column>();
                foreach(IColumn iColumn in value) {
                    Column column = (Column)iColumn;
                    // Columns from another layer are skipped. If no potential layer is set yet,
                    // the first column's layer is taken as the potential layer.
                    if(column.Layer != _potentialLayer) {
                        if(_potentialLayer != null) continue;
                        _potentialLayer = column.Layer;
                    }
                    list.Add(column);
                }
                // The primary column is always kept in the array, placed at index 0 when it was
                // not already listed.
                if(_potentialColumn != null && list.IndexOf(_potentialColumn) < 0)
                    list.Insert(0, _potentialColumn);
                _allPotentialColumns = list.ToArray();
            }
        }
        /// <summary>
        /// The calculation method used.
        /// </summary>
        public CalculationMethods CalculationMethod {
            get {
                return this._calculationMethod;
            }
            set {
                this._calculationMethod = value;
                Uncache();
            }
        }

        /// <summary>
        /// Array of routing indices. If this is not set (Indices is <c>null</c>),
        /// all routing indices from the means of transportation are used.
        /// This is the base to itererate over via Dijarkstra.
        /// It is initalized (marked unfinished) in above.
        /// </summary>
        public IRoutingIndex[] RoutingIndices {
            get {
                if(_routingIndices == null) return null;
                // Both directions copy the array, so when a caller changes its own array later,
                // the cached routing does not change with it.
                return (IRoutingIndex[])_routingIndices.Clone();
            }
            set {
                if(value == null)
                    _routingIndices = null;
                else
                    _routingIndices = (IRoutingIndex[])value.Clone();
                Uncache();
            }
        }

        /// <summary>
        /// The speed profile.
        /// </summary>
        public SpeedProfile SpeedProfile {
            get {
                return this._speedProfile;
            }
            set {
                this._speedProfile = value;
                Uncache();
            }
        }

        /// <summary>
        /// The maximum distance relevant for package routing rally (in meters).
        /// </summary>
        public double MaximumDistance {
            get {
                return this._maximumDistance;
            }
            set {
                this._maximumDistance = value;
                Uncache();
            }
        }

        /// <summary>
        /// The huff function used.
        /// </summary>
        public HuffFunctions Function {
            get { return this._function; }
            set {
                this._function = value;
                // The huff function and its parameters only change how potential is shared among
                // locations. The routed distances and flows stay valid.
                UncacheAllocation();  // function and lambda change the alloc! No uncache of flows needed
            }
        }
        /// <summary>
        /// The lambda of the huff function.
        /// </summary>
        public double FunctionLambda {
            get { return this._functionLambda; }
            set {
                this._functionLambda = value;
                UncacheAllocation();  // function and lambda change the alloc! No uncache of flows needed
            }
        }
        /// <summary>
        /// The function factor.
        /// </summary>
        public double FunctionFactor {
            get { return this._functionFactor; }
            set {
                this._functionFactor = value;
                UncacheAllocation(); // Attractiveness factor changes the alloc! No uncache of flows needed
            }
        }

        /// <summary>
        /// Should the new layers be colored individually for each location?
        /// </summary>
        public bool ColorByLocation {
            set {
                _colorByLocation = value;
            }
            get {
                return _colorByLocation;
            }
        }
        bool _colorByLocation;

        /// <summary>
        /// The set of colors to use for the individually colored layers.
        /// </summary>
        public System.Drawing.Color[] Colors {
            get {
                if(_colors == null) return null;
                return (System.Drawing.Color[])_colors.Clone();
            }
            set {
                if(value == null) _colors = null;
                else _colors = (System.Drawing.Color[])value.Clone();
            }
        }
        private Color[] _colors;

        /// <summary>
        /// Index of focused location. May be null, then everything is computed.
        /// </summary>
        public int[] FocusedIndices {
            get {
                if(_focusedSortedIndices == null) return null;
                return (int[])_focusedSortedIndices.Clone();
            }
            set {
                if(value == null) _focusedSortedIndices = null;
                else _focusedSortedIndices = (int[])value.Clone();

                // re-initilize on sorting!
                _focusedUnsortedIndices = null;
                _focusedKeys = null;

                Uncache();
            }
        }

        /// <summary>
        /// Described additional locations for what if scenario.
        /// </summary>
        public HuffWhatIfLocation[] AdditionalLocations {
            get {
                if(_additionalLocations == null) return null;
                return (HuffWhatIfLocation[])_additionalLocations.Clone();
            }
            set {
                if(value == null) _additionalLocations = null;
                else _additionalLocations = (HuffWhatIfLocation[])value.Clone();
                Uncache();
            }
        }

        /// <summary>
        /// Sorted indices of locations that should removed for what if scenario, i.e. "relocation".
        /// May be null.
        /// </summary>
        public int[] RemovedLocationIndices {
            get {
                if(_removedLocationIndices == null) return null;
                return (int[])_removedLocationIndices.Clone();
            }
            set {
                if(value == null) _removedLocationIndices = null;
                else _removedLocationIndices = (int[])value.Clone();
                Uncache();
            }
        }

        public IProjectFolder LayerTargetFolder {
            get { return _layerTargetFolder; }
            set {
                _layerTargetFolder = value as ProjectFolder;
                // Only folders whose key resolves to the layer resource type are accepted. Any
                // other folder makes the target null.
                if(_layerTargetFolder != null && Tools.GetResourceTypeOfFolderKey(_layerTargetFolder.Key) != ProjectResourceType.Layer)
                    _layerTargetFolder = null;
            }
        }

        /// <summary>
        /// The distance unit, for a layer header
        /// </summary>
        public GeoLengthUnit DistanceUnit {
            get { return _distanceUnit; }
            set { _distanceUnit = value; }
        }

        /// <summary>
        /// The distance unit, for a layer header
        /// </summary>
        public string DistanceUnitText {
            get { return _distanceUnitText; }
            set { _distanceUnitText = value; }
        }
        #endregion

        #region helper fields and properties
        /// <summary>
        /// folder to put new layers in
        /// </summary>
        private ProjectFolder _layerTargetFolder;     
        /// <summary>
        /// Distance unit.
        /// </summary>
        private GeoLengthUnit _distanceUnit;
        /// <summary>
        /// Distance unit text.
        /// </summary>
        private string _distanceUnitText;

        private int _rciLayerKey = -1;

        #endregion
        #endregion

    }
}
