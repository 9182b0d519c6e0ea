/*
 * Turns the objects of this layer into points of an empty point layer and carries their column
 * values over: line objects each become one centroid snapped to a road, and info objects are
 * spread over street centroids of potential layers. The new points are then coupled to the
 * project's routing network. The public method checks disposal and the Huff feature. Its worker
 * gathers the first routing index and the flagged potential layers, builds sort elements with
 * per-object values, and sorts them. It appends each element as a one-point object through
 * target's raw streams, column setters, geo index and route coupling index, all under target's
 * transaction. The remaining methods resolve member keys across owner layers and find nearest
 * locations or centroids; every public one first rejects a disposed layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection.Emit;
using System.Globalization;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// This class represents a layer containing geo-objects.
	/// </summary>
	public partial class Layer : ProjectMember, ILayer
	{
    #region Public functions


		/// <summary>
		/// Redistributes Huff potential to the centroids of street segments.
		/// </summary>
		/// <param name="sourceColumns">The columns of the current layer that are to be redistributed</param>
		/// <param name="target">The layer that will hold the new street layer 
		/// representing the potential. It must be non-null, empty and of type 
		/// Point (one point per street centroid).</param>
		/// <param name="targetColumns">The columns within <c>target</c> that will 
		/// receive the new values.</param>
		/// <param name="backgroundProject">The project containing the info layers and
		/// marketing locations, which are necessary for Huff computations.</param>
		/// <param name="onlySelected">A value indicating whether to take only selected objects in this layer into account.</param>
		public unsafe void DistributePotentialToStreetCentroids(IColumn[] sourceColumns, 
      ILayer target, IColumn[] targetColumns, IProject backgroundProject, 
      bool onlySelected)
		{
			// The public entry only guards, disposal first and then the Huff feature, and leaves
			// all the work to the licensed method.
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			if (!FeatureManager.SupportsFeature("Huff"))
			{
				throw new NotSupportedException("Creation of potential layer not supported.");
			}
			DistributePotentialToStreetCentroidsLicensed(sourceColumns, target, targetColumns, backgroundProject, onlySelected);
		}

		/// <summary>
		/// DistributePotentialToStreetCentroids behind its licence check.
		/// </summary>
		unsafe void DistributePotentialToStreetCentroidsLicensed(IColumn[] sourceColumns, ILayer target, IColumn[] targetColumns, IProject backgroundProject, bool onlySelected)
		{
      List<ILayer> potentialLayers = new List<ILayer>();
      RoutingIndex routingIndex = null;
      // Only the first routing index the project enumerates is used; with none, routingIndex stays
      // null and the method returns below without changing target.
      foreach (RoutingIndex rix in backgroundProject.RoutingIndices)
      {
        routingIndex = rix;
        break;
      }

      foreach (ILayer backgroundLayer in backgroundProject.Layers)
      {
        // The metadata value is lower-cased invariantly, so "True" and "TRUE" both qualify; a
        // layer without the key is skipped by ContainsKey instead of throwing.
        if (backgroundLayer.Type == LayerType.Potential && 
          backgroundLayer.Metadata.ContainsKey("LayerProvidesDataDistribution") &&
          backgroundLayer.Metadata["LayerProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
        {
          potentialLayers.Add(backgroundLayer);
        }
      }

      // Missing prerequisites end the call silently, whereas the type checks below throw; index i
      // of sourceColumns always feeds index i of targetColumns, so the lengths must match.
      if (routingIndex == null || target == null || potentialLayers == null ||
        potentialLayers.Count == 0 || sourceColumns == null || targetColumns == null ||
        sourceColumns.Length != targetColumns.Length)
      {
        return;
      }

			// The cast to the concrete Layer throws InvalidCastException for any other ILayer
			// implementation, so target must come from this backend.
			Layer target2 = (Layer)target;
			if (target2.Type != LayerType.Point)
			{
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			}
			if ((Type != LayerType.Polygon) && (Type != LayerType.Line))
			{
				throw new InvalidOperationException("Err_WrongSourceLayerType");
			}
			// An empty source layer is an argument error rather than a silent no-op.
			if (ObjectCount == 0)
			{
				throw new ArgumentException("Err_EmptySourceLayer");
			}

				// Potential layers are cast to the concrete type so that GetOverlappedCentroids
				// and the unsorted centroid lookup can be called on them in the loop.
				Layer[] potentialLayers2 = new Layer[potentialLayers.Count];
				for (int iPotentialLayer = 0; iPotentialLayer < potentialLayers2.Length; ++iPotentialLayer)
				{
          potentialLayers2[iPotentialLayer] = (Layer)potentialLayers[iPotentialLayer];
          if (potentialLayers2[iPotentialLayer].Type != LayerType.Potential || potentialLayers2[iPotentialLayer] == null)
          {
            throw new InvalidOperationException("Err_WrongTransferLayerType");
          }
				}

				// Columns are cast to Column for the GetValueAsDecimal, SetValue and
				// ConvertToColumnType calls made later.
				Column[] sourceColumns2 = new Column[sourceColumns.Length];
				for (int iSourceColumn = 0; iSourceColumn < sourceColumns.Length; ++iSourceColumn)
				{
          sourceColumns2[iSourceColumn] = (Column)sourceColumns[iSourceColumn];
					if (sourceColumns2[iSourceColumn] == null)
					{
						throw new InvalidOperationException("Err_WrongSourceColumnType");
					}
				}

				Column[] targetColumns2 = new Column[targetColumns.Length];
				for (int iTargetColumn = 0; iTargetColumn < targetColumns.Length; ++iTargetColumn)
				{
          targetColumns2[iTargetColumn] = (Column)targetColumns[iTargetColumn];
					if (targetColumns2[iTargetColumn] == null)
					{
						throw new InvalidOperationException("Err_WrongTargetColumnType");
					}
					// Info sources produce fractional shares, so every target column must be
					// floating point (the Api's decimal columns).
					if (Type == LayerType.Info && targetColumns2[iTargetColumn].Type != ColumnType.FloatingPoint)
					{
						throw new ArgumentException("Err_WrongTargetColumnType");
					}
				}

				for (int iColumn = 0; iColumn < sourceColumns.Length; ++iColumn)
				{
          // A source and target column pair must share a type unless the target is floating point,
          // which can take any converted value.
          if (sourceColumns2[iColumn].Type != targetColumns2[iColumn].Type && targetColumns2[iColumn].Type != ColumnType.FloatingPoint)
					{
						throw new InvalidOperationException("Err_WrongColumnType");
					}
				}

        // Progress counts physical objects, deleted ones included, because the loop below steps
        // through every unsorted index and reports each one.
        UserLayerView view = (UserLayerView)CurrentUserView;
				Progress progress = new Progress("Progress_CreatePotentialLayer", 0, PhysicalObjectCount_Impl);
				EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
				progressParam.FireStart();

        // The transaction belongs to target; the rollback in the catch block and the commit in the
        // finally block are both called on target.
        Transaction ta = target2.StartAndGetTransaction("TA_WritePotential");
        try
        {
          try
          {
            // ReadLock
            this.ReadLock();

            // get read-write lock
            target2.WriteLock(ta);

            // Elements collect in a cache-managed list that is sorted with PointElement.Compare
            // before anything is written. The dictionary maps each contributing source object's
            // unsorted index to its per-column values, which are shared by all elements created
            // from that object.
            using (CachedList<PointElement> sortedElements = new CachedList<PointElement>(Backend.CacheManager, new ComparerFromComparison<PointElement>(PointElement.Compare)))
            {
              Dictionary<int, double[]> valuesByUnsortedIndex = new Dictionary<int, double[]>();
             
              // Selection filtering applies only when requested and something is selected, so
              // onlySelected with an empty selection processes every object.
              bool onlySelectedAtPresent = onlySelected && view.IsAnySelected();
              for (int unsortedIndex = 0; unsortedIndex < PhysicalObjectCount_Impl; unsortedIndex++)
              {
                progressParam.FireStep(unsortedIndex);
                // Cancelling throws TransactionCancelledException, which reaches the catch below
                // and so rolls back and deletes target.
                if (progressParam.Cancelled == true)
                {
                  throw new TransactionCancelledException();
                }

                if (IsDeletedOrGrouped_Impl(unsortedIndex))
                {
                  continue;
                }

                if (onlySelectedAtPresent && !view.IsSelected_Unsorted(unsortedIndex))
                {
                  continue;
                }

                // Each line object gives one element at its centroid, tied to the road edge that
                // the centroid snaps to; an object that never snaps adds no element and its values
                // are not stored.
                if (Type == LayerType.Line)
                {
                  Point centroid = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
                  // The radius grows tenfold while no road is found and it is at most 20. If each
                  // call leaves radius as passed, the tries run 0.02, 0.2, 2, 20 and 200, followed
                  // by one last try with float.MaxValue.
                  float radius = 2E-2F;
                  RoutingIndex.RoadSnap? roadSnap = routingIndex.SnapOnRoad_Impl(centroid, ref radius);
                  while (! roadSnap.HasValue && radius <= 2E+1f)
                  {
                    radius *= 10.0F;
                    roadSnap = routingIndex.SnapOnRoad_Impl(centroid, ref radius);
                  }
                  if (! roadSnap.HasValue)
                  {
                    radius = float.MaxValue;
                    roadSnap = routingIndex.SnapOnRoad_Impl(centroid, ref radius);
                  }
                  if (roadSnap.HasValue)
                  {
                    double[] values = new double[sourceColumns2.Length];
                    for (int iColumn = 0; iColumn < sourceColumns2.Length; ++iColumn)
                    {
                      // Values are read as decimal and stored as double, one per source column,
                      // without being divided.
                      values[iColumn] = (double)sourceColumns2[iColumn].GetValueAsDecimal(unsortedIndex);
                    }
                    valuesByUnsortedIndex.Add(unsortedIndex, values);
                    PointElement pe = new PointElement();
                    pe.Point = centroid;
                    pe.Hilbertcode = GeometryTools.CalcHilbertCode(centroid);
                    pe.UnsortedIndex = unsortedIndex;
                    // The edge comes from the road snap, so the location binding written later
                    // couples the new point to that edge.
                    pe.EdgeId = roadSnap.Value.Edge.ExtendedObjectIndex;
                    sortedElements.Add(pe);
                  }
                }
                else if (Type == LayerType.Info)
                {
                  // Each info object is split evenly over every street centroid that
                  // GetOverlappedCentroids returns for this object's key, summed across all
                  // flagged potential layers.
                  int[] keys = new int[1];
                  keys[0] = UnsortedIndexToKey_Impl(unsortedIndex);

                  int[][] streetIndicesPerPotentialLayer = new int[potentialLayers2.Length][];

                  int overlappingStreetCount = 0;

                  for (int iPotentialLayer = 0; iPotentialLayer < potentialLayers2.Length; iPotentialLayer++)
                  {
                    streetIndicesPerPotentialLayer[iPotentialLayer] =
                      potentialLayers2[iPotentialLayer].GetOverlappedCentroids(this, keys, false);
                    overlappingStreetCount += streetIndicesPerPotentialLayer[iPotentialLayer].Length;
                  }

                  double[] values = new double[sourceColumns2.Length];
                  for (int iColumn = 0; iColumn < sourceColumns2.Length; ++iColumn)
                  {
                    // For example, a value of 300 with 3 overlapping centroids in total gives 100
                    // per centroid. With zero overlaps the double division yields infinity or NaN,
                    // but no element then refers to this entry, so it is never written.
                    values[iColumn] = (double)sourceColumns2[iColumn].GetValueAsDecimal(unsortedIndex) / overlappingStreetCount;
                  }

                  valuesByUnsortedIndex.Add(unsortedIndex, values);

                  for (int iPotentialLayer = 0; iPotentialLayer < potentialLayers2.Length; iPotentialLayer++)
                  {
                    for (int iStreet = 0; iStreet < streetIndicesPerPotentialLayer[iPotentialLayer].Length; iStreet++)
                    {
                      Point centroid = potentialLayers2[iPotentialLayer].GetGeoObjectCentroid_Unsorted_Impl(
                        streetIndicesPerPotentialLayer[iPotentialLayer][iStreet]);

                      PointElement pe = new PointElement();
                      pe.Point = centroid;
                      pe.Hilbertcode = GeometryTools.CalcHilbertCode(centroid);
                      pe.UnsortedIndex = unsortedIndex;
                      // EdgeId packs the potential layer's integer key into the high 32 bits and
                      // the street index into the low bits; key 5 and street 7 give 5 * 2^32 + 7 =
                      // 21474836487.
                      int intKeyOfPotentialLayer1 = Tools.GetIntKey(potentialLayers2[iPotentialLayer].Key);
                      long long1 = ((long)intKeyOfPotentialLayer1) << 32;
                      pe.EdgeId = long1 + streetIndicesPerPotentialLayer[iPotentialLayer][iStreet];
                      sortedElements.Add(pe);
                    }
                  }
                }
              }
              // Object ids in the location bindings use the same packing, with target's key in the
              // high 32 bits and the new object index added below.
              long objectKeyPrefix = ((long)Tools.GetIntKey(((ProjectMember)target2).Key)) << 32;
              // The geo-data estimate matches what each point writes, one header plus one Point,
              // with 1024 bytes to spare.
              int blockSize = sortedElements.Count * (sizeof(RGX_GeoObjectHeader) + sizeof(Point)) + 1024;

              target2.AllocationHint(sortedElements.Count, targetColumns2.Length, blockSize, 0);
             
              int gridCapacity = sortedElements.Count;

              // create output streams
              LayerStreamBundle streams = ((Layer)target2).GetAppendStreamBundle();
              // Counters, projection and boxes are read from target, so new objects append after
              // any existing ones and the extents grow from their current values.
              int physicalObjectCount = target2.PhysicalObjectCount_Impl;
              int logicalObjectCount = target2.LogicalObjectCount_Impl;
              // New keys start one above target's current maximum and rise by one per element.
              int maximumKey = target2.GetMaximumKey_Impl() + 1;
              IProjection projection = target2.DefaultProjection;
              BoundingBox bbox = target2.BoundingBox;
              RectF projectedBbox = target2.ProjectedBoundingBox;
             

              // Sorting fixes the append order, so object indices, keys and geo index descriptions
              // all follow PointElement.Compare rather than source order.
              sortedElements.Sort();

              using (CachedList<ObjectEdgeBinding> locationBindings = new CachedList<ObjectEdgeBinding>(Backend.CacheManager, null))
              {
                using (CachedList<ImportObjectDescription> descriptions = new CachedList<ImportObjectDescription>(Backend.CacheManager, null))
                {
                  foreach (PointElement pe in sortedElements)
                  {
                    // Each element yields one record in every parallel stream: 4-byte key and
                    // index values, and 8-byte offsets written as raw bytes through unsafe
                    // pointers.
                    Point centroid = pe.Point;

                    // object key
                    int newObjectKey = maximumKey++;

                    // local object index
                    int objectIndex = physicalObjectCount++;

                    // logical index
                    int logicalObjectIndex = logicalObjectCount++;

                    // OGX - object key
                    ((CacheBlockStream)streams.ObjectKeyStream).Write((byte *)&newObjectKey, 4);

                    // KIX - logical index
                    ((CacheBlockStream)streams.KeyIndexStream).Write((byte *)&objectIndex, 4);

                    // SOX - sort order
                    ((CacheBlockStream)streams.SortOrderStream).Write((byte *)&objectIndex, 4);

                    // SIX - sort index
                    ((CacheBlockStream)streams.SortIndexStream).Write((byte *)&logicalObjectIndex, 4);
                    // RGP - start offset
                    long rgpoffset = streams.GeoDataStream.Position;
                    ((CacheBlockStream)streams.GeoPointerStream).Write((byte *)&rgpoffset, 8);

                    // MAX - starting offset of map anchors
                    long mapoffset = 0; // no map anchors needed
                    ((CacheBlockStream)streams.MapAnchorsStream).Write((byte *)&mapoffset, 8);

                    // RGX
                    RGX_GeoObjectHeader goHeader = new RGX_GeoObjectHeader();
                    // The header describes a one-point object whose box collapses onto the
                    // centroid. ObjectSize equals the header plus the one Point written below, and
                    // the pointer-stream offset taken before the write marks where this header
                    // starts.
                    BoundingBox pointBbox = new BoundingBox(centroid);
                    goHeader.BoundingBox = new RGX_BoundingBox(pointBbox);
                    goHeader.Centroid = centroid;
                    goHeader.ChildCount = 1;
                    goHeader.ObjectIndex = objectIndex;
                    goHeader.ObjectSize = sizeof(RGX_GeoObjectHeader) + sizeof(Point);
                    goHeader.AggregationLocked = 0;

                    // Description
                    ImportObjectDescription descr = new ImportObjectDescription();
                    // Each description records the header's offset, the point box and the
                    // element's Hilbert code, and the whole list feeds CreateGeoIndex after the
                    // loop.
                    descr.BoundingBox = pointBbox;
                    descr.HilbertCode = pe.Hilbertcode;
                    descr.ObjectIndex = objectIndex;
                    descr.RgpOffset = rgpoffset;
                    descr.TemplateOffset = -1;
                    descriptions.Add(descr);

                    ((CacheBlockStream)streams.GeoDataStream).Write((byte *)&goHeader, sizeof(RGX_GeoObjectHeader));
                    ((CacheBlockStream)streams.GeoDataStream).Write((byte *)&centroid, sizeof(Point));

                    // Object counts are pushed to target after every object, before that object's
                    // column values are set.
                    target2.UpdateObjectCount(physicalObjectCount, logicalObjectCount, ta);

                    // manage column block size
                    if (objectIndex >= gridCapacity)
                    {
                      // objectIndex reaches gridCapacity only when target already held objects,
                      // since the first hint reserved just sortedElements.Count rows; from then on
                      // a further hint is given with the current count for each object.
                      target2.AllocationHint(physicalObjectCount, target2.ColumnCount, 0, -1);                    
                    }

                    // update bounding box
                    bbox.Add(centroid);
                    // The projected box uses target's default projection, the same one read before
                    // the loop.
                    projectedBbox = projectedBbox.AddL(projection.Project(centroid));

                    // One ObjectsChanged event is raised per new object inside the transaction,
                    // carrying its object index, logical index and key.
                    EventHub.FireEvent(ta, target2, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(objectIndex, logicalObjectIndex, newObjectKey));

                    // create values
                    double[] values = valuesByUnsortedIndex[pe.UnsortedIndex]; 
                    for (int iColumn = 0; iColumn < values.Length; ++iColumn)
                    {                    
                        // Each stored double is converted to the target column's type under the
                        // current culture before SetValue, so all elements built from one source
                        // object receive the same values.
                        targetColumns2[iColumn].SetValue(
                          objectIndex,
                          targetColumns2[iColumn].ConvertToColumnType(values[iColumn], CultureInfo.CurrentCulture), 
                          ta);
                    }
                   
                    // create location binding
                    ObjectEdgeBinding locBinding = new ObjectEdgeBinding();
                    // The binding places the point at 0.5 on its edge, starting from the element's
                    // point, and the object id adds the new object index to target's key prefix.
                    locBinding.Position = 0.5F;
                    locBinding.EdgeId = pe.EdgeId;
                    locBinding.StartPoint = pe.Point;
                    locBinding.ObjectId = objectKeyPrefix + goHeader.ObjectIndex;
                    locationBindings.Add(locBinding);
                  }

                  ((CacheBlockStream)streams.GeoDataStream).CloseWithoutSaving();
                  ((CacheBlockStream)streams.GeoPointerStream).CloseWithoutSaving();
                  ((CacheBlockStream)streams.KeyIndexStream).CloseWithoutSaving();
                  ((CacheBlockStream)streams.ObjectKeyStream).CloseWithoutSaving();
                  ((CacheBlockStream)streams.SortIndexStream).CloseWithoutSaving();
                  ((CacheBlockStream)streams.SortOrderStream).CloseWithoutSaving();
                  ((CacheBlockStream)streams.MapAnchorsStream).CloseWithoutSaving();

                  // The bounding boxes are set only after the streams are closed, and the geo
                  // index is built from the descriptions, the final geo-data position and the
                  // element count.
                  target2.SetBoundingBox(bbox, projectedBbox);

                  // create the geo index of the modified layer
                  target2.CreateGeoIndex(descriptions,
                    streams.GeoDataStream.Position,
                    descriptions.Count);
                }

                // Target is saved before the route coupling index is built; the bindings list is
                // still open here because its using block ends after this call.
                target2.Save();
                base.Project.CreateRouteCouplingIndex(target.Name, new
                  ILayer[] { target }, routingIndex, false, locationBindings);
              }
            }
          }
          catch
          {
            // Any failure, cancellation included, rolls target's transaction back, removes target
            // from the project and rethrows the original exception.
            target2.RollbackTransaction();
            if (target2 != null)
            {
                base.Project.DeleteMember(target2.Key);
            }
            throw;
          }
        }
        finally
        {
          // The finally block resets progress and calls CommitTransaction on every path, including
          // after the rollback above.
          if (progressParam != null)
          {
            progressParam.FireReset();
          }
          target2.CommitTransaction();
        }
		}

    /// <summary>
    /// Gets the memberkeys recursively.
    /// </summary>
    /// <param name="ownerLayer">The owner layer.</param>
    /// <param name="ownerKey">The owner key.</param>
		/// <param name="onlyOne">if set to <c>true</c> retrieves only one memberkey per ownerKey.</param>
    /// <returns>The memberkeys.</returns>
    internal int[] GetMemberKeys_Transitive(Layer ownerLayer, int ownerKey, bool onlyOne)
    {
      // Keys are resolved level by level. A direct member relation uses the owner's member column.
      // When IsAncestorOf reports true, the method recurses through the layer at position 1 of the
      // owner path and maps those keys one level further through that layer's member column. Any
      // other layer gets an empty array.
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }

      // Extended data is loaded on first need, before the member-layer relation is read.
      if (!_extendedDataCached)
      {
        LoadExtendedData();
      }

      if (ownerLayer.MemberLayer == this)
      {
        IColumn memberCol = ownerLayer.MemberColumn;
        // onlyOne is passed through unchanged here and at every recursive level.
        return ((Column)memberCol).GetMemberKeys(new int[] { ownerKey }, onlyOne);
      }
      else
      {
        bool isAncestor = IsAncestorOf(ownerLayer);

        if (isAncestor)
        {
          List<ILayer> path = new List<ILayer>(GetOwnerPath(ownerLayer));
          ILayer memberMemberLayer = path[1];
          int[] memberKeys = ((Layer)memberMemberLayer).GetMemberKeys_Transitive(ownerLayer, ownerKey, onlyOne);
          return ((Column)memberMemberLayer.MemberColumn).GetMemberKeys(memberKeys, onlyOne);
        }
      }

      return new int[0];
    }

    /// <summary>
    /// Retrieves the keys of all layer objects that are assigned to the specified owner.
    /// </summary>
    /// <param name="ownerKey">The owner key.</param>
    /// <returns>The array of member keys.</returns>
    public int[] GetMemberKeys(int ownerKey)
    {
      // The read runs inside this layer's own transaction under a read lock; a layer without a
      // member column returns an empty array instead of throwing.
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }

      Transaction ta = StartAndGetTransaction();
      try
      {
        ReadLock(ta);
        if (_memberColumn == null)
        {
          return new int[0];
        }
        else
        {
          // onlyOne is false here, so every member key of the owner is returned.
          return ((Column)_memberColumn).GetMemberKeys(new int[] { ownerKey }, false);
        }
      }
      catch
      {
        RollbackTransaction();
        throw;
      }
      finally
      {
        CommitTransaction();
      }
    }
     
    /// <summary>
    /// Gets the index of the location nearest to the specified object using its unsorted index.
    /// </summary>
    /// <param name="locations">The location.</param>
    /// <param name="unsortedObjectIndex">Index of the unsorted object.</param>
    /// <param name="maxDistance">The maximum distance.</param>
    /// <returns>-1 if no location is within maxDistance; the index of the found location otherwise.</returns>
    internal int GetNearestLocationIndex_Unsorted_Impl(Point[] locations, int unsortedObjectIndex, double maxDistance)
    {
      // The nearest location is chosen first and tested against maxDistance afterwards. With no
      // locations the search yields -1 and an infinite distance, so -1 comes back in either case.
      double distance;
      int locationIndex = FindBestLocation_Impl(locations, unsortedObjectIndex, out distance);
      if (distance <= maxDistance)
      {
        return locationIndex;
      }
      else
      {
        return -1;
      }
    }

    /// <summary>
    /// Computes the distance from a location to a polygon.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="unsortedPolygonIndex">The object index of the polygon (unsorted index).</param>
    /// <returns>The geodetic distance if the points considered are outside the polygons; 0 otherwise.</returns>
    internal double DistanceToPolygon_Impl(Point location, int unsortedPolygonIndex)
    {
      // The box test is a cheap filter; the polygon and the point are projected and tested exactly
      // only when it passes. Points outside get the distance to the centroid, not to the boundary,
      // so a point just past the edge of a large polygon reports roughly its distance to the
      // middle.
      if (GetGeoObjectBox_Unsorted_Impl(unsortedPolygonIndex).Contains(location))
      {
        IGeoObject go = GetGeoObject_Unsorted_Impl(unsortedPolygonIndex);
        Point[][] coords = go.GetCoords();
        IProjection projection = this.DefaultProjection;
        PointF projectedLocation = projection.Project(location);
        PointF[][] projectedCoords = new PointF[coords.Length][];
        for (int iShape = 0; iShape < coords.Length; ++iShape)
        {
          projectedCoords[iShape] = projection.Project(coords[iShape], null);
        }
        bool isPointInPolygon = GeometryTools.PointInPolygon(projectedLocation, projectedCoords);
        if (isPointInPolygon)
        {
          return 0;
        }
      }
      return GeometryTools.GeoDistance(location, GetGeoObjectCentroid_Unsorted_Impl(unsortedPolygonIndex));
    }

		/// <summary>
		/// Finds the location nearest to an object.
		/// </summary>
		/// <param name="locations">The set of locations.</param>
		/// <param name="unsortedObjectIndex">The index of the serach object (unsorted).
		/// If it is a polygon and contains one of the locations, its distance will be 0.</param>
		/// <param name="distance">Receives the best value found in geodetic meters.</param>
		/// <returns>The index of the best location.</returns>
		public int FindBestLocation_Impl(Point[] locations, int unsortedObjectIndex, out double distance)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}

			// Every distance is measured from the object's centroid, and the strict comparison
			// below keeps the first of several equal distances; an empty array returns -1 with
			// distance positive infinity.
			double bestDist = double.PositiveInfinity;
			int bestMarket = -1;
			BoundingBox objectBox = GetGeoObjectBox_Unsorted_Impl(unsortedObjectIndex);
			Point centroid = GetGeoObjectCentroid_Unsorted_Impl(unsortedObjectIndex);
			PointF[][] projectedObjectCoords = null;

			for (int i = 0; i < locations.Length; ++i)
			{
				double dist = GeometryTools.GeoDistance(centroid, locations[i]);
				// Only info layers get the containment test, and only for locations inside the
				// object's box; the polygon is projected on first need and reused for later
				// locations.
				if (_layerType == LayerType.Info && objectBox.Contains(locations[i]))
				{
					IProjection currentProjection = this.DefaultProjection;
					if (projectedObjectCoords == null)
					{
						IGeoObject go = GetGeoObject_Unsorted_Impl(unsortedObjectIndex);
						Point[][] coords = go.GetCoords();
						projectedObjectCoords = new PointF[coords.Length][];
						for (int iShape = 0; iShape < coords.Length; ++iShape)
						{
							projectedObjectCoords[iShape] = currentProjection.Project(coords[iShape], null);
						}
					}
					PointF projected = currentProjection.Project(locations[i]);
					bool contained = GeometryTools.PointInPolygon(projected, projectedObjectCoords);
					// The 1E6 bonus lets a contained location beat any outside one less than 1E6 m
					// away: contained at 1500 m scores -998500, which beats an outside location at
					// 200 m.
					if (contained)
					{
						// definite preference for points within a polygon
						dist -= 1E6;
					}
				}
				if (dist < bestDist)
				{
					bestDist = dist;
					bestMarket = i;
				}
			}

			// Clamping turns a negative bonus score back into 0, so a contained location reports
			// distance 0.
			distance = Math.Max(bestDist, 0);
			return bestMarket;
		}

    /// <summary>
    /// Finds the centroid that is closest to a target location.
    /// </summary>
    /// <param name="target">The target location.</param>
    /// <returns>The unsorted index of an object with the closest centroid.</returns>
    public unsafe int FindBestCentroidIndex_Impl(Point target)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
      }

      // The search box starts as the whole earth and is rebuilt around target from bestDist after
      // each improvement, so later centroids outside it skip the distance computation.
      float bestDist = float.PositiveInfinity;
      int bestIndex = -1;

      BoundingBox queryBbox = BoundingBox.CreateWholeEarth();

      // note: we assume the geo objects are sorted by their tile indices; the more recently inserted ones are located at the end
      int activeTileObjectEnd = UseTiles_Impl ? 0 : -1;
      // Tile descriptions are read one after another from the geo index block, past its block
      // header and a 4-byte field; cachedTileIndex says which description comes next. Without
      // tiles activeTileObjectEnd stays -1, never matches an index, and every object is scanned.
      int cachedTileIndex = 0;

      // search the new geo objects first since the sort procedure moved them to the end
      for (int unsortedIndex = 0; unsortedIndex < PhysicalObjectCount_Impl; unsortedIndex++)
      {
        // At a tile's first object the next description is read. This pass scans only tiles whose
        // box contains target, and jumps past the others by setting the index to the tile's last
        // object so that the loop increment lands on the next tile.
        if (unsortedIndex == activeTileObjectEnd)
        {
          // find the next tile that may be optimal
          RGX_TileDescription td = new RGX_TileDescription();
          _project.ReadTo(this.GeoIndexBlockOffset,
            sizeof(RGX_BlockHeader) + 4 + cachedTileIndex * sizeof(RGX_TileDescription),
            &td, sizeof(RGX_TileDescription), _key);
          ++cachedTileIndex;
          activeTileObjectEnd = td.FirstObjectIndex + td.ObjectCount;
          if (! td.BoundingBox.ToBoundingBox().Contains(target))
          {
            unsortedIndex = td.FirstObjectIndex + td.ObjectCount - 1;
            continue;
          }
        }

        if (IsDeletedOrGrouped_Impl(unsortedIndex))
        {
          continue;
        }

        Point centroid = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);

        if (queryBbox.Contains(centroid))
        {
          float dist = GeometryTools.GeoDistance(centroid, target);
          if (dist < bestDist)
          {
            bestDist = dist;
            bestIndex = unsortedIndex;
            queryBbox = BoundingBox.CreateBuffer(target, bestDist);
          }
        }
      }

      // search the others for improvements
      if (UseTiles_Impl)
      {
        // The second pass restarts the tile walk. It skips tiles already scanned because they
        // contain target, and tiles that miss the shrunken search box; the remaining tiles can
        // still hold a closer centroid near a tile border.
        activeTileObjectEnd = 0;
        cachedTileIndex = 0;

        for (int unsortedIndex = 0; unsortedIndex < PhysicalObjectCount_Impl; unsortedIndex++)
        {
          if (unsortedIndex == activeTileObjectEnd)
          {
            // find the next tile that may be optimal
            RGX_TileDescription td = new RGX_TileDescription();
            _project.ReadTo(this.GeoIndexBlockOffset, 
              sizeof(RGX_BlockHeader) + 4 + cachedTileIndex * sizeof(RGX_TileDescription), 
              &td, sizeof(RGX_TileDescription), _key);
            ++cachedTileIndex;
            activeTileObjectEnd = td.FirstObjectIndex + td.ObjectCount;
            BoundingBox tileBbox = td.BoundingBox.ToBoundingBox();
            if (tileBbox.Contains(target) || !tileBbox.Overlaps(queryBbox))
            {
              unsortedIndex = td.FirstObjectIndex + td.ObjectCount - 1;
              continue;
            }
          }

          if (IsDeletedOrGrouped_Impl(unsortedIndex))
          {
            continue;
          }

          Point centroid = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);

          if (queryBbox.Contains(centroid))
          {
            float dist = GeometryTools.GeoDistance(centroid, target);
            if (dist < bestDist)
            {
              bestDist = dist;
              bestIndex = unsortedIndex;
              queryBbox = BoundingBox.CreateBuffer(target, bestDist);
            }
          }
        }
      }

      // -1 comes back when the layer has no objects or every object is deleted or grouped.
      return bestIndex;
    }

    #endregion
  }

}
