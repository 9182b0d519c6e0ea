/*
 * Computes drive-time or distance isochrones over a network built from line layers, starting from
 * the objects of this layer as locations. CalculateIsochrones first turns every line sub-object
 * into one or two directed arcs keyed by end-point snap points, and snaps each location's centroid
 * to the nearest arc end. It then runs a multi-source shortest-path search from all snapped
 * locations and records, per arc, the nearest location, the cost to the arc midpoint and a running
 * total of a data column. Those results are written to target columns of each line layer. When a
 * polygon area layer and zones are given, the reached arcs are rasterised into one grid per
 * location, flood-filled and outlined into one polygon per location and zone.
 */
namespace SymeLor.GeoMarketing.Backend
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;

  using SymeLor.GeoMarketing.Interfaces;
  using SymeLor.GeoMarketing.LowLevelBackend;
  using SymeLor.GeoMarketing.Shared;


  /// <summary>
  /// A backend layer.
  /// </summary>
  public partial class Layer : ProjectMember, ILayer
  {
    /// <summary>
    /// Represents an arc segment.
    /// </summary>
    private struct IsochronesSegment
    {
      /// <summary>
      /// The arc end point.
      /// </summary>
      public IsochronesSnapPoint EndPoint;

      /// <summary>
      /// The arc length.
      /// </summary>
      public double Length;

      /// <summary>
      /// The index of the layer that the arc resides in.
      /// </summary>
      public int LayerIndex;

      /// <summary>
      /// The sorted index of the arc.
      /// </summary>
      public int ObjectIndex;
    }

    /// <summary>
    /// Hold data about nearest point.
    /// </summary>
    private struct IsochronesNearestPointData
    {
      /// <summary>
      /// The arc end that lies nearest to the location's centroid so far; it becomes the start node
      /// of that location's search.
      /// </summary>
      public IsochronesSnapPoint NearestSnap;
      /// <summary>
      /// Straight-line distance from the centroid to NearestSnap, later converted from kilometres;
      /// positive infinity means the location has not snapped to any arc.
      /// </summary>
      public double Distance;
      /// <summary>
      /// Index into lineLayers of the layer that supplied NearestSnap, or -1 while unsnapped; its
      /// DefaultSpeed prices the walk to the network.
      /// </summary>
      public int SnapLayer;
      /// <summary>
      /// Centroid of the location object, the point that snapping measures from.
      /// </summary>
      public Point Location;
      /// <summary>
      /// Whole earth at first, then a buffer of the best snap distance so that farther arc ends are
      /// skipped cheaply; after snapping it restarts at the snap point, grows with every point
      /// reached within the largest zone, and bounds the location's grid. It is empty for a
      /// location that never snapped.
      /// </summary>
      public BoundingBox HelpBox;
    }

    /// <summary>
    /// Hold data about a location.
    /// </summary>
    private struct IsochronesPointData
    {
      /// <summary>
      /// The global isochrones location index.
      /// </summary>
      public int LocationIndex;

      /// <summary>
      /// The actual search point.
      /// </summary>
      public IsochronesSnapPoint Point;
    }

    /// <summary>
    /// Stores isochrones result data for a point in a layer.
    /// </summary>
    internal struct IsochronesResult
    {
      /// <summary>
      /// The nearest global location.
      /// </summary>
      public int NearestLocation;

      /// <summary>
      /// The shortest path, initialized as stranding distance.
      /// </summary>
      public double Distance;

      /// <summary>
      /// The cumulated value.
      /// </summary>
      public decimal CumulatedValue;
    }

    /// <summary>
    /// Calculates isochrones.
    /// </summary>
    /// <param name="lineLayers">The line layers.</param>
    /// <param name="useSpeed">True to use speed, false to use length.</param>
    /// <param name="cumulateData">True to cumulate data, false to count.</param>
    /// <param name="lengthUnit">The length unit.</param>
    /// <param name="zones">The specified isochrone intervals, in ascending order.</param>
    /// <param name="locationColumnID">The column ID of the user defined loactions in this layer, or -1 to 
    /// use the sequence of rows.</param> 
    /// <param name="areaLayer">The areas layer.</param>
    /// <param name="areaBoundColumn">The area bounds column.</param>
    /// <param name="areaLocationColumn">The area location column.</param>
    /// <returns>The number of key-value pairs.</returns>
    public int CalculateIsochrones(
      IsochronesLayerData[] lineLayers,
      bool useSpeed,
      bool cumulateData,
      GeoLengthUnit lengthUnit,
      double[] zones,
      int locationColumnID,
      ILayer areaLayer,
      int areaBoundColumn,
      int areaLocationColumn)
    {
      // Holds one entry per reached arc, keyed by line layer index in the high 32 bits and object
      // index in the low 32 bits; its count is the method's return value.
      using (var results = new CachedBTree<ulong, IsochronesResult>(Backend.CacheManager, false))
      {
        object[] objectKeyOfLocation = null;
        // One step per line layer for building the network, one per line layer for writing
        // results, and one between them for the route search.
        int numberProgressSteps =
          (2 * lineLayers.Length)
          + 1;
        // Area polygons are only built for a polygon area layer with at least one zone; each
        // location then adds a flood-fill step at the end.
        bool transferArea = false;
        if (areaLayer != null
          && areaLayer.Type == LayerType.Polygon
          && zones != null
          && zones.Length > 0)
        {
          transferArea = true;
          numberProgressSteps += this.LogicalObjectCount_Impl;
        }

        // Indexed by the sorted index of this layer's logical objects; the same index is the
        // location index used in the queue, the results and the grids.
        IsochronesNearestPointData[] locationData = new IsochronesNearestPointData[this.LogicalObjectCount_Impl];
        var routingTreeProgress = new Progress(
          "Progress_CalcIsochrones",
          0,
          numberProgressSteps,
          1);
        var progress = _project.Backend.CreateProgress(routingTreeProgress);
        progress.FireStart();
        try
        {
          Transaction transaction = this.StartAndGetTransaction(null);
          try
          {
            this.ReadLock(transaction);
            if (!this._extendedDataCached)
            {
              this.LoadExtendedData();
            }

            using (var isochronesPartialNetwork
                   = new CachedBTree<IsochronesSnapPoint, IsochronesSegment>(Backend.CacheManager, true))
            using (var closedPoints = new CachedBTree<IsochronesSnapPoint, bool>(Backend.CacheManager, true))
            {
              var queue = new PriorityQueue<double, IsochronesPointData>(true);
              // Running total of the data column per location index, added to as each arc is first
              // reached by that location.
              decimal[] cumulativeValue = new decimal[this.PhysicalObjectCount_Impl];
              // Data source column per line layer, read during the search by a segment's
              // LayerIndex; an entry stays null for skipped layers or when not cumulating, which
              // counts as a value of 0.
              Column[] dataColumn = new Column[lineLayers.Length];

              // The key written to location target columns and used to name area polygons, indexed
              // by location index like locationData.
              objectKeyOfLocation = new object[this.PhysicalObjectCount_Impl];
              // A missing location column falls back to the ID column; only when that is also
              // absent is the object key used.
              Column mainLocationColumn = (Column)this.GetColumnByID(locationColumnID);
              if (mainLocationColumn == null)
              {
                mainLocationColumn = (Column)this.IDColumn;
              }

              for (int i = 0; i < this.LogicalObjectCount_Impl; i++)
              {
                int unsortedIndex = this.SortedIndexToUnsortedIndex_Impl(i);
                locationData[i].Location = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
                // Starts with the whole earth so that the first arc end of any snapping layer is
                // tested.
                locationData[i].HelpBox = BoundingBox.CreateWholeEarth();
                locationData[i].Distance = double.PositiveInfinity;
                locationData[i].SnapLayer = -1;
                if (mainLocationColumn == null)
                {
                  objectKeyOfLocation[i] = this.UnsortedIndexToKey_Impl(unsortedIndex);
                }
                else
                {
                  objectKeyOfLocation[i] = mainLocationColumn.GetFormattedValue(unsortedIndex);
                }
              }

              // Reused for every arc: LayerIndex is set per line layer, ObjectIndex per object,
              // and Length and EndPoint per sub-object before each Insert.
              var tempSegment = new IsochronesSegment();
              for (int lineLayerIndex = 0; lineLayerIndex < lineLayers.Length; lineLayerIndex++)
              {
                // Steps 0 to lineLayers.Length - 1 of the outer progress cover network building.
                progress.FireStep(lineLayerIndex);

                tempSegment.LayerIndex = lineLayerIndex;

                Layer lineLayer =
                  (Layer)_project.GetLayer(lineLayers[lineLayerIndex].LayerKey);
                // Missing layers and layers that are not line layers add nothing to the network.
                if (lineLayer != null
                  && lineLayer.Type == LayerType.LineLayer)
                {
                  lineLayer.ReadLock(transaction);
                  if (!lineLayer._extendedDataCached)
                  {
                    lineLayer.LoadExtendedData();
                  }

                  Column speedColumn = null;
                  if (useSpeed)
                  {
                    speedColumn
                      = (Column)lineLayer.GetColumnByID(lineLayers[lineLayerIndex].SpeedColumnID);
                  }

                  // Cleared first so that an earlier value in this slot is never kept when
                  // cumulation is off.
                  dataColumn[lineLayerIndex] = null;
                  if (cumulateData)
                  {
                    dataColumn[lineLayerIndex]
                      = (Column)lineLayer.GetColumnByID(lineLayers[lineLayerIndex].DataSourceColumnID);
                  }

                  // Each of these three columns may be absent; then the arc opens both ways and
                  // both end levels stay 0.
                  Column oneWayColumn
                    = (Column)lineLayer.GetColumnByID(lineLayers[lineLayerIndex].OneWayColumnID);
                  Column startLevelColumn
                    = (Column)lineLayer.GetColumnByID(lineLayers[lineLayerIndex].StartLevelColumnID);
                  Column endLevelColumn
                    = (Column)lineLayer.GetColumnByID(lineLayers[lineLayerIndex].EndLevelColumnID);

                  var innerProgress = routingTreeProgress.CreateChild(
                    "Progress_BuildNetwork",
                    0,
                    lineLayer.PhysicalObjectCount_Impl);
                  innerProgress.SetFormatArgs(new object[] { lineLayer.Name });
                  innerProgress.IsLast = false;
                  var fi = _project.Backend.CreateProgress(innerProgress);
                  fi.FireStart();
                  try
                  {
                    for (int objectIndex = 0; objectIndex < lineLayer.PhysicalObjectCount_Impl; objectIndex++)
                    {
                      fi.FireStep(objectIndex);
                      // Cancelling while the network is built ends the method with -1 before any
                      // result is written.
                      if (fi.Cancelled)
                      {
                        innerProgress.IsLast = true;
                        return -1;
                      }

                      if (lineLayer.IsDeletedOrGrouped_Impl(objectIndex))
                      {
                        continue;
                      }

                      // The one-way value opens the arc in one direction as the routing tree reads
                      // it: "F"/"FT" from start to end, "B"/"TF" from end to start; "N" removes the
                      // arc entirely, and any other value opens both directions.
                      bool oneDirection = true;
                      bool otherDirection = true;
                      if (oneWayColumn != null)
                      {
                        string oneWayValue = oneWayColumn.GetFormattedValue(objectIndex);
                        // string.Equals here is ordinal and case-sensitive, so a lower-case value
                        // such as "n" opens both directions.
                        if (oneWayValue.Equals("N"))
                        {
                          continue;
                        }
                        otherDirection = !(oneWayValue.Equals("F") || oneWayValue.Equals("FT"));
                        oneDirection = !(oneWayValue.Equals("B") || oneWayValue.Equals("TF"));
                      }

                      // Levels default to 0 when no column is set, the value is null or it cannot
                      // be converted; the level is passed with the end coordinate into each snap
                      // point that keys the network.
                      int startLevelValue = 0;
                      int endLevelValue = 0;
                      if (startLevelColumn != null)
                      {
                        if (!startLevelColumn.IsNullable_Impl
                          || !startLevelColumn.IsNull_Impl(objectIndex))
                        {
                          try
                          {
                            startLevelValue = Convert.ToInt32(startLevelColumn[objectIndex]);
                          }
                          catch
                          {
                            // Ignore conversion errors to keep connectability.
                          }
                        }
                      }

                      if (endLevelColumn != null)
                      {
                        if (!endLevelColumn.IsNullable_Impl
                          || !endLevelColumn.IsNull_Impl(objectIndex))
                        {
                          try
                          {
                            endLevelValue = Convert.ToInt32(endLevelColumn[objectIndex]);
                          }
                          catch
                          {
                            // Ignore conversion errors to keep connectability.
                          }
                        }
                      }

                      // Every sub-object of a multi-part line becomes its own arc pair but shares
                      // this ObjectIndex, so all parts map to the same result key and the first
                      // one reached decides the result.
                      tempSegment.ObjectIndex = objectIndex;
                      var geoObject = lineLayer.GetGeoObject_Unsorted_Impl(objectIndex);
                      var subObjects = geoObject.GetCoords();
                      foreach (var pointArray in subObjects)
                      {
                        // Only the total length of the part counts; intermediate vertices are not
                        // network nodes, which are formed from the first and last coordinate
                        // alone.
                        tempSegment.Length = GeometryTools.TotalLength(pointArray, false);

                        // Bring the length to the wanted length unit.
                        tempSegment.Length = UnitConverter.Convert(
                          GeoLengthUnit.Kilometer,
                          lengthUnit,
                          tempSegment.Length);
                        if (useSpeed)
                        {
                          // The speed falls back from the column value to the layer default and
                          // finally to 1, always as an absolute value, so the division below never
                          // divides by zero.
                          double speed = 0;
                          if (speedColumn != null)
                          {
                            if (speedColumn.Nullable
                              && speedColumn.IsNull(objectIndex))
                            {
                              speed = Math.Abs(
                                lineLayers[lineLayerIndex].DefaultSpeed);
                            }
                            else
                            {
                              speed = (double)Math.Abs(
                                speedColumn.GetValueAsDecimal(objectIndex));
                            }
                          }

                          if (speed == 0)
                          {
                            speed = Math.Abs(
                              lineLayers[lineLayerIndex].DefaultSpeed);
                          }

                          if (speed == 0)
                          {
                            speed = 1;
                          }

                          // Cost becomes length divided by speed times 60; for example 12 length
                          // units at speed 60 give 12/60*60 = 12.
                          tempSegment.Length = tempSegment.Length / speed;
                          tempSegment.Length = tempSegment.Length * 60;
                        }

                        // Start and end snap points take their own level, so a line crossing
                        // another at a different level only connects where snap points match.
                        var startSnap = new IsochronesSnapPoint(
                          pointArray[0],
                          startLevelValue);
                        var endSnap = new IsochronesSnapPoint(
                          pointArray[pointArray.Length - 1],
                          endLevelValue);

                        if (oneDirection)
                        {
                          tempSegment.EndPoint = endSnap;
                          // The network maps a start snap point to every arc leaving it; several
                          // arcs can share one key and are later read back with SearchAll.
                          isochronesPartialNetwork.Insert(startSnap, tempSegment);

                          // Only layers with SnapLocations set may serve as entry points, and for
                          // the forward arc only its start point is a candidate.
                          if (lineLayers[lineLayerIndex].SnapLocations)
                          {
                            for (int i = 0; i < locationData.Length; i++)
                            {
                              // A cheap box test filters candidates; a closer hit shrinks the box
                              // to a buffer of the new best distance, so later arc ends outside it
                              // are not measured.
                              if (locationData[i].HelpBox.Contains(pointArray[0]))
                              {
                                double distToObject = GeometryTools.GeoDistance(
                                  locationData[i].Location,
                                  pointArray[0]);
                                if (distToObject < locationData[i].Distance)
                                {
                                  locationData[i].NearestSnap = startSnap;
                                  locationData[i].Distance = distToObject;
                                  locationData[i].HelpBox = BoundingBox.CreateBuffer(
                                    locationData[i].Location,
                                    (float)distToObject);
                                  locationData[i].SnapLayer = lineLayerIndex;
                                }
                              }
                            }
                          }
                        }

                        if (otherDirection)
                        {
                          // A closed loop with the same start and end snap point that was already
                          // inserted forward is not added a second time; a loop open only
                          // backwards is still inserted once here.
                          if (startSnap != endSnap
                            || (!oneDirection))
                          {
                            tempSegment.EndPoint = startSnap;
                            isochronesPartialNetwork.Insert(endSnap, tempSegment);

                            // For the backward arc the end point of the line is the snap
                            // candidate, mirroring the forward case.
                            if (lineLayers[lineLayerIndex].SnapLocations)
                            {
                              for (int i = 0; i < locationData.Length; i++)
                              {
                                if (locationData[i].HelpBox.Contains(pointArray[pointArray.Length - 1]))
                                {
                                  double distToObject = GeometryTools.GeoDistance(
                                    locationData[i].Location,
                                    pointArray[pointArray.Length - 1]);
                                  if (distToObject < locationData[i].Distance)
                                  {
                                    locationData[i].NearestSnap = endSnap;
                                    locationData[i].Distance = distToObject;
                                    locationData[i].HelpBox = BoundingBox.CreateBuffer(
                                      locationData[i].Location,
                                      (float)distToObject);
                                    locationData[i].SnapLayer = lineLayerIndex;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                  finally
                  {
                    // Resets the inner progress on every exit, including cancellation.
                    fi.FireReset();
                  }
                }
              }

              for (int locationIndex = 0; locationIndex < locationData.Length; locationIndex++)
              {
                // An unsnapped location gets an empty box and no queue entry, so it reaches no
                // arc.
                if (double.IsPositiveInfinity(locationData[locationIndex].Distance))
                {
                  locationData[locationIndex].HelpBox = BoundingBox.CreateEmptyBoundingBox();
                }
                else
                {
                  double distance = locationData[locationIndex].Distance;
                  // The start cost is the straight-line walk from the centroid to the snap, turned
                  // into minutes at the default speed of the snapping layer, which is taken as the
                  // arc cost above takes it: its absolute value, and 1 when it is zero.
                  if (useSpeed)
                  {
                    // SnapLayer is set whenever Distance is finite, so this index is valid here.
                    double speed = Math.Abs(lineLayers[locationData[locationIndex].SnapLayer].DefaultSpeed);
                    if (speed == 0)
                    {
                      speed = 1;
                    }

                    // For example a snap distance of 0.5 km in kilometres at speed 30 gives
                    // 0.5/30*60 = 1 as the start cost.
                    distance = UnitConverter.Convert(
                        GeoLengthUnit.Kilometer,
                        lengthUnit,
                        distance) / speed * 60;
                  }
                  else
                  {
                    distance = UnitConverter.Convert(
                        GeoLengthUnit.Kilometer,
                        lengthUnit,
                        distance);
                  }

                  var astar = new IsochronesPointData();
                  astar.LocationIndex = locationIndex;
                  astar.Point = locationData[locationIndex].NearestSnap;
                  // Every snapped location enters the queue at its own start cost, so all
                  // locations grow at once and each arc goes to whichever location's search
                  // reaches it first.
                  queue.Enqueue(distance, astar);

                  // The box restarts at the snap point and from now on collects only points the
                  // search reaches within the largest zone.
                  locationData[locationIndex].HelpBox
                    = new BoundingBox(locationData[locationIndex].NearestSnap.Point);
                }
              }

              // The largest zone bound limits which reached points extend a location's box; it
              // stays 0 when zones is empty.
              double tempSpan = 0;
              foreach (double zone in zones)
              {
                double actZone = (double)zone;
                tempSpan = Math.Max(tempSpan, actZone);
              }

              // Step lineLayers.Length of the outer progress covers the route search.
              progress.FireStep(lineLayers.Length);

              // Progress is measured as closed points against the number of distinct start keys in
              // the network.
              var pathProgress = routingTreeProgress.CreateChild(
                "Progress_CalcRoutes",
                0,
                isochronesPartialNetwork.UniqueCount);
              pathProgress.IsLast = false;
              var progressPath = _project.Backend.CreateProgress(pathProgress);
              progressPath.FireStart();
              try
              {
                while (queue.Count > 0)
                {
                  progressPath.FireStep(closedPoints.Count);
                  if (progressPath.Cancelled)
                  {
                    pathProgress.IsLast = true;
                    // Cancelling the route search returns 0, leaving all line layers unwritten.
                    return 0;
                  }

                  var activeNodePair = queue.Dequeue();
                  var activeDistance = activeNodePair.Key;
                  // Points are added even when already closed, so a box covers every popped point
                  // within the largest zone, whichever queue entry carried it.
                  if (activeDistance <= tempSpan)
                  {
                    locationData[activeNodePair.Value.LocationIndex].HelpBox.Add(
                      activeNodePair.Value.Point.Point);
                  }

                  var point = activeNodePair.Value.Point;

                  // Only the first pop of a point expands its arcs; later pops of the same point,
                  // possibly from other locations, stop here.
                  if (!closedPoints.ContainsKey(point))
                  {
                    var activePoint = activeNodePair.Value.Point;
                    int locationIndex = activeNodePair.Value.LocationIndex;

                    var connectedSegments = isochronesPartialNetwork.SearchAll(activePoint);
                    // The point is closed before its arcs are walked, so an arc that returns to
                    // the same point is not queued again by the check below.
                    closedPoints.Insert(activePoint, true);

                    foreach (IsochronesSegment followingSegment in connectedSegments)
                    {
                      // Packs layer and object into one key, for example layer 2 and object 7 give
                      // 2 << 32 | 7 = 8589934599; the writing loop packs the same way.
                      ulong key = (uint)followingSegment.LayerIndex;
                      key <<= 32;
                      key |= (uint)followingSegment.ObjectIndex;

                      // The first location to reach an arc owns it; later reaches of any part of
                      // the same object change nothing.
                      if (!results.ContainsKey(key))
                      {
                        var storedData = new IsochronesResult();
                        storedData.NearestLocation = locationIndex;
                        // The stored cost is to the arc's midpoint, for example 4 at the start
                        // plus half of a 6 long arc gives 7.
                        storedData.Distance = activeDistance + 0.5 * followingSegment.Length;
                        decimal valueOfObject = 0;
                        if (dataColumn[followingSegment.LayerIndex] != null)
                        {
                          if (!dataColumn[followingSegment.LayerIndex].IsNullable_Impl
                            || !dataColumn[followingSegment.LayerIndex].IsNull_Impl(followingSegment.ObjectIndex))
                          {
                            valueOfObject
                              = dataColumn[followingSegment.LayerIndex].GetValueAsDecimal(followingSegment.ObjectIndex);
                          }
                        }

                        // CumulatedValue is the location's total at the moment this arc is added,
                        // for example arcs worth 5 then 3 store 5 and 8, so it grows along the
                        // order in which arcs are reached.
                        cumulativeValue[storedData.NearestLocation] += valueOfObject;
                        storedData.CumulatedValue = cumulativeValue[storedData.NearestLocation];
                        results.Insert(key, storedData);
                      }

                      // The end point is queued at the full arc cost and may be queued several
                      // times; only its cheapest-first pop expands it.
                      if (!closedPoints.ContainsKey(followingSegment.EndPoint))
                      {
                        var astar = new IsochronesPointData();
                        astar.Point = followingSegment.EndPoint;
                        astar.LocationIndex = locationIndex;
                        queue.Enqueue(activeDistance + followingSegment.Length, astar);
                      }
                    }
                  }
                }
              }
              finally
              {
                progressPath.FireReset();
              }
            }
          }
          catch
          {
            this.RollbackTransaction();
            throw;
          }
          finally
          {
            this.CommitTransaction();
          }

          LineGrid[] floodFills = null;
          int gridKey = -1;
          long gridData = 0;
          if (transferArea)
          {
            // This value is passed unchanged to every LineGrid below.
            float maxDistance = 5;
            floodFills = new LineGrid[locationData.Length];
            // All grids share one temporary cache project, which is closed on every exit path
            // after it is opened.
            gridKey = Backend.CacheManager.CreateTempProject();
            Backend.CacheManager.SetLogName(
              gridKey,
              "Temp grid data");
            // The widest or tallest location box sets one spacing for all grids.
            int gridWidth = 0;
            for (int i = 0; i < locationData.Length; i++)
            {
              gridWidth = Math.Max(gridWidth, locationData[i].HelpBox.Width);
              gridWidth = Math.Max(gridWidth, locationData[i].HelpBox.Height);
            }

            // The raw spacing is a thousandth of that size, for example a size of 250000 gives 250
            // before rounding to a decimal-degree step.
            var spacing = gridWidth / 1000.0;
            Map.RoundSpacing(ref spacing, GridLabelStyle.DecimalDegree);
            for (int i = 0; i < locationData.Length; i++)
            {
              // The last zone is passed as the grid's upper value, which is the largest zone when
              // zones are ascending; gridData is threaded by ref through every grid.
              floodFills[i] = new LineGrid(
                locationData[i].HelpBox,
                (int)Math.Round(spacing),
                maxDistance,
                (float)zones[zones.Length - 1],
                gridKey,
                ref gridData);
            }
          }

          for (int layerIndex = 0; layerIndex < lineLayers.Length; layerIndex++)
          {
            // Writing steps follow the network steps and the route step.
            progress.FireStep(lineLayers.Length + 1 + layerIndex);
            Layer layer = (Layer)_project.GetLayer(lineLayers[layerIndex].LayerKey);
            if (layer != null)
            {
              // Each line layer is written in its own transaction, which is rolled back on
              // cancellation or failure.
              var layerTransaction = layer.StartAndGetTransaction("TA_WriteIsochronesResult");
              try
              {
                layer.WriteLock(layerTransaction);
                var innerProgress = routingTreeProgress.CreateChild(
                  "Progress_WriteIsochronesResult",
                  0,
                  layer.PhysicalObjectCount_Impl);
                innerProgress.SetFormatArgs(new object[] { layer.Name });
                // Only the last layer's writing progress is marked last.
                innerProgress.IsLast = layerIndex == lineLayers.Length - 1;
                // Must match the packing used when results were stored, so that arcKey below finds
                // the same entry.
                ulong layerIndexBits = (uint)layerIndex;
                layerIndexBits <<= 32;
                // Owner and alternative owner columns cannot take a plain SetValue; if any target
                // is such a column, one multi-aggregation is opened for the layer.
                bool aggregate = false;
                Column distanceColumn =
                  (Column)layer.GetColumnByID(lineLayers[layerIndex].DistanceTargetColumnID);
                if (distanceColumn != null)
                {
                  // Every target column is stored for undo before any value is written.
                  distanceColumn.StoreAllForUndo(layerTransaction);
                  if (distanceColumn.IsOwnerColumn || distanceColumn.IsAlternativeOwnerColumn)
                  {
                    aggregate = true;
                  }
                }

                Column dataColumn = null;
                if (cumulateData)
                {
                  dataColumn =
                    (Column)layer.GetColumnByID(lineLayers[layerIndex].DataTargetColumnID);
                  if (dataColumn != null)
                  {
                    dataColumn.StoreAllForUndo(layerTransaction);
                    if (dataColumn.IsOwnerColumn || dataColumn.IsAlternativeOwnerColumn)
                    {
                      aggregate = true;
                    }
                  }
                }

                Column locationColumn =
                  (Column)layer.GetColumnByID(lineLayers[layerIndex].LocationTargetColumnID);
                if (locationColumn != null)
                {
                  locationColumn.StoreAllForUndo(layerTransaction);
                  aggregate |= locationColumn.IsOwnerColumn || locationColumn.IsAlternativeOwnerColumn;
                }

                Column zoneColumn =
                  (Column)layer.GetColumnByID(lineLayers[layerIndex].ZoneTargetColumnID);
                if (zoneColumn != null)
                {
                  zoneColumn.StoreAllForUndo(layerTransaction);
                  aggregate |= zoneColumn.IsOwnerColumn || zoneColumn.IsAlternativeOwnerColumn;
                }

                // Helpers exist only when aggregate is set, and are finished in the finally block
                // below.
                AggregationHelperSet helpers = aggregate ? (AggregationHelperSet)layer.StartMultiAggregation() : null;
                var fi = _project.Backend.CreateProgress(innerProgress);
                fi.FireStart();
                try
                {
                  for (int objectIndex = 0; objectIndex < layer.PhysicalObjectCount_Impl; objectIndex++)
                  {
                    fi.FireStep(objectIndex);
                    // A cancel throws so that the handler below rolls back this layer and returns
                    // -1.
                    if (fi.Cancelled)
                    {
                      innerProgress.IsLast = true;
                      throw new TransactionCancelledException();
                    }

                    if (layer.IsDeletedOrGrouped_Impl(objectIndex))
                    {
                      continue;
                    }

                    // Objects that were deleted, grouped, never in the network or never reached
                    // have no entry and get the defaults below.
                    var arcKey = layerIndexBits | (uint)objectIndex;
                    bool found = false;
                    var distanceResult = results.Search(arcKey, out found);
                    // Unreached objects get distance -1, data 0, an empty location and zone 0.
                    if (!found)
                    {
                      if (distanceColumn != null)
                      {
                        if (distanceColumn.IsOwnerColumn || distanceColumn.IsAlternativeOwnerColumn)
                        {
                          // Aggregating columns take the value as a string with the sorted index,
                          // while plain columns take it typed with the unsorted index.
                          distanceColumn.AggregateObject(
                            layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                            (-1).ToString(),
                            helpers);
                        }
                        else
                        {
                          distanceColumn.SetValue(objectIndex, -1, layerTransaction);
                        }
                      }

                      if (dataColumn != null)
                      {
                        if (dataColumn.IsOwnerColumn || dataColumn.IsAlternativeOwnerColumn)
                        {
                          dataColumn.AggregateObject(
                            layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                            0.ToString(),
                            helpers);
                        }
                        else
                        {
                          dataColumn.SetValue(objectIndex, 0, layerTransaction);
                        }
                      }

                      if (locationColumn != null)
                      {
                        if (locationColumn.IsOwnerColumn || locationColumn.IsAlternativeOwnerColumn)
                        {
                          locationColumn.AggregateObject(
                            layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                            string.Empty,
                            helpers);
                        }
                        else
                        {
                          locationColumn.SetValue(objectIndex, string.Empty, layerTransaction);
                        }
                      }

                      if (zoneColumn != null)
                      {
                        if (zoneColumn.IsOwnerColumn || zoneColumn.IsAlternativeOwnerColumn)
                        {
                          zoneColumn.AggregateObject(
                            layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                            0.ToString(),
                            helpers);
                        }
                        else
                        {
                          zoneColumn.SetValue(objectIndex, 0, layerTransaction);
                        }
                      }
                    }
                    else
                    {
                      if (distanceColumn != null)
                      {
                        if (distanceColumn.IsOwnerColumn || distanceColumn.IsAlternativeOwnerColumn)
                        {
                          distanceColumn.AggregateObject(
                            layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                            distanceResult.Distance.ToString(),
                            helpers);
                        }
                        else
                        {
                          distanceColumn.SetValue(objectIndex, distanceResult.Distance, layerTransaction);
                        }
                      }

                      if (dataColumn != null)
                      {
                        if (dataColumn.IsOwnerColumn || dataColumn.IsAlternativeOwnerColumn)
                        {
                          dataColumn.AggregateObject(
                            layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                            distanceResult.CumulatedValue.ToString(),
                            helpers);
                        }
                        else
                        {
                          dataColumn.SetValue(objectIndex, distanceResult.CumulatedValue, layerTransaction);
                        }
                      }

                      if (locationColumn != null)
                      {
                        if (locationColumn.IsOwnerColumn || locationColumn.IsAlternativeOwnerColumn)
                        {
                          // A location without a key aggregates as an empty string.
                          if (objectKeyOfLocation[distanceResult.NearestLocation] == null)
                          {
                            locationColumn.AggregateObject(
                              layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                              string.Empty,
                              helpers);
                          }
                          else
                          {
                            locationColumn.AggregateObject(
                              layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                              objectKeyOfLocation[distanceResult.NearestLocation].ToString(),
                              helpers);
                          }
                        }
                        else
                        {
                          locationColumn.SetValue(
                            objectIndex,
                            objectKeyOfLocation[distanceResult.NearestLocation],
                            layerTransaction);
                        }
                      }

                      // Zones are classified when a zone column is written or when the arc must go
                      // into the grids.
                      if (zoneColumn != null || transferArea)
                      {
                        bool finished = false;
                        // With cumulation the running total is classified against the zones,
                        // otherwise the cost to the arc midpoint.
                        if (cumulateData)
                        {
                          double value = (double)distanceResult.CumulatedValue;
                          for (int zoneIndex = 0; zoneIndex < zones.Length; zoneIndex++)
                          {
                            // The first zone not smaller than the value wins, for example zones 5,
                            // 10, 15 and value 7.5 give zone 10 at index 1, while 20 matches no
                            // zone.
                            if (zones[zoneIndex] >= value)
                            {
                              if (zoneColumn != null)
                              {
                                if (zoneColumn.IsOwnerColumn || zoneColumn.IsAlternativeOwnerColumn)
                                {
                                  zoneColumn.AggregateObject(
                                    layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                                    zones[zoneIndex].ToString(),
                                    helpers);
                                }
                                else
                                {
                                  zoneColumn.SetValue(objectIndex, zones[zoneIndex], layerTransaction);
                                }
                              }

                              // Each part of the arc goes into every location grid whose box
                              // overlaps it, tagged with the owning location and zone index, so
                              // neighbouring grids also see arcs owned by other locations.
                              if (transferArea)
                              {
                                var realGeoObject = layer.GetGeoObject_Unsorted_Impl(objectIndex);
                                var subObjects = realGeoObject.GetCoords();
                                foreach (var pointArray in subObjects)
                                {
                                  var bufferHelpBox = new BoundingBox(pointArray);
                                  for (int locationIndex = 0; locationIndex < locationData.Length; locationIndex++)
                                  {
                                    if (bufferHelpBox.Overlaps(locationData[locationIndex].HelpBox))
                                    {
                                      floodFills[locationIndex].AddSegment(
                                        pointArray,
                                        (ushort)distanceResult.NearestLocation,
                                        (ushort)zoneIndex,
                                        (float)value);
                                    }
                                  }
                                }
                              }

                              finished = true;
                              break;
                            }
                          }

                          // A value above every zone writes 0 and adds nothing to the grids.
                          if (!finished
                            && zoneColumn != null)
                          {
                            if (zoneColumn.IsOwnerColumn || zoneColumn.IsAlternativeOwnerColumn)
                            {
                              zoneColumn.AggregateObject(
                                layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                                0.ToString(),
                                helpers);
                            }
                            else
                            {
                              zoneColumn.SetValue(objectIndex, 0, layerTransaction);
                            }
                          }
                        }
                        else
                        {
                          // Same classification as above, using the cost to the arc midpoint as
                          // the value.
                          for (int zoneIndex = 0; zoneIndex < zones.Length; zoneIndex++)
                          {
                            if (zones[zoneIndex] >= distanceResult.Distance)
                            {
                              if (zoneColumn != null)
                              {
                                if (zoneColumn.IsOwnerColumn || zoneColumn.IsAlternativeOwnerColumn)
                                {
                                  zoneColumn.AggregateObject(
                                    layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                                    zones[zoneIndex].ToString(),
                                    helpers);
                                }
                                else
                                {
                                  zoneColumn.SetValue(objectIndex, zones[zoneIndex], layerTransaction);
                                }
                              }

                              if (transferArea)
                              {
                                var realGeoObject = layer.GetGeoObject_Unsorted_Impl(objectIndex);
                                var subObjects = realGeoObject.GetCoords();
                                foreach (var pointArray in subObjects)
                                {
                                  var bufferHelpBox = new BoundingBox(pointArray);
                                  for (int locationIndex = 0; locationIndex < locationData.Length; locationIndex++)
                                  {
                                    if (bufferHelpBox.Overlaps(locationData[locationIndex].HelpBox))
                                    {
                                      floodFills[locationIndex].AddSegment(
                                        pointArray,
                                        (ushort)distanceResult.NearestLocation,
                                        (ushort)zoneIndex,
                                        (float)distanceResult.Distance);
                                    }
                                  }
                                }
                              }

                              finished = true;
                              break;
                            }
                          }

                          if (!finished
                            && zoneColumn != null)
                          {
                            if (zoneColumn.IsOwnerColumn || zoneColumn.IsAlternativeOwnerColumn)
                            {
                              zoneColumn.AggregateObject(
                                layer.UnsortedIndexToSortedIndex_Impl(objectIndex),
                                0.ToString(),
                                helpers);
                            }
                            else
                            {
                              zoneColumn.SetValue(objectIndex, 0, layerTransaction);
                            }
                          }
                        }
                      }
                    }
                  }
                }
                finally
                {
                  // The multi-aggregation is finished before the transaction ends, including after
                  // a cancel or failure.
                  if (helpers != null)
                  {
                    layer.FinishMultiAggregation(helpers);
                  }

                  fi.FireReset();
                }
              }
              catch (TransactionCancelledException)
              {
                layer.RollbackTransaction();
                if (gridKey >= 0)
                {
                  Backend.CacheManager.CloseProject(gridKey);
                }

                floodFills = null;
                return -1;
              }
              catch
              {
                layer.RollbackTransaction();
                if (gridKey >= 0)
                {
                  Backend.CacheManager.CloseProject(gridKey);
                }

                floodFills = null;
                throw;
              }
              finally
              {
                // Runs after the rollback handlers too, and after a normal finish.
                layer.CommitTransaction();
              }
            }
          }

          // Area polygons are built only after all line layers are written.
          if (transferArea)
          {
            Transaction transaction2 = ((Layer)areaLayer).StartAndGetTransaction("TA_CreateIsochronesAreas");
            try
            {
              ((Layer)areaLayer).WriteLock(transaction2);
              Column idColumn = (Column)areaLayer.IDColumn;
              Column valueColumn = (Column)areaLayer.GetColumnByID(areaBoundColumn);
              Column locationColumn =
                (Column)areaLayer.GetColumnByID(areaLocationColumn);

              // Filled location by location and zone by zone, so entry location * zones.Length +
              // zone belongs to that pair.
              var mapData = new List<Point[][]>();
              double maxDiag = 0;
              for (int locationIndex = 0; locationIndex < locationData.Length; locationIndex++)
              {
                // Uses the last LogicalObjectCount steps of the outer progress, one per location.
                progress.FireStep(progress.Progress.Maximum - locationData.Length + locationIndex);

                if (floodFills[locationIndex] != null)
                {
                  maxDiag = Math.Max(maxDiag, floodFills[locationIndex].DiagonalDistance);
                  // Each grid is flood-filled from the location's snap point and labelled with its
                  // location key.
                  floodFills[locationIndex].FloodFill(
                    _project.Backend,
                    routingTreeProgress,
                    true,
                    locationData[locationIndex].NearestSnap.Point,
                    objectKeyOfLocation[locationIndex].ToString(),
                    0);

                  // One outline per zone is taken for this location, in zone order.
                  for (int zoneIndex = 0; zoneIndex < zones.Length; zoneIndex++)
                  {
                    var points = floodFills[locationIndex].GetOutline(
                      (ushort)locationIndex,
                      (ushort)zoneIndex);
                    mapData.Add(points);
                  }
                }
              }

              int arrayPos = 0;
              // All outlines are generalised together, with the largest grid diagonal as the first
              // tolerance and 20 times it as the second; the loop below reads mapData afterwards
              // by position.
              _project.Backend.GeneralizeAll(
                mapData,
                maxDiag,
                20 * maxDiag,
                progress.Progress);
              // Walks mapData in the same location and zone order in which it was filled.
              for (int locationIndex = 0; locationIndex < locationData.Length; locationIndex++)
              {
                for (int zoneIndex = 0; zoneIndex < zones.Length; zoneIndex++)
                {
                  var points = mapData[arrayPos++];
                  // An empty outline inserts no polygon, but arrayPos has already advanced,
                  // keeping the order aligned.
                  if (points.Length > 0)
                  {
                    var geoObject = new UnboundGeoObject(points, default(Point));
                    // The centroid is calculated as for a polygon before the object is inserted.
                    geoObject.CalcCentroid(LayerType.Polygon);

                    int newSortedIndex = areaLayer.InsertGeoObject(geoObject);
                    int newUnsortedIndex = ((Layer)areaLayer).SortedIndexToUnsortedIndex_Impl(
                      newSortedIndex);
                    // The ID joins the location key and the one-based zone number, for example key
                    // A and zone index 1 give "A 2".
                    idColumn[newUnsortedIndex] = objectKeyOfLocation[locationIndex] + " " + (zoneIndex + 1);
                    if (valueColumn != null)
                    {
                      // The value column receives the zone's upper bound.
                      valueColumn[newUnsortedIndex] = zones[zoneIndex];
                    }

                    if (locationColumn != null)
                    {
                      locationColumn[newUnsortedIndex] = objectKeyOfLocation[locationIndex];
                    }
                  }
                }
              }
            }
            catch
            {
              ((IProjectMember)areaLayer).RollbackTransaction();
              // Releases the grid project before the exception leaves the method.
              if (gridKey >= 0)
              {
                Backend.CacheManager.CloseProject(gridKey);
              }

              floodFills = null;
              throw;
            }
            finally
            {
              ((IProjectMember)areaLayer).CommitTransaction();
              // Runs on success as well, so the temporary grid data never outlives the call.
              if (gridKey >= 0)
              {
                Backend.CacheManager.CloseProject(gridKey);
              }

              floodFills = null;
            }
          }
        }
        finally
        {
          // Resets the outer progress on every exit, including the early returns and exceptions.
          progress.FireReset();
        }

        // Returns the number of reached arcs; the cancel paths return -1 or 0 instead.
        return results.Count;
      }
    }
  }
}
