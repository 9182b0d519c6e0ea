using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
	internal partial class DistrictLayer : IDistrictLayer
	{
		private List<List<MinValueCluster>> MergeIntoMultipleClusters(List<MinValueCluster> clusterGroup, 
			int minPartCount, int maxPartCount, double[] minValues, bool combineOr)
		{
			List<List<MinValueCluster>> result = new List<List<MinValueCluster>>();
			if (maxPartCount == 0 || minPartCount >= maxPartCount)
				return result;
			if (maxPartCount == 1)
			{
				result.Add(clusterGroup);
				return result;
			}
			result = MergeIntoMultipleClusters(clusterGroup, 0, minPartCount, maxPartCount, clusterGroup[0], new double[minValues.Length], minValues,
				combineOr, 0, new Dictionary<ulong, bool>());
			return result;
		}

		/// <summary>
		/// Grows one connected set bit by bit from toBeAdded until its summed values reach
		/// minValues. It then splits the remaining clusters into connected groups, recurses into
		/// each, and returns the list with the most parts found.
		/// </summary>
		private List<List<MinValueCluster>> MergeIntoMultipleClusters(List<MinValueCluster> clusterGroup, ulong currentlyBuilding, 
			int minPartCount, int maxPartCount, MinValueCluster toBeAdded, double[] values, double[] minValues, bool combineOr,
			ulong isNeighbor, Dictionary<ulong, bool> checkedCombinations)
		{
			int index = clusterGroup.IndexOf(toBeAdded);
			// Each cluster of the group owns one bit, its index in clusterGroup, so a group of
			// more than 64 clusters cannot be encoded in this ulong mask.
			currentlyBuilding |= ((ulong)1) << index;
			// The set is marked before it is evaluated, so sibling branches that reach the same
			// set by a different order of additions skip it.
			checkedCombinations[currentlyBuilding] = true;
			// now check constrains
			bool satisfied;
			// The result of Sums is changed in place below to hold the running total, and that
			// total is passed on as values to the next recursion level.
			double[] mvcValue = toBeAdded.Sums(this);
			// With combineOr, a single objective reaching its minimum is enough. Otherwise every
			// objective must reach its minimum.
			if (combineOr)
			{
				satisfied = false;
				for (int i = 0; i < mvcValue.Length; ++i)
				{
					mvcValue[i] += values[i];
					if (mvcValue[i] >= minValues[i])
						satisfied = true; // no break; mvcValue needed complete
				}
			}
			else
			{
				satisfied = true;
				for (int i = 0; i < mvcValue.Length; ++i)
				{
					mvcValue[i] += values[i];
					if (mvcValue[i] < minValues[i])
						satisfied = false; // no break; mvcValue needed complete
				}
			}
			// now the new constrains
			if (satisfied)
			{
				// The complement mask also has bits set above clusterGroup.Count. ToMVCList stops
				// at the group size, so those bits are ignored.
				List<MinValueCluster> satGroup = ToMVCList(~currentlyBuilding, clusterGroup);
				List<List<MinValueCluster>> newClusterGroups = CreateClusterGroups(satGroup);
				List<List<MinValueCluster>> resultGroups = new List<List<MinValueCluster>>();
				List<int> estimatedPartCounts = new List<int>(newClusterGroups.Count);
				// The group just completed counts as one part, and each remaining group adds its
				// estimated upper bound.
				int neededBest = 1; // for existing
				foreach (List<MinValueCluster> cg in newClusterGroups)
				{
					int estimatedPartCount = CalcMaxPartCount(cg, minValues, combineOr);
					estimatedPartCounts.Add(estimatedPartCount);
					neededBest += estimatedPartCount;
				}
				// Even the optimistic estimate cannot beat a result already found, so this branch
				// is pruned. An empty list always loses the Count comparison in the caller.
				if (neededBest <= minPartCount)
					return new List<List<MinValueCluster>>();
				for (int i = 0; i < newClusterGroups.Count; ++i)
				{
					List<MinValueCluster> cg = newClusterGroups[i];
					int thisParts = estimatedPartCounts[i];
					// A remainder too small to form a part of its own is absorbed into the current
					// set, which stays connected because the remainder touches it.
					if (thisParts == 0)
						currentlyBuilding |= ToBitPattern(cg, clusterGroup);
					else if (thisParts == 1)
						resultGroups.Add(cg); // add and hope for the best :(
					else
					{
						// This is the minimum this subgroup must deliver so the overall count can
						// still beat minPartCount, given that the other groups reach their
						// estimates. For example, with minPartCount 5, neededBest 6 and thisParts
						// 3, the subgroup needs more than 2 parts.
						int thisMinPartCount = Math.Max(0, minPartCount - neededBest + thisParts);
						List<List<MinValueCluster>> res = MergeIntoMultipleClusters(cg, thisMinPartCount, thisParts, minValues, combineOr);
						resultGroups.AddRange(res);
					}
				}
				resultGroups.Add(ToMVCList(currentlyBuilding, clusterGroup));
				return resultGroups;
			}
			else
			{
				List<List<MinValueCluster>> results = new List<List<MinValueCluster>>();
				// first extend the isNeighbor with toBeAdded's close neighbors
				foreach (MinValueCluster neigh in toBeAdded._neighbors)
				{
					int foundIdx = clusterGroup.IndexOf(neigh);
					if (foundIdx >= 0)
						isNeighbor |= ((ulong)1) << foundIdx;
				}
				// now remove already chosen ones
				isNeighbor &= ~currentlyBuilding;
				// now try them out
				for (int i = 0; i < clusterGroup.Count; ++i)
				{
					if ((isNeighbor & (((ulong)1) << i)) != 0)
					{
						if (checkedCombinations.ContainsKey(currentlyBuilding | (((ulong)1) << i)))
							continue;
						List<List<MinValueCluster>> mvccl = MergeIntoMultipleClusters(clusterGroup, currentlyBuilding, minPartCount,
							maxPartCount, clusterGroup[i], mvcValue, minValues, combineOr, isNeighbor, checkedCombinations);
						if (mvccl.Count > results.Count)
						{
							results = mvccl;
							if (results.Count == maxPartCount)
								break;
							// Later candidates must now beat the best count found so far. The
							// recursion prunes against this value at line 78.
							minPartCount = Math.Max(minPartCount, results.Count);
						}
					}
				}
				return results;
			}
		}

		private List<MinValueCluster> ToMVCList(ulong bitPattern, List<MinValueCluster> clusterGroup)
		{
			List<MinValueCluster> result = new List<MinValueCluster>();
			for (int i = 0; i < clusterGroup.Count; ++i)
			{
				if (bitPattern == 0)
					break;
				if ((bitPattern & 1) != 0)
					result.Add(clusterGroup[i]);
				bitPattern = bitPattern >> 1;
			}
			return result;
		}

		private ulong ToBitPattern(List<MinValueCluster> partialGroup, List<MinValueCluster> mainGroup)
		{
			ulong res = 0;
			foreach (MinValueCluster mvc in partialGroup)
			{
				int idx = mainGroup.IndexOf(mvc);
				if (idx >= 0)
					res |= ((ulong)1) << idx;
			}
			return res;
		}

		/// <summary>
		/// Gives an upper bound on how many parts a connected group can yield, using floor(total /
		/// minimum) per objective, with Min across objectives for the all-figures rule and Max for
		/// the any-figure rule. The bound is capped at half the cluster count, so a group of 1
		/// cluster gives 0. For example, totals {10, 7} with minimums {3, 3} give 3 under the
		/// all-figures rule and 2 when capped for a 5-cluster group.
		/// </summary>
		private int CalcMaxPartCount(List<MinValueCluster> group, double[] minValues, bool combineOr)
		{
			double[] total = new double[minValues.Length];
			foreach (MinValueCluster mvc in group)
			{
				double[] sums = mvc.Sums(this);
				for (int i = 0; i < total.Length; ++i)
					total[i] += sums[i];
			}
			int partCount;
			if (combineOr)
			{
				partCount = 0;
				for (int i = 0; i < total.Length; ++i)
				{
					partCount = Math.Max(partCount, (int)Math.Floor(total[i] / minValues[i]));
					if (partCount >= group.Count / 2)
						break;
				}
			}
			else
			{
				partCount = int.MaxValue;
				for (int i = 0; i < total.Length; ++i)
				{
					partCount = Math.Min(partCount, (int)Math.Floor(total[i] / minValues[i]));
					if (partCount == 0)
						break;
				}
			}
			partCount = Math.Min(partCount, group.Count / 2);
			return partCount;
		}

		/// <summary>
		/// Single objects that reach the minimum on their own each count as one sure part. The rest
		/// are pooled and bounded like CalcMaxPartCount, including the half-count cap.
		/// </summary>
		private int CalcSingleObjectMaxPartCount(List<MinValueCluster> group, double[] minValues, bool combineOr)
		{
			int sureCount = 0, unkCount = 0;
			double[] unsureValues = new double[minValues.Length];
			double[] sums = new double[unsureValues.Length];

			foreach (MinValueCluster cluster in group)
			{
				foreach (int idx in cluster.Indices)
				{
					// Any-figure starts false and waits for one hit. All-figures starts true and
					// waits for one miss.
					bool meets = (combineOr ? false : true);
					for (int i = 0; i < sums.Length; ++i)
					{
						sums[i] = _objectiveColumns[i].Column.GetValueAsDouble(idx);
						if (combineOr)
						{
							if (sums[i] >= minValues[i])
							{
								meets = true;
								break;
							}
						}
						else if (sums[i] < minValues[i])
							meets = false;
					}
					if (meets)
						++sureCount;
					else
					{
						++unkCount;
						for (int i = 0; i < sums.Length; ++i)
							unsureValues[i] += sums[i];
					}
				}
			}
			int partCount;
			if (combineOr)
			{
				partCount = 0;
				for (int i = 0; i < sums.Length; ++i)
				{
					partCount = Math.Max(partCount, (int)Math.Floor(unsureValues[i] / minValues[i]));
					if (partCount >= unkCount / 2)
						break;
				}
			}
			else
			{
				partCount = int.MaxValue;
				for (int i = 0; i < sums.Length; ++i)
				{
					partCount = Math.Min(partCount, (int)Math.Floor(unsureValues[i] / minValues[i]));
					if (partCount == 0)
						break;
				}
			}
			partCount = Math.Min(partCount, unkCount / 2);
			return partCount + sureCount;
		}

		private List<List<MinValueCluster>> CreateClusterGroups(List<MinValueCluster> redClusters)
		{
			List<List<MinValueCluster>> groups = new List<List<MinValueCluster>>();
			Dictionary<MinValueCluster, bool> handled = new Dictionary<MinValueCluster, bool>();
			foreach (MinValueCluster mvc in redClusters)
				handled[mvc] = false;
			foreach (MinValueCluster mvc in redClusters)
			{
				if (!handled[mvc])
				{
					List<MinValueCluster> group = new List<MinValueCluster>();
					DFS_Add(mvc, group, handled);
					groups.Add(group);
				}
			}
			return groups;
		}

		private void DFS_Add(MinValueCluster mvc, List<MinValueCluster> group, 
			Dictionary<MinValueCluster, bool> handled)
		{
			if (handled[mvc])
				return;
			group.Add(mvc);
			handled[mvc] = true;
			foreach (MinValueCluster neigh in mvc._neighbors)
			{
				// The search only follows neighbours that are in the input list, so the components
				// are connected within redClusters alone.
				if (handled.ContainsKey(neigh))
					DFS_Add(neigh, group, handled);
			}
		}

        public void GenerateMaxValues(double[] maxValues, bool combineOr, bool keepOwnerOwners)
        {
            // This long timeout lets the optimisation run without a practical time limit.
            GenerateMaxValues(maxValues, combineOr, keepOwnerOwners, TimeSpan.FromDays(9999));
        }

		public void GenerateMaxValues(double[] maxValues, bool combineOr, bool keepOwnerOwners, TimeSpan autoTimeout)
		{
			if (maxValues == null || maxValues.Length != ObjectiveColumnCount)
			{
				throw new ArgumentException();
			}

			_layer.StartAndGetTransaction("TA_DistrictGenerate");
			try
			{
				_layer.WriteLock(); // we write!
				// The components are connected first, so every object can join a spanning tree and
				// reach a district.
				_distanceGraph.ConnectComponents();
				Progress progress = new Progress("Progress_DistrictGenerateInit");
				EventProgressParam eventProgressParam = _layer.Project.Backend.CreateProgress(progress);
			    eventProgressParam.FireStart();
			    object aggregations = _layer.StartMultiAggregation();
				try
				{
					Backend.Layer parentLayer = (Backend.Layer)_memberColumn.OwnerLayer;
					if (parentLayer == null)
					{
						_memberColumn.CreateOwnerLayer();
						parentLayer = (Backend.Layer) _memberColumn.OwnerLayer;
					}
					string[] newOwnerNames = null;
					// we get the default data from the member column (all -1), the empty ownerName array and the count
					// of old owners. Then we create a maximum spanning tree over the objects and pass up the total value
					// and eventually create new owners
					OptimizationData optData = new OptimizationData(this);
					GenerateStartSolution_MaxValues(maxValues, combineOr, 
						optData.OwnerAssignment, optData.OwnerNames, keepOwnerOwners, out newOwnerNames);
					// The return here still runs both finally blocks, so the transaction is
					// committed without changes.
					if (newOwnerNames == null)
						return; // if NULL is returned, nothing more could be found
					// we have to adjust the column size for the owners in order to
					// enough space is available
					EnsureIDColumnSize(newOwnerNames.Length.ToString().Length, null);
					// execution will most likely take long, so rest windows
					eventProgressParam.FireReset();
					eventProgressParam = null;
					optData.AddNewOwners(newOwnerNames);
					if (keepOwnerOwners)
						optData.EnableLocalMode();
					optData.DetailedOwnerTargets = maxValues;
					optData.MaxMode = true;
					optData.CombineOr = combineOr;
					_specialOwnerWeights.Clear();
					optData.CalculateMemberValues();
					optData.CalculateCurrentOwnerData();
					optData.CalculateTargets();
					for (int i = 0; i < optData.OwnerNames.Length; ++i)
					{
						// Existing owners with no members are skipped. New owners always receive
						// targets.
						if (i < optData.NewOwnersStartAt && optData.MemberLists[i].Count == 0)
							continue;
						// The target is the first maximum expressed as a weighted share of that
						// column's total. For example, a maximum of 200, a column sum of 1000 and
						// a weight of 1 give 0.2.
						optData.OwnerTarget[i] = maxValues[0] / (double)_objectiveColumns[0].Column.ColumnSum * _objectiveColumns[0].Weight;
						optData.OwnerLowerTarget[i] = 0;
						optData.OwnerUpperTarget[i] = optData.OwnerTarget[i];
					}
					if (keepOwnerOwners)
						optData.InitOwnerOwners();
					OptimizeDownhill(optData, false, null, null, null, double.PositiveInfinity, true,
                        false, null, autoTimeout);
					optData.CompressOwnerNames(newOwnerNames);
					optData.CommitBest(aggregations);
				}
				finally
				{
					if (eventProgressParam != null)
						eventProgressParam.FireReset();
					_layer.FinishMultiAggregation(aggregations);
				}
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				// This also runs after a rollback caused by an exception.
				_layer.CommitTransaction();
			}
		}

		private void GenerateStartSolution_MaxValues(
			double[] maxValues, bool combineOr, int[] ownerAssignment, string[] existingOwnerNames, 
			bool localMode, out string[] newOwnerNames)
		{
			Dictionary<string, bool> usedOwnerNames = new Dictionary<string, bool>();
			int currentNameCounter = 1;
			Dictionary<int, TraversalQueueItem> areAlreadyInMST = new Dictionary<int, TraversalQueueItem>();
			// mark the locked members as already in MST to prevent later usage
			LockChecker lc = new LockChecker(_memberColumn);
			for (int objectIndex = 0; objectIndex < _layer.PhysicalObjectCount_Impl; ++objectIndex)
			{
				if (_layer.IsDeletedOrGrouped_Impl(objectIndex))
					continue;
				// Locked objects keep their owner. Their names are reserved so generated names do
				// not collide with them, and the null entry keeps them out of every tree.
				if (lc.IsMemberLocked(objectIndex) || lc.IsOwnerLocked(objectIndex))
				{
					usedOwnerNames[_memberColumn.GetFormattedValue(objectIndex)] = true;
					areAlreadyInMST[objectIndex] = null;
				}
			}
			// building a potentially forest
			for (int objectIndex = 0; objectIndex < _layer.PhysicalObjectCount_Impl; ++objectIndex)
			{
				if (_layer.IsDeletedOrGrouped_Impl(objectIndex))
					continue;
				if (areAlreadyInMST.ContainsKey(objectIndex))
					continue;
				TraversalQueueItem root = new TraversalQueueItem(objectIndex);
				BuildMST(root, areAlreadyInMST, maxValues, combineOr, localMode);
			}
			// we use a priority queue only containing leaves and sorted by potential. Then
			// we traverse the tree in a manner similar to a BST from smallest to largest. We
			// join the leaf until we reach the maximum for any condition. Then we finalize 
			// that part of the tree as a new district
			PriorityQueue<double, TraversalQueueItem> traversalQueue = new PriorityQueue<double, TraversalQueueItem>(true);
			for (int i = 0; i < ownerAssignment.Length; ++i)
			{
				// Locked objects keep their assignment. Every other index is reset to -1, which
				// means unassigned.
				if (!areAlreadyInMST.ContainsKey(i) || areAlreadyInMST[i] != null)
					ownerAssignment[i] = -1; // this is the local mode handling
			}
			// start with leaves only at the beginning
			foreach (TraversalQueueItem item in areAlreadyInMST.Values)
			{
				// Processing starts from leaves only. Inner nodes are enqueued later, once they
				// have at most one child left unmerged.
				if (item != null && item.Neighbors.Count < 2)
					traversalQueue.Enqueue(CalcRelevantFrac(item, maxValues, combineOr), item);
			}
			// if more then 2 * 2 ^ 30 objects are used, we need a larger hash set :(
			areAlreadyInMST.Clear();
			areAlreadyInMST = null;

			newOwnerNames = null;

			List<string> tempNewOwnerNames = new List<string>();
			while (traversalQueue.Count > 0)
			{
				TraversalQueueItem current = traversalQueue.Dequeue().Value;
				// An object may be enqueued again after it has already been assigned, so assigned
				// objects are skipped here.
				if (ownerAssignment[current.ObjectIndex] >= 0)
					continue;

				TraversalQueueItem nonMemberNeighbor = null;
				bool tooManyNonMemberNeighbors = false;
				double[] val = new double[ObjectiveColumnCount];
				for (int j = 0; j < val.Length; ++j)
					val[j] = GetValue(current.ObjectIndex, j);
				double[] combined = (double[])val.Clone();
				foreach (TraversalQueueItem neigh in current.Neighbors)
				{
					// A null ActivePotential marks a neighbour that is not finished yet, which is
					// the parent direction. All finished children already carry their accumulated
					// sums.
					if (neigh.ActivePotential == null)
					{
						if (nonMemberNeighbor != null)
						{
							tooManyNonMemberNeighbors = true; // in this case we have to create an incomplete district :/
							break;
						}
						nonMemberNeighbor = neigh;
					}
					else
					{
						for (int j = 0; j < combined.Length; ++j)
							combined[j] += neigh.ActivePotential[j];
					}
				}
				// tooManyNonNeighbor is an edge case that should not happen in most setups. If we have
				// a two-way mesh we'd end up with one non-member neighbor or none at all
				if (!tooManyNonMemberNeighbors)
				{
					// if it fits, make it (combineOr is the trivial case: instantly fits)
					bool fits = true;
					// Under the any-figure rule, the combination fits if any objective stays
					// within its maximum.
					if (combineOr)
					{
						fits = false;
						for (int j = 0; j < combined.Length; ++j)
						{
							if (combined[j] <= maxValues[j])
							{
								fits = true;
								break;
							}
						}
					}
					else
					{
						for (int j = 0; j < combined.Length; ++j)
						{
							if (combined[j] > maxValues[j])
							{
								fits = false;
								break;
							}
						}
					}

					if (!fits)
					{
						// branch overdrive is an edge case again nonnehless very important. Example:
						//  o --- o --- o
						//        |
						//        o --- o
						//        |
						//        o --- o
						//  if the maximal value would read 2 ^ 29 it wouldn't fit any single vertical
						//  branch of the graph. So what we're doing is to mix both unbalanced cases
						//  and hope the best :)

						TraversalQueueItem[] oldNeighbors = current.Neighbors.ToArray();
						// ok, so first sort out incompatible all-member neighbors. For instance combine if it makes sense
						foreach (TraversalQueueItem n in oldNeighbors)
						{
							if (n.ActivePotential != null)
							{
								// A child that can reach the parent directly is moved to the
								// parent. This shrinks the subset search below and keeps the child
								// mergeable.
								if
                                    (
									(nonMemberNeighbor != null)
									&&
									(
                                            (!Single.IsInfinity(_distanceGraph.GetEdge(n.ObjectIndex, nonMemberNeighbor.ObjectIndex)))
									)
								)
								{
									nonMemberNeighbor.Neighbors.Add(n);
									n.Neighbors.Add(nonMemberNeighbor);
									current.Neighbors.Remove(n);
									n.Neighbors.Remove(current);
								}
							}
						}

						// n is small, since we removed direct neighborhood which
						// is already in the final group (2^(current.Neighbors.Count))
						TraversalQueueItem[] bestSubset = new TraversalQueueItem[0];
						double[] bestSum = null;
						double bestFillDelta = double.PositiveInfinity;
						foreach (var subSet in EnumerateAllSubsets(current.Neighbors))
						{
							// This relies on EnumerateAllSubsets yielding larger subsets first, so
							// that once a subset is smaller than the best one, nothing that
							// follows can win.
							if (subSet.Length < bestSubset.Length)
								break; // no one is better anymore :( (unless we accept negative values but whatever)
							bool subSetOk = true;
							double thisFillDelta = 0;
							for (int i = 0; i < ObjectiveColumnCount; ++i)
							{
								combined[i] = val[i];
								foreach (TraversalQueueItem n in subSet)
								{
									combined[i] += n.ActivePotential[i];
									if (combined[i] > maxValues[i])
									{
										subSetOk = false; // is not better than best
										break;
									}
								}
								if (!subSetOk)
									break;
								// This finds the fullest objective of the combination, and the
								// subset leaving the most room is preferred. Maximums of zero are
								// skipped to avoid dividing by them.
								if (maxValues[i] > 0)
									thisFillDelta = Math.Max(thisFillDelta, combined[i] / maxValues[i]);
							}
							if (subSetOk && thisFillDelta < bestFillDelta)
							{
								bestSubset = (TraversalQueueItem[])subSet.Clone();
								bestSum = (double[])combined.Clone();
								bestFillDelta = thisFillDelta;
							}
						}
						// The current object keeps only its own values.
						if (bestSum == null) // can't grow, downgrade to single member
							bestSum = val;

						foreach (TraversalQueueItem n in current.Neighbors)
						{
							// Children not chosen for the subset become finished districts with a
							// new owner. The current object is passed as the boundary for
							// SetOwner.
							if (n.ActivePotential != null && Array.IndexOf(bestSubset, n) < 0)
							{
								int ownerIdx = tempNewOwnerNames.Count + existingOwnerNames.Length;
								SetOwner(ownerIdx, n, current.ObjectIndex, ownerAssignment);
								tempNewOwnerNames.Add(CreateNewOwnerName(usedOwnerNames, false, ref currentNameCounter));
							}
						}
						current.Neighbors.Clear();
						current.Neighbors.AddRange(bestSubset);
						current.ActivePotential = bestSum;
					}
					else
						current.ActivePotential = combined;
					// now we can remove current
					if (nonMemberNeighbor == null)
					{
						int newOwnerIdx = tempNewOwnerNames.Count + existingOwnerNames.Length;
						SetOwner(newOwnerIdx, current, -1, ownerAssignment);
						tempNewOwnerNames.Add(CreateNewOwnerName(usedOwnerNames, false, ref currentNameCounter));
					}
					else
					{
						int count = 0;
						foreach (TraversalQueueItem n in nonMemberNeighbor.Neighbors)
						{
							if (n.ActivePotential == null)
								++count;
						}
						if (count < 2)
						{
							traversalQueue.Enqueue(CalcRelevantFrac(nonMemberNeighbor, maxValues, combineOr),
								nonMemberNeighbor);
						}
					}
				}
			}
			newOwnerNames = tempNewOwnerNames.ToArray();
		}
	}
}
