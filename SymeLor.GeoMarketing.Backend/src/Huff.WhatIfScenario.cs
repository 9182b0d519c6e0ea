/*
 * Runs a what-if analysis of market potential that adds new locations, relocates existing ones and
 * closes others, then writes the results as a set of new layers in a fresh project folder.
 * RunWhatIfScenario checks the feature licence, copies the parameters into instance state and
 * validates them. It then routes distances and computes potential allocations for the current and
 * the what-if scenario, and fills a HuffResult with the keys and column ids of every layer it
 * creates. WriteDataToLocationLayer and CreateNewLocationLayer reuse the same cached routing and
 * allocation state, recomputing it only when its flags say so. All three rely on the location and
 * potential layers and the distance settings already being assigned on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Huff : IHuff, IDisposable
    {
        #region actual operation
        /// <summary>
        /// Public entry point for the what-if run. It adds only the feature gate: a missing "Huff"
        /// feature throws NotSupportedException, while invalid parameters make
        /// RunWhatIfScenarioLicensed return false instead.
        /// </summary>
        public bool RunWhatIfScenario(HuffParameters parameters, out HuffResult result)
        {
            if (!FeatureManager.SupportsFeature("Huff"))
            {
                throw new NotSupportedException();
            }
            return RunWhatIfScenarioLicensed(parameters, out result);
        }

        /// <summary>
        /// RunWhatIfScenario behind its licence check.
        /// </summary>
        bool RunWhatIfScenarioLicensed(HuffParameters parameters, out HuffResult result)
        {
            // returnValue starts true and nothing in this method assigns it again, so the extra
            // progress step and the coverage-layer block further down are always included.
            bool returnValue = true;

            result = new HuffResult();

            // New locations become instance state first, because the removal list built next and
            // the focused indices both read them.
            this.AdditionalLocations = parameters.NewLocations;
            // Removed indices are the closing locations followed by the source index of each
            // relocated new location. The two lists are concatenated without removing duplicates.
            // Example: closing {4} and new locations with RelocationIndex -1 and 7 give {4, 7}.
            List<int> removedIndices = new List<int>();
            for (int i = 0; i < parameters.ClosingLocationIndices.Length; i++)
            {
                removedIndices.Add(parameters.ClosingLocationIndices[i]);
            }
            for (int i = 0; i < this.AdditionalLocations.Length; i++)
            {
                if (this.AdditionalLocations[i].RelocationIndex >= 0)
                {
                    removedIndices.Add(AdditionalLocations[i].RelocationIndex);
                }
            }
            this.RemovedLocationIndices = removedIndices.ToArray();

            // A null route coupling index casts to null, and routing indices are then taken from
            // the reference project further down.
            RouteCouplingIndex rci = (RouteCouplingIndex)parameters.RouteCouplingIndex;

            this.LocationLayer = ((Column)parameters.SourceNameColumn).Layer;
            this.LocationNameColumn = parameters.SourceNameColumn;
            // Both layers are loaded before the checks below read their column types and project.
            _locationLayer.LoadNow();

            Project locationProject = (Project)_locationLayer.Project;

            this.LocationAttractivityColumn = parameters.AttractionColumn;
            this.LocationCompetitionColumn = parameters.CompetitionColumn;

            this.PotentialLayer = ((Column)parameters.PotentialColumn).Layer;
            this.PotentialColumn = parameters.PotentialColumn;
            _potentialLayer.LoadNow();

            LayerType potentialLayerType = _potentialLayer.Type;

            this.AllPotentialColumns = parameters.AbsoluteColumns;

            Project referenceProject = (Project)parameters.ReferenceProject;

            this.Function = parameters.FunctionType;
            this.FunctionLambda = parameters.Lambda;
            this.FunctionFactor = parameters.Factor;
            // The calculation method is always set to gravity; the parameters have no say here.
            this.CalculationMethod = CalculationMethods.Gravity;

            // New locations are encoded as bitwise complements ~i (location 0 becomes -1, location
            // 1 becomes -2), so they cannot clash with the non-negative indices of removed
            // existing locations that follow them. Example: two new locations and removed {4, 7}
            // give {-1, -2, 4, 7}. The same ~i encoding later selects a new location's allocation
            // column and forms part of the relocation keys.
            int[] focusedIndices = new int[_additionalLocations.Length + _removedLocationIndices.Length];
            for (int i = 0; i < _additionalLocations.Length; i++)
            {
                focusedIndices[i] = ~i;
            }
            for (int i = 0; i < _removedLocationIndices.Length; i++)
            {
                focusedIndices[_additionalLocations.Length + i] = _removedLocationIndices[i];
            }
            this.FocusedIndices = focusedIndices;

            this.ColorByLocation = parameters.RepresentationType.ColorPerLocation;
            this.Colors = parameters.Colors;

            this.DistanceUnitText   = parameters.DistanceUnitString;
            this.DistanceUnit       = parameters.GeoLengthUnit;

            // Validation starts only after the properties above have been assigned, so a false
            // return leaves the instance configured with these parameters. The attractivity column
            // is optional, but when given it must be Int, Single or Double, like the potential
            // column.
            if (_locationAttractivityColumn != null)
            {
                ColumnType type = _locationAttractivityColumn.Type;
                if (type != ColumnType.Int && type != ColumnType.Single && type != ColumnType.Double)
                {
                    return false;
                }
            }

            if (_potentialColumn.Type != ColumnType.Int && _potentialColumn.Type != ColumnType.Single && _potentialColumn.Type != ColumnType.Double)
            {
                return false;
            }

            if (_locationNameColumn.Type != ColumnType.String)
            {
                return false;
            }

            if (locationProject == null)
            {
                return false;
            }

            // Every new location needs a non-empty position and a name, since the name is later
            // used as a layer-name suffix and as the point's ID value.
            for (int i = 0; i < _additionalLocations.Length; i++)
            {
                if (_additionalLocations[i].GeoLocation.IsEmpty || String.IsNullOrEmpty(_additionalLocations[i].Name))
                {
                    return false;
                }
            }

            // Factor and lambda must both lie in 0..100 inclusive; anything outside makes the run
            // return false.
            if (_functionFactor < 0 || _functionFactor > 100 || _functionLambda < 0 || _functionLambda > 100)
            {
                return false;
            }

            // An explicit route coupling index takes precedence and is used alone. Otherwise every
            // routing index of the reference project is collected. Without a reference project the
            // array stays empty, and the check below returns false.
            if (rci != null)
            {
                this.RoutingIndices = new IRoutingIndex[] { rci.RoutingIndex };
            }
            else
            {
                List<IRoutingIndex> ri = new List<IRoutingIndex>();

                if (referenceProject != null)
                {
                    foreach (IRoutingIndex rit in referenceProject.RoutingIndices)
                    {
                        ri.Add(rit);
                    }
                }

                this.RoutingIndices = ri.ToArray();
            }
            this.SpeedProfile = (SpeedProfile)parameters.SpeedProfile;
            // Negative limits are rejected below, but zero passes. The limit also drives the
            // zone-band column names in the writer methods.
            this.MaximumDistance = parameters.RoutingLimit;

            if (_routingIndices == null || _routingIndices.Length == 0)
            {
                return false;
            }

            if (_maximumDistance < 0)
            {
                return false;
            }

            if (referenceProject == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(parameters.FolderName))
            {
                return false;
            }
            // Looks for an unused subfolder name under the location layer's folder. The counter
            // suffix is always appended to the original name, so the candidates run "Name",
            // "Name(1)", "Name(2)", and the first free one is taken.
            string folderName = parameters.FolderName;
            {
                int i = 1;

                while (_locationLayer.Folder.Folders.Exist(folderName))
                {
                    folderName = parameters.FolderName + "(" + i + ")";
                    i++;
                }
            }
            // Every result layer created below goes into this folder, and an exception in the main
            // try deletes the folder again.
            LayerTargetFolder = _locationLayer.Folder.Folders.Add(folderName);

            // The base of 9 counts the unconditional FireStep calls. Each optional block adds
            // exactly as many steps as it fires, so stepNo ends at progressSteps. Example: with
            // both new and removed locations the total is 9 + 1 + 2 + 1 = 13.
            int progressSteps = 9;
            if (returnValue)
            {
                progressSteps++;
            }
            if (_additionalLocations != null && _additionalLocations.Length > 0)
            {
                progressSteps += 2;
            }
            if (_removedLocationIndices != null && _removedLocationIndices.Length > 0)
            {
                progressSteps += 1;
            }

            result.OuterProgress = new Progress("Progress_ComputeHuff", 0, progressSteps, 2);
            // The progress reporter comes from the backend of the potential layer's project and
            // wraps the outer Progress stored in the result.
            EventProgressParam progress = ((IProgress)_potentialLayer.Project.Backend).CreateProgress(result.OuterProgress);
            try
            {
                progress.FireStart();
                int stepNo = 0;
                int[] ownSourceKeys = null;
                {
                    // Routing and potential calculation share one read-locked transaction on the
                    // location layer. The finally block commits in every case, including after the
                    // catch block has rolled back and when the method returns false from inside.
                    Transaction tr = _locationLayer.StartAndGetTransaction(null);
                    try
                    {
                        _locationLayer.ReadLock(tr);

                        // first, we create the standard results

                        progress.FireStep(stepNo++);
                        // With no focused subset all locations are routed; otherwise only the
                        // focused ones are. Each flag is read after the preceding call has
                        // returned, so if one routing run satisfies both scenarios, the second
                        // call is skipped.
                        if (FocusedUnsortedIndices == null)
                        {
                            if (!RoutingCompleteForIs_Complete)
                            {
                                RouteAll(tr, result.OuterProgress);
                            }
                            if (!RoutingCompleteForWhatIf_Complete)
                            {
                                RouteAll(tr, result.OuterProgress);
                            }
                        }
                        else
                        {
                            if (!RoutingCompleteForIs_Focused)
                            {
                                RouteFocusedLocations(tr, result.OuterProgress);
                            }
                            if (!RoutingCompleteForWhatIf_Focused)
                            {
                                RouteFocusedLocations(tr, result.OuterProgress);
                            }
                        }

                        // Without routed distances nothing further can be computed, so the run
                        // reports failure here.
                        if (_routedDistances == null)
                        {
                            return false;
                        }

                        progress.FireStep(stepNo++);
                        // The cached allocations for the current and the what-if scenario are
                        // recalculated only when their validity flags are cleared.
                        if (!_allocationValidForIs)
                        {
                            CalculatePotential_Is(tr, result.OuterProgress);
                        }
                        if (!_allocationValidForWhatIf)
                        {
                            CalculatePotential_WhatIf(tr, result.OuterProgress);
                        }

                        // Own location keys are computed while the transaction is still open and
                        // are copied into the result only after it has closed.
                        ownSourceKeys = GetOwnLocationKeys(parameters.OwnLocationsString, parameters.CompetitionColumn);
                    }
                    catch
                    {
                        _locationLayer.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        _locationLayer.CommitTransaction();
                    }
                }

                result.OwnSourceKeys = ownSourceKeys;

                // Now the more advanced results

                ILayer coverageLayer;

                if (returnValue)
                {
                    IColumn coverageColumn;

                    progress.FireStep(stepNo++);
                    // The coverage layer is created under the target folder, and its key and
                    // column id are recorded so the caller can locate the layer.
                    CreateCoverageLayer(
                            true, parameters.CoverageLayerName, _locationLayer.DefaultProjection, parameters.CoverageColumnName,
                            result.OuterProgress,
                            out coverageLayer, out coverageColumn);

                    result.CoverageLayerKey         = ((IProjectMember)coverageLayer).Key;
                    result.CoverageColumnID         = coverageColumn.ColumnID;
                }


                if (AdditionalLocations != null && AdditionalLocations.Length > 0)
                {
                    progress.FireStep(stepNo++);

                    ILayer[] floatLayer = new ILayer[AdditionalLocations.Length];
                    IColumn[] absoluteColumn = new IColumn[AdditionalLocations.Length];
                    IColumn[] shareOfMarketColumn = new IColumn[AdditionalLocations.Length];

                    // One allocation layer is made per new location, named from the allocation
                    // layer name plus the location name. The column index ~i selects that new
                    // location's allocation.
                    for (int i = 0; i < AdditionalLocations.Length; i++)
                    {
                        int colIndex = ~i;
                        CreateAllocationLayer(true,
                                parameters.AllocationLayerName + " " + AdditionalLocations[i].Name, colIndex, _locationLayer.DefaultProjection, parameters.ProbabilityString, parameters.CompletePotentialString, parameters.AllocatedPotentialString,
                                result.OuterProgress,
                                out floatLayer[i], out absoluteColumn[i], out shareOfMarketColumn[i]);
                    }

                    // These result arrays run parallel to AdditionalLocations, so entry i belongs
                    // to new location i.
                    result.AllocationLayerKeys = new string[floatLayer.Length];
                    result.AllocatedPotentialColumnIDs = new int[floatLayer.Length];
                    result.AllocatedMarketShareColumnIDs = new int[floatLayer.Length];

                    for (int i = 0; i < floatLayer.Length; i++)
                    {
                        result.AllocationLayerKeys[i] = ((IProjectMember)floatLayer[i]).Key;
                        result.AllocatedPotentialColumnIDs[i] = absoluteColumn[i].ColumnID;
                        result.AllocatedMarketShareColumnIDs[i] = shareOfMarketColumn[i].ColumnID;
                    }
                }

                // Each key pairs a relocated existing location's index with the new location's ~i,
                // and each value starts as two null rows that GetRelocationBruttoChanges receives.
                // Without new locations the dictionary stays empty but is still stored in the
                // result.
                var relocationBruttoChanges = new Dictionary<PairOf<int>, double[][]>();

                if (AdditionalLocations != null && AdditionalLocations.Length > 0)
                {
                    ILayer reallocationSourceLayer;

                    progress.FireStep(stepNo++);

                    // CreateNewLocationLayer, below, builds the point layer and also writes the
                    // what-if zone potentials into it.
                    result.NewLocationsLayerKey = ((IProjectMember)CreateNewLocationLayer(parameters.NewLocationsLayerName, _locationLayer.DefaultProjection, result.OuterProgress)).Key;

                    // The from, to and flow column ids of the win-from-market layer are written
                    // straight into the result through out parameters.
                    reallocationSourceLayer = CreateReallocationSourceLayer(
                        parameters.ReallocationSourceLayerName, _locationLayer.DefaultProjection, _potentialColumn.Name, parameters.From, parameters.To, parameters.PotentialWinFromMarket,
                        result.OuterProgress,
                        out result.ReallocationSourceFromColumnID, out result.ReallocationSourceToColumnID, out result.ReallocationSourceFlowColumnIDs);

                    result.ReallocationSourceLayerKey = ((IProjectMember)reallocationSourceLayer).Key;

                    for (int i = 0; i < AdditionalLocations.Length; i++)
                    {
                        if (AdditionalLocations[i].RelocationIndex >= 0)
                        {
                            relocationBruttoChanges.Add(new PairOf<int>(AdditionalLocations[i].RelocationIndex, ~i), new double[2][]);
                        }
                    }

                    GetRelocationBruttoChanges(relocationBruttoChanges, result.OuterProgress);
                }
                result.RelocationBruttoChanges = relocationBruttoChanges;

                // The loss-to-market layer is created only when at least one location closes or
                // relocates.
                if (RemovedLocationIndices != null && RemovedLocationIndices.Length > 0)
                {
                    ILayer reallocationTargetLayer;

                    progress.FireStep(stepNo++);

                    reallocationTargetLayer = CreateReallocationTargetLayer(
                        parameters.ReallocationTargetLayerName, _locationLayer.DefaultProjection, _potentialColumn.Name, parameters.From, parameters.To, parameters.PotentialLossToMarket,
                        result.OuterProgress,
                        out result.ReallocationTargetFromColumnID, out result.ReallocationTargetToColumnID, out result.ReallocationTargetFlowColumnIDs);

                    result.ReallocationTargetLayerKey = ((IProjectMember)reallocationTargetLayer).Key;
                }

                {
                    ILayer nettoChangesLayer;

                    progress.FireStep(stepNo++);
                    // The netto changes layer is always created. Its columns at positions 2 and 3
                    // are read as the positive and negative change columns, so
                    // CreateNettoChangesLayer must keep that column order.
                    nettoChangesLayer = CreateNettoChangesLayer(
                            parameters.NettoChangesLayerName, _locationLayer.DefaultProjection, parameters.NettoChangesColumnName, parameters.NegatedNettoChangesColumnName,
                            result.OuterProgress);

                    result.NettoChangesLayerKey         = ((IProjectMember)nettoChangesLayer).Key;
                    result.PositiveNettoChangesColumnID = nettoChangesLayer.GetColumn(2).ColumnID;
                    result.NegativeNettoChangesColumnID = nettoChangesLayer.GetColumn(3).ColumnID;
                }

                {
                    // These are composite format strings. ZoneAround is concatenated into the
                    // format itself, so any brace it contains would be parsed as a format item.
                    // The methods that receive the templates fill {0}, {1} and {2}.
                    string tipTemplate = "{0} - {1}% - " + parameters.ZoneAround + "\n{2}";
                    string tipTotalTemplate = "{0} - {1} {2}";

                    ILayer marketShareLayer = null;
                    IColumn marketShareSourceColumn = null;

                    // The market share and sales zone layers share tipTemplate. The column ids of
                    // their source columns are returned as string keys.
                    progress.FireStep(stepNo++);
                    CreateMarketShareLayer(true,
                            parameters.MarketShareLayerName, _locationLayer.DefaultProjection, parameters.OwnerColumnName, parameters.MarketShareColumnName, tipTemplate, parameters.Total,
                            result.OuterProgress,
                            out marketShareLayer, out marketShareSourceColumn, out result.MarketShareZonesIndices);

                    result.MarketShareLayerKey = ((IProjectMember)marketShareLayer).Key;
                    result.MarketShareZonesSourceColumnKey = marketShareSourceColumn.ColumnID.ToString();

                    ILayer salesZonesLayer = null;
                    IColumn salesZonesSourceColumn = null;

                    progress.FireStep(stepNo++);
                    CreateSalesZonesLayer(true,
                            parameters.SalesZonesLayerName, _locationLayer.DefaultProjection, parameters.OwnerColumnName, tipTemplate, tipTotalTemplate, parameters.DistanceColumnName, parameters.Total,
                            result.OuterProgress,
                            out salesZonesLayer, out salesZonesSourceColumn, out result.SalesZonesIndices);
                    result.SalesZonesLayerKey = ((IProjectMember)salesZonesLayer).Key;
                    result.SalesZonesSourceColumnKey = salesZonesSourceColumn.ColumnID.ToString();
                }

                progress.FireStep(stepNo++);

                {
                    // The chart data fills the Balk x-values, potential and total potential, along
                    // with the parallel arrays of source keys and names.
                    HuffReportData rawData = GetReallocationChartData(50, result.OuterProgress);

                    result.BalkXValues = rawData.XValues;
                    result.BalkPotential = rawData.Potential;
                    result.BalkTotalPotential = rawData.TotalPotential;

                    result.SourceKeys = rawData.ObjectKeys;
                    result.SourceNames = rawData.ObjectNames;

                }

                {

                    // The table data is fetched twice, with only the flag changed. The result for
                    // false is stored as OldData and the result for true as Data.
                    HuffReportData rawData = GetReallocationTableData(false, result.OuterProgress);

                    result.OldData = rawData.Potential;
                }

                {
                    HuffReportData rawData = GetReallocationTableData(true, result.OuterProgress);

                    result.Data = rawData.Potential;
                }

                result.FocusedKeys = this.FocusedKeys;

                // These two steps have no work between them. They are part of the base count, so
                // the final step still matches progressSteps.
                progress.FireStep(stepNo++);

                progress.FireStep(stepNo++);

                {
                    result.ColumnNames = new string[_allPotentialColumns.Length];

                    for (int i = 0; i < _allPotentialColumns.Length; i++)
                    {
                        result.ColumnNames[i] = _allPotentialColumns[i].Name;
                    }
                }

                // Keys for the unchanged and closing locations layers are returned through out
                // parameters straight into the result.
                CreateUnchangedAndClosingLocationsLayer(
                        out result.UnchangedLocationsLayerKey,
                        out result.ClosingLocationsLayerKey,
                        parameters.UnchangedLocationsLayerName, parameters.ClosingLocationsLayerName,
                        result.OuterProgress);

                progress.FireStep(stepNo++);
            }
            catch
            {
                // Any exception after the folder was created deletes the whole result folder,
                // along with whatever layers were already in it, and then rethrows.
                DeleteLayerTargetFolder();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Appends the potential columns of the chosen scenario to the location layer and returns
        /// them in this order: the whole-zone column, three distance bands, then one column per
        /// other potential column. It runs under a write-locked, named transaction.
        /// </summary>
        public IColumn[] WriteDataToLocationLayer(bool useWhatIfScenario, Progress outerProgress)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction tr = _locationLayer.StartAndGetTransaction("TA_WriteHuffData");
            try
            {
                _locationLayer.WriteLock(tr);

                // Only the selected scenario's routing and allocation are brought up to date, and
                // each only when its flag shows it is stale.
                if (FocusedUnsortedIndices == null)
                {
                    if (useWhatIfScenario)
                    {
                        if (!RoutingCompleteForWhatIf_Complete)
                        {
                            RouteAll(tr, outerProgress);
                        }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Complete)
                        {
                            RouteAll(tr, outerProgress);
                        }
                    }
                }
                else
                {
                    if (useWhatIfScenario)
                    {
                         if (!RoutingCompleteForWhatIf_Focused)
                         {
                             RouteFocusedLocations(tr, outerProgress);
                         }
                    }
                    else
                    {
                        if (!RoutingCompleteForIs_Focused)
                        {
                            RouteFocusedLocations(tr, outerProgress);
                        }
                    }
                }

                // AggregatePotential fills this dictionary from the scenario's allocation
                // percentages. FillColumn then reads one slot per column: 0 for the whole zone, 1
                // to 3 for the bands, and i + 4 for AbsoluteColumns[i].
                Dictionary<int, double[]> potentialResult = new Dictionary<int, double[]>();

                if (useWhatIfScenario)
                {
                    if (!_allocationValidForWhatIf)
                    {
                        CalculatePotential_WhatIf(tr, outerProgress);
                    }
                    AggregatePotential(potentialResult, _allocationPercentageWhatIf, outerProgress);
                }
                else
                {
                    if (!_allocationValidForIs)
                    {
                        CalculatePotential_Is(tr, outerProgress);
                    }
                    AggregatePotential(potentialResult, _allocationPercentageIs, outerProgress);
                }

                List<IColumn> result = new List<IColumn>();
 
                string columnNamePrefixTemplate;

                // With a speed profile the maximum distance is labelled in minutes through
                // Convert. Otherwise it is treated as kilometres and converted to the display unit
                // with two decimals. Example: a limit of 12 with a kilometre unit and text "km"
                // gives "<potential>: 12.00 km Zone" under an English culture.
                if (_speedProfile != null)
                {
                    columnNamePrefixTemplate = _potentialColumn.Name + ": " + Convert(_maximumDistance) + " min ";
                }
                else
                {
                    columnNamePrefixTemplate = _potentialColumn.Name + ": " + UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, (double)_maximumDistance).ToString("N2") + " " + _distanceUnitText + " ";
                }

                // Columns are always appended at the current end, so they appear in creation order
                // after the layer's existing columns.
                Column maximumColumn = (Column)_locationLayer.AddColumn(
                        _locationLayer.ColumnCount,
                        columnNamePrefixTemplate + "Zone",
                        _potentialColumn.Type,
                        0);
                result.Add(maximumColumn);

                FillColumn(potentialResult, maximumColumn, 0, false);

                // Three equal bands, each a third of the limit: a limit of 30 km gives 0-10, 10-20
                // and 20-30, filled from slots 1, 2 and 3.
                for (int t = 0; t < 3; t++)
                {
                    if (_speedProfile != null)
                    {
                        columnNamePrefixTemplate = _potentialColumn.Name + ": " + Convert(((double)t * _maximumDistance) / 3) + "-" + Convert(((t + 1) * _maximumDistance) / 3) + " min ";
                    }
                    else
                    {
                        columnNamePrefixTemplate = _potentialColumn.Name + ": " + UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, (double)t * _maximumDistance / 3).ToString("N2") + "-" + UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, (double)(t + 1) * _maximumDistance / 3).ToString("N2") + " " + _distanceUnitText + " ";
                    }

                    Column theColumn = (Column)_locationLayer.AddColumn(
                            this._locationLayer.ColumnCount,
                            columnNamePrefixTemplate + "Zone",
                            _potentialColumn.Type,
                            0);
                    result.Add(theColumn);

                    FillColumn(potentialResult, theColumn, t + 1, false);
                }

                // The main potential column is skipped entirely and gets no entry, while a null
                // entry yields null. The returned array therefore lines up with AbsoluteColumns
                // only after the four zone columns and only when the main potential column is
                // absent from AbsoluteColumns.
                for (int i = 0; i < _allPotentialColumns.Length; i++)
                {
                    if (_allPotentialColumns[i] != null && _allPotentialColumns[i] != _potentialColumn)
                    {
                        Column theColumn = (Column)_locationLayer.AddColumn(
                                this._locationLayer.ColumnCount,
                                _allPotentialColumns[i].Name,
                                _allPotentialColumns[i].Type,
                                0);
                        result.Add(theColumn);

                        FillColumn(potentialResult, theColumn, i + 4, false);
                    }
                    else if (_allPotentialColumns[i] == null)
                    {
                        result.Add(null);
                    }
                }

                return result.ToArray();
            }
            catch
            {
                // The same rollback-then-rethrow pattern applies here, and the commit in finally
                // runs after a rollback too.
                _locationLayer.RollbackTransaction();
                throw;
            } 
            finally
            {
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Builds a point layer of the new locations in the result folder and adds what-if
        /// potential columns to it. It returns null when there are no new locations.
        /// </summary>
        public ILayer CreateNewLocationLayer(string name, IProjection projection, Progress outerProgress)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            if (AdditionalLocations == null || AdditionalLocations.Length == 0)
            {
                return null;
            }

            Layer result = null;
            Transaction tr = _locationLayer.StartAndGetTransaction(null);
            try
            {
                _locationLayer.ReadLock(tr);

                // Rollback is disabled for this transaction. On failure, the catch block instead
                // removes the created layer explicitly.
                tr.DisableRollback();

                // The layer gets a unique name, and its legend metadata keeps the requested name
                // when the layer has metadata.
                result = (Layer)_locationLayer.Project.CreateLayer(CreateUniqueName(name), LayerType.Points, _layerTargetFolder);

                if (result.Metadata != null)
                {
                    result.Metadata["LayerLegendName"] = name;
                }

                result.DefaultProjection = projection;

                Column idColumn = (Column)result.IDColumn;
                // The ID column is widened to the longest new location name but never shrunk.
                // Example: a length of 20 with names of 8 and 32 characters gives 32.
                int length = idColumn.Length;

                for (int i = 0; i < AdditionalLocations.Length; i++)
                {
                    length = Math.Max(length, AdditionalLocations[i].Name.Length);
                }

                idColumn.Length = length;

                // Each location is inserted as a single one-point part. Writing idColumn[i] relies
                // on row i being the i-th object inserted into this fresh layer.
                for (int i = 0; i < AdditionalLocations.Length; i++)
                {
                    UnboundGeoObject theObject = new UnboundGeoObject(new System.Drawing.Point[][] { new System.Drawing.Point[] { AdditionalLocations[i].GeoLocation } }, AdditionalLocations[i].GeoLocation);

                    result.InsertGeoObject(theObject);
                    idColumn[i] = AdditionalLocations[i].Name;
                }

                // Only the what-if scenario is brought up to date here, since new locations exist
                // only in that scenario.
                if (FocusedUnsortedIndices == null)
                {
                    if (!RoutingCompleteForWhatIf_Complete)
                    {
                        RouteAll(tr, outerProgress);
                    }
                }
                else
                {
                    if (!RoutingCompleteForWhatIf_Focused)
                    {
                        RouteFocusedLocations(tr, outerProgress);
                    }
                }

                Dictionary<int, double[]> potentialResult = new Dictionary<int, double[]>();

                if (!_allocationValidForWhatIf)
                {
                    CalculatePotential_WhatIf(tr, outerProgress);
                }
                AggregatePotential(potentialResult, _allocationPercentageWhatIf, outerProgress);

                List<IColumn> newColumns = new List<IColumn>();

                string columnNamePrefixTemplate;

                if (_speedProfile != null)
                {
                    columnNamePrefixTemplate = _potentialColumn.Name + ": " + Convert(_maximumDistance) + " min ";
                }
                else
                {
                    columnNamePrefixTemplate = _potentialColumn.Name + ": " + UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, (double)_maximumDistance).ToString("N2") + " " + _distanceUnitText + " ";
                }

                // The whole-zone column takes the potential column's type, and the last argument
                // to FillColumn is true here.
                Column maximumColumn = (Column)result.AddColumn(
                        result.ColumnCount,
                        columnNamePrefixTemplate + "Zone",
                        _potentialColumn.Type,
                        0);
                newColumns.Add(maximumColumn);

                FillColumn(potentialResult, maximumColumn, 0, true);

                for (int t = 0; t < 3; t++)
                {
                    if (_speedProfile != null)
                    {
                        columnNamePrefixTemplate = _potentialColumn.Name + ": " + Convert(((double)t * _maximumDistance) / 3) + "-" + Convert(((t + 1) * _maximumDistance) / 3) + " min ";
                    }
                    else
                    {
                        columnNamePrefixTemplate = _potentialColumn.Name + ": " + UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, (double)t * _maximumDistance / 3).ToString("N2") + "-" + UnitConverter.Convert(GeoLengthUnit.Kilometer, _distanceUnit, (double)(t + 1) * _maximumDistance / 3).ToString("N2") + " " + _distanceUnitText + " ";
                    }

                    // Unlike WriteDataToLocationLayer, the band columns and the additional columns
                    // here are always Single.
                    Column theColumn = (Column)result.AddColumn(
                            result.ColumnCount,
                            columnNamePrefixTemplate + "Zone",
                            ColumnType.Single,
                            0);
                    newColumns.Add(theColumn);

                    FillColumn(potentialResult, theColumn, t + 1, true);
                }

                // Here both a null entry and the main potential column add null, so newColumns
                // stays index-aligned with AbsoluteColumns after the four zone columns.
                if (_allPotentialColumns != null)
                {
                    for (int i = 0; i < _allPotentialColumns.Length; i++)
                    {
                        if (_allPotentialColumns[i] != null && _allPotentialColumns[i] != _potentialColumn)
                        {
                            Column theColumn = (Column)result.AddColumn(
                                    result.ColumnCount,
                                    _allPotentialColumns[i].Name,
                                    ColumnType.Single,
                                    0);
                            newColumns.Add(theColumn);

                            FillColumn(potentialResult, theColumn, i + 4, true);
                        }
                        else
                        {
                            newColumns.Add(null);
                        }
                    }
                }
                // The layer is saved before it is returned while the transaction is still open.
                result.Save();

                return result;
            }
            catch
            {
                // On failure the transaction is rolled back, the partly built layer is removed
                // from the project, and the exception is rethrown. The finally block still
                // commits.
                _locationLayer.RollbackTransaction();
                if (result != null)
                {
                    _locationLayer.Project.DeleteMember(result.Key);
                    result = null;
                }
                throw;
            }
            finally
            {
                _locationLayer.CommitTransaction();
            }
        }
        #endregion
    }
}
