using System;
using SymeLor.GeoMarketing.Backend;
using System.Drawing;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
namespace SymeLor.GeoMarketing.Editor
{
  /// <summary>
  /// Represents an editor session (i.e. the state of the editor concerning the currently open tabs).
  /// </summary>
  public partial class EditorSession : IEditorSession, IDisposable {
    private Layout _virtualLayout;
    private Map _editorMap;
    private Facade _facade;

    private Dictionary<string, Dictionary<Point, bool>> _selectedVertices = new Dictionary<string, Dictionary<Point, bool>>();
    private Dictionary<string, ErrorTracker> _errorTrackers = new Dictionary<string, ErrorTracker>();

    #region initialization

    /// <summary>
    /// Initialize the editor session for a map.
    /// </summary>
    /// <param name="map">The map.</param>
    /// <param name="facade">The facade this editor session belongs to.</param>
    internal EditorSession(IMap map, Facade facade)
    {
      this._facade = facade;

      // The source layout is read-locked within a transaction while the map definition is copied,
      // so the copied state stays consistent.
      Transaction t = ((Layout)map.Layout).StartAndGetTransaction();
      try
      {
        ((Layout)map.Layout).ReadLock(t);
        t.DisableRollback(); //Enables it to call map-functions on the virtual layout in this reading transaction
        Map m = (Map) map;
        //Create virtual layout for editing; the map in the editor stands for the map in the layout
        this._virtualLayout = (Layout) ((Project)map.Layout.Project).CreateVirtualLayout(map.Rectangle.SizeL, 0, 0);
        // The editor map covers the whole virtual layout, whose size comes from the source map's
        // rectangle. Top is the layout height and bottom is 0.
        this._editorMap = (Map) this._virtualLayout.AddMap(new RECTANGLE(0, this._virtualLayout.Size.Height, this._virtualLayout.Size.Width, 0));

        //Don't draw the layout frame (=> else the children would have different size and possible complications with transformations)
        this._editorMap.Pen = PenDescription.CreateInvisible();

        this._editorMap.Brush = BrushDescription.CreateDefault();

        //The projection comes first: a map without one cannot fit in its first layer
        this._editorMap.Projection = m.Projection;
        //Copy layer definition
        map.RootGroup.CloneContentsTo(this._editorMap.RootGroup);

        //make sure work layer is always visible.
        foreach (MapLayer ml in this._editorMap.MapLayers)
          ml.VisibilityScaleBounds = new VisibilityScaleBounds();

        //Change default properties of nodes, since the scale will not be the same
        this._editorMap.WorkLayerIndex = m.WorkLayerIndex;
        // Rotation and tilt are reset so the editor shows the copied map unrotated, whatever the
        // source map used.
        this._editorMap.RotationAngle = 0;
        this._editorMap.TiltAngle = 0;
        this._editorMap.TiltAxisAngle = 0;
        // FitInAll must run before UserToDefault, so that the fitted extent becomes the default
        // view.
        this._editorMap.FitInAll();
        this._editorMap.UserToDefault();
        // Handlers are attached last, after all the setup changes, so those changes are made
        // before the session is listening.
        this._editorMap.AdditionalDraw += this.DrawEditorPane;
        this._editorMap.Changed += this.EditorMapChanged;
      }
      catch
      {
        map.Layout.RollbackTransaction();
        throw;
      }
      finally
      {
        map.Layout.CommitTransaction();
      }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="T:SymeLor.GeoMarketing.Editor.EditorSession"/> class for layouts.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <param name="facade">The facade this editor session belongs to.</param>
    internal EditorSession(IProject project, Facade facade)
    {
      this._facade = facade;

      // Layout sessions have no source map to take a size from, so a fixed 10000 x 10000 virtual
      // layout is used.
      Size size = new Size(10000, 10000);

      this._virtualLayout = (Layout)((Project)project).CreateVirtualLayout(size, 0, 0);
      this._editorMap = (Map)this._virtualLayout.AddMap(new RECTANGLE(0, size.Height, size.Width, 0));

      //Don't draw the layout frame (=> else the children would have different size and possible complications with transformations)
      this._editorMap.Pen = PenDescription.CreateInvisible();

      this._editorMap.Brush = BrushDescription.CreateDefault();

      this._editorMap.AdditionalDraw += this.DrawEditorPane;
      this._editorMap.Changed += this.EditorMapChanged;
    }

    /// <summary>
    /// Gets the current EditorMap. FOR INTERNAL USE ONLY.
    /// </summary>
    internal Map EditorMap { get { return this._editorMap; } }

    #region drawing

    /// <summary>
    /// Walks group elements recursively and draws the rubbersheeting anchors of images that request
    /// them. The labels are numbered from 1.
    /// </summary>
    private void DrawAnchors(SymeLor.GeoMarketing.Backend.LayoutElement le, SymeLor.GeoMarketing.LowLevelBackend.DrawManager dm)
    {
      if (le is GroupElement)
      {
        GroupElement ge = le as GroupElement;
        foreach (LayoutElement child in ge.Elements)
        {
          this.DrawAnchors(child, dm);
        }
      }
      else if (le is ImageElement)
      {
        ImageElement imgle = le as ImageElement;
        if (imgle.UsesRubbersheeting && imgle.ShowAnchorsInEditor)
        {
          RubbersheetingAnchor[] anchors = imgle.RubbersheetingAnchors;
          if (anchors != null)
            for (int i = 0; i < anchors.Length; i++)
            {
              RubbersheetingAnchor ra = anchors[i];
              // Anchors are in geographic coordinates: they are projected, transformed into layout
              // space and then converted to clip box pixels, in that order.
              PointF p = dm.Projection.Project(ra.GeoAnchor);
              p = dm.Transformation.ApplyForward(p);
              Point anchorpos = dm.LDC.FromLayoutToClipBoxPixel(p);

              dm.DrawPixelEllipse(new PointF(anchorpos.X, anchorpos.Y), 12f, 12f, 0, -1);
              dm.DrawTextAtPixelPoint(anchorpos, anchorpos, 0, (i + 1).ToString(), ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, 0,-1);
            }
        }
      }
    }

    private void DrawEditorHandle(DrawManager dm, Point geoPoint, int brushIndex, int size)
    {     

      Point anchorpos = dm.LDC.FromLayoutToClipBoxPixel(
        dm.Transformation.ApplyForward(
        dm.Projection.Project(geoPoint)));

      // The size / 2 offset uses integer division. For size 7 the offset is 3, so the square spans
      // 3 pixels left of the point and 4 to the right.
      dm.DrawPixelRectangle(
        new PointF(anchorpos.X - size / 2, anchorpos.Y - size / 2 ), size, size, brushIndex, -1);
    }
    #endregion

    private void EditorMapChanged(object sender, int changes, bool causedByYou, object[] data)
    {
      LayoutElementChangeTypes types = (LayoutElementChangeTypes)changes;
      // Trackers are only pruned when the layer composition changed; other change types leave them
      // untouched.
      if ((types & LayoutElementChangeTypes.NewComposition) != 0)
      {

        // Used as a set of the layer keys still present in the editor map; the bool value carries
        // no meaning.
        Dictionary<string, bool> dict = new Dictionary<string, bool>();
        foreach (MapLayer ml in this._editorMap.MapLayers)
        {
          dict[ml.Layer.Key] = true;
        }
        // Removing entries while enumerating the Keys collection itself would throw
        // InvalidOperationException, so the keys are copied into an array first and that copy is
        // iterated.
        string[] keys = new string[this._errorTrackers.Count];
        this._errorTrackers.Keys.CopyTo(keys, 0);
        foreach (string errorKey in keys)
        {
          ErrorTracker et = this._errorTrackers[errorKey];
          if (!dict.ContainsKey(errorKey))
          {
            // A tracker whose own layer is gone is disposed before it is dropped, so its resources
            // are released with it.
            et.Dispose();
            this._errorTrackers.Remove(errorKey);
          }
          else
          {
            ILayer[] referenceLayers = et.ReferenceLayers;
            List<ILayer> newReferenceLayers = new List<ILayer>();
            foreach (ILayer l in referenceLayers)
            {
              if (dict.ContainsKey(l.Key))
              {
                newReferenceLayers.Add(l);
              }
            }
            // The reference layers are only reassigned when at least one was removed, so an
            // unchanged tracker is never written to.
            if (newReferenceLayers.Count < referenceLayers.Length)
            {
              et.ReferenceLayers = newReferenceLayers.ToArray();
            }
          }
        }
      }
    }

    #region session management
    
    /// <summary>
    /// Gets the work layer of the current map (or null iff unknown type).
    /// </summary>
    /// <value>The work layer.</value>
    private Layer WorkLayer
    {
      get
      {
        MapLayer l = this._editorMap.WorkLayer as MapLayer;
        // Null is returned when the work layer is not a MapLayer, or its layer is not a Layer.
        // Callers treat that as "nothing to edit".
        if (l == null) return null;
        return l.Layer as Layer;
      }
    }

    /// <summary>
    /// Gets the selected vertices in the editor pane.
    /// The points are in layout coordinates. They are the same as the geographic coordinates
    /// with the exception that the origin is the upper left layout corner (instead of lower left).
    /// This way it's possible to directly convert back and forth between layout coordinates and geographic coordinates
    /// by just inverting the y-coordinate.
    /// </summary>
    public Point[] SelectedVertices
    {
      get
      {
        Layer wl = this.WorkLayer;
        // An empty array is returned rather than null, both when there is no work layer and when
        // no vertex is selected.
        if (wl == null) return new Point[0];
        if (this._selectedVertices.ContainsKey(wl.Key))
        {
          Dictionary<Point, bool> dict = this._selectedVertices[wl.Key];
          Point[] result = new Point[dict.Count];
          dict.Keys.CopyTo(result, 0);
          return result;
        }
        else
        {
          return new Point[0];
        }
      }
    }

    private Point[] _snapPoints = new Point[0];
    private string _snapLayerKey = string.Empty;
    /// <summary>
    /// Selects the snap vertices for the next edit operation. They are all taken from the same layer.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="layerKey">The key of the layer the vertices are from.</param>
    public void SelectSnapVertices(Point[] vertices, string layerKey)
    {
      // The caller's array is kept by reference, so later changes the caller makes to it are seen
      // by GetSnapVertices.
      this._snapPoints = vertices;
      this._snapLayerKey = layerKey;      
    }

    /// <summary>
    /// Gets the last select snap vertices.
    /// </summary>
    /// <returns>The snap vertices.</returns>
    public Point[] GetSnapVertices()
    {
      return this._snapPoints;
    }

    /// <summary>
    /// Selects the given vertices in the clicked object.
    /// The points are in layout coordinates. They are the same as the geographic coordinates
    /// with the exception that the origin is the upper left layout corner (instead of lower left).
    /// This way it's possible to directly convert back and forth between layout coordinates and geographic coordinates
    /// by just inverting the y-coordinate.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="autoSelectionMode">A mode that explains how the object should be selected (automatically).</param>
    public void SelectVertices(Point[] vertices, ObjectAutoSelectionMode autoSelectionMode)
    {
      Layer wl = this.WorkLayer;
      if (wl == null) return;
      // Vertex selection only applies to line and polygon layers; any other type is ignored.
      if (wl.Type != LayerType.LINE && wl.Type != LayerType.POLYGON) return;
      
      // The bounding box only narrows the candidates. A vertex matches an object only on exact
      // Point equality with one of its coordinates.
      BoundingBox mlb = new BoundingBox(vertices);
      //find objects close to these vertices (slightly less precise though faster than going through all objects)
      int[] indicesInLayer = wl.GetOverlappingKeys_Impl(mlb);


      Dictionary<Point, bool> dict;
      if (this._selectedVertices.ContainsKey(wl.Key))
      {
        dict = this._selectedVertices[wl.Key];
      }
      else
      {
        dict = new Dictionary<Point, bool>();
        this._selectedVertices[wl.Key] = dict;
      }
      //make a list of vertices that already have been added (to avoid re-checking)
      Dictionary<Point, bool> workset = new Dictionary<Point, bool>();
      UserLayerView ulv = wl.CurrentUserView as UserLayerView;
      switch (autoSelectionMode)
      {
        case ObjectAutoSelectionMode.DontChange:
          #region code
          foreach (Point p in vertices)
          {
            // Only vertices that are not yet selected are searched for. If all of them are already
            // selected, nothing is done.
            if (!dict.ContainsKey(p)) workset[p] = true;
          }
          if (workset.Count == 0) return;
          
          foreach (int ii in indicesInLayer)
          {
            int unsortedIndex = wl.GetUnsortedObjectIndex(ii);
            //only search for intersections if it's a selected object
            if (ulv.IsSelected_Unsorted(unsortedIndex))
            {
              IGeoObject geoObject = wl.GetGeoObject_Unsorted_Impl(unsortedIndex);
              foreach (Point[] part in geoObject.GetCoords())
              {
                foreach (Point layoutP in part)
                {
                  if (workset.ContainsKey(layoutP))
                  { //the vertex we searched for is part of this object...
                    dict[layoutP] = true;
                    workset.Remove(layoutP);
                    // The goto leaves both nested loops as soon as every searched vertex has been
                    // found in a selected object.
                    if (workset.Count == 0) goto theend_1;
                  }
                }
              }
            }
          }
        theend_1:
          break;
        #endregion
        case ObjectAutoSelectionMode.AllIfNone:
          #region code
          foreach (Point p in vertices)
          {
            // A false value means the vertex has not yet been found in an unselected object. It
            // becomes true when one is found, and only true entries are added later.
            if (!dict.ContainsKey(p)) workset[p] = false;
          }
          if (workset.Count == 0) return;

          Dictionary<int, bool> foundIndexToSelect = new Dictionary<int, bool>();
          bool wasSomethingSelected = false;
          foreach (int ii in indicesInLayer)
          {
            int unsortedIndex = wl.GetUnsortedObjectIndex(ii);
            //only search for intersections if it's a selected object
            bool isSelected = ulv.IsSelected_Unsorted(unsortedIndex);
            // Once a selected object has matched, unselected objects are no longer examined,
            // because their candidates would be discarded anyway.
            if (!wasSomethingSelected || isSelected)
            {
              IGeoObject geoObject = wl.GetGeoObject_Unsorted_Impl(unsortedIndex);
              foreach (Point[] part in geoObject.GetCoords())
              {
                foreach (Point layoutP in part)
                {
                  if (workset.ContainsKey(layoutP))
                  { //the vertex we searched for is part of this object...
                    if (isSelected)
                    {
                      wasSomethingSelected = true;
                      dict[layoutP] = true;
                      workset.Remove(layoutP);
                      if (workset.Count == 0) goto theend_2;
                    }
                    else if (!wasSomethingSelected)
                    {
                      // The vertex stays in the workset here, so the loop cannot end early on this
                      // path.
                      workset[layoutP] = true;
                      foundIndexToSelect[unsortedIndex] = true;
                    }

                  }
                }
              }
            }
          }
        theend_2:
          if (!wasSomethingSelected)
          { //none of the layoutObjects were selected before...
            //select all these objects
            foreach (int ii in foundIndexToSelect.Keys)
            {
              ulv.SetSelected_Unsorted(ii, true);
            }
            //add selected vertices
            foreach (KeyValuePair<Point, bool> vert in workset)
            {
              if (vert.Value) dict[vert.Key] = true;
            }
          }

          break;
        #endregion
        case ObjectAutoSelectionMode.SelectAll:
          #region code
          foreach (Point p in vertices)
          {
            // Every given vertex is searched, including ones already selected, and every object
            // containing any of them gets selected.
            workset[p] = true;
          }
          //stop search if nothing left to search
          if (workset.Count == 0) return;

          foreach (int ii in indicesInLayer)
          {
            int unsortedIndex = wl.GetUnsortedObjectIndex(ii);
            IGeoObject geoObject = wl.GetGeoObject_Unsorted_Impl(unsortedIndex);
            foreach (Point[] part in geoObject.GetCoords())
            {
              foreach (Point layoutP in part)
              {
                //the geoObject object contains this point => select the vertix
                if (workset.ContainsKey(layoutP))
                {
                  dict[layoutP] = true;                 
                  ulv.SetSelected_Unsorted(unsortedIndex, true);                 
                }
              }
            }

          }
          break;
        #endregion
        default:
          break;
      }
    }

    /// <summary>
    /// Selects all vertices within a rectangle. If they belong to the selected LayoutObjects,
    /// all vertices belonging to such an object are selected.
    /// </summary>
    /// <param name="pixelRect">The pixel rect.</param>
    /// <param name="ldc">The LDC to use.</param>
    /// <param name="autoSelectionMode">A mode that explains how the object should be selected (automatically).</param>
    public void SelectVerticesByRectangle(RECTANGLE pixelRect, LayoutDisplayContext ldc, ObjectAutoSelectionMode autoSelectionMode)
    {
      Layer wl = this.WorkLayer;
      if (wl == null) return;
      if (wl.Type != LayerType.LINE && wl.Type != LayerType.POLYGON) return;

      Transformation t = this._editorMap.Transformation;
      IProjection p = this._editorMap.Projection;

      RECTANGLE layoutRect = ldc.FromClipBoxPixelToLayout(pixelRect);
      Size layoutSize = this._virtualLayout.Size;
      // The layout rectangle is clipped to the layout bounds, from 0 to size minus 1 on each axis.
      layoutRect = layoutRect.IntersectL(new RECTANGLE(0, layoutSize.Height - 1, layoutSize.Width - 1, 0));

      //find objects close to these vertices (slightly less precise though faster than going through all objects)
      int[] indicesInLayer = wl.GetOverlappingKeys_Impl(p.Unproject(t.ApplyBackward(new RectF(layoutRect), true)));
 

      Dictionary<Point, bool> dict;
      if (this._selectedVertices.ContainsKey(wl.Key))
      {
        dict = this._selectedVertices[wl.Key];
      }
      else
      {
        dict = new Dictionary<Point, bool>();
        this._selectedVertices[wl.Key] = dict;
      }

      UserLayerView ulv = wl.CurrentUserView as UserLayerView;
      switch (autoSelectionMode)
      {
        case ObjectAutoSelectionMode.DontChange:
          #region code
          foreach (int ii in indicesInLayer)
          {
            int unsortedIndex = wl.GetUnsortedObjectIndex(ii);
            //only search for intersections if it's a selected object
            if (ulv.IsSelected_Unsorted(unsortedIndex))
            {
              IGeoObject geoObject = wl.GetGeoObject_Unsorted_Impl(unsortedIndex);
              foreach (Point[] part in geoObject.GetCoords())
              {
                foreach (Point layoutP in part)
                {
                  if (!dict.ContainsKey(layoutP))
                  {
                    // The containment test is done in pixel space. Each vertex is converted from
                    // geographic coordinates to clip box pixels and checked against the original
                    // pixel rectangle.
                    Point pixelP = ldc.FromLayoutToClipBoxPixel(t.ApplyForward(p.Project(layoutP)));
                    if (pixelRect.IsPointInsideP(pixelP))
                    {
                      dict[layoutP] = true;
                    }
                  }
                }
              }
            }
          }
          break;
        #endregion
        case ObjectAutoSelectionMode.AllIfNone:
          #region code
          // Collects vertices of unselected objects. They are only added if no selected object had
          // a vertex inside the rectangle.
          Dictionary<Point, bool> workset = new Dictionary<Point, bool>();
          Dictionary<int, bool> foundIndexToSelect = new Dictionary<int, bool>();
          bool wasSomethingSelected = false;
          foreach (int ii in indicesInLayer)
          {
            int unsortedIndex = wl.GetUnsortedObjectIndex(ii);
            //only search for intersections if it's a selected object
            bool isSelected = ulv.IsSelected_Unsorted(unsortedIndex);
            // Once a selected object has matched, unselected objects are skipped.
            if (!wasSomethingSelected || isSelected)
            {
              IGeoObject geoObject = wl.GetGeoObject_Unsorted_Impl(unsortedIndex);
              foreach (Point[] part in geoObject.GetCoords())
              {
                foreach (Point layoutP in part)
                {
                  if (!dict.ContainsKey(layoutP))
                  {
                    Point pixelP = ldc.FromLayoutToClipBoxPixel(t.ApplyForward(p.Project(layoutP)));
                    if (pixelRect.IsPointInsideP(pixelP))
                    {
                      if (isSelected)
                      {
                        dict[layoutP] = true;
                        wasSomethingSelected = true;
                      }
                      else if (!wasSomethingSelected)
                      {
                        workset[layoutP] = true;
                        foundIndexToSelect[unsortedIndex] = true;
                      }
                    }
                  }
                }
              }
            }
          }
          if (!wasSomethingSelected)
          { //none of the layoutObjects were selected before...
            //select all these objects
            foreach (int ii in foundIndexToSelect.Keys)
            {
              ulv.SetSelected_Unsorted(ii, true);
            }
            //add selected vertices
            foreach (Point layoutP in workset.Keys)
            {
              dict[layoutP] = true;
            }
          }
          break;
        #endregion
        case ObjectAutoSelectionMode.SelectAll:
          #region code
          foreach (int ii in indicesInLayer)
          {
            int unsortedIndex = wl.GetUnsortedObjectIndex(ii);
            IGeoObject geoObject = wl.GetGeoObject_Unsorted_Impl(unsortedIndex);
            foreach (Point[] part in geoObject.GetCoords())
            {
              foreach (Point layoutP in part)
              {
                // In this mode already selected vertices are not skipped. Every vertex is tested,
                // and every object with a vertex inside the rectangle is selected.
                Point pixelP = ldc.FromLayoutToClipBoxPixel(t.ApplyForward(p.Project(layoutP)));
                if (pixelRect.IsPointInsideP(pixelP))
                {
                  //the geoObject object contains this point => select the vertix
                  dict[layoutP] = true;                 
                  ulv.SetSelected_Unsorted(unsortedIndex, true);                 
                }
              }
            }
          }
          break;
        #endregion
        default:
          break;
      }
    }

    /// <summary>
    /// Remove a vertex from the selection.
    /// </summary>
    /// <param name="vertex">The vertex.</param>
    public void UnselectVertex(Point vertex)
    {
      Layer wl = this.WorkLayer;
      if (wl == null) return;
      if (wl.Type != LayerType.LINE && wl.Type != LayerType.POLYGON) return;
      // If no vertex of the work layer was ever selected, there is nothing to remove.
      if (!this._selectedVertices.ContainsKey(wl.Key)) return;
      this._selectedVertices[wl.Key].Remove(vertex);
    }

    /// <summary>
    /// Remove any vertices from current working layer from the selection.
    /// </summary>
    public void UnselectAllVertices()
    {
      Layer wl = this.WorkLayer;
      if (wl == null) return;
      // The whole entry for the work layer is dropped, so SelectedVertices returns an empty array
      // until new vertices are selected.
      this._selectedVertices.Remove(wl.Key);
    }

    /// <summary>
    /// Used as a set of map layer keys; the bool value carries no meaning.
    /// </summary>
    private Dictionary<int, bool> _snapLayers = new Dictionary<int, bool>();

    /// <summary>
    /// Gets or sets the layers for snapping in the editor sessions
    /// (the layers that will take part in the search for
    /// vertices to snap to, so it's usually only the visible layers).
    /// Note that the virtual working layer is never a snaplayer and that snap layers are only
    /// organized per MapLayer not per Layer.
    /// </summary>
    /// <value>The snap layers.</value>
    public IMapLayer[] SnapLayers
    {
      get
      {
        List<IMapLayer> srcLayers = new List<IMapLayer>();
        // Built from the editor map's current layers, so keys of layers that were removed drop
        // out, and the result follows the map's layer order.
        foreach (IMapLayer ml in this._editorMap.MapLayers)
        {
          if (this._snapLayers.ContainsKey(ml.Key))
          {
            srcLayers.Add(ml);
          }
        }
        return srcLayers.ToArray();
        
      }
    }

    /// <summary>
    /// Adds a layer to the snap layers.
    /// </summary>
    /// <param name="ml">The ML.</param>
    public void AddSnapLayer(IMapLayer ml)
    {
      // Layers that belong to any map other than the editor map are ignored.
      if (ml.Map != this._editorMap) return;
      this._snapLayers[ml.Key] = true;
    }

    /// <summary>
    /// Removes a layer from the snap layers.
    /// </summary>
    /// <param name="ml">The ML.</param>
    public void RemoveSnapLayer(IMapLayer ml)
    {
      if (ml.Map != this._editorMap) return;
      this._snapLayers.Remove(ml.Key);
    }

    /// <summary>
    /// Gets the map layers where vertices are displayed.
    /// </summary>
    public IMapLayer[] VertexDisplayLayers
    {
      get
      {
        List<IMapLayer> srcLayers = new List<IMapLayer>();
        foreach (IMapLayer ml in this._editorMap.MapLayers)
        {
          if (this._vertexDisplayLayers.ContainsKey(ml.Key))
          {
            srcLayers.Add(ml);
          }
        }
        return srcLayers.ToArray();
      }
    }

    /// <summary>
    /// Used as a set of map layer keys whose vertices are shown; the value carries no meaning.
    /// </summary>
    private Dictionary<int, bool> _vertexDisplayLayers = new Dictionary<int,bool>();

    /// <summary>
    /// Determines whether the vertices for the given layer will be displayed in the editor or not.
    /// The layer must be present in the current editor session (basically only applies for vector layers).
    /// </summary>
    /// <param name="ml">The map layer</param>
    /// <param name="active">if set to <c>true</c> [active].</param>
    public void SetVertexDisplay(IMapLayer ml, bool active)
    {
      if (ml == null) return;
      // Layers that are not part of the editor map are ignored, so no key from another map is
      // stored.
      if (!this.EditorMap.MapLayers.Contains(ml)) return;
      if (active)
      {
        this._vertexDisplayLayers[ml.Key] = true;
      }
      else
      {
        this._vertexDisplayLayers.Remove(ml.Key);
      }
    }

    /// <summary>
    /// Gets the index of the layer object the point is within.
    /// Only counts 'visible' objects in the layer.
    /// Only counts currently selected objects, if specified.
    /// Returns the negative value for sorted indices instead of sortedlayer indices.
    /// </summary>
    /// <param name="pixelClickPosition">The pixel click position.</param>
    /// <param name="ldc">The display context to use.</param>   
    /// <param name="onlyVisibleObjects">if set to <c>true</c> only objects are searched that are currently displayed in the workmap - else they are searched in all layout maps.</param>
    /// <param name="onlySelectedObjects">if set to <c>true</c> only select objects are searched.</param>
    /// <param name="maxPixelSnapDistance">The most distant pixel snap that is allowed (so if nothing is found closer than this radius in pixels, nothing is returned).</param>
    /// <returns>
    ///   The indices of the geo object clicked at. The First part is the object, the second the part of that object. Both are in
    ///   unsorted indices unless a value is negative. Then it's the absolute sorted index and true may only be returned 
    ///   if onlyVisibleObjects is false. The values -1 means 'nothing at all found'.
    /// </returns>
    public PairOf<int> GetObjectPartAt(Point pixelClickPosition, LayoutDisplayContext ldc,  bool onlyVisibleObjects, bool onlySelectedObjects, int maxPixelSnapDistance)
    {
      // The virtual layout is read-locked for the whole search. Early returns also pass through
      // the finally block.
      Transaction t = this._virtualLayout.StartAndGetTransaction();
      try
      {
        this._virtualLayout.ReadLock(t);
        MapLayer ml = this._editorMap.WorkLayer as MapLayer;
        if (ml == null) return new PairOf<int>(-1, -1);
        Layer layer = ml.Layer as Layer;
        if (layer == null) return new PairOf<int>(-1, -1);
        RECTANGLE pixelRect;
        //Here it doesn't matter, but this is only to achive generic functionality of this method
        //(e.g. because we need that it only snaps to vertices and not in-between)
        if (layer.Type == LayerType.POLYGON)
        {
          // Polygons are hit-tested with a zero-size rectangle at the click. Lines widen it by the
          // snap distance: a click at (100,50) with distance 5 gives (95,45)-(105,55).
          pixelRect = new RECTANGLE(pixelClickPosition.X, pixelClickPosition.Y, pixelClickPosition.X, pixelClickPosition.Y);
        }
        else
        {
          pixelRect = new RECTANGLE(pixelClickPosition.X - maxPixelSnapDistance, pixelClickPosition.Y - maxPixelSnapDistance,
          pixelClickPosition.X + maxPixelSnapDistance, pixelClickPosition.Y + maxPixelSnapDistance);

        }
        IProjection p = this._editorMap.Projection;
        Transformation t1 = this._editorMap.Transformation;

        // The pixel rectangle is taken back through layout space and the inverse transformation
        // into geographic coordinates, to match the layer's spatial index.
        BoundingBox snapBoundingBox = p.Unproject(t1.ApplyBackward(new RectF(ldc.FromClipBoxPixelToLayout(pixelRect)), true));
        //the logical point; all points are the same for all layers in this map - no need to calculate each time again for each layer; Point/Int overload of Unproject doesn't support the transformations - so must be calculated manually
        Point geoClickPosition = p.Unproject(t1.ApplyBackward(ldc.FromClipBoxPixelToLayout(new PointF((float)pixelClickPosition.X, (float)pixelClickPosition.Y))));
        PairOf<int> result = new PairOf<int>(-1, -1);
        UserLayerView ulv = null;
        // A null view means no filtering by selection.
        if (onlySelectedObjects)
        {
          ulv = (UserLayerView)layer.CurrentUserView;
        }
        // Layer types other than polygon and line leave the result at (-1,-1).
        switch (layer.Type)
        {
          //"is smaller" means below in the data tables; the higher the number the "higher" is the object.
          case LayerType.POLYGON:
            // A null MapLayer disables the visibility check, so all objects of the layer are
            // searched.
            result = this.GetPolygonObjectAt(geoClickPosition, snapBoundingBox, layer, onlyVisibleObjects ? ml : null, ulv);
            break;
          case LayerType.LINE:
            result = this.GetLineObjectAt(new PointF((float)pixelClickPosition.X, (float)pixelClickPosition.Y), snapBoundingBox,
              new RectF(pixelRect), ldc, t1, p, layer, onlyVisibleObjects ? ml : null, ulv, maxPixelSnapDistance);            
            break;
        }
        return result;
      }
      catch
      {
        this._virtualLayout.RollbackTransaction();
        throw;
      }
      finally
      {
        this._virtualLayout.CommitTransaction();
      }
    }

    private PairOf<int> GetPolygonObjectAt(Point geoClickPosition, BoundingBox bbox, Layer l, MapLayer ml, UserLayerView ulv)
    {
      
      // The candidates come from the bounding box only. The first candidate whose containing part
      // is not a hole wins, in the order the keys are returned.
      int[] sortedIndices = l.GetOverlappingKeys_Impl(bbox);
      //found an object; needed to check "deeper" whether the containment really fits + boundings
      foreach (int ii in sortedIndices)
      {
         
          int unsortedIndex = l.GetUnsortedObjectIndex(ii);
          //only search for intersections if it's a selected object
          if (ulv == null || ulv.IsSelected_Unsorted(unsortedIndex))
          {
            
            if (ml == null || ml.IsObjectVisible_Impl(unsortedIndex))
            {
              
              IGeoObject ip = l.GetGeoObject_Unsorted_Impl(unsortedIndex);
              Point[][] parts = ip.GetCoords();
              int foundIndex = UnboundGeoObject.GetContainingPart(geoClickPosition, parts);

              //if part is a hole, keep trying; else give it back
              if (foundIndex >= 0 )
              {
                bool[] holeFlags = UnboundGeoObject.CalcHoles(parts);
                // A hit on a hole does not count as a hit on the object. The search continues with
                // the next candidate.
                if (!holeFlags[foundIndex])
                {
                  // The first value is the object's sorted index and the second is the index of
                  // the part that contains the click.
                  int foundSortedIndex = l.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
                  PairOf<int> po = new PairOf<int>(foundSortedIndex, foundIndex);
                  return po;
                }
              }
            }
          }
      }
      return new PairOf<int>(-1, -1);
    }
    #endregion
  }
}
