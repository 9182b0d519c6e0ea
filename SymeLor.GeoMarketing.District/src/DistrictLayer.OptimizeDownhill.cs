/*
 * Reassigns members among owners by repeated descent: each pass scales a per-owner weight in
 * centers toward that owner's target, then moves members through balancing and local optimization,
 * and keeps the best assignment seen. Before the loop it records border members and adjacent owner
 * pairs within each owner-owner group, seeds centers from approximate geographic area, and caches
 * member centroids and lock flags. Inside the loop, recentering runs on a widening schedule, and
 * per-owner queues follow changed start values. Owner-count modes add or remove owners after a
 * countdown. The loop ends on cancellation, timeout without improvement, a met stop criterion or a
 * quiet pass, and _optimizeComplete is invoked on every exit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
	/// <summary>
	/// A geographic layer
	/// </summary>
	internal partial class DistrictLayer: IDistrictLayer
	{
		// ***************************

		#region Optimization methods

		#region OptimizeDownhill()

		void OptimizeDownhill(OptimizationData optimizationData, bool stopOnReachingTolerance, Point[] locations, string[] locationNames, int[] keys, double maxLocalDisruption, bool minimizeOwnerCount, bool maximizeOwnerCount, Dictionary<int, int> ownerOwnerReservedSlots, TimeSpan autoTimeout)
        {
            try
            {
                // Gives unassigned members an owner, then computes per-owner data and stores this
                // starting state as the best so far, because the steps below index OwnerAssignment
                // by member.
                optimizationData.AssignUnassignedMembers();

                optimizationData.CalculateCurrentOwnerData();
                optimizationData.RememberBestAssignment();

                if (minimizeOwnerCount || maximizeOwnerCount)
                {
                    // Owner-count modes end through their own criteria further down, so the
                    // tolerance stop is switched off; this also makes iterationCount start at 1
                    // rather than 0.
                    stopOnReachingTolerance = false;
                }

                if (stopOnReachingTolerance || minimizeOwnerCount)
                {
                    // Resets the stored best scores to worst values and clears the per-group ones,
                    // so the unbalanced starting state is not kept as the benchmark for later
                    // RememberBestAssignment calls.
                    optimizationData.BestOwnersOutsideTolerance = int.MaxValue;
                    optimizationData.BestObjectiveValue = double.PositiveInfinity;
                    optimizationData.BestObjectiveValues_OwnerOwner?.Clear();
                    optimizationData.BestOwnersOutsideTolerance_OwnerOwner?.Clear();
                }

				// Both dictionaries stay null unless an owner-count mode is active; later code
				// relies on a null ownerOwnerSize to skip group-size target scaling and the region
				// countdown.
				Dictionary<int, int> ownerOwnerCount = null;
				Dictionary<int, int> ownerOwnerSize = null;
                if (minimizeOwnerCount)
                {
					ownerOwnerCount = new Dictionary<int, int>();
					ownerOwnerSize = new Dictionary<int, int>();

					// Fills the per-group count and size that ReduceOwnerCount, the target scaling
					// and the stop criterion read later.
					InitOpt_MinimizeOwnerCount(optimizationData, ownerOwnerCount, ownerOwnerSize);
				}
                else
                if (maximizeOwnerCount)
                {
                    ownerOwnerCount = new Dictionary<int, int>();
                    ownerOwnerSize = new Dictionary<int, int>();

                    // Same setup for the maximizing mode, which also receives the reserved slots
                    // per group.
                    InitOpt_MaximizeOwnerCount(optimizationData, ownerOwnerCount, ownerOwnerSize, ownerOwnerReservedSlots);
                }

                // Nachbarschaft der Owner ermitteln
                var ownerNeighbors = new Dictionary<int, bool>[optimizationData.OwnerKeys.Length];
                for (int owner = 0; owner < ownerNeighbors.Length; owner++)
                {
                    ownerNeighbors[owner] = new Dictionary<int, bool>();
                }

                var ownerConnections = new bool[optimizationData.OwnerKeys.Length, optimizationData.OwnerKeys.Length];

                // Scans every direct edge between live members. When member1 and member2 belong to
                // different owners of the same owner-owner group, member1 is recorded as a border
                // member next to owner2, and the owner pair is marked adjacent both ways. Example:
                // member 7 in owner 0 with an edge to member 9 in owner 3 sets
                // ownerNeighbors[3][7], ownerConnections[0,3] and ownerConnections[3,0]. A member
                // with a negative owner is still recorded but adds no connection.
                for (int member1 = 0; member1 < _layer.PhysicalObjectCount_Impl; member1++)
                {
                    if (!_layer.IsDeletedOrGrouped_Impl(member1))
                    {
                        int owner1 = optimizationData.OwnerAssignment[member1];
                        foreach (int member2 in _distanceGraph.GetEdges_Direct(member1).Keys)
                        {
                            // Edges may lead outside the assignment array or to deleted or grouped
                            // members; those are skipped.
                            if (member2 >= 0 && member2 < optimizationData.OwnerAssignment.Length && !_layer.IsDeletedOrGrouped_Impl(member2))
                            {
                                int owner2 = optimizationData.OwnerAssignment[member2];
                                if (owner2 >= 0 && owner2 != owner1 && optimizationData.GetOwnerOwner(owner1) == optimizationData.GetOwnerOwner(owner2))
                                {
                                    ownerNeighbors[owner2][member1] = true;
                                    if (owner1 >= 0)
                                    {
                                        ownerConnections[owner1, owner2] = true;
                                        ownerConnections[owner2, owner1] = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Clears any earlier cancel request, which is checked after every feedback call
                // below. The loop flag starts true so that the first pass always runs.
                _endOptimization = false;
                bool unaccepedIntermediateSolutionExisted = true;

                // One value per owner, all zero at first; RecenterOwners receives this array, and
                // its entries become the start nodes of the owners' queues.
                var lastAssignment = new int[optimizationData.OwnerKeys.Length];
                // Per-owner weights handed to every balancing step; seeded from area below and
                // rescaled on each pass.
                var centers = new float[optimizationData.OwnerKeys.Length];

                // The progress total is ObjectCount, while the step counter runs across the
                // members of all owners in turn.
                var progress = new SymeLor.GeoMarketing.Shared.Progress("Progress_DistrictAreaWeight", 0, _layer.ObjectCount);
                var ant = _layer.Project.Backend.CreateProgress(progress);

                // Weight relative to geographic size
                ant.FireStart();
                try
                {
                    int step = 0;
                    for (int owner = 0; owner < centers.Length; owner++)
                    {
                        double area = 0;
                        foreach (int i in optimizationData.MemberLists[owner].Keys)
                        {
                            ant.FireStep(step++);
                            // Cancelling here throws before any member has moved; the finally
                            // below still resets the progress display.
                            if (ant.Cancelled) throw new TransactionCancelledException();

                            // Approximates a member's area as its east-west extent at the box's
                            // center latitude times its north-south extent; when SmallerFromBack
                            // is set, the back edges give the width.
                            Interfaces.BoundingBox box = _layer.GetGeoObjectBox_Unsorted_Impl(i);
                            double areaWest;
                            if (box.SmallerFromBack)
                            {
                                areaWest = GeometryTools.GeoDistance(new Point(box.BackWest, box.LatCenter), new Point(box.BackEast, box.LatCenter));
                            }
                            else
                            {
                                areaWest = GeometryTools.GeoDistance(new Point(box.West, box.LatCenter), new Point(box.East, box.LatCenter));
                            }
                            double areaNorth = GeometryTools.GeoDistance(new Point(box.LongCenter, box.North), new Point(box.LongCenter, box.South));
                            // minimum value added in case the area of some geographic objects is zero for some reason
                            area += Math.Max(0.0001f, areaWest * areaNorth);
                        }
                        // The square root of the summed areas makes the center scale like a
                        // length: members of area 6 and 10 give sqrt(16) = 4.
                        centers[owner] = (float)Math.Sqrt(area);
                    }
                }
                finally
                {
                    ant.FireReset();
                }

                // Weight dependent on number of areas of this owner
                double countScale = Math.Min(0.1, 100.0 * optimizationData.OwnerKeys.Length / _layer.PhysicalObjectCount_Impl);
                double originalScale = countScale;
                int iterationsSinceAdaptingScale = 0;
                // RecenterOwners receives iterationCount > 0, so with the tolerance stop on only
                // its first call gets false. The counter also drives the ten-pass minimum and the
                // mode toggle every 32 passes.
                int iterationCount = stopOnReachingTolerance ? 0 : 1;
                // Each time balancing runs, the threshold becomes max(t + 1, 2t): -5, -4, -3, -2,
                // -1, 0, 1, 2, 4, 8 and so on. The counter is 1 when compared, so the first seven
                // passes all recenter, then the gaps double.
                int iterationsBeforeBalancing = -5; // Das Balancing kostet (sogar ohne Verzögerungen) auch CPU-Leistung.

                double originalAreaSum = 0;
                for (int owner = 0; owner < centers.Length; owner++)
                {
                    originalAreaSum += optimizationData.OwnerValue[owner];
                }
                // Sizes as they were before optimization. The balancing steps receive this copy.
                var originalOwnerArea = (double[])optimizationData.OwnerValue.Clone();
                // Centroids and lock flags are read once per live member; entries for deleted or
                // grouped members stay at their defaults.
                var centroids = new Point[_layer.PhysicalObjectCount_Impl];
                var locks = new bool[_layer.PhysicalObjectCount_Impl];
                for (int member = 0; member < _layer.PhysicalObjectCount_Impl; member++)
                {
                    if (!_layer.IsDeletedOrGrouped_Impl(member))
                    {
                        centroids[member] = _layer.GetGeoObjectCentroid_Unsorted_Impl(member);
                        locks[member] = _layer.IsObjectAggregationLocked_Unsorted_Impl(member);
                    }
                }

                // Warteschlange aufsetzen
                var heap = new PriorityQueue<float, DijkstraNode>[optimizationData.OwnerKeys.Length];
                // Werte der Warteschlange
                var dist = new Dictionary<int, float>[optimizationData.OwnerKeys.Length];
                for (var owner = 0; owner < heap.Length; owner++)
                {
                    heap[owner] = new PriorityQueue<float, DijkstraNode>(true);
                    dist[owner] = new Dictionary<int, float>();
                }
                // Queues and distance maps parked under the start value they served, so an owner
                // returning to an earlier start value gets that state back instead of an empty
                // one.
                var heap2 = new Dictionary<int, PriorityQueue<float, DijkstraNode>>();
                var dist2 = new Dictionary<int, Dictionary<int, float>>();

                // True selects BalanceOwners for the pass, false selects BalanceByPressure.
                bool firstLoopPass = true;
                // -1 means inactive. Once set to 15 it drops by one per pass and stops at 0, and
                // owner-count changes run only at 0.
                int regionTolerance = -1;
                // Deadline measured from the last improvement, not from the start.
                var autoEndTime = DateTime.UtcNow + autoTimeout;

                while (unaccepedIntermediateSolutionExisted)
                {
                    // Cleared each pass; the balancing calls or the end-of-pass checks must set it
                    // again for the loop to continue.
                    unaccepedIntermediateSolutionExisted = false;

                    if (regionTolerance == 0)
                    {
                        if (_endOptimization)
                        {
                            // Optimierung durch Benutzer abgebrochen.
                            return;
                        }
                        if (minimizeOwnerCount)
                        {
                            // A successful change restarts the schedule: iterationCount returns to
                            // 1, delaying the ten-pass stop check, BalanceOwners mode is chosen,
                            // and the countdown goes inactive until a group is off tolerance
                            // again.
                            if (ReduceOwnerCount(optimizationData, ownerOwnerCount, ownerOwnerSize, ownerNeighbors, ownerConnections, centers, ref iterationsBeforeBalancing))
                            {
                                iterationCount = 1;
                                firstLoopPass = true;
                                regionTolerance = -1;
                            }
                            else if ((iterationCount & 0x1f) == 0x12)
                            {
                                firstLoopPass = !firstLoopPass;
                            }
                        }
                        else if (maximizeOwnerCount)
                        {
                            if (IncreaseOwnerCount(optimizationData, ownerOwnerCount, ownerOwnerSize, ownerNeighbors, ownerConnections, centers, ref iterationsBeforeBalancing))
                            {
                                iterationCount = 1;
                                firstLoopPass = true;
                                regionTolerance = -1;
                            }
                            else if ((iterationCount & 0x1f) == 0x12)
                            {
                                firstLoopPass = !firstLoopPass;
                            }
                        }
                    }
                    else if ((minimizeOwnerCount || maximizeOwnerCount) && (iterationCount & 0x1f) == 0x12)
                    {
                        firstLoopPass = !firstLoopPass;
                    }

                    ++iterationsSinceAdaptingScale;

                    if (iterationsSinceAdaptingScale >= iterationsBeforeBalancing)
                    {
                        iterationsSinceAdaptingScale = 0;
                        iterationsBeforeBalancing = Math.Max(iterationsBeforeBalancing + 1, iterationsBeforeBalancing * 2);

                        // RecenterOwners receives lastAssignment and may change it; this clone
                        // keeps the prior values, so newLastAssignment holds the old state and
                        // lastAssignment the new one.
                        var newLastAssignment = (int[])lastAssignment.Clone();
                        RecenterOwners(optimizationData, locations, locationNames, keys, ownerConnections, lastAssignment, iterationCount > 0, centroids);
                        FireFeedback(optimizationData, ownerConnections, -1, false);
                        if (_endOptimization)
                        {
                            // Optimierung durch Benutzer abgebrochen.
                            return;
                        }

                        // For each owner whose start value changed, the current queue and
                        // distances are parked under the old value, and state stored under the new
                        // value is reused if present, else fresh state is created. Example: an
                        // owner moving from 40 to 55 parks its queue under 40 and picks up any
                        // queue kept under 55.
                        for (int owner = 0; owner < heap.Length; owner++)
                        {
                            if (lastAssignment[owner] != newLastAssignment[owner])
                            {
                                heap2[newLastAssignment[owner]] = heap[owner];
                                if (heap2.ContainsKey(lastAssignment[owner]))
                                {
                                    heap[owner] = heap2[lastAssignment[owner]];
                                }
                                else
                                {
                                    heap[owner] = new PriorityQueue<float, DijkstraNode>(true);
                                }
                                // The new start is enqueued at priority 0, carrying its
                                // structuring-region assignment when structuring regions are
                                // weighted and 0 otherwise; a negative start value gets a queue
                                // but no start node.
                                if (_structuringRegionsWeight > 0)
                                {
                                    if (lastAssignment[owner] >= 0)
                                    {
                                        heap[owner].Enqueue(0, new DijkstraNode(lastAssignment[owner], _structuringRegionAssignment[lastAssignment[owner]]));
                                    }
                                }
                                else
                                {
                                    if (lastAssignment[owner] >= 0)
                                    {
                                        heap[owner].Enqueue(0, new DijkstraNode(lastAssignment[owner], 0));
                                    }
                                }

                                dist2[newLastAssignment[owner]] = dist[owner];
                                if (dist2.ContainsKey(lastAssignment[owner]))
                                {
                                    dist[owner] = dist2[lastAssignment[owner]];
                                }
                                else
                                {
                                    dist[owner] = new Dictionary<int, float>();
                                }
                            }
                        }
                        // Balances right after recentering, before this pass's weight correction.
                        BalanceOwners(optimizationData, maxLocalDisruption, ownerNeighbors, ownerConnections, lastAssignment, centers, originalOwnerArea, locks, heap, dist, ownerOwnerSize, ownerOwnerCount, ref unaccepedIntermediateSolutionExisted);
                        FireFeedback(optimizationData, ownerConnections, -1, false);
                        if (_endOptimization)
                        {
                            // Optimierung durch Benutzer abgebrochen.
                            return;
                        }
                    }

                    // For each owner, value over target is combined across all dimensions: with
                    // CombineOr the smallest ratio counts, otherwise the largest. Ratios of 0/0
                    // are skipped.
                    if (optimizationData.MaxMode)
                    {
                        for (var owner = 0; owner < centers.Length; owner++)
                        {
                            var ownerOwner = optimizationData.GetOwnerOwner(owner);
                            double factor = optimizationData.CombineOr ? Double.PositiveInfinity : 0;
                            for (int dim = 0; dim < optimizationData.DetailedOwnerTargets.Length; dim++)
                            {
                                double tg = optimizationData.DetailedOwnerTargets[dim];
                                if (ownerOwnerSize != null && ownerOwnerSize.ContainsKey(ownerOwner))
                                {
                                    // In owner-count modes the target is scaled by the group's
                                    // count over its size; count 4 and size 5 turn a target of 100
                                    // into 80.
                                    tg *= ownerOwnerCount[ownerOwner] / (double)ownerOwnerSize[ownerOwner];
                                }
                                double currentFactor = optimizationData.DetailedOwnerValues[owner, dim] / tg;
                                if (!Double.IsNaN(currentFactor))
                                {
                                    if (optimizationData.CombineOr)
                                    {
                                        factor = Math.Min(currentFactor, factor);
                                    }
                                    else
                                    {
                                        factor = Math.Max(currentFactor, factor);
                                    }
                                }
                            }
                            // Clamping to [0.5, 2] limits one pass's correction; an owner with no
                            // usable ratio keeps the starting value and ends at 2 with CombineOr,
                            // or 0.5 without.
                            if (factor <= 0.5)
                            {
                                factor = 0.5;
                            }
                            if (factor >= 2)
                            {
                                factor = 2;
                            }
                            // The correction is the clamped ratio raised to countScale: factor 2
                            // with countScale 0.04 divides the center by about 1.028, while
                            // countScale 1 divides it by the full ratio. Owners above target
                            // therefore shrink.
                            var delta = Math.Pow(factor, countScale);
                            centers[owner] /= (float)delta;
                            if (Single.IsNaN(centers[owner]))
                            {
                                Debugger.Break();
                            }
                        }
                    }
                    else if (optimizationData.MinMode)
                    {
                        // Mirrors the MaxMode step with the combination reversed: with CombineOr
                        // the largest ratio counts, otherwise the smallest, and the starting
                        // values swap to match.
                        for (var owner = 0; owner < centers.Length; owner++)
                        {
                            var ownerOwner = optimizationData.GetOwnerOwner(owner);
                            double factor = optimizationData.CombineOr ? 0 : Double.PositiveInfinity;
                            for (int dim = 0; dim < optimizationData.DetailedOwnerTargets.Length; dim++)
                            {
                                double tg = optimizationData.DetailedOwnerTargets[dim];
                                if (ownerOwnerSize != null && ownerOwnerSize.ContainsKey(ownerOwner))
                                {
                                    tg *= ownerOwnerCount[ownerOwner] / (double)ownerOwnerSize[ownerOwner];
                                }
                                double currentFactor = optimizationData.DetailedOwnerValues[owner, dim] / tg;
                                if (!Double.IsNaN(currentFactor))
                                {
                                    if (optimizationData.CombineOr)
                                    {
                                        factor = Math.Max(currentFactor, factor);
                                    }
                                    else
                                    {
                                        factor = Math.Min(currentFactor, factor);
                                    }
                                }
                            }
                            // Same clamp as above; here an owner with no usable ratio ends at 0.5
                            // with CombineOr, or 2 without.
                            if (factor <= 0.5)
                            {
                                factor = 0.5;
                            }
                            if (factor >= 2)
                            {
                                factor = 2;
                            }
                            var delta = Math.Pow(factor, countScale);
                            centers[owner] /= (float)delta;
                        }
                    }
                    else
                    {
                        for (int owner = 0; owner < centers.Length; owner++)
                        {
                            // This compares the current sizes with the targets, so each pass
                            // corrects the centers according to the present balance.
                            var factor = optimizationData.OwnerValue[owner] / optimizationData.OwnerTarget[owner];
                            // 0/0 means neither value nor target, so such an owner is left
                            // unscaled.
                            if (Double.IsNaN(factor))
                            {
                                factor = 1;
                            }
                            if (factor <= 0.5)
                            {
                                factor = 0.5;
                            }
                            if (factor >= 2)
                            {
                                factor = 2;
                            }
                            var delta = Math.Pow(factor, countScale);
                            centers[owner] /= (float)delta;
                        }
                    }
                    // Rescales the centers to a mean of 1 while keeping their ratios: 2, 4 and 6
                    // with mean 4 become 0.5, 1 and 1.5.
                    float averageCenter = centers.Average();
                    if (averageCenter != 0)
                    {
                        for (int owner = 0; owner < centers.Length; owner++)
                        {
                            centers[owner] /= averageCenter;
                        }
                    }

                    // Both balancing calls may set the loop flag through the ref argument.
                    if (firstLoopPass)
                    {
                        BalanceOwners(optimizationData, maxLocalDisruption, ownerNeighbors, ownerConnections, lastAssignment, centers, originalOwnerArea, locks, heap, dist, ownerOwnerSize, ownerOwnerCount, ref unaccepedIntermediateSolutionExisted);
                    }
                    else
                    {
                        BalanceByPressure(optimizationData, maxLocalDisruption, ownerNeighbors, ownerConnections, lastAssignment, centers, iterationCount, originalOwnerArea, locks, heap, dist, ownerOwnerSize, ownerOwnerCount, ref unaccepedIntermediateSolutionExisted);
                    }
                    FireFeedback(optimizationData, ownerConnections, -1, false);
                    if (_endOptimization)
                    {
                        // Optimierung durch Benutzer abgebrochen.
                        return;
                    }
                    // Local optimization runs after balancing every pass, sharing the same queues,
                    // distances and locks.
                    OptimizeLocally(optimizationData, maxLocalDisruption, ownerNeighbors, ownerConnections, lastAssignment, centers, locks, heap, dist);
                    FireFeedback(optimizationData, ownerConnections, -1, false);
                    if (_endOptimization)
                    {
                        // Optimierung durch Benutzer abgebrochen.
                        return;
                    }

                    // RememberBestAssignment reports whether this pass beat the stored best; each
                    // improvement pushes the deadline forward, so autoTimeout limits the time
                    // without improvement.
                    bool assignmentBetter = optimizationData.RememberBestAssignment();

                    if (assignmentBetter)
                    {
                        autoEndTime = System.DateTime.UtcNow + autoTimeout;
                    }
                    else if (autoEndTime < System.DateTime.UtcNow)
                    {
                        // Automatische Beendigung.
                        return;
                    }

                    // Starts the countdown only from the inactive state, once a group has owners
                    // outside tolerance and its count differs from its size.
                    if (ownerOwnerSize != null && regionTolerance < 0)
                    {
                        foreach (int ownerOwner in ownerOwnerSize.Keys)
                        {
                            if (optimizationData.CurrentOwnersOutsideTolerance(ownerOwner) > 0 && ownerOwnerSize[ownerOwner] != ownerOwnerCount[ownerOwner])
                            {
                                regionTolerance = 15;
                                break;
                            }
                        }
                    }

                    // After a BalanceByPressure pass that left nothing unaccepted, the next pass
                    // returns to BalanceOwners.
                    if (!unaccepedIntermediateSolutionExisted && !firstLoopPass)
                    {
                        firstLoopPass = true;
                    }

                    // Stop checks need at least ten passes since the start or since the last
                    // owner-count change.
                    if (iterationCount >= 10)
                    {
                        if (stopOnReachingTolerance)
                        {
                            bool allOwnersWithinTolerance = true;
                            for (int owner = 0; owner < optimizationData.OwnerKeys.Length; owner++)
                            {
                                // Locked owners never block the stop.
                                if (!optimizationData.OwnerLocked[owner])
                                {
                                    // Too big: factor2 is the overshoot as a share of the upper
                                    // band, so target 100, upper 110 and value 115 give 15 / 10 =
                                    // 1.5, which blocks the stop. An owner with a single member
                                    // does not block it.
                                    if (optimizationData.OwnerValue[owner] >= optimizationData.OwnerTarget[owner])
                                    {
                                        // Gebiet ist zu groß

                                        double factor2 = (optimizationData.OwnerValue[owner] - (double)optimizationData.OwnerTarget[owner]) / ((double)optimizationData.OwnerUpperTarget[owner] - (double)optimizationData.OwnerTarget[owner]);
                                        if (factor2 > 1 && optimizationData.MemberLists[owner].Count > 1)
                                        {
                                            allOwnersWithinTolerance = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Gebiet ist zu klein

                                        double factor2 = (optimizationData.OwnerValue[owner] - (double)optimizationData.OwnerTarget[owner]) / ((double)optimizationData.OwnerLowerTarget[owner] - (double)optimizationData.OwnerTarget[owner]);
                                        if (factor2 > 1)
                                        {
                                            allOwnersWithinTolerance = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (allOwnersWithinTolerance)
                            {
                                // Optimierung beendet
                                return;
                            }
                        }
                        else
                        {
                            // The run ends only when every group has a count at least its size and
                            // no owner outside tolerance, and this holds on a BalanceOwners pass;
                            // otherwise that mode is chosen and the check repeats next time.
                            if (minimizeOwnerCount)
                            {
                                // Quetsch-Kriterium
                                bool someGroupUnfinished = false;
                                foreach (var t in ownerOwnerCount.Keys)
                                {
                                    if (ownerOwnerCount[t]
                                        < ownerOwnerSize[t] || optimizationData.CurrentOwnersOutsideTolerance(t) > 0)
                                    {
                                        someGroupUnfinished = true;
                                        break;
                                    }
                                }
                                if (!someGroupUnfinished)
                                {
                                    if (firstLoopPass)
                                    {
                                        // Optimierung beendet
                                        return;
                                    }
                                    firstLoopPass = true;
                                }
                            }
                            else if (maximizeOwnerCount)
                            {
                                // Quetsch-Kriterium
                                bool someGroupUnfinished = false;
                                foreach (var t in ownerOwnerCount.Keys)
                                {
                                    if (ownerOwnerCount[t]
                                        > ownerOwnerSize[t] || optimizationData.CurrentOwnersOutsideTolerance(t) > 0)
                                    {
                                        someGroupUnfinished = true;
                                        break;
                                    }
                                }
                                if (!someGroupUnfinished)
                                {
                                    if (firstLoopPass)
                                    {
                                        // Optimierung beendet
                                        return;
                                    }
                                    firstLoopPass = true;
                                }
                            }
                        }
                    }

                    // While something stays unaccepted, the correction returns to the gentle
                    // starting exponent.
                    if (unaccepedIntermediateSolutionExisted)
                    {
                        if (countScale != originalScale)
                        {
                            countScale = originalScale;
                        }
                    }
                    else
                    {
                        // After a quiet pass the exponent jumps to 1 for full-strength correction
                        // and forces one more pass. Owner-count modes always continue here, so
                        // without them the loop ends only when a quiet pass already ran at
                        // exponent 1.
                        if (countScale < 1.0)
                        {
                            countScale = 1.0;
                            unaccepedIntermediateSolutionExisted = true;
                        }
                        else if (minimizeOwnerCount || maximizeOwnerCount)
                        {
                            // Suche wurde erweitert.
                            unaccepedIntermediateSolutionExisted = true;
                        }
                    }


                    iterationCount++;
                    // The countdown stops at 0, where the owner-count step at the top of the loop
                    // runs every pass until a change succeeds.
                    if (regionTolerance > 0)
                    {
                        regionTolerance--;
                    }

                    // The end-of-pass feedback passes true, unlike the intermediate calls.
                    FireFeedback(optimizationData, ownerConnections, -1, true);
                }
            }
            finally
            {
                // Runs on every exit: normal end, cancellation, timeout or exception.
                _optimizeComplete?.Invoke();
            }
        }

		#endregion

		#endregion
	}
}
