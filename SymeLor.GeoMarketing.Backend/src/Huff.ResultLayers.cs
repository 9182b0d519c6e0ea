/*
 * Builds result line layers from a Huff model run: a coverage layer, a market share layer and a
 * sales zones layer. Each public method follows the same path: throw once disposed, open a
 * transaction on the location layer and read-lock it, create a line layer, bring routing up to
 * date for all or only the focused locations in the chosen scenario, recompute allocations if they
 * are stale, then fill the layer from street edge geometry and save it. Shared cached state
 * decides which expensive steps rerun: routing completeness flags per scenario and focus mode,
 * allocation validity flags, and the per-scenario coverage and allocation trees. On any failure
 * the transaction is rolled back, the partly built layer is deleted from the project and the
 * exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Diagnostics;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Huff : IHuff, IDisposable
    {
        /// <summary>
        /// Creates a line layer with one object per street edge whose coverage in the chosen
        /// scenario is positive. Each object stores its coverage, rescaled so the largest value
        /// becomes 10, and the value of every potential column on that edge. The layer and its
        /// coverage column come back through the out parameters, and both are null if the method
        /// throws.
        /// </summary>
        public unsafe void CreateCoverageLayer(bool useWhatIfScenario, string name, IProjection projection, string coverageColumnName, Progress outerProgress, out ILayer createdLayer, out IColumn coverageColumn)
        {
            // Every public entry point checks this first, so the cached routing and allocation
            // state is never used after disposal.
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            // Cleared before any work so the catch block can tell whether a layer already exists
            // and must be deleted.
            createdLayer = null;
            coverageColumn = null;
            var ta = _locationLayer.StartAndGetTransaction();
            try
            {
                _locationLayer.ReadLock(ta);
                ta.DisableRollback();
                
                // Created as a line layer in the target folder; its objects are edge geometries
                // taken from the routing indices further down.
                createdLayer = _locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Line, _layerTargetFolder);
                createdLayer.DefaultProjection = projection;
                ((IProjectMember)createdLayer).Metadata["LayerDomain"] = LayerDomain.Count.ToString();
                ((IProjectMember)createdLayer).Metadata["LayerSubtype"] = DomainSubtype_User.UP.ToString();

                // A null focus set means all locations take part; otherwise only the focused ones
                // are routed. Is and WhatIf each keep a completeness flag for both cases, so
                // routing reruns only when the flag for the current scenario and focus combination
                // is false.
                if (FocusedUnsortedIndices == null)
                {
                    if (useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Complete)
                        {
                            RouteAll(ta, outerProgress);
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Complete)
                        {
                            RouteAll(ta, outerProgress);
                        }
                    }
                }
                else
                {
                    if (useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Focused)
                        {
                            RouteFocusedLocations(ta, outerProgress);
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Focused)
                        {
                            RouteFocusedLocations(ta, outerProgress);
                        }
                    }
                }
                // Called after routing and before the allocation step and the GetPotentialsOnEdge
                // lookups in the second pass.
                InitPotentialBinding(outerProgress);
                CachedBTree<MultiRouterEdgeId, double> relevantCoverage;
                CachedBTree<LocationEdgePair, double> allocationPercentage;
                // Allocation results are cached per scenario and recomputed only when that
                // scenario's validity flag is false; the scenario's coverage tree is then read.
                if (useWhatIfScenario)
                {
                    if (!_allocationValidForWhatIf)
                    {
                        CalculatePotential_WhatIf(ta, outerProgress);
                    }
                    relevantCoverage = _coverageWhatIf;
                    allocationPercentage = _allocationPercentageWhatIf;
                }
                else
                {
                    if (!_allocationValidForIs)
                    {
                        CalculatePotential_Is(ta, outerProgress);
                    }
                    relevantCoverage = _coverageIs;
                    allocationPercentage = _allocationPercentageIs;
                }
                // Temporary tree holding only the edges with positive coverage; it is disposed
                // when the block ends, after the layer has been filled from it.
                using (CachedBTree<MultiRouterEdgeId, double> relevantResult = new CachedBTree<MultiRouterEdgeId, double>(Backend.CacheManager, false))
                {
                    // Byte estimate for all geometry to be written. It is summed in the first pass
                    // and handed to AllocationHint so storage can be reserved before any insert.
                    long geoSize = 0;
                    var layers = new Dictionary<PairOf<int>, Layer>();
                    // Runs as a child of the caller's progress when one is given, otherwise as a
                    // standalone progress; its range is the number of coverage entries.
                    Progress progress = outerProgress == null ? new Progress("Progress_HuffCalcCoverage", 0, relevantCoverage.Count, 0, true) : outerProgress.CreateChild("Progress_HuffCalcCoverage", 0, relevantCoverage.Count, true);
                    EventProgressParam epp = ((IProgress)_locationLayer.Project.Backend).CreateProgress(progress);
                    epp.FireStart();
                    try
                    {
                        int prgIdx = 0;
                        // First pass: keeps only edges with positive coverage and sizes their
                        // geometry. Edges with zero or negative coverage never appear in the
                        // layer.
                        relevantCoverage.ForEach((key, value) =>
                        {
                            epp.FireStep(prgIdx++);
                            if (value > 0)
                            {
                                relevantResult.Replace(key, value);
                                // The street of the edge, from the routing index that holds it.
                                IGeoObject edgeGeo = ((RoutingIndex)_routingIndices[key.RouterIndex]).GetGeoObject(key.ExtendedObjectIndex);
                                // Each part adds one object header plus 8 bytes per coordinate
                                // value. For example, a two-part edge with 6 and 4 coordinate
                                // values adds two headers plus 80 bytes.
                                for (int part = 0; part < edgeGeo.PartCount; part++)
                                    geoSize += sizeof(RGX_GeoObjectHeader) + 8L * edgeGeo.GetCoords(part).Length;
                            }
                        });
                    }
                    finally
                    {
                        // Runs even when the pass throws, so the progress is reset before the
                        // exception reaches the catch block below.
                        epp.FireReset();
                    }

                    // Passes the filtered edge count and the estimated byte size, plus one block
                    // header.
                    createdLayer.AllocationHint(relevantResult.Count, -1, sizeof(RGX_BlockHeader) + geoSize, -1);
                    // Stores the raw coverage first; the loop after the second pass rescales it in
                    // place.
                    Column covColumn = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, coverageColumnName, ColumnType.Double, 0);
                    var potCols = new Column[_allPotentialColumns.Length];
                    for (int i = 0; i < _allPotentialColumns.Length; i++)
                    {
                        // Potential columns keep the indices of _allPotentialColumns, with null
                        // gaps where the source has none, so potentials[i] can be written straight
                        // to potCols[i].
                        if (_allPotentialColumns[i] != null) potCols[i] = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, _allPotentialColumns[i].Name, ColumnType.Double, -1);
                    }
                    coverageColumn = covColumn;
                    int internalOffset = sizeof(RGX_BlockHeader);
                    Layer resultLayer = (Layer)createdLayer;

                    // Second progress, ranging over the filtered edges only.
                    progress = outerProgress == null ? new Progress("Progress_HuffCreateCoverageLayer", 0, relevantResult.Count, 0, true) : outerProgress.CreateChild("Progress_HuffCreateCoverageLayer", 0, relevantResult.Count, true);
                    epp = ((IProgress)_locationLayer.Project.Backend).CreateProgress(progress);
                    epp.FireStart();
                    try
                    {
                        int prgIdx = 0;
                        relevantResult.ForEach((key, value) =>
                        {
                            epp.FireStep(prgIdx++);
                            // Each covered street becomes an object carrying its coverage and the
                            // potentials on it.
                            IGeoObject edgeGeo = ((RoutingIndex)_routingIndices[key.RouterIndex]).GetGeoObject(key.ExtendedObjectIndex);
                            // InsertGeoObject yields a sorted index, while column values are
                            // addressed by unsorted row, hence the conversion.
                            int row = resultLayer.SortedIndexToUnsortedIndex_Impl(resultLayer.InsertGeoObject(edgeGeo));
                            covColumn.SetValue(row, value, ta);
                            // A fresh array per edge, sized to all potential columns so
                            // GetPotentialsOnEdge has a slot for each of them.
                            double[] potentials = new double[_allPotentialColumns.Length];
                            GetPotentialsOnEdge(key, potentials);
                            for (int i = 0; i < potCols.Length; i++)
                                if (potCols[i] != null) potCols[i].SetValue(row, potentials[i], ta);
                        });

                        // Rescales coverage so the largest value becomes 10. With a maximum of
                        // 250, max is 25, an edge with 100 becomes 4 and the top edge becomes 10.
                        // When the maximum is 0 the values stay as written, avoiding a division by
                        // zero.
                        decimal max = coverageColumn.Maximum / 10;
                        for (int row = 0; row < ((Layer)createdLayer).PhysicalObjectCount_Impl; row++)
                        {
                            // Null rows are written back as DBNull rather than divided.
                            if (covColumn.IsNullable_Impl && covColumn.IsNull_Impl(row))
                            {
                                covColumn.SetValue(row, DBNull.Value, ta);
                            }
                            else
                            {
                                if(max != 0) covColumn.SetValue(row, coverageColumn.GetValueAsDecimal(row) / max, ta);
                            }
                        }
                    }
                    finally
                    {
                        epp.FireReset();
                    }
                }
                ((IProjectMember)createdLayer).Save();
            }
            catch
            {
                // Undoes the transaction, removes the partial layer from the project and nulls the
                // out parameter before rethrowing, so callers never receive a half-built layer.
                _locationLayer.RollbackTransaction();
                if (createdLayer != null)
                {
                    _locationLayer.Project.DeleteMember(((IProjectMember)createdLayer).Key);
                    createdLayer = null;
                }
                throw;
            }
            finally
            {
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Creates a line layer of market share zones around each focused location in the chosen
        /// scenario. Zones are labelled with the location name and zone text, and each potential
        /// column gets a percent column and a total column. zoneMapping starts empty and is handed
        /// to CreateMarketShareZones for every location.
        /// </summary>
        public void CreateMarketShareLayer(bool useWhatIfScenario, string name, IProjection projection, string locationColumnName, string marketShareColumnName, string zoneAroundPattern, string totalText, Progress outerProgress, out ILayer createdLayer, out IColumn locationColumn, out Dictionary<PairOf<int>, int> zoneMapping)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            createdLayer = null;
            locationColumn = null;
            // Created before the try, so the out parameter holds a dictionary even when a later
            // step throws.
            zoneMapping = new Dictionary<PairOf<int>, int>();
            var ta = _locationLayer.StartAndGetTransaction();
            try
            {
                _locationLayer.ReadLock(ta);
                ta.DisableRollback();

                createdLayer = _locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Line, _layerTargetFolder);
                createdLayer.DefaultProjection = projection;

                if (FocusedUnsortedIndices == null)
                {
                    if (useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Complete)
                        {
                            RouteAll(ta, outerProgress);
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Complete)
                        {
                            RouteAll(ta, outerProgress);
                        }
                    } 
                }
                else
                {
                    if(useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Focused)
                        {
                            RouteFocusedLocations(ta, outerProgress); 
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Focused)
                        {
                            RouteFocusedLocations(ta, outerProgress); 
                        }
                    }
                }

                // Starts at length 20; once the sizing pass has run it is set to the longest
                // location name.
                locationColumn = createdLayer.AddColumn(createdLayer.ColumnCount, locationColumnName, ColumnType.String, 20);
                locationColumn.IsMultiline = true;

                Column[] percentColumns = new Column[_allPotentialColumns.Length];
                Column[] totalColumns = new Column[_allPotentialColumns.Length];
                // Each potential column yields two adjacent layer columns of its own type: one
                // under its name and one under its name followed by totalText.
                for (int column = 0; column < _allPotentialColumns.Length; column++)
                {
                    percentColumns[column] = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, _allPotentialColumns[column].Name, _allPotentialColumns[column].Type, -1);
                    totalColumns[column] = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, _allPotentialColumns[column].Name + " " + totalText, _allPotentialColumns[column].Type, -1);
                }
                
                // The layer's ID column is reused as the market share label column and renamed.
                Column marketShareColumn = (Column)createdLayer.IDColumn;
                marketShareColumn.Name = marketShareColumnName;

                // First pass over the focused locations. It counts them in loop for the later
                // progress range and measures the widest name and zone label. Labels are formatted
                // with "100.00" for both figures, the widest percentage text, so every real label
                // fits the column.
                int maxNameLength = 0;
                int maxZoneLength = 0;
                int loop = 0;
                foreach (int locId in GetFocusedIndices(useWhatIfScenario))
                {
                    loop++;
                    // Negative ids refer to additional locations, indexed by ~locId: -1 maps to 0,
                    // -2 to 1. Entries with a null name don't widen either column.
                    if (locId < 0)
                    {
                        if (_additionalLocations != null && _additionalLocations[~locId].Name != null)
                        {
                            maxNameLength = Math.Max(maxNameLength, _additionalLocations[~locId].Name.Length);
                            string zone = string.Format(zoneAroundPattern, "100.00", "100.00", _additionalLocations[~locId].Name);
                            maxZoneLength = Math.Max(maxZoneLength, zone.Length);
                        }
                    }
                    else
                    {
                        // Non-negative ids are rows of the location name column, read as strings.
                        string value = (string)_locationNameColumn[locId];
                        maxNameLength = Math.Max(maxNameLength, value.Length);
                        string zone = string.Format(zoneAroundPattern, "100.00", "100.00", value);
                        maxZoneLength = Math.Max(maxZoneLength, zone.Length);
                    }
                }
                // Set only after every location has been measured.
                marketShareColumn.Length = maxZoneLength;
                marketShareColumn.IsMultiline = true;

                locationColumn.Length = maxNameLength;
                

                #region Calculate Potential per edge & location (in percent)
                // Ten slots handed to CreateHLSColors and CreateMarketShareZones; this method
                // assigns none of them itself.
                double[] percentHigh = new double[10];

                // Per-scenario tree of location and edge allocation shares, recomputed first if
                // stale.
                CachedBTree<LocationEdgePair, double> topPotentials;
                if (useWhatIfScenario)
                {
                    if(!_allocationValidForWhatIf) CalculatePotential_WhatIf(ta, outerProgress);
                    topPotentials = _allocationPercentageWhatIf;
                }
                else
                {
                    if(!_allocationValidForIs) CalculatePotential_Is(ta, outerProgress);
                    topPotentials = _allocationPercentageIs;
                }

                // Reference fixing on the default renderer is off while zones are inserted and
                // switched back on after the last location.
                createdLayer.DefaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", false);

                // When colours are returned, the n-th array goes to the n-th focused location; a
                // null result means no colours are passed on.
                Color[][] hlsColors = CreateHLSColors(useWhatIfScenario, percentHigh);

                InitPotentialBinding(outerProgress);

                Dictionary<PairOf<int>, Layer> layers = new Dictionary<PairOf<int>, Layer>();

                var loop2 = 0;
                {
                    // The range is the location count from the sizing pass; loop is then reset and
                    // reused as the step counter.
                    Progress zoneProgress = outerProgress == null ? new Progress("Progress_CreateZoneLayer", 0, loop, 0, true) : outerProgress.CreateChild("Progress_CreateZoneLayer", 0, loop, true);
                    EventProgressParam zoneEpp = ((IProgress)_locationLayer.Project.Backend).CreateProgress(zoneProgress);
                    zoneEpp.FireStart();
                    loop = 0;
                    try
                    {
                        foreach (int locId in GetFocusedIndices(useWhatIfScenario))
                        {
                            
                            zoneEpp.FireStep(loop++);
                            // Cancellation is raised as an exception, so the catch block rolls
                            // back and deletes the partial layer.
                            if (zoneEpp.Cancelled) throw new TransactionCancelledException();
                            string curValue;
                            if (locId < 0)
                            {
                                // Same id scheme as the sizing pass; here a null
                                // additional-location name is passed on unchanged.
                                curValue = _additionalLocations[~locId].Name;
                            }
                            else
                            {
                                curValue = _locationNameColumn[locId].ToString();
                            }
                            
                            // loop2 advances for every focused location, so colour arrays follow
                            // the enumeration order of GetFocusedIndices.
                            Color [] hlsc = hlsColors == null ? null: hlsColors[loop2];
                            loop2++;
                            
                            // The same layers dictionary and zoneMapping are passed for every
                            // location, so their contents accumulate across calls.
                            CreateMarketShareZones((Layer)createdLayer, topPotentials, locId, 
                                percentHigh, marketShareColumn, (Column)locationColumn, percentColumns, totalColumns, zoneAroundPattern, curValue,
                                layers, zoneMapping, hlsc);
                        }
                    }
                    finally
                    {
                        zoneEpp.FireReset();
                    }
                    createdLayer.DefaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", true);

                    ((IProjectMember)createdLayer).Save();
                }
                #endregion
            }
            catch
            {
                _locationLayer.RollbackTransaction();
                if (createdLayer != null)
                {
                    _locationLayer.Project.DeleteMember(((IProjectMember)createdLayer).Key);
                    createdLayer = null;
                }
                throw;
            }
            finally
            {
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Creates a line layer of sales zones around each focused location in the chosen scenario,
        /// built from its allocated potential, its routed distances and thresholds of 10 to 100
        /// percent. Besides the location and distance text, each potential column gets a value
        /// column and a total column. Locations with no allocation entries, or with an allocated
        /// potential of zero, get no zones.
        /// </summary>
        public void CreateSalesZonesLayer(bool useWhatIfScenario, string name, IProjection projection, string locationColumnName, string zoneAroundPattern, string distanceStringPattern, string distanceColumnName, string total, Progress outerProgress, out ILayer createdLayer, out IColumn locationColumn, out Dictionary<PairOf<int>, int> zoneMapping)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            createdLayer = null;
            locationColumn = null;
            zoneMapping = new Dictionary<PairOf<int>, int>();
            var ta = _locationLayer.StartAndGetTransaction();
            try
            {
                _locationLayer.ReadLock(ta);
                ta.DisableRollback();

                createdLayer = _locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Line, _layerTargetFolder);
                createdLayer.DefaultProjection = projection;

                if (FocusedUnsortedIndices == null)
                {
                    if (useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Complete)
                        {
                            RouteAll(ta, outerProgress);
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Complete)
                        {
                            RouteAll(ta, outerProgress);
                        }
                    }
                }
                else
                {
                    if (useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Focused)
                        {
                            RouteFocusedLocations(ta, outerProgress);
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Focused)
                        {
                            RouteFocusedLocations(ta, outerProgress);
                        }
                    }
                }

                locationColumn = createdLayer.AddColumn(createdLayer.ColumnCount, locationColumnName, ColumnType.String, 20);
                locationColumn.IsMultiline = true;
                // Holds the distance text of each zone, formatted by CreateSalesZones with
                // distanceStringPattern.
                Column distanceColumn = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, distanceColumnName, ColumnType.String, 24);
                // Interleaved layout: for potential columns A and B, slot 0 is A, slot 1 is A
                // total, slot 2 is B and slot 3 is B total.
                Column[] columns = new Column[_allPotentialColumns.Length * 2];
                
                for (int column = 0; column < _allPotentialColumns.Length; column++)
                {
                    columns[column * 2] = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, _allPotentialColumns[column].Name, _allPotentialColumns[column].Type, -1);
                    columns[column * 2 + 1] = (Column)createdLayer.AddColumn(createdLayer.ColumnCount, _allPotentialColumns[column].Name + " " + total, _allPotentialColumns[column].Type, -1);
                }
                // The ID column carries the zone labels; its length is set from the sizing pass.
                Column zonesColumn = (Column)createdLayer.IDColumn;
                
                // Sizing pass as in the market share layer, but labels are measured with "90" and
                // "100" as the two figures.
                int nameMaxSize = 0;
                int zonesMaxSize = 0;
                int loop = 0;
                foreach (int locId in GetFocusedIndices(useWhatIfScenario))
                {
                    loop++;
                    if (locId < 0)
                    {
                        if (_additionalLocations != null && _additionalLocations[~locId].Name != null)
                        {
                            nameMaxSize = Math.Max(nameMaxSize, _additionalLocations[~locId].Name.Length);
                            string zones = string.Format(zoneAroundPattern, "90", "100", _additionalLocations[~locId].Name);
                            zonesMaxSize = Math.Max(zonesMaxSize, zones.Length);
                        }
                    }
                    else
                    {
                        string trimmed = (string)_locationNameColumn[locId];
                        nameMaxSize = Math.Max(nameMaxSize, trimmed.Length);
                        string zones = string.Format(zoneAroundPattern, "90", "100", trimmed);
                        zonesMaxSize = Math.Max(zonesMaxSize, zones.Length);
                    }
                }
                zonesColumn.Length = zonesMaxSize;
                zonesColumn.IsMultiline = true;
                locationColumn.Length = nameMaxSize;

                #region Calculate Potential per edge & location (in percent)
                // The pre-decrement runs idx from 9 down to 0, so percentHigh[0] is 10 and
                // percentHigh[9] is 100.
                int idx = 10;
                double[] percentHigh = new double[10];
                while (--idx >= 0)
                {
                    percentHigh[idx] = 10 * (idx + 1);
                }

                CachedBTree<LocationEdgePair, double> allocationPercentage;
                if (useWhatIfScenario)
                {
                    if (!_allocationValidForWhatIf) CalculatePotential_WhatIf(ta, outerProgress);
                    allocationPercentage = _allocationPercentageWhatIf;
                }
                else
                {
                    if (!_allocationValidForIs) CalculatePotential_Is(ta, outerProgress);
                    allocationPercentage = _allocationPercentageIs;
                }

                Dictionary<PairOf<int>, Layer> layers = new Dictionary<PairOf<int>, Layer>();

                InitPotentialBinding(outerProgress);

                // Total potential per location: the sum of its allocation shares, each weighted by
                // the main potential on its edge.
                Dictionary<int, double> allLocationPotentials = new Dictionary<int, double>();
                {
                    Progress preCalcProgress = outerProgress == null ? new Progress("Progress_ComputePotential", 0, loop, 0, true) : outerProgress.CreateChild("Progress_ComputePotential", 0, loop, true);
                    EventProgressParam preCalcEpp = ((IProgress)_locationLayer.Project.Backend).CreateProgress(preCalcProgress);
                    preCalcEpp.FireStart();
                    try
                    {
                        int x = 0;
                        foreach (int locId in GetFocusedIndices(useWhatIfScenario))
                        {
                            preCalcEpp.FireStep(x++);
                            if (preCalcEpp.Cancelled) throw new TransactionCancelledException();
                            // Seeking with the smallest possible edge id lands on the first
                            // allocation entry of locId, given the location-first key order the
                            // break below relies on. The walk ends at a negative position (end of
                            // tree) or at the first entry of another location.
                            PairOf<int> topPotential = allocationPercentage.PositionOrNext(new LocationEdgePair(locId, new MultiRouterEdgeId(int.MinValue, long.MinValue)));
                            while (topPotential[0] >= 0)
                            {
                                var item = allocationPercentage.Get(topPotential);
                                if (item.Key.LocationId != locId) break;

                                // Shares of 0.4 on an edge with potential 500 and 0.5 on an edge
                                // with potential 200 give 200 + 100 = 300.
                                double potVal = GetMainPotentialOnEdge(item.Key.EdgeId);
                                // Locations without a single entry never get a key and are skipped
                                // when zones are built.
                                if (allLocationPotentials.ContainsKey(locId))
                                {
                                    allLocationPotentials[locId] += item.Value * potVal;
                                }
                                else
                                {
                                    allLocationPotentials.Add(locId, item.Value * potVal);
                                }

                                topPotential = allocationPercentage.Next(topPotential);
                            }
                        }
                    }
                    finally
                    {
                        preCalcEpp.FireReset();
                    }
                }
                
                #region Override default rendering
                // Switched back on after the zone loop below.
                createdLayer.DefaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", false);
                #endregion

                // Colours are derived with the 10 to 100 percent thresholds filled above.
                Color[][] hlsColors = CreateHLSColors(useWhatIfScenario, percentHigh);

                {
                    // Ranges over the focused location count from the sizing pass; loop is then
                    // reused as the step counter.
                    Progress zoneProgress = outerProgress == null ? new Progress("Progress_CreateZoneLayer", 0, loop, 0, true) : outerProgress.CreateChild("Progress_CreateZoneLayer", 0, loop, true);
                    EventProgressParam zoneEpp = ((IProgress)_locationLayer.Project.Backend).CreateProgress(zoneProgress);
                    zoneEpp.FireStart();
                    loop = 0;
                    try
                    {
                        foreach (int locId in GetFocusedIndices(useWhatIfScenario))
                        {
                            // loop advances only when a location gets zones. It therefore indexes
                            // the colours by the number of zoned locations, and skipped locations
                            // repeat the same progress step.
                            zoneEpp.FireStep(loop);
                            if (zoneEpp.Cancelled) throw new TransactionCancelledException();
                            string curValue;
                            if (locId < 0)
                            {
                                curValue = _additionalLocations[~locId].Name;
                            }
                            else
                            {
                                curValue = _locationNameColumn[locId].ToString();
                            }
                            
                            if (allLocationPotentials.ContainsKey(locId))
                            {
                                // A zero total gives no zones, and no colour slot or step is
                                // consumed.
                                if (allLocationPotentials[locId] == 0) continue;
                                // Collects this location's routed distance per edge by scanning
                                // the whole _routedDistances tree, so each zoned location costs
                                // one full pass over it.
                                PriorityQueue<float, MultiRouterEdgeId> distances = new PriorityQueue<float, MultiRouterEdgeId>(true);
                                {
                                    PairOf<int> ep = _routedDistances.First();
                                    while (ep[0] >= 0)
                                    {
                                        var distance = _routedDistances.Get(ep);
                                        if (distance.Key.LocationId == locId) distances.Enqueue(distance.Value, distance.Key.EdgeId);
                                        ep = _routedDistances.Next(ep);
                                    }
                                }

                                var hlsc = hlsColors == null ? null : hlsColors[loop];
                                loop++;
                                // Receives the location's total potential, the allocation shares,
                                // its distance queue and the thresholds; layers and zoneMapping
                                // are shared across every call.
                                CreateSalesZones((Layer)createdLayer, allLocationPotentials[locId], allocationPercentage,
                                    distances, 
                                    locId, percentHigh, zonesColumn, distanceColumn, (Column)locationColumn, columns, zoneAroundPattern, distanceStringPattern, 
                                    curValue, layers, zoneMapping, hlsc);
                                
                            }
                        }
                    }
                    finally
                    {
                        zoneEpp.FireReset();
                    }
                    createdLayer.DefaultRenderer.SetParameter("REFERENCE_FIXING_ACTIVE", true);
                    ((IProjectMember)createdLayer).Save();
                }
                #endregion
            }
            catch
            {
                // Same cleanup as the other builders; a TransactionCancelledException from either
                // progress loop also ends up here.
                _locationLayer.RollbackTransaction();
                if (createdLayer != null)
                {
                    _locationLayer.Project.DeleteMember(((IProjectMember)createdLayer).Key);
                    createdLayer = null;
                }
                throw;
            }
            finally
            {
                _locationLayer.CommitTransaction();
            }
        }
    }
}
