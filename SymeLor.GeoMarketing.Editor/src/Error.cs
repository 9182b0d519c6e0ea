using System;
using SymeLor.GeoMarketing.Interfaces;
using DrawPoint = System.Drawing.Point;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using System.Diagnostics;

namespace SymeLor.GeoMarketing.Editor
{
  /// <summary>
  /// Error where two lines are to close to each other.
  /// </summary>
  [DebuggerDisplay("LineGapError ObjectIndex: {_objectIndex} PartIndex: {_partIndex} VertexIndex: {_vertexIndex} CollidingObjectIndex: {_collidingObjectIndex} CollidingPartIndex: {_collidingPartIndex} CollidingVertexIndex: {_collidingVertexIndex}")]
  internal class LineGapError : EditorError
  {
    /// <summary>
    /// The first part's index of the concerned GeoObject.
    /// </summary>
    private int _partIndex;
    /// <summary>
    /// The index of the concerned vertex.
    /// </summary>
    private int _vertexIndex;
    /// <summary>
    /// The second part's index of the concerned GeoObject.
    /// </summary>
    private int _collidingPartIndex;
    /// <summary>
    /// The index of the second colliding vertex.
    /// </summary>
    private int _collidingVertexIndex;
    /// <summary>
    /// The vertex coordinates.
    /// </summary>
    private System.Drawing.Point _vertex;
    /// <summary>
    /// The coordinates of the second colliding vertex.
    /// </summary>
    private System.Drawing.Point _collidingVertex;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tracker">The error tracker.</param>
    /// <param name="id">The error's id.</param>
    /// <param name="objectIndex">The index of the first  concerned GeoObject (key, unsorted index).</param>
    /// <param name="partIndex">The first part's index of the concerned GeoObject.</param>
    /// <param name="vertexIndex">The index of the concerned vertex.</param>
    /// <param name="vertex">The vertex coordinates.</param>
    /// <param name="collidingObjectIndex">The index of the second concerned GeoObject (key, unsorted index).</param>
    /// <param name="collidingPartIndex">The second part's index of the concerned GeoObject.</param>
    /// <param name="collidingVertexIndex">The index of the second colliding vertex.</param>
    /// <param name="collidingVertex">The coordinates of the second colliding vertex.</param>
    public LineGapError(ErrorTracker tracker, int id, PairOf<int> objectIndex, int partIndex, int vertexIndex, System.Drawing.Point vertex, PairOf<int> collidingObjectIndex, int collidingPartIndex, int collidingVertexIndex, System.Drawing.Point collidingVertex)
      : base (tracker, id, ErrorTypes.LineGap, new PairOf<int>[] { objectIndex, collidingObjectIndex })
    {
      // When both vertices belong to the same object, the pair is stored once, so a length of 1
      // later means a gap within one object.
      if (_involvedObjects[0].Equals(_involvedObjects[1]))
        _involvedObjects = new PairOf<int>[] { _involvedObjects[0] };

      _partIndex = partIndex;
      _vertexIndex = vertexIndex;
      _collidingPartIndex = collidingPartIndex;
      _collidingVertexIndex = collidingVertexIndex;
      _vertex = vertex;
      _collidingVertex = collidingVertex;
    }

    /// <summary>
    /// The GeoRect as a BoundingBox.
    /// </summary>
    public override BoundingBox BoundingBox
    {
      get
      {
        // Every read of the layer is wrapped in a transaction that is committed in finally, even
        // after a rollback in catch.
        Backend.Layer l = _tracker.TrackedLayer as Backend.Layer;
        l.StartAndGetTransaction(null);
        try
        {
          // The box spans only the two vertices, so it is empty only if the box type treats a
          // single point as empty.
          BoundingBox bbox = new BoundingBox(_vertex);
          bbox.Extend(_collidingVertex);
          return bbox;
        }
        catch { l.RollbackTransaction(); throw; }
        finally { l.CommitTransaction(); }
      }
    }

    /// <summary>
    /// Draws the line gap error.
    /// </summary>
    /// <param name="geoBox">The whole drawn geo area.</param>
    /// <param name="dm">The drawmanager used to draw.</param>
    /// <param name="dmBuffer">A drawmanagerbuffer.</param>
    /// <param name="safeGeoDistance">Safe geo distance in geo pixels.</param>
    internal override unsafe void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
    {
      Backend.Layer l = _tracker.TrackedLayer as Backend.Layer;
      l.StartAndGetTransaction(null);
      try
      {
        // Setup draw manager.
        dm.LayerType = LayerType.LINE;

        // Each draw starts from a cleared buffer, so the two vertices are drawn as one two-point
        // line joining the gap.
        dm.ClearObject(dmBuffer);
        {
          // A local copy is needed because the address of a field cannot be taken without pinning
          // it.
          System.Drawing.Point p = _vertex;
          dm.AddGeoPoints(&p, 1, dmBuffer);
          p = _collidingVertex;
          dm.AddGeoPoints(&p, 1, dmBuffer); ;
        }
        dm.DrawObject(0, -1, -1, dmBuffer);
      }
      catch { l.RollbackTransaction(); throw; }
      finally { l.CommitTransaction(); }
    }

    /// <summary>
    /// Whether this error can be shown without corrupting the given whole drawn geo area.
    /// </summary>
    public override bool CanShow
    {
      get
      {
        return !BoundingBox.IsEmpty();
      }
    }

    /// <summary>
    /// Returns a layout rectangle in the editor map to which it would be reasonable to fit after selecting the error.
    /// </summary>
    /// <param name="l">Layer the error belongs to.</param>
    /// <param name="editorMap">Current editor map.</param>
    /// <returns>Layout rectangle to which it would be reasonable to zoom.</returns>
    public override Shared.RECTANGLE GetFitRectangle(Backend.Layer l, Backend.Map editorMap)
    {
      // Create geo rect containing error.
      RECTANGLE box = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
      // The out flag from GeoToLayout is ignored; both points are used whether or not they map
      // into the layout.
      bool dummy = true;
      box = box.AddL(editorMap.GeoToLayout(_vertex, out dummy));
      box = box.AddL(editorMap.GeoToLayout(_collidingVertex, out dummy));

      // Add safety buffer.
      int wOut = box.AbsWidth;
      int hOut = box.AbsHeight;
      // The buffer is four times the gap size on each side, so a gap 10 wide gives a box 90 wide.
      box.Left -= 4 * wOut;
      box.Right += 4 * wOut;
      box.Top += 4 * hOut;
      box.Bottom -= 4 * hOut;

      // Guard against overly small error rectangle.
      if (box.AbsWidth < 10)
      {
        // A zero-size gap stays zero after scaling, so a fixed 5 units per side keeps the box at
        // least 10 wide.
        box.Left -= 5;
        box.Right += 5;
      }
      if (box.AbsHeight < 10)
      {
        // Top grows and Bottom shrinks, matching the buffer above, where Top is the larger
        // coordinate.
        box.Bottom -= 5;
        box.Top += 5;
      }

      return box;
    }

    /// <summary>
    /// Whether this error can be corrected by calling AutoCorrect().
    /// </summary>
    public override bool CanAutoCorrect
    {
      get 
      {
        // A layer with a member layer is never corrected automatically.
        return (_tracker.TrackedLayer.MemberLayer == null);// As long as we don't correct the typemap itself, don't correct embedded typemaps.
      }
    }

    /// <summary>
    /// Automatically correct this error.
    /// </summary>
    public override void AutoCorrect()
    {
      Backend.Layer backendLayer = _tracker.TrackedLayer as Backend.Layer;
      Transaction t = backendLayer.StartAndGetTransaction("TA_Autocorrect");
      try
      {
        // The write lock is taken before the checks below, so that they and the write see the same
        // state.
        backendLayer.WriteLock(t);

        // Check if the edit is still feasable.
        if (backendLayer.MemberLayer != null)
          return; // As long as we don't correct the typemap itself, don't correct embedded typemaps.

        // Only the first object is edited: its vertex is moved onto the colliding vertex, and the
        // colliding object stays unchanged.
        if (backendLayer.IsDeletedOrGrouped_Impl(_involvedObjects[0][1]))
          return;// Deleted or in group.

        // SetGeoObject takes a sorted index, while the stored keys are unsorted indices.
        int sortedIdx = backendLayer.UnsortedIndexToSortedIndex_Impl(_involvedObjects[0][1]);

        IGeoObject geo1 = backendLayer.GetGeoObject_Unsorted_Impl(_involvedObjects[0][1]);
        // The stored indices may be stale after other edits; out-of-range indices end the
        // correction without any change.
        if (geo1.PartCount <= _partIndex)
          return;
        System.Drawing.Point[][] points1 = geo1.GetCoords();
        if (points1[_partIndex].Length <= _vertexIndex)
          return;

        // Create a copy and replace the position of the start/end point.
        points1[_partIndex][_vertexIndex] = _collidingVertex;

        // Set the geoobject in the backend.
        UnboundGeoObject ugeo = new UnboundGeoObject(points1, geo1.Centroid);
        // The moved vertex can leave the geometry invalid for the layer type, so it is repaired
        // before it is stored.
        ugeo.Repair(backendLayer.Type);
        // long.MaxValue is passed in as the starting value of the data offset, and SetGeoObject
        // may change it through ref.
        long newDataOffset = long.MaxValue;
        backendLayer.SetGeoObject(sortedIdx, ugeo, -1, ref newDataOffset);
      }
      catch { backendLayer.RollbackTransaction(); throw; }
      finally { backendLayer.CommitTransaction(); }
    }

    public override bool UsesMarkAndDelete
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Check whether this error still exists. Timestamp may have changed due to previous corrections.
    /// </summary>
    public override bool StillValid()
    {
      Backend.Layer bl = _tracker.TrackedLayer as Backend.Layer;
      Transaction t = bl.StartAndGetTransaction(null);
      try
      {
        bl.ReadLock(t);

        // Element [1] of an involved-object pair is the unsorted object index and element [0] is
        // the layer key.
        int objectIndex1 = _involvedObjects[0][1];
        if (bl.IsDeletedOrGrouped_Impl(objectIndex1))
          return false;


        // With a single involved object both vertices lie in the tracked layer; otherwise the
        // second layer is looked up by its key.
        Backend.Layer bl2 = (_involvedObjects.Length == 1) ? bl : bl.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Map, _involvedObjects[1][0])) as Backend.Layer;
        if (bl2 == null)
          return false;
        // When one object is involved, the colliding vertex is in the same object, so its index is
        // reused.
        int objectIndex2 = (_involvedObjects.Length == 1) ? _involvedObjects[0][1] : _involvedObjects[1][1];
        if (bl2.IsDeletedOrGrouped_Impl(objectIndex2))
          return false;

        IGeoObject geo1 = bl.GetGeoObject_Unsorted_Impl(objectIndex1);
        // FindVertex updates the indices through ref, so a still-valid error follows the vertex to
        // its new position.
        if (geo1.PartCount <= _partIndex)
        { // Error has been merged with other part.
          FindVertex(geo1, _vertex, ref _partIndex, ref _vertexIndex);
          if (_vertexIndex < 0)
            return false;
        }

        IGeoObject geo2 = bl2.GetGeoObject_Unsorted_Impl(objectIndex2);
        if (geo2.PartCount <= _collidingPartIndex)
        { // Error has been merged with other part.
          FindVertex(geo2, _collidingVertex, ref _collidingPartIndex, ref _collidingVertexIndex);
          if (_collidingVertexIndex < 0)
            return false;
        }
        System.Drawing.Point[] points1 = geo1.GetCoords(_partIndex);
        // The vertex is matched by its stored coordinates, so a shifted index is found again, but
        // a moved vertex makes the error invalid.
        if (points1.Length <= _vertexIndex || !points1[_vertexIndex].Equals(_vertex))
        {
          //Check if the vertex moved; if he did, set the new position to the indices
          FindVertex(geo1, _vertex, ref _partIndex, ref _vertexIndex);

          //Exit if the vertex cannot be found
          if (_vertexIndex < 0)
            return false;

          points1 = geo1.GetCoords(_partIndex);
        }
        System.Drawing.Point[] points2 = geo2.GetCoords(_collidingPartIndex);
        if (points2.Length <= _collidingVertexIndex || !points2[_collidingVertexIndex].Equals(_collidingVertex))
        {
          //Check if the vertex moved; if he did, set the new position to the indices
          FindVertex(geo2, _collidingVertex, ref _collidingPartIndex, ref _collidingVertexIndex);

          //Exit if the vertex cannot be found
          if (_collidingVertexIndex < 0)
            return false;

          points2 = geo2.GetCoords(_collidingPartIndex);
        }
        // Equal coordinates mean the gap was closed by snapping, so the error no longer exists.
        if (_vertex.Equals(_collidingVertex))
          return false;// Error has been merged into other part.
        // The error holds only while the gap is strictly below the MinimumDistance preference.
        return GeometryTools.GeoDistance(_vertex, _collidingVertex) < ((EditorSession)_tracker.Session).Facade.Preferences.MinimumDistance;
      }
      catch { bl.RollbackTransaction(); throw; }
      finally { bl.CommitTransaction(); }
    }

    public override bool IsIdentical(EditorError err)
    {
      // The cast throws if err is not a LineGapError, so callers must compare only errors of the
      // same type.
      LineGapError lge = (LineGapError)err;
      if (!_involvedObjects[0].Equals(lge._involvedObjects[0]))
        return false;
      if (_involvedObjects.Length != lge._involvedObjects.Length || !_involvedObjects[_involvedObjects.Length - 1].Equals(lge._involvedObjects[lge._involvedObjects.Length - 1]))
        return false;
      // The match ignores direction: the two vertices may be stored in either order.
      if ((_partIndex == lge._partIndex && _collidingPartIndex == lge._collidingPartIndex && _vertexIndex == lge._vertexIndex && _collidingVertexIndex == lge._collidingVertexIndex)
       || (_partIndex == lge._collidingPartIndex && _collidingPartIndex == lge._partIndex && _vertexIndex == lge._collidingVertexIndex && _collidingVertexIndex == lge._vertexIndex))
        return true;
      return false;
    }
  }

  /// <summary>
  /// Error where an area breaks the layer hierarchy; it is marked and deleted rather than
  /// auto-corrected.
  /// </summary>
  internal class HierarchyError : EditorError
  {
    /// <summary>
    /// Either the bad inner object or the bad outer object.
    /// </summary>
    private System.Drawing.Point[][] _outline;


    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tracker">The error tracker.</param>
    /// <param name="id">The error's id.</param>
    /// <param name="objectIndex">The index of the inner object (key, unsorted index).</param>
    /// <param name="outline">The disputed geo areas' outline.</param>
    public HierarchyError(ErrorTracker tracker, int id, PairOf<int> objectIndex, System.Drawing.Point[][] outline)
      : base(tracker, id, ErrorTypes.Hierarchy, new PairOf<int>[] { objectIndex })
    {
      // Clone copies only the outer array, so the parts are still shared with the caller.
      _outline = (System.Drawing.Point[][])outline.Clone();
    }

    /// <summary>
    /// The GeoRect as a BoundingBox.
    /// </summary>
    public override BoundingBox BoundingBox
    {
      get
      {
        Backend.Layer l = _tracker.TrackedLayer as Backend.Layer;
        l.StartAndGetTransaction(null);
        try
        {
          // An outline with no points leaves the box empty, and then CanShow is false.
          BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
          for (int b = 0; b < _outline.Length; b++)
            for (int j = 0; j < _outline[b].Length; j++)
              bbox.Add(_outline[b][j]);
          return bbox;
        }
        catch { l.RollbackTransaction(); throw; }
        finally { l.CommitTransaction(); }
      }
    }

    /// <summary>
    /// Draws the error.
    /// </summary>
    /// <param name="geoBox">The whole drawn geo area.</param>
    /// <param name="dm">The drawmanager used to draw.</param>
    /// <param name="dmBuffer">A drawmanagerbuffer.</param>
    /// <param name="safeGeoDistance">Safe geo distance in geo pixels.</param>
    internal override unsafe void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
    {
      Backend.Layer l = _tracker.TrackedLayer as Backend.Layer;
      l.StartAndGetTransaction(null);
      try
      {
        for (int i = 0; i < _outline.Length; i++)
        {
          // Setup draw manager.
          dm.LayerType = LayerType.POLYGON;

          dm.ClearObject(dmBuffer);
          // Each part is pinned only while its points are copied into the buffer, and each is
          // drawn as its own polygon.
          fixed (System.Drawing.Point* pPoints = _outline[i])
            dm.AddGeoPoints(pPoints, _outline[i].Length, dmBuffer);
          dm.DrawObject(0, -1, -1, dmBuffer);
        }
      }
      catch { l.RollbackTransaction(); throw; }
      finally { l.CommitTransaction(); }
    }

    /// <summary>
    /// Whether this error can be shown without corrupting the given whole drawn geo area.
    /// </summary>
    public override bool CanShow
    {
      get
      {
        return !BoundingBox.IsEmpty();
      }
    }

    /// <summary>
    /// Returns a layout rectangle in the editor map to which it would be reasonable to fit after selecting the error.
    /// </summary>
    /// <param name="l">Layer the error belongs to.</param>
    /// <param name="editorMap">Current editor map.</param>
    /// <returns>Layout rectangle to which it would be reasonable to "zoom"</returns>
    public override Shared.RECTANGLE GetFitRectangle(Backend.Layer l, Backend.Map editorMap)
    {
      // Create geo rect containing polygon.
      RECTANGLE box = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
      bool dummy = true;
      for (int i = 0; i < _outline.Length; i++)
        foreach (System.Drawing.Point p in _outline[i])
          box = box.AddL(editorMap.GeoToLayout(p, out dummy));

      // Add safety buffer.
      int wOut = box.AbsWidth;
      int hOut = box.AbsHeight;
      // The margin is a tenth of the size per side, so a box 100 wide becomes 120.
      box.Left -= wOut / 10;
      box.Right += wOut / 10;
      box.Top += hOut / 10;
      box.Bottom -= hOut / 10;

      return box;
    }

    /// <summary>
    /// Whether this error can be corrected by calling AutoCorrect().
    /// </summary>
    public override bool CanAutoCorrect
    {
      get { return false; }// No autoCorrect because there is no feasable way to fix it.
    }

    /// <summary>
    /// Automatically correct this error.
    /// </summary>
    public override void AutoCorrect()
    {
      // Do nothing.
    }

    public override bool UsesMarkAndDelete
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Check whether this error still exists. Timestamp may have changed due to previous corrections.
    /// </summary>
    public override bool StillValid()
    {
      // This always returns false, so this error is never kept by a re-check.
      return false;
    }

    public override bool IsIdentical(EditorError err)
    {
      HierarchyError he = (HierarchyError)err;
      // Same part count, same total point count, and every other point present in this outline
      // counts as identical, whatever the order.
      if (_outline.Length != he._outline.Length)
        return false;
      int outlineLength = 0;
      int otherOutlineLength = 0;
      for (int i = 0; i < _outline.Length; i++)
        outlineLength += _outline[i].Length;
      for (int i = 0; i < he._outline.Length; i++)
        otherOutlineLength += he._outline[i].Length;
      if (outlineLength != otherOutlineLength)
        return false;
      // The dictionary is used as a set of points; duplicate points count once.
      System.Collections.Generic.Dictionary<System.Drawing.Point, bool> points = new System.Collections.Generic.Dictionary<System.Drawing.Point, bool>();
      for (int i = 0; i < _outline.Length; i++)
        foreach (System.Drawing.Point p in _outline[i])
          points[p] = true;
      for (int i = 0; i < he._outline.Length; i++)
        foreach (System.Drawing.Point p in he._outline[i])
          if (!points.ContainsKey(p))
            return false;
      return true;
    }
  }
}
