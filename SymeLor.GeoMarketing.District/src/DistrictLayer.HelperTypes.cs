/*
 * Holds the scoring and bookkeeping behind an optimizer that assigns member objects to owners,
 * plus the small record types its search steps use. OptimizationData turns current owner values
 * and targets into a squared-deviation objective and a count of owners outside tolerance, either
 * for all owners or only for the owners of one owner-owner group. For each group it keeps the best
 * score seen and copies the matching part of the current assignment into a best snapshot.
 * EnableLocalMode or InitOwnerOwners fills OwnerOwners and sets LocalMode. MinValueCluster merges
 * adjacent clusters of the same owner-owner and caches their column sums and criteria result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Backend;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.District
{
    internal partial class DistrictLayer : IDistrictLayer
    {
        /// <summary>
        /// A value pair of a node index and a region ID; being a struct, it is copied on every
        /// assignment.
        /// </summary>
        private struct DijkstraNode
        {
            public int NodeIndex;
            public int RegionID;
            public DijkstraNode(int node, int region)
            {
                NodeIndex = node;
                RegionID = region;
            }
        }
        public partial class OptimizationData
        {
            /// <summary>
            /// Scores every owner; the out values start at zero and only grow. MaxMode penalises
            /// owners over their detailed targets, MinMode owners under them, and the default mode
            /// owners away from a single target inside their tolerance band.
            /// </summary>
            private void CalculateObjectiveValue(out double currentObjective, out int ownersOutsideTolerance)
            {
                currentObjective = 0d;
                ownersOutsideTolerance = 0;

                // MaxMode compares each value with its target as value / target, so a ratio above
                // 1 means the owner exceeds that column.
                if (MaxMode)
                {
                    for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                    {
                        double maxValue;

                        // With CombineOr the smallest ratio decides, so an owner counts as over
                        // only when every column is over; otherwise the largest ratio decides.
                        // Example: targets 10 and 20 with values 15 and 10 give ratios 1.5 and
                        // 0.5, so OR yields 0.5 and no penalty, while AND yields 1.5 and adds
                        // 0.25. If no target is positive, the OR branch keeps infinity and the AND
                        // branch keeps zero.
                        if (CombineOr)
                        {
                            maxValue = double.PositiveInfinity;

                            for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                            {
                                if (DetailedOwnerTargets[selectIndex] <= 0)
                                    continue;

                                double temp = DetailedOwnerValues[ownerIndex, selectIndex] / DetailedOwnerTargets[selectIndex];
                                if (temp < maxValue)
                                    maxValue = temp;
                            }
                        }
                        else
                        {
                            maxValue = 0d;

                            for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                            {
                                if (DetailedOwnerTargets[selectIndex] <= 0)
                                    continue;

                                double temp = DetailedOwnerValues[ownerIndex, selectIndex] / DetailedOwnerTargets[selectIndex];
                                if (temp > maxValue)
                                    maxValue = temp;
                            }
                        }


                        // An owner with one member or none is neither counted nor penalised,
                        // however far its ratio exceeds 1.
                        if (maxValue > 1 && MemberLists[ownerIndex].Count > 1)
                        {
                            ownersOutsideTolerance++;
                            currentObjective += (maxValue - 1) * (maxValue - 1);
                        }
                    }
                }
                else if (MinMode)
                {
                    // MinMode inverts the ratio to target / value, so an owner below its target
                    // also gets a ratio above 1 and the same squared penalty applies.
                    for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                    {
                        double maxValue;

                        if (CombineOr)
                        {
                            maxValue = double.PositiveInfinity;

                            for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                            {
                                if (DetailedOwnerTargets[selectIndex] <= 0)
                                    continue;

                                // Example: target 10 and value 8 give 1.25, adding 0.0625; a value
                                // of 0 gives positive infinity under double division.
                                double temp = DetailedOwnerTargets[selectIndex] / DetailedOwnerValues[ownerIndex, selectIndex];
                                if (temp < maxValue)
                                    maxValue = temp;
                            }
                        }
                        else
                        {
                            maxValue = 0d;

                            for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                            {
                                if (DetailedOwnerTargets[selectIndex] <= 0)
                                    continue;

                                double temp = DetailedOwnerTargets[selectIndex] / DetailedOwnerValues[ownerIndex, selectIndex];
                                if (temp > maxValue)
                                    maxValue = temp;
                            }
                        }


                        if (maxValue > 1 && MemberLists[ownerIndex].Count > 1)
                        {
                            ownersOutsideTolerance++;
                            currentObjective += (maxValue - 1) * (maxValue - 1);
                        }
                    }

                }
                else
                {
                    // Owners without a positive target are skipped. The deviation is scaled by the
                    // tolerance band on the side the value lies on, so 1 marks the band edge.
                    for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                    {
                        if (OwnerTarget[ownerIndex] <= 0)
                            continue;

                        if (OwnerValue[ownerIndex] >= OwnerTarget[ownerIndex])
                        {
                            // Example: target 100, upper 110 and value 105 give 0.5 and add 0.25;
                            // value 120 gives 2, adds 4 and counts as outside tolerance.
                            double deviation = (OwnerValue[ownerIndex] - OwnerTarget[ownerIndex]) / (OwnerUpperTarget[ownerIndex] - OwnerTarget[ownerIndex]);
                            if (deviation > 1 && MemberLists[ownerIndex].Count > 1)
                                ownersOutsideTolerance++;
                            currentObjective += deviation * deviation;
                        }
                        else
                        {
                            // Both differences are negative below the target, so the deviation is
                            // positive. Example: target 100, lower 90 and value 80 give 2.
                            double deviation = (OwnerValue[ownerIndex] - OwnerTarget[ownerIndex]) / (OwnerLowerTarget[ownerIndex] - OwnerTarget[ownerIndex]);
                            // Unlike the branch above the target, an owner under its lower bound
                            // counts whatever its member count. In this mode the squared deviation
                            // is added even inside tolerance.
                            if (deviation > 1)
                                ownersOutsideTolerance++;
                            currentObjective += deviation * deviation;
                        }
                    }
                }
            }

            /// <summary>
            /// Calls the per-group overload for the owner-owner of each owner and ORs the results,
            /// so it returns true when at least one call stored a new best.
            /// </summary>
            private bool RememberBestAssignment_Local()
            {
                Dictionary<int, bool> handled = new Dictionary<int, bool>();
                bool returnvalue = false;

                for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                {
                    int ownerowner = GetOwnerOwner(ownerIndex);
                    if (!handled.ContainsKey(ownerowner))
                    {
                        // The non-short-circuit |= makes every call run even after one has
                        // returned true.
                        returnvalue |= RememberBestAssignment_Local(ownerowner);
                    }
                }

                return returnvalue;
            }

            /// <summary>
            /// Ranks the group's current state first by owners outside tolerance and only then by
            /// objective. On success it stores the score and copies the group's part of the
            /// assignment into the best snapshot.
            /// </summary>
            public bool RememberBestAssignment_Local(int ownerOwner)
            {
                CheckBestExists(ownerOwner);

                double currentObjectiveValue = 0d;
                int currentOwnersOutsideTolerance = 0;

                CalculateObjectiveValue(ownerOwner, out currentObjectiveValue, out currentOwnersOutsideTolerance);

                // Example: stored best has 2 owners outside, current has 1; clearing the stored
                // objective lets the better count win regardless of objective.
                if (BestOwnersOutsideTolerance_OwnerOwner[ownerOwner] > currentOwnersOutsideTolerance)
                {
                    BestObjectiveValues_OwnerOwner[ownerOwner] = double.PositiveInfinity;
                }
                else if (BestOwnersOutsideTolerance_OwnerOwner[ownerOwner] < currentOwnersOutsideTolerance)
                {
                    // Current has more owners outside than the best, so its objective is made
                    // infinite and the strict comparison below rejects it.
                    currentObjectiveValue = double.PositiveInfinity;
                }

                // The comparison is strict, so an equal score keeps the earlier assignment; a score
                // lower only by the rounding the owner values gather as members move back and forth
                // counts as equal too. On the first call the stored best is infinity with
                // int.MaxValue owners, so any finite objective is accepted.
                if (currentObjectiveValue < BestObjectiveValues_OwnerOwner[ownerOwner] * (1 - 1e-9))
                {
                    BestOwnersOutsideTolerance_OwnerOwner[ownerOwner] = currentOwnersOutsideTolerance;
                    BestObjectiveValues_OwnerOwner[ownerOwner] = currentObjectiveValue;
                    // The first snapshot clones the whole assignment, so members of groups not yet
                    // scored start out with their current owners.
                    if (BestOwnerAssignment == null)
                    {
                        BestOwnerAssignment = (int[])OwnerAssignment.Clone();
                        BestOwnerKeys = (int[])OwnerKeys.Clone();
                        BestOwnerNames = (string[])OwnerNames.Clone();
                    }
                    else
                    {
                        for (int objectIndex = 0; objectIndex < OwnerAssignment.Length; objectIndex++)
                        {
                            // Only members whose current owner belongs to this group are copied,
                            // so best entries of other groups stay as they were.
                            if (GetOwnerOwner(OwnerAssignment[objectIndex]) == ownerOwner)
                                BestOwnerAssignment[objectIndex] = OwnerAssignment[objectIndex];
                        }
                        // Owner keys and names are recopied in full on every improvement of any
                        // group.
                        BestOwnerKeys = (int[])OwnerKeys.Clone();
                        BestOwnerNames = (string[])OwnerNames.Clone();
                    }

                    if (BestOwnersOutsideTolerance_OwnerOwner[ownerOwner] == 0 && MaxMode)
                    {
                        Dictionary<int, bool> neededOwners = new Dictionary<int, bool>();
                        Backend.Layer l = _districtLayer.BaseLayer as Backend.Layer;
                        for (int ownerIndex = 0; ownerIndex < OwnerAssignment.Length; ownerIndex++)
                        {
                            if (!l.IsDeletedOrGrouped_Impl(ownerIndex)
                                && GetOwnerOwner(OwnerAssignment[ownerIndex]) == ownerOwner)
                            {
                                neededOwners[OwnerAssignment[ownerIndex]] = true;
                            }
                        }
                    }

                    // True signals that this group's best snapshot and score changed.
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Scores only the owners whose owner-owner equals the given group, with the same rules
            /// as the all-owner overload except in MinMode.
            /// </summary>
            private void CalculateObjectiveValue(int ownerOwner, out double currentObjective, out int ownersOutsideTolerance)
            {
                currentObjective = 0d;
                ownersOutsideTolerance = 0;

                if (MaxMode)
                {
                    for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                    {
                        // Owners of other groups add nothing to either out value.
                        if (GetOwnerOwner(ownerIndex) == ownerOwner)
                        {
                            double maxValue;

                            if (CombineOr)
                            {
                                maxValue = double.PositiveInfinity;

                                for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                                {
                                    if (DetailedOwnerTargets[selectIndex] <= 0)
                                        continue;

                                    double temp = DetailedOwnerValues[ownerIndex, selectIndex] / DetailedOwnerTargets[selectIndex];
                                    if (temp < maxValue)
                                        maxValue = temp;
                                }
                            }
                            else
                            {
                                maxValue = 0d;

                                for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                                {
                                    if (DetailedOwnerTargets[selectIndex] <= 0)
                                        continue;

                                    double temp = DetailedOwnerValues[ownerIndex, selectIndex] / DetailedOwnerTargets[selectIndex];
                                    if (temp > maxValue)
                                        maxValue = temp;
                                }
                            }

                            if (maxValue > 1 && MemberLists[ownerIndex].Count > 1)
                            {
                                ownersOutsideTolerance++;
                                currentObjective += (maxValue - 1) * (maxValue - 1);
                            }
                        }
                    }
                }
                else if (MinMode)
                {
                    for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                    {
                        if (GetOwnerOwner(ownerIndex) == ownerOwner)
                        {
                            // In this overload MinMode uses value / target and penalises ratios
                            // under 1, rather than the inverted ratio of the all-owner overload.
                            double minValue;

                            // With CombineOr the largest ratio decides, so meeting any one minimum
                            // is enough; otherwise the smallest decides and every minimum must be
                            // met. Example: targets 10 and 20 with values 8 and 25 give 0.8 and
                            // 1.25; OR yields 1.25 and no penalty, AND yields 0.8 and adds 0.04.
                            if (CombineOr)
                            {
                                minValue = 0d;

                                for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                                {
                                    if (DetailedOwnerTargets[selectIndex] <= 0)
                                        continue;

                                    double temp = DetailedOwnerValues[ownerIndex, selectIndex] / DetailedOwnerTargets[selectIndex];
                                    if (temp > minValue)
                                        minValue = temp;
                                }
                            }
                            else
                            {
                                minValue = double.PositiveInfinity;

                                for (int selectIndex = 0; selectIndex < DetailedOwnerTargets.Length; selectIndex++)
                                {
                                    if (DetailedOwnerTargets[selectIndex] <= 0)
                                        continue;

                                    double temp = DetailedOwnerValues[ownerIndex, selectIndex] / DetailedOwnerTargets[selectIndex];
                                    if (temp < minValue)
                                        minValue = temp;
                                }
                            }

                            // As in MaxMode, owners with one member or none are not counted or
                            // penalised.
                            if (minValue < 1 && MemberLists[ownerIndex].Count > 1)
                            {
                                ownersOutsideTolerance++;
                                currentObjective += (1 - minValue) * (1 - minValue);
                            }
                        }
                    }

                }
                else
                {
                    // The positive-target check runs before the group check; both must pass before
                    // the owner is scored.
                    for (int ownerIndex = 0; ownerIndex < OwnerKeys.Length; ownerIndex++)
                    {
                        if (OwnerTarget[ownerIndex] <= 0)
                            continue;

                        if (GetOwnerOwner(ownerIndex) == ownerOwner)
                        {
                            if (OwnerValue[ownerIndex] >= OwnerTarget[ownerIndex])
                            {
                                double deviation = (OwnerValue[ownerIndex] - OwnerTarget[ownerIndex]) / (OwnerUpperTarget[ownerIndex] - OwnerTarget[ownerIndex]);
                                if (deviation > 1 && MemberLists[ownerIndex].Count > 1)
                                    ownersOutsideTolerance++;
                                currentObjective += deviation * deviation;
                            }
                            else
                            {
                                double deviation = (OwnerValue[ownerIndex] - OwnerTarget[ownerIndex]) / (OwnerLowerTarget[ownerIndex] - OwnerTarget[ownerIndex]);
                                if (deviation > 1)
                                    ownersOutsideTolerance++;
                                currentObjective += deviation * deviation;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Creates the two best-score dictionaries on first use and seeds a group the first
            /// time it is seen, so RememberBestAssignment_Local can index them without checks.
            /// </summary>
            private void CheckBestExists(int ownerOwner)
            {
                if (BestObjectiveValues_OwnerOwner == null)
                    BestObjectiveValues_OwnerOwner = new Dictionary<int, double>();
                if (BestOwnersOutsideTolerance_OwnerOwner == null)
                    BestOwnersOutsideTolerance_OwnerOwner = new Dictionary<int, int>();

                if (!BestObjectiveValues_OwnerOwner.ContainsKey(ownerOwner))
                {
                    BestObjectiveValues_OwnerOwner[ownerOwner] = double.PositiveInfinity;
                }

                if (!BestOwnersOutsideTolerance_OwnerOwner.ContainsKey(ownerOwner))
                {
                    BestOwnersOutsideTolerance_OwnerOwner[ownerOwner] = int.MaxValue;
                }
            }

            /// <summary>
            /// Builds a new OwnerOwners array from the base column's owner layer: each owner key is
            /// looked up as an object of that layer and its owner key is read from that layer's
            /// owner column.
            /// </summary>
            internal void EnableLocalMode()
            {                
                Backend.Layer l = _districtLayer.BaseColumn.OwnerLayer as Backend.Layer;
                OwnerOwners = new int[OwnerKeys.Length];
                if (l == null)
                {
                    // there is only one owner of all owners, it has ID -1
                    for (int ownerIndex = 0; ownerIndex < OwnerOwners.Length; ownerIndex++)
                        OwnerOwners[ownerIndex] = -1;
                }
                else
                {
                    Backend.Column c = l.OwnerColumn as Backend.Column;
                    for (int ownerIndex = 0; ownerIndex < OwnerOwners.Length; ownerIndex++)
                    {
                        int ownerObjKey = OwnerKeys[ownerIndex];
                        int ownerObjIdx = l.GetUnsortedObjectIndex(ownerObjKey);
                        // A negative object index means the owner key is absent from the owner
                        // layer, and the owner falls into the shared -1 group.
                        if (ownerObjIdx < 0)
                        {
                            OwnerOwners[ownerIndex] = -1;
                        }
                        else
                        {
                            OwnerOwners[ownerIndex] = c.GetOwnerKey(ownerObjIdx);
                        }
                    }
                }
                LocalMode = true;
            }

            /// <summary>
            /// Fills OwnerOwners like EnableLocalMode but keeps an existing array and gives owners
            /// missing from the owner layer the owner-owner of one of their members.
            /// </summary>
            internal void InitOwnerOwners()
            {
                Backend.Layer l = _districtLayer.BaseColumn.OwnerLayer as Backend.Layer;
                if (OwnerOwners == null)
                    OwnerOwners = new int[OwnerKeys.Length];
                if (l == null)
                {
                    // there is only one owner of all owners, it has ID -1
                    for (int ownerIndex = 0; ownerIndex < OwnerOwners.Length; ownerIndex++)
                        OwnerOwners[ownerIndex] = -1;
                }
                else
                {
                    Backend.Column c = l.OwnerColumn as Backend.Column;
                    for (int ownerIndex = 0; ownerIndex < OwnerOwners.Length; ownerIndex++)
                    {
                        int ownerObjKey = OwnerKeys[ownerIndex];
                        int ownerObjIdx = l.GetUnsortedObjectIndex(ownerObjKey);
                        if (ownerObjIdx < 0)
                        {
                            // The first key the member list enumerates stands for the whole owner.
                            // An owner without members goes to the -1 group.
                            if (MemberLists[ownerIndex].Count > 0)
                            {
                                int memberObjIdx = 0;
                                foreach (int k in MemberLists[ownerIndex].Keys)
                                {
                                    memberObjIdx = k;
                                    break;
                                }
                                OwnerOwners[ownerIndex] = _districtLayer.GetOwnerOwner(memberObjIdx);
                                continue;
                            }
                            else
                            {
                                OwnerOwners[ownerIndex] = -1;
                                continue;
                            }
                        }
                        else
                        {
                            OwnerOwners[ownerIndex] = c.GetOwnerKey(ownerObjIdx);
                        }
                    }
                }
                LocalMode = true;
            }
            /// <summary>
            /// Die Anzahl der Owner mit der angegebenen Zieleinheit außerhalb von deren Toleranz
            /// </summary>
            /// <param name="ownerOwner"></param>
            /// <returns></returns>
            internal int CurrentOwnersOutsideTolerance(int ownerOwner)
            {
                double currentObjectiveValue = 0;
                int currentOwnersOutsideTolerance = 0;
                CalculateObjectiveValue(ownerOwner, out currentObjectiveValue, out currentOwnersOutsideTolerance);
                return currentOwnersOutsideTolerance;
            }

            /// <summary>
            /// Counts object indices that are neither deleted nor grouped in the layer and whose
            /// MemberLocked flag is false.
            /// </summary>
            public int UnlockedMembers
            {
                get
                {
                    int c = 0;
                    for (int i = 0; i < OwnerAssignment.Length; i++)
                    {
                        if (_districtLayer._layer.IsDeletedOrGrouped_Impl(i))
                            continue;
                        if (!MemberLocked[i])
                            ++c;
                    }
                    return c;
                }
            }
            /// <summary>
            /// Counts owners whose own OwnerLocked flag is false while OwnerOrAnyMemberLocked is
            /// true.
            /// </summary>
            public int AdjustableOwners
            {
                get
                {
                    int c = 0;
                    for (int i = 0; i < OwnerLocked.Length; i++)
                    {
                        if (OwnerLocked[i])
                            continue;
                        if (OwnerOrAnyMemberLocked[i])
                            ++c;
                    }
                    return c;
                }
            }
            /// <summary>
            /// Alle Owner der Owner nicht gesperrter Mitglieder.
            /// </summary>
            public IEnumerable<int> UnlockedOwnerOwners
            {
                get
                {
                    // The dictionary only removes duplicates, so each owner-owner appears once, in
                    // the dictionary's enumeration order.
                    Dictionary<int, bool> res = new Dictionary<int, bool>();
                    for (int i = 0; i < OwnerAssignment.Length; i++)
                    {
                        if (_districtLayer._layer.IsDeletedOrGrouped_Impl(i))
                            continue;
                        if (!MemberLocked[i])
                            res[_districtLayer.GetOwnerOwner(i)] = true;
                    }
                    return res.Keys;
                }
            }

            /// <summary>
            /// Compresses the string array by replacing items indexed by BestOwnerAssignment.
            /// Used in case new owners are used.
            /// </summary>
            /// <param name="newOwnerNames"></param>
            internal void CompressOwnerNames(string[] newOwnerNames)
            {
                // Without a best snapshot there are no names to replace.
                if (BestOwnerAssignment == null)
                    return;
                int newOwnerNamesIndex = 0;
                bool[] changeThese = new bool[OwnerNames.Length];
                foreach (int ownerIndex in BestOwnerAssignment)
                    if (ownerIndex >= NewOwnersStartAt)
                        changeThese[ownerIndex] = true;
                for (int ownerIndex = NewOwnersStartAt; ownerIndex < OwnerNames.Length; ownerIndex++)
                    if (changeThese[ownerIndex])
                        BestOwnerNames[ownerIndex] = newOwnerNames[newOwnerNamesIndex++];
            }
        }

        /// <summary>
        /// Erkennt die größten zusammenhängenden Regionen aus gleichem Owner
        /// </summary>
        private class MinValueCluster
        {
            /// <summary>
            /// Only clusters with equal OwnerOwner values become neighbours.
            /// </summary>
            public int OwnerOwner;
            /// <summary>
            /// Object indices covered by the cluster; Merge concatenates both lists.
            /// </summary>
            public List<int> Indices;
            /// <summary>
            /// Merge re-links both sides of each neighbour link, while UpdateNeighbors fills only
            /// this cluster's side.
            /// </summary>
            public List<MinValueCluster> _neighbors = new List<MinValueCluster>();
            /// <summary>
            /// A locked cluster gets no neighbours in UpdateNeighbors and is never added as a
            /// neighbour there.
            /// </summary>
            public bool Locked;
            /// <summary>
            /// A null name matches any name when neighbours are linked.
            /// </summary>
            public string Name;

            /// <summary>
            /// Holds the first MeetsMinCriteria answer and is never reset, so later calls with
            /// other minValues or combineOr return that same answer.
            /// </summary>
            private bool? _meetsCriteria;
            /// <summary>
            /// Column sums, computed once by Sums or carried over by Merge when both parts had
            /// them.
            /// </summary>
            private double[] _sums;
            public MinValueCluster(int objectIndex, int ownerOwner)
                : this(ownerOwner)
            {
                Indices.Add(objectIndex);
            }
            public MinValueCluster(int objectIndex, int ownerOwner, string ownerName, bool locked)
                : this(objectIndex, ownerOwner)
            {
                Name = ownerName;
                Locked = locked;
            }
            /// <summary>
            /// Shared base for the public constructors; it leaves Indices empty, Name null and
            /// Locked false.
            /// </summary>
            private MinValueCluster(int ownerOwner)
            {
                Indices = new List<int>();
                OwnerOwner = ownerOwner;
                _meetsCriteria = null;
            }
            /// <summary>
            /// Joins the column values of all indices with single spaces. The length cut removes
            /// the trailing space and would fail on an empty index list, which the public
            /// constructors never produce.
            /// </summary>
            public string Data(Backend.Column col)
            {
                StringBuilder sb = new StringBuilder();
                foreach (int index in Indices)
                {
                    sb.Append(col[index] + " ");
                }
                sb.Length -= 1;
                return sb.ToString();
            }
            /// <summary>
            /// Sums each objective column over the cluster's objects. The first call caches the
            /// array it returns, and later calls return a copy of that cache.
            /// </summary>
            public double[] Sums(DistrictLayer dl)
            {
                if (_sums != null)
                    return (double[])_sums.Clone();
                double[] ret = new double[dl._objectiveColumns.Count];
                foreach (int index in Indices)
                {
                    for (int i = 0; i < ret.Length; i++)
                    {
                        ret[i] += dl._objectiveColumns[i].Column.GetValueAsDouble(index);
                    }
                }
                _sums = ret;
                return ret;
            }
            /// <summary>
            /// reports whether the cluster meets the criteria for its sums against minValues
            /// </summary>
            /// <param name="dl"></param>
            /// <param name="minValues"></param>
            /// <param name="combineOr"></param>
            /// <returns></returns>
            public bool MeetsMinCriteria(DistrictLayer dl, double[] minValues, bool combineOr)
            {
                if (_meetsCriteria != null)
                    return _meetsCriteria.Value;
                double[] sums = Sums(dl);
                if (combineOr)
                {
                    for (int i = 0; i < minValues.Length; i++)
                    {
                        if (sums[i] >= minValues[i])
                        {
                            _meetsCriteria = true;
                            return true;
                        }
                    }
                    _meetsCriteria = false;
                    return false;
                }
                else
                {
                    for (int i = 0; i < minValues.Length; i++)
                    {
                        if (sums[i] < minValues[i])
                        {
                            _meetsCriteria = false;
                            return false;
                        }
                    }
                    _meetsCriteria = true;
                    return true;
                }
            }
            /// <summary>
            /// Skips clusters of another owner-owner and clusters already listed; List.Contains
            /// compares by the default Equals.
            /// </summary>
            private void AddNeighborCluster(MinValueCluster cluster)
            {
                if (cluster.OwnerOwner != OwnerOwner)
                    return;
                if (_neighbors.Contains(cluster))
                    return;
                _neighbors.Add(cluster);
            }
            /// <summary>
            /// Collects the direct edge targets of every object in the cluster, dropping negative
            /// keys and then the cluster's own objects. The result is the set of object indices
            /// that border the cluster.
            /// </summary>
            internal IEnumerable<int> Neighbors(DistanceGraph dg)
            {
                Dictionary<int, bool> ns = new Dictionary<int, bool>();
                foreach (int index in Indices)
                {
                    foreach (KeyValuePair<int, float> kvp in dg.GetEdges_Direct(index))
                    {
                        if (kvp.Key >= 0)
                            ns[kvp.Key] = true;
                    }
                }
                foreach (int index in Indices)
                    ns.Remove(index);
                return ns.Keys;
            }
            /// <summary>
            /// Rebuilds this cluster's neighbour list from the graph, with clusters mapping each
            /// object index to its cluster. Several border objects of one neighbour resolve to the
            /// same cluster, and AddNeighborCluster keeps it once.
            /// </summary>
            internal void UpdateNeighbors(DistanceGraph _distanceGraph, Dictionary<int, MinValueCluster> clusters)
            {
                _neighbors.Clear();
                if (Locked) return;
                foreach (int ni in Neighbors(_distanceGraph))
                {
                    if (clusters.ContainsKey(ni))
                    {
                        MinValueCluster neighbor = clusters[ni];
                        if (!neighbor.Locked)
                        {
                            if (Name == null || neighbor.Name == null
                                || Name.Equals(neighbor.Name))
                            {
                                AddNeighborCluster(clusters[ni]);
                            }
                        }
                    }
                }
            }
            internal int NeighborCount
            {
                get { return _neighbors.Count; }
            }
            /// <summary>
            /// Evaluating every neighbour also fills its cached criteria result, which
            /// AnyRedNeighbor reads.
            /// </summary>
            internal int RedNeighborCount(DistrictLayer dl, double[] minValues, bool combineOr)
            {
                return _neighbors.Where(n => !n.MeetsMinCriteria(dl, minValues, combineOr)).Count();
            }
            /// <summary>
            /// Indexes the list directly, so it throws when there are no neighbours; check
            /// NeighborCount first.
            /// </summary>
            internal MinValueCluster AnyNeighbor
            {
                get
                {
                    return _neighbors[0];
                }
            }
            /// <summary>
            /// Reads each neighbour's cached result without computing it, so the neighbours must
            /// have been evaluated first, for example by RedNeighborCount. First throws when no
            /// neighbour fails.
            /// </summary>
            internal MinValueCluster AnyRedNeighbor
            {
                get
                {
                    return _neighbors.Where(n => !n._meetsCriteria.Value).First();
                }
            }
            /// <summary>
            /// Returns a new cluster of both index lists, taking this name or else the other's.
            /// Sums are added only when both parts have them, and the criteria flag is set only
            /// when either part was known to meet it; otherwise it stays null and is recomputed.
            /// Each neighbour of either part except the pair itself drops its links to both parts
            /// and is linked both ways to the result when names are compatible. The two input
            /// clusters keep their own lists, and the object map is updated only by UpdateDict.
            /// </summary>
            internal MinValueCluster Merge(MinValueCluster other)
            {
                MinValueCluster mv = new MinValueCluster(OwnerOwner);
                mv.Indices.AddRange(Indices);
                mv.Indices.AddRange(other.Indices);
                if (Name != null)
                    mv.Name = Name;
                else
                    mv.Name = other.Name;
                if (_sums != null && other._sums != null)
                {
                    mv._sums = new double[_sums.Length];
                    for (int i = 0; i < _sums.Length; i++)
                    {
                        mv._sums[i] = _sums[i] + other._sums[i];
                    }
                }
                else
                {
                    mv._sums = null;
                }
                if (_meetsCriteria != null && _meetsCriteria.Value)
                {
                    mv._meetsCriteria = true;
                }
                else if (other._meetsCriteria != null && other._meetsCriteria.Value)
                {
                    mv._meetsCriteria = true;
                }
                foreach (MinValueCluster cluster in _neighbors)
                {
                    if (cluster != other)
                    {
                        cluster._neighbors.Remove(this);
                        cluster._neighbors.Remove(other);

                        if (mv.Name == null || cluster.Name == null
                                || mv.Name.Equals(cluster.Name))
                        {
                            mv.AddNeighborCluster(cluster);
                            cluster.AddNeighborCluster(mv);
                        }
                    }
                }
                foreach (MinValueCluster cluster in other._neighbors)
                {
                    if (cluster != this)
                    {
                        cluster._neighbors.Remove(this);
                        cluster._neighbors.Remove(other);

                        if (mv.Name == null || cluster.Name == null
                                || mv.Name.Equals(cluster.Name))
                        {
                            mv.AddNeighborCluster(cluster);
                            cluster.AddNeighborCluster(mv);
                        }
                    }
                }
                return mv;
            }
            /// <summary>
            /// Points every object index of this cluster at it, overwriting the entries of clusters
            /// it was merged from.
            /// </summary>
            internal void UpdateDict(Dictionary<int, MinValueCluster> allClusters)
            {
                foreach (int index in Indices)
                    allClusters[index] = this;
            }
        }

        /// <summary>
        /// Links an object index to its neighbour items, with a per-column potential array that
        /// stays null until set.
        /// </summary>
        private class TraversalQueueItem
        {
            public int ObjectIndex;
            public double[] ActivePotential;
            public List<TraversalQueueItem> Neighbors = new List<TraversalQueueItem>();
            public TraversalQueueItem(int objIdx)
            {
                ObjectIndex = objIdx;
            }
        }
        /// <summary>
        /// An object index with its centroid as an integer System.Drawing.Point.
        /// </summary>
        public struct GeneratePoint
        {
            public int ObjectIndex;
            public Point Centroid;
            public GeneratePoint(int index, Point centroid)
            {
                ObjectIndex = index;
                Centroid = centroid;
            }
        }

        /// <summary>
        /// An owner node with a pressure value: the one-argument constructor starts at 0 and
        /// unfixed, the two-argument one fixes the given pressure.
        /// </summary>
        private class OwnerGraphVertex
        {
            public int Owner;
            public double Pressure;
            public bool FixedPressure;
            public List<int> Neighbors;
            public OwnerGraphVertex(int owner)
            {
                Owner = owner;
                Pressure = 0.0;
                FixedPressure = false;
                Neighbors = new List<int>();
            }
            public OwnerGraphVertex(int owner, double pressure)
            {
                Owner = owner;
                Pressure = pressure;
                FixedPressure = true;
                Neighbors = new List<int>();
            }
            /// <summary>
            /// A linear Contains check keeps each neighbour once.
            /// </summary>
            public void AddNeighbor(int neighbor)
            {
                if (Neighbors.Contains(neighbor))
                    return;
                Neighbors.Add(neighbor);
            }
        };

        /// <summary>
        /// A possible move of one member to another owner, with the count of owners outside
        /// tolerance and a geometric factor used for ordering.
        /// </summary>
        private struct ShiftDescription : IComparable<ShiftDescription>
        {
            public int MemberIndex;
            public int ToOwner;
            public int OwnersOutsideTolerance;
            public float GeoFactor;
            public ShiftDescription(int member, int to, int ownersOutsideTolerance, float geo)
            {
                MemberIndex = member;
                ToOwner = to;
                OwnersOutsideTolerance = ownersOutsideTolerance;
                GeoFactor = geo;
            }

            /// <summary>
            /// Sorts more owners outside tolerance first and breaks ties by smaller GeoFactor.
            /// Example: (3, 0.5) sorts before (1, 0.2) because the count compares in reverse.
            /// </summary>
            public int CompareTo(ShiftDescription other)
            {
                if (OwnersOutsideTolerance != other.OwnersOutsideTolerance)
                    return other.OwnersOutsideTolerance.CompareTo(OwnersOutsideTolerance);
                return GeoFactor.CompareTo(other.GeoFactor);
            }
        };

        /// <summary>
        /// Orders by VertexID and then Owner; Equals requires both fields to match.
        /// </summary>
        private struct SubstituteVertex : IComparable<SubstituteVertex>, IEquatable<SubstituteVertex>
        {
            public int VertexID;
            public int Owner;

            public int CompareTo(SubstituteVertex other)
            {
                if (VertexID != other.VertexID)
                    return VertexID.CompareTo(other.VertexID);
                return Owner.CompareTo(other.Owner);
            }

            public bool Equals(SubstituteVertex other)
            {
                return VertexID == other.VertexID && Owner == other.Owner;
            }
        };
    }
}
