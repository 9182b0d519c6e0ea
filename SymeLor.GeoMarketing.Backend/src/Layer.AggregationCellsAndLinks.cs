/*
 * Adds a layer's operations for inserting isochron areas, measuring fit rectangles for map
 * zooming, building Voronoi aggregation cells for point layers, tracking link connections used
 * when reverting, and rendering chart previews. InsertFreeIsochronAreas asks the backend for
 * areas, stores each one as a geo object, fills the label, distance and potential columns, colors
 * it, and then recolors every referencing map layer, either at once or queued on an outer
 * transaction. ConvertAggregationToCells leads to RebuildAggregationCells_Impl on the base layer.
 * That calls CreateAggregationCells_Impl, which feeds EnumeratePoints and CalcHull into a Voronoi
 * graph and writes three storage blocks, after which segmented owner layers are re-segmented.
 * ConnectByLink and AddLinkConnection fill _changedLinkTargets, which CanRevert, DoRevert and
 * CollectConnectedLayers then walk. Public operations start a transaction, take a lock, call
 * RollbackTransaction in their catch and CommitTransaction in their finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
  public partial class Layer : ProjectMember, ILayer
  {
    
    /// <summary>
    /// Returns the indices into geoCenters of centers whose isochron areas received no object,
    /// sorted ascending. Each area's OverlappingZones holds pairs of (center index, zone rank).
    /// Example: with three centers where areas only ever overlap centers 0 and 2, the result is
    /// [1].
    /// </summary>
    public int[] InsertFreeIsochronAreas(IRoutingIndex[] routingIndices,
      Point[] geoCenters, string[] centerNames, IsochronCalcMode calcMode, IsochronDirection direction,
      BrushDescription[] brushes, IsochronOverlapMode overlap,
      SpeedProfile speedProfile, bool makeCompact, int smoothingFactor, int idColumnId, int centerColumnId,
      IsochronBounds bounds, ILayer centerLayer, int[] centerKeys, Dictionary<long, float>[] distanceFactors)
    {
      
      if (_disposed) throw new System.ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

      // Unsorted index of each inserted object mapped to its lowest zone rank; used again after
      // the commit to color the same objects in every referencing map layer.
      var indices = new Dictionary<int, int>(); // geo object index --> color index
      var pd = PenDescription.CreateDefault();
      // Starts with one key per center; keys are removed as areas overlap them, so the keys left
      // at the end are the empty centers.
      var nonEmptySegments = new Dictionary<int, bool>(); // set of non-empty geoCenters keys
      

      Transaction ta = StartAndGetTransaction("TA_AddFreeIsochronAreas");
      try
      {
        WriteLock(ta);

        //Find matching route coupling indices for the bounds
        var couplingIds = new List<RouteCouplingIndex>();
        // Coupling indices are looked up only when the bounds have potential dimensions. An index
        // is taken once if any non-NamedRegionKey column of any of its layers has a name the
        // bounds accept; the Contains check stops later layers of the same index from adding it
        // again.
        if (bounds.DimensionCount > 0)
        {
          foreach (RouteCouplingIndex rci in _project.Backend.ActiveRouteCouplingIndices)
          {
            foreach (Layer lay in rci.Layers)
            {
              foreach (Column col in lay.Columns)
              {
                if (col.Type != ColumnType.NamedRegionKey &&
                  bounds.ContainsPotentialColumnName(col.Name) && !couplingIds.Contains(rci))
                {
                  couplingIds.Add(rci);    
                  break;
                }
              }
            }
          }
        }

        List<Backend.IsochronAreaDescription> areas = _project.Backend.CreateIsochronAreas(routingIndices, geoCenters,
          centerNames, calcMode, direction, overlap,  speedProfile, makeCompact, smoothingFactor,
          couplingIds.ToArray(), bounds, distanceFactors);

        // Falls back to the layer's own ID column when idColumnId does not resolve.
        Column idCol = GetColumnByID(idColumnId) as Column;
        if (idCol == null) idCol = IDColumn as Column;

        // centerCol, distCol and each potCols entry may be null; every write below checks for null
        // and skips that column.
        Column centerCol = GetColumnByID(centerColumnId) as Column;
        Column distCol = GetColumnByID(bounds.DistanceTargetColumnId) as Column;
        // One slot per bounds dimension, matched by position with area.Potentials.
        Column[] potCols = new Column[bounds.DimensionCount];
        for (int i = 0; i < potCols.Length; ++i)
          potCols[i] = GetColumnByID(bounds.GetPotentialTargetColumnId(i)) as Column;
 

        var builder = new StringBuilder();
        IRelation rel = null;
        // Reuses the first Custom relation joining this layer and centerLayer in either direction;
        // otherwise creates one named after this layer.
        if (centerLayer != null)
        {
          //try to find a custom relation between (this) and centerLayer
          foreach (IRelation relation in _project.Backend.GetLayerRelations(this))
          {
            Relation r = (Relation)relation;
            if (r.FromLayer == centerLayer || r.ToLayer == centerLayer)
            {
              if (r.Type == RelationType.Custom)
              {
                rel = r;
                break;
              }
            }
          }

          //create a new relation if none exists
          if (rel == null)
            rel = _project.CreateCustomRelation(this.Name, this, centerLayer);
 
        }

        //create the actual isochron objects
        for (int i = 0; i < geoCenters.Length; ++i)
          nonEmptySegments[i] = true;

        foreach (Backend.IsochronAreaDescription area in areas)
        {
          // currentIndex is the new object's unsorted index; every column, renderer and relation
          // write for this area uses it.
          int currentIndex = InsertGeoObject_Unsorted_Impl(area.GeoData, ta);

          // Removing an already removed key has no effect, so centers that repeat across areas are
          // handled.
          foreach (PairOf<int> oz in area.OverlappingZones)
            nonEmptySegments.Remove(oz[0]); // object is assigned to this center, while being in 
             // the isochron area --> area is not empty
          
          if (idCol != null)
          {
            // Label format example: centerNames {"A","B"} and zones (0,0),(1,2) give "A 1 / B 3";
            // ranks are zero-based, hence the +1.
            builder.Length = 0;
            foreach (PairOf<int> oz in area.OverlappingZones) // insert area <---> name associations
            {
              builder.Append(centerNames[oz[0]]);
              builder.Append(' ');
              builder.Append(oz[1] + 1);
              builder.Append(" / ");
            }

            builder.Length -= 3; // remove last separator
            // The column width only grows, so it always fits the longest label written so far.
            if (idCol.Length < builder.Length)
              idCol.Length = builder.Length;

            idCol[currentIndex] = builder.ToString();
          }

          if (centerCol != null)
          {
            // Lists each center once, ordered by center index: zones (1,0),(0,1),(1,1) with names
            // {"A","B"} give "A / B".
            List<int> assocCenters = new List<int>();
            foreach (PairOf<int> oz in area.OverlappingZones)
              if (!assocCenters.Contains(oz[0]))
                assocCenters.Add(oz[0]);

            assocCenters.Sort();
            builder.Length = 0;
            foreach (int ac in assocCenters)
            {
              builder.Append(centerNames[ac]);
              builder.Append(" / ");
            }

            builder.Length -= 3; // remove last separator
            if (centerCol.Length < builder.Length)
              centerCol.Length = builder.Length;

            centerCol[currentIndex] = builder.ToString();
          }
          

          if (distCol != null)
            distCol[currentIndex] = area.MinimumDistanceBound;

          for (int i = 0; i < potCols.Length; ++i)
          {
            if (potCols[i] != null)
              potCols[i][currentIndex] = area.Potentials[i];
          }

          // The lowest rank picks the brush: ranks 2 and 0 select brushes[0].
          int minOverlapIndex = Int32.MaxValue; // main isochron rank (darkest color)
          foreach (PairOf<int> oz in area.OverlappingZones)
            minOverlapIndex = Math.Min(minOverlapIndex, oz[1]);

          indices[currentIndex] = minOverlapIndex;

          // The layer's own default renderer is colored immediately; every object gets the same
          // default pen.
          if (_defaultRenderer != null)
          {
            _defaultRenderer.SetParameter("BRUSH_I", currentIndex, brushes[minOverlapIndex]);
            _defaultRenderer.SetParameter("PEN_I", currentIndex, pd);
          }

          if (rel != null)
          {
             int thisKey = this.UnsortedIndexToKey_Impl(currentIndex);
            foreach (PairOf<int> oz in area.OverlappingZones)
            {
              int centerKey = centerKeys[oz[0]];
              // An existing relation may have this layer at either end, so each pair is added in
              // the relation's own from/to order.
              if (rel.FromLayer == this)
                rel.AddCustomPair(thisKey, centerKey);
              else
                rel.AddCustomPair(centerKey, thisKey);
            }
          }
        }

        // The relation is saved once, after all pairs have been added.
        if (rel != null)
          ((IProjectMember)rel).Save();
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
            

      //finally build the list of segment indices which belong to zero-size isochron areas (that means having no
      //object assigned)
      int[] emptySegments = new int[nonEmptySegments.Count];
      // Copies the keys of the empty centers, which Array.Sort then puts in ascending order.
      nonEmptySegments.Keys.CopyTo(emptySegments, 0);
      Array.Sort(emptySegments);

      // If a transaction is still current after the commit, the recoloring is queued on it;
      // otherwise each map layer is recolored synchronously.
      Transaction curTransaction = Backend.CurrentTransaction;

      var mapLayers = new List<MapLayer>();
      _project.GetReferencingMapLayers(this, mapLayers);

      foreach (MapLayer ml in mapLayers)
      {
        // Each map layer is updated in its own transaction on the layout that owns its map, under
        // that layout's write lock.
        System.Threading.WaitCallback qa = delegate(object obj)
        {
          Layout owner = (Layout)((ILayoutElement)ml.Map).Owner;
          Transaction textTA = owner.StartAndGetTransaction("TA_FormatObject");
          try
          {
            owner.WriteLock(textTA);

            // Only the first IndividualRenderer is changed; without one, the loop still reports
            // progress and honors cancel but sets nothing.
            IBackendRenderer template = null;
            foreach (ILayerRenderer rend in ml.Renderers)
            {
              IBackendRenderer r = (IBackendRenderer)rend;
              if (r is Renderers.IndividualRenderer) // found template
              {
                template = r;
                // The renderer state is saved into the layout transaction before it is changed, so
                // the renderer change can be undone.
                textTA.SaveObjectMemento(template);
                break;
              }
            }

            // One progress step per inserted object.
            Progress p = new Progress("Progress_PasteAdjustMapLayer", 0, indices.Count, 0);
            p.SetFormatArgs(owner.Name);
            EventProgressParam parms = _project.Backend.CreateProgress(p);
            parms.FireStart();
            try
            {
              int stepIndex = 0;
              foreach (KeyValuePair<int, int> curIndex in indices)
              {
                parms.FireStep(stepIndex++);
                // Throwing here reaches the catch below, which rolls back the layout transaction.
                if (parms.Cancelled)
                  throw new TransactionCancelledException();

                int unsortedIndex = curIndex.Key;
                int renderIndex = curIndex.Value;

                if (template != null)
                {
                  template.SetParameter("BRUSH_I", unsortedIndex, brushes[renderIndex]);
                  template.SetParameter("PEN_I", unsortedIndex, pd);
                }
              }
            }
            finally
            {
              // Progress is reset whether the loop finishes or is cancelled.
              parms.FireReset();
            }
          }
          catch
          {
            owner.RollbackTransaction();
            throw;
          }
          finally
          {
            owner.CommitTransaction();
          }
        };

        if (curTransaction == null)
          qa(null);
        else
          curTransaction.QueueAction(qa);
      }

      return emptySegments;
      
    }

    /// <summary>
    /// Returns the rectangle in transformed map coordinates that covers the layer's objects,
    /// optionally limited to selected objects or to the keys in keyList. For point layers it is
    /// widened by the symbol draw offset. Accumulation starts from an inverted infinite rectangle,
    /// which is also what is returned when nothing qualifies.
    /// </summary>
    internal RectF GetFitRectangle(bool onlySelected, Map map, RectF fitRectSoFar, int[] keyList)
    {
      ReadLock();

      var t = map.Transformation;
      IProjection proj = map.Projection;
      Point centralPoint = map.CentralPoint;

      // Aggregation layers combine each element's map rectangle in sorted order. keyList is sorted
      // in place so BinarySearch can test membership, so the caller's array is reordered.
      if (Type == LayerType.Aggregation)
      {
        if (keyList != null)
          Array.Sort(keyList);

        var lytView = onlySelected ? (UserLayerView)CurrentUserView : null;

        var fitRect = new RectF(Single.PositiveInfinity, Single.NegativeInfinity,
          Single.NegativeInfinity, Single.PositiveInfinity);
        for (int sortedIndex = 0; sortedIndex < this.LogicalObjectCount_Impl; ++sortedIndex)
        {
          int unsortedIndex = SortedIndexToUnsortedIndex_Impl(sortedIndex);

          if (onlySelected && !lytView.IsSelected_Unsorted(unsortedIndex))
            continue;

          if (keyList != null && Array.BinarySearch(keyList, UnsortedIndexToKey_Impl(unsortedIndex)) < 0)
            continue;

          RectF rect = GetElement(sortedIndex).GetMapRectangle(proj);
          fitRect = fitRect.CombineL(t.ApplyForward(rect, true));
        }

        return fitRect;
      }

      RECTANGLE drawOffset = new RECTANGLE();

      if (Type == LayerType.Point)
      {
        // Makes the offset symmetric: Top 5, Bottom -3, Left -6, Right 4 becomes Top 5, Bottom -5,
        // Left -6, Right 6.
        drawOffset = ((IBackendRenderer)DefaultRenderer).GetMaxDrawOffset(null, t, proj, centralPoint);

        int val = Math.Max(drawOffset.Top,-drawOffset.Bottom);
        drawOffset.Top = val;
        drawOffset.Bottom = -val;
        val = Math.Max(drawOffset.Right,-drawOffset.Left);
        drawOffset.Left = -val;
        drawOffset.Right = val;
      }

      // Fast path: with the layer's own projection, no rotation or tilt and no filter, the stored
      // projected bounding box already covers everything.
      if (DefaultProjection.Equals(proj) && t.RotationAngle == 0.0 && t.TiltAngle == 0.0 && !onlySelected && keyList == null)
      {
        if (LogicalObjectCount_Impl == 0)
          return new RectF(Single.PositiveInfinity, Single.NegativeInfinity,
            Single.NegativeInfinity, Single.PositiveInfinity);

        RectF rect = t.ApplyForward(ProjectedBoundingBox, true);
        rect.Left += drawOffset.Left;
        rect.Right += drawOffset.Right;
        rect.Top +=  drawOffset.Top;
        rect.Bottom += drawOffset.Bottom;
        return rect;
      }

      // Projects the geographic box; if that already lies inside fitRectSoFar, the caller's fit
      // cannot grow, so the coarse box is returned without visiting objects.
      RectF value = t.ApplyForward(proj.Project(BoundingBox), true);
      value.Left += drawOffset.Left;
      value.Right += drawOffset.Right;
      value.Top += drawOffset.Top;
      value.Bottom += drawOffset.Bottom;
      if (fitRectSoFar.ContainsL(value))
        return value;

      if (keyList != null)
        Array.Sort(keyList);

      var view = onlySelected ? (UserLayerView)CurrentUserView : null;

      var fitRectangle = new RectF(Single.PositiveInfinity, Single.NegativeInfinity,
        Single.NegativeInfinity, Single.PositiveInfinity);
      int unsIndex;
      BoundingBox geoBox;
      IGeoObject geoObject;

      // Objects whose transformed box already fits inside the running rectangle are skipped.
      // Otherwise every coordinate of every part is projected and added, which is tighter than the
      // box once projection or rotation distorts it.
      if (keyList == null)
      {
        for (unsIndex = 0; unsIndex < this.PhysicalObjectCount_Impl; ++unsIndex)
        {
          if (IsDeletedOrGrouped_Impl(unsIndex)) 
            continue;

          if (onlySelected && !view.IsSelected_Unsorted(unsIndex))
            continue;

          geoBox = this.GetGeoObjectBox_Unsorted_Impl(unsIndex);
          RectF rect = t.ApplyForward(proj.Project(geoBox), true);
          if (!fitRectangle.ContainsL(rect))
          {
            geoObject = this.GetGeoObject_Unsorted_Impl(unsIndex);
            foreach (Point[] part in geoObject.GetCoords())
            {
              foreach (Point p in part)
                fitRectangle = fitRectangle.AddL(t.ApplyForward(proj.Project(p)));
            }
          }
        }
      }
      else
      {
        // Only the listed keys are visited; deleted or grouped objects among them are skipped.
        foreach (int key in keyList)
        {
          unsIndex = this.GetUnsortedObjectIndex(key);

          if (IsDeletedOrGrouped_Impl(unsIndex))
            continue;

          if (onlySelected && !view.IsSelected_Unsorted(unsIndex))
            continue;

          geoBox = this.GetGeoObjectBox_Unsorted_Impl(unsIndex);
          RectF rect = t.ApplyForward(proj.Project(geoBox), true);
          if (!fitRectangle.ContainsL(rect))
          {
            geoObject = this.GetGeoObject_Unsorted_Impl(unsIndex);
            foreach (Point[] part in geoObject.GetCoords())
            {
              foreach (Point p in part)
                fitRectangle = fitRectangle.AddL(t.ApplyForward(proj.Project(p)));
            }
          }
        }
      }

      // The draw offset is applied once to the accumulated rectangle.
      fitRectangle.Left += drawOffset.Left;
      fitRectangle.Right += drawOffset.Right;
      fitRectangle.Top += drawOffset.Top;
      fitRectangle.Bottom += drawOffset.Bottom;

      return fitRectangle;
    }

    /// <summary>
    /// Lazily yields the centroid and unsorted index of each object that is neither deleted nor
    /// grouped. The object count is read again on each step.
    /// </summary>
    IEnumerable<KeyValuePair<Point, int>> EnumeratePoints()
    {
      int i = 0;
      while (i < this.PhysicalObjectCount_Impl)
      {
        if (!this.IsDeletedOrGrouped_Impl(i))
        {
          Point p = this.GetGeoObjectCentroid_Unsorted_Impl(i);
          yield return new KeyValuePair<Point,int>(p, i);
        }
        ++i;
      }
    }

    /// <summary>
    /// Builds the convex hull, in projected coordinates, of all live objects. A one-point hull
    /// becomes a buffer rectangle of size 1 around the unprojected point, and a two-point hull
    /// becomes the two points' bounding box. The result is then scaled 5% away from its centroid:
    /// centroid (0,0) and point (100,40) give (105,42).
    /// </summary>
    PointF[] CalcHull()
    {
      var projection = DefaultProjection;

      var hullIterator = new AggregationHelper.ConvexHullIterator(this);
      for (int i = 0; i < this.PhysicalObjectCount_Impl; ++i)
      {
        if (!IsDeletedOrGrouped_Impl(i))
          hullIterator.Delegate(i);
      }

      var hull = hullIterator.Hull;

      if (hull.Count == 0)
        return new PointF[0];

      if (hull.Count == 1)
      {
        Point unprojected = projection.Unproject(hull[0]);

        hull.Clear();
        hull.AddRange(projection.Project(
          BoundingBox.CreateBuffer(unprojected, 1f).ToPolygon(), null
          ));
      }
      else if (hull.Count == 2)
      {
        var bBox = new BoundingBox(projection.Unproject(hull[0]));
        bBox.Extend(projection.Unproject(hull[1]));

        hull.Clear();
        hull.AddRange(projection.Project(bBox.ToPolygon(), null));
      }

      PointF[] hullPt = hull.ToArray();

      var centroid = GeometryTools.PolygonCentroid(hullPt);
      for (int i = 0; i < hullPt.Length; ++i)
      {
        hullPt[i].X = centroid.X + (hullPt[i].X - centroid.X)*1.05f;
        hullPt[i].Y = centroid.Y + (hullPt[i].Y - centroid.Y)*1.05f;
      }

      return hullPt;
    }

    /// <summary>
    /// True only for a point layer that has at least one column whose owner layer is segmented.
    /// </summary>
    internal bool IsPointLayerWithCells_Impl
    {
      get
      {
        if (_layerType != LayerType.Point)
        {
          return false;
        }
        foreach (Column column in _columns)
        {
          if (column.OwnerLayer != null && column.OwnerLayer.Segmented)
          {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Runs only when the base layer is a point layer, this layer has an owner layer and no column
    /// already belongs to a segmented owner. The cells are rebuilt on the base layer inside this
    /// layer's transaction.
    /// </summary>
    public void ConvertAggregationToCells()
    {
      if (this._disposed)
      {
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }
      Layer baseLayer = this.BaseLayer;
      if (baseLayer.Type != LayerType.Point)
      {
        return;
      }
      if (!this.HasAnyOwnerLayer())
      {
        return;
      }
      foreach (Column current in this._columns)
      {
        if (current.OwnerLayer != null && current.OwnerLayer.Segmented)
        {
          return;
        }
      }
      Transaction transaction = this.StartAndGetTransaction("TA_ConvertAggregationCells");
      try
      {
        this.WriteLock(transaction);
        baseLayer.RebuildAggregationCells_Impl(transaction);
        baseLayer.Save();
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
    }

    /// <summary>
    /// Each other layer in the hierarchy is first sent SegmentationChanged and GeometryChanged with
    /// false. Then the cells are rebuilt. Each segmented layer is then re-segmented if it has
    /// objects, its memento is saved, and the events are sent again with true. Nothing happens
    /// while cells are suspended on the base layer.
    /// </summary>
    internal void RebuildAggregationCells_Impl(Transaction ta)
    {
      if (this.BaseLayer._aggregationCellsSuspended)
      {
        return;
      }
      if (!this._extendedDataCached)
      {
        this.LoadExtendedData();
      }
      foreach (Layer current in this.AllLayersInHierarchy)
      {
        if (current != this)
        {
          EventHub.FireEvent(ta, current, EventHub.EventType.SegmentationChanged, false, new object[0]);
          EventHub.FireEvent(ta, current, EventHub.EventType.GeometryChanged, false, new object[]
          {
            new EventHub.ObjectRange(0, current.PhysicalObjectCount_Impl - 1, 0, current.LogicalObjectCount_Impl - 1, 0, current.GetMaximumKey_Impl())
          });
        }
      }
      this.CreateAggregationCells_Impl(ta);
      foreach (Layer current2 in this.AllLayersInHierarchy)
      {
        if (current2 != this)
        {
          if (!current2._extendedDataCached)
          {
            current2.LoadExtendedData();
          }
          if (current2._segmented)
          {
            if (current2.PhysicalObjectCount_Impl > 0)
            {
              current2.SegmentateOwner(ta);
              current2.UpdateGeoBoundingBox(ta);
            }
            ta.SaveObjectMemento(current2);
            current2._segmented = true;
            EventHub.FireEvent(ta, current2, EventHub.EventType.SegmentationChanged, true, new object[0]);
            EventHub.FireEvent(ta, current2, EventHub.EventType.GeometryChanged, true, new object[]
            {
              new EventHub.ObjectRange(0, current2.PhysicalObjectCount_Impl - 1, 0, current2.LogicalObjectCount_Impl - 1, 0, current2.GetMaximumKey_Impl())
            });
          }
        }
      }
    }

    /// <summary>
    /// Computes a Voronoi graph of object centroids clipped to the enlarged hull and stores it in
    /// three blocks. The segment block holds two points per internal edge plus one per hull point:
    /// 10 internal edges and 6 hull points give 26 points after the header.
    /// </summary>
    private unsafe void CreateAggregationCells_Impl(Transaction ta)
    {
      if (LogicalObjectCount_Impl == 0) return;

      VoronoiGraph graph = Fortune.ComputeVoronoiGraph(this.EnumeratePoints(), this.DefaultProjection);

      PointF[] hull = this.CalcHull();
      // The hull is applied together with the unsorted index of the first object in sorted order.
      graph.ApplyHull(hull, this.SortedIndexToUnsortedIndex_Impl(0));

      int regularEdgeCount = graph.InternalEdgeCount; // "regular" internal edges
      int hullEdgeCount = graph.HullEdgeCount; // "hull" edges from voronoi to hull points
      int hullPointCount = graph.HullEdgePointCount; // hull points

      int extendedCoordCount = 2 * regularEdgeCount + hullPointCount;
      long segmentSize = sizeof(RGX_BlockHeader) + (long)sizeof(Point) * extendedCoordCount;
      if (_allocData.SegmentDataOffset < 0)
        _allocData.SegmentDataOffset = _project.AllocateBlock(Tools.GetIntKey(_key), segmentSize);
      else if (segmentSize > _project.GetBlockSize(_allocData.SegmentDataOffset))
        _allocData.SegmentDataOffset = _project.ReallocateBlock(_allocData.SegmentDataOffset, segmentSize, true);

      // Every internal edge is referenced by both of its cells and every hull edge by one cell;
      // the cell block also holds 4 bytes per logical object, and the reference block 8 bytes per
      // physical object.
      int edgeRefCount = 2 * regularEdgeCount + hullEdgeCount;
      long cellSize = sizeof(RGX_BlockHeader) + 4L * LogicalObjectCount_Impl
        + (long)sizeof(RGX_SegmentReference) * edgeRefCount;
      long cellRefSize = sizeof(RGX_BlockHeader) + 8L * PhysicalObjectCount_Impl;

      // A block is allocated on first use and reallocated only when it must grow; otherwise its
      // existing offset is kept.
      if (_aggregationCellOffset < 0)
        _aggregationCellOffset = _project.AllocateBlock(Tools.GetIntKey(_key), cellSize);
      else if (cellSize > _project.GetBlockSize(_aggregationCellOffset))
        _aggregationCellOffset = _project.ReallocateBlock(_aggregationCellOffset, cellSize, true);

      if (_aggregationCellRefOffset < 0)
        _aggregationCellRefOffset = _project.AllocateBlock(Tools.GetIntKey(_key), cellRefSize);
      else if (cellRefSize > _project.GetBlockSize(_aggregationCellRefOffset))
        _aggregationCellRefOffset = _project.ReallocateBlock(_aggregationCellRefOffset, cellRefSize, true);

      // The block offsets are saved either as XML data-block entries or by writing the allocation
      // record right after this layer's data block header.
      if (StoredInXml)
      {
        Dictionary<string, long> xmlOffsets = new Dictionary<string,long>();
        xmlOffsets["/layer/dataBlock[@type=\"segmentData\"]"] = this._allocData.SegmentDataOffset;
        xmlOffsets["/layer/dataBlock[@type=\"aggregationCells\"]"] = _aggregationCellOffset;
        xmlOffsets["/layer/dataBlock[@type=\"aggregationCellRefs\"]"] = _aggregationCellRefOffset;

        _project.UpdateXmlOffsets(_dataOffset, _key, xmlOffsets);
      }
      else
      {
        fixed (RGX_LayerAllocationData* pAlloc = &_allocData)
          _project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader), pAlloc, sizeof(RGX_LayerAllocationData), _key);

        _project.Save(_dataOffset, sizeof(RGX_BlockHeader), sizeof(RGX_LayerAllocationData), _key);
      }

      // The payload after each header is recorded as raw undo data before StoreData overwrites it,
      // so the transaction can restore the old cells.
      ta.SaveRawUndoData(this,
        2, _allocData.SegmentDataOffset,
        sizeof(RGX_BlockHeader), segmentSize - sizeof(RGX_BlockHeader));

      ta.SaveRawUndoData(this,
        BLOCKCODE_AGGREGATIONCELLS, _aggregationCellOffset, 
        sizeof(RGX_BlockHeader), cellSize - sizeof(RGX_BlockHeader));
      
      ta.SaveRawUndoData(this,
        BLOCKCODE_AGGREGATIONCELLREFS, _aggregationCellRefOffset,
        sizeof(RGX_BlockHeader), cellRefSize - sizeof(RGX_BlockHeader));

      
      var segStream = new CacheBlockStream(_project, this._allocData.SegmentDataOffset, this._key, false, null);
      var cellStream = new CacheBlockStream(_project, this._aggregationCellOffset, this._key, false, null);
      var cellRefStream = new CacheBlockStream(_project, this._aggregationCellRefOffset, this._key, false, null);
      // The streams are closed in reverse order of opening even if StoreData throws.
      try
      {
        graph.StoreData(segStream, cellStream, cellRefStream, this);
      }
      finally
      {
        cellRefStream.CloseWithoutSaving();
        cellStream.CloseWithoutSaving();
        segStream.CloseWithoutSaving();
      }
    }

    /// <summary>
    /// Maps one object through the relation in whichever direction this layer sits on it. The
    /// converted keys are then replaced in place by unsorted indices of the other layer. Returns
    /// null when the conversion does.
    /// </summary>
    internal int[] GetLinkedIndices(Relation linkRelation, int unsortedIndex)
    {
      int key = this.UnsortedIndexToKey_Impl(unsortedIndex);
      int[] keys;
      Layer lay = null;
      if (this == linkRelation.FromLayer)
      {
        keys = linkRelation.ConvertObjectKeys_FromTo(new int[] { key });
        lay = linkRelation.ToLayer as Layer;
      }
      else
      {
        keys = linkRelation.ConvertObjectKeys_ToFrom(new int[] { key });
        lay = linkRelation.FromLayer as Layer;
      }
      if (keys == null)
        return null;

      for (int i = 0; i < keys.Length; ++i)
        keys[i] = lay.GetUnsortedObjectIndex(keys[i]);

      return keys;
    }

    /// <summary>
    /// Recursively marks every valid relation behind this layer's linked-in columns, plus whatever
    /// those relations mark in turn.
    /// </summary>
    internal void CollectKeepRelations(Dictionary<Relation, Boolean> keepRelations)
    {
      if (!_extendedDataCached)
        LoadExtendedData();

      foreach (Column column in _columns)
      {
        if (column.IsLinkedIn)
        {
          Relation rel = column.LinkRelation as Relation;
          if (rel.IsValid)
          {
            keepRelations[rel] = true;
            rel.CollectKeepRelations(keepRelations);
          }
        }
      }
    }

    /// <summary>
    /// Records a two-way connection between the base layers, but only when the source is open and
    /// dirty; layers sharing a base layer are ignored.
    /// </summary>
    internal void ConnectByLink(Layer sourceLayer, Transaction ta)
    {
      if (sourceLayer.BaseLayer == BaseLayer)
        return;

      if (sourceLayer.IsOpen && sourceLayer.Dirty)
      {
        sourceLayer.BaseLayer.AddLinkConnection(BaseLayer);
        BaseLayer.AddLinkConnection(sourceLayer.BaseLayer);
      }
    }

    /// <summary>
    /// Each target is added once, and each addition opens this layer once; CanRevert relies on this
    /// to match open instances against link targets.
    /// </summary>
    void AddLinkConnection(Layer targetLayer)
    {
      if (!_changedLinkTargets.ContainsKey(targetLayer))
      {
        _changedLinkTargets[targetLayer] = true;
        this.OpenOnce();
      }
    }

    /// <summary>
    /// A layer already in testedLayers counts as revertable, which stops cycles. Member-column
    /// layers defer to their base layer. Any other layer can revert only if every open instance
    /// comes from a link target and every target can revert.
    /// </summary>
    protected override bool CanRevert(Dictionary<Layer, bool> testedLayers)
    {
      if (testedLayers.ContainsKey(this))
        return true;

      testedLayers[this] = true;

      if (_memberColumn != null)
        return BaseLayer.CanRevert(testedLayers);

      if (_openInstances != _changedLinkTargets.Count)
        return false;

      foreach (var lay in _changedLinkTargets.Keys)
      {
        if (!lay.CanRevert(testedLayers))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// The targets are copied, the set is cleared and the open counts are lowered before the base
    /// revert, so re-entrant reverts from targets see an empty set. Targets are reverted
    /// synchronously when there is no transaction or it has a description; otherwise they are
    /// queued.
    /// </summary>
    protected override void DoRevert()
    {
      if (_disposed) return;

      // to prevent recursive calls and reentrance messages
      Layer[] targets = new Layer[_changedLinkTargets.Count];
      _changedLinkTargets.Keys.CopyTo(targets, 0);
      _changedLinkTargets.Clear();
      _openInstances -= targets.Length;
      _levelOpenCount -= targets.Length;

      base.DoRevert();

      Transaction ta = Backend.CurrentTransaction;

      foreach (var lay in targets)
      {
        System.Threading.WaitCallback a = delegate(object obj)
        {
          lay.DoRevert();
        };
        if (ta == null || ta.Description != null) // can run synchronously
          lay.DoRevert();
        else
          ta.QueueAction(a);
      }
    }

    /// <summary>
    /// Gathers every layer reachable through link targets; the dictionary both records visited
    /// layers and ends cycles.
    /// </summary>
    void CollectConnectedLayers(Dictionary<Layer, bool> layers)
    {
      if (layers.ContainsKey(this))
        return;
      layers[this] = true;
      foreach (var lay in _changedLinkTargets.Keys)
      {
        lay.CollectConnectedLayers(layers);
      }
    }

    /// <summary>
    /// Returns a new 32bpp ARGB bitmap, which the caller owns. The chart is drawn at one third of
    /// the image size and centered: 300x150 gives a 100x50 chart at (150,75), and the center uses
    /// integer division, so a width of 301 also gives 150.
    /// </summary>
    public Bitmap GetChartPreview(ChartDescription[] partialCharts, Size size, bool drawAlignmentLines, int highlightedPart)
    {
      if (_disposed)
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

      Transaction ta = StartAndGetTransaction(null);
      try
      {
        ReadLock(ta);

        if (!_extendedDataCached)
          LoadExtendedData();

        Bitmap preview = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var g = System.Drawing.Graphics.FromImage(preview))
        {
          ChartDrawHelper.DrawPreview(g, this, partialCharts, highlightedPart, new SizeF(size.Width / 3f, size.Height / 3f), 
            new PointF(size.Width / 2, size.Height / 2), drawAlignmentLines, size);
        }

        return preview;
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
  }
}
