using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api.Routing;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Represents a layer of a project: its objects, their geometry and the table of values.
	/// Wraps the backend layer; Project.GetResource hands out one instance per key.
	/// </summary>
	public partial class Layer : ProjectResource
	{
		ILayer _backendLayer;
		ColumnCollection _Columns;
		bool _ColumnsLoaded;
		int _SelectionNesting;
		int _LocalRefs;

		#region construction and listeners
		internal Layer(Project p, ILayer il, ProjectFolder Folder)
			: base(p, il, Folder)
		{
			_backendLayer = il;
			_Columns = new ColumnCollection(this);
			InitListeners();
		}

		void InitListeners()
		{
			IUserLayerView view = _backendLayer.CurrentUserView;
			if (view == null)
				return;
			view.LayerChanged += new ChangeEventHandler(Handle_backendLayer_Changed);
			view.ColumnsFiring += new BeforeAndAfterFiringHandler(Handle_backendLayer_ColumnsFiring);
			view.UndoStackChanged += new UndoEventHandler(Handle_backendLayer_UndoStackChanged);
			_backendLayer.Reverted += new UndoEventHandler(Handle_backendLayer_Reverted);
		}

		void DetachListeners()
		{
			IUserLayerView view = _backendLayer.CurrentUserView;
			if (view == null)
				return;
			view.LayerChanged -= new ChangeEventHandler(Handle_backendLayer_Changed);
			view.ColumnsFiring -= new BeforeAndAfterFiringHandler(Handle_backendLayer_ColumnsFiring);
			view.UndoStackChanged -= new UndoEventHandler(Handle_backendLayer_UndoStackChanged);
			_backendLayer.Reverted -= new UndoEventHandler(Handle_backendLayer_Reverted);
		}

		/// <summary>
		/// Turns the backend change flags into the application's layer events.
		/// </summary>
		void Handle_backendLayer_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			LayerChangeTypes types = (LayerChangeTypes)changes;
			LayerContentChangeEventInfo info = 0;
			if ((types & LayerChangeTypes.RowsChanged) != 0) info |= LayerContentChangeEventInfo.ObjectCount;
			if ((types & LayerChangeTypes.SortOrderChanged) != 0) info |= LayerContentChangeEventInfo.ObjectSortOrder;
			// An undo reports the values it restores before the columns it takes away (the backend
			// fires its column change last), so columns the backend no longer has change the table too.
			if ((types & (LayerChangeTypes.ColumnsChanged | LayerChangeTypes.ColumnOrderChanged | LayerChangeTypes.IDColumnChanged | LayerChangeTypes.OwnerStatusChanged)) != 0
				|| (_ColumnsLoaded && _Columns.Count > _backendLayer.ColumnCount))
			{
				info |= LayerContentChangeEventInfo.TableStructure;
				_Columns.UpdateFromBackend();
				_ColumnsLoaded = true;
			}
			if (info != 0)
				Application.Raise_LayerContentChanged(this, info);
			if ((types & LayerChangeTypes.DataChanged) != 0)
				Application.Raise_LayerDataChanged(this, 0, ObjectCount - 1);
			if ((types & LayerChangeTypes.SegmentationChanged) != 0)
				Application.Raise_LayerSegmentationChanged(this);
			if ((types & LayerChangeTypes.DefaultProjectionChanged) != 0)
				Application.Raise_LayerProjectionChanged(this);
			if ((types & LayerChangeTypes.DistrictLocksChanged) != 0)
				Application.Raise_LayerDistrictingLockChanged(this, data == null ? new int[0] : Array.ConvertAll(data, d => Convert.ToInt32(d)));
			if ((types & LayerChangeTypes.NameChanged) != 0)
				Application.Raise_ResourceRenamed(Key, Name);
			if ((types & LayerChangeTypes.ParentChanged) != 0)
				Application.Raise_ResourceFolderChanged(Key, Folder);
			if ((types & LayerChangeTypes.MetadataChanged) != 0)
				Application.Raise_ProjectResourceMetaDataChanged(this);
		}

		void Handle_backendLayer_ColumnsFiring(bool complete)
		{
			if (complete)
			{
				_Columns.UpdateFromBackend();
				_ColumnsLoaded = true;
				Application.Raise_AfterLayerColumnsChange(this);
			}
			else
			{
				Application.Raise_BeforeLayerColumnsChange(this);
			}
		}

		void Handle_backendLayer_UndoStackChanged(object sender)
		{
			Application.Raise_UndoStackChanged(this);
		}

		void Handle_backendLayer_Reverted(object sender)
		{
			_Columns.UpdateFromBackend();
			Application.Raise_ResourceReverted(this);
		}

		void RaiseSelectionChanged()
		{
			IUserLayerView view = _backendLayer.CurrentUserView;
			int[] indices = view.SelectionChangedIndices;
			Application.Raise_LayerSelectionChanged(this, indices);
			view.ResetSelectionChanges();
		}

		internal override void Open()
		{
			_backendLayer.OpenOnce();
			OpenLocal();
		}

		void OpenLocal()
		{
			OpenInstances = OpenInstances + 1;
			// A first load reads the columns again: those of an earlier load were disposed on closing.
			if (!_ColumnsLoaded || OpenInstances == 1)
				Refresh();
			if (OpenInstances == 1)
				Application.Raise_AfterLoadResource(this);
		}

		internal override void Close()
		{
			_backendLayer.CloseOnce();
			CloseLocal();
		}

		void CloseLocal()
		{
			if (OpenInstances > 0)
				OpenInstances = OpenInstances - 1;
		}

		internal override void ThrowAway()
		{
			DetachListeners();
			_Columns.Clear();
		}

		/// <summary>
		/// Counts the layer open here while a map layer, table or chart of an open layout shows its
		/// data. The backend element holds the backend layer itself for each open instance of its
		/// layout: opened once more, the layer would count as open elsewhere.
		/// </summary>
		internal void AddLocalRef()
		{
			_LocalRefs++;
			OpenLocal();
		}

		/// <summary>
		/// Ends what AddLocalRef began.
		/// </summary>
		internal void RemoveLocalRef()
		{
			if (_LocalRefs == 0)
				return;
			_LocalRefs--;
			CloseLocal();
		}

		/// <summary>
		/// Marks the layer as part of a background project: its backend changes then raise no
		/// events of the application, which only reports on the open project.
		/// </summary>
		internal void DefineAsBackgroundLayer()
		{
			DetachListeners();
		}

		/// <summary>
		/// Called once for a base layer after layers derived from it appeared in the project.
		/// </summary>
		internal void DerivedLayerCreated()
		{
			Application.Raise_LayerContentChanged(this, LayerContentChangeEventInfo.TableStructure);
		}

		/// <summary>
		/// Reads the columns from the backend again.
		/// </summary>
		public void Refresh()
		{
			_Columns.UpdateFromBackend();
			_ColumnsLoaded = true;
		}
		#endregion

		#region wrapped backend
		/// <summary>Gets the backend layer.</summary>
		public ILayer InternalLayer { get { return _backendLayer; } }
		/// <summary>Gets the backend layer.</summary>
		public ILayer BackendLayer { get { return _backendLayer; } }

		/// <summary>
		/// The API wrapper of a backend layer of this project, or null.
		/// </summary>
		Layer Wrap(ILayer il)
		{
			if (il == null)
				return null;
			return Project.GetResource(il.Key) as Layer;
		}

		/// <summary>
		/// The API wrapper of a backend column, looked up in the wrapper of its layer.
		/// </summary>
		Column Wrap(IColumn ic)
		{
			if (ic == null)
				return null;
			Layer layer = (ic.Layer == null || ic.Layer == _backendLayer) ? this : Wrap(ic.Layer);
			if (layer == null)
				return null;
			return layer.Columns[ApiTools.ToApiColumnKey(ic.ColumnID)];
		}

		IColumn BackendColumn(string columnKey)
		{
			Column column = Columns[columnKey];
			if (column == null)
				throw new RegioApplicationException(ExceptionReason.InvalidColumnKey, columnKey);
			return column.BackendColumn;
		}

		static int[] ColumnIDs(Column[] columns)
		{
			if (columns == null)
				return new int[0];
			int[] ids = new int[columns.Length];
			for (int i = 0; i < columns.Length; i++)
				ids[i] = columns[i].BackendColumn.ColumnID;
			return ids;
		}

		static IRoutingIndex[] RoutingIndices(IRoutingProvider[] providers)
		{
			IRoutingIndex[] indices = new IRoutingIndex[providers.Length];
			for (int i = 0; i < providers.Length; i++)
				indices[i] = providers[i].InternalRouter;
			return indices;
		}
		#endregion

		#region properties
		/// <summary>Gets the type of the layer.</summary>
		public LayerType Type { get { return ApiTools.ToApi(_backendLayer.Type); } }

		/// <summary>Gets the number of objects.</summary>
		public int ObjectCount { get { return _backendLayer.ObjectCount; } }

		/// <summary>Gets the columns of the layer table.</summary>
		public ColumnCollection Columns
		{
			get
			{
				if (!_ColumnsLoaded)
					Refresh();
				return _Columns;
			}
		}

		/// <summary>Gets the columns as they are stored, without loading the layer.</summary>
		public UnloadedColumnCollection GetUnloadedColumns()
		{
			return new UnloadedColumnCollection(this);
		}

		/// <summary>Gets the ID column.</summary>
		public Column IdColumn { get { return Wrap(_backendLayer.IDColumn); } }

		/// <summary>Gets the index of the ID column, -1 if there is none.</summary>
		public int IdColumnIndex
		{
			get
			{
				Column column = IdColumn;
				return column == null ? -1 : column.Index;
			}
		}

		/// <summary>True if the ID column holds unique, non-empty values.</summary>
		public bool IdColumnValuesOk
		{
			get { return _backendLayer.IDColumn != null && _backendLayer.IDColumn.ValuesOkayForID(); }
		}

		/// <summary>Gets or sets the column that names the owner of each object.</summary>
		public Column OwnerColumn
		{
			get { return Wrap(_backendLayer.OwnerColumn); }
			set { _backendLayer.OwnerColumn = value == null ? null : value.BackendColumn; }
		}

		/// <summary>Gets the index of the owner column, -1 if there is none.</summary>
		public int OwnerColumnIndex
		{
			get
			{
				Column column = OwnerColumn;
				return column == null ? -1 : column.Index;
			}
		}

		/// <summary>Gets the column of the member layer that names the objects of this layer.</summary>
		public Column MemberColumn { get { return Wrap(_backendLayer.MemberColumn); } }

		/// <summary>Gets the layer whose objects this layer aggregates, or null.</summary>
		public Layer MemberLayer { get { return Wrap(_backendLayer.MemberLayer); } }

		/// <summary>Gets the layer that aggregates the objects of this layer, or null.</summary>
		public Layer OwnerLayer { get { return Wrap(_backendLayer.OwnerLayer); } }

		/// <summary>Gets the other layers that can aggregate the objects of this layer.</summary>
		public System.Collections.ObjectModel.Collection<Layer> AlternativeOwnerLayers
		{
			get
			{
				System.Collections.ObjectModel.Collection<Layer> result = new System.Collections.ObjectModel.Collection<Layer>();
				IProjectMemberCollection owners = _backendLayer.AlternativeOwnerLayers;
				if (owners != null)
				{
					foreach (IProjectMember member in owners)
					{
						Layer layer = Wrap(member as ILayer);
						if (layer != null)
							result.Add(layer);
					}
				}
				return result;
			}
		}

		/// <summary>True if this layer is an owner layer of its member layer that is not the active one.</summary>
		public bool IsAlternativeOwner
		{
			get
			{
				ILayer member = _backendLayer.MemberLayer;
				return member != null && member.OwnerLayer != _backendLayer;
			}
		}

		/// <summary>Gets the lowest layer of the aggregation structure this layer belongs to.</summary>
		public Layer BaseLayer
		{
			get
			{
				Layer layer = this;
				while (layer.MemberLayer != null)
					layer = layer.MemberLayer;
				return layer;
			}
		}

		/// <summary>True if the layer aggregates no other layer of its project (outside a project: no other layer).</summary>
		public bool IsBaseLayer { get { return Project == null ? _backendLayer.MemberLayer == null : MemberLayer == null; } }

		/// <summary>Gets the number of layers below this one in its aggregation structure.</summary>
		public int StructureLevel
		{
			get
			{
				int level = 0;
				for (ILayer l = _backendLayer.MemberLayer; l != null; l = l.MemberLayer)
					level++;
				return level;
			}
		}

		/// <summary>Gets this layer and its owner layers upwards, the base first.</summary>
		public Layer[] CreateStructure()
		{
			List<Layer> result = new List<Layer>();
			for (Layer layer = BaseLayer; layer != null; layer = layer.OwnerLayer)
				result.Add(layer);
			return result.ToArray();
		}

		/// <summary>True if this layer is an owner layer (at any level) of the given layer.</summary>
		public bool IsOwnerLayerOf(Layer layer)
		{
			return layer != null && _backendLayer.IsAncestorOf(layer.InternalLayer);
		}

		/// <summary>True if this layer is an owner layer (at any level) of the layer with the key.</summary>
		public bool IsOwnerLayerOf(string layerKey)
		{
			return IsOwnerLayerOf(Project.GetResource(layerKey) as Layer);
		}

		/// <summary>True if this layer is a member layer (at any level) of the given layer.</summary>
		public bool IsMemberLayerOf(Layer layer)
		{
			return layer != null && layer.IsOwnerLayerOf(this);
		}

		/// <summary>Gets or sets whether the polygons are built of shared segments.</summary>
		public bool IsSegmented { get { return _backendLayer.Segmented; } }

		/// <summary>Makes the polygons of the layer use shared segments, or not.</summary>
		public void SetSegmentation(bool segmented)
		{
			_backendLayer.Segmented = segmented;
			Application.Raise_LayerSegmentationChanged(this);
		}

		/// <summary>Gets or sets the default projection of the layer.</summary>
		public Projection DefaultProjection
		{
			get { return _backendLayer.DefaultProjection == null ? null : new Projection(_backendLayer.DefaultProjection); }
			set { _backendLayer.DefaultProjection = value == null ? null : value.InternalProjection; }
		}

		/// <summary>Gets the number of numeric columns.</summary>
		public int NumericColumnCount
		{
			get
			{
				int count = 0;
				foreach (Column column in Columns)
				{
					if (column.Type != LayerColumnType.String)
						count++;
				}
				return count;
			}
		}

		/// <summary>True if the table has a numeric column.</summary>
		public bool HasNumericColumns { get { return NumericColumnCount > 0; } }

		/// <summary>Gets or sets the column whose values are hyperlinks (kept in the metadata).</summary>
		public Column HyperLinkColumn
		{
			get
			{
				string key;
				if (!Metadata.TryGetValue("HyperLinkColumn", out key))
					return null;
				return Columns[key];
			}
			set
			{
				if (value == null)
					Metadata.Remove("HyperLinkColumn");
				else
					Metadata["HyperLinkColumn"] = value.Key;
			}
		}

		/// <summary>True if the layer can match imported data by more than its ID.</summary>
		public bool SupportsAdditionalMatchings { get { return _backendLayer.SupportsAdditionalMatchings; } }
		#endregion

		#region objects
		/// <summary>Gets the key of the object at an index.</summary>
		public int GetObjectKey(int index) { return _backendLayer.GetObjectKey(index); }

		/// <summary>Gets the index of the object with a key.</summary>
		public int GetObjectIndex(int key) { return _backendLayer.GetSortedObjectIndex(key); }

		/// <summary>True if the index addresses an object.</summary>
		public bool IsObjectIndexValid(int index) { return index >= 0 && index < ObjectCount; }

		/// <summary>Gets the keys of all objects.</summary>
		public int[] GetAllObjectKeys() { return _backendLayer.GetAllObjectKeys(); }

		/// <summary>Gets the keys of the member objects of an owner object.</summary>
		public int[] GetMemberKeys(int ownerKey) { return _backendLayer.GetMemberKeys(ownerKey); }

		/// <summary>Gets the number of member objects of an owner object.</summary>
		public int GetMemberCount(int ownerIndex) { return _backendLayer.GetMemberCount(ownerIndex); }

		/// <summary>Gets the centroid of an object in geo coordinates.</summary>
		public Point GetObjectCentroid(int index) { return _backendLayer.GetObjectCentroid(index); }

		/// <summary>Gets the bounding box of an object.</summary>
		public GeoBox GetGeoObjectBox(int index) { return new GeoBox(_backendLayer.GetGeoObjectBox(index)); }

		/// <summary>Gets the area of an object in the square of the distance display unit (the Backend gives square metres).</summary>
		public double GetGeoArea(int index) { return UnitConverter.ConvertArea(SymeLor.GeoMarketing.Shared.GeoLengthUnit.Meter, (SymeLor.GeoMarketing.Shared.GeoLengthUnit)Application.Settings.DistanceDisplayUnits, _backendLayer.GetGeoArea(index)); }

		/// <summary>Gets the bounding box of several objects: the boxes of all of them merged.</summary>
		public GeoBox GetGeoObjectBox(int[] indices)
		{
			GeoBox box = GetGeoObjectBox(indices[0]);
			for (int i = 1; i < indices.Length; i++)
				box.Merge(GetGeoObjectBox(indices[i]));
			return box;
		}

		/// <summary>Gets the area of several objects together.</summary>
		public double GetGeoArea(int[] indices)
		{
			double area = 0;
			foreach (int index in indices)
				area += GetGeoArea(index);
			return area;
		}

		/// <summary>Gets the parts of an object, each as a list of geo coordinates.</summary>
		public Point[][] GetGeoObjectCoordinates(int index)
		{
			IGeoObject geoObject = _backendLayer.GetGeoObject(index);
			return geoObject == null ? new Point[0][] : geoObject.GetCoords();
		}

		/// <summary>Gets the length of a line object in the distance display unit (the Backend gives metres).</summary>
		public double GetGeoLength(int index) { return UnitConverter.Convert(SymeLor.GeoMarketing.Shared.GeoLengthUnit.Meter, (SymeLor.GeoMarketing.Shared.GeoLengthUnit)Application.Settings.DistanceDisplayUnits, _backendLayer.GetGeoLength(index)); }

		/// <summary>Gets the summed length of line objects.</summary>
		public double GetGeoLength(int[] indices)
		{
			double length = 0;
			foreach (int index in indices)
				length += GetGeoLength(index);
			return length;
		}

		/// <summary>Gets the key of the object at an index; an invalid index (such as the constant keys) is returned as it is.</summary>
		public int GetObjectKey_AllowInvalidIndex(int index)
		{
			return IsObjectIndexValid(index) ? GetObjectKey(index) : index;
		}

		/// <summary>True if an object has the key.</summary>
		public bool ObjectKeyExists(int key) { return GetObjectIndex(key) >= 0; }

		/// <summary>Replaces the geometry of an object.</summary>
		public void SetGeoObjectCoordinates(int index, Point[][] parts)
		{
			_backendLayer.SetGeoObject(index, NewGeoObject(parts));
		}

		/// <summary>Gets the key of the polygon at a geo point, -1 if there is none.</summary>
		public int GetPolygonKeyAt(Point geoPoint) { return _backendLayer.GetPolygonKeyAt(geoPoint); }

		/// <summary>Gets the keys of the objects of this layer that overlap the given objects of another layer.</summary>
		public int[] GetOverlappedObjectKeys(Layer layer, int[] keys, bool showProgress)
		{
			return _backendLayer.GetOverlappedObjectKeys(layer.InternalLayer, keys, showProgress, null);
		}

		/// <summary>Adds an object with one part (a point, a line or a polygon).</summary>
		public int AddGeoObject(Point[] coordinates)
		{
			return AddGeoObject(new Point[][] { coordinates });
		}

		/// <summary>Adds an object with several parts.</summary>
		public int AddGeoObject(Point[][] parts)
		{
			return _backendLayer.InsertGeoObject(NewGeoObject(parts));
		}

		/// <summary>
		/// The repaired object with the centroid the Backend gives an imported one: a polygon's lies
		/// inside it at its area centroid, a line's on its longest part. A point keeps the mean of its
		/// vertices (the Backend's spherical mean moves it by a rounding step).
		/// </summary>
		UnboundGeoObject NewGeoObject(Point[][] parts)
		{
			UnboundGeoObject geoObject = new UnboundGeoObject(parts, Centroid(parts));
			geoObject.Repair(_backendLayer.Type);
			if (_backendLayer.Type != SymeLor.GeoMarketing.Shared.LayerType.Point)
				geoObject.CalcCentroid(_backendLayer.Type);
			return geoObject;
		}

		static Point Centroid(Point[][] parts)
		{
			long x = 0, y = 0, n = 0;
			foreach (Point[] part in parts)
			{
				foreach (Point p in part)
				{
					x += p.X;
					y += p.Y;
					n++;
				}
			}
			return n == 0 ? Point.Empty : new Point((int)(x / n), (int)(y / n));
		}

		/// <summary>Adds a point object at a geocoded address.</summary>
		public int AddAddressPoint(AddressGeocodeResult address)
		{
			return AddGeoObject(new Point[] { ApiTools.ToInterfaces(address).GeoPosition });
		}

		/// <summary>Deletes an object, or with index -2 the selected objects and with -3 all objects, in one transaction.</summary>
		public void DeleteObjects(int index)
		{
			_backendLayer.DeleteObject(index);
		}

		/// <summary>Copies objects with their values into another layer.</summary>
		public void CopyObjectsTo(Layer target, int[] objectKeys)
		{
			_backendLayer.CopyObjectsTo(target.InternalLayer, null, objectKeys);
		}

		/// <summary>Copies the layer into a project.</summary>
		public Layer DuplicateToProject(Project project)
		{
			ILayer copy = _backendLayer.DuplicateToProject(project.InternalProject);
			project.Refresh();
			return (Layer)project.GetResource(copy.Key);
		}

		/// <summary>
		/// Creates a polygon layer with the Voronoi cell of each point of this layer, clipped to
		/// the polygons of the bounding layer. A null projection takes the bounding layer's.
		/// </summary>
		public Layer CreateVoronoiLayer(Layer boundingLayer, string name, Projection projection)
		{
			ILayer voronoi = _backendLayer.CreateVoronoiLayer(boundingLayer.InternalLayer, name, projection == null ? null : projection.InternalProjection, false);
			Project.Refresh();
			return (Layer)Project.GetResource(voronoi.Key);
		}
		#endregion

		#region object layer elements
		/// <summary>Adds a polygon element, given in map coordinates of the projection.</summary>
		public LayoutElement AddPolygon(PointF[] polygon, Projection projection)
		{
			int index = _backendLayer.AddPolygon(projection.InternalProjection.Unproject(polygon, new Point[polygon.Length]));
			return GetObjectLayerElement(index);
		}

		/// <summary>Adds a polyline element, given in map coordinates of the projection.</summary>
		public LayoutElement AddPolyline(PointF[] polyline, Projection projection)
		{
			int index = _backendLayer.AddPolyline(projection.InternalProjection.Unproject(polyline, new Point[polyline.Length]));
			return GetObjectLayerElement(index);
		}

		/// <summary>Adds a rectangle element, given in map coordinates of the projection.</summary>
		public LayoutElement AddRectangle(RectF mapRect, Projection projection)
		{
			return GetObjectLayerElement(_backendLayer.AddRectangle(mapRect, projection.InternalProjection));
		}

		/// <summary>Adds a rectangle element with round corners.</summary>
		public LayoutElement AddRoundRectangle(RectF mapRect, float roundRadius, Projection projection)
		{
			return GetObjectLayerElement(_backendLayer.AddRoundedRectangle(mapRect, roundRadius, projection.InternalProjection));
		}

		/// <summary>Adds an ellipse element.</summary>
		public LayoutElement AddEllipse(RectF mapRect, Projection projection)
		{
			return GetObjectLayerElement(_backendLayer.AddEllipse(mapRect, projection.InternalProjection));
		}

		/// <summary>Adds a text element.</summary>
		public TextElement AddText(RectF mapRect, Projection projection, string text, RgFont font)
		{
			// The font's size is given in points and kept in layout units, as Page.AddText does.
			FontDescription internalFont = font.InternalFont;
			internalFont.Size = (float)UnitConverter.PointToLayoutUnits(internalFont.Size);
			return (TextElement)GetObjectLayerElement(_backendLayer.AddText(mapRect, projection.InternalProjection, text, internalFont,
				ApiTools.ToBackendTextElementCategory(TextElementCategory.Standard)));
		}

		/// <summary>Adds an image element from image data.</summary>
		public ImageElement AddImage(RectF mapRect, Projection projection, byte[] imageData)
		{
			return (ImageElement)GetObjectLayerElement(_backendLayer.AddImage(mapRect, projection.InternalProjection, imageData));
		}

		/// <summary>Adds an image element from an image file.</summary>
		public ImageElement AddImage(RectF mapRect, Projection projection, string filename)
		{
			return (ImageElement)GetObjectLayerElement(_backendLayer.AddImage(mapRect, projection.InternalProjection, filename));
		}

		/// <summary>Adds an OLE element from a data object (drag and drop, clipboard).</summary>
		public OleElement AddOleObject(RectF mapRect, System.Runtime.InteropServices.ComTypes.IDataObject dataObject, Projection projection)
		{
			return (OleElement)GetObjectLayerElement(_backendLayer.AddOleObject(mapRect, projection.InternalProjection, dataObject));
		}

		/// <summary>Adds an OLE element from the insert object dialog.</summary>
		public OleElement AddOleObject(RectF mapRect, SymeLor.GeoMarketing.Shared.WinTypes.OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, Projection projection, out bool activateImmediately)
		{
			return (OleElement)GetObjectLayerElement(_backendLayer.AddOleObject(mapRect, projection.InternalProjection, oleData, filenameBuffer, out activateImmediately));
		}

		/// <summary>Groups elements of an object layer.</summary>
		public GroupElement GroupElements(int[] keys)
		{
			int key = _backendLayer.Group(keys);
			return (GroupElement)SearchObjectLayerElement(key);
		}

		/// <summary>Gets the element of an object layer at an object index.</summary>
		public LayoutElement GetObjectLayerElement(int index)
		{
			ILayoutElement element = _backendLayer.GetElement(index);
			return element == null ? null : CreateElement(element);
		}

		/// <summary>Gets the element of an object layer with an object key, or null.</summary>
		public LayoutElement SearchObjectLayerElement(int key)
		{
			int index = GetObjectIndex(key);
			return index < 0 ? null : GetObjectLayerElement(index);
		}

		/// <summary>Moves elements of an object layer.</summary>
		public void ShiftObjectLayerElements(int[] keys, VectorF shift, Projection projection)
		{
			_backendLayer.ShiftElements(keys, shift, projection.InternalProjection);
		}

		/// <summary>Stretches elements of an object layer.</summary>
		public void StretchObjectLayerElements(int[] keys, VectorF stretch, LayoutElementStretchType type, bool proportional, Projection projection)
		{
			_backendLayer.StretchElements(keys, stretch, ApiTools.ToShared(type), proportional, projection.InternalProjection);
		}

		LayoutElement CreateElement(ILayoutElement element)
		{
			switch (element.Type)
			{
				case LayoutElementType.Polygon: return new PolygonElement((IPolygonElement)element, this);
				case LayoutElementType.Polyline: return new PolylineElement((IPolylineElement)element, this);
				case LayoutElementType.Rectangle: return new RectangleElement((IRectangleElement)element, this);
				case LayoutElementType.RoundRectangle: return new RoundRectangleElement((IRectangleElement)element, this);
				case LayoutElementType.Ellipse: return new EllipseElement((IEllipseElement)element, this);
				case LayoutElementType.Group: return new GroupElement((IGroupElement)element, this);
				case LayoutElementType.Text: return new TextElement((ITextElement)element, this);
				case LayoutElementType.Ole: return new OleElement((IOleElement)element, this);
				case LayoutElementType.Image: return new ImageElement((IImageElement)element, this);
				default: return null;
			}
		}
		#endregion

		#region columns
		/// <summary>Inserts a column; a negative position appends it.</summary>
		public Column InsertColumn(string name, LayerColumnType type, int position)
		{
			return InsertColumn(name, type, position, type == LayerColumnType.String ? 50 : 0);
		}

		/// <summary>Inserts a column of a length; a negative position appends it.</summary>
		public Column InsertColumn(string name, LayerColumnType type, int position, int length)
		{
			if (position < 0 || position > _backendLayer.ColumnCount)
				position = _backendLayer.ColumnCount;
			IColumn column = _backendLayer.AddColumn(position, name, ApiTools.ToSharedColumnType(type), length);
			Refresh();
			return Wrap(column);
		}

		/// <summary>
		/// Deletes columns. A BeforeDeleteColumns handler can cancel the deletion of all of them
		/// before any is removed.
		/// </summary>
		public void DeleteColumns(params Column[] columns)
		{
			CancelEventArgs cea = new CancelEventArgs(false);
			Application.Raise_BeforeDeleteColumns(columns, cea);
			if (cea.Cancel)
				return;
			foreach (Column column in columns)
				_backendLayer.RemoveColumn(column.BackendColumn.ColumnID);
			Refresh();
		}

		/// <summary>Moves a column to a position.</summary>
		public void SetColumnPosition(Column column, int position)
		{
			_backendLayer.SetColumnPosition(column.BackendColumn.ColumnID, position);
			Refresh();
		}

		/// <summary>
		/// Returns the name unchanged if no column has it, else "name (1)", "name (2)" and so on.
		/// </summary>
		public string GetUniqueColumnName(string name)
		{
			string newName = name;
			for (int i = 1; Columns.GetFirstColumnWithName(newName) != null; i++)
				newName = name + " (" + i + ")";
			return newName;
		}
		#endregion

		#region values
		/// <summary>Gets the value of a column at an object index.</summary>
		public object GetValue(int index, int columnIndex) { return _backendLayer[columnIndex, index]; }

		/// <summary>Gets the values of all columns at an object index.</summary>
		public object[] GetValues(int index)
		{
			object[] values = new object[_backendLayer.ColumnCount];
			for (int i = 0; i < values.Length; i++)
				values[i] = _backendLayer[i, index];
			return values;
		}

		/// <summary>Sets the value of a column at an object index.</summary>
		public void SetValue(int index, int columnIndex, object value)
		{
			try
			{
				_backendLayer[columnIndex, index] = value;
			}
			catch (Exception e)
			{
				RegioApplication.HandleBackendException(e);
			}
		}

		/// <summary>Starts setting many values: one undo step until EndSetValues.</summary>
		public void BeginSetValues(Column[] columns)
		{
			StartTransaction("TA_SetValues");
		}

		/// <summary>Ends what BeginSetValues began.</summary>
		public void EndSetValues()
		{
			CommitTransaction();
		}

		/// <summary>Gets the value of a column at an object index as the table shows it.</summary>
		public string GetFormattedValue(int index, int columnIndex) { return _backendLayer.GetFormattedValue(columnIndex, index); }

		/// <summary>Gets the shown value of a numeric column at an object index, with its bounds.</summary>
		public decimal GetDisplayValue(int index, int columnIndex, out decimal minimum, out decimal maximum)
		{
			DisplayedValueAndBounds value = _backendLayer.GetDisplayedValue(columnIndex, index);
			minimum = value.Minimum;
			maximum = value.Maximum;
			return value.Value;
		}

		/// <summary>Gets the shown value of a column at an object index as text, empty when null.</summary>
		public string GetFormattedDisplayValue(int index, int columnIndex)
		{
			DisplayedValueAndBounds value = _backendLayer.GetDisplayedValue(columnIndex, index);
			return value.IsNull ? "" : Columns[columnIndex].BackendColumn.Format(value.Value);
		}

		/// <summary>Formats a value as a column shows it.</summary>
		public string FormatValue(object value, int columnIndex) { return Columns[columnIndex].BackendColumn.Format(value); }

		/// <summary>Tells the backend which rows are read next.</summary>
		public void CacheHint(int firstRow, int rowCount) { _backendLayer.CacheHint(firstRow, rowCount); }

		/// <summary>
		/// True if the value may be changed: not in a locked column, and for the owner column
		/// only when the object's assignment is not locked.
		/// </summary>
		public bool IsValueChangeAllowed(int index, int columnIndex)
		{
			Column column = Columns[columnIndex];
			if (column == null || column.BackendColumn.IsLocked)
				return false;
			if (column.BackendColumn.IsOwnerColumn)
				return !_backendLayer.IsObjectAggregationLocked(index);
			return true;
		}

		/// <summary>True if the owner object with that ID is locked against new members.</summary>
		public bool IsNewOwnerValueLocked(Column ownerColumn, string ownerId)
		{
			ILayer owner = ownerColumn.BackendColumn.OwnerLayer;
			if (owner == null || owner.IDColumn == null)
				return false;
			int idIndex = -1;
			for (int i = 0; i < owner.ColumnCount; i++)
				if (owner.GetColumn(i) == owner.IDColumn)
					idIndex = i;
			int ownerIndex = owner.FindValue(idIndex, ownerId);
			return ownerIndex >= 0 && owner.IsObjectAggregationLocked(ownerIndex);
		}

		/// <summary>True if the object's assignment to its owner is locked.</summary>
		public bool GetDistrictingLockFlag(int index) { return _backendLayer.IsObjectAggregationLocked(index); }

		/// <summary>Counts the given objects per value.</summary>
		public int[] CountObjectsWithValues(string columnKey, object[] values, int[] objectKeys)
		{
			int[] counts = new int[values.Length];
			BackendColumn(columnKey).CountValues(values, counts, objectKeys);
			return counts;
		}

		/// <summary>Counts the given objects per range.</summary>
		public int[] CountSelectedObjectsInRanges(string columnKey, Range[] ranges, RangeBoundsMode boundsMode, int[] objectKeys)
		{
			int[] counts = new int[ranges.Length];
			BackendColumn(columnKey).CountPartition(ToCategories(ranges, boundsMode), counts, objectKeys);
			return counts;
		}

		internal static CategoryRange[] ToCategories(Range[] ranges, RangeBoundsMode boundsMode)
		{
			CategoryRange[] categories = new CategoryRange[ranges.Length];
			for (int i = 0; i < ranges.Length; i++)
			{
				categories[i].LowerBound = ranges[i].LowValue;
				categories[i].UpperBound = ranges[i].HighValue;
				categories[i].InclusionMode = ApiTools.ToInterfaces(boundsMode);
			}
			return categories;
		}

		/// <summary>Computes the bounds of the ranges for a column.</summary>
		public void CreateRanges(string columnKey, RangeCalcMode calcMode, RangeBoundsMode boundsMode, Range[] ranges)
		{
			CreateRanges(BackendColumn(columnKey), calcMode, boundsMode, ranges, null);
		}

		internal static void CreateRanges(IColumn column, RangeCalcMode calcMode, RangeBoundsMode boundsMode, Range[] ranges, IMapLayer mapLayer)
		{
			CategoryRange[] categories = ToCategories(ranges, boundsMode);
			column.CreatePartition(ApiTools.ToPartitionType(calcMode), ApiTools.ToBoundsInclusionMode(boundsMode), categories, mapLayer);
			for (int i = 0; i < ranges.Length; i++)
			{
				ranges[i].LowValue = categories[i].LowerBound;
				ranges[i].HighValue = categories[i].UpperBound;
			}
		}

		/// <summary>Gets the distinct values of a column, at most maxCount.</summary>
		public object[] GetCharacteristicValues(string columnKey, int maxCount, bool returnEmptyClass, out bool incomplete)
		{
			return BackendColumn(columnKey).GetDistinctValues(maxCount, out incomplete, null, returnEmptyClass);
		}

		/// <summary>Gets the distinct values of a column, reading at most maxObjectCount objects.</summary>
		public object[] GetCharacteristicValues(string columnKey, int maxCount, int maxObjectCount, bool returnEmptyClass, out bool incomplete)
		{
			return BackendColumn(columnKey).GetDistinctValues(maxCount, maxObjectCount, out incomplete, null, returnEmptyClass);
		}

		/// <summary>Gets the distinct values of a column among the given objects.</summary>
		public object[] GetCharacteristicValues(string columnKey, int maxCount, int maxObjectCount, out bool incomplete, bool returnEmptyClass, int[] objectKeys)
		{
			return BackendColumn(columnKey).GetDistinctValues(maxCount, maxObjectCount, out incomplete, returnEmptyClass, objectKeys);
		}

		/// <summary>Gets the distinct values of a column among the selected objects.</summary>
		public object[] GetCharacteristicValuesInSelection(string columnKey, int maxCount, out bool incomplete)
		{
			return BackendColumn(columnKey).GetDistinctValuesInSelection(maxCount, out incomplete);
		}

		/// <summary>Sums the values of a column over the given objects; returns their count.</summary>
		public int CalcStatistics(int columnIndex, int[] objectKeys, out decimal sum, out decimal minimum, out decimal maximum)
		{
			return Columns[columnIndex].BackendColumn.CalcPartialStats(objectKeys, out sum, out minimum, out maximum);
		}

		/// <summary>Minimum, maximum and average of a column over the objects at the indices.</summary>
		public void CalcStatisticsWithIndices(int columnIndex, int[] objectIndices, out decimal minimum, out decimal maximum, out decimal average)
		{
			int[] keys = new int[objectIndices.Length];
			for (int i = 0; i < keys.Length; i++)
				keys[i] = GetObjectKey(objectIndices[i]);
			decimal sum;
			int count = CalcStatistics(columnIndex, keys, out sum, out minimum, out maximum);
			average = count == 0 ? 0 : sum / count;
		}
		#endregion

		#region selection
		/// <summary>Gets the indices of the selected objects.</summary>
		public int[] SelectedIndices { get { return _backendLayer.CurrentUserView.SelectedIndices; } }
		/// <summary>Gets the keys of the selected objects.</summary>
		public int[] SelectedKeys { get { return _backendLayer.CurrentUserView.SelectedKeys; } }
		/// <summary>Gets the number of selected objects.</summary>
		public int SelectedObjectCount { get { return _backendLayer.CurrentUserView.SelectionCount; } }
		/// <summary>True if an object is selected.</summary>
		public bool IsAnySelected() { return _backendLayer.CurrentUserView.IsAnySelected(); }
		/// <summary>True if the object at the index is selected.</summary>
		public bool IsSelected(int index) { return _backendLayer.CurrentUserView.IsSelected(index); }

		/// <summary>
		/// Starts a series of selection changes; LayerSelectionChanged is raised once at the
		/// matching EndSelection.
		/// </summary>
		public void BeginSelection() { _SelectionNesting++; }

		/// <summary>Ends what BeginSelection began.</summary>
		public void EndSelection()
		{
			if (_SelectionNesting > 0 && --_SelectionNesting == 0)
				RaiseSelectionChanged();
		}

		internal void RaiseSelectionChangedIfIdle()
		{
			if (_SelectionNesting == 0)
				RaiseSelectionChanged();
		}

		/// <summary>Selects or deselects the object at an index.</summary>
		public void SelectObject(int index, bool select)
		{
			_backendLayer.CurrentUserView.SetSelected(index, select);
			RaiseSelectionChangedIfIdle();
		}

		/// <summary>Selects or deselects the object with a key.</summary>
		public void SelectObjectByKey(int key, bool select)
		{
			_backendLayer.CurrentUserView.SetSelectedByKey(key, select);
			RaiseSelectionChangedIfIdle();
		}

		/// <summary>Selects or deselects all objects.</summary>
		public void SelectAll(bool select)
		{
			if (select)
				_backendLayer.CurrentUserView.SelectAll();
			else
				_backendLayer.CurrentUserView.DeselectAll();
			RaiseSelectionChangedIfIdle();
		}

		/// <summary>Inverts the selection.</summary>
		public void ToggleSelection()
		{
			_backendLayer.CurrentUserView.ToggleAll();
			RaiseSelectionChangedIfIdle();
		}

		/// <summary>Selects the objects for which the formula holds; returns their keys.</summary>
		public int[] DoSelection(string formula)
		{
			_backendLayer.CurrentUserView.SetSelectedByFormula(formula, true);
			RaiseSelectionChangedIfIdle();
			return _backendLayer.GetMatchingKeys(formula);
		}

		/// <summary>Checks a selection formula; gives the error and its position when it is wrong.</summary>
		public bool TestSelection(string formula, out string message, out int position)
		{
			return ToResult(_backendLayer.TestSelectionFormula(formula), out message, out position);
		}

		/// <summary>Checks a formula for a result type; gives the error and its position when it is wrong.</summary>
		public bool CheckFormula(string formula, ApiFormulaDataType type, out string message, out int position)
		{
			return ToResult(_backendLayer.TestFormula(formula, ApiTools.ToInterfaces(type)), out message, out position);
		}

		static bool ToResult(ParseException e, out string message, out int position)
		{
			if (e == null)
			{
				message = "";
				position = -1;
				return true;
			}
			message = RegioApplication.StringTable.Get(e.Message);
			position = e.Position;
			return false;
		}

		/// <summary>Gives a formula in its normal form.</summary>
		public string NormalizeFormula(string formula) { return _backendLayer.NormalizeFormula(formula); }

		/// <summary>Splits a formula into its type, result type, name and parts; false if it cannot be parsed.</summary>
		public bool AnalyseFormula(string formula, out ApiFormulaType type, out ApiFormulaDataType dataType, out string name, out string[] children)
		{
			try
			{
				FormulaType ft;
				FormulaDataType fdt;
				_backendLayer.AnalyzeFormula(formula, out ft, out fdt, out name, out children);
				type = ApiTools.ToApi(ft);
				dataType = ApiTools.ToApi(fdt);
				return true;
			}
			catch (ParseException)
			{
				type = default(ApiFormulaType);
				dataType = default(ApiFormulaDataType);
				name = null;
				children = null;
				return false;
			}
		}

		/// <summary>Keeps the keys of the objects for which the formula holds.</summary>
		public int[] FilterKeys(string formula, int[] keys) { return _backendLayer.FilterKeys(formula, keys); }
		#endregion

		/// <summary>
		/// Adds for each column a new integer column (with the given name) that holds, for every
		/// object, how many objects have the same value in that column; 1 means the value is
		/// unique.
		/// </summary>
		public void FindDuplicates(Column[] columns, string[] newColumnNames)
		{
			StartTransaction("TA_FindDuplicates");
			try
			{
				for (int c = 0; c < columns.Length; c++)
				{
					int sourceIndex = columns[c].Index;
					Dictionary<string, int> counts = new Dictionary<string, int>();
					string[] values = new string[ObjectCount];
					for (int i = 0; i < values.Length; i++)
					{
						values[i] = Convert.ToString(GetValue(i, sourceIndex), System.Globalization.CultureInfo.InvariantCulture);
						int n;
						counts.TryGetValue(values[i], out n);
						counts[values[i]] = n + 1;
					}
					Column result = InsertColumn(newColumnNames[c], LayerColumnType.Integer, -1);
					int resultIndex = result.Index;
					for (int i = 0; i < values.Length; i++)
						SetValue(i, resultIndex, counts[values[i]]);
				}
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			CommitTransaction();
		}

		/// <summary>
		/// Resolves point objects that lie within distance (in metres) of each other: each such
		/// group is spread on a circle of that radius around its centre, so every point stays
		/// visible. With keepCenterPoint the first point of a group takes the centre itself.
		/// Returns the number of points moved (0 if there are no duplicates), or -1 if this is
		/// no point layer or the change failed.
		/// </summary>
		public int RemoveDuplicatePoints(double distance, bool keepCenterPoint)
		{
			if (Type != LayerType.Point)
				return -1;
			float km = (float)(distance / 1000.0);
			int count = ObjectCount;
			Point[] positions = new Point[count];
			int[] order = new int[count];
			for (int i = 0; i < count; i++)
			{
				Point[][] parts = GetGeoObjectCoordinates(i);
				positions[i] = parts.Length > 0 && parts[0].Length > 0 ? parts[0][0] : GetObjectCentroid(i);
				order[i] = i;
			}
			Array.Sort(order, delegate(int a, int b) { return positions[a].X.CompareTo(positions[b].X); });

			int moved = 0;
			bool[] grouped = new bool[count];
			StartTransaction("TA_RemoveDuplicatePoints");
			try
			{
				for (int o = 0; o < count; o++)
				{
					int first = order[o];
					if (grouped[first])
						continue;
					Point p = positions[first];
					// Only points whose longitude lies within the distance can be near enough.
					long window = Math.Abs((long)GeometryTools.MoveEast(p, km).X - p.X);
					List<int> group = new List<int>();
					group.Add(first);
					for (int n = o + 1; n < count && (long)positions[order[n]].X - p.X <= window; n++)
					{
						int other = order[n];
						if (!grouped[other] && GeometryTools.GeoDistance(p, positions[other]) <= km)
							group.Add(other);
					}
					if (group.Count < 2)
						continue;

					long x = 0, y = 0;
					foreach (int index in group)
					{
						grouped[index] = true;
						x += positions[index].X;
						y += positions[index].Y;
					}
					Point center = new Point((int)(x / group.Count), (int)(y / group.Count));
					int onCircle = keepCenterPoint ? group.Count - 1 : group.Count;
					for (int g = 0; g < group.Count; g++)
					{
						Point target = center;
						int slot = keepCenterPoint ? g - 1 : g;
						if (slot >= 0)
						{
							double angle = 2 * Math.PI * slot / onCircle;
							target = GeometryTools.MoveEast(GeometryTools.MoveNorth(center, (float)(km * Math.Cos(angle))), (float)(km * Math.Sin(angle)));
						}
						if (target != positions[group[g]])
						{
							SetGeoObjectCoordinates(group[g], new Point[][] { new Point[] { target } });
							moved++;
						}
					}
				}
			}
			catch
			{
				RollbackTransaction();
				return -1;
			}
			CommitTransaction();
			return moved;
		}

		/// <summary>
		/// Cuts the target layers to the selected objects of this layer (all of them when none
		/// is selected): objects of a target layer that overlap none of them are deleted.
		/// </summary>
		public void ReduceLayersToSelection(Layer[] targetLayers)
		{
			int[] cutKeys;
			if (IsAnySelected())
			{
				int[] selected = SelectedIndices;
				cutKeys = new int[selected.Length];
				for (int i = 0; i < selected.Length; i++)
					cutKeys[i] = GetObjectKey(selected[i]);
			}
			else
				cutKeys = GetAllObjectKeys();

			foreach (Layer target in targetLayers)
			{
				if (target == null || target == this)
					continue;
				Dictionary<int, bool> keep = new Dictionary<int, bool>();
				foreach (int key in target.GetOverlappedObjectKeys(this, cutKeys, true))
					keep[key] = true;
				target.StartTransaction("TA_ReduceLayersToSelection");
				try
				{
					for (int i = target.ObjectCount - 1; i >= 0; i--)
					{
						if (!keep.ContainsKey(target.GetObjectKey(i)))
							target.DeleteObjects(i);
					}
				}
				catch
				{
					target.RollbackTransaction();
					throw;
				}
				target.CommitTransaction();
			}
		}

		#region sorting and finding
		/// <summary>
		/// Sorts the table by columns. Descending columns are passed to the backend as the
		/// complement of their index; SelectedToTop moves the selected objects up.
		/// </summary>
		public void SortTable(Column[] columns, ColumnSortMode mode)
		{
			if (mode == ColumnSortMode.SelectedToTop || columns == null)
			{
				_backendLayer.CurrentUserView.MoveSelectedToTop();
				return;
			}
			ColumnSortMode[] modes = new ColumnSortMode[columns.Length];
			for (int i = 0; i < modes.Length; i++)
				modes[i] = mode;
			SortTable(columns, modes, false);
		}

		/// <summary>Sorts the table by columns, each in its own direction.</summary>
		public void SortTable(Column[] columns, ColumnSortMode[] modes, bool selectedToTop)
		{
			_backendLayer.Sort(SortIndices(columns, modes));
			if (selectedToTop)
				_backendLayer.CurrentUserView.MoveSelectedToTop();
		}

		static int[] SortIndices(Column[] columns, ColumnSortMode[] modes)
		{
			if (columns == null)
				return new int[0];
			int[] indices = new int[columns.Length];
			for (int i = 0; i < columns.Length; i++)
				indices[i] = modes != null && i < modes.Length && modes[i] == ColumnSortMode.Down ? ~columns[i].Index : columns[i].Index;
			return indices;
		}

		/// <summary>Gets a sorted view of the table; null columns give the table's own order.</summary>
		public SortedLayerView GetSortedView(Column[] columns)
		{
			return new SortedLayerView(_backendLayer.GetResortedLayerView(SortIndices(columns, null)));
		}

		/// <summary>Gets the index of the first object whose column holds the value, -1 if none.</summary>
		public int FindValue(int columnIndex, object value) { return _backendLayer.FindValue(columnIndex, value); }

		/// <summary>
		/// Finds the next match of a text in the columns, after the given match; gives the match
		/// (index -1 when none is left).
		/// </summary>
		public void FindValue(string value, string[] columnKeys, FindFlags flags, ref int matchIndex, ref string matchColumnKey)
		{
			int[] ids = new int[columnKeys.Length];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
			int matchColumn = matchColumnKey == null ? -1 : ApiTools.ToBackendColumnKey(matchColumnKey);
			_backendLayer.FindValue(value, ids, (SymeLor.GeoMarketing.Shared.FindFlags)flags, ref matchIndex, ref matchColumn);
			matchColumnKey = matchIndex < 0 ? null : ApiTools.ToApiColumnKey(matchColumn);
		}

		/// <summary>
		/// FindValue among the objects with the given keys only, matching as the backend does;
		/// matchIndex is a position in objectKeys (-1 to start anew).
		/// </summary>
		public void FindValue(string value, string[] columnKeys, int[] objectKeys, FindFlags flags, ref int matchIndex, ref string matchColumnKey)
		{
			FindFlags mode = flags & (FindFlags.StartOfField | FindFlags.PartOfField);
			if (string.IsNullOrEmpty(value))
			{
				if (mode != FindFlags.WholeField)
				{
					matchIndex = -1;
					matchColumnKey = null;
					return;
				}
				value = "";
			}
			bool caseSensitive = (flags & FindFlags.CaseSensitive) != 0;
			if (!caseSensitive)
				value = value.ToLower();
			bool backwards = (flags & FindFlags.Backwards) != 0;
			int step = backwards ? -1 : 1;

			int lastColumn = matchIndex >= 0 && matchColumnKey != null ? Array.IndexOf(columnKeys, matchColumnKey) : -1;
			int pos, c;
			if (lastColumn >= 0)
			{
				// Goes on in the row of the last match, after its column.
				pos = matchIndex;
				c = lastColumn + step;
			}
			else
			{
				pos = matchIndex < 0 ? (backwards ? objectKeys.Length - 1 : 0) : matchIndex + step;
				c = backwards ? columnKeys.Length - 1 : 0;
			}
			for (; pos >= 0 && pos < objectKeys.Length; pos += step, c = backwards ? columnKeys.Length - 1 : 0)
			{
				int index = GetObjectIndex(objectKeys[pos]);
				if (index < 0 || ((flags & FindFlags.OnlySelected) != 0 && !IsSelected(index)))
					continue;
				for (; c >= 0 && c < columnKeys.Length; c += step)
				{
					Column column = Columns[columnKeys[c]];
					if (column == null)
						continue;
					string cell = GetFormattedValue(index, column.Index) ?? "";
					if (!caseSensitive)
						cell = cell.ToLower();
					bool hit = mode == FindFlags.WholeField ? cell.Equals(value, StringComparison.Ordinal)
						: mode == FindFlags.StartOfField ? cell.StartsWith(value, StringComparison.Ordinal)
						: mode == FindFlags.PartOfField && cell.IndexOf(value, StringComparison.Ordinal) >= 0;
					if (hit)
					{
						matchIndex = pos;
						matchColumnKey = columnKeys[c];
						return;
					}
				}
			}
			matchIndex = -1;
			matchColumnKey = null;
		}

		/// <summary>Replaces a text in one value.</summary>
		public void Replace(string value, string replacement, string columnKey, int index, FindFlags flags)
		{
			_backendLayer.Replace(value, replacement, ApiTools.ToBackendColumnKey(columnKey), index, (SymeLor.GeoMarketing.Shared.FindFlags)flags);
		}

		/// <summary>Replaces a text in all values of the columns; returns the number of replacements.</summary>
		public int ReplaceGlobally(string value, string replacement, string[] columnKeys, FindFlags flags)
		{
			int[] ids = new int[columnKeys.Length];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = ApiTools.ToBackendColumnKey(columnKeys[i]);
			return _backendLayer.ReplaceGlobally(value, replacement, ids, (SymeLor.GeoMarketing.Shared.FindFlags)flags);
		}

		/// <summary>
		/// ReplaceGlobally among the objects with the given keys only; returns the number of
		/// values changed.
		/// </summary>
		public int ReplaceGlobally(string value, string replacement, string[] columnKeys, int[] objectKeys, FindFlags flags)
		{
			int count = 0;
			StartTransaction("TA_FindAndReplace");
			try
			{
				foreach (int key in objectKeys)
				{
					int index = GetObjectIndex(key);
					if (index < 0)
						continue;
					foreach (string columnKey in columnKeys)
					{
						Column column = Columns[columnKey];
						if (column == null)
							continue;
						object before = GetValue(index, column.Index);
						Replace(value, replacement, columnKey, index, flags);
						if (!Equals(before, GetValue(index, column.Index)))
							count++;
					}
				}
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			CommitTransaction();
			return count;
		}
		#endregion

		#region owners and scenarios
		/// <summary>Aggregates the selected objects into a new owner object with the ID.</summary>
		public int AggregateSelectedObjects(string newOwnerId)
		{
			return _backendLayer.CurrentUserView.AggregateSelected(newOwnerId);
		}

		/// <summary>Assigns the selected objects to the owner object with the ID.</summary>
		public int AddSelectedObjectsToOwner(string ownerId)
		{
			return _backendLayer.CurrentUserView.AggregateSelected(_backendLayer.OwnerColumn, ownerId);
		}

		/// <summary>Takes the selected objects out of their owner objects.</summary>
		public void RemoveSelectedObjectsFromOwner()
		{
			IColumn owner = _backendLayer.OwnerColumn;
			int ownerIndex = -1;
			for (int i = 0; i < _backendLayer.ColumnCount; i++)
				if (_backendLayer.GetColumn(i) == owner)
					ownerIndex = i;
			BeginSetValues(null);
			try
			{
				foreach (int index in SelectedIndices)
					_backendLayer[ownerIndex, index] = "";
			}
			finally
			{
				EndSetValues();
			}
		}

		/// <summary>Creates an empty alternative assignment column and moves it to the position; a negative position puts it at the end.</summary>
		public Column CreateEmptyScenario(int position)
		{
			IColumn column = _backendLayer.CreateEmptyScenario();
			_backendLayer.SetColumnPosition(column.ColumnID, position < 0 ? _backendLayer.ColumnCount - 1 : position);
			Refresh();
			return Wrap(column);
		}

		/// <summary>Copies this owner layer as a new scenario layer with the name; its owner column in the member layer moves to the position, as CreateEmptyScenario moves it.</summary>
		public Layer CloneScenario(string newLayerName, int position)
		{
			ILayer copy;
			// one step to undo: the copy and its column's move
			StartTransaction("TA_CreateScenarioCopy");
			try
			{
				copy = _backendLayer.CreateScenarioCopy(newLayerName == null ? Project.GetUniqueResourceName(Name, ProjectResourceType.Layer) : newLayerName);
				copy.MemberLayer.SetColumnPosition(copy.MemberColumn.ColumnID, position < 0 ? copy.MemberLayer.ColumnCount - 1 : position);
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
			Project.Refresh();
			return Wrap(copy);
		}

		/// <summary>
		/// Creates an owner layer whose objects are the values of the column left of the position
		/// (the table passes the position just right of the clicked column): the owner column
		/// aggregates each object under its value (the Backend makes the owner layer and an owner
		/// per value); an object with an empty value stays without owner. A layer that has an
		/// owner layer gets a new owner column at the position, as CreateEmptyScenario makes it,
		/// so its territories stay.
		/// </summary>
		public Layer CreateTerritoryFromColumn(string name, int position)
		{
			IColumn column = _backendLayer.OwnerColumn;
			Dictionary<string, List<int>> members = new Dictionary<string, List<int>>();
			for (int i = 0; i < ObjectCount; i++)
			{
				string value = GetFormattedValue(i, position - 1);
				if (!members.ContainsKey(value))
					members[value] = new List<int>();
				members[value].Add(GetObjectKey(i));
			}
			StartTransaction("TA_CreateOwnerLayer");
			try
			{
				if (_backendLayer.OwnerLayer != null)
					column = CreateEmptyScenario(position).BackendColumn;
				if (name != null)
					column.InsertOwnerLayer(name);
				foreach (KeyValuePair<string, List<int>> owner in members)
					column.AggregateObjects(owner.Value.ToArray(), owner.Key);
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
			Project.Refresh();
			return Wrap(column.OwnerLayer);
		}

		/// <summary>
		/// Splits a selection predicate, as the selection dialog writes it, into its simple
		/// conditions: one condition, or AND(...)/OR(...) of conditions. andConjunction is false
		/// only for OR. conditions is null when the predicate has another form or names a column
		/// the layer does not have.
		/// </summary>
		public void AnalysePredicate(string predicate, out SelectionCondition[] conditions, out bool andConjunction)
		{
			conditions = null;
			andConjunction = true;
			if (predicate == null || predicate.Trim() == "")
				return;
			string text = predicate.Trim();
			List<string> parts = new List<string>();
			Match conjunction = Regex.Match(text, @"^(AND|OR)\s*\((.*)\)$", RegexOptions.Singleline);
			if (conjunction.Success)
			{
				andConjunction = conjunction.Groups[1].Value == "AND";
				if (!SplitPredicateArguments(conjunction.Groups[2].Value, parts))
					return;
			}
			else
				parts.Add(text);
			SelectionCondition[] result = new SelectionCondition[parts.Count];
			for (int i = 0; i < parts.Count; i++)
			{
				result[i] = AnalyseCondition(parts[i].Trim(), false);
				if (result[i] == null || result[i].ColumnIndex >= Columns.Count)
					return;
			}
			conditions = result;
		}

		/// <summary>
		/// Splits the arguments of AND(...)/OR(...) at the commas outside quotes and brackets;
		/// false when the brackets do not match.
		/// </summary>
		private static bool SplitPredicateArguments(string arguments, List<string> parts)
		{
			int depth = 0, start = 0;
			bool quoted = false;
			for (int i = 0; i < arguments.Length; i++)
			{
				char c = arguments[i];
				if (c == '"')
					quoted = !quoted;
				else if (quoted)
					continue;
				else if (c == '(')
					depth++;
				else if (c == ')' && --depth < 0)
					return false;
				else if (c == ',' && depth == 0)
				{
					parts.Add(arguments.Substring(start, i - start));
					start = i + 1;
				}
			}
			parts.Add(arguments.Substring(start));
			return depth == 0 && !quoted;
		}

		private const string PredicateText = "\"((?:[^\"]|\"\")*)\"";

		/// <summary>
		/// One condition in one of the forms the selection dialog writes; null for any other.
		/// </summary>
		private static SelectionCondition AnalyseCondition(string text, bool negated)
		{
			Match m = Regex.Match(text, @"^NOT\s*\((.*)\)$", RegexOptions.Singleline);
			if (m.Success && !negated)
				return AnalyseCondition(m.Groups[1].Value.Trim(), true);
			m = Regex.Match(text, @"^MATCHES\s*\(\s*TOUPPER\s*\(\s*([A-Z]+)\s*\)\s*,\s*TOUPPER\s*\(\s*" + PredicateText + @"\s*\)\s*\)$", RegexOptions.Singleline);
			if (m.Success)
			{
				// '*' marks the open end of a pattern: "ABC*" starts with, "*ABC" ends with,
				// "*ABC*" contains, no '*' equals.
				string pattern = m.Groups[2].Value.Replace("\"\"", "\"");
				bool open1 = pattern.StartsWith("*"), open2 = pattern.Length > (open1 ? 1 : 0) && pattern.EndsWith("*");
				string value = pattern.Substring(open1 ? 1 : 0, pattern.Length - (open1 ? 1 : 0) - (open2 ? 1 : 0));
				SelectionOperator op;
				if (open1 && open2)
					op = negated ? SelectionOperator.ContainsNot : SelectionOperator.Contains;
				else if (open2)
					op = negated ? SelectionOperator.StartsNotWith : SelectionOperator.StartsWith;
				else if (open1)
					op = negated ? SelectionOperator.EndsNotWith : SelectionOperator.EndsWith;
				else
					op = negated ? SelectionOperator.NotEqual : SelectionOperator.Equal;
				return new SelectionCondition(Tools.ColumnCodeToIndex(m.Groups[1].Value), op, value);
			}
			m = Regex.Match(text, @"^ISNULL\s*\(\s*([A-Z]+)\s*\)$");
			if (m.Success)
				return new SelectionCondition(Tools.ColumnCodeToIndex(m.Groups[1].Value), negated ? SelectionOperator.IsNotEmpty : SelectionOperator.IsEmpty, null);
			if (negated)
				return null;
			m = Regex.Match(text, @"^([A-Z]+)\s*(=|<>)\s*""""$");
			if (m.Success)
				return new SelectionCondition(Tools.ColumnCodeToIndex(m.Groups[1].Value), m.Groups[2].Value == "=" ? SelectionOperator.IsEmpty : SelectionOperator.IsNotEmpty, null);
			m = Regex.Match(text, @"^TOUPPER\s*\(\s*([A-Z]+)\s*\)\s*(>=|<=|>|<)\s*TOUPPER\s*\(\s*" + PredicateText + @"\s*\)$", RegexOptions.Singleline);
			if (m.Success)
				return new SelectionCondition(Tools.ColumnCodeToIndex(m.Groups[1].Value), ToSelectionOperator(m.Groups[2].Value), m.Groups[3].Value.Replace("\"\"", "\""));
			m = Regex.Match(text, @"^([A-Z]+)\s*(>=|<=|<>|=|>|<)\s*(-?[0-9]+(?:\.[0-9]+)?(?:[eE][-+]?[0-9]+)?)$");
			if (m.Success)
				return new SelectionCondition(Tools.ColumnCodeToIndex(m.Groups[1].Value), ToSelectionOperator(m.Groups[2].Value),
					double.Parse(m.Groups[3].Value, System.Globalization.NumberFormatInfo.InvariantInfo));
			return null;
		}

		private static SelectionOperator ToSelectionOperator(string comparison)
		{
			switch (comparison)
			{
				case "<>": return SelectionOperator.NotEqual;
				case ">": return SelectionOperator.Greater;
				case "<": return SelectionOperator.Smaller;
				case ">=": return SelectionOperator.GreaterEqual;
				case "<=": return SelectionOperator.SmallerEqual;
				default: return SelectionOperator.Equal;
			}
		}

		/// <summary>Gets the default quick infos of the layer.</summary>
		public QuickInfoDescription[] GetDefaultQuickInfos()
		{
			QuickinfoLine[] lines = _backendLayer.DefaultQuickinfo;
			if (lines == null)
				return new QuickInfoDescription[0];
			QuickInfoDescription[] result = new QuickInfoDescription[lines.Length];
			for (int i = 0; i < lines.Length; i++)
				result[i] = new QuickInfoDescription(ApiTools.ToApiColumnKey(lines[i].ColumnID), lines[i].Prefix, lines[i].Suffix);
			return result;
		}

		/// <summary>Sets the default quick infos of the layer.</summary>
		public void SetDefaultQuickInfos(QuickInfoDescription[] quickInfos)
		{
			QuickinfoLine[] lines = new QuickinfoLine[quickInfos == null ? 0 : quickInfos.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i].ColumnID = ApiTools.ToBackendColumnKey(quickInfos[i].ColumnKey);
				lines[i].Prefix = quickInfos[i].Prefix;
				lines[i].Suffix = quickInfos[i].Suffix;
			}
			_backendLayer.DefaultQuickinfo = lines;
		}
		#endregion

		#region import
		/// <summary>Creates an adapter that imports data into this layer.</summary>
		public ImportAdapter CreateImportAdapter() { return new ImportAdapter(_backendLayer.CreateImportAdapter()); }

		/// <summary>Gets the layer as a data source for imports into other layers.</summary>
		public IImportGeoDataSource GetLayerDataSource() { return _backendLayer.GetDataSource(true); }

		public LayerImportResult[] PushData(ImportAdapter adapter, int cutDigits)
		{
			return ApiTools.ToApi(_backendLayer.PushData(adapter.BackendAdapter, cutDigits));
		}

		public LayerImportResult[] PushData_NearestLocation(ImportAdapter adapter, float maxDistance)
		{
			return ApiTools.ToApi(_backendLayer.PushData_NearestLocation(adapter.BackendAdapter, maxDistance));
		}

		public LayerImportResult[] PushData_ContainedObjects(ImportAdapter adapter)
		{
			return ApiTools.ToApi(_backendLayer.PushData_ContainedObjects(adapter.BackendAdapter));
		}

		public LayerImportResult PushData_ContainedObjects_Correct(LayerImportResult result, ImportAdapter adapter, object[] correctedData)
		{
			return ApiTools.ToApi(_backendLayer.PushData_ContainedObjects_Correct(ApiTools.ToShared(result), adapter.BackendAdapter, correctedData));
		}

		public LayerImportResult[] PushData_ContainingObject(ImportAdapter adapter)
		{
			return ApiTools.ToApi(_backendLayer.PushData_ContainingObject(adapter.BackendAdapter));
		}

		public LayerImportResult PushData_ContainingObjects_Correct(LayerImportResult result, ImportAdapter adapter, object[] correctedData)
		{
			return ApiTools.ToApi(_backendLayer.PushData_ContainingObject_Correct(ApiTools.ToShared(result), adapter.BackendAdapter, correctedData));
		}

		public LayerImportResult[] PushData_Clipped(ImportAdapter adapter)
		{
			return ApiTools.ToApi(_backendLayer.PushData_Clipped(adapter.BackendAdapter));
		}

		/// <summary>Distributes over the background projects' layers that provide a data distribution, each weighted by its column that provides it (none: by count).</summary>
		public LayerImportResult[] PushData_WeightedPointDistribution(ImportAdapter adapter)
		{
			Layer[] transferLayers = Application.GetDataTransferLayers();
			Column[] weightColumns = new Column[transferLayers.Length];
			for (int i = 0; i < transferLayers.Length; i++)
				foreach (Column c in transferLayers[i].Columns)
					if (c.Metadata.ContainsKey("ColumnProvidesDataDistribution") && c.Metadata["ColumnProvidesDataDistribution"].ToLowerInvariant().Equals("true"))
						weightColumns[i] = c;
			return PushData_WeightedPointDistribution(adapter, transferLayers, weightColumns);
		}

		public LayerImportResult[] PushData_WeightedPointDistribution(ImportAdapter adapter, Layer[] transferLayers, Column[] weightColumns)
		{
			return ApiTools.ToApi(_backendLayer.PushData_PointDistribution(adapter.BackendAdapter, ToBackend(transferLayers), ToBackend(weightColumns)));
		}

		public LayerImportResult PushData_WeightedPointDistribution_Correct(LayerImportResult result, ImportAdapter adapter, Layer[] transferLayers, Column[] weightColumns, object[] correctedData)
		{
			return ApiTools.ToApi(_backendLayer.PushData_PointDistribution_Correct(ApiTools.ToShared(result), adapter.BackendAdapter, correctedData, ToBackend(transferLayers), ToBackend(weightColumns)));
		}

		public LayerImportResult[] PushData_Hierarchy(ImportAdapter adapter)
		{
			return ApiTools.ToApi(_backendLayer.PushData_Hierarchy(adapter.BackendAdapter));
		}

		public LayerImportResult PushData_Hierarchy_Correct(LayerImportResult result, ImportAdapter adapter, object[] correctedData)
		{
			return ApiTools.ToApi(_backendLayer.PushData_Hierarchy_Correct(ApiTools.ToShared(result), adapter.BackendAdapter, correctedData));
		}

		static ILayer[] ToBackend(Layer[] layers)
		{
			if (layers == null)
				return null;
			return Array.ConvertAll(layers, l => l.InternalLayer);
		}

		static IColumn[] ToBackend(Column[] columns)
		{
			if (columns == null)
				return null;
			return Array.ConvertAll(columns, c => c == null ? null : c.BackendColumn);
		}
		#endregion

		#region calculations
		/// <summary>Classifies the objects into ABC classes by the share of a value column.</summary>
		public void ClassifyABC(string valueColumnKey, string labelColumnKey, float[] percentages, string[] labels)
		{
			_backendLayer.ClassifyABC(ApiTools.ToBackendColumnKey(valueColumnKey), ApiTools.ToBackendColumnKey(labelColumnKey), percentages, labels);
		}

		/// <summary>Creates circles of the radii around the objects of a location layer into this layer.</summary>
		public void CreateCircles(Layer locationLayer, bool onlySelected, double[] radii, GeoLengthUnit unit, string sourceColumnKey, string targetColumnKey, string radiusColumnKey, RgBrush[] brushes)
		{
			_backendLayer.CreateCircles(locationLayer.InternalLayer, onlySelected, radii, ApiTools.ToShared(unit),
				ColumnId(sourceColumnKey), ColumnId(targetColumnKey), ColumnId(radiusColumnKey));
		}

		/// <summary>Creates circles whose radii are the values of columns of the location layer.</summary>
		public void CreateCircles(Layer locationLayer, bool onlySelected, string[] radiusColumnKeys, GeoLengthUnit unit, string sourceColumnKey, string targetColumnKey, string radiusColumnKey, RgBrush[] brushes)
		{
			// The Backend takes one list of radii for all locations, so each location is drawn
			// alone (selected by itself) with its own column values as radii; the selection is
			// given back afterwards.
			List<int> locations = new List<int>(), selected = new List<int>();
			for (int i = 0; i < locationLayer.ObjectCount; i++)
			{
				if (locationLayer.IsSelected(i)) selected.Add(i);
				if (!onlySelected || locationLayer.IsSelected(i)) locations.Add(i);
			}
			try
			{
				foreach (int i in locations)
				{
					locationLayer.SelectAll(false);
					locationLayer.SelectObject(i, true);
					double[] radii = new double[radiusColumnKeys.Length];
					for (int k = 0; k < radii.Length; k++)
						radii[k] = Convert.ToDouble(locationLayer.GetValue(i, locationLayer.Columns[radiusColumnKeys[k]].Index));
					_backendLayer.CreateCircles(locationLayer.InternalLayer, true, radii, ApiTools.ToShared(unit),
						ColumnId(sourceColumnKey), ColumnId(targetColumnKey), ColumnId(radiusColumnKey));
				}
			}
			finally
			{
				locationLayer.SelectAll(false);
				foreach (int i in selected) locationLayer.SelectObject(i, true);
			}
		}

		static int ColumnId(string columnKey)
		{
			return columnKey == null ? -1 : ApiTools.ToBackendColumnKey(columnKey);
		}

		RoutingSettings RoutingSettings { get { return Application.Settings.GetRoutingSettings(); } }

		/// <summary>
		/// Writes the radial values into the result column: every object belongs to the next
		/// location of the location layer (with match columns, the next one whose match value equals
		/// the object's). Going outward from each location by distance, the values of the data
		/// column of its objects are added up; an object gets the sum of the objects nearer than itself,
		/// absolute or in percent of its location's total. Objects without a location or a value
		/// are left unchanged. The caller opens the transaction.
		/// </summary>
		public void CalculateRadialValues(string resultColumnKey, string locationLayerKey, string localMatchColumnKey, string locationMatchColumnKey, string dataColumnKey, bool absolute)
		{
			Layer locationLayer = Project.GetResource(locationLayerKey) as Layer;
			Column resultColumn = Columns[resultColumnKey];
			Column dataColumn = Columns[dataColumnKey];
			if (locationLayer == null || resultColumn == null || dataColumn == null)
				return;
			Column localColumn = Columns[localMatchColumnKey];
			Column locationColumn = locationLayer.Columns[locationMatchColumnKey];
			bool matched = localColumn != null && locationColumn != null;

			// the locations, grouped by their match value when matching
			Dictionary<string, List<Point>> locations = new Dictionary<string, List<Point>>();
			List<Point> all = new List<Point>();
			for (int i = 0; i < locationLayer.ObjectCount; i++)
			{
				Point p = locationLayer.GetObjectCentroid(i);
				all.Add(p);
				object key = matched ? locationLayer.GetValue(i, locationColumn.Index) : null;
				if (key != null && key != DBNull.Value)
				{
					List<Point> locationPoints;
					if (!locations.TryGetValue(key.ToString(), out locationPoints))
						locations[key.ToString()] = locationPoints = new List<Point>();
					locationPoints.Add(p);
				}
			}

			// location point -> its objects with their distances
			Dictionary<Point, List<KeyValuePair<float, int>>> assigned = new Dictionary<Point, List<KeyValuePair<float, int>>>();
			for (int i = 0; i < ObjectCount; i++)
			{
				object value = GetValue(i, dataColumn.Index);
				if (value == null || value == DBNull.Value)
					continue;
				List<Point> candidates = all;
				if (matched)
				{
					object key = GetValue(i, localColumn.Index);
					if (key == null || key == DBNull.Value || !locations.TryGetValue(key.ToString(), out candidates))
						continue;
				}
				Point origin = GetObjectCentroid(i);
				float nearest = float.MaxValue;
				Point next = Point.Empty;
				foreach (Point location in candidates)
				{
					float distance = GeometryTools.GeoDistance(origin, location);
					if (distance < nearest)
					{
						nearest = distance;
						next = location;
					}
				}
				if (nearest == float.MaxValue)
					continue;
				List<KeyValuePair<float, int>> objects;
				if (!assigned.TryGetValue(next, out objects))
					assigned[next] = objects = new List<KeyValuePair<float, int>>();
				objects.Add(new KeyValuePair<float, int>(nearest, i));
			}

			foreach (List<KeyValuePair<float, int>> objects in assigned.Values)
			{
				decimal total = 0;
				foreach (KeyValuePair<float, int> o in objects)
					total += Convert.ToDecimal(GetValue(o.Value, dataColumn.Index));
				if (!absolute && total == 0)
					continue;
				// stable sort, so objects at the same distance keep their order
				List<KeyValuePair<float, int>> outward = new List<KeyValuePair<float, int>>(objects);
				outward.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value));
				decimal sum = 0;
				foreach (KeyValuePair<float, int> o in outward)
				{
					SetValue(o.Value, resultColumn.Index, absolute ? sum : 100 * sum / total);
					sum += Convert.ToDecimal(GetValue(o.Value, dataColumn.Index));
				}
			}
		}

		/// <summary>Writes the air distance to the location assigned through the match columns.</summary>
		public void CalculateDistanceToAssignedLocation(Layer locationLayer, string matchColumnKey, string locationMatchColumnKey, string resultColumnKey, GeoLengthUnit unit, string locationFilter)
		{
			_backendLayer.CalculateDistanceToAssignedLocation(locationLayer.InternalLayer, ColumnId(matchColumnKey), ColumnId(locationMatchColumnKey), ColumnId(resultColumnKey), ApiTools.ToShared(unit), locationFilter);
		}

		/// <summary>Writes the air distance to the nearest location and its ID.</summary>
		public void CalculateDistanceToNearestLocation(Layer locationLayer, string[] resultColumnKeys, GeoLengthUnit unit, string[] resultIdColumnKeys, string locationIdColumnKey, string locationFilter)
		{
			_backendLayer.CalculateDistanceToNearestLocation(locationLayer.InternalLayer, ColumnIds(resultColumnKeys), ApiTools.ToShared(unit),
				ColumnIds(resultIdColumnKeys), ColumnId(locationIdColumnKey), locationFilter);
		}

		static int[] ColumnIds(string[] keys)
		{
			return keys == null ? new int[0] : Array.ConvertAll(keys, ColumnId);
		}

		/// <summary>Writes the routed distance to the location assigned through the match columns.</summary>
		public void CalculateRoutedDistanceToAssignedLocation(Layer locationLayer, string matchColumnKey, string locationMatchColumnKey, string resultColumnKey, GeoLengthUnit unit, IRoutingProvider[] providers, float routingLimit, string locationFilter)
		{
			RoutingSettings rs = RoutingSettings;
			_backendLayer.CalculateRoutedDistanceToAssignedLocation(locationLayer.InternalLayer, ColumnId(matchColumnKey), ColumnId(locationMatchColumnKey), ColumnId(resultColumnKey), ApiTools.ToShared(unit),
				RoutingIndices(providers), routingLimit, rs.IsochronDirection, rs.AddSnapDistance, rs.MaxStreetSnapDistance, rs.MaxSnapDistance, locationFilter);
		}

		/// <summary>Writes the routed distance to the nearest location and its ID.</summary>
		public void CalculateRoutedDistanceToNearestLocation(Layer locationLayer, string[] resultColumnKeys, GeoLengthUnit unit, string[] resultIdColumnKeys, string locationIdColumnKey, IRoutingProvider[] providers, float routingLimit, bool showProgress, string locationFilter)
		{
			RoutingSettings rs = RoutingSettings;
			_backendLayer.CalculateRoutedDistanceToNearestLocation(locationLayer.InternalLayer, ColumnIds(resultColumnKeys), ApiTools.ToShared(unit),
				ColumnIds(resultIdColumnKeys), ColumnId(locationIdColumnKey), RoutingIndices(providers), routingLimit,
				rs.IsochronDirection, rs.AddSnapDistance, rs.MaxStreetSnapDistance, rs.MaxSnapDistance, locationFilter);
		}

		/// <summary>Writes the travel time to the location assigned through the match columns.</summary>
		public void CalculateRoutedTimeToAssignedLocation(Layer locationLayer, string matchColumnKey, string locationMatchColumnKey, string resultColumnKey, SpeedProfile speedProfile, IRoutingProvider[] providers, float routingLimit, string locationFilter)
		{
			RoutingSettings rs = RoutingSettings;
			_backendLayer.CalculateRoutedTimeToAssignedLocation(locationLayer.InternalLayer, ColumnId(matchColumnKey), ColumnId(locationMatchColumnKey), ColumnId(resultColumnKey), speedProfile,
				RoutingIndices(providers), routingLimit, rs.IsochronDirection, rs.MaxStreetSnapDistance, rs.MaxSnapDistance, null, 1f, false, locationFilter);
		}

		/// <summary>Writes the travel time to the nearest location and its ID.</summary>
		public void CalculateRoutedTimeToNearestLocation(Layer locationLayer, string[] resultColumnKeys, SpeedProfile speedProfile, string[] resultIdColumnKeys, string locationIdColumnKey, IRoutingProvider[] providers, float routingLimit, bool showProgress, string locationFilter)
		{
			RoutingSettings rs = RoutingSettings;
			_backendLayer.CalculateRoutedTimeToNearestLocation(locationLayer.InternalLayer, ColumnIds(resultColumnKeys), speedProfile,
				ColumnIds(resultIdColumnKeys), ColumnId(locationIdColumnKey), RoutingIndices(providers), routingLimit,
				rs.IsochronDirection, rs.MaxStreetSnapDistance, rs.MaxSnapDistance, locationFilter);
		}

		/// <summary>Creates the distance layer (distance matrix) of the settings.</summary>
		public void CalculateRoutingDistances(DistanceMatrixSettings settings, out DistanceMatrixData data)
		{
			_backendLayer.CreateDistanceLayer(ApiTools.ToInterfaces(settings, RoutingSettings), out data);
		}

		/// <summary>Distributes the potential of source columns to the street centroids of a background project.</summary>
		public void CreatePotentialOnStreetCentroids(Column[] sourceColumns, Layer targetLayer, Column[] targetColumns, BackgroundProject backgroundProject, bool onlySelected)
		{
			_backendLayer.DistributePotentialToStreetCentroids(ToBackend(sourceColumns), targetLayer.InternalLayer, ToBackend(targetColumns), backgroundProject.InternalProject, onlySelected);
		}
		#endregion

		#region clipboard
		/// <summary>The values of a block of rows and columns as tab separated text.</summary>
		public string GetClipboardString(int startRow, int startColumn, int rowCount, int columnCount, bool formatted, bool withHeader)
		{
			int[] rows = new int[rowCount];
			for (int i = 0; i < rowCount; i++)
				rows[i] = GetObjectKey(startRow + i);
			return GetClipboardString(rows, 0, startColumn, rowCount, columnCount, formatted, withHeader);
		}

		/// <summary>The values of a block of the objects with the given keys and the columns as tab separated text.</summary>
		public string GetClipboardString(int[] rows, int startRow, int startColumn, int rowCount, int columnCount, bool formatted, bool withHeader)
		{
			return GetClipboardString(rows, startRow, startColumn, rowCount, columnCount, formatted, withHeader, false);
		}

		/// <summary>
		/// The values of rowCount of the objects with the given keys from startRow, of columnCount
		/// columns from startColumn, as tab separated text; optionally with the object keys first.
		/// </summary>
		public string GetClipboardString(int[] rows, int startRow, int startColumn, int rowCount, int columnCount, bool formatted, bool withHeader, bool withKeys)
		{
			Column[] columns = new Column[columnCount];
			for (int i = 0; i < columnCount; i++)
				columns[i] = Columns[startColumn + i];
			int[] indices = new int[rowCount];
			Array.Copy(rows, startRow, indices, 0, rowCount);
			return BuildClipboardString(indices, columns, withHeader, formatted, withKeys);
		}

		/// <summary>The values of all rows of the columns as tab separated text.</summary>
		public string GetClipboardString(Column[] columns, bool withHeader, bool formatted)
		{
			int[] rows = new int[ObjectCount];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = GetObjectKey(i);
			return BuildClipboardString(rows, columns, withHeader, formatted, false);
		}

		/// <summary>The values of the objects with the given keys of the columns as tab separated text.</summary>
		public string GetClipboardString(int[] rows, Column[] columns, bool withHeader, bool formatted)
		{
			return BuildClipboardString(rows, columns, withHeader, formatted, false);
		}

		/// <summary>The values of the objects with the given keys of the columns as tab separated text, optionally with the keys first.</summary>
		public string GetClipboardString(int[] rows, Column[] columns, bool withHeader, bool formatted, bool withKeys)
		{
			return BuildClipboardString(rows, columns, withHeader, formatted, withKeys);
		}

		string BuildClipboardString(int[] rows, Column[] columns, bool withHeader, bool formatted, bool withKeys)
		{
			StringBuilder sb = new StringBuilder();
			if (withHeader)
			{
				List<string> names = new List<string>();
				if (withKeys)
					names.Add("");
				foreach (Column column in columns)
					names.Add(column.Name);
				sb.Append(string.Join("\t", names.ToArray())).Append("\r\n");
			}
			foreach (int key in rows)
			{
				int row = GetObjectIndex(key);
				List<string> values = new List<string>();
				if (withKeys)
					values.Add(key.ToString());
				foreach (Column column in columns)
				{
					if (formatted)
						values.Add(GetFormattedValue(row, column.Index));
					else
						values.Add(Convert.ToString(GetValue(row, column.Index), System.Globalization.CultureInfo.CurrentCulture));
				}
				sb.Append(string.Join("\t", values.ToArray())).Append("\r\n");
			}
			return sb.ToString();
		}
		#endregion
	}
}
