/*
 * Computes, for the live objects of this layer, a straight-line distance, routed distance or
 * routed time to locations on another layer and writes it into columns of this layer. The target
 * is either the location linked by matching key values or the nearest locations by rank. Every
 * public method checks for disposal, opens a transaction and write-locks this layer. Each one
 * rolls back and rethrows on an exception and calls CommitTransaction in its finally. Location
 * objects are selected through LiveObjectsMatching_Impl with the caller's filter. The routed
 * nearest searches share SearchNearestByRank to gather results by rank and WriteNearestByRank to
 * store them.
 */
namespace SymeLor.GeoMarketing.Backend {
    #region Using Directives

    using System;
    using System.Data;
    using System.Data.Common;
    using System.Drawing;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    #endregion

    /// <summary>
    /// A Layer instance represents a set of geo objects that share the same
    /// attribute scheme. Attributes are stored in <see cref="SymeLor.GeoMarketing.Backend.Column"/> instances.
    /// </summary>
    public partial class Layer : ProjectMember, ILayer {

        #region Public Methods

        /// <summary>
        /// Routes from each assigned location to the objects of this layer that are assigned to it
        /// and stores the routed distance, converted from kilometers to lengthUnit, in the target
        /// column. Grouping by key values comes from GroupsOfLocations, so one routing call runs
        /// per group rather than per object. Live objects that get no finite distance are cleared
        /// afterwards where the column allows nulls.
        /// </summary>
        public void CalculateRoutedDistanceToAssignedLocation(ILayer locationiLayer, int localMatchColumnID, int locationMatchColumnID, int targetColumnID, GeoLengthUnit lengthUnit, IRoutingIndex[] iroutingIndices, float routingLimit, IsochronDirection direction, bool addSnapDistance, float maxStreetSnapDistance, float maxSnapDistance, string locationFilter) {
		
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            
            // Routing needs at least one index; null and empty arrays both fail here, before any
            // transaction is opened.
            if (iroutingIndices == null || iroutingIndices.Length == 0) {
                throw new ArgumentException("Err_MissingRoutingIndices");
            }
			
            // Each element is cast to the concrete RoutingIndex; an element of another
            // IRoutingIndex type throws InvalidCastException at this point.
            RoutingIndex[] indices = new RoutingIndex[iroutingIndices.Length];

            for (int i = 0; i < iroutingIndices.Length; i++) {
                indices[i] = (RoutingIndex)iroutingIndices[i];
            }

            // Negative snap limits are refused; zero passes this check and reaches the routing
            // call as given.
            if (maxStreetSnapDistance < 0 || maxSnapDistance < 0) {
                throw new ArgumentOutOfRangeException("Err_MaxSnapDistanceNotValid");
            }

            Layer locationLayer = (Layer)locationiLayer;
            		
            // The location layer is checked separately because it can be disposed while this layer
            // is not.
            if (locationLayer._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			
            // Everything below runs inside this transaction. An early return still passes through
            // the outer finally and so reaches CommitTransaction with nothing written. An
            // exception calls RollbackTransaction before it is rethrown.
            Transaction transaction = StartAndGetTransaction("TA_DistanceToLocation");

            try {
                WriteLock(transaction);

                // A location layer whose logical object count is zero ends the method before any
                // column is touched.
                Point[] locations = new Point[locationLayer.LogicalObjectCount_Impl];

                if (locations.Length == 0) {
                    return;
                }

				
                // A target ID without a column returns quietly; casting a null reference gives
                // null rather than throwing.
                Column targetColumn = (Column)GetColumnByID(targetColumnID);
                if (targetColumn == null)
                    return;

                // The as-casts leave either match column null when its ID has no column, and both
                // are handed to GroupsOfLocations as they are.
                Column localMatchColumn = GetColumnByID(localMatchColumnID) as Column;
                Column locationMatchColumn = locationLayer.GetColumnByID(locationMatchColumnID) as Column;	

                Dictionary<object, GroupDescription> groups = GroupsOfLocations(locationLayer, locationMatchColumn, localMatchColumn, locationFilter);
					
                // Progress counts groups, not objects: it runs from 0 to groups.Count with one
                // step per group.
                Progress progress = new Progress("Progress_AssignLocations", 0, groups.Count, 1, false);

                EventProgressParam param = _project.Backend.CreateProgress(progress);
                param.FireStart();
                int count = 0;

                try {

                    // Records every object index that received a finite value, so the pass after
                    // the loop can tell which live objects still need clearing. Dictionary.Add
                    // throws if one target index were written twice, and that would end in the
                    // rollback below.
                    Dictionary<int, bool> targetIndexToDone = new Dictionary<int, bool>();

                    // Each group pairs one location, addressed by an unsorted index of the
                    // location layer, with target indices of this layer.
                    foreach (GroupDescription desc in groups.Values) {
                        param.FireStep(count);
                        count++;
							
                        string locationID = (string)locationLayer.IDColumn[desc.LocationIndex];

                        Point location = new Point();

                        // GeoCoding layers read the centroid through GetObjectCentroid after
                        // mapping the unsorted index with UnsortedIndexToSortedIndex_Impl; other
                        // layers read it by unsorted index directly. The same split is repeated
                        // for this layer's targets below.
                        if (locationLayer.Type == LayerType.GeoCoding_Impl) {
                            location = locationLayer.GetObjectCentroid(locationLayer.UnsortedIndexToSortedIndex_Impl(desc.LocationIndex));
                        } else {
                            location = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(desc.LocationIndex);
                        }

                        // ss holds one point per target index, in the order of desc.TargetIndices,
                        // so position i of the returned distances belongs to
                        // desc.TargetIndices[i].
                        Point[] ss = new Point[desc.TargetIndices.Length];
							
                        if (Type == LayerType.GeoCoding_Impl) {
                            for (int i = 0; i < ss.Length; i++) {
                                ss[i] = GetObjectCentroid(UnsortedIndexToSortedIndex_Impl(desc.TargetIndices[i]));
                            }
                        } else {
                            for (int i = 0; i < ss.Length; i++) {
                                ss[i] = GetGeoObjectCentroid_Unsorted_Impl(desc.TargetIndices[i]);
                            }
                        }

                        bool getRoutes = true;
                        Point[][] routes = null;
                        float[] distances = null;
                        float[] phyDistances = null;
                        // One routing call per group, with the location as the single start and ss
                        // as the targets. The fourth argument is false here, where the travel-time
                        // methods pass true, and no speed profile is given. distances comes back
                        // with one entry per target.
                        _project.Backend.RoutedDistance(indices, location, ss, false, getRoutes, progress, locationID, out routes, null, routingLimit, out distances, out phyDistances, false, direction, addSnapDistance, maxStreetSnapDistance, maxSnapDistance);

                        for (int i = 0; i < distances.Length; i++) {

                            // An infinite distance is kept out of both the column and
                            // targetIndexToDone, so the pass below treats that object as
                            // unwritten.
                            if (float.IsInfinity(distances[i]))
                                continue;

                            // Routing returns kilometers. For example, 2.5 km becomes 2500 when
                            // lengthUnit is meters.
                            targetColumn.SetValue(desc.TargetIndices[i], UnitConverter.Convert(GeoLengthUnit.Kilometer, lengthUnit, distances[i]), transaction);
                            targetIndexToDone.Add(desc.TargetIndices[i], true);
                        }
                    }

                    // jetzt noch alle Indizes ohne setzen
                    for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                        // Only live objects are cleared; deleted or grouped ones keep whatever
                        // they hold.
                        if (IsDeletedOrGrouped_Impl(i))
                            continue;
							
                        if (targetIndexToDone.ContainsKey(i))
                            continue;

                        // A non-nullable target column keeps its previous value for unreached or
                        // unassigned objects, so old numbers can remain there; a nullable one is
                        // set to DBNull.
                        if (targetColumn.IsNullable_Impl)
                            targetColumn.SetValue(i, DBNull.Value, transaction);

                    }


                } finally {
                    // The reset runs whether the group loop finishes or throws, before the outer
                    // catch and finally deal with the transaction.
                    param.FireReset();
                }
            } catch {
                RollbackTransaction();
                throw;
            } finally {
                CommitTransaction();
            }
		
        }

        /// <summary>
        /// Finds, for every live object of this layer, the nearest locations by routed distance,
        /// with one rank per target column. The first column gets the nearest, the second the next
        /// nearest among those left, and so on. Optionally the key of each chosen location goes to
        /// the column at the same position in locationTargetColumnIDs. Values are converted from
        /// kilometers to lengthUnit.
        /// </summary>
        public void CalculateRoutedDistanceToNearestLocation(ILayer locationiLayer, int[] targetColumnIDs, GeoLengthUnit lengthUnit, int[] locationTargetColumnIDs, int locationMatchColumnID, IRoutingIndex[] iroutingIndices, float routingLimit, IsochronDirection direction, bool addSnapDistance, float maxStreetSnapDistance, float maxSnapDistance, string locationFilter) {

            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            
            if (iroutingIndices == null || iroutingIndices.Length == 0) {
                throw new ArgumentException("Err_MissingRoutingIndices");
            }
			
            RoutingIndex[] indices = new RoutingIndex[iroutingIndices.Length];

            for (int i = 0; i < iroutingIndices.Length; i++) {
                indices[i] = (RoutingIndex)iroutingIndices[i];
            }

            if (maxStreetSnapDistance < 0 || maxSnapDistance < 0) {
                throw new ArgumentOutOfRangeException("Err_MaxSnapDistanceNotValid");
            }

            Layer locationLayer = (Layer)locationiLayer;
            		
            if (locationLayer._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			
            Transaction transaction = StartAndGetTransaction("TA_DistanceToLocation");

            try {
                WriteLock(transaction);

                Point[] locations = new Point[locationLayer.LogicalObjectCount_Impl];

                if (locations.Length == 0) {
                    return;
                }

                // The number of target columns sets how many ranks are searched; a missing first
                // column ends the method quietly.
                Column[] targetColumns = ColumnsByID(targetColumnIDs);
                if (targetColumns[0] == null)
                    return;

                // Two passes over the physical objects: the first counts live objects to size
                // sources, the second fills it. sources therefore lists live objects in physical
                // order. WriteNearestByRank relies on this when it walks the same objects with the
                // same skip rule.
                int index = 0;

                for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                    if (!IsDeletedOrGrouped_Impl(i))
                        index++;
                }

                Point[] sources = new Point[index];

                index = 0;
                for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                    if (!IsDeletedOrGrouped_Impl(i)) {
                        if (Type == LayerType.GeoCoding_Impl) {
                            sources[index] = GetObjectCentroid(UnsortedIndexToSortedIndex_Impl(i));
                        } else {
                            sources[index] = GetGeoObjectCentroid_Unsorted_Impl(i);
                        }
                        index++;
                    }
                }
                // A location key is written only where the location match column and that rank's
                // local reference column exist.
                Column[] targetLocationRefs = ColumnsByID(locationTargetColumnIDs);
                Column locationMatchColumn = locationLayer.GetColumnByID(locationMatchColumnID) as Column;

                // searched is indexed by physical location index, and locs and locationKeys are
                // filled in parallel from its true entries, so an index returned by the search
                // selects both the point and its key. Example: with searched = [false, true,
                // true], locs[0] is location 1 and locs[1] is location 2. Without a match column
                // every key stays null.
                bool[] searched = locationLayer.LiveObjectsMatching_Impl(locationFilter);
                index = 0;

                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {
                    if (searched[i])
                        index++;
                }

                Point[] locs = new Point[index];
                string[] locationKeys = new string[index];

                index = 0;
                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {
                    if (searched[i]) {

                        if (locationLayer.Type == LayerType.GeoCoding_Impl) {
                            locs[index] = locationLayer.GetObjectCentroid(locationLayer.UnsortedIndexToSortedIndex_Impl(i));
                        } else {
                            locs[index] = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
                        }


                        // create the lookup key of the location
                        if(locationMatchColumn != null)
                            locationKeys[index] = locationMatchColumn.GetFormattedValue(i);

                        index++;
                    }
                }

                bool getRoutes = true;
                float[][] distances;
                int[][] targetChains;

                // The direction is swapped before routing: ToCenter routes as FromCenter and
                // FromCenter as ToCenter, IgnoreOneWay stays, and any other value routes as
                // FromCenter. The search calls route with the locations as the from points and
                // this layer's objects as the to points.
                switch (direction) {
                    case IsochronDirection.ToCenter:
                        direction = IsochronDirection.FromCenter;
                        break;
                    case IsochronDirection.FromCenter:
                        direction = IsochronDirection.ToCenter;
                        break;
                    case IsochronDirection.IgnoreOneWay:
                        direction = IsochronDirection.IgnoreOneWay;
                        break;
                    default:
                        direction = IsochronDirection.FromCenter;
                        break;
                }

                // No progress object is passed, so the bulk routing calls report no steps.
                SearchNearestByRank(locs, sources, targetColumns.Length, delegate(Point[] from, Point[] to, out float[] d, out int[] c) {
                    Point[][] routes;
                    float[] phyDistances;
                    // d and c are filled by the routing overload that returns a chain per target;
                    // SearchNearestByRank reads c[k] as an index into from.
                    _project.Backend.RoutedDistance(indices, from, to, false, getRoutes, null, out routes, null, routingLimit, out d, out phyDistances, out c, false, direction, addSnapDistance, maxStreetSnapDistance, maxSnapDistance);
                }, out distances, out targetChains);

                // Without a match column an empty array replaces the reference columns, so no key
                // is written at any rank. The converter turns each kilometer value into lengthUnit
                // and boxes it for SetValue.
                WriteNearestByRank(targetColumns, locationMatchColumn != null ? targetLocationRefs : new Column[0], locationKeys, distances, targetChains,
                    km => (object)UnitConverter.Convert(GeoLengthUnit.Kilometer, lengthUnit, km), transaction);
            } catch {
                RollbackTransaction();
                throw;
            } finally {
                CommitTransaction();
            }
		
        }

        /// <summary>
        /// Same flow as the routed distance to the assigned location, except that the routing call
        /// uses speedProfile. The results are written unconverted, without the kilometer-to-unit step.
        /// </summary>
        public void CalculateRoutedTimeToAssignedLocation(ILayer locationiLayer, int localMatchColumnID, int locationMatchColumnID, int targetColumnID, SpeedProfile speedProfile, IRoutingIndex[] iroutingIndices, float routingLimit, IsochronDirection direction, float maxStreetSnapDistance, float maxSnapDistance, Dictionary<string, Dictionary<long, float>> distanceFactors, float biasFactor, bool collectDistanceFactors, string locationFilter) {
		
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            
            if (iroutingIndices == null || iroutingIndices.Length == 0) {
                throw new ArgumentException("Err_MissingRoutingIndices");
            }
			
            RoutingIndex[] indices = new RoutingIndex[iroutingIndices.Length];

            for (int i = 0; i < iroutingIndices.Length; i++) {
                indices[i] = (RoutingIndex)iroutingIndices[i];
            }

            if (maxStreetSnapDistance < 0 || maxSnapDistance < 0) {
                throw new ArgumentOutOfRangeException("Err_MaxSnapDistanceNotValid");
            }

            Layer locationLayer = (Layer)locationiLayer;
            		
            if (locationLayer._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			
            Transaction transaction = StartAndGetTransaction("TA_DistanceToLocation");

            try {
                WriteLock(transaction);

                Point[] locations = new Point[locationLayer.LogicalObjectCount_Impl];

                if (locations.Length == 0) {
                    return;
                }

				
                Column targetColumn = (Column)GetColumnByID(targetColumnID);
                if (targetColumn == null)
                    return;

                Column localMatchColumn = GetColumnByID(localMatchColumnID) as Column;
                Column locationMatchColumn = locationLayer.GetColumnByID(locationMatchColumnID) as Column;	

                Dictionary<object, GroupDescription> groups = GroupsOfLocations(locationLayer, locationMatchColumn, localMatchColumn, locationFilter);
					
                Progress progress = new Progress("Progress_AssignLocations", 0, groups.Count, 1, false);

                EventProgressParam param = _project.Backend.CreateProgress(progress);

                param.FireStart();
                int count = 0;

                try {
                    Dictionary<int, bool> targetIndexToDone = new Dictionary<int, bool>();

                    foreach (GroupDescription desc in groups.Values) {
                        param.FireStep(count);
                        count++;
							
                        string locationID = (string)locationLayer.IDColumn[desc.LocationIndex];

                        Point location = new Point();

                        if (locationLayer.Type == LayerType.GeoCoding_Impl) {
                            location = locationLayer.GetObjectCentroid(locationLayer.UnsortedIndexToSortedIndex_Impl(desc.LocationIndex));
                        } else {
                            location = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(desc.LocationIndex);
                        }

                        Point[] ss = new Point[desc.TargetIndices.Length];
							
                        if (Type == LayerType.GeoCoding_Impl) {
                            for (int i = 0; i < ss.Length; i++) {
                                ss[i] = GetObjectCentroid(UnsortedIndexToSortedIndex_Impl(desc.TargetIndices[i]));
                            }
                        } else {
                            for (int i = 0; i < ss.Length; i++) {
                                ss[i] = GetGeoObjectCentroid_Unsorted_Impl(desc.TargetIndices[i]);
                            }
                        }

                        bool getRoutes = true;
                        Point[][] routes = null;
                        float[] distances = null;
                        float[] phyDistances = null;

                        // Distance factors are kept per assigned group under
                        // desc.Value.ToString(); for example, a group whose value is 42 uses the
                        // entry "42".
                        Dictionary<long, float> currentDistanceFactors = null;
                        // With no distanceFactors at all, or with a missing key while
                        // collectDistanceFactors is false, currentDistanceFactors stays null for
                        // this group.
                        if (distanceFactors != null) {
                            if (distanceFactors.ContainsKey((desc.Value.ToString()))) {
                                currentDistanceFactors = distanceFactors[desc.Value.ToString()];
                            } else if (collectDistanceFactors) {
                                // When collecting, a new empty dictionary is stored under the
                                // group's key before the routing call, so whatever the call puts
                                // into it stays in distanceFactors for the caller.
                                currentDistanceFactors = new Dictionary<long, float>();
                                distanceFactors[desc.Value.ToString()] = currentDistanceFactors;
                            }
                        }

                        // Compared with the distance variant, the fourth argument is true and
                        // speedProfile is passed. The snap distance is never added, and the
                        // distance factors, biasFactor and collect flag are forwarded.
                        _project.Backend.RoutedDistance(indices, location, ss, true, getRoutes, progress, locationID, out routes, speedProfile, routingLimit, out distances, out phyDistances, false, direction, /*addSnapDistance*/ false, maxStreetSnapDistance, maxSnapDistance, currentDistanceFactors, biasFactor, collectDistanceFactors);

                        for (int i = 0; i < distances.Length; i++) {

                            if (float.IsInfinity(distances[i]))
                                continue;

                            // Stored as the routing returns it, with no unit conversion.
                            targetColumn.SetValue(desc.TargetIndices[i], distances[i], transaction);
                            targetIndexToDone.Add(desc.TargetIndices[i], true);
                        }
                    }

                    // jetzt noch alle Indizes ohne setzen
                    for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                        if (IsDeletedOrGrouped_Impl(i))
                            continue;
							
                        if (targetIndexToDone.ContainsKey(i))
                            continue;

                        if (targetColumn.IsNullable_Impl)
                            targetColumn.SetValue(i, DBNull.Value, transaction);

                    }


                } finally {
                    param.FireReset();
                }
            } catch {
                RollbackTransaction();
                throw;
            } finally {
                CommitTransaction();
            }
		
        }

        /// <summary>
        /// Travel-time counterpart of the routed nearest search. It collects sources and locations
        /// and searches by rank in the same way, but passes speedProfile, never adds the snap
        /// distance and sets the fourth routing argument to true. Values are written as the routing
        /// returns them.
        /// </summary>
        public void CalculateRoutedTimeToNearestLocation(ILayer locationiLayer, int[] targetColumnIDs, SpeedProfile speedProfile, int[] locationTargetColumnIDs, int locationMatchColumnID, IRoutingIndex[] iroutingIndices, float routingLimit, IsochronDirection direction, float maxStreetSnapDistance, float maxSnapDistance, string locationFilter) {

            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            
            if (iroutingIndices == null || iroutingIndices.Length == 0) {
                throw new ArgumentException("Err_MissingRoutingIndices");
            }
			
            RoutingIndex[] indices = new RoutingIndex[iroutingIndices.Length];

            for (int i = 0; i < iroutingIndices.Length; i++) {
                indices[i] = (RoutingIndex)iroutingIndices[i];
            }

            if (maxStreetSnapDistance < 0 || maxSnapDistance < 0) {
                throw new ArgumentOutOfRangeException("Err_MaxSnapDistanceNotValid");
            }

            Layer locationLayer = (Layer)locationiLayer;
            		
            if (locationLayer._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			
            Transaction transaction = StartAndGetTransaction("TA_DistanceToLocation");

            try {
                WriteLock(transaction);

                Point[] locations = new Point[locationLayer.LogicalObjectCount_Impl];

                if (locations.Length == 0) {
                    return;
                }

                Column[] targetColumns = ColumnsByID(targetColumnIDs);
                if (targetColumns[0] == null)
                    return;

                int index = 0;

                for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                    if (!IsDeletedOrGrouped_Impl(i))
                        index++;
                }

                Point[] sources = new Point[index];

                index = 0;
                for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                    if (!IsDeletedOrGrouped_Impl(i)) {
                        if (Type == LayerType.GeoCoding_Impl) {
                            sources[index] = GetObjectCentroid(UnsortedIndexToSortedIndex_Impl(i));
                        } else {
                            sources[index] = GetGeoObjectCentroid_Unsorted_Impl(i);
                        }
                        index++;
                    }
                }

                Column[] targetLocationRefs = ColumnsByID(locationTargetColumnIDs);
                Column locationMatchColumn = locationLayer.GetColumnByID(locationMatchColumnID) as Column;

                bool[] searched = locationLayer.LiveObjectsMatching_Impl(locationFilter);
                index = 0;

                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {
                    if (searched[i])
                        index++;
                }

                Point[] locs = new Point[index];
                string[] locationKeys = new string[index];

                index = 0;
                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {
                    if (searched[i]) {

                        if (locationLayer.Type == LayerType.GeoCoding_Impl) {
                            locs[index] = locationLayer.GetObjectCentroid(locationLayer.UnsortedIndexToSortedIndex_Impl(i));
                        } else {
                            locs[index] = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
                        }


                        // create the lookup key of the location
                        if (locationMatchColumn != null)
                            locationKeys[index] = locationMatchColumn.GetFormattedValue(i);

                        index++;
                    }
                }

                bool getRoutes = true;
                float[][] distances;
                int[][] targetChains;

                // Same direction swap as the routed distance search: ToCenter and FromCenter trade
                // places, IgnoreOneWay stays, and any other value becomes FromCenter.
                switch (direction) {
                    case IsochronDirection.ToCenter:
                        direction = IsochronDirection.FromCenter;
                        break;
                    case IsochronDirection.FromCenter:
                        direction = IsochronDirection.ToCenter;
                        break;
                    case IsochronDirection.IgnoreOneWay:
                        direction = IsochronDirection.IgnoreOneWay;
                        break;
                    default:
                        direction = IsochronDirection.FromCenter;
                        break;
                }

                SearchNearestByRank(locs, sources, targetColumns.Length, delegate(Point[] from, Point[] to, out float[] d, out int[] c) {
                    Point[][] routes;
                    float[] phyDistances;
                    _project.Backend.RoutedDistance(indices, from, to, true, getRoutes, null, out routes, speedProfile, routingLimit, out d, out phyDistances, out c, false, direction, false, maxStreetSnapDistance, maxSnapDistance);
                }, out distances, out targetChains);

                // The identity converter only boxes each float, so the column receives the raw
                // routing value.
                WriteNearestByRank(targetColumns, locationMatchColumn != null ? targetLocationRefs : new Column[0], locationKeys, distances, targetChains,
                    minutes => (object)minutes, transaction);
            } catch {
                RollbackTransaction();
                throw;
            } finally {
                CommitTransaction();
            }
		
        }
        /// <summary>
        /// Straight-line distance from each live object to the location whose match value equals
        /// the object's local match value. Location keys are converted to the local column's type
        /// and sorted together with the location points. Each object's value is then found by
        /// binary search.
        /// </summary>
        public void CalculateDistanceToAssignedLocation(ILayer locationILayer, int localMatchColumnID, int locationMatchColumnID, int targetColumnID, GeoLengthUnit lengthUnit, string locationFilter) {
            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            
            Layer locationLayer = (Layer)locationILayer;
            if (locationLayer._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction transaction = StartAndGetTransaction("TA_DistanceToLocation");

            try {
                WriteLock(transaction);
                // Unlike the routed methods, the location layer is also read-locked in this
                // transaction while its objects and columns are read.
                locationLayer.ReadLock(transaction);

                Point[] locations = new Point[locationLayer.LogicalObjectCount_Impl];

                if (locations.Length == 0) {
                    return;
                }

                Column targetColumn = (Column)GetColumnByID(targetColumnID);
                if (targetColumn == null)
                    return;

                int count = 0;
                bool[] searched = locationLayer.LiveObjectsMatching_Impl(locationFilter);

                // Fills locations with the centroids of the live location objects the filter
                // matches, in physical order.
                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {

                    if (searched[i]) {

                        if (locationLayer.Type == LayerType.GeoCoding_Impl) {
                            locations[count++] = locationLayer.GetObjectCentroid(locationLayer.UnsortedIndexToSortedIndex_Impl(i));
                        } else {
                            locations[count++] = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(i);					
                        }

                    }

				
                }

                // locations was sized by the logical object count; the resize trims it to the
                // number actually filled, so its length matches supportArray below.
                Array.Resize(ref locations, count);

                Column localMatchColumn = (Column)GetColumnByID(localMatchColumnID);
                Column locationMatchColumn = (Column)locationLayer.GetColumnByID(locationMatchColumnID);

                // supportArray is parallel to locations: both get one entry per true searched
                // index, in the same physical order.
                object[] supportArray = new object[locations.Length];

                count = 0;
                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {
                    if (!searched[i])
                        continue;

                    // A null location key becomes a null entry, and so does a key that
                    // ConvertToColumnType rejects with FormatException. Other conversion
                    // exceptions are not caught and end in the rollback.
                    if (locationMatchColumn.IsNullable_Impl && locationMatchColumn.IsNull_Impl(i)) {
                        supportArray[count++] = null;
                    } else {
                        try {
                            supportArray[count++] = localMatchColumn.ConvertToColumnType(locationMatchColumn[i]);
                        } catch (FormatException) {
                            supportArray[count++] = null;
                        }
                    }
                }

                // Sorts the keys and moves each point along with its key, so locations[k] still
                // belongs to supportArray[k] afterwards. The default comparer puts null entries
                // first, and BinarySearch below needs this order.
                Array.Sort<object, Point>(supportArray, locations);

                // Progress steps once per physical object, including the deleted or grouped ones
                // that are skipped.
                Progress progress = new Progress("Progress_AssignLocations", 0, PhysicalObjectCount_Impl, 0, false);
                EventProgressParam param = _project.Backend.CreateProgress(progress);
                param.FireStart();
					
                try {

                    for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                        param.FireStep(i);
                        if (IsDeletedOrGrouped_Impl(i))
                            continue;
						
                        object val = localMatchColumn[i];

                        int index;

                        // Null, DBNull and empty-string values are not searched and count as
                        // unmatched; an object whose match value is "" gets -1 without a lookup.
                        if (val == null || Convert.IsDBNull(val) || val.Equals(""))
                            index = -1;
                        else
                            index = Array.BinarySearch(supportArray, localMatchColumn[i]);

                        // A negative BinarySearch result means no location has this key. When keys
                        // repeat, BinarySearch returns one of the equal entries without saying
                        // which, so the chosen location among duplicates is not fixed.
                        if (index < 0) {
                            // The marker -1 is stored without unit conversion, so it reads -1 in
                            // every unit.
                            targetColumn.SetValue(i, -1, transaction);
                        } else {
                            double distance;

                            // Administrative layers measure to the object's polygon through
                            // DistanceToPolygon_Impl; every other type measures from its centroid
                            // with GeoDistance.
                            if (Type == LayerType.Administrative_Impl) {
                                distance = DistanceToPolygon_Impl(locations[index], i);
                            } else {
                                distance = GeometryTools.GeoDistance(GetGeoObjectCentroid_Unsorted_Impl(i), locations[index]);
                            }
							
                            // The distance is treated as kilometers; for example, 0.75 becomes 750
                            // when lengthUnit is meters.
                            targetColumn.SetValue(i, UnitConverter.Convert(GeoLengthUnit.Kilometer, lengthUnit, distance), transaction);
                        }
									
                    }
                } finally {
                    param.FireReset();
                }
            } catch {
                RollbackTransaction();
                throw;
            } finally {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Straight-line counterpart of the nearest search, worked per object. For each live object
        /// and each target column, it finds the nearest location not taken at earlier ranks and
        /// writes its distance, converted from kilometers to lengthUnit. When a reference column
        /// exists for that rank, the location's key goes there too.
        /// </summary>
        public void CalculateDistanceToNearestLocation(ILayer locationILayer, int[] targetColumnIDs, GeoLengthUnit lengthUnit, int[] locationTargetColumnIDs, int locationMatchColumnID, string locationFilter) {

            if (this._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            
            Layer locationLayer = (Layer)locationILayer;
            if (locationLayer._disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            Transaction transaction = StartAndGetTransaction("TA_DistanceToLocation");

            try {
                WriteLock(transaction);
                locationLayer.ReadLock(transaction);

                Point[] locations = new Point[locationLayer.LogicalObjectCount_Impl];

                if (locations.Length == 0) {
                    return;
                }

                Column[] targetColumns = ColumnsByID(targetColumnIDs);
                if (targetColumns[0] == null)
                    return;

                int count = 0;

                Column[] targetLocationRefs = ColumnsByID(locationTargetColumnIDs);
                Column locValuesColumn = (Column)locationLayer.GetColumnByID(locationMatchColumnID);
                // valuesList is filled when the key column exists. Then it runs in parallel
                // with locations, so a found index selects the key of the chosen point.
                List<string> valuesList = new List<string>();
                // Locations are taken from the live location objects that match the filter, in
                // physical order; locations is then trimmed to the number found.
                bool[] searched = locationLayer.LiveObjectsMatching_Impl(locationFilter);

                for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++) {

                    if (searched[i]) {

                        if (locationLayer.Type == LayerType.GeoCoding_Impl) {
                            locations[count++] = locationLayer.GetObjectCentroid(locationLayer.UnsortedIndexToSortedIndex_Impl(i));
                        } else {
                            locations[count++] = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
                        }

                        // create the lookup key of the location
                        if (locValuesColumn != null)
                            valuesList.Add(locValuesColumn.GetFormattedValue(i));

                    }

				
                }
                Array.Resize(ref locations, count);

                Progress progress = new Progress("Progress_AssignLocations", 0, PhysicalObjectCount_Impl, 0, false);
                EventProgressParam param = _project.Backend.CreateProgress(progress);
                param.FireStart();
					
                try {

                    // Progress steps by physical index, so skipped objects still advance it.
                    for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                        param.FireStep(i);
                        if (IsDeletedOrGrouped_Impl(i))
                            continue;

                        // Each rank searches the locations not found at the ranks before it, so
                        // the second column gets the second nearest location.
                        List<int> found = new List<int>();
                        for (int rank = 0; rank < targetColumns.Length; rank++) {
                            // When every location is already used, this object's remaining target
                            // columns are left unwritten and keep their previous values. Example:
                            // two locations and three target columns leave the third column
                            // untouched.
                            int[] allowed = LocationsLeft(locations.Length, found);
                            if (allowed.Length == 0)
                                break;
                            Point[] candidates = Array.ConvertAll(allowed, j => locations[j]);

                            double distance = double.PositiveInfinity;
                            int newIndex = -1;

                            // Polygon layers let FindBestLocation_Impl choose among the
                            // candidates, returning an index into candidates together with the
                            // distance; other types compare centroid distances.
                            if (Type == LayerType.Polygon) {
                                newIndex = FindBestLocation_Impl(candidates, i, out distance);
                            } else {
                                Point point = GetGeoObjectCentroid_Unsorted_Impl(i);

                                // Linear scan for the smallest distance; because the comparison is
                                // strict, the first of equal distances wins.
                                for (int j = 0; j < candidates.Length; j++) {
                                    double currentDistance = GeometryTools.GeoDistance(point, candidates[j]);

                                    if (currentDistance < distance) {
                                        distance = currentDistance;
                                        newIndex = j;
                                    }
                                }
                            }
                            // newIndex points into candidates and is mapped back through allowed.
                            // Example: with three locations and found = [1], allowed is [0, 2],
                            // and a best candidate at index 1 is location 2.
                            found.Add(allowed[newIndex]);

                            // Each rank writes its own column, so column rank holds the (rank +
                            // 1)-th nearest location's distance.
                            targetColumns[rank].SetValue(i, UnitConverter.Convert(GeoLengthUnit.Kilometer, lengthUnit, distance), transaction);
                            // write the location ID to a local column
                            if (locValuesColumn != null && targetLocationRefs.Length > rank && targetLocationRefs[rank] != null)
                                targetLocationRefs[rank].SetValue(i, valuesList[allowed[newIndex]], transaction);
                        }
                    }
                } finally {
                    param.FireReset();
                }
            } catch {
                RollbackTransaction();
                throw;
            } finally {
                CommitTransaction();
            }
        }

        /// <summary>Per unsorted index: the object is live and the filter (a predicate on this layer; null or empty: none) matches it.</summary>
        bool[] LiveObjectsMatching_Impl(string filter) {
            // One entry per physical object, indexed by unsorted index, which callers walk
            // alongside the location layer's objects.
            bool[] matching = new bool[PhysicalObjectCount_Impl];
            // The filter is parsed once and then evaluated for each object.
            Formulas.FormulaBrick brick = string.IsNullOrEmpty(filter) ? null : ParsePredicate(filter);
            try {
                for (int i = 0; i < matching.Length; i++) {
                    // Deleted or grouped objects never match, and with no filter every live object
                    // does. A predicate result of DBNull counts as no match; any other result is
                    // cast to bool.
                    object o = IsDeletedOrGrouped_Impl(i) ? false : brick == null ? true : brick.Evaluate(i);
                    matching[i] = !Convert.IsDBNull(o) && (bool)o;
                }
            } finally {
                // The parsed predicate is disposed even when an evaluation throws.
                if (brick != null)
                    brick.Dispose();
            }
            return matching;
        }

        /// <summary>The groups of this layer's objects by the location they are assigned to, of the live locations the filter matches.</summary>
        Dictionary<object, GroupDescription> GroupsOfLocations(Layer locationLayer, Column locationMatchColumn, Column localMatchColumn, string locationFilter) {
            // The indices of matching locations are passed on as a list, together with every
            // unsorted index of this layer and the two object counts; GetGroups returns the
            // dictionary.
            bool[] searched = locationLayer.LiveObjectsMatching_Impl(locationFilter);
            List<int> locations = new List<int>();
            for (int i = 0; i < searched.Length; i++)
                if (searched[i])
                    locations.Add(i);
            return GetGroups(locationLayer, locationMatchColumn, localMatchColumn, locations, AllUnsortedIndices, locations.Count, LogicalObjectCount_Impl);
        }

        /// <summary>The columns of the IDs; null where there is none (ID -1).</summary>
        Column[] ColumnsByID(int[] columnIDs) {
            // A null ID array yields an empty result instead of throwing.
            return Array.ConvertAll(columnIDs ?? new int[0], id => GetColumnByID(id) as Column);
        }

        /// <summary>The indices below count that are not yet found.</summary>
        static int[] LocationsLeft(int count, List<int> found) {
            // Indices come out ascending, so allowed keeps the order of the locations. Example:
            // count 4 and found [2] give [0, 1, 3].
            List<int> left = new List<int>();
            for (int j = 0; j < count; j++)
                if (!found.Contains(j))
                    left.Add(j);
            return left.ToArray();
        }

        /// <summary>
        /// Writes each rank's value and location key to the live objects, in the order the
        /// sources were built (live objects in physical order). An unreached rank (-1) is
        /// cleared where the column allows nulls, and no key is written.
        /// </summary>
        void WriteNearestByRank(Column[] targetColumns, Column[] targetLocationRefs, string[] locationKeys, float[][] distances, int[][] targetChains, Converter<float, object> value, Transaction transaction) {
            // Outer loop by rank, inner loop by physical object. index counts only live objects,
            // so it follows the order of the callers' sources array, and targetChains[rank][index]
            // belongs to object i.
            for (int rank = 0; rank < targetColumns.Length; rank++) {
                int index = 0;
                for (int i = 0; i < PhysicalObjectCount_Impl; i++) {
                    if (IsDeletedOrGrouped_Impl(i))
                        continue;
                    // chain is an index into the locations given to the search, which is also the
                    // index into locationKeys.
                    int chain = targetChains[rank][index];
                    // A non-nullable column keeps its old value for an unreached rank.
                    if (chain == -1) {
                        if (targetColumns[rank].IsNullable_Impl)
                            targetColumns[rank].SetValue(i, DBNull.Value, transaction);
                    } else {
                        targetColumns[rank].SetValue(i, value(distances[rank][index]), transaction);
                        // write the location ID to a local column
                        if (targetLocationRefs.Length > rank && targetLocationRefs[rank] != null)
                            targetLocationRefs[rank].SetValue(i, locationKeys[chain], transaction);
                    }
                    index++;
                }
            }
        }

        /// <summary>One nearest-location search: for each of sources, the distance to the nearest of locations and its index there (-1 when none is reached).</summary>
        delegate void NearestSearch(Point[] locations, Point[] sources, out float[] distances, out int[] targetChain);

        /// <summary>
        /// The nearest locations of each source by rank: rank 0 from one search over all
        /// locations; each next rank from one search per group of sources that found the same
        /// locations so far, over the locations left. Unreached ranks keep -1.
        /// </summary>
        static void SearchNearestByRank(Point[] locations, Point[] sources, int rankCount, NearestSearch search, out float[][] distances, out int[][] chains) {
            // Every chain entry starts at -1, so a source that drops out at some rank keeps -1
            // there and at all later ranks.
            distances = new float[rankCount][];
            chains = new int[rankCount][];
            for (int rank = 0; rank < rankCount; rank++) {
                distances[rank] = new float[sources.Length];
                chains[rank] = new int[sources.Length];
                for (int i = 0; i < sources.Length; i++)
                    chains[rank][i] = -1;
            }
            // Sources are grouped by the chain of locations found so far; at rank 0 they all share
            // the empty chain, keyed by an empty string.
            Dictionary<string, List<int>> groups = new Dictionary<string, List<int>>();
            groups[""] = new List<int>();
            for (int i = 0; i < sources.Length; i++)
                groups[""].Add(i);

            for (int rank = 0; rank < rankCount; rank++) {
                Dictionary<string, List<int>> next = new Dictionary<string, List<int>>();
                // All members of a group found the same earlier locations, so the first member's
                // chain gives the locations to exclude.
                foreach (List<int> members in groups.Values) {
                    List<int> found = new List<int>();
                    for (int r = 0; r < rank; r++)
                        found.Add(chains[r][members[0]]);
                    int[] allowed = LocationsLeft(locations.Length, found);
                    // A group whose sources have taken every location is not searched again, and
                    // its later ranks stay -1.
                    if (allowed.Length == 0)
                        continue;

                    float[] d;
                    int[] c;
                    // One search call per group, with the allowed locations first and the group's
                    // source points second. Returned indices point into allowed and are mapped
                    // back to full location indices below.
                    search(Array.ConvertAll(allowed, j => locations[j]), members.ConvertAll(m => sources[m]).ToArray(), out d, out c);
                    for (int k = 0; k < members.Count; k++) {
                        if (c[k] == -1)
                            continue;
                        int m = members[k];
                        chains[rank][m] = allowed[c[k]];
                        distances[rank][m] = d[k];
                        // The key extends the chain with the location just found, and sources with
                        // equal keys form one group at the next rank. Example: at rank 0, with
                        // found empty, a result of location 2 gives ",2". A rank-1 search for
                        // those sources that excludes 2 and finds location 0 gives "2,0".
                        string key = string.Join(",", found) + "," + chains[rank][m];
                        if (!next.ContainsKey(key))
                            next[key] = new List<int>();
                        next[key].Add(m);
                    }
                }
                // Sources not reached at this rank were never added to next, so they take part in
                // no later search.
                groups = next;
            }
        }

        #endregion Public Methods

    }
}
