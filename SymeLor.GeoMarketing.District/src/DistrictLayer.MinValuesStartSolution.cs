/*
 * Builds the starting territory layout for district generation and provides the public Generate
 * entry point. GenerateStartSolution_MinValues groups every live object into clusters, keeps
 * merging unfilled clusters with neighbours until each meets the minimum values or no further
 * merge is possible, and then maps every cluster to an owner index and owner name. Several helpers
 * support tree-based assignment: CalcRelevantFrac, EnumerateAllSubsets, BuildMST with AddEdges,
 * and SetOwner work on TraversalQueueItem trees. Generate opens a transaction and a
 * multi-aggregation, prepares owner names, keys and locations, and builds a start solution. It
 * then either runs the downhill optimisation or assigns the remaining members before committing.
 */
using System;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Shared;
using GDRectangle = System.Drawing.Rectangle;
using GDPoint = System.Drawing.Point;
using GDPointF = System.Drawing.PointF;
using GDSize = System.Drawing.Size;


namespace SymeLor.GeoMarketing.District
{
    partial class DistrictLayer : IDistrictLayer
    {
        /// <summary>
        /// Outputs go through ownerAssignment, which is indexed by object and receives an owner
        /// index, through newOwnerNames and through ownerOwnerReservedSlots. Indices below
        /// existingOwnerNames.Length refer to existing owners. Higher indices refer to
        /// newOwnerNames in order, so index existingOwnerNames.Length + k means newOwnerNames[k].
        /// epp receives progress and is polled for cancellation throughout.
        /// </summary>
        private void GenerateStartSolution_MinValues(double[] minValues, bool combineOr, int[] ownerAssignment, string[] existingOwnerNames, bool keepOwnerOwners,
            out string[] newOwnerNames, out Dictionary<int, int> ownerOwnerReservedSlots, EventProgressParam epp)
        {
            // Holds owner names that CreateNewOwnerName must not hand out again. It is filled from
            // the locked clusters before any new names are created.
            Dictionary<string, bool> existingOwnerOwnerNamesDict = new Dictionary<string, bool>();

            // This is null when the member column has no owner layer, and in that case no locked
            // names are reserved.
            Layer olOwnerOwner = _memberColumn.OwnerLayer as Layer;
            // Answers per object whether its owner or its membership is locked. Locked objects are
            // kept together under their current owner name.
            LockChecker lockChecker = new LockChecker(_memberColumn);
            if (olOwnerOwner != null)
            {
                Column ownerOwnerNameColumn = (Column)olOwnerOwner.IDColumn;
            }

            // Cluster objects with the same attribute values together (do not sort groups, just use them as is).
            Dictionary<int, MinValueCluster> minValueObjectsClusters = new Dictionary<int,MinValueCluster>();
            // Holds the clusters that do not yet meet the minimum criteria. Each pass of the later
            // loops removes entries from this list as clusters are merged or dropped.
            List<MinValueCluster> minValueObjectsClusterLeaders = new List<MinValueCluster>();
            // Maps an owner name to the single cluster that collects every locked object showing
            // that name, so locked objects of one owner always end up in one cluster.
            Dictionary<string, MinValueCluster> existingOwnerMinValueObjectsClusters = new Dictionary<string,MinValueCluster>();
            // The loop runs over physical indices. Deleted or grouped objects are skipped, so they
            // join no cluster and the final loop never writes ownerAssignment for them.
            for (int minValuePos = 0; minValuePos < _layer.PhysicalObjectCount_Impl; minValuePos++)
            {
                if (_layer.IsDeletedOrGrouped_Impl(minValuePos))
                    continue;

                MinValueCluster currentCluster;
                // Owner-locked clusters are created with the flag true and member-locked ones with
                // false. Both kinds are keyed by the formatted member value, so they merge
                // whenever the names match. Without keepOwnerOwners every cluster gets owner-owner
                // 0.
                if (lockChecker.IsOwnerLocked(minValuePos))
                {
                    string name = _memberColumn.GetFormattedValue(minValuePos);
                    currentCluster = new MinValueCluster(minValuePos, keepOwnerOwners ? GetOwnerOwner(minValuePos) : 0, name, true);
                    if (existingOwnerMinValueObjectsClusters.ContainsKey(name))
                    {
                        // The earlier cluster for this name leaves the list because the merged
                        // result is checked again at the criteria test below. If the result is
                        // still unfilled, it is added back once rather than twice.
                        minValueObjectsClusterLeaders.Remove(existingOwnerMinValueObjectsClusters[name]);
                        currentCluster = existingOwnerMinValueObjectsClusters[name].Merge(currentCluster);
                        existingOwnerMinValueObjectsClusters[name] = currentCluster;
                    }
                    else
                    {
                        existingOwnerMinValueObjectsClusters[name] = currentCluster;
                    }
                }
                else if (lockChecker.IsMemberLocked(minValuePos))
                {
                    string name = _memberColumn.GetFormattedValue(minValuePos);
                    currentCluster = new MinValueCluster(minValuePos, keepOwnerOwners ? GetOwnerOwner(minValuePos) : 0, name, false);
                    if (existingOwnerMinValueObjectsClusters.ContainsKey(name))
                    {
                        minValueObjectsClusterLeaders.Remove(existingOwnerMinValueObjectsClusters[name]);
                        currentCluster = existingOwnerMinValueObjectsClusters[name].Merge(currentCluster);
                        existingOwnerMinValueObjectsClusters[name] = currentCluster;
                    }
                    else
                    {
                        existingOwnerMinValueObjectsClusters[name] = currentCluster;
                    }

                }
                else
                {
                    // An unlocked object starts as a one-object cluster with no name. Such
                    // clusters later receive newly created owner names.
                    currentCluster = new MinValueCluster(minValuePos, keepOwnerOwners ? GetOwnerOwner(minValuePos) : 0);
                }

                // Only clusters below the minimum become leaders. For example, an object that
                // already meets every minimum on its own never enters the merge loops.
                if (!currentCluster.MeetsMinCriteria(this, minValues, combineOr))
                    minValueObjectsClusterLeaders.Add(currentCluster);

                // Registers the cluster in the dictionary keyed by object index. The final
                // assignment loop reads those keys as positions in ownerAssignment.
                currentCluster.UpdateDict(minValueObjectsClusters);
            }
            // The progress value is the logical object count minus the number of unfilled
            // clusters, so it rises as merges succeed.
            epp.FireStep((int)_layer.LogicalObjectCount_Impl - minValueObjectsClusterLeaders.Count);
            if (epp.Cancelled)
                throw new TransactionCancelledException();

            // Update neighbourhoods of all clusters.
            foreach (MinValueCluster mvc in minValueObjectsClusters.Values)
            {
                // Neighbourhoods are computed only after all locked clusters have been merged, so
                // the adjacency reflects the merged clusters taken from the distance graph.
                mvc.UpdateNeighbors(_distanceGraph, minValueObjectsClusters);
            }

            List<string> ownerNameList = new List<string>();

            // Reserve the names of the locked owners, so new owners do not get them.
            if (olOwnerOwner != null)
            {
                foreach (KeyValuePair<string, MinValueCluster> keyvalue in existingOwnerMinValueObjectsClusters)
                {
                    // Every locked owner name is reserved here, so CreateNewOwnerName is told not
                    // to reuse them for new clusters or reserved slots.
                    existingOwnerOwnerNamesDict[keyvalue.Key] = true;
                }
            }

            // The outer loop alternates two phases. The first is cheap local merges repeated until
            // nothing changes, and the second is a group-based pass over enclosed groups. It ends
            // when no unfilled cluster remains, or after a full reinjection.
            while (minValueObjectsClusterLeaders.Count > 0)
            {
                // Merge clusters adjescent to only one cluster whose minimum criterion is currently not reached.
                // Loop while we do every time a cluster is reduced.
                bool hadReduction;
                // The do-while exits only after a complete pass without any merge, so hadReduction
                // is false when the enclave phase starts.
                do
                {
                    hadReduction = false;
                    for (int i = 0; i < minValueObjectsClusterLeaders.Count; i++)
                    {
                        epp.FireStep((int)_layer.LogicalObjectCount_Impl - minValueObjectsClusterLeaders.Count);
                        if (epp.Cancelled)
                            throw new TransactionCancelledException();

                        MinValueCluster current = minValueObjectsClusterLeaders[i];
                        // With no unfilled neighbour, the cluster is removed from the list and
                        // absorbed into an arbitrary neighbour. A cluster without any neighbour is
                        // simply dropped and stays unfilled, since there is nothing to merge with.
                        if (current.RedNeighborCount(this, minValues, combineOr) == 0)
                        {
                            minValueObjectsClusterLeaders.RemoveAt(i);
                            // Stepping i back compensates for the RemoveAt, so the element that
                            // slid into position i is not skipped.
                            i--;
                            if (current.NeighborCount == 0)
                            {
                                hadReduction = true;
                                continue;
                            }
                            MinValueCluster anyNeighbor = current.AnyNeighbor;
                            MinValueCluster mergeResult = current.Merge(anyNeighbor);
                            mergeResult.UpdateDict(minValueObjectsClusters);
                            hadReduction = true;
                            continue;
                        }
                        // With exactly one unfilled neighbour, merging the two is the only choice
                        // that can fill this cluster. The pair is replaced by the merge result at
                        // the lower of their two list positions.
                        if (current.RedNeighborCount(this, minValues, combineOr) == 1)
                        {
                            MinValueCluster anyRedNeighbor = current.AnyRedNeighbor;
                            int neighborIndex = minValueObjectsClusterLeaders.IndexOf(anyRedNeighbor);
                            int replaceIndex;
                            // Example with list [A,B,C] and i=0, where the red neighbour C is at
                            // index 2. C is removed and A's slot 0 is replaced. Because
                            // replaceIndex equals i, i is decremented, so the merged cluster is
                            // examined again at the next step. If the neighbour comes before i,
                            // the current entry is removed instead, and i steps back.
                            if (neighborIndex < i)
                            {
                                replaceIndex = neighborIndex;
                                minValueObjectsClusterLeaders.RemoveAt(i);
                                i--;
                            }
                            else
                            {
                                replaceIndex = i;
                                minValueObjectsClusterLeaders.RemoveAt(neighborIndex);
                            }
                            current = current.Merge(anyRedNeighbor);
                            current.UpdateDict(minValueObjectsClusters);

                            // A merged cluster that now meets the criteria leaves the list.
                            // Otherwise it takes over the kept slot, and the i adjustments keep
                            // the scan from skipping or repeating the following entry.
                            if (current.MeetsMinCriteria(this, minValues, combineOr))
                            {
                                minValueObjectsClusterLeaders.RemoveAt(replaceIndex);
                                i--;
                            }
                            else
                            {
                                minValueObjectsClusterLeaders[replaceIndex] = current;
                                if (replaceIndex == i)
                                    i--;
                            }

                            hadReduction = true;
                            continue;
                        }

                    }
                }
                while (hadReduction);

                // When the local phase has filled every cluster, the loop ends here without
                // building groups.
                if (minValueObjectsClusterLeaders.Count == 0)
                    break;

                // Merge clusters fully surrounded by only one cluster whose minimum criterion is currently not reached.
                var enclaveGroups = CreateClusterGroups(minValueObjectsClusterLeaders);
                // The enclave groups are shuffled in place with the layer's random generator, so
                // repeated runs can merge groups in a different order.
                Shuffle(enclaveGroups);

                foreach (var currentGroup in enclaveGroups)
                {
                    epp.FireStep((int)_layer.LogicalObjectCount_Impl - minValueObjectsClusterLeaders.Count);
                    if (epp.Cancelled)
                        throw new TransactionCancelledException();

                    // Check if a complete reinjection may be faster
                    bool needsFullReinjection = false;

                    // Calculate the number of additional cluster leaders that we could generate
                    // in the merge result.
                    int remainingGroupMaxPartCount = currentGroup.Count / 2;

                    double maxNeighbors = 0;
                    double highestFillDegreeInGroup = 0;
                    MinValueCluster currentLeader = null;
                    // Groups of three or fewer clusters are merged into one cluster directly.
                    if (currentGroup.Count <= 3)
                    {
                        needsFullReinjection = true;
                    }
                    else
                    {
                        // Adds up each objective column over the whole group. Along the way it
                        // picks currentLeader, the cluster with the most neighbours, with ties
                        // broken by the higher ratio of sum to minimum. The comparison runs per
                        // column, so a high ratio in any column can decide a tie.
                        double[] sumsTMP = new double[_objectiveColumns.Count];
                        foreach (var cluster in currentGroup)
                        {
                            double[] sums = cluster.Sums(this);
                            for (int i = 0; i < sumsTMP.Length; i++)
                            {
                                sumsTMP[i] += sums[i];

                                double v = sums[i] / minValues[i];
                                if (cluster.NeighborCount > maxNeighbors || ((cluster.NeighborCount == maxNeighbors) && v > highestFillDegreeInGroup))
                                {
                                    maxNeighbors = cluster.NeighborCount;
                                    highestFillDegreeInGroup = v;
                                    currentLeader = cluster;
                                }
                            }
                        }
                        // We could merge the whole group into zero or one clusters and ignore the inner borders.
                        // Check if we could merge it into n>2 clusters.
                        // This is not done if there is merely a single cluster in that group that exceeds the target value
                        // of the objective column.
                        for (int i = 0; i < sumsTMP.Length; i++)
                        {
                            // If a column cannot reach twice its minimum, the group cannot yield
                            // two filled parts, so it is merged whole. Otherwise the part count is
                            // capped, for example with a minimum of 100 and a sum of 350,
                            // floor(3.5)=3 parts at most.
                            if (sumsTMP[i] < 2 * minValues[i])
                            {
                                needsFullReinjection = true;
                                break;
                            }
                            else
                            {
                                remainingGroupMaxPartCount = Math.Min(remainingGroupMaxPartCount, (int) Math.Floor(sumsTMP[i] / minValues[i]));
                            }
                        }
                    }
                    if (needsFullReinjection)
                    {
                        // The whole group becomes one cluster. It goes back into the leader list
                        // only if it still misses the minimum.
                        MinValueCluster groupMergeResult = currentGroup[0];
                        minValueObjectsClusterLeaders.Remove(currentGroup[0]);
                        for (int i = 1; i < currentGroup.Count; i++)
                        {
                            minValueObjectsClusterLeaders.Remove(currentGroup[i]);
                            groupMergeResult = groupMergeResult.Merge(currentGroup[i]);
                        }
                        if (!groupMergeResult.MeetsMinCriteria(this, minValues, combineOr))
                            minValueObjectsClusterLeaders.Add(groupMergeResult);

                        groupMergeResult.UpdateDict(minValueObjectsClusters);
                        hadReduction = true;
                    }
                    else
                    {
                        // A positive return value from MergeIntoMultipleClusters counts as
                        // progress. A return value of zero falls through to the border-removal
                        // heuristics below.
                        int mintc = MergeIntoMultipleClusters(currentGroup, remainingGroupMaxPartCount, minValueObjectsClusterLeaders,
                            minValueObjectsClusters, minValues, combineOr);
                        if (mintc > 0)
                        {
                            hadReduction = true;
                        }
                        else
                        {
                            // If we have not completely removed the inner borders, do an uncomplicated empirical worst border
                            // removing.
                            if (currentLeader != null)
                            {
                                // Groups with fewer than 128 clusters always use the
                                // neighbour-based merge. Larger groups choose between it and the
                                // greedy growth below at random, with even odds.
                                bool moreThanTwo = currentGroup.Count < 128;
                                if (!moreThanTwo)
                                {
                                    double rnd = random.NextDouble();
                                    // 1/2 chance to use this decision criteria if we are above 128 border fragments
                                    moreThanTwo = rnd < 0.5;
                                }
                                if (moreThanTwo)   // A grain size of 128 has shown to be a good default
                                {
                                    // We should get the smallest unfilled cluster that is a neighbor of "currentLeader".
                                    // This is better than just removing the border between "currentLeader" and any adjascent
                                    // unfilled cluster, because it takes the "pressure" of the overfilled cluster away from
                                    // into another group and will allow us to reduce the number of groups faster than
                                    // the position-based criterion.
                                    MinValueCluster hashBrown = null;
                                    int bestNeighborCount = int.MaxValue;
                                    // Picks, among currentLeader's neighbours, the unfilled one
                                    // inside the same group with the fewest neighbours. The
                                    // comparison is strict, so on ties the first one found wins.
                                    foreach (var neighbor in currentLeader._neighbors)
                                    {
                                        if (!neighbor.MeetsMinCriteria(this, minValues, combineOr) && currentGroup.Contains(neighbor) && (neighbor.NeighborCount < bestNeighborCount))
                                        {
                                            bestNeighborCount = neighbor.NeighborCount;
                                            hashBrown = neighbor;
                                        }
                                    }
                                    if (hashBrown != null)
                                    {
                                        MinValueCluster partOfGroup = currentLeader;
                                        // Both merged clusters leave the group and the leader list
                                        // before the result is added back, so neither remains
                                        // listed under its old identity.
                                        currentGroup.Remove(currentLeader);
                                        minValueObjectsClusterLeaders.Remove(currentLeader);
                                        partOfGroup = partOfGroup.Merge(hashBrown);
                                        currentGroup.Remove(hashBrown);
                                        minValueObjectsClusterLeaders.Remove(hashBrown);
                                        CalcMaxPartCount(currentGroup, minValues, combineOr);

                                        // The merged cluster is added back as a leader only while
                                        // it is still below the minimum.
                                        if (!partOfGroup.MeetsMinCriteria(this, minValues, combineOr))
                                        {
                                            minValueObjectsClusterLeaders.Add(partOfGroup);
                                        }
                                        partOfGroup.UpdateDict(minValueObjectsClusters);

                                        hadReduction = true;
                                        // This leaves the loop over groups after a single merge.
                                        // The remaining groups wait for the next outer iteration,
                                        // which rebuilds the groups from the updated leader list.
                                        break;
                                    }
                                }
                                else
                                {
                                    // We need to handle the clusters in the group as small as possible.
                                    // This is what we do here.
                                    MinValueCluster partOfGroup = currentGroup[0];
                                    // Greedy growth starts from the first cluster of the group,
                                    // which is removed from both lists before it absorbs
                                    // neighbours.
                                    minValueObjectsClusterLeaders.Remove(currentGroup[0]);
                                    currentGroup.RemoveAt(0);
                                    // The loop repeatedly absorbs one unfilled neighbour from the
                                    // same group. It stops when the grown cluster is filled, has
                                    // no unfilled neighbour left, or finds no eligible neighbour,
                                    // which is the noHit case.
                                    while (partOfGroup.RedNeighborCount(this, minValues, combineOr) > 0 && !partOfGroup.MeetsMinCriteria(this, minValues, combineOr))
                                    {
                                        bool noHit = true;
                                        foreach (var neighbor in partOfGroup._neighbors)
                                        {
                                            if (!neighbor.MeetsMinCriteria(this, minValues, combineOr) &&
                                                currentGroup.Contains(neighbor))
                                            {
                                                minValueObjectsClusterLeaders.Remove(neighbor);
                                                currentGroup.Remove(neighbor);

                                                partOfGroup = partOfGroup.Merge(neighbor);
                                                noHit = false;
                                                break;
                                            }
                                        }
                                        if (noHit)
                                        {
                                            break;
                                        }
                                    }

                                    // The grown cluster becomes a leader again only if it is still
                                    // unfilled. Clusters left in currentGroup keep their leader
                                    // entries.
                                    if (!partOfGroup.MeetsMinCriteria(this, minValues, combineOr))
                                    {
                                        minValueObjectsClusterLeaders.Add(partOfGroup);
                                    }

                                    partOfGroup.UpdateDict(minValueObjectsClusters);

                                    remainingGroupMaxPartCount = CalcMaxPartCount(currentGroup, minValues, combineOr);

                                    hadReduction = true;
                                }
                            }
                        }
                    }
                }
                // If we did not find any merge opportunity, start a full reinjection.
                if (!hadReduction)
                {
                    // This branch runs only when the enclave pass merged nothing. Each group is
                    // collapsed into one cluster without the criteria check, and the break ends
                    // the outer loop even if unfilled clusters remain.
                    foreach (var currentGroup in enclaveGroups)
                    {
                        epp.FireStep((int)_layer.LogicalObjectCount_Impl - minValueObjectsClusterLeaders.Count);
                        if (epp.Cancelled)
                            throw new TransactionCancelledException();

                        var groupMergeResult = currentGroup[0];
                        minValueObjectsClusterLeaders.Remove(currentGroup[0]);
                        
                        for (int i = 1; i < currentGroup.Count; i++)
                        {
                            minValueObjectsClusterLeaders.Remove(currentGroup[i]);
                            groupMergeResult = groupMergeResult.Merge(currentGroup[i]);
                        }
                        groupMergeResult.UpdateDict(minValueObjectsClusters);
                        hadReduction = true;
                    }
                    break;
                }
            }

            // Assign an owner index to every cluster, creating new owner names where needed.
            int counter = 1;
            Dictionary<int, List<MinValueCluster>> ownerOwnerCluster = new Dictionary<int, List<MinValueCluster>>();
            Dictionary<MinValueCluster, int> localResultDict = new Dictionary<MinValueCluster, int>();
            // Each entry maps an object index to its cluster. localResultDict ensures that all
            // objects of one cluster receive the same owner index, and that each cluster is
            // counted only once per owner-owner.
            foreach (KeyValuePair<int, MinValueCluster> keyvalue in minValueObjectsClusters)
            {
                if (localResultDict.ContainsKey(keyvalue.Value))
                {
                    ownerAssignment[keyvalue.Key] = localResultDict[keyvalue.Value];
                }
                else
                {
                    if (!ownerOwnerCluster.ContainsKey(keyvalue.Value.OwnerOwner))
                        ownerOwnerCluster[keyvalue.Value.OwnerOwner] = new List<MinValueCluster>();

                    ownerOwnerCluster[keyvalue.Value.OwnerOwner].Add(keyvalue.Value);
                    if (keyvalue.Value.Name != null)
                    {
                        // Write the index of the locked owner with this name into the ownerAssignment list, and assign it to localResultDict.
                        int index = Array.IndexOf(existingOwnerNames, keyvalue.Value.Name);
                        localResultDict[keyvalue.Value] = index;
                        ownerAssignment[keyvalue.Key] = index;
                    }
                    else
                    {
                        // Assign a new owner name, and assign it to localResultDict.
                        int index = existingOwnerNames.Length + ownerNameList.Count;
                        localResultDict[keyvalue.Value] = index;
                        ownerAssignment[keyvalue.Key] = index;
                        // The counter is passed by reference and shared with the reserved-slot
                        // loop below, so numbering continues across both loops.
                        ownerNameList.Add(CreateNewOwnerName(existingOwnerOwnerNamesDict, false, ref counter));
                    }
                }
            }

            ownerOwnerReservedSlots = new Dictionary<int, int>();

            foreach (KeyValuePair<int, List<MinValueCluster>> keyvalue in ownerOwnerCluster)
            {
                // Each owner-owner gets the number of extra parts CalcSingleObjectMaxPartCount
                // reports for its clusters. Without keepOwnerOwners, all clusters share key 0.
                ownerOwnerReservedSlots[keyvalue.Key] = CalcSingleObjectMaxPartCount(keyvalue.Value, minValues, combineOr);
            }
            ownerOwnerCluster = null;

            // Create a new owner name for every reserved slot.
            int name1Count = ownerOwnerReservedSlots.Values.Sum();
            // Reserved-slot names are appended after the names of the clusters. If the slots sum
            // to 3, three extra names follow, and no objects are assigned to them here.
            for (int ownerOwnerName = 0; ownerOwnerName < name1Count; ownerOwnerName++)
            {
                ownerNameList.Add(CreateNewOwnerName(existingOwnerOwnerNamesDict, false, ref counter));
            }
            newOwnerNames = ownerNameList.ToArray();
        }

        /// <summary>
        /// Performs an in-place Fisher–Yates shuffle using the shared random field. Each position
        /// from the end picks a partner in [0, i], and the swap is skipped when the partner is the
        /// same index.
        /// </summary>
        private void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int rndIdx = random.Next(i + 1);
                if (rndIdx != i)
                {
                    T tmp = list[rndIdx];
                    list[rndIdx] = list[i];
                    list[i] = tmp;
                }
            }
        }

        /// <summary>
        /// Fill ratio of an object plus the active potential of its tree neighbours against
        /// maxValues. With combineOr the largest column ratio counts, otherwise the smallest;
        /// columns with a max of zero or less are ignored, and if every column is ignored the start
        /// value of 0 or +infinity is returned.
        /// </summary>
        private double CalcRelevantFrac(TraversalQueueItem tqi, double[] maxValues, bool combineOr)
        {
            // The start values are chosen so that the first included column always replaces them:
            // 0 for the maximum and +infinity for the minimum.
            double v = combineOr ? (double)0 : double.PositiveInfinity;
            for (int c = 0; c < ObjectiveColumnCount; c++)
            {
                if (maxValues[c] <= 0)    // do not use this to detect overfilled objects
                    continue;

                // This is the object's own value plus the active potential of each tree neighbour.
                // Neighbours with a null potential contribute nothing.
                double localSum = GetValue(tqi.ObjectIndex, c);
                foreach (var n in tqi.Neighbors)
                {
                    if (n.ActivePotential != null)
                    {
                        localSum += n.ActivePotential[c];
                    }
                }

                // Example with column ratios 0.4 and 0.9: combineOr yields 0.9, and without it the
                // result is 0.4.
                if (combineOr)
                    v = Math.Max(v, localSum / maxValues[c]);
                else
                    v = Math.Min(v, localSum / maxValues[c]);
            }
            return v;
        }
        /// <summary>
        /// Yields subsets of the items that have an active potential, from the largest size down to
        /// size 1. For items a, b, c the order is {a,b,c}, {a,b}, {a,c}, {b,c}, {a}, {b}, {c}. If
        /// no item has a potential, nothing is yielded.
        /// </summary>
        private IEnumerable<TraversalQueueItem[]> EnumerateAllSubsets(List<TraversalQueueItem> list)
        {
            int maxCount = 0;
            foreach (var x in list)
            {
                if (x.ActivePotential != null)
                    maxCount++;
            }
            for (int i = maxCount; i >= 1; i--)
            {
                // One array per subset size is reused for every subset of that size. A caller that
                // keeps a yielded subset beyond the next step must copy it.
                var arr = new TraversalQueueItem[i];
                foreach (var item in EnumerateAllSubsets(arr, 0, list, 0))
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// Fills position arrIndex with each eligible item from listIndex onwards, then recurses
        /// from i+1. Subsets therefore keep list order and never repeat an item or a combination.
        /// </summary>
        private IEnumerable<TraversalQueueItem[]> EnumerateAllSubsets(TraversalQueueItem[] arr, int arrIndex, List<TraversalQueueItem> list, int listIndex)
        {
            for (int i = listIndex; i < list.Count; i++)
            {
                if (list[i].ActivePotential == null)
                    continue;

                arr[arrIndex] = list[i];
                if (arrIndex == arr.Length - 1)
                {
                    yield return arr;
                }
                else
                {
                    foreach (var item in EnumerateAllSubsets(arr, arrIndex + 1, list, i + 1))
                    {
                        yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// Walks the tree formed by Neighbors and writes ownerID for every reachable node.
        /// comingFrom stops the walk from going back along the edge it arrived by, so the links
        /// must form a tree, as BuildMST builds them. Recursion depth equals the tree depth.
        /// </summary>
        private void SetOwner(int ownerID, TraversalQueueItem currentItem, int comingFrom, int[] ownerAssignment)
        {
            ownerAssignment[currentItem.ObjectIndex] = ownerID;
            foreach (var neighbor in currentItem.Neighbors)
            {
                if (neighbor.ObjectIndex != comingFrom)
                    SetOwner(ownerID, neighbor, currentItem.ObjectIndex, ownerAssignment);
            }
        }
        /// <summary>
        /// The handled dictionary is shared across calls. Nodes already claimed by an earlier tree
        /// are therefore never taken again, and the dictionary maps each object index to its node
        /// for later lookup.
        /// </summary>
        private void BuildMST(TraversalQueueItem startItem, Dictionary<int, TraversalQueueItem> handled, double[] maxValues, bool combineOr, bool localMode)
        {
            // Mark the start node as handled.
            handled[startItem.ObjectIndex] = startItem;

            // Grow a minimum spanning tree (Prim) from the start node along the shortest edges whose
            // values stay within the max values. Nodes that are already handled are skipped.

            PriorityQueue<float, PairOf<int>> openEdges = new PriorityQueue<float, PairOf<int>>(true);

            // Edges enter the queue only from handled nodes, so edge[0] of every dequeued pair can
            // always be found in handled.
            AddEdges(startItem.ObjectIndex, handled, openEdges, maxValues, combineOr, localMode);

            while (openEdges.Count > 0)
            {
                var l = openEdges.Dequeue();
                PairOf<int> edge = l.Value;

                // A target can be queued several times from different nodes. Only the first
                // dequeued edge links it, and later copies are skipped here.
                if (handled.ContainsKey(edge[1]))
                    continue;

                TraversalQueueItem fromItem = handled[edge[0]];

                TraversalQueueItem newItem = new TraversalQueueItem(edge[1]);
                // Links are stored in both directions, so SetOwner and CalcRelevantFrac can walk
                // the tree from any node.
                fromItem.Neighbors.Add(newItem);
                newItem.Neighbors.Add(fromItem);

                handled[newItem.ObjectIndex] = newItem;
                AddEdges(newItem.ObjectIndex, handled, openEdges, maxValues, combineOr, localMode);
            }


        }
        private void AddEdges(int fromIndex, Dictionary<int, TraversalQueueItem> handled, PriorityQueue<float, PairOf<int>> openEdges, double[] maxValues, bool combineOr, bool localMode)
        {
            // Caches the source node's values per objective column, for the pairwise limit test
            // below.
            double[] fdata = new double[ObjectiveColumnCount];
            for (int i = 0; i < fdata.Length; i++)
            {
                fdata[i] = GetValue(fromIndex, i);
            }
            foreach (var edge in _distanceGraph.GetEdges_Direct(fromIndex))
            {
                // Edges to indices outside the physical range, or to deleted, grouped or
                // aggregation-locked objects, are ignored.
                if (edge.Key < 0 || edge.Key >= _layer.PhysicalObjectCount_Impl ||
                    _layer.IsDeletedOrGrouped_Impl(edge.Key) ||
                    _layer.IsObjectAggregationLocked_Unsorted_Impl(edge.Key))
                    continue;   // outside of the region

                if (handled.ContainsKey(edge.Key))
                    continue;

                // In local mode a tree never crosses between different owner-owners of its
                // endpoints.
                if (localMode && (GetOwnerOwner(fromIndex) != GetOwnerOwner(edge.Key)))
                    continue;   // crosses an owner owner border

                // Check if the edge stays within the max values.
                bool isCandidate;
                // Only the two endpoints are checked, not the whole tree. With combineOr, one
                // column fitting is enough; otherwise every column must fit. For example, 30 plus
                // 50 against a maximum of 100 passes.
                if (combineOr)
                {
                    isCandidate = false;
                    for (int i = 0; i < fdata.Length; i++)
                    {
                        double v = GetValue(edge.Key, i);
                        if ((v + fdata[i]) <= maxValues[i])
                        {
                            isCandidate = true;
                            break;
                        }
                    }
                }
                else
                {
                    isCandidate = true;
                    for (int i = 0; i < fdata.Length; i++)
                    {
                        double v = GetValue(edge.Key, i);
                        if ((v + fdata[i]) > maxValues[i])
                        {
                            isCandidate = false;
                            break;
                        }
                    }
                }
                if (isCandidate)
                {
                    // The edge's value from the distance graph is its priority.
                    openEdges.Enqueue(edge.Value, new PairOf<int>(fromIndex, edge.Key));
                }
            }
        }
        /// <summary>
        /// Returns the owner key of the object's owner within the owner layer, or -1 if the object
        /// has no owner. Both layers are loaded before their keys are read.
        /// </summary>
        private int GetOwnerOwner(int objIdx)
        {
            _layer.LoadNow(); // just to be sure

            int ownerKey = _memberColumn.GetOwnerKey(objIdx);
            if (ownerKey < 0)
                return -1;

            ((Layer)_memberColumn.OwnerLayer).LoadNow();

            var ownerOwnerColumn = _memberColumn.OwnerLayer.OwnerColumn as Column;
            // The owner key is a key of the owner layer, so it is converted to that layer's
            // unsorted index before the owner column is read there.
            int ownerOwnerUnsortedOI = ((Layer)_memberColumn.OwnerLayer).GetUnsortedObjectIndex(ownerKey);
            return ownerOwnerColumn.GetOwnerKey(ownerOwnerUnsortedOI);
        }
        public void Generate(int territoryCount, System.Drawing.Point[] locations, double[] weights, string[] territoryNames, bool keepOwnerOwners)
        {
            // A span of 9999 days serves as an effectively unlimited auto-timeout.
            Generate(territoryCount, locations, weights, territoryNames, keepOwnerOwners, TimeSpan.FromDays(9999));
        }
        public void Generate(int territoryCount, System.Drawing.Point[] locations, double[] weights, string[] territoryNames,
            bool keepOwnerOwners, TimeSpan autoTimeout)
        {
            _layer.StartAndGetTransaction("TA_DistrictGenerate");
            try
            {
                // Everything below runs under the write lock and inside the transaction. Failures
                // roll the transaction back and rethrow, and the finally block commits the
                // transaction.
                _layer.WriteLock();

                // More territories than logical objects cannot be filled, so the request is
                // rejected up front.
                if (territoryCount > _layer.LogicalObjectCount_Impl)
                    throw new ArgumentException();

                // Connecting the components of the distance graph lets the tree and cluster code
                // reach every object through edges.
                _distanceGraph.ConnectComponents();

                OptimizationData optData = new OptimizationData(this);
                Dictionary<string, bool> usedNewOwnerNames = new Dictionary<string, bool>();
                // Kept owner names are reserved, so none of the generated names can collide with
                // them.
                foreach (var nn in optData.ExistingKeptOwnerNames)
                    usedNewOwnerNames[nn] = true;

                int unlockedMembers = optData.UnlockedMembers;
                Dictionary<int, bool> unlockedOwnerOwnerIds = new Dictionary<int, bool>();
                foreach (var oid in optData.UnlockedOwnerOwners)
                    unlockedOwnerOwnerIds[oid] = true;

                // Kept owners count towards the requested total. For example, with 10 requested
                // and 3 kept, 7 are generated. With keepOwnerOwners, at least one owner is
                // generated per unlocked owner-owner, and the count never exceeds the number of
                // unlocked members.
                int generateCount = Math.Max(0, territoryCount - optData.ExistingKeptOwnerNames.Count);
                int adjustableOwners = optData.AdjustableOwners;

                if (keepOwnerOwners)
                    generateCount = Math.Max(generateCount, unlockedOwnerOwnerIds.Count);

                generateCount = Math.Min(generateCount, unlockedMembers); // this limit is only relevant, if the managers are completely locked.
                // Returning here still passes through the outer finally block.
                if (generateCount == 0 && adjustableOwners == 0)
                    return;   // Nothing to to. Forget about it.

                Progress bp = new Progress("Progress_DistrictGenerateInit", 0, Math.Max(territoryCount, locations.Length));
                EventProgressParam epp = _layer.Project.Backend.CreateProgress(bp);
                epp.FireStart();

                object t = _layer.StartMultiAggregation();
                try
                {
                    // Allocate the list of generated cities and the list of names assigned to the generated cities.

                    Layer ol = (Layer)_memberColumn.OwnerLayer;

                    if (ol == null)
                    {
                        _memberColumn.CreateOwnerLayer();
                        ol = (Layer)_memberColumn.OwnerLayer;
                    }
                    // Makes the ID column wide enough for numbered names of the territory count,
                    // for example 3 digits for 250, and for the supplied names.
                    EnsureIDColumnSize(territoryCount.ToString().Length, territoryNames);

                    List<int> ownerKeys = new List<int>();
                    List<string> ownerNameList = new List<string>();
                    List<string> newOwnerNames = new List<string>();
                    _specialOwnerWeights.Clear();

                    // New owner keys are handed out consecutively, starting one above the current
                    // maximum key.
                    int key = ol.GetMaximumKey_Impl() + 1;

                    int counter = 1;

                    bool[] lockedLocations = null;
                    if (territoryNames != null)
                    {
                        // The array is sized to cover indices from either array. The Array.IndexOf
                        // result refers to territoryNames, which may be longer than locations.
                        lockedLocations = new bool[Math.Max(territoryNames.Length, locations.Length)];
                        // Check if new owner generation would generate new owners for any locked towns, and if so, do not allow it.
                        // Instead, the town location will be used for the locked owners.
                        for (int i = 0; i < optData.NewOwnersStartAt; i++)
                        {
                            // j is an index into territoryNames, i is an index into the owner data.
                            if (optData.OwnerOrAnyMemberLocked[i])
                            {
                                // When a locked existing owner is named in territoryNames, it
                                // takes over that location and weight. The location is then
                                // removed from the list, so no new owner is generated there.
                                int j = Array.IndexOf(territoryNames, optData.OwnerNames[i]);
                                if (j >= 0)
                                {
                                    lockedLocations[j] = true;
                                    optData.OwnerLocations[i] = locations[j];
                                    if ((weights != null) && (j < weights.Length))
                                        SetOwnerWeight(optData.OwnerKeys[i], weights[j]);
                                }
                            }
                        }
                        // Remove locked locations from the lists.
                        List<GDPoint> myLocations = new List<GDPoint>();
                        List<string> myTerritoryNames = new List<string>();
                        List<double> myWeights = new List<double>();
                        for (int i = 0; i < locations.Length; i++)
                        {
                            if (!lockedLocations[i])
                            {
                                myLocations.Add(locations[i]);
                                // Names are padded with empty strings when territoryNames is
                                // shorter than locations, which keeps names aligned with
                                // locations. Empty names later receive generated names.
                                myTerritoryNames.Add(i < territoryNames.Length ? territoryNames[i] : "");
                                if (weights != null && i < weights.Length)
                                    myWeights.Add(weights[i]);
                            }
                        }
                        locations = myLocations.ToArray();
                        territoryNames = myTerritoryNames.ToArray();
                        if (weights != null)
                            weights = myWeights.ToArray();
                    }
                    // One name and one key are created for each new owner or location, whichever
                    // count is larger. Only the first generateCount names are passed to optData as
                    // new owners, while ownerNameList and ownerKeys keep all of them.
                    for (int i = 0; i < Math.Max(generateCount, locations.Length); i++)
                    {
                        epp.FireStep(i);
                        if (epp.Cancelled)
                            throw new TransactionCancelledException();

                        // Name the new owner.
                        // If already allocated, use own rules for calculating it.
                        string name;
                        if ((territoryNames != null) && (territoryNames.Length > i))
                        {
                            name = territoryNames[i];
                            // An empty supplied name gets a numbered name. A non-empty one is
                            // passed through CreateNewOwnerName together with the set of used
                            // names.
                            if (name.Equals(""))
                                name = CreateNewOwnerName(usedNewOwnerNames, false, ref counter);
                            else
                                name = CreateNewOwnerName(name, usedNewOwnerNames);
                        }
                        else
                        {
                            name = CreateNewOwnerName(usedNewOwnerNames, false, ref counter);
                        }
                        ownerNameList.Add(name);
                        if (i < generateCount)
                            newOwnerNames.Add(name);

                        ownerKeys.Add(key);
                        if ((weights != null) && (i < weights.Length))
                            SetOwnerWeight(key, weights[i]);
                        key++;
                    }
                    epp.FireReset();
                    // Clearing the reference keeps the finally block from resetting the progress a
                    // second time.
                    epp = null;

                    optData.AddNewOwners(newOwnerNames);
                    if (keepOwnerOwners)
                    {
                        optData.EnableLocalMode();
                    }
                    // The order matters here: new owners and local mode are set up before member
                    // values are calculated. Owner data is then calculated before the start
                    // solution, and again afterwards for the targets and owner-owners.
                    optData.CalculateMemberValues();

                    optData.CalculateCurrentOwnerData(); // call this now since InitOwnerOwners needs that

                    List<GeneratePoint> generateCentroids = new List<GeneratePoint>();
                    for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                    {
                        // Only live, non-aggregation-locked objects contribute centroids to the
                        // start solution.
                        if (_layer.IsDeletedOrGrouped_Impl(i) || _layer.IsObjectAggregationLocked_Unsorted_Impl(i))
                            continue;

                        generateCentroids.Add(new GeneratePoint(i, _layer.GetGeoObjectCentroid_Unsorted_Impl(i)));
                    }
                    GenerateStartSolution(generateCentroids, optData, optData.NewOwnersStartAt, generateCount, keepOwnerOwners);

                    optData.CalculateCurrentOwnerData();
                    optData.CalculateTargets();

                    if (keepOwnerOwners)
                        optData.InitOwnerOwners();

                    // The downhill optimisation runs only when more than one owner is placed or
                    // several locations exist. Otherwise leftover members are assigned and the
                    // current state is committed.
                    if ((generateCount + adjustableOwners > 1) || (locations.Length > 1))
                    {
                        // Supplied locations fill the slots of new owners in order. The copy stops
                        // at whichever of the two arrays ends first.
                        for (int i = 0; i < Math.Min(locations.Length, optData.OwnerLocations.Length - optData.NewOwnersStartAt); i++)
                            optData.OwnerLocations[i + optData.NewOwnersStartAt] = locations[i];

                        var locations2 = (GDPoint[])locations.Clone();
                        var ownerNames2 = ownerNameList.ToArray();
                        var ownerKeys2 = ownerKeys.ToArray();

                        // The cloned arrays are handed to OptimizeDownhill with a value of
                        // +infinity and the requested timeout. ownerNames2 is then set as the
                        // owner names before the best state is committed.
                        OptimizeDownhill(optData, true, locations2, ownerNames2, ownerKeys2, double.PositiveInfinity, autoTimeout);
                        
                        optData.OwnerNames = ownerNames2;
                        optData.CommitBest(t);
                    }
                    else
                    {
                        optData.AssignUnassignedMembers();
                        optData.CommitCurrent(t);
                    }
                }
                finally
                {
                    if (epp != null)
                        epp.FireReset();
                    // The multi-aggregation started above is finished on every path, including
                    // cancellation and errors.
                    _layer.FinishMultiAggregation(t);
                }
            }
            catch
            {
                // The transaction is rolled back before the exception is rethrown to the caller.
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

    }
}
