/*
 * Shifts border members between owners along a pressure gradient, checks whether a single shift
 * keeps owner totals inside their targets, estimates per-parent minimum and maximum owner counts
 * before optimisation, and recomputes owner centres. BalanceByPressure builds an owner adjacency
 * graph, smooths a pressure signal over it, and then moves members from higher-pressure to
 * lower-pressure owners, using ShiftIsValid, CreatesExclave and ShiftMember for each accepted
 * move. RecenterOwners can also re-pair new owners with candidate locations and derive their value
 * targets from those locations. Every long loop calls FireFeedback and stops as soon as
 * _endOptimization is set, leaving any changes made so far in place.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.District
{
    /// <summary>
    /// District Layer
    /// </summary>
    internal partial class DistrictLayer : Interfaces.District.IDistrictLayer
    {
        /// <summary>
        /// Each call runs one pressure pass and sets anyChanged to true when at least one member
        /// moves; it never resets it to false. Only optimizationData, maxLocalDisruption,
        /// outerBorderAreas, ownerNextTo, centers, radiusFactor, locked, pQueues and dists are read
        /// here. outerBorderAreas, ownerNextTo and locked are passed on to ShiftMember, so later
        /// candidates in the same pass see their updated state.
        /// </summary>
        private void BalanceByPressure(OptimizationData optimizationData, double maxLocalDisruption,
            Dictionary<int, bool>[] outerBorderAreas, bool[,] ownerNextTo, int[] centers, float[] radiusFactor,
            int globalRound, double[] fulfillmentValues, bool[] locked, PriorityQueue<float, DijkstraNode>[] pQueues,
            Dictionary<int, float>[] dists, Dictionary<int, int> currentOwnerCounts, Dictionary<int, int> minmaxOwnerCounts, ref bool anyChanged)
        {
            // One vertex per owner index up to pQueues.Length; its edges come straight from the
            // ownerNextTo matrix, so the matrix must be at least that size in both dimensions.
            OwnerGraphVertex[] ownerGraph = new OwnerGraphVertex[pQueues.Length];
            for (int owner = 0; owner < pQueues.Length; owner++) 
            {
                if (optimizationData.OwnerLocked[owner])
                {
                    ownerGraph[owner] = new OwnerGraphVertex(owner);
                }
                else
                {
                    // A locked owner gets the one-argument constructor whatever its value. An
                    // unlocked owner gets a seed of 1 when its value is above its upper target, -1
                    // when below its lower target, and the one-argument constructor otherwise.
                    if (optimizationData.OwnerValue[owner] > optimizationData.OwnerUpperTarget[owner])
                    {
                        ownerGraph[owner] = new OwnerGraphVertex(owner, 1);
                    }
                    else if (optimizationData.OwnerValue[owner] < optimizationData.OwnerLowerTarget[owner])
                    {
                        ownerGraph[owner] = new OwnerGraphVertex(owner, -1);
                    }
                    else
                    {
                        ownerGraph[owner] = new OwnerGraphVertex(owner);
                    }
                }
                // Edges are added in one direction per row, so the graph is symmetric only if
                // ownerNextTo is.
                for (int otherOwner = 0; otherOwner < pQueues.Length; otherOwner++) 
                {
                    if (ownerNextTo[owner, otherOwner])
                    {
                        ownerGraph[owner].AddNeighbor(otherOwner);
                    }
                }
            }

            // Twenty synchronous averaging rounds. New values go into pressures and are only
            // copied back after the whole round, so each owner's average uses the previous round's
            // neighbour values regardless of loop order.
            double[] pressures = new double[ownerGraph.Length];
            for (int stepsToConvergence = 0; stepsToConvergence < 20; stepsToConvergence++)
            {
                for (int owner = 0; owner < ownerGraph.Length; owner++)
                {
                    if (ownerGraph[owner] != null)
                    {
                        // A vertex reporting FixedPressure keeps its current pressure. Any other
                        // vertex becomes the mean of its own and its neighbours' pressures, for
                        // example own 0 with neighbours 1 and 1 gives (0+1+1)/3 = 0.667.
                        pressures[owner] = ownerGraph[owner].Pressure;
                        if (!ownerGraph[owner].FixedPressure)
                        {
                            foreach (int neighbor in ownerGraph[owner].Neighbors)
                            {
                                pressures[owner] += ownerGraph[neighbor].Pressure;
                            }
                            // The divisor counts the owner itself, so an owner without neighbours
                            // keeps its own pressure.
                            pressures[owner] /= ownerGraph[owner].Neighbors.Count + 1;
                        }
                    }
                }
                for (int owner = 0; owner < ownerGraph.Length; owner++)
                {
                    if (ownerGraph[owner] != null)
                    {
                        ownerGraph[owner].Pressure = pressures[owner];
                    }
                }
            }

            // Candidates are collected first and only applied after sorting, so the order of moves
            // depends on the distance score rather than on owner index order.
            List<ShiftDescription> possibleShifts = new List<ShiftDescription>();
            for (int owner = 0; owner < radiusFactor.Length; owner++)
            {
                if (optimizationData.OwnerLocked[owner])
                {
                    continue;
                }
                // The keys of an owner's outer border area are the members that can be handed to
                // that owner; the receiving owner itself must be unlocked.
                foreach (int member in outerBorderAreas[owner].Keys)
                {
                    if (locked[member])
                    {
                        continue;
                    }
                    int currentOwner = optimizationData.OwnerAssignment[member];
                    if (optimizationData.OwnerLocked[currentOwner])
                    {
                        continue;
                    }
                    // At least one of the two owners involved must be selected for the move to be
                    // considered.
                    if (!optimizationData.OwnerSelected[owner] && !optimizationData.OwnerSelected[currentOwner])
                    {
                        continue;
                    }
                    // Members only flow downhill or sideways: a member is kept as a candidate only
                    // when its current owner's pressure is greater than or equal to the receiving
                    // owner's pressure.
                    if (currentOwner >= 0 && ownerGraph[currentOwner].Pressure < ownerGraph[owner].Pressure)
                    {
                        continue;
                    }
                    // Feedback is fired for every candidate. If it sets _endOptimization, the pass
                    // returns before any candidate is applied.
                    FireFeedback(optimizationData, ownerNextTo, owner, false);
                    if (_endOptimization)
                    {
                        return;
                    }
                    // The score is stored in the ShiftDescription, and the third constructor
                    // argument is always 0 here.
                    float distance = CalcDistanceScore(member, currentOwner, owner, pQueues, dists, radiusFactor, centers);
                    possibleShifts.Add(new ShiftDescription(member, owner, 0, distance));
                }
            }
            // The ordering comes from ShiftDescription's own comparison, which receives the
            // distance score computed above.
            possibleShifts.Sort();
            foreach (ShiftDescription shift in possibleShifts)
            {
                // The owner is read again because earlier shifts in this loop may already have
                // moved the member or changed pressures' relation to the new owner.
                int currentOwner = optimizationData.OwnerAssignment[shift.MemberIndex];
                if (currentOwner >= 0 && ownerGraph[currentOwner].Pressure < ownerGraph[shift.ToOwner].Pressure)
                {
                    continue;
                }
                // Disruption cost is checked only while the member still sits with its original
                // owner. In that case the move is refused when the owner's accumulated cost plus
                // the member's cost would exceed maxLocalDisruption; a member that has already
                // moved away is not limited.
                if (optimizationData.OriginalOwnerAssignment[shift.MemberIndex] == currentOwner)
                {
                    if (optimizationData.OwnerDisruptionCost[currentOwner] + optimizationData.MemberDisruptionCost[shift.MemberIndex] > maxLocalDisruption)
                    {
                        continue;
                    }
                }
                // Earlier shifts update the border areas, so a member that is no longer on the
                // receiving owner's border is dropped.
                if (!outerBorderAreas[shift.ToOwner].ContainsKey(shift.MemberIndex))
                {
                    continue;
                }
                FireFeedback(optimizationData, ownerNextTo, shift.ToOwner, false);
                if (_endOptimization)
                {
                    return;
                }
                // For equal pressures there is no gradient to follow, so the move is made only
                // when CalcBalanceChange returns a negative value, and ShiftIsValid and
                // CreatesExclave are not consulted. For unequal pressures the move must pass
                // ShiftIsValid and must not create an exclave.
                if (currentOwner >= 0 && ownerGraph[currentOwner].Pressure == ownerGraph[shift.ToOwner].Pressure)
                {
                    double change = CalcBalanceChange(optimizationData, shift.MemberIndex, currentOwner, shift.ToOwner, false);
                    if (change < 0)
                    {
                        ShiftMember(shift.MemberIndex, currentOwner, shift.ToOwner, optimizationData, outerBorderAreas, ownerNextTo, locked);
                        anyChanged = true;
                    }
                }
                else
                {
                    if (ShiftIsValid(shift.MemberIndex, currentOwner, shift.ToOwner, optimizationData))
                    {
                        if (!CreatesExclave(shift.MemberIndex, optimizationData))
                        {
                            ShiftMember(shift.MemberIndex, currentOwner, shift.ToOwner, optimizationData, outerBorderAreas, ownerNextTo, locked);
                            anyChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether moving a member from fromOwner to toOwner keeps both owners inside their
        /// aggregate lower and upper targets, and then applies a per-dimension check against
        /// DetailedOwnerTargets. With CombineOr one satisfied dimension is enough; otherwise every
        /// dimension must pass.
        /// </summary>
        private bool ShiftIsValid(int member, int fromOwner, int toOwner, OptimizationData optimizationData)
        {
            // The flag is true when the member's value is zero or positive. Removing such a member
            // lowers the source total, so only the source's lower bound can be broken; adding it
            // raises the destination total, so only the destination's upper bound can be broken.
            bool negativeValue = optimizationData.MemberValue[member] >= 0;
            // Example: source value 100, lower target 90, member value 15 gives 85, which is below
            // 90, so the shift is rejected.
            double newValue = optimizationData.OwnerValue[fromOwner] - optimizationData.MemberValue[member];
            if (negativeValue && newValue < optimizationData.OwnerLowerTarget[fromOwner])
            {
                return false;
            }
            if (!negativeValue && newValue > optimizationData.OwnerUpperTarget[fromOwner])
            {
                return false;
            }

            // Here the roles of the two bounds are mirrored for the receiving owner. A negative
            // member value lowers its total and is checked against the lower target; a
            // non-negative one raises it and is checked against the upper target.
            newValue = optimizationData.OwnerValue[toOwner] + optimizationData.MemberValue[member];
            if (!negativeValue && newValue < optimizationData.OwnerLowerTarget[toOwner])
            {
                return false;
            }
            if (negativeValue && newValue > optimizationData.OwnerUpperTarget[toOwner])
            {
                return false;
            }
            // CombineOr returns true at the first dimension that meets its target. If no dimension
            // does, or neither MinMode nor MaxMode is set, it returns false.
            if (optimizationData.CombineOr)
            {
                // In MinMode a non-negative member value is checked on what remains with the
                // source owner, and a negative one on the destination's new total. Either must
                // stay at or above the dimension's target.
                if (optimizationData.MinMode)
                {
                    for (int i = 0; i < optimizationData.DetailedOwnerTargets.Length; i++)
                    {
                        negativeValue = optimizationData.DetailedMemberValues[member, i] >= 0;
                        if (negativeValue)
                        {
                            newValue = optimizationData.DetailedOwnerValues[fromOwner, i] - optimizationData.DetailedMemberValues[member, i];
                            if (newValue >= optimizationData.DetailedOwnerTargets[i])
                            {
                                return true;
                            }
                        }
                        else
                        {
                            newValue = optimizationData.DetailedOwnerValues[toOwner, i] + optimizationData.DetailedMemberValues[member, i];
                            if (newValue >= optimizationData.DetailedOwnerTargets[i])
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (optimizationData.MaxMode)
                {
                    // MaxMode mirrors MinMode with the comparison reversed. A negative member
                    // value is checked on the source's remainder and a non-negative one on the
                    // destination's new total, each against staying at or below the dimension's
                    // target.
                    for (int i = 0; i < optimizationData.DetailedOwnerTargets.Length; i++)
                    {
                        negativeValue = optimizationData.DetailedMemberValues[member, i] >= 0;
                        if (!negativeValue)
                        {
                            newValue = optimizationData.DetailedOwnerValues[fromOwner, i] - optimizationData.DetailedMemberValues[member, i];
                            if (newValue <= optimizationData.DetailedOwnerTargets[i])
                            {
                                return true;
                            }
                        }
                        else
                        {
                            newValue = optimizationData.DetailedOwnerValues[toOwner, i] + optimizationData.DetailedMemberValues[member, i];
                            if (newValue <= optimizationData.DetailedOwnerTargets[i])
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            // Without CombineOr every dimension must hold, and the first dimension that breaks its
            // target rejects the shift.
            if (optimizationData.MinMode)
            {
                for (int i = 0; i < optimizationData.DetailedOwnerTargets.Length; i++)
                {
                    negativeValue = optimizationData.DetailedMemberValues[member, i] >= 0;
                    if (negativeValue)
                    {
                        newValue = optimizationData.DetailedOwnerValues[fromOwner, i] - optimizationData.DetailedMemberValues[member, i];
                        if (newValue < optimizationData.DetailedOwnerTargets[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        newValue = optimizationData.DetailedOwnerValues[toOwner, i] + optimizationData.DetailedMemberValues[member, i];
                        if (newValue < optimizationData.DetailedOwnerTargets[i])
                        {
                            return false;
                        }
                    }
                }
            }
            else if(optimizationData.MaxMode)
            {
                // Same per-dimension pairing as the MaxMode branch above, but any dimension that
                // ends up above its target rejects the shift.
                for (int i = 0; i < optimizationData.DetailedOwnerTargets.Length; i++)
                {
                    negativeValue = optimizationData.DetailedMemberValues[member, i] >= 0;
                    if (!negativeValue)
                    {
                        newValue = optimizationData.DetailedOwnerValues[fromOwner, i] - optimizationData.DetailedMemberValues[member, i];
                        if (newValue > optimizationData.DetailedOwnerTargets[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        newValue = optimizationData.DetailedOwnerValues[toOwner, i] + optimizationData.DetailedMemberValues[member, i];
                        if (newValue > optimizationData.DetailedOwnerTargets[i])
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached when all dimensions pass, or when neither MinMode nor MaxMode is set.
            return true;
        }

        /// <summary>
        /// For each parent owner, counts the selected non-empty owners into currentOwnerCounts and
        /// adds to minimumOwnerCounts a lower bound on how many owners the parent needs. Both
        /// dictionaries are added to rather than replaced, so existing entries accumulate.
        /// </summary>
        private static void InitOpt_MinimizeOwnerCount(OptimizationData optimizationData, Dictionary<int, int> minimumOwnerCounts, Dictionary<int, int> currentOwnerCounts)
        {
            // Per parent owner, this holds the dimension-wise sum of the detailed values of all
            // owners that are not counted individually.
            Dictionary<int, double[]> parentOwnerSumValues = new Dictionary<int,double[]>();
            for (int owner = 0; owner < optimizationData.OwnerKeys.Length; owner++)
            {
                if (optimizationData.MemberLists[owner].Count == 0)
                {
                    continue;
                }

                if (!optimizationData.OwnerSelected[owner])
                {
                    continue;
                }
                
                // Owners with no members or that are not selected were skipped above, so only
                // those remaining count toward their parent.
                int parentOwner = optimizationData.GetOwnerOwner(owner);
                if (currentOwnerCounts.ContainsKey(parentOwner))
                {
                    currentOwnerCounts[parentOwner] += 1;
                }
                else
                {
                    currentOwnerCounts[parentOwner] = 1;
                }

                if (!minimumOwnerCounts.ContainsKey(parentOwner))
                {
                    minimumOwnerCounts[parentOwner] = 0;
                }
                
                // A fresh array is built per owner. It may be stored directly as the parent's
                // running sum, and later owners of the same parent are added into it.
                double[] values = new double[optimizationData.DetailedOwnerTargets.Length];
                bool tooLarge = false;
                for (int target = 0; target < values.Length; target++)
                {
                    values[target] = optimizationData.DetailedOwnerValues[owner, target];
                    if (values[target] > optimizationData.DetailedOwnerTargets[target])
                    {
                        tooLarge = true;
                    }
                }
                // A single-member owner that exceeds a target in any dimension cannot be split, so
                // it counts as one required owner by itself and its values stay out of the
                // parent's sum.
                if ((optimizationData.MemberLists[owner].Count == 1) && (tooLarge))
                {
                    minimumOwnerCounts[parentOwner] += 1;
                }
                else if (parentOwnerSumValues.ContainsKey(parentOwner))
                {
                    double[] prevValue = parentOwnerSumValues[parentOwner];
                    for (int val = 0; val < values.Length; val++)
                    {
                        prevValue[val] += values[val];
                    }
                }
                else
                {
                    parentOwnerSumValues[parentOwner] = values;
                }
            }
            // Each sum is turned into a count with ceil(sum / target) per dimension, and
            // dimensions whose target is zero are ignored. Example: sums 250 and 90 with targets
            // 100 and 50 give 3 and 2.
            foreach (KeyValuePair<int, double[]> parentOwner in parentOwnerSumValues)
            {
                // Under CombineOr the smallest count is used, which is 2 in the example. If every
                // target is zero, nothing is added.
                if (optimizationData.CombineOr)
                {
                    int minimumOwners = int.MaxValue;
                    for (int target = 0; target < parentOwner.Value.Length; target++)
                    {
                        if (optimizationData.DetailedOwnerTargets[target] != 0)
                        {
                            minimumOwners = Math.Min(minimumOwners, (int)Math.Ceiling(parentOwner.Value[target] / optimizationData.DetailedOwnerTargets[target]));
                        }
                    }
                    minimumOwnerCounts[parentOwner.Key] += minimumOwners == int.MaxValue ? 0 : minimumOwners;
                }
                else
                {
                    // Without CombineOr the largest count is needed, which is 3 in the example. If
                    // every target is zero, this stays 0.
                    int minimumOwners = 0;
                    for (int target = 0; target < parentOwner.Value.Length; target++)
                    {
                        if (optimizationData.DetailedOwnerTargets[target] != 0)
                        {
                            minimumOwners = Math.Max(minimumOwners, (int)Math.Ceiling(parentOwner.Value[target] / optimizationData.DetailedOwnerTargets[target]));
                        }
                    }
                    minimumOwnerCounts[parentOwner.Key] += minimumOwners;
                }
            }
        }    

        /// <summary>
        /// For each parent owner, counts the selected non-empty owners into currentOwnerCounts.
        /// maximumOwnerCounts ends up as the larger of that count and the parent's reserved slots,
        /// or 1 when the parent has no reserved entry.
        /// </summary>
        private static void InitOpt_MaximizeOwnerCount(OptimizationData optimizationData, Dictionary<int, int> maximumOwnerCounts, Dictionary<int, int> currentOwnerCounts, Dictionary<int, int> ownerOwnerReservedSlots)
        {
            for (int owner = 0; owner < optimizationData.OwnerKeys.Length; owner++)
            {
                if (optimizationData.MemberLists[owner].Count == 0)
                {
                    continue;
                }
                if (!optimizationData.OwnerSelected[owner])
                {
                    continue;
                }
                int parentOwner = optimizationData.GetOwnerOwner(owner);
                // On later owners the maximum is raised to the running count. Example: no reserved
                // entry and 3 owners gives 1, 2, 3, so 3; reserved 5 with 3 owners stays 5.
                if (currentOwnerCounts.ContainsKey(parentOwner))
                {
                    currentOwnerCounts[parentOwner] += 1;
                    maximumOwnerCounts[parentOwner] = Math.Max(maximumOwnerCounts[parentOwner], currentOwnerCounts[parentOwner]);
                }
                else
                {
                    currentOwnerCounts[parentOwner] = 1;
                    // The first owner seen for a parent sets the starting maximum.
                    if (ownerOwnerReservedSlots.ContainsKey(parentOwner))
                    {
                        maximumOwnerCounts[parentOwner] = ownerOwnerReservedSlots[parentOwner];
                    }
                    else
                    {
                        maximumOwnerCounts[parentOwner] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Computes each owner's value-weighted centroid and, when locations are given, pairs new
        /// owners with those locations and resets their targets. It then moves each owner's center
        /// to the member nearest a blend of centroid and owner location. Feedback and cancellation
        /// checks run only when feedback is true.
        /// </summary>
        private void RecenterOwners(OptimizationData optimizationData, Point[] locations, string[] locationNames, int[] keys,
            bool[,] ownerNextTo, int[] centers, bool feedback, Point[] centroids)
        {
            // Each member's centroid is weighted by its MemberValue and the sum is divided by
            // OwnerValue. The result is truncated to integer coordinates.
            Point[] centroidOfOwners = new Point[centers.Length];
            for (int owner = 0; owner < centroidOfOwners.Length; owner++)
            {
                if (feedback)
                {
                    FireFeedback(optimizationData, ownerNextTo, owner, false);
                    if (_endOptimization)
                    {
                        return;
                    }
                }
                PointD ownerCentroid = new PointD();
                foreach (int member in optimizationData.MemberLists[owner].Keys)
                {
                    Point memberCentroid = centroids[member];
                    ownerCentroid.X += optimizationData.MemberValue[member] * memberCentroid.X;
                    ownerCentroid.Y += optimizationData.MemberValue[member] * memberCentroid.Y;
                }
                ownerCentroid.X /= optimizationData.OwnerValue[owner];
                ownerCentroid.Y /= optimizationData.OwnerValue[owner];
                centroidOfOwners[owner] = new Point((int)ownerCentroid.X, (int)ownerCentroid.Y);
            }
            
            // locationMatch[i] holds the owner index currently paired with location i. It starts
            // as the identity mapping offset by NewOwnersStartAt.
            if (locations != null)
            {
                    int[] locationMatch = new int[locations.Length];
                    for (int i = 0; i < locationMatch.Length; i++)
                    {
                        locationMatch[i] = i + optimizationData.NewOwnersStartAt;
                    }
                    // Pairs are swapped repeatedly until a full sweep over all ordered pairs makes
                    // no swap.
                    bool needsSwap = true;
                    while (needsSwap)
                    {
                        needsSwap = false;
                        //bringe die Standorte in die Reihenfolge der am nächsten liegenden Schwerpunkte
                        for (int locA = 0; locA < locations.Length; locA++)
                        {
                            for (int locB = 0; locB < locations.Length; locB++)
                            {
                                if (locA == locB)
                                {
                                    continue;
                                }

                                double aCurrentDist;
                                double bCurrentDist;
                                // When both paired owners have an entry in OwnerLocations, the
                                // pairing is compared by the sum of squared distances, current
                                // against swapped.
                                if (locationMatch[locA] < optimizationData.OwnerLocations.Length)
                                {
                                    if (locationMatch[locB] < optimizationData.OwnerLocations.Length)
                                    {
                                        double aDistA = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locA]], locations[locA]);
                                        double bDistB = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locB]], locations[locB]);
                                        aCurrentDist = aDistA * aDistA + bDistB * bDistB;

                                        double aDistB = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locA]], locations[locB]);
                                        double bDistA = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locB]], locations[locA]);
                                        bCurrentDist = aDistB * aDistB + bDistA * bDistA;
                                    }
                                    else
                                    {
                                        // When only one of the two paired owners has an entry,
                                        // only that owner's centroid distance to its current
                                        // location is compared with its distance to the other
                                        // location.
                                        aCurrentDist = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locA]], locations[locA]);
                                        bCurrentDist = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locA]], locations[locB]);
                                    }
                                }
                                else if (locationMatch[locB] < optimizationData.OwnerLocations.Length)
                                {
                                    aCurrentDist = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locB]], locations[locB]);
                                    bCurrentDist = GeometryTools.GeoDistance(centroidOfOwners[locationMatch[locB]], locations[locA]);
                                }
                                else
                                {
                                    // When neither paired owner has an entry, these fixed values
                                    // make bCurrentDist larger, so the pair is never swapped.
                                    aCurrentDist = 0;
                                    bCurrentDist = 1;
                                }
                                if (bCurrentDist < aCurrentDist)
                                {
                                    int temp = locationMatch[locA];
                                    locationMatch[locA] = locationMatch[locB];
                                    locationMatch[locB] = temp;
                                    needsSwap = true;
                                }
                            }
                        }
                    }
                    // The arrays are cloned because the loop below writes permuted entries back
                    // into locations, locationNames and keys, which would otherwise overwrite
                    // entries still to be read.
                    Point[] cachedLocations = (Point[])locations.Clone();
                    string[] cachedLocationNames = (string[])locationNames.Clone();
                    int[] cachedKeys = (int[])keys.Clone();
                    double weight = 0;
                    double totalWeight = 0;
                    // Owners with an entry in OwnerLocations take over their matched location,
                    // name and key, and their OwnerValue and GetOwnerWeight are added to the two
                    // totals.
                    for (int loc = 0; loc < locations.Length; loc++)
                    {
                        if (locationMatch[loc] < optimizationData.OwnerLocations.Length)
                        {
                            weight += optimizationData.OwnerValue[locationMatch[loc]];
                            optimizationData.OwnerLocations[locationMatch[loc]] = cachedLocations[loc];
                            optimizationData.OwnerNames[locationMatch[loc]] = cachedLocationNames[loc];
                            optimizationData.OwnerKeys[locationMatch[loc]] = cachedKeys[loc];
                            totalWeight += GetOwnerWeight(cachedKeys[loc]);
                        }
                        // The caller's arrays are reordered in place so that index owner minus
                        // NewOwnersStartAt holds that owner's location, name and key.
                        locations[locationMatch[loc] - optimizationData.NewOwnersStartAt] = cachedLocations[loc];
                        locationNames[locationMatch[loc] - optimizationData.NewOwnersStartAt] = cachedLocationNames[loc];
                        keys[locationMatch[loc] - optimizationData.NewOwnersStartAt] = cachedKeys[loc];
                    }
                    // weight becomes value per unit of owner weight. Example: values 300 and 100
                    // with weights 2 and 2 give 400 / 4 = 100.
                    weight /= totalWeight;
                    // Only owners from NewOwnersStartAt onward get new targets.
                    for (int i = optimizationData.NewOwnersStartAt; i < optimizationData.OwnerTarget.Length; i++)
                    {
                        optimizationData.OwnerTarget[i] = weight * GetOwnerWeight(optimizationData.OwnerKeys[i]);
                        // _tolerance is applied as a percentage. Example: tolerance 10 and target
                        // 200 give a band of 180 to 220.
                        optimizationData.OwnerLowerTarget[i] = (1 - _tolerance / 100) * optimizationData.OwnerTarget[i];
                        optimizationData.OwnerUpperTarget[i] = (1 + _tolerance / 100) * optimizationData.OwnerTarget[i];
                    }
            }

            for (int owner = 0; owner < centroidOfOwners.Length; owner++)
            {
                if (feedback)
                {
                    FireFeedback(optimizationData, ownerNextTo, owner, false);
                    if (_endOptimization)
                    {
                        return;
                    }
                }
                // The centroid values computed in the first loop are reused here, after any
                // re-pairing of locations.
                PointD targetCentroid = new PointD(centroidOfOwners[owner]);
                if (optimizationData.OwnerLocations[owner].HasValue)
                {
                    Point ownerLocation = optimizationData.OwnerLocations[owner].Value;
                    // An owner with a location gets a target point 75 percent of the way toward
                    // its centroid and 25 percent toward its location; without a location, the
                    // target point is the centroid itself.
                    targetCentroid.X = 0.75 * targetCentroid.X + 0.25 * ownerLocation.X;
                    targetCentroid.Y = 0.75 * targetCentroid.Y + 0.25 * ownerLocation.Y;
                }
                Point targetPoint = new Point((int)targetCentroid.X, (int)targetCentroid.Y);
                // Distance uses strict less-than, so on ties the first member found wins. An owner
                // with no members gets -1 as its center.
                double smallestDistance = double.PositiveInfinity;
                int nearestMember = -1;
                foreach (int member in optimizationData.MemberLists[owner].Keys)
                {
                    double distance = GeometryTools.GeoDistance(centroids[member], targetPoint);
                    if (distance < smallestDistance)
                    {
                        smallestDistance = distance;
                        nearestMember = member;
                    }
                }
                if (centers[owner] != nearestMember)
                {
                    centers[owner] = nearestMember;
                }
            }
        }
    }
}
