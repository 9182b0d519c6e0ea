using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
namespace SymeLor.GeoMarketing.District
{
    /// <summary>
    /// District layer provider.
    /// </summary>
    /// <remarks>This layer creates related districts.</remarks>
    internal partial class DistrictLayer : IDistrictLayer
    {
        /// <summary>
        /// Balance each values, by moving sash borders between regions
        /// </summary>
        /// <param name="optimizationData"></param>
        /// <param name="maxLocalDisruption"></param>
        /// <param name="outerBorderAreas"></param>
        /// <param name="ownerNextTo"></param>
        /// <param name="centers"></param>
        /// <param name="radiusFactor"></param>
        /// <param name="fulfillmentValues"></param>
        /// <param name="locked"></param>
        /// <param name="pQueues"></param>
        /// <param name="dists"></param>
        /// <param name="currentOwnerCount"></param>
        /// <param name="maxOwnerCount"></param>
        /// <param name="anyChanged"></param>
        private void BalanceOwners(OptimizationData optimizationData,
            double maxLocalDisruption,
            Dictionary<int, bool>[] outerBorderAreas,
            bool[,] ownerNextTo,
            int[] centers,
            float[] radiusFactor,
            double[] fulfillmentValues,
            bool[] locked,
            PriorityQueue<float, DijkstraNode>[] pQueues,
            Dictionary<int, float>[] dists,
            Dictionary<int, int> currentOwnerCount,
            Dictionary<int, int> maxOwnerCount,
            ref bool anyChanged)
        {
            // Owners are processed from highest fulfillment (value/target) to lowest. Locked
            // owners keep fulfillment 0 and so come last.
            int[] ownerOrder = new int[pQueues.Length];
            double[] fulfillment = new double[pQueues.Length];

            for (int i = 0; i < pQueues.Length; i++)
            {
                ownerOrder[i] = i;
                if (!optimizationData.OwnerLocked[i])
                {
                    int ownerOwner = optimizationData.GetOwnerOwner(i);
                    double target = optimizationData.OwnerTarget[i];
                    if (optimizationData.MinMode && currentOwnerCount.ContainsKey(ownerOwner))
                    {
                        // In MinMode the target is scaled by max/current district count of the
                        // parent owner. Example: target 100, current 4, max 5 gives 125. This
                        // raises each district's share when more districts may be used.
                        target = optimizationData.OwnerTarget[i] / currentOwnerCount[ownerOwner] * maxOwnerCount[ownerOwner];
                    }
                    // A zero target gives Infinity or NaN here, and that affects the sort order.
                    fulfillment[i] = optimizationData.OwnerValue[i] / target;
                }
            }
            // Sorts ascending by fulfillment while keeping ownerOrder aligned. Reversing puts the
            // most fulfilled owner first.
            Array.Sort(fulfillment, ownerOrder);
            Array.Reverse(ownerOrder);

            //the more fulfilled targets appear first in fulfillment
            foreach (int ownerToIterate in ownerOrder)
            {
                //down below is max mode and up is min mode
                if (!optimizationData.OwnerLocked[ownerToIterate])
                {
                    // Work copy of the owner's outer border. It grows as neighbours of stolen
                    // members become candidates, which makes this a region-growing pass.
                    Dictionary<int, bool> goodMembers = new Dictionary<int, bool>(outerBorderAreas[ownerToIterate]);
                    Dictionary<int, bool> visitedMembers = new Dictionary<int, bool>();

                    while (goodMembers.Count > 0)
                    {
                        int ownerOwner = optimizationData.GetOwnerOwner(ownerToIterate);
                        double target = optimizationData.OwnerTarget[ownerToIterate];
                        if (optimizationData.MinMode && currentOwnerCount.ContainsKey(ownerOwner))
                        {
                            target = optimizationData.OwnerTarget[ownerToIterate] / currentOwnerCount[ownerOwner] * maxOwnerCount[ownerOwner];
                        }

                        // Growth stops once the value exceeds the target.
                        if (optimizationData.OwnerValue[ownerToIterate] > target)
                        {
                            //already balanced
                            break;
                        }
                        //select next member
                        int nextMember = -1;
                        // Takes an arbitrary first key. Dictionary order decides which border
                        // member is tried next.
                        foreach (int el in goodMembers.Keys)
                        {
                            nextMember = el;
                            break;
                        }
                        //move to bad members
                        goodMembers.Remove(nextMember);
                        // Visited members are never re-added, and that bounds the loop by the
                        // member count.
                        visitedMembers[nextMember] = true;

                        if (!locked[nextMember])
                        {
                            //of course ownerToIterate is an outerBorderOwner of it
                            //need to get the one that is an innerBorderOwner of it
                            int ownerToSteal = optimizationData.OwnerAssignment[nextMember];
                            // The losing owner must keep at least one member and must not be
                            // locked.
                            if (optimizationData.MemberLists[ownerToSteal].Count >= 2 && !optimizationData.OwnerLocked[ownerToSteal])
                            {
                                //get a good one that can be replaced by the other
                                if (optimizationData.OwnerSelected[ownerToSteal] || optimizationData.OwnerSelected[ownerToIterate])
                                {
                                    //disruption checking
                                    if (optimizationData.OriginalOwnerAssignment[nextMember] != ownerToSteal ||
                                        optimizationData.OwnerDisruptionCost[ownerToSteal] + optimizationData.MemberDisruptionCost[nextMember] <= maxLocalDisruption)
                                    {
                                        // Reports progress without values. A cancel request stops
                                        // the pass at once, and shifts already made remain.
                                        FireFeedback(optimizationData, ownerNextTo, -1, false);
                                        if (_endOptimization)
                                            return;
                                        double distanceScore = CalcDistanceScore(nextMember, ownerToSteal, ownerToIterate, pQueues, dists, radiusFactor, centers);
                                        //distance scoring: low values are good, 1 is the tipping point
                                        if (IsExclave(nextMember, optimizationData))
                                        {
                                            distanceScore = 0;
                                        }

                                        if (distanceScore < 1)
                                        {
                                            ShiftMember(nextMember, ownerToSteal, ownerToIterate, optimizationData, outerBorderAreas, ownerNextTo, locked);
                                            anyChanged = true;
                                            // Only graph neighbours with a valid index that are
                                            // not deleted or grouped, and that belong to the same
                                            // parent owner, join the candidate set.
                                            foreach (int otherMember in _distanceGraph.GetEdges_Direct(nextMember).Keys)
                                            {
                                                if (otherMember >= 0 && otherMember < optimizationData.OwnerAssignment.Length && !_layer.IsDeletedOrGrouped_Impl(otherMember) &&
                                                    !visitedMembers.ContainsKey(otherMember) &&
                                                    optimizationData.GetOwnerOwner(ownerToIterate) == optimizationData.GetOwnerOwner(optimizationData.OwnerAssignment[otherMember]))
                                                {
                                                    goodMembers[otherMember] = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Callers read the final owner values through fulfillmentValues.
            Array.Copy(optimizationData.OwnerValue, fulfillmentValues, fulfillmentValues.Length);
        }

        /// <summary>
        /// For each district, look at border and get within border members. Calc sash rotation effects (balance for both). 
        /// pick the best one and repeat.
        /// </summary>
        /// <param name="optimizationData"></param>
        /// <param name="maxLocalDisruption"></param>
        /// <param name="outerBorderAreas"></param>
        /// <param name="ownerNextTo"></param>
        /// <param name="centers"></param>
        /// <param name="radiusFactor"></param>
        /// <param name="locked"></param>
        /// <param name="pQueues"></param>
        /// <param name="dists"></param>
        private void OptimizeLocally(OptimizationData optimizationData,
            double maxLocalDisruption,
            Dictionary<int, bool>[] outerBorderAreas,
            bool[,] ownerNextTo,
            int[] centers,
            float[] radiusFactor,
            bool[] locked,
            PriorityQueue<float, DijkstraNode>[] pQueues,
            Dictionary<int, float>[] dists)
        {
            //collect all possible/wanted shifts
            List<ShiftDescription> goodShifts = new List<ShiftDescription>();
            // Collects every allowed border move first, then applies them in score order. Moves
            // are scored against the state before any shift.
            for (int ownerL = 0; ownerL < radiusFactor.Length; ownerL++)
            {
                if (!optimizationData.OwnerLocked[ownerL])
                {
                    foreach (int member in outerBorderAreas[ownerL].Keys)
                    {
                        if (!locked[member])
                        {
                            int ownerR = optimizationData.OwnerAssignment[member];
                            if (!optimizationData.OwnerLocked[ownerR])
                            {
                                //get a good one that can be replaced by the other
                                if (optimizationData.OwnerSelected[ownerL] || optimizationData.OwnerSelected[ownerR])
                                {
                                    FireFeedback(optimizationData, ownerNextTo, ownerL, false);
                                    if (_endOptimization)
                                        return;
                                    float distanceScore = CalcDistanceScore(member, ownerR, ownerL, pQueues, dists, radiusFactor, centers);
                                    int balanceScore = 0;
                                    // balanceScore counts how many sides benefit, from 0 to 2: the
                                    // giver above its upper target and the receiver below its
                                    // lower target.
                                    if (optimizationData.OwnerValue[ownerR] > optimizationData.OwnerUpperTarget[ownerR])
                                        balanceScore++;
                                    if (optimizationData.OwnerValue[ownerL] < optimizationData.OwnerLowerTarget[ownerL])
                                        balanceScore++;
                                    goodShifts.Add(new ShiftDescription(member, ownerL, balanceScore, distanceScore));
                                }
                            }
                        }
                    }
                }
            }

            //sort them by score
            goodShifts.Sort();

            //try to shift them while the shift budget is not used up
            int counter = radiusFactor.Length;
            foreach (ShiftDescription shift in goodShifts)
            {
                int ownerR = optimizationData.OwnerAssignment[shift.MemberIndex];
                if (optimizationData.OriginalOwnerAssignment[shift.MemberIndex] != ownerR ||
                    optimizationData.OwnerDisruptionCost[ownerR] + optimizationData.MemberDisruptionCost[shift.MemberIndex] <= maxLocalDisruption)
                {
                    // Earlier shifts may have changed the border, so a stale candidate is
                    // rechecked against the current outer border.
                    if (outerBorderAreas[shift.ToOwner].ContainsKey(shift.MemberIndex))
                    {
                        FireFeedback(optimizationData, ownerNextTo, shift.ToOwner, false);
                        if (_endOptimization)
                            return;

                        // Only shifts that strictly lower the balance measure are applied.
                        if (CalcBalanceChange(optimizationData, shift.MemberIndex, ownerR, shift.ToOwner, true) >= 0)
                            continue;

                        //using getexclave after the rotation for owner balance should be faster than checking all members for exclave
                        if (!CreatesExclave(shift.MemberIndex, optimizationData))
                        {
                            counter--;
                            ShiftMember(shift.MemberIndex, ownerR, shift.ToOwner, optimizationData, outerBorderAreas, ownerNextTo, locked);
                            if (counter <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if too few districts are used to solve all targets.
        /// If needed decrease used districts until criterion is met.
        /// </summary>
        /// <param name="optimizationData">DistrictLayer.OptimizationData instance.</param>
        /// <param name="minimumOwnerCounts">Minimum districts allowed per owner.</param>
        /// <param name="currentOwnerCounts">Current districts number per owner.</param>
        /// <param name="outerBorderAreas">Outer border areas per owner.</param>
        /// <param name="ownerNextTo">Information abouth adjacent owners.</param>
        /// <param name="radiusFactor">Radius factor for distanceValue calculation.</param>
        /// <param name="nextRecenterAt">Returns the district count, if districts were reduced. Recentering is meaningless in reduce step.</param>
        /// <returns>True, if any district count was changed.</returns>
        private bool ReduceOwnerCount(OptimizationData optimizationData,
            Dictionary<int, int> minimumOwnerCounts,
            Dictionary<int, int> currentOwnerCounts,
            Dictionary<int, bool>[] outerBorderAreas,
            bool[,] ownerNextTo,
            float[] radiusFactor,
            ref int nextRecenterAt
            )
        {
            bool anyChanged = false;
            Dictionary<int, bool> handledOwners = new Dictionary<int, bool>();
            // At most one merge per parent owner per call. handledOwners marks a parent owner
            // after its first active district is seen.
            for (int i = 0; i < optimizationData.OwnerKeys.Length; i++)
            {
                if (optimizationData.MemberLists[i].Count != 0 && !optimizationData.OwnerLocked[i])
                {
                    int ownerOwner = optimizationData.GetOwnerOwner(i);
                    if (!handledOwners.ContainsKey(ownerOwner))
                    {
                        handledOwners[ownerOwner] = true;
                        // A merge happens only when the parent owner's districts are within
                        // tolerance and there are more than its minimum.
                        if (optimizationData.CurrentOwnersOutsideTolerance(ownerOwner) <= 0 && minimumOwnerCounts[ownerOwner] < currentOwnerCounts[ownerOwner])
                        { //strict minimum-check single owner
                            //do we have to get rid of an owner? Merge smallest districts.
                            PairOf<int> willBeDeleted = new PairOf<int>(-1, -1);
                            double combinedValue = double.PositiveInfinity;
                            // Picks the adjacent pair of active, unlocked districts of this parent
                            // owner with the smallest combined value. The search starts at i, and
                            // earlier indices cannot belong to this parent owner.
                            for (int a = i; a < optimizationData.OwnerKeys.Length - 1; a++)
                            {
                                if (optimizationData.MemberLists[a].Count != 0 && !optimizationData.OwnerLocked[a])
                                {
                                    int owner1Owner = optimizationData.GetOwnerOwner(a);
                                    if (owner1Owner == ownerOwner)
                                    {
                                        for (int b = a + 1; b < optimizationData.OwnerKeys.Length; b++)
                                        {
                                            if (optimizationData.MemberLists[b].Count != 0 && !optimizationData.OwnerLocked[b])
                                            {
                                                owner1Owner = optimizationData.GetOwnerOwner(b);
                                                if (owner1Owner == ownerOwner && ownerNextTo[a, b] && optimizationData.OwnerValue[a] + optimizationData.OwnerValue[b] < combinedValue)
                                                {
                                                    willBeDeleted = new PairOf<int>(a, b);
                                                    combinedValue = optimizationData.OwnerValue[a] + optimizationData.OwnerValue[b];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // No adjacent pair found: nothing is merged, and the count stays above
                            // the minimum.
                            if (willBeDeleted[0] >= 0)
                            {
                                // Saves the assignment before the merge so it can be restored
                                // later.
                                optimizationData.RememberBestAssignment_Local(ownerOwner);

                                foreach (int member in optimizationData.MemberLists[willBeDeleted[1]].Keys)
                                {
                                    optimizationData.MemberLists[willBeDeleted[0]][member] = true;
                                }
                                optimizationData.MemberLists[willBeDeleted[1]].Clear();

                                for (int j = 0; j < optimizationData.OwnerAssignment.Length; j++)
                                {
                                    if (optimizationData.OwnerAssignment[j] == willBeDeleted[1])
                                    {
                                        optimizationData.OwnerAssignment[j] = willBeDeleted[0];
                                    }
                                }

                                optimizationData.OwnerValue[willBeDeleted[0]] += optimizationData.OwnerValue[willBeDeleted[1]];
                                optimizationData.OwnerValue[willBeDeleted[1]] = 0;
                                //detailed values and targets setting is done after optimization
                                if (optimizationData.DetailedOwnerValues != null)
                                {
                                    for (int k = 0; k < ObjectiveColumnCount; k++)
                                    {
                                        optimizationData.DetailedOwnerValues[willBeDeleted[0], k] += optimizationData.DetailedOwnerValues[willBeDeleted[1], k];
                                        optimizationData.DetailedOwnerValues[willBeDeleted[1], k] = 0;
                                    }
                                }
                                // The merged district inherits the summed radius factor, which is
                                // the inverse of the halving on split.
                                radiusFactor[willBeDeleted[0]] += radiusFactor[willBeDeleted[1]];

                                //copy array from original to avoid problem when removing elements during enumeration
                                int[] toBeDeleted = new int[outerBorderAreas[willBeDeleted[0]].Count];
                                outerBorderAreas[willBeDeleted[0]].Keys.CopyTo(toBeDeleted, 0);

                                foreach (int member in toBeDeleted)
                                {
                                    if (optimizationData.OwnerAssignment[member] == willBeDeleted[0])
                                    {
                                        outerBorderAreas[willBeDeleted[0]].Remove(member);
                                    }
                                }
                                // b's outer border joins a's, apart from members now owned by a.
                                foreach (int member in outerBorderAreas[willBeDeleted[1]].Keys)
                                {
                                    if (optimizationData.OwnerAssignment[member] != willBeDeleted[0])
                                    {
                                        outerBorderAreas[willBeDeleted[0]][member] = true;
                                    }
                                }
                                outerBorderAreas[willBeDeleted[1]].Clear();

                                // Adjacency of b is moved to a, then b is fully cleared. a's
                                // self-adjacency created by a-b is removed last.
                                for (int j = 0; j < optimizationData.OwnerKeys.Length; j++)
                                {
                                    if (ownerNextTo[willBeDeleted[1], j])
                                    {
                                        ownerNextTo[willBeDeleted[0], j] = true;
                                        ownerNextTo[j, willBeDeleted[0]] = true;
                                    }
                                }
                                for (int j = 0; j < optimizationData.OwnerKeys.Length; j++)
                                {
                                    ownerNextTo[willBeDeleted[1], j] = false;
                                    ownerNextTo[j, willBeDeleted[1]] = false;
                                }
                                ownerNextTo[willBeDeleted[0], willBeDeleted[0]] = false;

                                // Fewer districts make the MaxMode objective incomparable, so the
                                // best value is reset.
                                if (optimizationData.MaxMode)
                                {
                                    optimizationData.BestObjectiveValue = double.PositiveInfinity;
                                    if (optimizationData.BestObjectiveValues_OwnerOwner != null)
                                    {
                                        optimizationData.BestObjectiveValues_OwnerOwner[ownerOwner] = double.PositiveInfinity;
                                    }
                                }
                                
                                // The count goes down only after the data is merged.
                                currentOwnerCounts[ownerOwner]--;
                                nextRecenterAt = 1;    //in case the number of districts is reduced after BalanceOwners, recentering will have a bad effect
                                anyChanged = true;
                            }
                        }
                    }
                }
            }

            return anyChanged;
        }

        /// <summary>
        /// Check if too much districts are used to solve the targets.
        /// If needed increase used districts until criterion is met.
        /// </summary>
        /// <param name="optimizationData">DistrictLayer.OptimizationData instance.</param>
        /// <param name="maximumOwnerCounts">Maximum districts allowed per owner.</param>
        /// <param name="currentOwnerCounts">Current districts number per owner.</param>
        /// <param name="outerBorderAreas">Outer border areas per owner.</param>
        /// <param name="ownerNextTo">Information abouth adjacent owners.</param>
        /// <param name="radiusFactor">Radius factor for distanceValue calculation.</param>
        /// <param name="nextRecenterAt">Returns the district count, if districts were increased. Recentering is meaningless in increase step.</param>
        /// <returns>True, if any district count was changed.</returns>
        private bool IncreaseOwnerCount(OptimizationData optimizationData,
            Dictionary<int, int> maximumOwnerCounts,
            Dictionary<int, int> currentOwnerCounts,
            Dictionary<int, bool>[] outerBorderAreas,
            bool[,] ownerNextTo,
            float[] radiusFactor,
            ref int nextRecenterAt
            )
        {
            bool anyChanged = false;
            Dictionary<int, bool> handledOwners = new Dictionary<int, bool>();
            // Only districts from NewOwnersStartAt onward are scanned. Each parent owner gets at
            // most one split per call.
            for (int i = optimizationData.NewOwnersStartAt; i < optimizationData.OwnerKeys.Length; i++)             //handle all new owner districts
            {
                if (optimizationData.MemberLists[i].Count != 0 && !optimizationData.OwnerLocked[i])         //active owners, virtual districts are on top
                {
                    int ownerOwner = optimizationData.GetOwnerOwner(i);
                    if (!handledOwners.ContainsKey(ownerOwner))
                    {
                        handledOwners[ownerOwner] = true;
                        // A split happens only when all districts are within tolerance and the
                        // count is below the maximum.
                        if (optimizationData.CurrentOwnersOutsideTolerance(ownerOwner) <= 0 && maximumOwnerCounts[ownerOwner] > currentOwnerCounts[ownerOwner])
                        {   //strict maximum-check single owner
                            //need max, look for next large district from same owner
                            int willBeDivided = -1;
                            double maxValue = double.NegativeInfinity;
                            for (int j = i; j < optimizationData.OwnerKeys.Length; j++)
                            {
                                // A district needs at least two members to be split into two
                                // non-empty parts.
                                if (optimizationData.MemberLists[j].Count >= 2 && !optimizationData.OwnerLocked[j])         //active owners, virtual districts are on top and single member district have no effect
                                {
                                    int owner1Owner = optimizationData.GetOwnerOwner(j);
                                    if (owner1Owner == ownerOwner)
                                    {
                                        if (optimizationData.OwnerValue[j] > maxValue)
                                        {
                                            willBeDivided = j;
                                            maxValue = optimizationData.OwnerValue[j];
                                        }
                                    }
                                }
                            }
                            if (willBeDivided >= 0)
                            {
                                optimizationData.RememberBestAssignment_Local(ownerOwner);

                                // With no free district slot, the method returns at once and the
                                // remaining parent owners are not handled.
                                int emptyOwner = GetEmptyOwner(optimizationData);
                                if (emptyOwner < 0)
                                {
                                    return anyChanged;
                                }
                                optimizationData.SetOwnerOwner(emptyOwner, ownerOwner);
                                // Members chosen by the balanced two-seed growth go to the new
                                // district.
                                List<int> assignToEmpty = BFS_Split(optimizationData.MemberLists[willBeDivided], optimizationData.MemberValue);
                                foreach (int el in assignToEmpty)
                                {
                                    optimizationData.MemberLists[emptyOwner][el] = true;
                                    optimizationData.MemberLists[willBeDivided].Remove(el);
                                    optimizationData.OwnerAssignment[el] = emptyOwner;
                                    optimizationData.OwnerValue[emptyOwner] += optimizationData.MemberValue[el];
                                    optimizationData.OwnerValue[willBeDivided] -= optimizationData.MemberValue[el];
                                    //detailed values and targets setting is done after optimization
                                    if (optimizationData.DetailedOwnerValues != null)
                                    {
                                        for (int k = 0; k < ObjectiveColumnCount; k++)
                                        {
                                            optimizationData.DetailedOwnerValues[emptyOwner, k] += optimizationData.DetailedMemberValues[el, k];
                                            optimizationData.DetailedOwnerValues[willBeDivided, k] -= optimizationData.DetailedMemberValues[el, k];
                                        }
                                    }
                                }

                                // Both halves get half the old radius factor. Example: 4 becomes 2
                                // and 2.
                                radiusFactor[emptyOwner] = radiusFactor[willBeDivided] = radiusFactor[willBeDivided] / 2;

                                // Old border keys are kept so their borders can be rebuilt after
                                // clearing.
                                int[] removeAll = new int[outerBorderAreas[willBeDivided].Count];
                                outerBorderAreas[willBeDivided].Keys.CopyTo(removeAll, 0);

                                //remove all border areas
                                outerBorderAreas[willBeDivided].Clear();

                                // All adjacency of the split district is dropped, then rebuilt
                                // from the old border and both halves' members.
                                for (int j = 0; j < optimizationData.OwnerKeys.Length; j++)
                                {
                                    ownerNextTo[willBeDivided, j] = false;
                                    ownerNextTo[j, willBeDivided] = false;
                                }
                                //and re-add them if they still are
                                foreach (int member in removeAll)
                                {
                                    UpdateBorders(member, optimizationData, outerBorderAreas, ownerNextTo);
                                }
                                foreach (int member in optimizationData.MemberLists[willBeDivided].Keys)
                                {
                                    UpdateBorders(member, optimizationData, outerBorderAreas, ownerNextTo);
                                }
                                foreach (int member in optimizationData.MemberLists[emptyOwner].Keys)
                                {
                                    UpdateBorders(member, optimizationData, outerBorderAreas, ownerNextTo);
                                }

                                // More districts make the MinMode best objective incomparable, so
                                // it is reset.
                                if (optimizationData.MinMode)
                                {
                                    optimizationData.BestObjectiveValue = double.PositiveInfinity;
                                    if (optimizationData.BestObjectiveValues_OwnerOwner != null)
                                    {
                                        optimizationData.BestObjectiveValues_OwnerOwner[ownerOwner] = double.PositiveInfinity;
                                    }
                                }
                                currentOwnerCounts[ownerOwner]++;  //after adding empty owner, so no continous shift towards starting offset
                                nextRecenterAt = 1;    //in case the number of districts is increased after BalanceOwners, recentering will have a bad effect
                                anyChanged = true;
                            }
                        }
                    }
                }
            }

            return anyChanged;
        }

        /// <summary>
        /// Check if all members of given member border a district, where the owner has changed.
        /// </summary>
        /// <param name="member">Member index for validation.</param>
        /// <param name="optData">DistrictLayer.OptimizationData instance.</param>
        /// <param name="outerBorderAreas">Outer border areas per owner.</param>
        /// <param name="ownerNextTo">Information abouth adjacent owners.</param>
        private void UpdateBorders(int member, OptimizationData optData, Dictionary<int, bool>[] outerBorderAreas, bool[,] ownerNextTo)
        {
            // Adds member to the outer border of every other owner it touches and marks both
            // owners as adjacent. Nothing is removed here.
            int owner = optData.OwnerAssignment[member];
            foreach (var item in _distanceGraph.GetEdges_Direct(member))
            {
                if (item.Key >= 0 && item.Key < optData.OwnerAssignment.Length)
                {
                    int neighborOwner = optData.OwnerAssignment[item.Key];
                    // Negative owner values mean unassigned. They get no border entries and no
                    // adjacency.
                    if (owner != neighborOwner && neighborOwner >= 0)
                    {
                        outerBorderAreas[neighborOwner][member] = true;
                        if (owner >= 0)
                        {
                            ownerNextTo[owner, neighborOwner] = true;
                            ownerNextTo[neighborOwner, owner] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Split a member list into two parts, grown from two random seed members.
        /// </summary>
        /// <remarks>
        /// Each part grows over its neighbours; the part with the smaller value sum grows next.
        /// </remarks>
        /// <param name="memberList">Member list of the district, that will be devided.</param>
        /// <param name="memberValues">Member values for value calculation.</param>
        /// <returns>New member assignment for one new district.</returns>
        private List<int> BFS_Split(Dictionary<int, bool> memberList, double[] memberValues)
        {
            // handledMembers maps each member to its side: false for seed 1, which stays, and true
            // for seed 2, which moves to the new district.
            Dictionary<int, bool> handledMembers = new Dictionary<int, bool>();
            List<int> res = new List<int>();

            //get seed members
            double sum1 = 0;
            double sum2 = 0;
            PairOf<int> seeds = GetRandomPair(memberList);
            Queue<int> neighbors1 = new Queue<int>();
            Queue<int> neighbors2 = new Queue<int>();
            BFS_Add(seeds[0], handledMembers, false, neighbors1, ref sum1, memberValues, memberList);
            BFS_Add(seeds[1], handledMembers, true, neighbors2, ref sum2, memberValues, memberList);
            // The lighter side grows first. When one frontier is empty, the other keeps growing,
            // so every reachable member is assigned.
            while (neighbors1.Count > 0 || neighbors2.Count > 0)
            {
                if (neighbors1.Count == 0)
                {
                    BFS_Add(neighbors2.Dequeue(), handledMembers, true, neighbors2, ref sum2, memberValues, memberList);
                    continue;
                }

                if (neighbors2.Count == 0)
                {
                    BFS_Add(neighbors1.Dequeue(), handledMembers, false, neighbors1, ref sum1, memberValues, memberList);
                    continue;
                }

                if (sum1 < sum2)
                {
                    BFS_Add(neighbors1.Dequeue(), handledMembers, false, neighbors1, ref sum1, memberValues, memberList);
                }
                else
                {
                    BFS_Add(neighbors2.Dequeue(), handledMembers, true, neighbors2, ref sum2, memberValues, memberList);
                }
            }

            // Members not connected to either seed stay in the old district.
            foreach (var item in handledMembers)
            {
                if (item.Value)
                {
                    res.Add(item.Key);
                }
            }

            return res;
        }

        /// <summary>
        /// Add a new member to the district, while a new district is split off.
        /// </summary>
        /// <param name="memberToAdd">Member index to add.</param>
        /// <param name="handledMembers">Members in both districts.</param>
        /// <param name="setValue">Flag to indicate, if member index is in open new district.</param>
        /// <param name="neighbors">Neighbor members that are still not assigned.</param>
        /// <param name="sum">Summarized district value</param>
        /// <param name="memberValues">Member value.</param>
        /// <param name="validMembers">Members in old district.</param>
        private void BFS_Add(int memberToAdd,
            Dictionary<int, bool> handledMembers,
            bool setValue,
            Queue<int> neighbors,
            ref double sum,
            double[] memberValues,
            Dictionary<int, bool> validMembers)
        {
            // A member may be queued more than once. Only its first add counts.
            if (handledMembers.ContainsKey(memberToAdd))
            {
                return;
            }

            handledMembers[memberToAdd] = setValue;
            sum = sum + memberValues[memberToAdd];
            foreach (KeyValuePair<int, float> item in _distanceGraph.GetEdges_Direct(memberToAdd))
            {
                // Growth stays within the district being split.
                if (validMembers.ContainsKey(item.Key) && !handledMembers.ContainsKey(item.Key))
                {
                    neighbors.Enqueue(item.Key);
                }
            }
        }

        /// <summary>
        /// Get two random numbers.
        /// </summary>
        /// <param name="memberList">Dictionary with member indexes and their assignments.</param>
        /// <returns>Paired output for two random numbers.</returns>
        private PairOf<int> GetRandomPair(Dictionary<int, bool> memberList)
        {
            PairOf<int> res = new PairOf<int>(0, 0);
            int firstPosition = -1;
            int secondPosition = -1;

            // Needs at least two members, otherwise this loop never ends.
            while (firstPosition == secondPosition) //assure different numbers
            {
                // Two distinct positions are drawn uniformly and then mapped to keys by
                // enumeration order.
                firstPosition = random.Next(memberList.Count);
                secondPosition = random.Next(memberList.Count);
            }
            int counter = 0;
            foreach (int el in memberList.Keys)
            {
                if (counter == firstPosition)
                    res[0] = el;
                else if (counter == secondPosition)
                    res[1] = el;
                counter++;
            }

            return res;
        }

        /// <summary>
        /// Get owner index for an owner that has no member.
        /// </summary>
        /// <param name="optimizationData">DistrictLayer.OptimizationData instance.</param>
        /// <returns>Empty owner index.</returns>
        private int GetEmptyOwner(OptimizationData optimizationData)
        {
            for (int i = optimizationData.NewOwnersStartAt; i < optimizationData.OwnerKeys.Length; i++)
            {
                if (optimizationData.MemberLists[i].Count == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Calculate score for an owner rotation.
        /// </summary>
        /// <param name="member">Member index to score borderline shift.</param>
        /// <param name="fromOwner">Old owner assignment.</param>
        /// <param name="toOwner">New owner assignment</param>
        /// <param name="pQueues">Dijkstra priority queues</param>
        /// <param name="dists">Dijkstra dists</param>
        /// <param name="radiusFactors">Region radius factors.</param>
        /// <param name="centers">District centers.</param>
        /// <returns>Score for borderline shift</returns>
        private float CalcDistanceScore(int member,
            int fromOwner,
            int toOwner,
            PriorityQueue<float, DijkstraNode>[] pQueues,
            Dictionary<int, float>[] dists,
            float[] radiusFactors,
            int[] centers)
        {
            // Distances are lazily expanded per owner. An unreachable member gives +Infinity, so
            // the score becomes Infinity or NaN, and neither passes the "< 1" test.
            float distLeftToMember = GetRoutedDistance(member, pQueues[fromOwner], dists[fromOwner]);
            float distRightToMember = GetRoutedDistance(member, pQueues[toOwner], dists[toOwner]);
            // Distance between the two centres, measured on fromOwner's search so that both legs
            // share one metric.
            float distLeftToRight = GetRoutedDistance(centers[toOwner], pQueues[fromOwner], dists[fromOwner]);
            // The share of the centre-to-centre distance that belongs to fromOwner grows with its
            // radius factor. Example: factors 2 and 1 over distance 90 give inside 60 and outside
            // 30.
            float insideMaxRight = distLeftToRight * radiusFactors[fromOwner] / (radiusFactors[fromOwner] + radiusFactors[toOwner]);
            float outsideMaxRight = distLeftToRight - insideMaxRight;
            // Score is (dR/dL)^2 scaled by (inside/outside)^2, where inside and outside split the
            // centre-to-centre distance by the two radius factors. Example: equal factors give
            // inside = outside, so the score is (dR/dL)^2 and 1 means equally far from both
            // centres. With dR 3 and dL 4 the score is 0.5625 and the shift is wanted.
            return distRightToMember * distRightToMember / (outsideMaxRight * outsideMaxRight) / (distLeftToMember * distLeftToMember) * (insideMaxRight * insideMaxRight);
        }

        /// <summary>
        /// Decide, if a member would create an exclave.
        /// If the member is an isolated member (no graph edges), the member result will be false.
        /// The number of visited member to exceed is to check if some fast tracking can happen
        /// </summary>
        /// <param name="member">Member index to check.</param>
        /// <param name="optData">DistrictLayer.OptimizationData instance.</param>
        /// <returns>True, if exclave would be created, false otherwise.</returns>
        private bool CreatesExclave(int member, OptimizationData optData)
        {
            // Decides whether taking member out of its owner would disconnect the remaining
            // members that neighbour it. The first same-owner neighbour is the search start, and
            // all others must be reached from it.
            int owner = optData.OwnerAssignment[member];
            Deque<int> nextToVisit = new Deque<int>();
            Dictionary<int, bool> otherNeighbors = new Dictionary<int, bool>();
            Dictionary<int, bool> visitedMembers = new Dictionary<int, bool>();
            visitedMembers[member] = true;
            foreach (KeyValuePair<int, float> outer in _distanceGraph.GetEdges_Direct(member))
            {
                if (outer.Key >= 0 && outer.Key < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(outer.Key) && optData.OwnerAssignment[outer.Key] == owner)
                {
                    if (nextToVisit.Count == 0)
                    {
                        nextToVisit.EnqueueBack(outer.Key);
                        visitedMembers[outer.Key] = true;
                    }
                    else
                    {
                        //remaining same-owner neighbors must be reached from the first one
                        otherNeighbors[outer.Key] = true;
                    }
                }
            }
            // With zero or one same-owner neighbour, removal cannot split the owner's
            // neighbourhood.
            if (otherNeighbors.Count == 0) //there is no other member
            {
                return false;
            }

            while (nextToVisit.Count > 0)
            {
                int node = nextToVisit.DequeueFront();
                foreach (KeyValuePair<int, float> neighbor in _distanceGraph.GetEdges_Direct(node))
                {
                    if (neighbor.Key >= 0 && neighbor.Key < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(neighbor.Key) && !visitedMembers.ContainsKey(neighbor.Key) && optData.OwnerAssignment[neighbor.Key] == owner)
                    {
                        // Reaching another neighbour of member moves it to the front, so the
                        // search spreads around member's edge first. It stops as soon as all
                        // neighbours are found, without flooding the whole district.
                        if (otherNeighbors.ContainsKey(neighbor.Key))
                        {
                            otherNeighbors.Remove(neighbor.Key);
                            if (otherNeighbors.Count == 0)
                            {
                                //started at the edge, so no visit to inside is needed if all members can be iterated. (speedup reason, graphs members are in districts)
                                return false;
                            }
                            else
                            {
                                //because it's an edge, visit that other node and don't try to visit
                                nextToVisit.EnqueueFront(neighbor.Key);
                                visitedMembers[neighbor.Key] = true;
                            }
                        }
                        else
                        {
                            nextToVisit.EnqueueBack(neighbor.Key);
                            visitedMembers[neighbor.Key] = true;
                        }
                    }
                }
            }

            // Some neighbour could not be reached without passing through member, so removing it
            // would cut the district.
            return true;
        }

        /// <summary>
        /// Get routed distance for a give member in a owner region.
        /// </summary>
        /// <param name="member">Member index.</param>
        /// <param name="pQueue">Dijkstra priority queue</param>
        /// <param name="dists">Dijkstra dists.</param>
        /// <returns>Distance from member to center</returns>
        private float GetRoutedDistance(int member, PriorityQueue<float, DijkstraNode> pQueue, Dictionary<int, float> dists)
        {
            // Distances already settled are cached in dists. The queue keeps its frontier between
            // calls, so later lookups resume the same Dijkstra run instead of restarting it.
            if (dists.ContainsKey(member))
                return dists[member];
            while (pQueue.Count > 0)
            {
                KeyValuePair<float, DijkstraNode> dequeued = pQueue.Dequeue();
                // Stale duplicates are skipped, because a node can be enqueued several times with
                // different costs and only its first dequeue is final.
                if (!dists.ContainsKey(dequeued.Value.NodeIndex))
                {
                    dists[dequeued.Value.NodeIndex] = dequeued.Key;
                    foreach (KeyValuePair<int, float> edge in _distanceGraph.GetEdges_Direct(dequeued.Value.NodeIndex))
                    {
                        if (!dists.ContainsKey(edge.Key))
                        {
                            float edgeValue = dequeued.Key + edge.Value;
                            int currentRegion = dequeued.Value.RegionID;
                            // Crossing into another structuring region costs a fixed penalty, a
                            // percentage of the region diameter. Example: weight 50 and diameter
                            // 2000 add 1000 per crossing.
                            if (_structuringRegionsWeight > 0 &&
                                edge.Key >= 0 && edge.Key < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(edge.Key) &&
                                _structuringRegionAssignment[edge.Key] != dequeued.Value.RegionID)
                            {
                                edgeValue += (float)(_structuringRegionsWeight / 100.0 * _structuringRegionsDiameter);
                                // The node carries the region it was reached in, so the penalty is
                                // charged on every crossing and not just against the centre's
                                // region.
                                currentRegion = _structuringRegionAssignment[edge.Key];
                            }

                            pQueue.Enqueue(edgeValue, new DijkstraNode(edge.Key, currentRegion));
                        }
                    }
                    // The result is returned only after the node's edges are expanded, so the
                    // queue stays consistent for the next lookup.
                    if (dequeued.Value.NodeIndex == member)
                    {
                        return dequeued.Key;
                    }
                }
            }

            // The whole graph was exhausted without reaching the member.
            return float.PositiveInfinity;
        }

        /// <summary>
        /// Fire feedback for GUI to provide current optimization state.
        /// </summary>
        /// <param name="optimizationData">DistrictLayer.OptimizationData instance.</param>
        /// <param name="ownerNextTo">Information abouth adjacent owners.</param>
        /// <param name="markOwner">Returns marked index for a pertucular owner.</param>
        /// <param name="updateValues">Flag for turn on/off value updating.</param>
        private void FireFeedback(OptimizationData optimizationData, bool[,] ownerNextTo, int markOwner = -1, bool updateValues = true)
        {
            // Without a listener nothing is computed.
            if (_optimizeFeedback != null)
            {
                if (updateValues)
                {
                    int selectedIndex = -1;
                    List<Object[]> res = new List<object[]>();
                    for (int i = 0; i < optimizationData.OwnerKeys.Length; i++)
                    {
                        // Locked and empty owners are never reported.
                        if (!optimizationData.OwnerLocked[i] && optimizationData.MemberLists[i].Count != 0)
                        {
                            //unselected owners are only reported if they border a selected owner
                            if (!optimizationData.OwnerSelected[i])
                            {
                                bool hasSelectedNeighbor = false;
                                for (int j = 0; j < optimizationData.OwnerKeys.Length; j++)
                                {
                                    if (ownerNextTo[i, j] && optimizationData.OwnerSelected[j])
                                    {
                                        hasSelectedNeighbor = true;
                                        break;
                                    }
                                }

                                if (!hasSelectedNeighbor) continue;
                            }

                            // selectedIndex is the row position in the reported list, not the
                            // owner index.
                            if (markOwner == i)
                            {
                                selectedIndex = res.Count;
                            }
                            Object[] newObj = new Object[2];
                            if (optimizationData.MinMode)
                            {
                                // Each row shows the percentage of each detailed target and
                                // combines columns with max or min, depending on mode and
                                // CombineOr.
                                if (optimizationData.CombineOr)
                                {
                                    double coefficient = double.NegativeInfinity;
                                    for (int j = 0; j < optimizationData.DetailedOwnerTargets.Length; j++)
                                    {
                                        coefficient = Math.Max(coefficient,
                                            optimizationData.DetailedOwnerValues[i, j] / optimizationData.DetailedOwnerTargets[j] * 100);
                                    }
                                    newObj[0] = coefficient;
                                }
                                else
                                {
                                    double coefficient = double.PositiveInfinity;
                                    for (int j = 0; j < optimizationData.DetailedOwnerTargets.Length; j++)
                                    {
                                        coefficient = Math.Min(coefficient,
                                            optimizationData.DetailedOwnerValues[i, j] / optimizationData.DetailedOwnerTargets[j] * 100);
                                    }
                                    newObj[0] = coefficient;
                                }
                            }
                            else if (optimizationData.MaxMode)
                            {
                                if (optimizationData.CombineOr)
                                {
                                    double coefficient = double.PositiveInfinity;
                                    for (int j = 0; j < optimizationData.DetailedOwnerTargets.Length; j++)
                                    {
                                        coefficient = Math.Min(coefficient,
                                            optimizationData.DetailedOwnerValues[i, j] / optimizationData.DetailedOwnerTargets[j] * 100);
                                    }
                                    newObj[0] = coefficient;
                                }
                                else
                                {
                                    double coefficient = double.NegativeInfinity;
                                    for (int j = 0; j < optimizationData.DetailedOwnerTargets.Length; j++)
                                    {
                                        coefficient = Math.Max(coefficient,
                                            optimizationData.DetailedOwnerValues[i, j] / optimizationData.DetailedOwnerTargets[j] * 100);
                                    }
                                    newObj[0] = coefficient;
                                }
                            }
                            else
                            {
                                // Equal value and target, including 0/0, show exactly 100 and
                                // avoid NaN.
                                if (optimizationData.OwnerValue[i] == optimizationData.OwnerTarget[i])
                                {
                                    newObj[0] = 100.0;
                                }
                                else
                                {
                                    newObj[0] = 100.0 * optimizationData.OwnerValue[i] / optimizationData.OwnerTarget[i];
                                }
                            }
                            newObj[1] = optimizationData.OwnerNames[i];
                            res.Add(newObj);
                        }
                    }
                    _optimizeFeedback(res.ToArray(), selectedIndex);
                }
                else
                {
                    _optimizeFeedback(null, -1);
                }
            }

        }

        /// <summary>
        /// Get a value, if the member belongs to a district, that can be created as an exclave.
        /// </summary>
        /// <param name="member">Member index.</param>
        /// <param name="optData">DistrictLayer.OptimizationData instance.</param>
        /// <returns>True, if the connected part holds less than half of the district members, otherwise false.</returns>
        private bool IsExclave(int member, OptimizationData optData)
        {
            // Flood fill over same-owner members from member. Integer halving means a 5-member
            // owner needs only 2 connected members to count as not an exclave.
            int owner = optData.OwnerAssignment[member];

            Dictionary<int, bool> visitedMembers = new Dictionary<int, bool>();
            Stack<int> memberStack = new Stack<int>();
            memberStack.Push(member);
            visitedMembers[member] = true;

            while (memberStack.Count > 0)
            {
                int current = memberStack.Pop();
                foreach (KeyValuePair<int, float> neighbor in _distanceGraph.GetEdges_Direct(current))
                {
                    if (!visitedMembers.ContainsKey(neighbor.Key) && neighbor.Key >= 0 &&
                        neighbor.Key < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(neighbor.Key) && optData.OwnerAssignment[neighbor.Key] == owner)
                    {
                        memberStack.Push(neighbor.Key);
                        visitedMembers[neighbor.Key] = true;
                    }
                }

                // Early exit once the connected part reaches half of the owner, so large districts
                // are not fully traversed.
                if (visitedMembers.Count >= optData.MemberLists[owner].Count / 2)
                {
                    return false;
                }
            }

            // For owners of 0 or 1 members the half is 0, so the result is always false.
            return visitedMembers.Count < optData.MemberLists[owner].Count / 2;
        }

        /// <summary>
        /// Shift a member from one owner to another.
        /// </summary>
        /// <param name="member">Member index.</param>
        /// <param name="fromOwner">Old owner index.</param>
        /// <param name="toOwner">New owner index.</param>
        /// <param name="optData">DistrictLayer.OptimizationData instance.</param>
        /// <param name="outerBorderAreas">Outer border areas per owner.</param>
        /// <param name="ownerNextTo">Information abouth adjacent owners.</param>
        /// <param name="locked">Flag to decide if a member can be locked to its district.</param>
        private void ShiftMember(int member, int fromOwner, int toOwner, OptimizationData optData,
            Dictionary<int, bool>[] outerBorderAreas, bool[,] ownerNextTo, bool[] locked)
        {
            // Forwards with true. The eight-argument overload it calls is not in this file.
            ShiftMember(member, fromOwner, toOwner, optData, outerBorderAreas, ownerNextTo, true, locked);
        }

        /// <summary>
        /// Single member shift process
        /// </summary>
        /// <param name="member">Member index</param>
        /// <param name="fromOwner">previous district index</param>
        /// <param name="toOwner">new district index</param>
        /// <param name="optData">DistrictLayer.OptimizationData instance</param>
        private void ShiftMember(int member, int fromOwner, int toOwner, OptimizationData optData)
        {
            // A negative fromOwner means the member was unassigned, so there is nothing to
            // subtract.
            if (fromOwner >= 0)
            {
                optData.MemberLists[fromOwner].Remove(member);
            }
            optData.OwnerAssignment[member] = toOwner;
            optData.MemberLists[toOwner][member] = true;

            if (fromOwner >= 0)
            {
                optData.OwnerValue[fromOwner] -= optData.MemberValue[member];
                if (optData.DetailedOwnerValues != null)
                {
                    for (int i = 0; i < optData.DetailedOwnerValues.GetLength(1); i++)
                    {
                        optData.DetailedOwnerValues[fromOwner, i] -= optData.DetailedMemberValues[member, i];
                    }
                }
            }
            optData.OwnerValue[toOwner] += optData.MemberValue[member];
            if (optData.DetailedOwnerValues != null)
            {
                for (int i = 0; i < optData.DetailedOwnerValues.GetLength(1); i++)
                {
                    optData.DetailedOwnerValues[toOwner, i] += optData.DetailedMemberValues[member, i];
                }
            }
        }
    }
}
