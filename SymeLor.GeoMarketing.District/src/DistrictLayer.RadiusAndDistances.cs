using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
    internal partial class DistrictLayer : IDistrictLayer
    {
        /// <summary>
        /// Generates a district from a central point and a number of the nearest members
        /// </summary>
        /// <param name="name">Name of district</param>
        /// <param name="centralPoint">Central point</param>
        /// <param name="radius">Radius</param>
        /// <param name="maxValues">An array of   # maximum values as the sum capacity for the generated district
        /// # of the nearest members. See <see cref="GetObjectiveValues"/>.</param>
        /// <returns>How many members assigned.</returns>
        public int GenerateFromRadius(string name, Point centralPoint, double radius, double[] maxValues)
        {
            var transaction = _layer.StartAndGetTransaction("TA_DistrictGenerateFromRadius");
            try
            {
                _layer.WriteLock();

                // We have to be able to search in the component-less graph.
                _distanceGraph.ConnectComponents();

                // Get owner layer or, if it does not exist, create it
                var ownerLayer = (Layer)_memberColumn.OwnerLayer;
                if (ownerLayer == null)
                {
                    _memberColumn.CreateOwnerLayer();
                    ownerLayer = (Layer)_memberColumn.OwnerLayer;
                }

                EnsureIDColumnSize(0, name);

                _distanceGraph.ConnectComponents();

                // Find central member (its index in _layer.
                int indexMinDist = -1;
                double minDist = double.PositiveInfinity;
                var inside = new Dictionary<int, bool>();
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                        continue;

                    var location = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                    var dist = GeometryTools.GeoDistance(centralPoint, location);
                    // The straight geographic distance from the point to the centroid decides both
                    // membership of the candidate set and which object becomes the seed.
                    if (dist <= radius)
                    {
                        inside[i] = true;

                        if (dist < minDist)
                        {
                            minDist = dist;
                            indexMinDist = i;
                        }
                    }
                }

                // Possibly no geos are close enough
                if (indexMinDist < 0)
                    return 0;


                var exclude = new Dictionary<string, bool>();
                int maxLength = 1;
                // A name already present in the owner layer is replaced by a newly generated one
                // before the owner is created.
                if(((Column)ownerLayer.IDColumn).FindValue(name) >= 0)
                // No district with this name may exist
                name = CreateNewOwnerName(exclude, true, ref maxLength);

                // Take it as the first member. Create an owner at it.
                int ownerKey = _memberColumn.GetOwnerKey(indexMinDist);
                // The new owner is created at the seed's position in the owner layer and keyed so
                // that members it aggregates can be recognised below.
                int ownerIndex = ownerLayer.CreateOwner(name, ownerLayer.GetUnsortedObjectIndex(ownerKey), transaction);
                int ownerLockedKey = ownerLayer.UnsortedIndexToKey_Impl(ownerIndex);

                int countAggregated = 0;

                var queue = new PriorityQueue<double, int>(true);

                // Objects already tested.
                var tested = new Dictionary<int, bool>();

                // KEY: object to be tested if allowed capacity is not exceeded.
                // VALUE: distance from it to the closest assigned member in the district.
                var toBeAssigned = new Dictionary<int, double>();

                // Current district #
                double[] currentValue = new double[maxValues.Length];

                var objectiveValues = new double[maxValues.Length];

                var container = _layer.StartMultiAggregation();
                try
                {
                    // The seed starts at distance 0, so it is the first node dequeued.
                    queue.Enqueue(0, indexMinDist);

                    while (queue.Count > 0)
                    {
                        var top = queue.Dequeue();

                        // The same node can be enqueued several times with different distances.
                        // Only the first dequeue is processed and later copies are skipped.
                        if (tested.ContainsKey(top.Value))
                            continue;
                        // The node is marked tested before the capacity check. An object rejected
                        // for capacity is therefore never reconsidered later in this run.
                        tested[top.Value] = true;

                        // Is it a member of the layer? (Not a virtual member?)
                        if (top.Value >= 0 && top.Value < _layer.PhysicalObjectCount_Impl
                                           && !_layer.IsDeletedOrGrouped_Impl(top.Value))
                        {
                            // Is this one free, or does it belong to the district we are currently generating?
                            if (!_layer.IsObjectAggregationLocked_Unsorted_Impl(top.Value)
                                || _memberColumn.GetOwnerKey(top.Value) == ownerLockedKey)
                                if (inside.ContainsKey(top.Value))
                                {
                                    // Check whether the objective functions' capacities
                                    // are not exceeded
                                    var assignThis = true;
                                    for (int i = 0; i < objectiveValues.Length; i++)
                                    {
                                        // Limits beyond the number of configured objective columns
                                        // are never checked.
                                        if (i >= _objectiveColumns.Count)
                                            break;

                                        objectiveValues[i] =
                                            (double) _objectiveColumns[i].Column.GetValueAsDecimal(top.Value);

                                        // An object is rejected if adding it would push any sum
                                        // past its limit. For example, a limit of 100, a current
                                        // sum of 80 and a value of 30 give 110, so the object is
                                        // rejected. Values that only reach the limit exactly are
                                        // accepted.
                                        if (currentValue[i] + objectiveValues[i] > maxValues[i])
                                        {
                                            assignThis = false;
                                            break;
                                        }
                                    }


                                    if (assignThis)
                                    {
                                        // Aggregate the object. It becomes ours.

                                        // Update #s
                                        for (int i = 0; i < objectiveValues.Length; i++)
                                            currentValue[i] += objectiveValues[i];

                                        _memberColumn.AggregateObject(
                                            _layer.UnsortedIndexToSortedIndex_Impl(top.Value),
                                            name, container);

                                        countAggregated++;

                                        // Traverse the neigbour list if it is not yet been done.
                                        foreach (var nb in _distanceGraph.GetEdges_Direct(top.Value))
                                            if (!tested.ContainsKey(nb.Key))
                                            {
                                                // The tentative distance is the edge length plus the
                                                // distance of the assigned member it came from. If a
                                                // virtual node already recorded a shorter distance
                                                // for this neighbour, that one wins. For example,
                                                // top at 2.0 and edge 1.5 give 3.5, but a stored 3.0
                                                // is used instead.
                                                double dist = nb.Value + top.Key;

                                                if (toBeAssigned.ContainsKey(nb.Key))
                                                    dist = Math.Min(dist, toBeAssigned[nb.Key]);

                                                queue.Enqueue(dist, nb.Key);
                                            }
                                    }
                                }
                        }
                        else
                        {
                            // If the point is not a member of the layer, forward its tentative distance to the 
                            // neighbours
                            foreach (var nb in _distanceGraph.GetEdges_Direct(top.Value))
                                if (!tested.ContainsKey(nb.Key))
                                {
                                    if (nb.Key < 0 || nb.Key >= _layer.PhysicalObjectCount_Impl ||
                                        _layer.IsDeletedOrGrouped_Impl(nb.Key))
                                    {
                                        // the neighbouring node has never been visited: enqueue it instantly.
                                        queue.Enqueue(nb.Value + top.Key, nb.Key);
                                    }
                                    else
                                    {
                                        // The node is a member:
                                        // Remember the tentative distance instead and process
                                        // the node after we traversed all the others.
                                        var oldValue = double.PositiveInfinity;
                                        if (toBeAssigned.ContainsKey(nb.Key))
                                            oldValue = toBeAssigned[nb.Key];

                                        // Members reached through a virtual node are not enqueued
                                        // here. Only their shortest tentative distance is stored,
                                        // and they enter the queue only when an assigned member
                                        // reaches them. So the district grows only across assigned
                                        // members, with virtual nodes acting as relays.
                                        toBeAssigned[nb.Key] = Math.Min(oldValue, nb.Value + top.Key);
                                    }
                                }
                        }
                    }
                }
                finally
                {
                    // The multi-aggregation is closed even when the loop throws, so started
                    // aggregations are always finished.
                    _layer.FinishMultiAggregation(container);
                }

                // This happens when even the seed cannot be assigned, for example because its own
                // values exceed a limit or another district has locked it. The owner created above
                // would otherwise remain empty.
                if (countAggregated == 0)
                {
                    // We didnt find anything close, we have to remove the district.
                    ownerLayer.DeleteObject(ownerLayer.UnsortedIndexToSortedIndex_Impl(ownerIndex));
                }

                return countAggregated;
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
        /// Ensures that the member column is long enough for new district names. If it is
        /// too short, it is made longer.
        /// </summary>
        /// <remarks>"#" in ownerNamePattern is replaced by a string with a couple of x chars</remarks>
        /// <remarks>ID column is extended avoid ownerNamePattern truncation</remarks>
        private void EnsureIDColumnSize(int maxIDLength, params string[] moreStrings)
        {
            if (moreStrings != null)
                foreach (string s in moreStrings)
                    if (s != null)
                        maxIDLength = Math.Max(maxIDLength, s.Length);

            var ph = "#"; var patt = _ownerNamePattern;
            // Every "#" is replaced by as many "x" as the longest given string. For example,
            // pattern "D#" with a five-character name becomes "Dxxxxxx"-style text of length 6, so
            // contextStrSize is 6 + 5 = 11.
            patt = patt.Replace(ph, new string('x', maxIDLength));
            var length = patt.Length;

            // Add more capacity if needed
            int contextStrSize = length + maxIDLength;
            // The ID column is only ever lengthened, never shortened. Nothing happens when no
            // owner layer exists.
            if (_memberColumn.OwnerLayer != null && contextStrSize > _memberColumn.OwnerLayer.IDColumn.Length)
                _memberColumn.OwnerLayer.IDColumn.Length = contextStrSize;
        }

        /// <summary>
        /// Creates a list which, for every member in the district, contains the indices
        /// of the nearest neighbour in the district layer, along with the distance
        /// between them.
        /// </summary>
        public IDistrictSuggestionList CreateSuggestionList()
        {
            var transaction = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(transaction);
                return new SuggestionList(this);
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
        /// Finds the district member in the district for wich the sum of the weighted distances of the other members
        /// is shortest in the district.
        /// </summary>
        /// <param name="ownerKey">The district owner to examine.</param>
        /// <param name="outerProgress">Provides information about the action's progress</param>
        /// <param name="lengthUnitIfDistance">Only used is IsDriveTime==false; unit that
        /// distances will be returned in.</param>
        /// <param name="optimalLocation">Key of the optimal central member in <see cref="_layer"/></param>
        /// <param name="isDriveTime">True if areas are generated wrt driving time instead of
        /// distance.</param>
        /// <param name="maxDistAllToAll">If IsDriveTime==true, the maximum
        /// distance of any two assigned members in the district. Otherwise the maximum
        /// distance in unit lengthUnitIfDistance.</param>
        /// <param name="weightedAvgDistAllToAll">If IsDriveTime==true, the weighted average
        /// distance of any two assigned members in the district. Otherwise the average
        /// distance in unit lengthUnitIfDistance.</param>
        public void CalculateGlobalStats(int ownerKey, Progress outerProgress, out int optimalLocation, GeoLengthUnit lengthUnitIfDistance, out bool isDriveTime, out double maxDistAllToAll, out double weightedAvgDistAllToAll)
        {
            var transaction = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(transaction);

                if(_memberColumn.OwnerLayer == null)
                    throw new InvalidOperationException("Err_DistrictNoOwners");

                optimalLocation = -1;
                weightedAvgDistAllToAll = 0;
                maxDistAllToAll = 0;

                isDriveTime = _distanceGraph.IsDriveTime;
                _distanceGraph.ConnectComponents();

                double[] weights = new double[_layer.PhysicalObjectCount_Impl];

                double totalWeight = 0;

                int[] memberKeys = _memberColumn.OwnerLayer.GetMemberKeys(ownerKey);
                if (memberKeys.Length == 0)
                    return;

                for (int i = 0; i < memberKeys.Length; i++)
                    memberKeys[i] = _layer.GetUnsortedObjectIndex(memberKeys[i]);
                // Sorting makes the iteration order deterministic. On equal sums, the member with
                // the lower unsorted index stays optimal.
                Array.Sort(memberKeys);

                foreach (int unsortedIndex in memberKeys)
                {
                    weights[unsortedIndex] = 0.0;

                    if (_objectiveColumns.Count == 0)
                    {
                        weights[unsortedIndex] = 1.0;
                    }
                    else
                    {
                        // Weight for this member
                        for (int i = 0; i < _objectiveColumns.Count; i++)
                        {
                            // Each member's weight is the sum over columns of Weight × value /
                            // ColumnSum. For example, Weight 2, value 10 and a column sum of 100
                            // add 0.2.
                            weights[unsortedIndex] +=
                                _objectiveColumns[i].Weight*
                                    (double)_objectiveColumns[i].Column.GetValueAsDecimal(unsortedIndex)
                                    /(double)_objectiveColumns[i].Column.ColumnSum;
                        }

                        // Weights are floored at a tiny positive value, so every member counts and
                        // totalWeight stays above zero.
                        if (weights[unsortedIndex] < 1e-9f)
                            weights[unsortedIndex] = 1e-9f;
                    }

                    totalWeight += weights[unsortedIndex];
                }

                double minDistance = double.PositiveInfinity;
                int optIndex = -1;

                var progress = outerProgress == null ? new Progress("Progress_DistrictCalcOptimalLocation", 0, memberKeys.Length) : outerProgress.CreateChild("Progress_DistrictCalcOptimalLocation", 0, memberKeys.Length);

                var memberLayer = (Layer) _memberColumn.OwnerLayer;
                var idColumn = memberLayer.IDColumn;
                progress.SetFormatArgs(idColumn[memberLayer.GetUnsortedObjectIndex(ownerKey)]);

                var progressMaster = ((IProgress)_layer.Project.Backend).CreateProgress(progress);
                progressMaster.FireStart();
                try
                {

                    int idx = 0;
                    foreach (int j in memberKeys)
                    {
                        progressMaster.FireStep(idx++);
                        if (progressMaster.Cancelled)
                            throw new TransactionCancelledException();

                        double maxWAvgDist;
                        double distSum = CalcDistanceSum(j, ownerKey, memberKeys, weights, out maxWAvgDist);
                        // Dividing by totalWeight makes candidates comparable. The member with the
                        // smallest weighted distance sum becomes optimalLocation.
                        double distSumNormalized = distSum/totalWeight;

                        if (distSumNormalized < minDistance)
                        {
                            minDistance = distSumNormalized;
                            optIndex = j;
                        }

                        // Each member's average distance to the others excludes its own weight. A
                        // district of one member adds nothing here.
                        if (weights[j] > 0 && totalWeight - weights[j] > 0)
                        {
                            double wAvgDist = distSum/(totalWeight - weights[j]);
                            // Each member's average contributes in proportion to its share of the
                            // total weight.
                            weightedAvgDistAllToAll += (weights[j]/totalWeight)*wAvgDist;
                        }

                        maxDistAllToAll = Math.Max(maxDistAllToAll, maxWAvgDist);
                    }
                }
                finally
                {
                    progressMaster.FireReset();
                }

                optimalLocation = _layer.UnsortedIndexToKey_Impl(optIndex);

                if (!isDriveTime)
                {
                    // Distance results are converted from the graph's unit. Drive times are
                    // returned unchanged.
                    weightedAvgDistAllToAll = UnitConverter.Convert(
                        _distanceGraph.LengthUnit, lengthUnitIfDistance, weightedAvgDistAllToAll);
                    maxDistAllToAll = UnitConverter.Convert(
                        _distanceGraph.LengthUnit, lengthUnitIfDistance, maxDistAllToAll);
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

        public int CountComponents(int ownerKey)
        {
            var transaction = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(transaction);

                if (_memberColumn.OwnerLayer == null)
                    return 0;

                var memberKeys = _memberColumn.OwnerLayer.GetMemberKeys(ownerKey);
                // A district without members, or a layer without owners, has zero components.
                if(memberKeys.Length == 0)
                    return 0;

                _distanceGraph.ConnectComponents();

                for (int i = 0; i < memberKeys.Length; i++)
                    memberKeys[i] = _layer.GetUnsortedObjectIndex(memberKeys[i]);

                Array.Sort(memberKeys);

                int numberOfComponents = 0;
                var visited = new Dictionary<int, bool>();

                foreach (int key in memberKeys)
                {
                    if (!visited.ContainsKey(key))
                    {
                        numberOfComponents++;
                        var stack = new Stack<int>();
                        stack.Push(key);
                        visited[key] = true;

                        while (stack.Count > 0)
                        {
                            int node = stack.Pop();
                            foreach (var neighbour in _distanceGraph.GetEdges_Direct(node).Keys)
                                if (!visited.ContainsKey(neighbour) 
                                    && neighbour >= 0 && neighbour < _layer.PhysicalObjectCount_Impl
                                    && !_layer.IsDeletedOrGrouped_Impl(neighbour)
                                    && _memberColumn.GetOwnerKey(neighbour) == ownerKey)
                                {
                                    stack.Push(neighbour);
                                    visited[neighbour] = true;
                                }
                        }
                    }
                }

                return numberOfComponents;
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
        /// Calcs distance from the central member to all other members in the distict. I.e. returns information about
        /// an area.
        /// </summary>
        /// <param name="ownerKey">Key of an owner whose members will be analyzed. See <see cref="DistrictLayer._memberColumn"/>.</param>
        /// <param name="centralMemberKey">Key of a member in <see cref="DistrictLayer._layer"/>.</param>
        /// <param name="lengthUnitIfDistance">Only used is IsDriveTime==false; unit that
        /// distances will be returned in.</param>
        /// <param name="isDriveTime">True if areas are generated wrt driving time instead of
        /// distance.</param>
        /// <param name="maximumDistance">If IsDriveTime==true, the distance to the most distant
        /// member in the area. Otherwise the distance in unit lengthUnitIfDistance.</param>
        /// <param name="weightedAverageDistance">If IsDriveTime==true, the weighted average 
        /// driving time. Otherwise the weighted average distance in unit lengthUnitIfDistance. Weights
        /// are typically given by objective functions.</param>
        public void CalcDistances(int ownerKey, int centralMemberKey, GeoLengthUnit lengthUnitIfDistance,
            out bool isDriveTime, out double maximumDistance, out double weightedAverageDistance)
        {
            var transaction = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(transaction);

                _distanceGraph.ConnectComponents();

                int startIndex = _layer.GetUnsortedObjectIndex(centralMemberKey);

                isDriveTime = _distanceGraph.IsDriveTime;

                double maxDistance = 0, sumOfProductProb = 0, sumOfProb = 0;

                var values = new double[_objectiveColumns.Count];

                var queue = new PriorityQueue<double, int>(true);
                var visited = new Dictionary<int, bool>();
                var unvisitedMember = new Dictionary<int, bool>();

                // Unprocessed district members
                foreach (int memberKey in _memberColumn.OwnerLayer.GetMemberKeys(ownerKey))
                    unvisitedMember[_layer.GetUnsortedObjectIndex(memberKey)] = true;

                queue.Enqueue(0, startIndex);
                while (queue.Count > 0)
                {
                    var top = queue.Dequeue();
                    if (visited.ContainsKey(top.Value))
                        continue;
                    visited[top.Value] = true;

                    // Is it a district member?
                    if (unvisitedMember.ContainsKey(top.Value))
                    {
                        // The value is overwritten for each member reached, so it ends as the
                        // distance of the last member dequeued.
                        maxDistance = top.Key;

                        // Without objective columns, every member weighs 1 and the result is the
                        // plain average distance.
                        if (_objectiveColumns.Count == 0)
                        {
                            sumOfProductProb += top.Key;
                            sumOfProb += 1;
                        }
                        else
                        {
                            LoadValues(values, top.Value);

                            double prob = 0;
                            for (int i = 0; i < _objectiveColumns.Count; i++)
                            {
                                prob += _objectiveColumns[i].Weight*values[i];
                            }

                            sumOfProb += prob;
                            sumOfProductProb += prob*top.Key;
                        }

                        // Remove this member as processed.
                        unvisitedMember.Remove(top.Value);
                        // The search stops once every member has been reached, so the rest of the
                        // graph is not explored.
                        if (unvisitedMember.Count == 0)
                            break;
                    }

                    foreach (var nb in _distanceGraph.GetEdges_Direct(top.Value))
                        if (!visited.ContainsKey(nb.Key))
                            queue.Enqueue(top.Key + nb.Value, nb.Key);
                }

                // A member the search never reached makes the maximum distance infinite.
                if (unvisitedMember.Count > 0)
                    maxDistance = double.PositiveInfinity;

                // This turns the sum into a weighted average. For example, weights 1 and 3 at
                // distances 2 and 6 give (2 + 18) / 4 = 5. With all weights zero, the raw sum is
                // kept.
                if (sumOfProb != 0)
                    sumOfProductProb /= sumOfProb;
                if (isDriveTime)
                {
                    maximumDistance = maxDistance;
                    weightedAverageDistance = sumOfProductProb;
                }
                else
                {
                    maximumDistance = UnitConverter.Convert(_distanceGraph.LengthUnit, lengthUnitIfDistance, maxDistance);
                    weightedAverageDistance = UnitConverter.Convert(_distanceGraph.LengthUnit, lengthUnitIfDistance, sumOfProductProb);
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

        public Bitmap CreateDistanceChart(int ownerKey, int centralMemberKey, Size size, Color above, Color below)
        {
            var transaction = _layer.StartAndGetTransaction(null);
            try
            {
                _layer.ReadLock(transaction);

                _distanceGraph.ConnectComponents();

                int startIndex = _layer.GetUnsortedObjectIndex(centralMemberKey);

                bool isDriveTime;
                double maxDistance, wAverage;
                CalcDistances(ownerKey, centralMemberKey, _distanceGraph.LengthUnit, out isDriveTime, out maxDistance, out wAverage);
                // This prevents division by zero when all members sit at distance 0. An infinite
                // maximum from unreachable members squeezes every x to 0.
                if (maxDistance == 0) maxDistance = 1;

                // Initialize probability of every member
                var weights = new double[_layer.PhysicalObjectCount_Impl];
                double sum = 0;
                int[] memberKeys = _memberColumn.OwnerLayer.GetMemberKeys(ownerKey);
                for (int i = 0; i < memberKeys.Length; i++)
                    memberKeys[i] = _layer.GetUnsortedObjectIndex(memberKeys[i]);
                Array.Sort(memberKeys);

                foreach (int unsortedIndex in memberKeys)
                {
                    weights[unsortedIndex] = 0;

                    if (_objectiveColumns.Count == 0)
                    {
                        weights[unsortedIndex] = 1;
                    }
                    else
                    {
                        // Weight for this member
                        for (int i = 0; i < _objectiveColumns.Count; i++)
                        {
                            weights[unsortedIndex] +=
                                _objectiveColumns[i].Weight*
                                        (double)_objectiveColumns[i].Column.GetValueAsDecimal(unsortedIndex)
                                        /(double)_objectiveColumns[i].Column.ColumnSum;
                        }

                        // Unlike the optimal-location weights, negative weights are clamped to 0
                        // here rather than floored at a tiny value.
                        if (weights[unsortedIndex] < 0.0)
                            weights[unsortedIndex] = 0.0;
                    }

                    sum += weights[unsortedIndex];
                }

                // Prob sum
                var queue = new PriorityQueue<float, int>(true);
                var visited = new Dictionary<int, bool>();
                int numberOfVisited = 0;
                double probSum = 0;
                queue.Enqueue(0, startIndex);

                var points = new List<PointF>();

                // The outline starts at the top-left corner and then the bottom-left corner. The
                // curve runs from there, and line 675 closes it at the top-right corner.
                points.Add(new PointF(0, 0));
                points.Add(new PointF(0, size.Height - 1));

                while (queue.Count > 0)
                {
                    var top = queue.Dequeue();

                    if (visited.ContainsKey(top.Value))
                        continue;
                    visited[top.Value] = true;

                    // Is this a member?
                    if (Array.BinarySearch(memberKeys, top.Value) >= 0)
                    {
                        numberOfVisited++;
                        probSum += weights[top.Value];
                        // x is distance scaled to the width, and y rises with cumulative weight.
                        // For example, with a height of 101 and half the weight reached, y = 100 -
                        // 0.5 × 100 = 50.
                        var point = new PointF((float)(top.Key / maxDistance * (size.Width - 1)),
                                               (float)(size.Height - 1 - (probSum/sum*(size.Height - 1))));
                        points.Add(point);
                    }

                    // Drawing stops at the last member, so the curve ends at full weight.
                    if (numberOfVisited == memberKeys.Length)
                        break;

                    // Until the first member is reached, nodes add points on the bottom edge so
                    // the curve stays flat at zero weight.
                    if (numberOfVisited == 0)
                        points.Add(new PointF((float)(top.Key / maxDistance * (size.Width - 1)), size.Height - 1));

                    foreach (var neighbour in _distanceGraph.GetEdges_Direct(top.Value))
                        if (!visited.ContainsKey(neighbour.Key))
                            queue.Enqueue(top.Key + neighbour.Value, neighbour.Key);
                }

                points.Add(new PointF(size.Width - 1, 0));
                var pointsArr = points.ToArray();

                var image = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
                var graphics = Graphics.FromImage(image);
                try
                {
                    graphics.Clear(Color.White);
                    // The whole area bounded by the top-left corner and the curve is filled with
                    // the "above" colour first.
                    using (var brush = new SolidBrush(above))
                        graphics.FillPolygon(brush, pointsArr);

                    // Moving the first point to the bottom-right corner makes the polygon the
                    // region under the curve, which is then painted with the "below" colour.
                    pointsArr[0] = new PointF(size.Width - 1, size.Height - 1);
                    using (var brush = new SolidBrush(below))
                    {
                        graphics.FillPolygon(brush, pointsArr);
                        graphics.DrawPolygon(Pens.Black, pointsArr);
                    }

                    // Faint quarter grid lines are drawn with alpha 18.
                    using (var pen = new Pen(Color.FromArgb(18, Color.Black)))
                    {
                        graphics.DrawLine(pen, 0, 0, size.Width, 0);
                        graphics.DrawLine(pen, 0, 0.25f * (size.Height - 1), size.Width, 0.25f * (size.Height - 1));
                        graphics.DrawLine(pen, 0, 0.5f * (size.Height - 1), size.Width, 0.5f * (size.Height - 1));
                        graphics.DrawLine(pen, 0, 0.75f * (size.Height - 1), size.Width, 0.75f * (size.Height - 1));

                        graphics.DrawLine(pen, 0.25f * (size.Width - 1), 0, 0.25f * (size.Width - 1), size.Height);
                        graphics.DrawLine(pen, 0.5f * (size.Width - 1), 0, 0.5f * (size.Width - 1), size.Height);
                        graphics.DrawLine(pen, 0.75f * (size.Width - 1), 0, 0.75f * (size.Width - 1), size.Height);
                    }

                    // The thick axes are drawn last so they stay on top of the fills.
                    using (var pen = new Pen(Color.Black, 3))
                    {
                        graphics.DrawLine(pen, 1, 0, 1, size.Height);
                        graphics.DrawLine(pen, 0, size.Height - 2, size.Width, size.Height - 2);
                    }
                }
                finally
                {
                    graphics.Dispose();
                }

                return image;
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
    }
}
