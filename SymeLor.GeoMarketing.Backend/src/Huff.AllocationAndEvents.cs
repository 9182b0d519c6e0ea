/*
 * Builds Huff allocation outputs and keeps cached routing and allocation state in step with
 * changes to the source layers and columns. Each public method opens a transaction on the location
 * layer and read-locks it. CreateAllocationLayer and GetChartData make sure routing and allocation
 * percentages exist for the chosen scenario, computing them only when a completeness property or
 * validity flag reports them missing; the reallocation reports call CalcReallocationFlows instead.
 * All of them then walk an allocation-percentage tree keyed by location and edge, either writing
 * points into a new layer or summing potentials per location into per-zone or per-column arrays.
 * Event handling drops caches in a cascade, from routing through allocation down to reallocation
 * flows, and negative location indices stand for additional locations reached through the bitwise
 * complement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

#pragma warning disable 1591

namespace SymeLor.GeoMarketing.Backend {
    public partial class Huff : Interfaces.IHuff, IDisposable {

        /// <summary>
        /// Writes one point per allocated edge, or per potential point, of a single focused
        /// location into a new layer with market share, complete potential and allocated potential
        /// columns. On any exception the partly built layer is deleted from the project, the layer
        /// out parameter is reset to null and the exception is rethrown.
        /// </summary>
        public unsafe void CreateAllocationLayer(Boolean useWhatIfScenario, String name, Int32 focusedSortedIndex, Interfaces.IProjection projection, String probabilityColumnName, String completePotentialColumnName, String allocatedPotentialColumnName, Shared.Progress outerProgress, out Interfaces.ILayer createdLayer, out Interfaces.IColumn allocatedPotentialColumn, out Interfaces.IColumn marketShareColumn) {

            if (_disposed) { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            createdLayer = null;
            allocatedPotentialColumn = null;
            Transaction ta = _locationLayer.StartAndGetTransaction();
            try {

                _locationLayer.ReadLock(ta);
                ta.DisableRollback();
                Int32 focusedUnsortedIndex;
                // Negative indices denote additional locations and have no sorted position, so
                // they pass through unchanged. Non-negative values are mapped to the layer's
                // unsorted storage index, which is what the allocation tree is keyed on.
                if (focusedSortedIndex < 0) {
                    focusedUnsortedIndex = focusedSortedIndex;
                } else {
                    focusedUnsortedIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(focusedSortedIndex);
                }

                // create the target layer
                createdLayer = _locationLayer.Project.CreateLayer(CreateUniqueName(name), Shared.LayerType.Point, _layerTargetFolder) as Layer;
                createdLayer.DefaultProjection = projection;
                // The three Double columns are appended at the current end of the column list, in
                // the order market share, complete potential, allocated potential.
                marketShareColumn = createdLayer.AddColumn(createdLayer.ColumnCount, probabilityColumnName, Shared.ColumnType.Double, -1) as Column;
                Column completePotentialColumn = createdLayer.AddColumn(createdLayer.ColumnCount, completePotentialColumnName, Shared.ColumnType.Double, -1) as Column;
                allocatedPotentialColumn = createdLayer.AddColumn(createdLayer.ColumnCount, allocatedPotentialColumnName, Shared.ColumnType.Double, -1) as Column;

                // calculate potential
                if (useWhatIfScenario) {
                    if (!RoutingCompleteForWhatIf_Focused) { RouteFocusedLocations(ta, outerProgress); }
                } else {
                    if (!RoutingCompleteForIs_Focused) { RouteFocusedLocations(ta, outerProgress); }
                }
                LowLevelBackend.CachedBTree<LocationEdgePair, double> allocationPercentage;
                if (useWhatIfScenario) {
                    if (!_allocationValidForWhatIf) { CalculatePotential_WhatIf(ta, outerProgress); }
                    allocationPercentage = _allocationPercentageWhatIf;
                } else {
                    if (!_allocationValidForIs) { CalculatePotential_Is(ta, outerProgress); }
                    allocationPercentage = _allocationPercentageIs;
                }

                InitPotentialBinding(outerProgress);

                // Caches the street layer for each (router index, layer id) pair so that the
                // project lookup happens once per layer rather than once per edge.
                Dictionary<Shared.PairOf<Int32>, Layer> geoObjectLayer = new Dictionary<Shared.PairOf<Int32>, Layer>();
                // These three lists stay parallel: entry i of each one describes the same output
                // point.
                List<Point> centroids = new List<Point>();
                List<Double> probabilities = new List<Double>();
                List<Double> potentials = new List<Double>();
                // Seeking with the smallest possible edge id places the cursor at or before the
                // first entry for the focused location. The loop treats a negative first index as
                // the end of the tree.
                Shared.PairOf<Int32> idx = allocationPercentage.PositionOrNext(new LocationEdgePair(focusedUnsortedIndex, new MultiRouterEdgeId(Int32.MinValue, Int64.MinValue)));
                while (idx[0] >= 0) {
                    KeyValuePair<LocationEdgePair, Double> prob = allocationPercentage.Get(idx);
                    // The scan assumes that entries for one location are contiguous in key order,
                    // so the first key with a different location ends this location's range.
                    if (focusedUnsortedIndex != prob.Key.LocationId) { break; }

                    if (_polygonStreetCount != null) {
                        // the potential is given for polygons, so we need to project the polygon onto its associated street layer
                        Layer lstr;
                        // The edge's extended object index packs the street layer's resource id
                        // into its upper 32 bits and the street object index into its lower 32
                        // bits. For example, (5L << 32) | 17 gives layer id 5 and object 17.
                        Shared.PairOf<Int32> rrid = new Shared.PairOf<Int32>(prob.Key.EdgeId.RouterIndex, (Int32)(prob.Key.EdgeId.ExtendedObjectIndex >> 32));
                        if (geoObjectLayer.ContainsKey(rrid)) {
                            lstr = geoObjectLayer[rrid];
                        } else {
                            lstr = ((Interfaces.IProjectMember)_routingIndices[rrid[0]]).Project.GetLayer(Shared.Tools.CreateResourceKey(Shared.ProjectResourceType.Layer, rrid[1])) as Layer;
                            geoObjectLayer[rrid] = lstr;
                        }
                        // unchecked keeps the truncation to the low 32 bits from throwing when the
                        // code is compiled in a checked context.
                        Int32 streetObjID = unchecked((Int32)prob.Key.EdgeId.ExtendedObjectIndex);
                        // In the polygon case each edge yields exactly one output point, placed at
                        // the street's centroid and carrying the edge's main potential.
                        centroids.Add(lstr.GetGeoObjectCentroid_Unsorted_Impl(streetObjID));
                        probabilities.Add(prob.Value);
                        Double mainPotential = GetMainPotentialOnEdge(prob.Key.EdgeId);
                        potentials.Add(mainPotential);

                    } else {
                        // potential is given for a point layer, so we use the point's centroid
                        foreach (Int32 potObjID in GetPotentialIdsOn(prob.Key.EdgeId)) {
                            centroids.Add(_potentialLayer.GetGeoObjectCentroid_Unsorted_Impl(potObjID));
                            probabilities.Add(prob.Value);
                            Double potential = Math.Max(0, _potentialColumn.GetValueAsDouble(potObjID));
                            potentials.Add(potential);
                        }
                    }
                    idx = allocationPercentage.Next(idx);
                }

                // fill target layer
                Shared.Progress gprog = outerProgress == null ? new Shared.Progress("Progress_CreateAllocatedLayer", 0, centroids.Count) : outerProgress.CreateChild("Progress_CreateAllocatedLayer", 0, centroids.Count);
                Interfaces.EventProgressParam cpp = ((Interfaces.IProgress)_locationLayer.Project.Backend).CreateProgress(gprog);
                cpp.FireStart();
                try {
                    Int32 progIdx = 0;
                    Int64 tid = -1;
                    // Pre-sizes the layer storage: one block header plus, for each point, a
                    // geo-object header and 8 bytes. For 1,000 points that is the block header
                    // size plus 1,000 × (object header + 8).
                    createdLayer.AllocationHint(centroids.Count, createdLayer.ColumnCount, sizeof(Interfaces.RGX_BlockHeader) + centroids.Count * (sizeof(Interfaces.RGX_GeoObjectHeader) + 8L), -1);
                    for (Int32 i = 0; i < centroids.Count; i++) {

                        cpp.FireStep(progIdx++);
                        // Cancelling throws, and the exception reaches the outer catch, which
                        // deletes the half-filled layer.
                        if (cpp.Cancelled) { throw new Shared.TransactionCancelledException(); }

                        // Each output object is a single-point geometry built from the collected
                        // centroid. Its centroid is then computed for the point layer type.
                        Interfaces.UnboundGeoObject ugo = new Interfaces.UnboundGeoObject(new Point[][] { new Point[] { centroids[i] } }, new Point(0, 0));
                        ugo.CalcCentroid(Shared.LayerType.Point);
                        // tid starts at -1 and is passed by reference through every insert of this
                        // loop.
                        Int32 objectID = ((Layer)createdLayer).InsertGeoObject_Unsorted_Impl(ugo, ta, ref tid, -1);
                        marketShareColumn[objectID] = probabilities[i];
                        completePotentialColumn[objectID] = potentials[i];
                        // The allocated potential is the complete potential times the share; for
                        // example, 200 × 0.25 gives 50.
                        allocatedPotentialColumn[objectID] = potentials[i] * probabilities[i];
                    }
                } finally {
                    cpp.FireReset();
                }
                ((Interfaces.IProjectMember)createdLayer).Save();
            } catch {
                _locationLayer.RollbackTransaction();
                if (createdLayer != null) {
                    _locationLayer.Project.DeleteMember(((Interfaces.IProjectMember)createdLayer).Key);
                    createdLayer = null;
                }
                throw;
            } finally {
                // The commit sits in finally, so it also runs after the rollback on the failure
                // path.
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Builds a distance-zone chart with one row per location and one column per zone.
        /// TotalPotential sums each edge's whole main potential, while Potential sums only the
        /// share allocated to that location. Edges farther than the maximum distance fall into no
        /// zone and are left out.
        /// </summary>
        public Interfaces.HuffReportData GetChartData(Boolean useWhatIfScenario, Int32 zoneCount, Shared.Progress outerProgress) {
            Transaction ta = _locationLayer.StartAndGetTransaction();
            try {
                Interfaces.HuffReportData result = new Interfaces.HuffReportData();
                _locationLayer.ReadLock(ta);

                // Without a focus, all live locations are routed; with a focus, only the focused
                // ones are.
                if (FocusedUnsortedIndices == null) {
                    // route all
                    if (useWhatIfScenario) {
                        if (!RoutingCompleteForWhatIf_Complete) { RouteAll(ta, outerProgress); }
                    } else {
                        if (!RoutingCompleteForIs_Complete) { RouteAll(ta, outerProgress); }
                    }
                } else {
                    // route focused locations
                    if (useWhatIfScenario) {
                        if (!RoutingCompleteForWhatIf_Focused) { RouteFocusedLocations(ta, outerProgress); }
                    } else {
                        if (!RoutingCompleteForIs_Focused) { RouteFocusedLocations(ta, outerProgress); }
                    }
                }

                LowLevelBackend.CachedBTree<LocationEdgePair, double> allocationPercentage;
                if (useWhatIfScenario) {
                    if (!_allocationValidForWhatIf) { CalculatePotential_WhatIf(ta, outerProgress); }
                    allocationPercentage = _allocationPercentageWhatIf;
                } else {
                    if (!_allocationValidForIs) { CalculatePotential_Is(ta, outerProgress); }
                    allocationPercentage = _allocationPercentageIs;
                }


                // Maps each location index to a dense row number, in the order GetFocusedIndices
                // yields them. The rows of every result array follow this numbering.
                Dictionary<Int32, Int32> locationMapping = new Dictionary<Int32, Int32>();
                Int32 mapIdx = 0;
                foreach (Int32 idx in GetFocusedIndices(useWhatIfScenario)) {
                    locationMapping[idx] = mapIdx++;
                }

                result.XValues = new String[zoneCount];

                // imax is the row count and equals the number of distinct indices collected above.
                Int32 imax = locationMapping.Count;
                result.ObjectKeys = new Int32[imax];
                result.ObjectNames = new String[imax];
                foreach (KeyValuePair<Int32, Int32> pair in locationMapping) {
                    // Negative keys are additional locations: ~key turns -1 into slot 0 and -2
                    // into slot 1 of _additionalLocations, and the negative key is reported as it
                    // is. Layer locations report the layer's object key and the value of the name
                    // column.
                    if (pair.Key < 0) {
                        result.ObjectKeys[pair.Value] = pair.Key;
                        result.ObjectNames[pair.Value] = _additionalLocations[~pair.Key].Name;
                    } else {
                        result.ObjectKeys[pair.Value] = _locationLayer.UnsortedIndexToKey_Impl(pair.Key);
                        result.ObjectNames[pair.Value] = _locationNameColumn[pair.Key].ToString();
                    }
                }

                result.Potential = new Double[imax][];
                result.TotalPotential = new Double[imax][];
                for (Int32 i = 0; i < imax; i++) {
                    result.Potential[i] = new Double[zoneCount];
                    result.TotalPotential[i] = new Double[zoneCount];
                }

                Double[] upperDistances = new Double[zoneCount];
                for (Int32 i = 0; i < zoneCount; i++) {
                    // Zones split the range from 0 to _maximumDistance into equal bands, each
                    // identified by its upper bound. With a maximum of 20 and 4 zones, the bounds
                    // are 5, 10, 15 and 20, each labelled with one decimal and the unit text.
                    upperDistances[i] = (i + 1) * _maximumDistance / zoneCount;
                    result.XValues[i] = upperDistances[i].ToString("N1") + " " + _distanceUnitText;
                }

                // Progress counts every tree entry, including the entries that the focus filter
                // below skips.
                Shared.Progress prog = outerProgress == null ? new Shared.Progress("Progress_ComputePotential", 0, allocationPercentage.Count) : outerProgress.CreateChild("Progress_ComputePotential", 0, allocationPercentage.Count);
                Interfaces.EventProgressParam epp = ((Interfaces.IProgress)_locationLayer.Project.Backend).CreateProgress(prog);
                epp.FireStart();
                try {
                    Int32 progIdx = 0;
                    allocationPercentage.ForEach((KeyValuePair<LocationEdgePair, Double> allocationPercentageAtOf) => {
                        epp.FireStep(progIdx++);
                        if (epp.Cancelled) { throw new Shared.TransactionCancelledException(); }

                        LocationEdgePair key = allocationPercentageAtOf.Key;
                        // The binary search relies on FocusedUnsortedIndices being sorted, which
                        // its getter does before caching.
                        if (FocusedUnsortedIndices == null || Array.BinarySearch<Int32>(FocusedUnsortedIndices, key.LocationId) >= 0) {

                            Double percentage = allocationPercentageAtOf.Value;
                            if (locationMapping.ContainsKey(key.LocationId)) {

                                Int32 idx = locationMapping[key.LocationId];
                                Double distance = GetDistance(key.EdgeId, key.LocationId);
                                Double potential = GetMainPotentialOnEdge(key.EdgeId);
                                Int32 dc = 0;
                                // Linear scan for the first zone whose upper bound is not below
                                // the distance. With bounds 5, 10, 15 and 20, a distance of 12
                                // lands in zone 2, while a distance of 25 leaves dc equal to
                                // zoneCount and the entry is dropped.
                                while (dc < zoneCount && distance > upperDistances[dc]) { dc++; }
                                if (dc < zoneCount) {
                                    result.TotalPotential[idx][dc] += potential;
                                    result.Potential[idx][dc] += potential * percentage;
                                }
                            }
                        }
                        return true;
                    });
                } finally {
                    epp.FireReset();
                }
                return result;
            } catch {
                _locationLayer.RollbackTransaction();
                throw;
            } finally {
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Builds the distance-zone chart for the reallocation case. Rows are the locations that
        /// appear on either side of a reallocation flow, and shares are always taken from the
        /// what-if percentage tree.
        /// </summary>
        public Interfaces.HuffReportData GetReallocationChartData(Int32 zoneCount, Shared.Progress outerProgress) {
            Transaction ta = _locationLayer.StartAndGetTransaction();
            try {
                Interfaces.HuffReportData result = new Interfaces.HuffReportData();
                _locationLayer.ReadLock(ta);

                // Rows are derived from the flow keys, so the flows must be computed before the
                // mapping is built.
                CalcReallocationFlows(outerProgress, ta);

                Dictionary<Int32, Int32> locationMapping = new Dictionary<Int32, Int32>();
                Int32 mapIdx = 0;
                // Each flow key is a pair of locations. Both ends get a row the first time they
                // appear, and an end equal to Int32.MinValue never gets a row.
                foreach (Shared.PairOf<Int32> key in _reallocationFlows.Keys) {
                    if (!locationMapping.ContainsKey(key[0]) && key[0] != Int32.MinValue) { locationMapping[key[0]] = mapIdx++; }
                    if (!locationMapping.ContainsKey(key[1]) && key[1] != Int32.MinValue) { locationMapping[key[1]] = mapIdx++; }
                }

                result.XValues = new String[zoneCount];

                Int32 imax = locationMapping.Count;
                result.ObjectNames = new String[imax];
                result.ObjectKeys = new Int32[imax];
                foreach (KeyValuePair<Int32, Int32> pair in locationMapping) {
                    if (pair.Key == Int32.MinValue) {
                        result.ObjectKeys[pair.Value] = Int32.MinValue;
                        result.ObjectNames[pair.Value] = null;
                    } else if (pair.Key < 0) {
                        result.ObjectKeys[pair.Value] = pair.Key;
                        result.ObjectNames[pair.Value] = _additionalLocations[~pair.Key].Name;
                    } else {
                        result.ObjectKeys[pair.Value] = _locationLayer.UnsortedIndexToKey_Impl(pair.Key);
                        result.ObjectNames[pair.Value] = _locationNameColumn[pair.Key].ToString();
                    }
                }

                result.Potential = new Double[imax][];
                result.TotalPotential = new Double[imax][];
                for (Int32 i = 0; i < imax; i++) {
                    result.Potential[i] = new Double[zoneCount];
                    result.TotalPotential[i] = new Double[zoneCount];
                }

                Double[] upperDistances = new Double[zoneCount];
                for (Int32 i = 0; i < zoneCount; i++) {
                    upperDistances[i] = (i + 1) * _maximumDistance / zoneCount;
                    result.XValues[i] = upperDistances[i].ToString("N1") + " " + _distanceUnitText;
                }

                // Only the what-if tree is read here, so the progress is sized by its count.
                Shared.Progress prog = outerProgress == null ? new Shared.Progress("Progress_ComputePotential", 0, _allocationPercentageWhatIf.Count) : outerProgress.CreateChild("Progress_ComputePotential", 0, _allocationPercentageWhatIf.Count);
                Interfaces.EventProgressParam epp = ((Interfaces.IProgress)_locationLayer.Project.Backend).CreateProgress(prog);
                epp.FireStart();
                try {
                    Int32 progIdx = 0;
                    _allocationPercentageWhatIf.ForEach((KeyValuePair<LocationEdgePair, Double> allocationPercentageAtOf) => {
                        epp.FireStep(progIdx++);
                        if (epp.Cancelled) { throw new Shared.TransactionCancelledException(); }

                        LocationEdgePair key = allocationPercentageAtOf.Key;
                        Double percentage = allocationPercentageAtOf.Value;
                        if (locationMapping.ContainsKey(key.LocationId)) {

                            Int32 idx = locationMapping[key.LocationId];
                            Double distance = GetDistance(key.EdgeId, key.LocationId);
                            Double potential = GetMainPotentialOnEdge(key.EdgeId);
                            Int32 dc = 0;
                            // Uses the same zone search as the regular chart; entries beyond the
                            // last bound add nothing.
                            while (dc < zoneCount && distance > upperDistances[dc]) { dc++; }
                            if (dc < zoneCount) {
                                result.Potential[idx][dc] += potential * percentage;
                                result.TotalPotential[idx][dc] += potential;
                            }
                        }
                        return true;
                    });
                } finally {
                    epp.FireReset();
                }
                return result;
            } catch {
                _locationLayer.RollbackTransaction();
                throw;
            } finally {
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Builds a per-column table for the reallocation case. Rows are the flow participants, as
        /// in the chart, and each column of _allPotentialColumns receives, per location, the summed
        /// value on every allocated edge, both whole and weighted by the share. The scenario flag
        /// only selects which percentage tree is read.
        /// </summary>
        public Interfaces.HuffReportData GetReallocationTableData(Boolean useWhatIfScenario, Shared.Progress outerProgress) {
            Transaction ta = _locationLayer.StartAndGetTransaction();
            try {
                Interfaces.HuffReportData result = new Interfaces.HuffReportData();
                _locationLayer.ReadLock(ta);

                CalcReallocationFlows(outerProgress, ta);

                LowLevelBackend.CachedBTree<LocationEdgePair, double> allocationPercentage = useWhatIfScenario ? _allocationPercentageWhatIf : _allocationPercentageIs;

                Dictionary<Int32, Int32> locationMapping = new Dictionary<Int32, Int32>();
                Int32 mapIdx = 0;
                foreach (Shared.PairOf<Int32> key in _reallocationFlows.Keys) {
                    if (!locationMapping.ContainsKey(key[0]) && key[0] != Int32.MinValue) { locationMapping[key[0]] = mapIdx++; }
                    if (!locationMapping.ContainsKey(key[1]) && key[1] != Int32.MinValue) { locationMapping[key[1]] = mapIdx++; }
                }

                // Column labels are the potential column names. A null column leaves a null label
                // and contributes a zero value below.
                result.XValues = new String[_allPotentialColumns.Length];
                for (Int32 i = 0; i < result.XValues.Length; i++) {
                    if (_allPotentialColumns[i] != null) {
                        result.XValues[i] = _allPotentialColumns[i].Name;
                    }
                }

                Int32 imax = locationMapping.Count;
                result.ObjectKeys = new Int32[imax];
                result.ObjectNames = new String[imax];
                foreach (KeyValuePair<Int32, Int32> pair in locationMapping) {
                    if (pair.Key < 0) {
                        result.ObjectKeys[pair.Value] = pair.Key;
                        result.ObjectNames[pair.Value] = _additionalLocations[~pair.Key].Name;
                    } else {
                        result.ObjectKeys[pair.Value] = _locationLayer.UnsortedIndexToKey_Impl(pair.Key);
                        result.ObjectNames[pair.Value] = _locationNameColumn[pair.Key].ToString();
                    }
                }

                result.Potential = new Double[imax][];
                result.TotalPotential = new Double[imax][];
                for (Int32 i = 0; i < imax; i++) {
                    result.Potential[i] = new Double[_allPotentialColumns.Length];
                    result.TotalPotential[i] = new Double[_allPotentialColumns.Length];
                }

                // One scratch buffer is reused for every tree entry, and each slot is reset to 0
                // before it is filled.
                Double[] values = new Double[_allPotentialColumns.Length];

                Shared.Progress prog = outerProgress == null ? new Shared.Progress("Progress_ComputePotential", 0, allocationPercentage.Count) : outerProgress.CreateChild("Progress_ComputePotential", 0, allocationPercentage.Count);
                Interfaces.EventProgressParam epp = ((Interfaces.IProgress)_locationLayer.Project.Backend).CreateProgress(prog);
                epp.FireStart();
                try {
                    Int32 progIdx = 0;
                    allocationPercentage.ForEach((KeyValuePair<LocationEdgePair, Double> allocationPercentageAtOf) => {
                        epp.FireStep(progIdx++);
                        if (epp.Cancelled) { throw new Shared.TransactionCancelledException(); }

                        LocationEdgePair key = allocationPercentageAtOf.Key;
                        Double percentage = allocationPercentageAtOf.Value;
                        if (locationMapping.ContainsKey(key.LocationId)) {

                            Int32 idx = locationMapping[key.LocationId];
                            Double distance = GetDistance(key.EdgeId, key.LocationId);
                            Double potential = GetMainPotentialOnEdge(key.EdgeId);
                            for (Int32 c = 0; c < _allPotentialColumns.Length; c++) {
                                values[c] = 0;
                                if (_allPotentialColumns[c] != null) {
                                    // Polygon values are divided among the streets each polygon is
                                    // assigned to, while point values are added in full.
                                    if (_polygonStreetCount != null) {
                                        // the potential is given for polygons, so we need to project the polygon onto its
                                        // associated street
                                        Double polyValue = 0;
                                        // A polygon assigned to several streets is visited once
                                        // per street edge, so its full value is spread over those
                                        // edges rather than counted repeatedly.
                                        foreach (Int32 potObjID in GetPolygonsOn(key.EdgeId)) {
                                            Double value = Math.Max(0, _allPotentialColumns[c].GetValueAsDouble(potObjID));
                                            // Missing values marked with xNoDouble are skipped so
                                            // they do not add to the sum.
                                            // A polygon's value is shared among the streets it is
                                            // assigned to, e.g. 300 over 3 streets puts 100 on each.
                                            if (value != xNoDouble) { polyValue += value / _polygonStreetCount[potObjID]; }
                                        }
                                        values[c] = polyValue;
                                    } else {
                                        // potential is given for a point layer, so we use the point's value
                                        foreach (Int32 potObjID in GetPotentialIdsOn(key.EdgeId)) {
                                            Double value = Math.Max(0, _allPotentialColumns[c].GetValueAsDouble(potObjID));
                                            if (value != xNoDouble) { values[c] += value; }
                                        }
                                    }
                                }
                                // The weighted and total sums use the same per-column value. For
                                // example, a value of 300 with a share of 0.4 adds 120 to
                                // Potential and 300 to TotalPotential.
                                result.Potential[idx][c] += values[c] * percentage;
                                result.TotalPotential[idx][c] += values[c];
                            }
                        }
                        return true;
                    });
                } finally {
                    epp.FireReset();
                }
                return result;
            } catch {
                _locationLayer.RollbackTransaction();
                throw;
            } finally {
                _locationLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Reacts only to post-events. A column change on the location layer clears only the
        /// attractivity or name column reference, and only when that column's id is among the
        /// changed ones; any other location-layer event drops every cache. Attractivity column
        /// events drop the allocation results and the flows. Potential-layer column changes clear
        /// the potential column reference when it is affected, and other potential-layer events and
        /// potential column events drop only the flows.
        /// </summary>
        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, Boolean postEvent, Object[] args) {
            if (postEvent) {

                if (sender == _locationLayer) {
                    if (type == EventHub.EventType.ColumnsChanged) {
                        if (args != null) {
                            // For column events, args holds column ids, and each id is compared
                            // against the columns this object holds.
                            foreach (Int32 arg in args) {
                                if ((_locationAttractivityColumn != null) && (arg == _locationAttractivityColumn.ColumnID)) {
                                    LocationAttractivityColumn = null;
                                } else if ((_locationNameColumn != null) && (arg == _locationNameColumn.ColumnID)) {
                                    LocationNameColumn = null;
                                }
                            }
                        }
                    } else {
                        Uncache();
                    }
                } else if (sender == _locationAttractivityColumn) {
                    UncacheAllocation();
                } else if (sender == _potentialLayer) {
                    if (type == EventHub.EventType.ColumnsChanged) {
                        if (args != null) {
                            foreach (Int32 arg in args) {
                                if ((_potentialColumn != null) && (arg == _potentialColumn.ColumnID)) {
                                    PotentialColumn = null;
                                }
                            }
                        }
                    } else {
                        UncacheFlows();
                    }
                } else if (sender == _potentialColumn) {
                    UncacheFlows();
                }
            }
        }

        /// <summary>
        /// Disposes the routed-distance cache and clears the routing-completeness and snap caches,
        /// then continues into the allocation uncache. A location change therefore invalidates
        /// everything built on top of routes.
        /// </summary>
        private void Uncache() {
            if (_routedDistances != null) {
                _routedDistances.Dispose();
                _routedDistances = null;
            }
            // With this map empty, every completeness property reports false as soon as a live
            // location needs checking, so the next request routes again.
            _routingCompleteFor.Clear();
            _locationSnaps.Clear();
            _locationSnapSites.Clear();
            UncacheAllocation();
        }

        /// <summary>
        /// Disposes both percentage trees and both coverage results and clears both validity flags,
        /// so the next request recomputes the percentages. It ends by clearing the reallocation
        /// flows as well.
        /// </summary>
        private void UncacheAllocation() {
            if (_allocationPercentageIs != null) {
                _allocationPercentageIs.Dispose();
                _allocationPercentageIs = null;
            }
            if (_allocationPercentageWhatIf != null) {
                _allocationPercentageWhatIf.Dispose();
                _allocationPercentageWhatIf = null;
            }
            _allocationValidForIs = false;
            _allocationValidForWhatIf = false;
            if (_coverageIs != null) {
                _coverageIs.Dispose();
                _coverageIs = null;
            }
            if (_coverageWhatIf != null) {
                _coverageWhatIf.Dispose();
                _coverageWhatIf = null;
            }
            UncacheFlows();
        }

        /// <summary>
        /// Resets all reallocation state, including the polygon-street counts and mapping, and sets
        /// the RCI layer key back to -1. Only the temporary RCI object is disposed; the other
        /// members are released by dropping their references.
        /// </summary>
        private void UncacheFlows() {
            _reallocationFlows = null;
            _unallocatedLocation = Point.Empty;
            _polygonStreetCount = null;
            _streetPolygonMapping = null;
            _delta = null;
            _rci = null;
            _rciLayerKey = -1;
            if (_tempRCI != null) {
                _tempRCI.Dispose();
                _tempRCI = null;
            }
        }

        /// <summary>
        /// Subscribes HandleEvents to the senders and event types that it distinguishes: object,
        /// geometry, centroid and column events of both layers, and data and type events of both
        /// columns. Members that are null are skipped.
        /// </summary>
        private void RegisterEvents() {
            if (_locationLayer != null) {
                EventHub.Register(HandleEvents, _locationLayer, EventHub.EventType.ObjectsChanged);
                EventHub.Register(HandleEvents, _locationLayer, EventHub.EventType.GeometryChanged);
                EventHub.Register(HandleEvents, _locationLayer, EventHub.EventType.CentroidChanged);
                EventHub.Register(HandleEvents, _locationLayer, EventHub.EventType.ColumnsChanged);
            }
            if (_locationAttractivityColumn != null) {
                EventHub.Register(HandleEvents, _locationAttractivityColumn, EventHub.EventType.DataChanged);
                EventHub.Register(HandleEvents, _locationAttractivityColumn, EventHub.EventType.TypeChanged);
            }
            if (_potentialLayer != null) {
                EventHub.Register(HandleEvents, _potentialLayer, EventHub.EventType.ObjectsChanged);
                EventHub.Register(HandleEvents, _potentialLayer, EventHub.EventType.GeometryChanged);
                EventHub.Register(HandleEvents, _potentialLayer, EventHub.EventType.CentroidChanged);
                EventHub.Register(HandleEvents, _potentialLayer, EventHub.EventType.ColumnsChanged);
            }
            if (_potentialColumn != null) {
                EventHub.Register(HandleEvents, _potentialColumn, EventHub.EventType.DataChanged);
                EventHub.Register(HandleEvents, _potentialColumn, EventHub.EventType.TypeChanged);
            }
        }

        /// <summary>
        /// Removes every subscription registered for this instance in one call, whatever the
        /// sender.
        /// </summary>
        private void DeregisterEvents() {
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// Lazily converts the focused sorted indices into sorted unsorted indices under a read
        /// lock and caches the result, returning null when no focused indices are set. Negative
        /// entries are kept as additional locations, and layer indices that map to a negative
        /// unsorted index are dropped.
        /// </summary>
        private Int32[] FocusedUnsortedIndices {
            get {
                if (_focusedSortedIndices != null) {
                    // Recomputes only when the cache is null and at least one focused index
                    // exists; an empty focus array returns whatever the cache currently holds.
                    if (_focusedUnsortedIndices == null && _focusedSortedIndices.Length > 0) {
                        Transaction ta = _locationLayer.StartAndGetTransaction();
                        try {
                            _locationLayer.ReadLock(ta);
                            List<Int32> focusedUnsortedIndices = new List<Int32>();
                            foreach (Int32 focusedSortedIndex in _focusedSortedIndices) {
                                if (focusedSortedIndex < 0) {
                                    focusedUnsortedIndices.Add(focusedSortedIndex);
                                } else {
                                    Int32 focusedUnsortedIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(focusedSortedIndex);
                                    if (focusedUnsortedIndex >= 0) { focusedUnsortedIndices.Add(focusedUnsortedIndex); }
                                }
                            }
                            // Sorting puts additional locations, which are negative, first and
                            // lets callers use binary search.
                            focusedUnsortedIndices.Sort();
                            _focusedUnsortedIndices = focusedUnsortedIndices.ToArray();
                        } finally {
                            _locationLayer.CommitTransaction();
                        }
                    }
                    return _focusedUnsortedIndices;
                }
                return null;
            }
        }

        /// <summary>
        /// Follows the same lazy pattern as FocusedUnsortedIndices but yields layer object keys
        /// looked up from the sorted index. Negative entries pass through, and negative keys are
        /// dropped before sorting.
        /// </summary>
        private Int32[] FocusedKeys {
            get {
                if (_focusedSortedIndices != null) {
                    if (_focusedKeys == null && _focusedSortedIndices.Length > 0) {
                        Transaction ta = _locationLayer.StartAndGetTransaction();
                        try {
                            _locationLayer.ReadLock(ta);
                            List<Int32> focusedKeys = new List<Int32>();
                            foreach (Int32 focusedSortedIndex in _focusedSortedIndices) {
                                if (focusedSortedIndex < 0) {
                                    focusedKeys.Add(focusedSortedIndex);
                                } else {
                                    Int32 focusedKey = _locationLayer.GetObjectKey(focusedSortedIndex);
                                    if (focusedKey >= 0) { focusedKeys.Add(focusedKey); }
                                }
                            }
                            focusedKeys.Sort();
                            _focusedKeys = focusedKeys.ToArray();
                        } finally {
                            _locationLayer.CommitTransaction();
                        }
                    }
                    return _focusedKeys;
                }
                return null;
            }
        }

        /// <summary>
        /// True when every focused layer location has routing results; additional locations are
        /// ignored in the existing scenario. With InOut the stored flag must also be true, while
        /// other methods only need the entry to exist. Without a focus, the check falls back to the
        /// full check.
        /// </summary>
        private Boolean RoutingCompleteForIs_Focused {
            get {
                if (FocusedUnsortedIndices == null) { return RoutingCompleteForIs_Complete; }
                foreach (Int32 unsortedIndex in FocusedUnsortedIndices) {
                    if (unsortedIndex >= 0) {
                        if (!_routingCompleteFor.ContainsKey(unsortedIndex)) { return false; }
                        if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[unsortedIndex]) { return false; }
                    }
                }
                return true;
            }
        }

        private Boolean RoutingCompleteForWhatIf_Focused {
            get {
                if (FocusedUnsortedIndices == null) { return RoutingCompleteForWhatIf_Complete; }
                foreach (Int32 unsortedIndex in FocusedUnsortedIndices) {
                    // Lets additional locations through unconditionally, and lets layer locations
                    // through only when their sorted index is not in the removed list, because
                    // removed locations need no routing in the what-if case.
                    if (_removedLocationIndices == null || unsortedIndex < 0 || Array.IndexOf<Int32>(_removedLocationIndices, _locationLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex)) < 0) {
                        if (!_routingCompleteFor.ContainsKey(unsortedIndex)) { return false; }
                        if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[unsortedIndex]) { return false; }
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// Walks every physical slot of the location layer and skips deleted or grouped objects, so
        /// only live locations must have routing results.
        /// </summary>
        private Boolean RoutingCompleteForIs_Complete {
            get {
                for (Int32 unsortedIndex = 0; unsortedIndex < _locationLayer.PhysicalObjectCount_Impl; unsortedIndex++) {
                    if (!_locationLayer.IsDeletedOrGrouped_Impl(unsortedIndex)) {
                        if (!_routingCompleteFor.ContainsKey(unsortedIndex)) { return false; }
                        if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[unsortedIndex]) { return false; }
                    }
                }
                return true;
            }
        }

        private Boolean RoutingCompleteForWhatIf_Complete {
            get {
                for (Int32 unsortedIndex = 0; unsortedIndex < _locationLayer.PhysicalObjectCount_Impl; unsortedIndex++) {
                    if (!_locationLayer.IsDeletedOrGrouped_Impl(unsortedIndex)) {
                        if (_removedLocationIndices != null) {
                            Int32 removedSortedIndex = _locationLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                            // _removedLocationIndices holds sorted indices, so each unsorted slot
                            // is converted before the lookup.
                            if (Array.IndexOf<Int32>(_removedLocationIndices, removedSortedIndex) >= 0) {
                                continue;
                            }
                        }
                        if (!_routingCompleteFor.ContainsKey(unsortedIndex)) { return false; }
                        if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[unsortedIndex]) { return false; }
                    }
                }
                // Additional location i is stored in _routingCompleteFor under ~i; for example,
                // location 0 is stored under -1 and location 2 under -3.
                if (_additionalLocations != null) {
                    for (Int32 newIndex = 0; newIndex < _additionalLocations.Length; newIndex++) {
                        if (!_routingCompleteFor.ContainsKey(~newIndex)) { return false; }
                        if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[~newIndex]) { return false; }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Checks routing only for the locations that differ between the scenarios: removed
        /// locations that are still live in the layer, and all additional locations.
        /// </summary>
        private Boolean RoutingCompleteForReallocation {
            get {
                if (_removedLocationIndices != null) {
                    foreach (Int32 removedSortedIndex in _removedLocationIndices) {
                        Int32 unsortedIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(removedSortedIndex);
                        // A removed index that no longer maps to a live object is skipped rather
                        // than reported as missing.
                        if (unsortedIndex >= 0 && !_locationLayer.IsDeletedOrGrouped_Impl(unsortedIndex)) {
                            if (!_routingCompleteFor.ContainsKey(unsortedIndex)) { return false; }
                            if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[unsortedIndex]) { return false; }
                        }
                    }
                }
                if (_additionalLocations != null) {
                    for (Int32 newIndex = 0; newIndex < _additionalLocations.Length; newIndex++) {
                        if (!_routingCompleteFor.ContainsKey(~newIndex)) { return false; }
                        if (_calculationMethod == Shared.Huff.CalculationMethods.InOut && !_routingCompleteFor[~newIndex]) { return false; }
                    }
                }
                return true;
            }
        }
    }
}
