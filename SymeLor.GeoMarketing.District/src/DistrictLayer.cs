/*
 * Keeps the settings for assigning the member objects of a layer to owner objects: a member column
 * holding each member's owner key, a distance graph, weighted objective columns, per-owner weights
 * and an optional assignment of members to structuring polygons. The statistics and value methods
 * walk the member layer's physical indexes, skip deleted or grouped objects, add objective values
 * per owner and then split column totals over the owners to get targets. The Generate methods open
 * a named transaction under a write lock, connect the distance graph, build an OptimizationData
 * from this object, add newly named owners, build a start solution and targets, optimize and
 * commit inside a multi-aggregation that is finished in a finally block. Most public methods pair
 * StartAndGetTransaction with a lock and end the transaction in their catch and finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces.District;

namespace SymeLor.GeoMarketing.District
{
    partial class DistrictLayer : IDistrictLayer
    {
        const float MST_TO_ROUNDTRIP_FACTOR = 1.3f;

        /// <summary>
        /// Owner or alternative owner column of _layer; GetOwnerKey reads a member's owner key from
        /// it by unsorted index, and CalcDistrictStats counts a negative key as unassigned.
        /// </summary>
        Column _memberColumn;
        Layer _layer;
        /// <summary>
        /// Graph over the member layer; Generate calls ConnectComponents on it before optimizing,
        /// and EstimateDiameter on it gives the structuring regions diameter.
        /// </summary>
        DistanceGraph _distanceGraph;

        /// <summary>
        /// The position in this list is the objective column index used by GetValue, LoadValues,
        /// GetObjectiveColumnWeight and the second dimension of every value array filled here.
        /// </summary>
        List<ObjectiveColumn> _objectiveColumns;
        /// <summary>
        /// Null until SetStructuringRegionObjectiveWeight runs; then one entry per physical member
        /// index, holding the unsorted index of the structure polygon that contains the member's
        /// centroid, or -1.
        /// </summary>
        List<int> _structuringRegionAssignment;
        double _structuringRegionsWeight;
        /// <summary>
        /// A negative value means not yet estimated; it is computed from the distance graph on the
        /// first call that needs it and reused afterwards.
        /// </summary>
        double _structuringRegionsDiameter;

        /// <summary>
        /// Only weights above zero and other than 1 are stored; a key that is absent counts as
        /// weight 1 in GetOwnerWeight.
        /// </summary>
        Dictionary<int, double> _specialOwnerWeights;

        DistrictOptimizeFeedback _optimizeFeedback;
        DistrictOptimizeComplete _optimizeComplete;

        #region Construction

        /// <summary>
        /// Uses the layer's owner column as member column; the four-argument constructor rejects a
        /// column that is neither owner nor alternative owner column.
        /// </summary>
        public DistrictLayer(Layer layer)
            : this (layer.OwnerColumn as Column)
        { }

        /// <summary>
        /// Builds a new distance graph for the column's layer with DistanceGraphCreate.Auto.
        /// </summary>
        public DistrictLayer(Column memberColumn)
            : this(memberColumn, new DistanceGraph(memberColumn.Layer, DistanceGraphCreate.Auto))
        { }

        /// <summary>
        /// Takes the member column from the owner column of the graph's own layer, so graph and
        /// member layer match.
        /// </summary>
        public DistrictLayer(DistanceGraph dg)
            : this(dg.Layer.OwnerColumn as Column, dg)
        { }

        bool _endOptimization = true;
        /// <summary>
        /// "#" in this pattern is replaced by a running number in CreateNewOwnerName, so the
        /// default pattern yields names such as "1", "2" and "3".
        /// </summary>
        string _ownerNamePattern = "#";
        double _tolerance = 10d;

        public DistrictLayer(Column memberColumn, DistanceGraph dg)
        {
            // Owner keys are read through this column, so only owner or alternative owner columns
            // are accepted.
            if (!memberColumn.IsOwnerColumn && !memberColumn.IsAlternativeOwnerColumn)
                throw new ArgumentException();

            _memberColumn = memberColumn;
            _layer = memberColumn.Layer;
            _distanceGraph = dg;
            _structuringRegionAssignment = null;
            _objectiveColumns = new List<ObjectiveColumn>();
            _structuringRegionsDiameter = -1;
            _specialOwnerWeights = new Dictionary<int, double>();
        }

        #endregion

        #region Properties

        public ILayer BaseLayer
        {
            get
            { return _layer; }
        }

        public IColumn BaseColumn
        {
            get
            { return _memberColumn; }
        }

        #endregion

        #region Calculation

        internal int ObjectiveColumnCount
        {
            get
            { return _objectiveColumns.Count; }
        }

        internal double GetObjectiveColumnWeight(int index)
        {
            return _objectiveColumns[index].Weight;
        }

        /// <summary>
        /// Null and DBNull both count as 0. The boxed value is unboxed as decimal before it is
        /// converted, because a boxed decimal cannot be unboxed straight to double.
        /// </summary>
        internal double GetValue(int unsortedMemberIndex, int objectiveColumnIndex)
        {
            object v = _objectiveColumns[objectiveColumnIndex].Column.GetValueAsDecimal(unsortedMemberIndex);
            if (v == null || Convert.IsDBNull(v))
                return 0.0;
            else
                return (double)(decimal)v;
        }

        /// <summary>
        /// Counts members, area and objective sums per owner and for unassigned members, and gives
        /// each owner an even share of the assigned total as target. With no owner layer the owner
        /// count is 0, the per-owner arrays are empty and the target loop runs zero times, so
        /// nothing is divided by zero.
        /// </summary>
        public DistrictStats CalcDistrictStats(GeoLengthUnit lengthUnit)
        {
            Transaction ta = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(ta);

                DistrictStats ds = new DistrictStats();

                if (_memberColumn.OwnerLayer == null)
                    ds.OwnerCount = 0;
                else
                    ds.OwnerCount = _memberColumn.OwnerLayer.ObjectCount;

                ds.MemberCountInOwners = new int[ds.OwnerCount];

                ds.OwnerValues = new decimal[ds.OwnerCount, ObjectiveColumnCount];
                ds.TargetValues = new decimal[ds.OwnerCount, ObjectiveColumnCount];

                ds.TotalMemberCount = _layer.ObjectCount;

                ds.TotalValues = new decimal[ObjectiveColumnCount];
                ds.UnassignedValues = new decimal[ObjectiveColumnCount];
                ds.AreaInOwners = new double[ds.OwnerCount];

                Progress prog = new Progress("Progress_DistrictCalcStats",
                    0, _layer.PhysicalObjectCount_Impl, 0, true);
                var evtPrg = _layer.Project.Backend.CreateProgress(prog);

                // The factor converts one meter to the chosen unit and is squared because it
                // scales areas; for kilometers 0.001 becomes 0.000001, so 2,500,000 m² becomes 2.5
                // km².
                double fUnitConv = UnitConverter.Convert(GeoLengthUnit.Meter, lengthUnit, 1d);
                fUnitConv *= fUnitConv;

                evtPrg.FireStart();
                try
                {
                    // Walks physical indexes so that GetOwnerKey and the unsorted area and value
                    // getters can be used directly; cancelling through the progress throws
                    // TransactionCancelledException.
                    for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    {
                        if (!_layer.IsDeletedOrGrouped_Impl(i))
                        {
                            evtPrg.FireStep(i);
                            if (evtPrg.Cancelled)
                                throw new TransactionCancelledException();

                            int ownerKey = _memberColumn.GetOwnerKey(i);
                            double objArea = _layer.GetGeoArea_Unsorted_Impl(i) * fUnitConv;

                            if (ownerKey < 0)
                            {
                                ds.UnassignedArea += objArea;
                                ds.UnassignedMemberCount++;
                                for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                                    ds.UnassignedValues[ovi] += _objectiveColumns[ovi].Column.GetValueAsDecimal(i);
                            }
                            else
                            {
                                // The owner key is turned into the owner's sorted index, which is
                                // the row index of every per-owner array in DistrictStats.
                                int ownerIndex = _memberColumn.OwnerLayer.GetSortedObjectIndex(ownerKey);
                                ds.AreaInOwners[ownerIndex] += objArea;
                                ds.MemberCountInOwners[ownerIndex]++;
                                for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                                    ds.OwnerValues[ownerIndex, ovi] += _objectiveColumns[ovi].Column.GetValueAsDecimal(i);
                            }
                        }
                    }

                    // The progress is stepped at its maximum here only to give the user a chance
                    // to cancel between column passes.
                    for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                    {
                        evtPrg.FireStep(_layer.PhysicalObjectCount_Impl);
                        if (evtPrg.Cancelled)
                            throw new TransactionCancelledException();

                        for (int oi = 0; oi < ds.OwnerCount; ++oi)
                            ds.TotalValues[ovi] += ds.OwnerValues[oi, ovi];
                        // Targets come from the assigned total only and ignore owner weights; for
                        // example 90 split over 3 owners gives 30 each. The unassigned values are
                        // added to TotalValues only after this step.
                        for (int oi = 0; oi < ds.OwnerCount; ++oi)
                            ds.TargetValues[oi, ovi] = ds.TotalValues[ovi] / (decimal)ds.OwnerCount;

                        ds.TotalValues[ovi] += ds.UnassignedValues[ovi];
                    }

                    // TotalArea starts with the unassigned area and adds each owner's area, and
                    // CountComponents is called once per owner key in sorted owner order.
                    ds.ComponentCounts = new int[ds.OwnerCount];
                    ds.TotalArea = ds.UnassignedArea;
                    for (int i = 0; i < ds.OwnerCount; ++i)
                    {
                        evtPrg.FireStep(_layer.PhysicalObjectCount_Impl);
                        if (evtPrg.Cancelled)
                            throw new TransactionCancelledException();

                        ds.ComponentCounts[i] = CountComponents(_memberColumn.OwnerLayer.GetObjectKey(i));
                        ds.TotalArea += ds.AreaInOwners[i];
                    }
                }
                finally
                {
                    // Resetting in finally clears the progress display on cancellation and on
                    // errors as well.
                    evtPrg.FireReset();
                }

                return ds;
            }
            catch
            {
                _layer.CommitTransaction();
                throw;
            }
            finally
            {
                _layer.RollbackTransaction();
            }
        }

        /// <summary>
        /// Both arrays are indexed by sorted owner index and objective column index and are zeroed
        /// over the dimensions of ownerValue first. A member whose owner index is negative adds
        /// only to the column total, so targets include unassigned values: a total of 100 over
        /// owners weighted 1, 1 and 2 gives a total weight of 4 and targets 25, 25 and 50.
        /// </summary>
        public void FillInValues(double[,] ownerValue, double[,] ownerTarget)
        {
            Transaction ta = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(ta);

                for (int oi = 0; oi < ownerValue.GetLength(0); ++oi)
                    for (int oci = 0; oci < ownerValue.GetLength(1); ++oci)
                    {
                        ownerValue[oi, oci] = 0;
                        ownerTarget[oi, oci] = 0;
                    }                
                
                double[] objectiveColSum = new double[_objectiveColumns.Count];
                Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;

                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                {
                    if (!_layer.IsDeletedOrGrouped_Impl(i))
                    {
                        int ownerKey = _memberColumn.GetOwnerKey(i);
                        // The result is checked below: a negative index skips the per-owner sum,
                        // while the value still counts towards the column total.
                        int ownerIndex = ownerLayer.GetSortedObjectIndex(ownerKey);
                        for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                        {
                            double v = (double)_objectiveColumns[ovi].Column.GetValueAsDecimal(i);
                            objectiveColSum[ovi] += v;
                            if (ownerIndex >= 0)
                                ownerValue[ownerIndex, ovi] += v;
                        }
                    }
                }

                // Owner weights are summed over logical owners so that the targets below add up to
                // the column total.
                double totalOwnerWeight = 0;
                for (int oi = 0; oi < ownerLayer.LogicalObjectCount_Impl; ++oi)
                {
                    int ownerKey = ownerLayer.GetObjectKey(oi);
                    totalOwnerWeight += GetOwnerWeight(ownerKey);
                }

                for (int oi = 0; oi < ownerLayer.LogicalObjectCount_Impl; ++oi)
                    for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                    {
                        int ownerKey = ownerLayer.GetObjectKey(oi);
                        ownerTarget[oi, ovi] = objectiveColSum[ovi] / totalOwnerWeight * GetOwnerWeight(ownerKey);
                    }
            }
            catch
            {
                _layer.CommitTransaction();
                throw;
            }
            finally
            {
                _layer.RollbackTransaction();
            }
        }

        /// <summary>
        /// Dictionary form keyed by owner key. Each live owner gets zeroed arrays first; an
        /// unassigned member is counted only if it is not aggregation-locked, and a locked
        /// unassigned member adds nothing, not even to the totals.
        /// </summary>
        internal void FillInValues(Dictionary<int,double[]> ownerValue, Dictionary<int,double[]> ownerTarget)
        {
            ownerValue.Clear();
            ownerTarget.Clear();

            double[] objectiveColSum = new double[_objectiveColumns.Count];
            Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
            for (int i = 0; i < ownerLayer.PhysicalObjectCount_Impl; ++i)
                if (!ownerLayer.IsDeletedOrGrouped_Impl(i))
                {
                    int ownerKey = ownerLayer.UnsortedIndexToKey_Impl(i);
                    ownerValue[ownerKey] = new double[_objectiveColumns.Count];
                    ownerTarget[ownerKey] = new double[_objectiveColumns.Count];
                }

            for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
            {
                if (!_layer.IsDeletedOrGrouped_Impl(i))
                {
                    int ownerKey = _memberColumn.GetOwnerKey(i);
                    if (ownerKey >= 0 || !_layer.IsObjectAggregationLocked_Unsorted_Impl(i))
                    {
                        // A key that is not among the live owners, such as a negative key, still
                        // gets arrays here; for a negative key they stay zero because only
                        // non-negative keys receive values.
                        if (!ownerValue.ContainsKey(ownerKey))
                        {
                            ownerValue[ownerKey] = new double[_objectiveColumns.Count];
                            ownerTarget[ownerKey] = new double[_objectiveColumns.Count];
                        }

                        for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                        {
                            double v = (double)_objectiveColumns[ovi].Column.GetValueAsDecimal(i);
                            objectiveColSum[ovi] += v;
                            if (ownerKey >= 0)
                                ownerValue[ownerKey][ovi] += v;
                        }
                    }
                }
            }

            // Same weighted split as the array version, taken over live owners only, so entries
            // added for other keys keep a target of zero.
            double totalOwnerWeight = 0;
            for (int i = 0; i < ownerLayer.PhysicalObjectCount_Impl; ++i)
            {
                if (!ownerLayer.IsDeletedOrGrouped_Impl(i))
                {
                    int ownerKey = ownerLayer.UnsortedIndexToKey_Impl(i);
                    totalOwnerWeight += GetOwnerWeight(ownerKey);
                }
            }

            for (int i = 0; i < ownerLayer.PhysicalObjectCount_Impl; ++i)
            {
                if (!ownerLayer.IsDeletedOrGrouped_Impl(i))
                {
                    int ownerKey = ownerLayer.UnsortedIndexToKey_Impl(i);
                    for (int ovi = 0; ovi < _objectiveColumns.Count; ++ovi)
                        ownerTarget[ownerKey][ovi] = objectiveColSum[ovi] / totalOwnerWeight * GetOwnerWeight(ownerKey);
                }
            }

        }

        void SetOwnerWeight(int ownerKey, double weight)
        {
            // Weights of 1 are the default and zero or negative weights are not allowed, so
            // neither is stored. Storing 1 removes an earlier special weight for the key.
            if (weight == 1)
                _specialOwnerWeights.Remove(ownerKey);
            if (weight <= 0 || weight == 1)
                return;
            _specialOwnerWeights[ownerKey] = weight;
        }

        /// <summary>
        /// A key without a stored weight gets the default weight 1.
        /// </summary>
        double GetOwnerWeight(int ownerKey)
        {
            if (_specialOwnerWeights.ContainsKey(ownerKey))
                return _specialOwnerWeights[ownerKey];

            return 1;
        }

        /// <summary>
        /// The array must hold at least one entry per objective column; values are written in
        /// objective column order for the given unsorted member index.
        /// </summary>
        internal void LoadValues(double[] array, int unsortedIndex)
        {
            for (int i = 0; i < _objectiveColumns.Count; ++i)
                array[i] = (double)_objectiveColumns[i].Column.GetValueAsDecimal(unsortedIndex);
        }

        #endregion

        #region Add/Remove Columns

        /// <summary>
        /// Returns the next free name built from the pattern and nextIndex, which is advanced past
        /// each tried number. knownNames maps a name to whether it is taken: a taken name is
        /// skipped, a known untaken one is claimed and returned, and a new one is marked taken and
        /// returned unless checkOwnerLayer is set and the ID column already holds it. Example:
        /// pattern "#", "1" taken and nextIndex 1 gives "2" and leaves nextIndex at 3.
        /// </summary>
        string CreateNewOwnerName(Dictionary<string, bool> knownNames, bool checkOwnerLayer, ref int nextIndex)
        {
            // Without an owner layer the pattern is filled with 1, and nextIndex and knownNames
            // stay unchanged.
            if (_memberColumn.OwnerLayer == null)
                return _ownerNamePattern.Replace("#", 1.ToString());

            Column idCol = (Column)_memberColumn.OwnerLayer.IDColumn;

            string sNewName;

            for (;;)
            {
                sNewName = _ownerNamePattern.Replace("#", nextIndex.ToString());
                ++nextIndex;

                // A name longer than the ID column's length cannot be stored, so the search stops
                // with an exception instead of looping on.
                if (sNewName.Length > idCol.Length)
                    throw new ArgumentException("Err_PatternTooLong");

                if (knownNames.ContainsKey(sNewName))
                {
                    if (knownNames[sNewName])
                        continue;

                    knownNames[sNewName] = true;
                    return sNewName;
                }
                else
                {
                    knownNames[sNewName] = true;

                    if (!checkOwnerLayer)
                        break;

                    // A name found in the owner layer stays marked as taken in knownNames, so
                    // later calls skip it without another lookup.
                    if (idCol.FindValue(sNewName) < 0)
                        break;
                }
            }

            return sNewName;
        }

        /// <summary>
        /// Returns baseName if it is free, otherwise the first free "baseName (n)" counting from 1,
        /// and marks the result as taken; with "North" and "North (1)" taken it returns "North
        /// (2)".
        /// </summary>
        string CreateNewOwnerName(string baseName, Dictionary<string, bool> knownNames)
        {
            if (!knownNames.ContainsKey(baseName) || !knownNames[baseName])
            {
                knownNames[baseName] = true;
                return baseName;
            }

            uint nr = 1;
            for (; ; )
            {
                string name = baseName + " (" + nr + ")";
                if (!knownNames.ContainsKey(name) || !knownNames[name])
                {
                    knownNames[name] = true;
                    return name;
                }
                nr++;
            }
        }

        /// <summary>
        /// Adds a column of the member layer as objective, found by ID, or changes the weight of a
        /// column already listed.
        /// </summary>
        public void AddObjectiveColumn(int columnID, double weight)
        {
            var lst = _objectiveColumns;

            // A column already in the list only gets a new weight. That weight is stored as the
            // absolute value, as for a newly added column.
            for (int i = 0; i < lst.Count; ++i)
                if (lst[i].Column.ColumnID == columnID)
                {
                    lst[i].Weight = Math.Abs(weight);
                    return;
                }
            
            Transaction ta = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock();

                ObjectiveColumn oc = new ObjectiveColumn();
                oc.Column = (Column)_layer.GetColumnByID(columnID);

                // An ID not found on the member layer gives an ArgumentException, and the list is
                // left unchanged.
                if (oc.Column == null)
                    throw new ArgumentException();
                oc.Weight = Math.Abs(weight);

                _objectiveColumns.Add(oc);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        public double Tolerance 
        {
            get
            {
                return _tolerance;
            }
            set 
            {
                _tolerance = value;
            }
        }

        /// <summary>
        /// Removes the first entry with the ID and does nothing for an unknown ID; later columns
        /// move down one index, so per-column arrays filled earlier no longer line up.
        /// </summary>
        public void RemoveObjectiveColumn(int columnID)
        {
            var lst = _objectiveColumns;
            for (int i = 0; i < lst.Count; ++i)
                if (lst[i].Column.ColumnID == columnID)
                {
                    lst.RemoveAt(i);
                    return;
                }
        }

        /// <summary>
        /// Stores the absolute weight and rebuilds the assignment with -1 for each physical member
        /// index. With weight 0, no layer or a non-polygon layer the method stops there, which
        /// clears any earlier assignment. Otherwise each live member centroid is tested against
        /// each live structure polygon in index order, first by bounding box and then by point in
        /// polygon.
        /// </summary>
        public void SetStructuringRegionObjectiveWeight(ILayer structureLayer, double weight)
        {
            Transaction ta = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(ta);

                _structuringRegionsWeight = Math.Abs(weight);

                _structuringRegionAssignment = new List<int>(_layer.PhysicalObjectCount_Impl);
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    _structuringRegionAssignment.Add(-1);

                if (weight != 0 && structureLayer != null && structureLayer.Type == LayerType.Polygon)
                {
                    // The diameter is estimated only once per instance and reused on later calls.
                    if (_structuringRegionsDiameter < 0)
                        _structuringRegionsDiameter = _distanceGraph.EstimateDiameter();

                    Layer sl = (Layer)structureLayer;
                    sl.ReadLock(ta);

                    Dictionary<int, Point> members = new Dictionary<int, Point>();
                    for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                        if (!_layer.IsDeletedOrGrouped_Impl(i))
                            members[i] = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);

                    List<int> removeMe = new List<int>();

                    for (int i = 0; i < sl.PhysicalObjectCount_Impl; ++i)
                        if (!sl.IsDeletedOrGrouped_Impl(i))
                        {
                            BoundingBox rcSl = sl.GetGeoObjectBox_Unsorted_Impl(i);
                            IGeoObject srPoly = null;

                            foreach (KeyValuePair<int, Point> pair in members)
                                if (rcSl.Contains(pair.Value))  //Otherwise: quick exclusion by bounding box,
                                {                               //many shapes left, but good enough
                                    if (srPoly == null)         //Only load polygon if needed
                                        srPoly = sl.GetGeoObject_Unsorted_Impl(i);
                                    
                                    bool bInPoly = false;
                                    // The flag is toggled once per ring containing the point
                                    // (even-odd rule), so a point inside an outer ring and inside
                                    // one hole counts as outside.
                                    foreach (Point[] arr in srPoly.GetCoords())
                                        if (SymeLor.GeoMarketing.Shared.GeometryTools.PointInPolygon(pair.Value, arr))
                                            bInPoly = !bInPoly;

                                    if (bInPoly)
                                    {
                                        // Assigned members leave the candidate set, so a member
                                        // keeps the first polygon in index order that contains it.
                                        _structuringRegionAssignment[pair.Key] = i;
                                        removeMe.Add(pair.Key);
                                    }
                                }

                            foreach (int member in removeMe)    //We cannot modify dict in its foreach loop
                                members.Remove(member);
                        }
                }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Replaces all special owner weights with values read from a column of the owner layer,
        /// keeping the rule of SetOwnerWeight: values at or below zero and values equal to 1 are
        /// not stored. It throws if there is no owner layer or the column ID is unknown there.
        /// </summary>
        public void AdjustOwnerWeightsFromColumn(int columnID)
        {
            Transaction ta = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(ta);

                if (_memberColumn.OwnerLayer == null)
                    throw new InvalidOperationException("Err_DistrictNoOwners");

                Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
                
                Column idCol = (Column)ownerLayer.IDColumn;

                Column weightCol = (Column)ownerLayer.GetColumnByID(columnID);
                if (weightCol == null)
                    throw new ArgumentException("Err_InvalidColumnID");

                _specialOwnerWeights.Clear();
                for (int i = 0; i < ownerLayer.PhysicalObjectCount_Impl; ++i)
                    if (!ownerLayer.IsDeletedOrGrouped_Impl(i))
                    {
                        double w = (double)weightCol.GetValueAsDecimal(i);
                        if (w <= 0 || w == 1)
                            continue;

                        _specialOwnerWeights[ownerLayer.UnsortedIndexToKey_Impl(i)] = w;
                    }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        #endregion

        #region Generate

        /// <summary>
        /// Passes a timeout of 9999 days to the full overload.
        /// </summary>
        public void Generate(int territoryCount, bool keepOwnerOwners)
        {
            Generate(territoryCount, keepOwnerOwners, TimeSpan.FromDays(9999));
        }

        /// <summary>
        /// Creates new owners up to territoryCount and optimizes the assignment of unlocked
        /// members; a count of zero or less throws before any transaction starts.
        /// </summary>
        public void Generate(int territoryCount, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            if (territoryCount <= 0)
                throw new ArgumentException();

            _layer.StartAndGetTransaction("TA_DistrictGenerate");
            try
            {
                _layer.WriteLock();

                _distanceGraph.ConnectComponents();

                OptimizationData od = new OptimizationData(this);

                Dictionary<string, bool> knownNames = new Dictionary<string, bool>();
                // Names of kept owners are marked as taken, so generated names cannot collide with
                // them.
                foreach (string ownerName in od.ExistingKeptOwnerNames)
                    knownNames[ownerName] = true;

                int nUnlockedMemberCount = od.UnlockedMembers;

                Dictionary<int, bool> uoo = new Dictionary<int, bool>();
                foreach (int owner in od.UnlockedOwnerOwners)
                    uoo[owner] = true;

                // Example: 10 territories with 3 kept owners gives 7 new owners; with
                // keepOwnerOwners and 9 distinct unlocked owner owners this becomes 9, and with
                // only 5 unlocked members it is capped at 5.
                int nNewCount = Math.Max(0, territoryCount - od.ExistingKeptOwnerNames.Count);
                int nAdjustedOwners = od.AdjustableOwners;
                if (keepOwnerOwners)
                    nNewCount = Math.Max(nNewCount, uoo.Count);
                nNewCount = Math.Min(nNewCount, nUnlockedMemberCount);

                // Nothing to create or adjust; the early return still passes through the finally
                // that commits the transaction.
                if (nNewCount == 0 && nAdjustedOwners == 0)
                    return;

                                
                Progress prog = new Progress("Progress_DistrictGenerateInit", 0, nNewCount);
                var evtPrg = _layer.Project.Backend.CreateProgress(prog);
                
                evtPrg.FireStart();
                
                // The multi-aggregation token is handed to the commit call and finished in the
                // inner finally, even on cancellation or error.
                object o = _layer.StartMultiAggregation();
                try
                {
                    Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
                    // An owner layer is created when none exists yet, so that new owners can be
                    // added to it.
                    if (ownerLayer == null)
                    {
                        _memberColumn.CreateOwnerLayer();
                        ownerLayer = (Layer)_memberColumn.OwnerLayer;
                    }

                    // The ID column is widened to fit the digits of the new owner count, for
                    // example 3 characters for 120 new owners.
                    EnsureIDColumnSize(nNewCount.ToString().Length);

                    List<string> newNames = new List<string>();
                    int nextIndex = 1;
                    for (int i = 0; i < nNewCount; ++i)
                    {
                        evtPrg.FireStep(i);
                        if (evtPrg.Cancelled)
                            throw new TransactionCancelledException();

                        // checkOwnerLayer is false here, so names are checked against knownNames
                        // only.
                        newNames.Add(CreateNewOwnerName(knownNames, false, ref nextIndex));
                    }
                    evtPrg.FireReset();
                    // Clearing the reference keeps the finally block from resetting the progress a
                    // second time.
                    evtPrg = null;

                    od.AddNewOwners(newNames);
                    if (keepOwnerOwners)
                        od.EnableLocalMode();

                    // After this every GetOwnerWeight call returns 1 until weights are set again.
                    _specialOwnerWeights.Clear();

                    od.CalculateMemberValues();
                    od.CalculateCurrentOwnerData();

                    // Start points are the centroids of live members that OptimizationData does
                    // not mark as locked.
                    List<GeneratePoint> pts = new List<GeneratePoint>();
                    {
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                            if (!_layer.IsDeletedOrGrouped_Impl(i))
                                if (!od.MemberLocked[i])
                                    pts.Add(new GeneratePoint(i, _layer.GetGeoObjectCentroid_Unsorted_Impl(i)));
                    }

                    GenerateStartSolution(pts, od, od.NewOwnersStartAt, nNewCount, keepOwnerOwners);

                    //Recalculate current owner data.
                    od.CalculateCurrentOwnerData();
                    // Targets are computed only after the start solution has set the current owner
                    // data.
                    od.CalculateTargets();

                    if (keepOwnerOwners)
                        od.InitOwnerOwners();

                    // The optimization runs only when more than one owner is new or adjustable;
                    // otherwise members left unassigned are assigned and the current state is
                    // committed.
                    if (nNewCount + nAdjustedOwners > 1)
                    {
                        OptimizeDownhill(od, true, null, null, null, double.PositiveInfinity, autoTimeout);
                        od.CommitBest(o);
                    }
                    else
                    {
                        od.AssignUnassignedMembers();
                        od.CommitCurrent(o);
                    }
                }
                finally
                {
                    if (evtPrg != null)
                        evtPrg.FireReset();
                    _layer.FinishMultiAggregation(o);
                }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        public void GenerateMinValues(double[] minValues, bool combineOr, bool keepOwnerOwners)
        {
            GenerateMinValues(minValues, combineOr, keepOwnerOwners, TimeSpan.FromDays(9999));
        }

        /// <summary>
        /// Builds owners so that each reaches the given minimum values, combined by OR or AND as
        /// combineOr sets; it needs the GenerateMinValues feature and exactly one minimum per
        /// objective column.
        /// </summary>
        public void GenerateMinValues(double[] minValues, bool combineOr, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            if (!FeatureManager.SupportsFeature("GenerateMinValues"))
                throw new NotSupportedException("Feature not supported: GenerateMinValues");

            if (minValues == null || minValues.Length != ObjectiveColumnCount)
                throw new ArgumentException();

            _layer.StartAndGetTransaction("TA_DistrictGenerate");
            try
            {
                _layer.WriteLock();

                _distanceGraph.ConnectComponents();
                    
                Progress prog = new Progress("Progress_DistrictGenerateInit", 0, _layer.LogicalObjectCount_Impl);
                var evtPrg = _layer.Project.Backend.CreateProgress(prog);

                evtPrg.FireStart();

                object o = _layer.StartMultiAggregation();
                try
                {
                    Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
                    if (ownerLayer == null)
                    {
                        _memberColumn.CreateOwnerLayer();
                        ownerLayer = (Layer)_memberColumn.OwnerLayer;
                    }

                    // Local copy of the physical member count taken at the start of generation.
                    int PhysicalObjectCount_Impl = _layer.PhysicalObjectCount_Impl;
                    
                    string[] newNames = null;
                    Dictionary<int, int> pairList;

                    OptimizationData od = new OptimizationData(this);

                    GenerateStartSolution_MinValues(
                        minValues,
                        combineOr,
                        od.OwnerAssignment,
                        od.OwnerNames,
                        keepOwnerOwners,
                        out newNames,
                        out pairList,
                        evtPrg);

                    // A cancelled start solution returns from inside the try, so both finally
                    // blocks still finish the aggregation and commit the transaction.
                    if (newNames == null)   //cancelled
                        return;

                    EnsureIDColumnSize(newNames.Length.ToString().Length);

                    evtPrg.FireReset();
                    evtPrg = null;

                    od.AddNewOwners(newNames);
                    if (keepOwnerOwners)
                        od.EnableLocalMode();

                    od.DetailedOwnerTargets = minValues;
                    od.MinMode = true;
                    od.CombineOr = combineOr;

                    _specialOwnerWeights.Clear();

                    od.CalculateMemberValues();
                    od.CalculateCurrentOwnerData();
                    od.CalculateTargets();

                    // Targets of new owners and of existing owners with members are replaced using
                    // the first objective column only: target equals lower target equals the
                    // minimum divided by the column sum times the weight, and the upper target is
                    // the weight. For a minimum of 500, a sum of 10,000 and weight 1 this gives
                    // 0.05, 0.05 and 1.
                    for (int i = 0; i < od.OwnerNames.Length; ++i)
                        if (i >= od.NewOwnersStartAt || od.MemberLists[i].Count != 0)
                        {
                            od.OwnerTarget[i] = minValues[0] / (double)_objectiveColumns[0].Column.ColumnSum * _objectiveColumns[0].Weight;
                            od.OwnerLowerTarget[i] = od.OwnerTarget[i];
                            od.OwnerUpperTarget[i] = _objectiveColumns[0].Weight;
                        }

                    if (keepOwnerOwners)
                        od.InitOwnerOwners();
                    
                    OptimizeDownhill(od, false, null, null, null, double.PositiveInfinity, false, true, pairList, autoTimeout);
                    
                    // Owner names are compressed before the best solution is committed.
                    od.CompressOwnerNames(newNames);

                    od.CommitBest(o);
                }
                finally
                {
                    if (evtPrg != null)
                        evtPrg.FireReset();
                    _layer.FinishMultiAggregation(o);
                }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Splits a group of clusters into parts with the recursive overload and merges each part
        /// into one cluster that replaces its source clusters in redClusters and is written into
        /// allClusters through UpdateDict. It returns 0 if the group has more than 32 clusters or
        /// no split is found, otherwise the number of parts, empty parts included although they are
        /// skipped.
        /// </summary>
        int MergeIntoMultipleClusters(List<MinValueCluster> clusterGroup, int maxPartCount, List<MinValueCluster> redClusters, Dictionary<int, MinValueCluster> allClusters, double[] minValues, bool combineOr)
        {
            if (clusterGroup.Count > 32)    //Bit count limit for uint
                return 0;

            List<List<MinValueCluster>> finals = MergeIntoMultipleClusters(clusterGroup, 0, maxPartCount, minValues, combineOr);
            if (finals == null || finals.Count == 0)
                return 0;

            foreach (var finalCluster in finals)
            {
                if (finalCluster.Count == 0)
                    continue;

                MinValueCluster mvc = finalCluster[0];
                redClusters.Remove(finalCluster[0]);

                for (int i = 1; i < finalCluster.Count; ++i)
                {
                    redClusters.Remove(finalCluster[i]);
                    mvc = mvc.Merge(finalCluster[i]);
                }
                mvc.UpdateDict(allClusters);
            }

            return finals.Count;
        }

        #endregion
    }
}
