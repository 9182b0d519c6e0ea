/*
 * Redistributes areas among districts (owners) and builds new district layouts. Each public
 * Optimize overload narrows to one main overload. That overload opens a transaction, write-locks
 * the layer, builds an OptimizationData snapshot, runs OptimizeDownhill and commits the best
 * assignment inside a multi-aggregation. SplitMerge temporarily locks every area outside the given
 * districts, creates new owner names, seeds a start solution and then optimizes only the new
 * owners. ShiftMember is the incremental move that keeps an area's owner, the owner totals, the
 * disruption costs, the per-owner outer border sets and the symmetric owner adjacency matrix
 * consistent; ShiftExclave moves a whole connected group through it. CalcBalanceChange scores a
 * candidate move, and CalcDistanceSum measures weighted path distances over the shared
 * _distanceGraph.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.District
{
    internal partial class DistrictLayer : IDistrictLayer
    {
        #region Private methods

        /// <summary>
        /// Moves one area from fromOwner to toOwner, where a negative fromOwner means the area had
        /// no owner. Every table in optData that depends on the assignment is updated in place, so
        /// callers can keep moving areas without recomputing totals. outerBorderAreas[o] holds the
        /// areas outside owner o that touch it, and ownerNextTo must stay symmetric.
        /// </summary>
        private void ShiftMember(int member, int fromOwner, int toOwner, OptimizationData optData, Dictionary<int, bool>[] outerBorderAreas, bool[,] ownerNextTo, bool testExclave, bool[] locked)
        {
            // Evaluated before any state changes, because CreatesExclave reads optData, which the
            // following lines modify.
            bool checkExclave = testExclave && CreatesExclave(member, optData);

            // An unowned area has no member list to leave; the same test guards the value
            // subtraction further down.
            if (fromOwner >= 0)
                optData.MemberLists[fromOwner].Remove(member);
            optData.OwnerAssignment[member] = toOwner;
            optData.MemberLists[toOwner][member] = true;
            // The area is now inside toOwner, so it can no longer be on toOwner's outer border.
            outerBorderAreas[toOwner].Remove(member);

            if (fromOwner != toOwner)
            {
                // Disruption cost is always booked on the area's original owner. Leaving the
                // original owner adds the area's cost, and returning to it subtracts the cost
                // again. A move between two non-original owners changes nothing. Example: an area
                // of original owner 3 with cost 5 moves 3→7, so owner 3 gains 5; a later move 7→3
                // takes 5 off owner 3.
                if (optData.OriginalOwnerAssignment[member] == fromOwner)
                {
                    if (fromOwner >= 0)
                        optData.OwnerDisruptionCost[fromOwner] += optData.MemberDisruptionCost[member];
                }
                else if (optData.OriginalOwnerAssignment[member] == toOwner)
                {
                    optData.OwnerDisruptionCost[toOwner] -= optData.MemberDisruptionCost[member];
                }
            }


            // Owner totals are adjusted by the area's value. The detailed per-criterion totals are
            // optional and, when present, are kept in step column by column.
            if (fromOwner >= 0)
            {
                optData.OwnerValue[fromOwner] -= optData.MemberValue[member];
                if (optData.DetailedOwnerValues != null)
                {
                    for (int i = 0; i < optData.DetailedOwnerValues.GetLength(1); ++i)
                        optData.DetailedOwnerValues[fromOwner, i] -= optData.DetailedMemberValues[member, i];
                }
            }

            optData.OwnerValue[toOwner] += optData.MemberValue[member];
            if (optData.DetailedOwnerValues != null)
            {
                for (int i = 0; i < optData.DetailedOwnerValues.GetLength(1); ++i)
                    optData.DetailedOwnerValues[toOwner, i] += optData.DetailedMemberValues[member, i];
            }

            // Set when any valid neighbor still belongs to fromOwner. That means the moved area
            // now lies on fromOwner's outer border.
            bool alone = false;

            // As we removed the member from a district and assigned it to another district, we now have to fix
            // the neighborhood relationship between the three affected districts.
            var neighbors = _distanceGraph.GetEdges_Direct(member);
            foreach (var edge in neighbors)
            {
                int neighbor = edge.Key;
                // Indices outside the layer and deleted or grouped objects are not real areas and
                // take no part in borders or adjacency.
                if (neighbor < 0 || neighbor >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(neighbor))
                    continue;
                if (optData.OwnerAssignment[neighbor] != toOwner)
                {
                    // Neighbors under a different owner-owner are ignored, so borders and
                    // adjacency are only tracked between districts of the same higher-level group.
                    if (optData.GetOwnerOwner(optData.OwnerAssignment[neighbor]) != (optData.GetOwnerOwner(toOwner)))
                        continue;

                    // An unowned neighbor still becomes a border area of toOwner, but it creates
                    // no adjacency entry, since there is no owner row for it.
                    if (optData.OwnerAssignment[neighbor] >= 0)
                    {
                        ownerNextTo[optData.OwnerAssignment[neighbor], toOwner] = true;
                        ownerNextTo[toOwner, optData.OwnerAssignment[neighbor]] = true;
                    }

                    outerBorderAreas[toOwner][neighbor] = true;
                }

                if (fromOwner >= 0)
                {
                    if (optData.OwnerAssignment[neighbor] == fromOwner)
                        alone = true;

                    // This neighbor may have touched fromOwner only through the moved area. Its
                    // own neighbors are scanned, and it leaves fromOwner's border when none of
                    // them belongs to fromOwner any more.
                    if (outerBorderAreas[fromOwner].ContainsKey(neighbor))
                    {
                        // Maybe this area does not border on 'fromOwner' any longer.
                        bool possiblyAlone = true;
                        var neighbors2 = _distanceGraph.GetEdges_Direct(neighbor);
                        foreach (var edge2 in neighbors2)
                        {
                            int neighbor2 = edge2.Key;

                            if (neighbor2 < 0 || neighbor2 >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(neighbor2))
                                continue;
                            if (optData.OwnerAssignment[neighbor2] == fromOwner)
                            {
                                possiblyAlone = false;
                                break;
                            }
                        }
                        if (possiblyAlone)
                            outerBorderAreas[fromOwner].Remove(neighbor);
                    }
                }
            }


            // The moved area still touches fromOwner, so it is recorded as one of fromOwner's
            // outer border areas.
            if (alone)
            {
                outerBorderAreas[fromOwner][member] = true;

                // When the exclave test was requested, any adjacent area of fromOwner that is now
                // an exclave is moved on to toOwner together with its connected group.
                if (checkExclave)
                {
                    // Process neighboring exclaves, because they could now be tied to the
                    // owner again.
                    neighbors = _distanceGraph.GetEdges_Direct(member);
                    foreach (var edge in neighbors)
                    {
                        int n = edge.Key;
                        if (n < 0 || n >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(n))
                            continue;
                        if (optData.OwnerAssignment[n] == fromOwner && IsExclave(n, optData))
                            ShiftExclave(n, fromOwner, toOwner, optData, outerBorderAreas, ownerNextTo, locked);
                    }
                }
            }
            else if (fromOwner >= 0)
            {
                // Otherwise the moved area no longer touches fromOwner. The two districts stay
                // adjacent only if some area on toOwner's outer border still belongs to fromOwner.
                // If none does, both directions of ownerNextTo are cleared.
                bool nolonger = true;
                foreach (var n in outerBorderAreas[toOwner].Keys)
                {
                    if (optData.OwnerAssignment[n] == fromOwner)
                    {
                        nolonger = false;
                        break;
                    }
                }

                if (nolonger)
                {
                    ownerNextTo[fromOwner, toOwner] = false;
                    ownerNextTo[toOwner, fromOwner] = false;
                }
            }
        }

        /// <summary>
        /// Shifts a group of members that form an exclave together from one owner to another.
        /// </summary>
        /// <param name="member">An element of the exclave group.</param>
        /// <param name="fromOwner">Initial owner of the exclave.</param>
        /// <param name="toOwner">Owner of the neighboring exclave.</param>
        private void ShiftExclave(int member, int fromOwner, int toOwner, OptimizationData optData, Dictionary<int, bool>[] outerBorderAreas, bool[,] ownerNextTo, bool[] locked)
        {
            // Two depth-first passes over the areas of fromOwner that are connected to member. The
            // first pass only collects them and aborts the whole shift if any of them is locked,
            // so the group moves completely or not at all. The second pass performs the moves.
            var targetBorders = new Dictionary<int, bool>();

            // Collect the connected group of the exclave; nothing is shifted
            // if any member of the group is locked.
            var stack = new Stack<int>();
            stack.Push(member);
            targetBorders[member] = true;
            while (stack.Count > 0)
            {
                int n = stack.Pop();
                // The check runs on pop, so the starting member itself is also tested.
                if (locked[n])
                    return;
                var neighbors = _distanceGraph.GetEdges_Direct(n);
                foreach (var edge in neighbors)
                {
                    var neighbor = edge.Key;
                    if (targetBorders.ContainsKey(neighbor))
                        continue;
                    if (neighbor < 0 || neighbor >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(neighbor))
                        continue;
                    if (optData.OwnerAssignment[neighbor] != fromOwner)
                        continue;
                    stack.Push(neighbor);
                    targetBorders[neighbor] = true;
                }
            }

            // Now we need to really shift these exclaves.
            stack.Clear();
            // The visited set is reset so that the second traversal starts over from the same
            // member.
            targetBorders.Clear();
            stack.Push(member);
            targetBorders[member] = true;   // More of a 'visited' array.
            while (stack.Count > 0)
            {
                int n = stack.Pop();
                // The shift runs before the neighbors are read, so areas already moved hold
                // toOwner and are skipped. Passing false for the exclave test prevents ShiftMember
                // from starting nested exclave shifts.
                ShiftMember(n, fromOwner, toOwner, optData, outerBorderAreas, ownerNextTo, false, locked);
                var neighbors = _distanceGraph.GetEdges_Direct(n);
                foreach (var edge in neighbors)
                {
                    var neighbor = edge.Key;
                    if (targetBorders.ContainsKey(neighbor))
                        continue;
                    if (neighbor < 0 || neighbor >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(neighbor))
                        continue;
                    if (optData.OwnerAssignment[neighbor] != fromOwner)
                        continue;
                    stack.Push(neighbor);
                    targetBorders[neighbor] = true;
                }
            }
        }
        /// <summary>
        /// Relative distance of value outside the band [lowerTarget, upperTarget], scaled by the
        /// band's midpoint, and 0 inside the band. Example: a band of 90..110 has a midpoint of
        /// 100, so a value of 121 gives 0.11 and a value of 80 gives -0.1.
        /// </summary>
        internal static double CalcRatio(double value, double lowerTarget, double upperTarget)
        {
            if (value > upperTarget)
            {
                return (value - upperTarget) / (0.5 * (lowerTarget + upperTarget));
            }
            else if (value < lowerTarget)
            {
                return (value - lowerTarget) / (0.5 * (lowerTarget + upperTarget));
            }
            return 0;
        }
        /// <summary>
        /// Change in imbalance if member moved from fromOwner to toOwner; a positive result means
        /// the chosen measure grows. In multi-criterion min/max mode it compares the gap between
        /// the two owners' aggregated ratios after and before the move. In compactness mode it
        /// compares squared band deviations. Otherwise it compares the gap between the owners'
        /// value/target ratios.
        /// </summary>
        private double CalcBalanceChange(OptimizationData optData, int member, int fromOwner, int toOwner, bool compactnessMode)
        {
            if (optData.MinMode || optData.MaxMode)
            {
                if (optData.DetailedOwnerTargets != null && optData.DetailedOwnerTargets.Length > 1)
                {
                    // The XOR picks whether the per-criterion ratios are combined by maximum or by
                    // minimum. The oldMax/newMax pair holds fromOwner/toOwner before the move, and
                    // oldMin/newMin holds them after it.
                    bool greedy = optData.MaxMode ^ optData.CombineOr;
                    double oldMax;
                    double newMax;
                    double oldMin;
                    double newMin;
                    if (greedy)
                    {
                        oldMax = double.NegativeInfinity;
                        newMax = double.NegativeInfinity;
                        oldMin = double.NegativeInfinity;
                        newMin = double.NegativeInfinity;
                    }
                    else
                    {
                        oldMax = double.PositiveInfinity;
                        newMax = double.PositiveInfinity;
                        oldMin = double.PositiveInfinity;
                        newMin = double.PositiveInfinity;
                    }
                    for (int i = 0; i < optData.DetailedOwnerTargets.Length; ++i)
                    {
                        double oldP = optData.DetailedOwnerValues[fromOwner, i] / optData.DetailedOwnerTargets[i];
                        double newP = optData.DetailedOwnerValues[toOwner, i] / optData.DetailedOwnerTargets[i];
                        double oldM = (optData.DetailedOwnerValues[fromOwner, i] - optData.DetailedMemberValues[member, i]) / optData.DetailedOwnerTargets[i];
                        double newM = (optData.DetailedOwnerValues[toOwner, i] + optData.DetailedMemberValues[member, i]) / optData.DetailedOwnerTargets[i];
                        if (greedy)
                        {
                            oldMax = Math.Max(oldMax, oldP);
                            newMax = Math.Max(newMax, newP);
                            oldMin = Math.Max(oldMin, oldM);
                            newMin = Math.Max(newMin, newM);
                        }
                        else
                        {
                            oldMax = Math.Min(oldMax, oldP);
                            newMax = Math.Min(newMax, newP);
                            oldMin = Math.Min(oldMin, oldM);
                            newMin = Math.Min(newMin, newM);
                        }
                    }

                    // Example with greedy maximum, targets [10,20], fromOwner [8,30], toOwner
                    // [6,10] and member [2,4]. Before the move the ratios are 1.5 vs 0.6, a gap of
                    // 0.9. After the move they are 1.3 vs 0.8, a gap of 0.5. The result is -0.4.
                    double balanceChange = Math.Abs(oldMax - newMax);
                    double compactChange = Math.Abs(oldMin - newMin);
                    return compactChange - balanceChange;
                }
            }

            // Squared CalcRatio of both owners before and after the move. Example with bands of
            // 90..110 and a member value of 10: fromOwner at 120 contributes 0.01 before and 0
            // after (110), and toOwner at 95 contributes 0 before and after (105). The result is
            // -0.01.
            if (compactnessMode)
            {
                double oldBalanceRatio = 0;
                double newBalanceRatio = 0;

                double ratio;
                ratio = CalcRatio(optData.OwnerValue[fromOwner], optData.OwnerLowerTarget[fromOwner], optData.OwnerUpperTarget[fromOwner]);
                oldBalanceRatio += ratio * ratio;
                ratio = CalcRatio(optData.OwnerValue[fromOwner] - optData.MemberValue[member], optData.OwnerLowerTarget[fromOwner], optData.OwnerUpperTarget[fromOwner]);
                newBalanceRatio += ratio * ratio;

                ratio = CalcRatio(optData.OwnerValue[toOwner], optData.OwnerLowerTarget[toOwner], optData.OwnerUpperTarget[toOwner]);
                oldBalanceRatio += ratio * ratio;
                ratio = CalcRatio(optData.OwnerValue[toOwner] + optData.MemberValue[member], optData.OwnerLowerTarget[toOwner], optData.OwnerUpperTarget[toOwner]);
                newBalanceRatio += ratio * ratio;

                return newBalanceRatio - oldBalanceRatio;
            }


            // Example with targets of 100: fromOwner at 130 and toOwner at 90 give a gap of 0.4.
            // Moving a member worth 15 gives 1.15 vs 1.05, a gap of 0.1. The result is -0.3.
            double oldOwnerRatio = optData.OwnerValue[fromOwner] / optData.OwnerTarget[fromOwner];
            double newOwnerRatio = optData.OwnerValue[toOwner] / optData.OwnerTarget[toOwner];
            double oldMemberRatio = (optData.OwnerValue[fromOwner] - optData.MemberValue[member]) / optData.OwnerTarget[fromOwner];
            double newMemberRatio = (optData.OwnerValue[toOwner] + optData.MemberValue[member]) / optData.OwnerTarget[toOwner];

            double oldError = Math.Abs(oldOwnerRatio - newOwnerRatio);
            double newError = Math.Abs(oldMemberRatio - newMemberRatio);

            return newError - oldError;
        }


        /// <summary>
        /// Expands paths from startMember over the distance graph in order of accumulated distance.
        /// It adds memberWeight × distance for every area found in memberIndices, which must be
        /// sorted for the binary search. memberWeight is indexed by area index, not by position in
        /// memberIndices.
        /// </summary>
        private double CalcDistanceSum(int startMember, int ownerKey, int[] memberIndices, double[] memberWeight, out double maxDistToMember)
        {
            int count = memberIndices.Length;
            maxDistToMember = 0;
            if (count == 0)
                return 0;

            double result = 0;
            var queue = new PriorityQueue<double, int>(true);
            queue.Enqueue(0, startMember);
            Dictionary<int, bool> visited = new Dictionary<int, bool>();
            // A node can be queued several times with different distances; only its first dequeue
            // counts, and later entries are dropped by the visited check.
            while (queue.Count > 0)
            {
                var pair = queue.Dequeue();
                if (visited.ContainsKey(pair.Value))
                    continue;
                visited[pair.Value] = true;
                // Once every member has been reached, this holds the distance of the last one
                // settled, that is the farthest member.
                maxDistToMember = pair.Key;
                // Invalid, deleted or grouped nodes are never counted, but they are still expanded
                // below, so paths may pass through them.
                if (pair.Value >= 0 && pair.Value < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(pair.Value))
                {
                    int index = Array.BinarySearch(memberIndices, pair.Value);
                    if (index >= 0)
                    {
                        result += memberWeight[pair.Value] * pair.Key;
                        --count;
                        if (count == 0)
                            return result;
                    }
                }

                var neighbors = _distanceGraph.GetEdges_Direct(pair.Value);
                foreach (var neighbor in neighbors)
                {
                    if (visited.ContainsKey(neighbor.Key))
                        continue;
                    double distance = pair.Key + neighbor.Value;
                    queue.Enqueue(distance, neighbor.Key);
                }
            }
            // The graph ran out before all members were reached, which is signalled by an infinite
            // maximum distance; the partial sum is still returned.
            maxDistToMember = double.PositiveInfinity;
            return result;
        }
        #endregion Private methods

        #region Public methods
        public void Optimize(bool useOwnerSelection, bool keepOwnerOwners)
        {
            // A span of 9999 days serves as the timeout whenever the caller gives none.
            Optimize(useOwnerSelection, keepOwnerOwners, TimeSpan.FromDays(9999));
        }
        public void Optimize(bool useOwnerSelection, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            // Passes -1 as the disruption column id and no cap on local disruption cost. The main
            // overload only uses a disruption column when GetColumnByID resolves the id to a
            // Column.
            Optimize(useOwnerSelection, -1, double.PositiveInfinity, keepOwnerOwners, autoTimeout);
        }
        public void Optimize(bool useOwnerSelection,
            int disruptionCostColumnId, double maxLocalDisruptionCost, bool keepOwnerOwners)
        {
            Optimize(useOwnerSelection, disruptionCostColumnId, maxLocalDisruptionCost, keepOwnerOwners, TimeSpan.FromDays(9999));
        }

        public void Optimize(bool useOwnerSelection,
            int disruptionCostColumnId, double maxLocalDisruptionCost, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            // A null location array leaves OptimizationData's own owner locations untouched.
            Optimize(useOwnerSelection,
           disruptionCostColumnId, maxLocalDisruptionCost, (Point?[])null, keepOwnerOwners, autoTimeout);
        }

        public void Optimize(bool useOwnerSelection,
            int disruptionCostColumnId, double maxLocalDisruptionCost,
            ILayer locationLayer, int matchColumnId, bool keepOwnerOwners)
        {
            Optimize(useOwnerSelection,
            disruptionCostColumnId, maxLocalDisruptionCost,
            locationLayer, matchColumnId, keepOwnerOwners, TimeSpan.FromDays(9999));
        }

        public void Optimize(bool useOwnerSelection,
            int disruptionCostColumnId, double maxLocalDisruptionCost,
         ILayer locationLayer, int matchColumnId, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            var trans = _layer.StartAndGetTransaction("TA_DistrictOptimize");
            try
            {
                var geoLayer = (Layer)locationLayer;
                // The location layer is only read, but it is locked in the same transaction as the
                // district layer it feeds.
                geoLayer.ReadLock(trans);
                _layer.WriteLock(trans);
                if (_memberColumn.OwnerLayer == null || _memberColumn.OwnerLayer.ObjectCount == 0)
                    throw new InvalidOperationException("Err_DistrictNoOwners");

                // Calculate the owner locations from the given layer
                Point?[] layerOwnerLocations = new Point?[_memberColumn.OwnerLayer.ObjectCount];
                // Location slot i corresponds to the owner at sorted index i. Each slot takes the
                // centroid of the row in the location layer whose match column equals that owner's
                // formatted ID. Owners without a match, or all owners when the column id does not
                // resolve, keep a null location.
                Column matchIDColumn = (Column)locationLayer.GetColumnByID(matchColumnId);
                Column ownerIDColumn = (Column)_memberColumn.OwnerLayer.IDColumn;
                if (matchIDColumn != null)
                {
                    for (int i = 0; i < layerOwnerLocations.Length; ++i)
                    {
                        // sorted (ie. alphabetically sorted!!) index
                        int valRow = matchIDColumn.FindValue(
                            ownerIDColumn.GetFormattedValue(
                                ownerIDColumn.Layer.SortedIndexToUnsortedIndex_Impl(i)
                            )
                        );
                        if (valRow >= 0)
                            layerOwnerLocations[i] = geoLayer.GetGeoObjectCentroid_Unsorted_Impl(valRow);
                    }
                }


                // The array length equals the owner count, so it passes the length check in the
                // overload it is handed to.
                Optimize(useOwnerSelection,
                    disruptionCostColumnId, maxLocalDisruptionCost,
                    layerOwnerLocations,
                    keepOwnerOwners, autoTimeout);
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
        public void Optimize(bool useOwnerSelection,
            int disruptionCostColumnId, double maxLocalDisruptionCost,
            Point?[] locations, bool keepOwnerOwners)
        {
            Optimize(useOwnerSelection,
            disruptionCostColumnId, maxLocalDisruptionCost,
            locations, keepOwnerOwners, TimeSpan.FromDays(9999));
        }

        public void Optimize(bool useOwnerSelection,
            int disruptionCostColumnId, double maxLocalDisruptionCost,
            Point?[] locations, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            var trans = _layer.StartAndGetTransaction("TA_DistrictOptimize");
            try
            {
                _layer.WriteLock(trans);
                if (_memberColumn.OwnerLayer == null || _memberColumn.OwnerLayer.ObjectCount == 0)
                    throw new InvalidOperationException("Err_DistrictNoOwners");
                // Locations are indexed by owner, so a mismatched length is rejected before
                // anything is computed.
                if (locations != null && locations.Length != _memberColumn.OwnerLayer.ObjectCount)
                    throw new InvalidOperationException("Err_DistrictWrongLocationCount");

                // Called before OptimizationData is built and before any optimization runs over
                // the graph.
                _distanceGraph.ConnectComponents();
                Layer ownerLayer = (Layer)_memberColumn.OwnerLayer;
                OptimizationData optData = new OptimizationData(this);

                if (keepOwnerOwners)
                {
                    optData.EnableLocalMode();
                }
                // Without owner selection, every owner takes part; locked owners are still
                // excluded by the check below.
                if (!useOwnerSelection)
                {
                    for (int i = 0; i < optData.OwnerSelected.Length; ++i)
                        optData.OwnerSelected[i] = true;
                }

                bool possibleToOptimize = false;
                for (int i = 0; i < optData.OwnerSelected.Length; ++i)
                {
                    if (optData.OwnerSelected[i] && !optData.OwnerLocked[i])
                    {
                        possibleToOptimize = true;
                        break;
                    }
                }
                // Returning here still runs the finally block, which commits the transaction
                // without changes.
                if (!possibleToOptimize)
                    return;


                // Called in the same order as in SplitMerge: member values, then current owner
                // data, then targets.
                optData.CalculateMemberValues();
                optData.CalculateCurrentOwnerData();
                optData.CalculateTargets();

                var disruptionSourceColumn = _layer.GetColumnByID(disruptionCostColumnId) as Column;
                if (disruptionSourceColumn != null)
                {
                    optData.InitDisruptionData(disruptionSourceColumn);
                }

                // Given locations replace every OwnerLocations entry, null entries included.
                if (locations != null)
                {
                    for (int i = 0; i < locations.Length; ++i)
                        optData.OwnerLocations[i] = locations[i];
                }

                // SplitMerge passes true where this passes false. The best assignment found is
                // then written back inside one multi-aggregation.
                OptimizeDownhill(optData, false, null, null, null, maxLocalDisruptionCost, autoTimeout);
                object tag = _layer.StartMultiAggregation();
                optData.CommitBest(tag);
                _layer.FinishMultiAggregation(tag);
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

        #region OnOptimizeFeedback

        public event DistrictOptimizeFeedback OptimizeFeedback
        {
            // Lock-free subscription: the combined delegate is retried until no concurrent add or
            // remove has replaced the field in between, so no handler is lost.
            add { DistrictOptimizeFeedback t; do { t = _optimizeFeedback; } while (System.Threading.Interlocked.CompareExchange<DistrictOptimizeFeedback>(ref _optimizeFeedback, (DistrictOptimizeFeedback)Delegate.Combine(t, value), t) != t); }
            remove { DistrictOptimizeFeedback t; do { t = _optimizeFeedback; } while (System.Threading.Interlocked.CompareExchange<DistrictOptimizeFeedback>(ref _optimizeFeedback, (DistrictOptimizeFeedback)Delegate.Remove(t, value), t) != t); }
        }

        #endregion OnOptimizeFeedback 
        #region OnOptimizeComplete

        public event DistrictOptimizeComplete OptimizeComplete
        {
            add { DistrictOptimizeComplete t; do { t = _optimizeComplete; } while (System.Threading.Interlocked.CompareExchange<DistrictOptimizeComplete>(ref _optimizeComplete, (DistrictOptimizeComplete)Delegate.Combine(t, value), t) != t); }
            remove { DistrictOptimizeComplete t; do { t = _optimizeComplete; } while (System.Threading.Interlocked.CompareExchange<DistrictOptimizeComplete>(ref _optimizeComplete, (DistrictOptimizeComplete)Delegate.Remove(t, value), t) != t); }
        }
        #endregion OnOptimizeComplete 

        /// <summary>
        /// Only sets the flag; it neither waits for an optimization nor clears the flag.
        /// </summary>
        public void EndOptimization()
        {
            _endOptimization = true;
        }

        public IDistanceGraph DistanceGraph
        {
            get { return _distanceGraph; }
        }

        public int SplitMerge(int[] oldOwnerKeys, int newCount, bool keepOwnerOwners)
        {
            return SplitMerge(oldOwnerKeys, newCount, keepOwnerOwners, TimeSpan.FromDays(9999));
        }
        /// <summary>
        /// Replaces the given districts with newCount new ones built from their areas and returns
        /// how many were actually created.
        /// </summary>
        public int SplitMerge(int[] oldOwnerKeys, int newCount, bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            if (newCount <= 0)
            {
                throw new ArgumentException();
            }
            var trans = _layer.StartAndGetTransaction("TA_DistrictSplitMerge");
            try
            {
                _layer.WriteLock(trans);
                if (_memberColumn.OwnerLayer == null)
                    throw new InvalidOperationException("Err_DistrictNoOwners");
                _distanceGraph.ConnectComponents();
                // Copied so the caller's array is not reordered, and sorted for the binary
                // searches below.
                int[] sortedOldKeys = (int[])oldOwnerKeys.Clone();
                Array.Sort(sortedOldKeys);
                var ownerLayer = (Layer)_memberColumn.OwnerLayer;
                var splitMergeLocked = new Dictionary<int, bool>();
                int memberCount = 0;
                var oldOwnerOwners = new Dictionary<int, bool>();
                // Areas of the old districts are unlocked and counted, and their owner-owners are
                // collected. Every other area that is not already locked is locked for the run and
                // remembered, so that afterwards only these are unlocked again. Areas the user
                // locked stay locked.
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                        continue;

                    if (Array.BinarySearch(sortedOldKeys, _memberColumn.GetOwnerKey(i)) >= 0)
                    {
                        _layer.SetObjectAggregationLocked_Unsorted_Impl(i, false, trans);
                        ++memberCount;
                        oldOwnerOwners[GetOwnerOwner(i)] = true;
                    }
                    else if (!_layer.IsObjectAggregationLocked_Unsorted_Impl(i))
                    {
                        splitMergeLocked[i] = true;
                        _layer.SetObjectAggregationLocked_Unsorted_Impl(i, true, trans);
                    }
                }
                // There cannot be more districts than areas, and in local mode there is at least
                // one per owner-owner group. Example: a request for 2 with 10 areas spread over 3
                // groups yields 3.
                if (memberCount < newCount)
                    newCount = memberCount;
                if (keepOwnerOwners)
                    newCount = Math.Max(newCount, oldOwnerOwners.Count);

                // This is reached only when the old districts have no live areas. The temporary
                // locks are undone and nothing else changes.
                if (newCount == 0)
                {
                    // this happens e.g. if we merge 1 district while there are
                    // only outer components that get deleted: keep the districts
                    foreach (int i in splitMergeLocked.Keys)
                        _layer.SetObjectAggregationLocked_Unsorted_Impl(i, false, trans);
                    return 0;
                }

                // The old owners' formatted IDs are entered with false. The same dictionary and
                // postfix counter are passed to every CreateNewOwnerName call.
                var takenOwners = new Dictionary<string, bool>();
                Column ownerIDColumn = (ownerLayer.IDColumn as Column);
                foreach (int key in sortedOldKeys)
                {
                    int unsortedIndex = ownerLayer.GetUnsortedObjectIndex(key);
                    if (unsortedIndex >= 0)
                    {
                        string ownerName = ownerIDColumn.GetFormattedValue(unsortedIndex);
                        takenOwners[ownerName] = false;
                    }
                }
                // The ID column must hold as many digits as newCount has, for example 2 digits for
                // 12.
                EnsureIDColumnSize(newCount.ToString().Length, null);
                var ownerAssignment = new List<string>();
                int newOwnerPostfix = 1;
                for (int i = 0; i < newCount; ++i)
                {
                    ownerAssignment.Add(CreateNewOwnerName(takenOwners, true, ref newOwnerPostfix));
                }
                var optData = new OptimizationData(this);
                optData.AddNewOwners(ownerAssignment);
                if (keepOwnerOwners)
                {
                    optData.EnableLocalMode();
                }
                // New owners occupy the last newCount slots. Example: 8 existing owners plus 3 new
                // ones give slots 0–7 locked and unselected, and slots 8–10 unlocked and selected.
                for (int i = 0; i < optData.OwnerLocked.Length - newCount; ++i)
                {
                    optData.OwnerLocked[i] = true;
                    optData.OwnerSelected[i] = false;
                }

                for (int i = optData.OwnerLocked.Length - newCount; i < optData.OwnerLocked.Length; ++i)
                {
                    optData.OwnerLocked[i] = false;
                    optData.OwnerSelected[i] = true;
                }


                optData.CalculateMemberValues();
                optData.CalculateCurrentOwnerData();
                optData.CalculateTargets();

                {
                    object tag = _layer.StartMultiAggregation();
                    try
                    {
                        // Seeding for start districts.
                        List<GeneratePoint> points = new List<GeneratePoint>();
                        // Only live, unlocked areas seed the start solution; after the locking
                        // above, these are the old districts' areas.
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                        {
                            if (_layer.IsDeletedOrGrouped_Impl(i) || _layer.IsObjectAggregationLocked_Unsorted_Impl(i))
                                continue;
                            points.Add(new GeneratePoint(i, _layer.GetGeoObjectCentroid_Unsorted_Impl(i)));
                        }
                        // The start solution is told where the new owners begin and how many there
                        // are.
                        GenerateStartSolution(points, optData, optData.OwnerLocked.Length - newCount, newCount, keepOwnerOwners);

                        // Recomputed because the start solution changed the assignment that the
                        // earlier values were based on.
                        optData.CalculateMemberValues();
                        optData.CalculateCurrentOwnerData();
                        optData.CalculateTargets();
                        if (keepOwnerOwners)
                        {
                            optData.InitOwnerOwners();
                        }

                        // Downhill optimization runs only when there are at least two new
                        // districts and fewer districts than areas; otherwise the start solution
                        // is committed as it is.
                        if (newCount > 1 && newCount < memberCount)
                        {
                            OptimizeDownhill(optData, true, null, null, null, double.PositiveInfinity, autoTimeout);
                            optData.CommitBest(tag);
                        }
                        else
                        {
                            optData.CommitCurrent(tag);
                        }
                    }
                    finally
                    {
                        // The multi-aggregation is closed even when seeding or optimization
                        // throws.
                        _layer.FinishMultiAggregation(tag);
                    }
                }
                // Only the areas locked for this run are released, leaving earlier user locks
                // intact.
                foreach (int i in splitMergeLocked.Keys)
                    _layer.SetObjectAggregationLocked_Unsorted_Impl(i, false, trans);
                return newCount;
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

        #endregion Public methods
    }
}
