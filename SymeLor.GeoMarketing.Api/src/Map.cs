using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.ObjectModel;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	public partial class Map : LayoutElement
	{
		private MapLayerCollection _mapLayers;
		private Projection _Projection;
		// Wird Inkrementiert, wenn ein Kartenabschnitt ber Bookmarks geladen wird
        // solange man mit Bookmarks arbeitet wird der Index automatisch erhht
        private int _BookmarkIndex = 0;

		private bool _Initializing = false;
		 
		private MapElementGroup _MapElementsRoot = null;

        /// <summary>
        /// returns the root of the MapElement tree
        /// </summary>
        public MapElementGroup ElementRoot
        {
            get { return _MapElementsRoot; }
        }

        /// <summary>
        /// Is this true, the map has no content at all. No vectormaps and no backgroundmaps. The legend will be empty as well
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // The map counts as empty when the element tree has no children. This covers data
                // layers and background maps.
                return ElementRoot.MapElements.Count == 0;
            }
        }
		
		
        /// <summary>
        /// Sammlung aller Layer, die in der Karte verwendet werden
        /// </summary>
		public MapLayerCollection MapLayers
		{
			get
			{
				return _mapLayers;
			}
		}

        /// <summary>
        /// Create SVG-Data
        /// </summary>
        /// <param name="clickableLayerConfig">Layerspezifische Konfiguration anklickbare Layer</param>
        /// <param name="dpi">Angabe in DPI</param>
        /// <param name="additionalZoomLevels">Anzahl der zustzlich zur aktuellen Karte zu rendernden Ebenen</param>
        /// <param name="inlineImages">True wenn Markergrafiken als Base64 zu den Layerdateien eingebettet werden sollen</param>
        /// <param name="templateDirectory">templateDirectory</param>
        /// <param name="targetDirectory">targetDirectory</param>
        /// <returns>Dateinamenarray der fertig exportierten Karten, ansteigend nach Auflsung</returns>
        public String[] CreateSVG(RgSvgLayer[] clickableLayerConfig, Single dpi, Int32 additionalZoomLevels, Boolean inlineImages, string templateDirectory, string targetDirectory)
        {
            return CreateSVG(clickableLayerConfig, dpi, additionalZoomLevels, inlineImages, templateDirectory, targetDirectory, SvgDynamicMode.None);
        }

        /// <summary>
        /// Create SVG-Data
        /// </summary>
        /// <param name="clickableLayerConfig">Layerspezifische Konfiguration anklickbare Layer</param>
        /// <param name="dpi">Angabe in DPI</param>
        /// <param name="additionalZoomLevels">Anzahl der zustzlich zur aktuellen Karte zu rendernden Ebenen</param>
        /// <param name="inlineImages">True wenn Markergrafiken als Base64 zu den Layerdateien eingebettet werden sollen</param>
        /// <param name="templateDirectory">templateDirectory</param>
        /// <param name="targetDirectory">targetDirectory</param>
        /// <param name="dynamicMode"></param>
        /// <returns>Dateinamenarray der fertig exportierten Karten, ansteigend nach Auflsung</returns>
        public String[] CreateSVG(RgSvgLayer[] clickableLayerConfig, Single dpi, Int32 additionalZoomLevels, Boolean inlineImages, string templateDirectory, string targetDirectory, SvgDynamicMode dynamicMode)
        {
            // SVG export needs the WebApplicationExport feature. Without it, this throws before
            // any work is done.
            if (!FeatureManager.SupportsFeature("WebApplicationExport"))
            {
                throw new NotSupportedException("WebApplicationWizard not supported");
            }

            SVGLayerDescription[] sideConfig = new SVGLayerDescription[clickableLayerConfig.Length];
            for (int i = 0; i < sideConfig.Length; i++)
            {
                // Each API layer description is converted to the backend form, keeping the array
                // order.
                sideConfig[i] = ApiTools.ToInterfaces(clickableLayerConfig[i]);
            }

            return InternalMap.CreateSVG(sideConfig, dpi, additionalZoomLevels, inlineImages, templateDirectory, targetDirectory, dynamicMode);
        }


        /// <summary>
        /// Versorgt die Blaetteransicht des Kartenelementes mit einer neuen Zeichenflaeche (engl. Canvas)
        /// </summary>
        /// <returns>ManMapSelectionPane : enthaelt das aktuelle Kartenelement. Es muss geprft werden ob es enthalten ist.
        /// Die Methode erzeugt immer einen  Selektions-Pane</returns>
        public MapSelectionPane CreateMapSelectionPane()
        {
            MapSelectionPane mss = new MapSelectionPane(this.Layout.Project, this, InternalMap.CreateMapSelectionPane());
            return mss;
        }

        /// <summary>
        /// Creates a map group
        /// </summary>
        /// <param name="Name">Groupname</param>
        /// <param name="LowestIndex">Index des hchsten (dh vordersten) Layers der Gruppe</param>
        /// <param name="MemberCount"></param>
        /// <returns></returns>
        public MapLayerGroup CreateGroup(String Name, Int32 LowestIndex, Int32 MemberCount)
        {
            return new MapLayerGroup(this, BackendMap.CreateGroup(Name, LowestIndex, MemberCount));
        }

        /// <summary>
        /// Creates a MapElementGroup from a MapElement array
        /// </summary>
        /// <param name="name">Name of the group</param>
        /// <param name="mapElements">Array of MapElements</param>
        /// <returns>a MapElementGroup that consists of the MapElements</returns>
        public MapElementGroup CreateGroup(string name, MapElement[] mapElements)
        {
            // A null array returns null without creating a group.
            if (mapElements == null)
            {
                return null;
            }

            int[] keys = new int[mapElements.Length];
            for (int i = 0; i < mapElements.Length; i++)
            {
                keys[i] = mapElements[i].InternalElement.Key;
            }
            IMapItemGroup item = BackendMap.CreateGroup(name, keys);
            return new MapElementGroup(this, null, item, null);
        }

        /// <summary>
        /// Given the keys of MapLayers, this method returns the keys of the layers that mutually reference each other.
        /// </summary>
        /// <param name="mapLayerKeys">keys of map layers to test for references</param>
        /// <returns>keys of map layers that mutually reference each other</returns>
        public int[] GetExternalReferencingKeys(string[] mapLayerKeys)
        {
            List<int> backendKeys = new List<int>();
            foreach (string key in mapLayerKeys)
            {
                backendKeys.Add(ApiTools.ToBackendMapLayerKey(key));
            }
            return BackendMap.GetExternalReferencingKeys(backendKeys.ToArray());
        }

        
        [Obsolete]
        public MapLegendElement CreateLegend(RECTANGLE rect)
        {
            return CreateLegend(rect, Page);
        }
        public MapLegendElement CreateLegend(RECTANGLE rect, Page page)
        {
            return new MapLegendElement(BackendMap.CreateLegend(rect, page.InternalPage), Layout);
        }


        /// <summary>
        /// Creates a map group under the root group
        /// </summary>
        /// <param name="Key">Group key</param>
        /// <param name="Name">Groupname</param>
        /// <param name="LowestIndex">Index des hchsten (dh vordersten) Layers der Gruppe</param>
        /// <param name="MemberCount"></param>
        /// <returns></returns>
        public MapLayerGroup CreateGroup(String Key, String Name, Int32 LowestIndex, Int32 MemberCount)
        {
            int keyInt;
            // The group key must parse as an integer. Otherwise InvalidArgument is thrown.
            if (!Tools.StringToInteger(Key, out keyInt))
            {
                throw new RegioApplicationException(ExceptionReason.InvalidArgument);
            }
            return new MapLayerGroup(this, BackendMap.CreateGroup(keyInt, Name, LowestIndex, MemberCount));
        }

        /// <summary>
        /// Return a list of all top-level groups of the map, in order from bottom to top
        /// </summary>
        /// <returns></returns>
        public MapLayerGroup[] GetGroups()
        {
            IList backendGroupList = BackendMap.LayerGroups;
            MapLayerGroup[] apiGroup = new MapLayerGroup[backendGroupList.Count];
            for (int i = 0; i < backendGroupList.Count; i++)
            {
                apiGroup[i] = new MapLayerGroup(this, (IMapLayerGroup)backendGroupList[i]);
            }
            return apiGroup;
        }

        /// <summary>
        /// Retrieves or Sets the current MapLayer for adding objects to the map by mouse
        /// </summary>
        /// <value>A MapLayer of type <see cref="MapLayer">MapLayer</see>. If this value is null no adding is possible</value>
        public MapLayer WorkLayer
        {
            get
            {
                MapLayer wl = SearchWorkLayer();
                if (wl == null)
                {
                    return null;
                }
                else
                {
                    return wl;
                }
            }
            set
            {
                // A null value clears the work layer, which is also what WorkLayerIndex = -1
                // does. Nothing happens when there is no work layer to clear.
                MapLayer oldWorkLayer = SearchWorkLayer();
                if (oldWorkLayer == null && value == null)
                {
                    return;
                }

                // Work layers are compared by key, so setting the same layer again raises no
                // event.
                if (oldWorkLayer != null && value != null && oldWorkLayer.Key == value.Key)
                {
                    return;
                }

                MapLayer oldLayer = oldWorkLayer;

                BackendMap.WorkLayer = value != null ? value.InternalMapLayer : null;
                // During InitContent, state-change events are suppressed so that building the
                // collection does not notify listeners.
                if (!_Initializing)
                {
                    Application.Raise_MapLayerStateChanged(MapLayer.StateChangeStyle.WorkLayer, value, oldLayer);
                }
            }
        }

        /// <summary>
        /// The index of the current worklayer, or -1 if no worklayer is defined
        /// </summary>
        /// <value>-1 for no workmap, otherwise the zero-based index of the work layer</value>
        public int WorkLayerIndex
        {
            get
            {
                MapLayer wl = WorkLayer;
                return (wl == null) ? -1 : wl.Position;
            }
            set
            {
                if (value != -1)
                {
                    if (!IsValidMapLayerIndex(value))
                    {
                        throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
                    }
                }
                // -1 stands for no work layer. Any other index must lie within MapLayers.
                WorkLayer = value != -1 ? _mapLayers[value] : null;
            }
        }

        /// <summary>
        /// Determines the scale of the background maps.
        /// The value 1 meanes regio projected coordinates, 1000 kilometers. Normally values in the range 1000..5000000 are appropriate.
        /// </summary>
        public float BackgroundScaleFactor
        {
            get
            {
                return InternalMap.BackgroundScaleFactor;
            }
            set
            {
                InternalMap.BackgroundScaleFactor = value;
            }
        }

        /// <summary>
        /// Insert a Layer into the Maps layers-colection. If the Layers was already initialised it will be reused to avoid
        /// unnecesseary requests to the dataserver
        /// </summary>
        /// <param name="layerKey"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        [Obsolete("Modifying the map is replaced by the MapElementGroup class, which is accessible by the Map.ElementRoot property")]
        public MapLayer InsertLayer(String layerKey, Int32 position)
        {
            if (!Project.Layers.Exist(layerKey))
            {
                throw new RegioApplicationException(ExceptionReason.LayerNotExists, layerKey);
            }

            // -1 appends at the end. Any other out-of-range position is clamped to 0 instead of
            // raising an error.
            if (position != - 1)
            {
                // Count itself is a valid position and means append.
                if (position < 0 || position > _mapLayers.Count)
                {
                    position = 0;
                }
            } else {
                position = _mapLayers.Count;
            }
            Layer l = Project.Layers[layerKey];
            IMapLayer mapLayer = BackendMap.AddLayer(position, l.BackendLayer);
            UpdateIfInsideTransaction();

            // The new layer is looked up by key in the API collection. This only finds it after a
            // refresh, either from a running transaction or from the backend Changed event.
            return _mapLayers[ApiTools.ToApiMapLayerKey(mapLayer.Key)];
        }

        /// <summary>
        /// Removes the complete MapLayer from the map
        /// </summary>
        /// <param name="Position">Position im MapLayersarray</param>
        [Obsolete("Modifying the map is replaced by the MapElementGroup class, which is accessible by the Map.ElementRoot property")]
        public void RemoveLayer(Int32 Position)
        {
            if (Position < 0 || Position >= _mapLayers.Count)
            {
                throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
            }

            // Either of the two before-remove events can cancel, and they are raised in this
            // order. A veto from either skips the removal.
            CancelEventArgs e = new CancelEventArgs(false);
            Application.Raise_BeforeRemoveMapLayer(_mapLayers[Position], e);
            if (e.Cancel) { return; }

            Application.Raise_BeforeRemoveMapElement(_mapLayers[Position], e);
            if (e.Cancel) { return; }
            BackendMap.RemoveLayer(Position);
            UpdateIfInsideTransaction();
        }

        
        /// <summary>
        /// Multiple RemoveLayer
        /// </summary>
        /// <param name="maplayers">Array of MapLayers to remove</param>
        [Obsolete("Modifying the map is replaced by the MapElementGroup class, which is accessible by the Map.ElementRoot property")]
        public void RemoveLayers(MapLayer[] maplayers)
        {
            if (maplayers == null)
            {
                throw new RegioApplicationException(ExceptionReason.InvalidArgument);
            }

            // All removals run in one transaction. Positions are read again on each pass, because
            // each removal renumbers the remaining layers.
            Layout.StartTransaction("TA_Map_RemoveLayer");
            try
            {
                for (Int32 i = 0; i < maplayers.Length; i++)
                {
                    RemoveLayer(maplayers[i].Position);
                }
            }
            catch (Exception e)
            {
                Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(e);
            }
            finally
            {
                Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Insert a Layer into the Maps layers-colection at a sorted position.
        /// </summary>
        /// <param name="layer">Layer reference to the layer to add</param>
        /// <returns></returns>
        public MapLayer InsertSorted(Layer layer)
        {
            IMapLayer mapLayer = BackendMap.InsertLayerAtOptimalPosition(layer.InternalLayer);
            UpdateIfInsideTransaction();

            return _mapLayers[ApiTools.ToApiMapLayerKey(mapLayer.Key)];
        }

        /// <summary>
        /// Insert a BackgroundMap into the Map and zoom to show its whole extent.
        /// </summary>
        /// <param name="bkMap">BackgroundMap to insert into map</param>
        /// <returns>MapMixin in the Map</returns>
        public BackgroundMap InsertSorted(BackgroundMap bkMap)
        {
            return InsertSorted(bkMap, false);
        }

        /// <summary>
        /// Insert a BackgroundMap into the Map without zooming to its whole extent.
        /// </summary>
        /// <param name="bkMap">BackgroundMap to insert into map</param>
        /// <param name="suppressFitIn">true if you want to prevent this method from zooming</param>
        /// <returns>MapMixin in the Map</returns>
        public BackgroundMap InsertSorted(BackgroundMap bkMap, bool suppressFitIn)
        {
            // ensure that there is no equivalent map in the Map, yet
            BackgroundMap equivalent = ElementRoot.SearchBackgroundMap(bkMap.MetadataKey);
            // At most one map is added per metadata key. An existing equivalent is returned
            // instead of a duplicate.
            if (equivalent != null)
            {
                return equivalent;
            }
            IMapMixin backendMapMixin = BackendMap.InsertMixinAtOptimalPosition(bkMap.MetadataKey, suppressFitIn);
            UpdateIfInsideTransaction();

            // The new map is found again through the element tree, so this returns null if the
            // tree has not yet been refreshed or the element is of another type.
            MapElement element = _MapElementsRoot.SearchElementByKey(backendMapMixin.Key.ToString());
            if (element != null
                && element is BackgroundMap)
            {
                return (BackgroundMap)element;
            }
            return null;
        }


        /// <summary>
        /// Creates a group of map layers. Unlike <see cref="CreateGroup" />, the group will keep all members in their relative
        /// drawing order. The group will be created at the position of its lowest member. The selected members
        /// must be sorted according to the drawing order. The selected members must not contain other groups.
        /// </summary>
        /// <param name="mapElements">Array of MapLayers</param>
        /// <returns>The index of the bottommost element to select or -1 if grouping is not possible</returns>
        public static int CanCreateGroupKeepingDrawOrder(MapElement[] mapElements)
        {
            if (mapElements == null || mapElements.Length == 0)
            {
                return -1;
            }

            // The caller's array is sorted in place. After this call its order follows
            // ElementIndex, with null entries first.
            Array.Sort(mapElements, CompareMapElementsByIndex);

            int idx = mapElements[0].ElementIndex;
            MapElement parent = mapElements[0].Parent;
            if (parent == null)
            {
                return -1;
            }
            // Grouping is allowed only when the indices are consecutive and all elements share one
            // non-null parent. For example, indices 3, 4, 5 under the same group return 3, while
            // 3, 5 return -1.
            foreach (MapElement m in mapElements)
            {
                if (m.ElementIndex != idx)
                {
                    return -1;
                }
                // Equals is used instead of reference identity, because separate API wrappers may
                // stand for the same group.
                if (m.Parent == null || !m.Parent.Equals(parent))
                {
                    return -1;
                }

                idx++;
            }
            return mapElements[0].ElementIndex;
        }

        /// <summary>
        /// Overload of <see cref="CanCreateGroupKeepingDrawOrder" />
        /// </summary>
        /// <param name="mapElements"></param>
        /// <returns>The index of the bottommost element to select or -1 if grouping is not possible</returns>
        public static int CanCreateGroupKeepingDrawOrder(Collection<MapElement> mapElements)
        {
            if (mapElements == null || mapElements.Count == 0)
            {
                return -1;
            }
            MapElement[] elementsArray = new MapElement[mapElements.Count];
            mapElements.CopyTo(elementsArray, 0);
            return CanCreateGroupKeepingDrawOrder(elementsArray);
        }

        /// <summary>
        /// Determines whether the map contains an instance of a layer specified by a key.
        /// </summary>
        /// <param name="LayerKey">Key of the layer to be tested as string</param>
        /// <returns>bool</returns>
        public bool ContainsLayer(string LayerKey)
        {
            for (int i = 0; i < MapLayers.Count; i++)
            {
                if (MapLayers[i].Layer.Key == LayerKey)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches for the first instance of a layer in the map specified by a key.
        /// </summary>
        /// <param name="LayerKey">Key of the layer that shall be searched, as string</param>
        /// <returns>Returns the zero-based index of the first instance of the layer in the map, or -1 if the map does not contain it</returns>
        public int FindFirstLayer(string LayerKey)
        {
            for (int i = 0; i < MapLayers.Count; i++)
            {
                if (MapLayers[i].Layer.Key == LayerKey)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches for the first instance of a layer in the map specified by an api Layer object.
        /// </summary>
        /// <param name="layer">layer object that shall be searched</param>
        /// <returns>Returns the first instance of the layer as MapLayer object in the map, or null if not found</returns>
        public MapLayer FindFirstLayer(Layer layer)
        {
            int li = FindFirstLayer(layer.Key);
            if (li == -1)
            {
                return null;
            }
            return MapLayers[li];
        }

        public Int32 CountMapLayers(String layerKey)
        {
            Int32 count = 0;
            for (Int32 i = 0; i < _mapLayers.Count; i++)
            {
                if (_mapLayers[i].Layer.Key == layerKey)
                {
                    count++;
                }
            }
            return count;
        }


        public void SetMapLayerPosition(Int32 Position, Int32 newPosition)
        {
            // Both bounds allow Count, unlike RemoveLayer, which requires Position < Count.
            if (Position < 0 || Position > _mapLayers.Count)
            {
                throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
            }

            if (newPosition < 0 || newPosition > _mapLayers.Count)
            {
                throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
            }

            if (Position == newPosition)
            {
                return;
            }

            // hack to accelerate things
            if (Layout.IsTransactionRunning)
            {
                // Inside a transaction, backend events are held back, so the API collection is
                // moved by hand here to stay usable until the commit.
                MapLayer layer = MapLayers[Position];
                // we will immediately refresh the api so that it matches the backend. later the (duplicate) events will
                // be fired as usual
                MapLayers.Remove(Position);
                MapLayers.Insert(layer, newPosition);
            }

            // The backend move always runs. The API mirror above does not replace it.
            BackendMap.SetLayerPosition(Position, newPosition);
        }

        public bool ZoomRectChangedEventEnabled
        {
            get { return _ZoomRectChangedEventEnabled; }
            set { _ZoomRectChangedEventEnabled = value; }
        }

        bool _ZoomRectChangedEventEnabled = true;

		/// <summary>
		/// Mittlere Koordinate des sichtbaren Kartenausschnitts
		/// </summary>
		public Point CentralPoint
		{
            get { return BackendMap.CentralPoint; }
            set
            {
                // Listeners can veto the change through Cancel. A veto leaves the centre and the
                // dirty flag untouched.
                CancelEventArgs e = new CancelEventArgs();
                Layout.Application.Raise_BeforeChangeZoomRect(this, e);
                if (e.Cancel)
                {
                    return;
                }
                BackendMap.CentralPoint = value;
                
                Layout.LocalDirty = true;
                if (_ZoomRectChangedEventEnabled)
                {
                    Layout.Application.Raise_ZoomRectChanged(this);
                   
                }
            }
		}

		
		/// <summary>
		/// Abbildungsmast√§be Faktor Karte zu Darstellung
		/// </summary>
		public float Scale
		{
            get { return BackendMap.Scale; }
            set
            {
                CancelEventArgs e = new CancelEventArgs();
                Layout.Application.Raise_BeforeChangeZoomRect(this, e);
                if (e.Cancel)
                {
                    return;
                }
                BackendMap.Scale = value;
                
                Layout.LocalDirty = true;
                if (_ZoomRectChangedEventEnabled)
                {
                    Layout.Application.Raise_ZoomRectChanged(this);
                }
            }
		}

        /// <summary>
        /// Sets the zoom rectangle in one method and raises only a single event.
        /// </summary>
        /// <param name="centralPoint">Mid point of the geo-bounding-box in the map</param>
        /// <param name="scale">scale of the map</param>
        public void UpdateView(Point centralPoint, float scale)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel)
            {
                return;
            }
            // The centre is set before the scale. Both are changed under one veto check and raise
            // one event, unlike setting the two properties one after the other.
            BackendMap.CentralPoint = centralPoint;
            BackendMap.Scale = scale;

            Layout.LocalDirty = true;
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Raise the ZoomRectChange Event
        /// </summary>
        public void RaiseZoomRectChanged()
        {
            Layout.Application.Raise_ZoomRectChanged(this);
        }

        /// <summary>
        /// Returns an representativ scale string for which is useful for visualisation
        /// </summary>
        public string ScaleString
        {
            get
            {
                // The scale is rounded to whole numbers, for example "1 : 50000".
                return "1 : " + Tools.NumberToString(Scale, 0);
            }
        }

        /// <summary>
        /// Zooms in/out by a given factor.
        /// </summary>
        /// <param name="factor">scaling factor of the map expressing zooming out (> 1.0) or zooming in (< 1.0)</param>
        public void Zoom(float factor)
        {
            if (factor > 0.0 && factor != 1.0)
            {
                // Factors of 0 or less and exactly 1 are ignored. A factor of 2 turns 1:25000 into
                // 1:50000, which zooms out.
                Scale *= factor;
            }
        }

        /// <summary>
        /// Performs a ZoomIn and centers the newly selected object.
        /// </summary>
        /// <returns></returns>
        public void ZoomIn(Point center)
        {
            // Zooming around a point raises no before-change event, so it cannot be vetoed.
            BackendMap.ZoomIn(center);
            Layout.LocalDirty = true;
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Performs a ZoomOut and centers the newly selected object.
        /// </summary>
        /// <returns></returns>
        public void ZoomOut(Point center)
        {
            BackendMap.ZoomOut(center);
            Layout.LocalDirty = true;
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Performs a ZoomIn
        /// </summary>
        /// <returns></returns>
        public void ZoomIn()
        {
            BackendMap.ZoomIn();
            Layout.LocalDirty = true;
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Performs a ZoomOut My Layout
        /// </summary>
        /// <returns></returns>
        public void ZoomOut()
        {
            BackendMap.ZoomOut();
            Layout.LocalDirty = true;
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }


        /// <summary>
        /// Zoomt im takt wie rein-out-rein-out gemacht wird
        /// </summary>
        public void ZoomBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel) { return; }
            // This pops the backend zoom stack, which goes back to the previous view.
            BackendMap.PopZoomStack();
            Layout.LocalDirty = true;
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Gets/Sets the map rotation angle
        /// </summary>
        /// <value> angle in degrees in positive direction (clockwise) </value>
        public float RotationAngle
        {
            get { return BackendMap.RotationAngle; }
            set { BackendMap.RotationAngle = value; }
        }

        /// <summary>
        /// Gets/Sets the map tilt angle
        /// </summary>
        /// <value>angle in degrees must be in the range of 0 to 90"" </value>
        public float TiltAngle
        {
            get { return BackendMap.TiltAngle; }
            set { BackendMap.TiltAngle = value; }
        }

        /// <summary>
        /// Gets/Sets the the perpendicular of the tilt axis relative to top border
        /// </summary>
        /// <value>angle in degrees must be in the range of 0 to 90"" </value>
        public float TiltAxisAngle
        {
            get { return BackendMap.TiltAxisAngle; }
            set { BackendMap.TiltAxisAngle = value; }
        }

        /// <summary>
        ///  Includes all objects of all Maplayers
        /// </summary>
        public void FitInMap()
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel){ return; }
            BackendMap.FitInAll();
            Layout.LocalDirty = true;
            // After every fit the bookmark cursor is matched to the new view.
            SetBookmarkIndex(CentralPoint, Scale);
            if (_ZoomRectChangedEventEnabled)
            {

                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Fit in all layers specified by a list of map layer keys
        /// </summary>
        /// <param name="MapLayerKeys">list of map layer keys</param>
        public void FitInMapLayers(params String[] MapLayerKeys)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel) { return; }
            Int32[] mapLayerKeysInt = null;
            // A null key list fits the view to every map layer.
            if (MapLayerKeys != null)
            {
                mapLayerKeysInt = new Int32[MapLayerKeys.Length];
                for (Int32 i = 0; i < MapLayerKeys.Length; i++)
                {
                    mapLayerKeysInt[i] = ApiTools.ToBackendMapLayerKey(MapLayerKeys[i]);
                }
            }
            else
            {
                mapLayerKeysInt = new Int32[MapLayers.Count];
                for (Int32 i = 0; i < MapLayers.Count; i++)
                {
                    mapLayerKeysInt[i] = ApiTools.ToBackendMapLayerKey(MapLayers[i].Key);
                }
            }

            BackendMap.FitIn(mapLayerKeysInt);
            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);
            
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }


        /// <summary>
        /// Includes selected objects of a specified layer in the displayed map range
        /// </summary>
        /// <param name="MapLayerKey">key of the selected map layer</param>
        public void FitInSelectedObjects(String MapLayerKey)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel) { return; }

            // If no layer has this key, the view is not moved, but LocalDirty, the bookmark index
            // and the event are still updated.
            if (MapLayers[MapLayerKey] != null)
            {
                IMapLayer bend = MapLayers[MapLayerKey].BackendMapLayer;
                BackendMap.FitInSelected(bend);
            }
            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }


        /// <summary>
        /// Includes specified objects by keys
        /// </summary>
        /// <param name="LayerIndex">Index of the layer in the map the objects belongs to</param>
        /// <param name="KeyList">list of object keys</param>
        public void FitInByKeys(Int32 LayerIndex, Int32[] KeyList)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel) { return; }
            BackendMap.FitInByKey(MapLayers[LayerIndex].BackendMapLayer, KeyList);
            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }

        }


        /// <summary>
        /// Includes specified objects by keys
        /// </summary>
        /// <param name="LayerIndices">array of layer indices the objects belongs to</param>
        /// <param name="KeyList">array of arrays of object keys respectively</param>
        public void FitInByKeys(int[] LayerIndices, int[][] KeyList)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel)
            {
                return;
            }
            IMapLayer[] layers = new IMapLayer[LayerIndices.Length];
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i] = MapLayers[LayerIndices[i]].BackendMapLayer;
            }

            BackendMap.FitInByKey(layers, KeyList);
            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Includes all objects from the layer specified by its Key
        /// </summary>
        /// <param name="Layer">layer</param>
        /// <param name="KeyList">list of object keys</param>
        public void FitInByKeys(Layer layer, int[] KeyList)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel)
            {
                return;
            }
            BackendMap.FitInByKey(layer.InternalLayer, KeyList);
            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Müößte auch auf die Bildgröße einliegen...
        /// </summary>
        /// <param name="mapElements"></param>
        public void FitInMapElements(Collection<MapElement> mapElements)
        {
            // An empty or null collection returns before the before-change event, so listeners are
            // not notified.
            if (mapElements == null || mapElements.Count == 0)
            {
                return;
            }
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel)
            {
                return;
            }

            int[] keys = new int[mapElements.Count];
            for (int i = 0; i < mapElements.Count; i++)
            {
                // Element keys are converted with the map layer key conversion, so they must be in
                // the same string form as map layer keys.
                keys[i] = ApiTools.ToBackendMapLayerKey(mapElements[i].Key);
            }
            BackendMap.FitIn(keys);
            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Calculates the map scale and center point of the specified object
        /// </summary>
        /// <param name="LayerIndex">Layer index in the map</param>
        /// <param name="KeyList">position of the object in the layer</param>
        /// <param name="CentralPoint">center point of the specified object</param>
        /// <returns>needed scale for the selected object</returns>
        public float GetScaleByKey(Int32 LayerIndex, Int32[] KeyList, out Point CentralPoint)
        {
            CentralPoint = new Point();
            Single scaleToReturn;

            scaleToReturn = BackendMap.GetScaleByKey(MapLayers[LayerIndex].BackendMapLayer, KeyList, out CentralPoint);
            return scaleToReturn;
        }

        /// <summary>
        /// Automatic arranging of labels
        /// </summary>
        /// <param name="allowEnable"></param>
        /// <param name="allowShift"></param>
        /// <param name="allowDisable"></param>
        public void ArrangeLabels(MapLayer[] mapLayers, Boolean allowEnable, Boolean allowShift, Boolean allowDisable, Boolean includeObjects)
        {
            Int32[] arrangeLayerIdx = new Int32[mapLayers.Length];
            for (Int32 i = 0; i < mapLayers.Length; i++)
            {
                arrangeLayerIdx[i] = ApiTools.ToBackendMapLayerKey(mapLayers[i].Key);
            }
            BackendMap.ArrangeLabels(arrangeLayerIdx, allowEnable, allowShift, allowDisable, includeObjects, false);
        }


        /// <summary>
        /// Converts a point from geodata projection to layout/page coordinates
        /// </summary>
        /// <param name="geoPoint">coordinate point</param>
        /// <returns>result point in layout/page coordinates</returns>
        public Point GeoToLayout(Point geoPoint)
        {
            bool coordValid = true;
            return GeoToLayout(geoPoint, out coordValid);
        }
        /// <summary>
        /// Converts a point from geodata projection to layout/page coordinates
        /// </summary>
        /// <param name="geoPoint">coordinate point</param>
        /// <param name="coordValid">true if the conversion was successful</param>
        /// <returns>result point in layout/page coordinates</returns>
        public Point GeoToLayout(Point geoPoint, out bool coordValid)
        {
            return BackendMap.GeoToLayout(geoPoint, out coordValid);
        }

        /// <summary>
        /// Converts an array of points from geodata projection to layout/page coordinates
        /// </summary>
        /// <param name="geoPoints">array of coordinate points</param>
        /// <returns>Array of result points in layout/page coordinates</returns>
        public Point[] GeoToLayout(Point[] geoPoints)
        {
            return BackendMap.GeoToLayout(geoPoints);
        }

        /// <summary>
        /// Converts a bounding box from geodata coordinates to layout/page coordinates (norrmally millimeter)
        /// </summary>
        /// <param name="geoBox">GeoBox in geo coordinates of the map</param>
        /// <returns>RECTANGLE in layout coordinates</returns>
        public RECTANGLE GeoToLayout(GeoBox geoBox)
        {
            return BackendMap.GeoToLayout(geoBox.InternalBox);
        }

        /// <summary>
        /// Converts an array of points from layout/page coordinates to geodata coordinates
        /// </summary>
        /// <param name="layoutPoints">array of points in millimeter</param>
        /// <returns>array of points in geo coordinates</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public Point[] LayoutToGeo(Point[] layoutPoints)
        {
            return BackendMap.LayoutToGeo(layoutPoints);
        }

        /// <summary>
        /// Converts a point from layout/page coordinates to geodata coordinates
        /// </summary>
        /// <param name="layoutPoint">point in millimeter</param>
        /// <returns>geo coordinates of the respective layout/page point</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public Point LayoutToGeo(Point layoutPoint)
        {
            bool coordValid = true;
            return LayoutToGeo(layoutPoint, out coordValid);
        }

        /// <summary>
        /// Converts a point from layout/page coordinates to geodata coordinates
        /// </summary>
        /// <param name="layoutPoint">point in millimeter</param>
        /// <param name="coordValid">true if the conversion was successful</param>
        /// <returns>geo coordinates of the respective layout/page point</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public Point LayoutToGeo(Point layoutPoint, out bool coordValid)
        {
            return BackendMap.LayoutToGeo(layoutPoint, out coordValid);
        }

        /// <summary>
        /// Converts a point from projected coordinates in millimeters to layout coordinesin in mm
        /// </summary>
        /// <param name="p">point in millimeter</param>
        /// <returns>geo coordinates of the respective layout/page point</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public Point ProjectedToLayout(PointF p)
        {
            Transformation trans = ((IMap)InternalLayoutElement).Transformation;
            PointF result = trans.ApplyForward(p);
            // The result is truncated toward zero, so 12.7 becomes 12 and -12.7 becomes -12.
            return new Point((int)result.X, (int)result.Y);
        }

        /// <summary>
        /// Converts a point from projected coordinates in millimeters to layout coordinesin in mm
        /// </summary>
        /// <param name="p">point in millimeter</param>
        /// <returns>geo coordinates of the respective layout/page point</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public RECTANGLE ProjectedToLayout(RectF rect)
        {
            PointF p0 = new PointF(rect.Left, rect.Top);
            PointF p1 = new PointF(rect.Right, rect.Bottom);

            Point ul = ProjectedToLayout(p0);
            Point lr = ProjectedToLayout(p1);

            // Only the two corners are transformed. With rotation or tilt, the result is not the
            // bounding box of the transformed rectangle.
            return new RECTANGLE(ul.X, ul.Y, lr.X, lr.Y);
        }

        /// <summary>
        /// Converts a (positive) distance along the projected x or y axis in millimeters to layout coordinesin in mm
        /// </summary>
        /// <param name="projectedUnits">projected units</param>
        /// <returns>layout coordinates</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public double ProjectedToLayout(double projectedUnits)
        {
            return BackendMap.GeoToLayout(projectedUnits);
        }

        /// <summary>
        /// Converts a point from layout coordinates to projected coordinates in millimeters
        /// </summary>
        /// <param name="p">point in millimeter</param>
        /// <returns>geo coordinates of the respective layout/page point</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public PointF LayoutToProjected(Point p)
        {
            Transformation trans = ((IMap)InternalLayoutElement).Transformation;
            return trans.ApplyBackward((PointF)p);
        }
        
        /// <summary>
        /// Converts a rectangle from layout coordinates to projected coordinates in millimeters
        /// </summary>
        /// <param name="p">point in millimeter</param>
        /// <returns>geo coordinates of the respective layout/page point</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public RectF LayoutToProjected(RECTANGLE rect)
        {
            Point ul = new Point(rect.Left, rect.Top);
            Point lr = new Point(rect.Right, rect.Bottom);

            PointF pul = LayoutToProjected(ul);
            PointF plr = LayoutToProjected(lr);

            return new RectF(pul.X, pul.Y, plr.X, plr.Y); 
        }
        /// <summary>
        /// Converts a (positive) distance along the x or y axis in millimeters to projected coordinesin in mm
        /// </summary>
        /// <param name="layoutUnits">layout units</param>
        /// <returns>projected coordinates</returns>
        /// <remarks>The X-Coordinate refers to the easting, the Y-Coordinate to the northing</remarks>
        public double LayoutToProjected(double layoutUnits)
        {
            return BackendMap.LayoutToGeo(layoutUnits);
        }

        /// <summary>
        /// Changes the zoom rectangle or central point
        /// </summary>
        /// <param name="rZoom">zoom rectangle in geo coordinates of the map</param>
        public void SetZoomRect(RECTANGLE rZoom)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel)
            {
                return;
            }
            BackendMap.SetZoomRectangle(rZoom);

            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }

        /// <summary>
        /// Sets the zoom rectangle to the viewed area defined by the bookmark
        /// </summary>
        /// <param name="bookmark">Map bookmark with valid scaled zoom rectangle</param>
        public void ShowSection(MapBookmark bookmark)
        {
            ShowSection(bookmark.CentralPoint, bookmark.Scale);
        }

        /// <summary>
        /// Sets the zoom rectangle to the center point and scale. Recalculates the Bookmarks.
        /// </summary>
        /// <param name="centralPoint">new central point of the map</param>
        /// <param name="scale">new scale of the map</param>
        public void ShowSection(Point centralPoint, float scale)
        {
            // An unchanged view returns early, so no before-change event is raised and no
            // transaction is started.
            if (CentralPoint.Equals(centralPoint) && Scale == scale)
            {
                return;
            }

            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel) { return; }

            Layout.StartTransaction(null);
            bool oldZoomRectChangedEventEnabled = _ZoomRectChangedEventEnabled;
            try
            {
                // The per-property zoom events from CentralPoint and Scale are switched off so
                // that the whole change raises a single event at the end.
                _ZoomRectChangedEventEnabled = false;
                CentralPoint = centralPoint;
                Scale = scale;
                // This keeps the bookmark cursor on the bookmark that matches the new view, if
                // there is one.
                SetBookmarkIndex(CentralPoint, Scale);

            }
            catch (Exception ex)
            {
                Layout.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                // The earlier event setting is restored before the final check, so a caller that
                // turned events off still gets none.
                _ZoomRectChangedEventEnabled = oldZoomRectChangedEventEnabled;
                Layout.CommitTransaction();
            }
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }

        }


        /// <summary>
        /// Moves the zoom rectangle in the desired direction
        /// </summary>
        /// <param name="v">direction vector with x- and y-components</param>
        public void ShiftZoomRect(Vector v)
        {
            CancelEventArgs e = new CancelEventArgs();
            Layout.Application.Raise_BeforeChangeZoomRect(this, e);
            if (e.Cancel)
            {
                return;
            }
            BackendMap.ShiftZoomRectangle(v);

            Layout.LocalDirty = true;
            SetBookmarkIndex(CentralPoint, Scale);

            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
        }


        /// <summary>
        /// Creates a individual legend
        /// </summary>
        [Obsolete("Use MapLegendElement instead.")]
        public void CreateIndividualLegend(Int32 columnCount, String[] mapLayerKeys, String[] captions, RgFont itemFont,
                                String legendTitle, RgFont titleFont, String legendSubTitle, RgFont subTitleFont)
        {
            int[] mapLayerKeysInt = new int[mapLayerKeys.Length];
            for (int i = 0; i < mapLayerKeys.Length; i++)
            {
                mapLayerKeysInt[i] = ApiTools.ToBackendMapLayerKey(mapLayerKeys[i]);
            }

            FontDescription titleFD = titleFont.InternalFont;
            FontDescription subTitleFD = subTitleFont.InternalFont;
            FontDescription itemFD = itemFont.InternalFont;

            // API font sizes are in points, while the backend expects layout units. Each
            // description is converted before the legend is created.
            titleFD.Size = (Single)(UnitConverter.PointToLayoutUnits((Double)titleFont.Size));
            subTitleFD.Size = (Single)(UnitConverter.PointToLayoutUnits((Double)subTitleFont.Size));
            itemFD.Size = (Single)(UnitConverter.PointToLayoutUnits((Double)itemFont.Size));

            BackendMap.CreateIndividualLegend(columnCount, mapLayerKeysInt, captions, itemFD,
                                              legendTitle, titleFD, legendSubTitle, subTitleFD);
        }

        /// <summary>
        /// Gets a value indicating whether the map has at least one perspective
        /// </summary>
        public bool HasPerspective
        {
            get
            {
                // Any rotation, tilt or tilt axis that is not exactly zero counts as a
                // perspective.
                return (RotationAngle != 0.0)
                    || (TiltAngle != 0.0)
                    || (TiltAxisAngle != 0f);
            }
        }


        /// <summary>
        /// Return the dimensions in kilometers
        /// </summary>
        /// <param name="horzMapExtent"></param>
        /// <param name="vertMapExtent"></param>
        public void GetExtent(out float HorizontalExtent, out float VerticalExtent)
        {
            float sho, sve;
            RECTANGLE r;
            r = Rectangle;
            // Layout units are hundredths of a millimetre (see MmToMapLog), so dividing by 100000
            // gives metres on paper. Multiplying by Scale gives real metres, and dividing by 1000
            // gives kilometres. For example, a width of 20000 units (200 mm) at scale 50000 gives
            // 0.2 * 50000 / 1000 = 10 km.
            sho = r.AbsWidth / 100000.0F;
            sve = Rectangle.AbsHeight / 100000.0F;

            // This is the same conversion for both axes. A map 15000 units high at scale 50000
            // gives 0.15 * 50000 / 1000 = 7.5 km.
            HorizontalExtent = sho * Scale / 1000.0F; // Kilometers
            VerticalExtent = sve * Scale / 1000.0F;
        }


        /// <summary>
        /// Liefert das Projection Objekt des Layers. Wird dieses gesetzt, so wird das Projektionssystem fuer diesen Layer fixiert.
        /// </summary>
        public Projection Projection
        {
            get
            {
                return _Projection;
            }
            set
            {
                // Only the backend is set here. The cached _Projection is refreshed when the
                // backend reports a ProjectionMetaData change.
                BackendMap.Projection = value.InternalProjection;
            }
        }

        /// <summary>
        /// Sets/Gets the flag to enable/disable projection. ProjectionAngle is changed, but not the MapLayers
        /// </summary>
        public bool AutoAdjustProjection
        {
            get
            {
                return BackendMap.AutoAdjustProjection;
            }
            set
            {
                BackendMap.AutoAdjustProjection = value;
            }
        }

        /// <summary>
        /// Returns a sorted list of MapBookmarks (Using lastly used scale and zoomrectangle combinations)
        /// Every time the user drags the zoom rectangle arround, the first bookmark will be overwritted (Lazy Bookmark Concept)
        /// The zooming is not influenced by this method
        /// </summary>
        public MapBookmark[] GetBookmarks()
        {
            // The bookmarks are copied into new API objects, so changing the result does not
            // change the map.
            ArrayList bookmarks = new ArrayList(BackendMap.Bookmarks);
            MapBookmark[] apiBookmarks = new MapBookmark[bookmarks.Count];
            for (int i = 0; i < bookmarks.Count; i++)
            {
                SymeLor.GeoMarketing.Interfaces.MapBookmark bemb = (SymeLor.GeoMarketing.Interfaces.MapBookmark)bookmarks[i];
                apiBookmarks[i] = new MapBookmark(bemb.Name, bemb.CentralPoint, bemb.Scale);
            }
            return apiBookmarks;
        }

        /// <summary>
        /// Sets the MapBookmarks of the Map. Old bookmarks will be deleted
        /// </summary>
        public void SetBookmarks(MapBookmark[] Bookmarks)
        {
            try
            {
                Layout.StartTransaction("TA_SetBookmarks");

                try
                {
                    ArrayList b = new ArrayList(BackendMap.Bookmarks);
                    // Index 0 is removed repeatedly, so the backend list empties regardless of how
                    // it renumbers after each removal.
                    while (b.Count > 0)
                    {
                        BackendMap.RemoveBookmark(0);
                        b.RemoveAt(0);
                    }

                    for (Int32 i = 0; i < Bookmarks.Length; i++)
                    {
                        // Bookmarks are added in the given array order. A null array throws inside
                        // the transaction and is passed to HandleBackendException.
                        BackendMap.AddBookmark(Bookmarks[i].Name, Bookmarks[i].CentralPoint, Bookmarks[i].Scale);
                    }
                }
                catch
                {
                    Layout.RollbackTransaction();
                    throw;
                }
                finally
                {
                    Layout.CommitTransaction();
                }

                // The change event is raised only after the transaction has been committed.
                Layout.Application.Raise_MapBookmarksChanged(this);

            }
            catch (Exception e)
            {
                RegioApplication.HandleBackendException(e);
            }

        }

        /// <summary>
        /// Adds a Bookmark to the beginning of the backend-bookmark-list
        /// </summary>
        /// <param name="mb">the new bookmark</param>
        public void AddBookmark(MapBookmark mb)
        {
            BackendMap.AddBookmark(mb.Name, mb.CentralPoint, mb.Scale);
        }

        /// <summary>
        /// Returns an unique bookmark-name
        /// </summary>
        public String GetUniqueBookmarkName(String name)
        {
            IList tmpBookmarkList = BackendMap.Bookmarks;
            // With no bookmarks at all, any name is already unique and is returned unchanged.
            if (tmpBookmarkList == null || tmpBookmarkList.Count == 0)
            {
                return name;
            }
            String uniqueBookmarkName = name;
            bool unique = false;
            Int32 cnt = 1;
            // This loop ends only after a full pass over the list finds no bookmark with the
            // candidate name.
            while (!unique)
            {
                Int32 i;
                for (i = 0; i < tmpBookmarkList.Count; i++)
                {
                    if (((SymeLor.GeoMarketing.Interfaces.MapBookmark)tmpBookmarkList[i]).Name == uniqueBookmarkName)
                    {
                        // Each clash moves on to the next suffix and the whole list is searched
                        // again. For example, if "North" and "North (1)" already exist, the first
                        // pass gives "North (1)", the second gives "North (2)", and the third pass
                        // finds no clash.
                        uniqueBookmarkName = name + " (" + cnt + ")";
                        cnt++;
                        unique = false;
                        break;
                    }
                    else
                    {
                        unique = true;
                    }
                }
            }

            return uniqueBookmarkName;
        }

        /// <summary>
        /// Liefert den Index der MapLayer, die derzeit sichtbar sind
        /// </summary>
        /// <param name="LayoutPoint">Der zu prfende Punkt</param>
        /// <param name="Width">Die visuelle Breite des Layout-objektes</param>
        /// <param name="Height">Die visuelle Hhe des Layout-objektes</param>
        public Int32[] GetObjectKeysAt(Point LayoutPoint, LayoutDisplayContext ldc, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {

            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);
            // The layout point is converted into clip-box pixels for the given display context
            // before the backend hit test.
            return BackendMap.GetObjectKeysAt(ldc.FromLayoutToClipBoxPixel(LayoutPoint), ldc.InternalDisplayContext, IncludeAllObjects, includeLayers);
        }

        /// <summary>
        /// Liefert die Keys der Objekte unter einem Layout-Punkt, je MapLayer ein Array
        /// (oberer Index: Layer-Index, unterer Index: Treffer)
        /// </summary>
        public Int32[][] GetObjectKeysAtLayoutPoint(Point LayoutPoint, LayoutDisplayContext ldc, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            // The point hit test as drawn (symbols, lines and areas with their extent): each layer's key under the point, -1 for none.
            Int32[] keys = GetObjectKeysAt(LayoutPoint, ldc, IncludeAllObjects, MapLayersToCheck);
            Int32[][] result = new Int32[keys.Length][];
            for (int i = 0; i < keys.Length; i++)
                result[i] = keys[i] < 0 ? new Int32[0] : new Int32[] { keys[i] };
            return result;
        }


        /// <summary>
        /// Liefert die Keys aller Objekte, die innerhalb eines bestimmten Rechtecks liegen
        /// </summary>
        /// <param name="LayoutRect">Das Rechteck</param>
        /// <param name="Width">Die visuelle Breite des Layout-objektes</param>
        /// <param name="Height">Die visuelle Hhe des Layout-objektes</param>
        public Int32[][] GetObjectKeysInRect(RECTANGLE LayoutRect, LayoutDisplayContext ldc, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);
            return BackendMap.GetObjectKeysInsideRectangle(ldc.FromLayoutToClipBoxPixel(LayoutRect), ldc.InternalDisplayContext, IncludeAllObjects, includeLayers);
        }

        /// <summary>
        /// Liefert die Keys aller Objekte, die innerhalb einer Ellipse liegen, die durch das gewhlte Layout-Rechteck 
        /// </summary>
        /// <param name="LayoutRect">Ellipse</param>
        /// <param name="Width">Die visuelle Breite des Layout-objektes</param>
        /// <param name="Height">Die visuelle Hhe des Layout-objektes</param>
        public Int32[][] GetObjectKeysInEllipse(RECTANGLE LayoutRect, LayoutDisplayContext ldc, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);
            return BackendMap.GetObjectKeysInsideEllipse(ldc.FromLayoutToClipBoxPixel(LayoutRect), ldc.InternalDisplayContext, IncludeAllObjects, includeLayers);
        }

        /// <summary>
        ///  Liefert die Keys aller Objekte, die innerhalb eines beliebigen Polygons liegen
        /// </summary>
        /// <param name="LayoutPolygon">Das Polygon</param>
        /// <param name="Width">Die visuelle Breite des Layout-objektes</param>
        /// <param name="Height">Die visuelle Hhe des Layout-objektes</param>
        public Int32[][] GetObjectKeysInPolygon(Point[] LayoutPolygon, LayoutDisplayContext ldc, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);
            return BackendMap.GetObjectKeysInsidePolygon(ldc.FromLayoutToClipBoxPixel(LayoutPolygon), ldc.InternalDisplayContext, IncludeAllObjects, includeLayers);
        }


        /// <summary>
        /// Liefert die Keys aller Objekte, die einen gewhlten bergebenen Ort aus einer Ebene schneiden
        /// </summary>
        /// <param name="MatchLayer">bergabeebene</param>
        /// <param name="MatchObjectIndex">Index des bergebenen Ortes</param>
        /// <param name="Width">Die visuelle Breite des Layout-objektes</param>
        /// <param name="Height">Die visuelle Hhe des Layout-objektes</param>
        public Int32[][] GetObjectKeysInObject(Layer MatchLayer, Int32 MatchObjectKey, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);

            return BackendMap.GetObjectKeysInObject(MatchLayer.BackendLayer, MatchObjectKey, IncludeAllObjects, includeLayers);
        }

        /// <summary>
        /// Liefert die Keys der Objekte zurueck, in Luftlinie im Radius liegeneinen bergebenen Ort aus einer Ebene schneiden
        /// </summary>
        /// <param name="MatchLayer">bergabeebene</param>
        /// <param name="MatchObjectIndex">Index des bergebenen Ortes</param>
        /// <param name="RadiusInKm">Radius in Kilometern</param>
        /// <param name="MapLayersToCheck">Ebenen, die auf Schnitt getestet werden (??? < 0)</param>
        public Int32[][] GetObjectKeysInRadius(Point GeoPoint, Single RadiusInKm, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);

            // The radius is taken around a geographic point, not a layout point, so no display
            // context is needed.
            return BackendMap.GetObjectKeysInRadius(GeoPoint, RadiusInKm, IncludeAllObjects, includeLayers);
        }


        /// <summary>
        /// Liefert die Keys der Objekte zurueck, die einen um einen bergebenen (MatchObjectKey) Ort herum gelegenen Korridor schneiden
        /// </summary>
        /// <param name="MatchLayer">bergabeebene</param>
        /// <param name="MatchObjectIndex">Index des bergebenen Ortes</param>
        /// <param name="BufferWidthInKm">Breite des Korridors in Kilometer</param>
        /// <param name="MapLayersToCheck">Ebenen, die auf Schnitt getestet werden (??? < 0)</param>
        public Int32[][] GetObjectKeysInBuffer(Layer MatchLayer, Int32 MatchObjectKey, Single BufferWidthInKm, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            // A single key is wrapped into a one-element array and goes through the same buffer
            // query.
            return GetObjectKeysInBuffer(MatchLayer, new int[] { MatchObjectKey }, BufferWidthInKm, IncludeAllObjects, MapLayersToCheck);
        }

        /// <summary>
        /// Liefert die Keys der Objekte zurueck, die einen um einen ganze Reihe von bergebenen Orten herum gelegenen Korridor schneiden
        /// </summary>
        /// <param name="MatchLayer">bergabeebene</param>
        /// <param name="MatchObjectIndex">Index des bergebenen Ortes</param>
        /// <param name="BufferWidthInKm">Breite des Korridors in Kilometer</param>
        /// <param name="MapLayersToCheck">Ebenen, die auf Schnitt getestet werden (??? < 0)</param>
        public Int32[][] GetObjectKeysInBuffer(Layer MatchLayer, Int32[] MatchObjectKeys, Single BufferWidthInKm, Boolean IncludeAllObjects, MapLayer[] MapLayersToCheck)
        {
            Boolean[] includeLayers = GetIncludeLayers(MapLayersToCheck);
            return BackendMap.GetObjectKeysInBuffer(MatchLayer.BackendLayer, MatchObjectKeys, BufferWidthInKm, IncludeAllObjects, includeLayers);
        }
        /// <summary>
        /// Gets the first NorthArrow from the child list.
        /// </summary>
        /// <remarks>
        /// The rectangle is always symmetric and the return value 
        /// represents relative sizes.
        /// </remarks>
        /// <returns>NorthArrowDecription in percent. (0.0 - 100.0)</returns>
        [Obsolete]
        public NorthArrowDescription GetNorthArrow()
        {
            INorthArrowElement nae = BackendMap.GetFirstNorthArrow();
            if (nae != null)
            {
                try
                {
                    NorthArrowDescription ndout = ApiTools.ToApi(nae.Description);

                    // Relativ umrechnen
                    ndout.Rectangle = new RectF(
                        ((ndout.Rectangle.Left - Rectangle.Left) * 100) / Rectangle.AbsWidth,
                        ((ndout.Rectangle.Top - Rectangle.Bottom) * 100) / Rectangle.AbsHeight,
                        ((ndout.Rectangle.Right - Rectangle.Left) * 100) / Rectangle.AbsWidth,
                        ((ndout.Rectangle.Bottom - Rectangle.Bottom) * 100) / Rectangle.AbsHeight);
                    return ndout;
                }
                catch { }
            }

            // This default applies both when there is no north arrow and when converting one
            // fails. It sits in the upper right corner, from 85 to 95 percent on both axes.
            return new NorthArrowDescription(NorthArrowType.CompassRoseBlackWhite, new RectF(85, 95, 95, 85), false);
        }

        
        /// <summary>
        /// Sets a NorthArrow for the map.
        /// </summary>
        /// <remarks>
        /// The rectangle is automatically symmetric and the nd 
        /// represents relative sizes.
        /// </remarks>
        /// <param name="nd">NorthArrowDecription in percent. (0.0 - 100.0)</param>
        [Obsolete]
        public void SetNorthArrow(NorthArrowDescription nd)
        {
            // Percentages go back to layout units. For example, Left 10 percent in a frame
            // starting at 10000 and 20000 wide gives 10000 + 0.01 * 10 * 20000 = 12000.
            RECTANGLE layoutRect = new RECTANGLE(
                new RectF(Rectangle.Left  + 0.01F * nd.Rectangle.Left * Rectangle.AbsWidth,
                          Rectangle.Bottom + 0.01F * nd.Rectangle.Top * Rectangle.AbsHeight,
                          Rectangle.Left + 0.01F * nd.Rectangle.Right * Rectangle.AbsWidth,
                          Rectangle.Bottom + 0.01F * nd.Rectangle.Bottom * Rectangle.AbsHeight));
            NorthArrowElement element = null;
            INorthArrowElement backendElememt = BackendMap.GetFirstNorthArrow();
            if (backendElememt != null)
            {
                // The backend arrow key has to be resolved to its API element, which may be on any
                // page of the layout. If it cannot be resolved, a new arrow is added to this map's
                // page.
                element = (NorthArrowElement)Page.Layout.SearchElementOnPages(backendElememt.Key);

            }
            if (element != null)
            {

                    element.Rectangle = layoutRect;
                    element.Description = nd;

            }
            else
            {
                Page.AddNorthArrow(layoutRect, this, nd);
            }
        }


        /// <summary>
        /// Gets the first MapScale from the child list.
        /// </summary>
        /// <remarks>
        /// The rectangle is always symmetric and the return value 
        /// represents relative sizes.
        /// </remarks>
        /// <returns>MapScaleDecription in percent. (0.0 - 100.0)</returns>
        [Obsolete]
        public MapScaleDescription GetMapScale()
        {
            IMapScaleElement mse = BackendMap.GetFirstMapScale();
            if (mse != null)
            {
                try
                {

                    MapScaleDescription msd = (MapScaleDescription)ApiTools.ToApi(mse.Description);
                    float fsize = msd.Font.Size;
                    // A font fixed in points only needs converting from layout units to points.
                    // Any other font size is first carried from projected units into layout units
                    // by ProjectedToLayout.
                    if (msd.Font.InternalFont.Fixation == SizeFixationType.Layout)
                    {
                        fsize = (float)UnitConverter.LayoutUnitsToPoint(fsize);
                    }
                    else
                    {
                        fsize = (float)UnitConverter.LayoutUnitsToPoint(ProjectedToLayout(fsize));
                    }
                    msd.Font.Size = fsize;

                    // The element rectangle is converted into percentages of the map frame,
                    // measured from its Left and Bottom edges. For example, Left 12000 in a frame
                    // with Left 10000 and width 20000 becomes (2000 * 100) / 20000 = 10 percent.
                    msd.Rectangle = new RectF(((mse.Rectangle.Left - Rectangle.Left) * 100f) / Rectangle.AbsWidth,
                                              ((mse.Rectangle.Top - Rectangle.Bottom) * 100f) / Rectangle.AbsHeight,
                                              ((mse.Rectangle.Right - Rectangle.Left) * 100f) / Rectangle.AbsWidth,
                                              (Single)((mse.Rectangle.Bottom - Rectangle.Bottom) * 100f / Rectangle.AbsHeight));
                    return msd;
                }
                catch { }
            }
            // The default bar size is stored as a percentage of the map frame. 50000 / AbsHeight
            // equals 500 layout units expressed as a percentage. For example, with AbsHeight 20000
            // it is 2.5 percent.
            float relativeHeight = 50000f / Rectangle.AbsHeight;
            // In the same way, 300000 / AbsWidth is 3000 layout units wide as a percentage. For a
            // frame 30000 units wide that is 10 percent.
            float relativeWidth = 300000f / Rectangle.AbsWidth;
            // The bar is placed 5 percent in from the left and bottom edges. Top is larger than
            // Bottom because the relative coordinates are measured upward from the frame's Bottom
            // edge.
            RectF rect = new RectF(5, 5 + relativeHeight, 5 + relativeWidth, 5);

            return new MapScaleDescription(MapScaleType.DistanceBlackWhite, rect, false);
        }

        
        /// <summary>
        /// Sets a MapScale for the map.
        /// </summary>
        /// <remarks>
        /// The rectangle is automatically symmetric and the nd 
        /// represents relative sizes.
        /// </remarks>
        /// <param name="nd">MapScaleDecription in percent. (0.0 - 100.0)</param>
        [Obsolete]
        public void SetMapScale(MapScaleDescription md)
        {
            // This uses the same percentage-to-layout mapping as SetNorthArrow and the inverse of
            // GetMapScale. Both are relative to the frame's Left and Bottom edges.
            RECTANGLE layoutRect = new RECTANGLE(
                new RectF(Rectangle.Left + 0.01F * md.Rectangle.Left * Rectangle.AbsWidth,
                          Rectangle.Bottom + 0.01F * md.Rectangle.Top * Rectangle.AbsHeight,
                          Rectangle.Left + 0.01F * md.Rectangle.Right * Rectangle.AbsWidth,
                          Rectangle.Bottom + 0.01F * md.Rectangle.Bottom * Rectangle.AbsHeight));
            MapScaleElement element = null;
            IMapScaleElement backendElement = BackendMap.GetFirstMapScale();
            if (backendElement != null)
            {
                // If no API element is found for the backend scale bar, a new one is added rather
                // than the existing one being updated.
                element = (MapScaleElement)Layout.SearchElementOnPages(backendElement.Key);

            }
            if (element != null)
            {

                element.Rectangle = layoutRect;
                // The element keeps its font size in layout units; md has it in points, as GetMapScale
                // gives it and AddMapScale takes it.
                md.Font = new RgFont(md.Font);
                md.Font.Size = (float)UnitConverter.PointToLayoutUnits(md.Font.Size);
                element.Description = md;

            }
            else
            {
                Page.AddMapScale(layoutRect, this, md);
            }
        }

        /// <summary>
        /// Calculates the biggest possible Square for export.
        /// </summary>
        /// <returns></returns>
        public RectF GetMaxMapExtent()
        {
            return BackendMap.GetMaxMapExtent();
        }

        /// <summary>
        /// Zeichnet das Silhouettenbild in das GDI-Objekt unterhalb der Karte
        /// </summary>
        /// <param name="ldc">LayoutDisplayContext</param>
        /// <param name="g">Graphics Objekt zum zeichnen</param>
        /// <param name="clipbox">Objekt-Clipbox</param>
        public void DrawSilhouette(LayoutDisplayContext ldc, Graphics g, RECTANGLE clipbox)
        {
            
            BackendMap.DrawSilhouette(ldc.InternalDisplayContext, g, clipbox, Tools.MapOverviewBackColor, Tools.MapOverviewContentColor, Tools.MapOverviewLinePointsColor);
        }

        

        /// <summary>
        /// Seaches for a value in the Map. If no Layer wih the given index is found, it takes the next available layer
        /// in direction of the find flags.
        /// </summary>
        /// <param name="findvalue">The value to find</param>
        /// <param name="mapLayerIdxs">Array with the layer indexes that shall be searched. If null, all visible map layers of the map will be searched.</param>
        /// <param name="columnKeys">Array with the keys of the database columns that shall be searched. If null, then all database columns will be searched.</param>
        /// <param name="findType">The find type. Determines, whether if the find shall search only the exact matching and other flags</param>
        /// <param name="lastMapLayerIndex">The Layer index of the map, where a successful find occured. If the find misses, then it will not be changed</param>
        /// <param name="lastMatchIndex">The index of the last find result in the selected Layers. If the index greater than 0 and a new layer is selected, then the find will continue
        /// from (lastMatchIndex + 1).</param>
        /// <param name="lastMatchColKey">Index of the last matching column. If it is other than -1, it will be used for searching. This can be usefull, when you want to provide auto-complete</param>
        /// <returns>Returns the text of the databaseentry of a match. </returns>
        [Obsolete("Please use FindValueEx instead.")]
        public void FindValue(string findvalue, int[] mapLayerIdxs, string[] columnKeys, FindFlags findType, ref int lastMapLayerIndex, ref int lastMatchIndex, ref string lastMatchColKey)
        {
            FindValueEx(findvalue, mapLayerIdxs, columnKeys, findType, ref lastMapLayerIndex, ref lastMatchIndex, ref lastMatchColKey);
        }

        /// <summary>
        /// Seaches for a value in the Map. If no Layer wih the given index is found, it takes the next available layer
        /// in direction of the find flags.
        /// </summary>
        /// <param name="findvalue">The value to find</param>
        /// <param name="mapLayerIdxs">Array with the layer indexes that shall be searched. If null, all visible map layers of the map will be searched.</param>
        /// <param name="columnKeys">Array with the keys of the database columns that shall be searched. If null, then all database columns will be searched.</param>
        /// <param name="findType">The find type. Determines, whether if the find shall search only the exact matching and other flags</param>
        /// <param name="lastMapLayerIndex">The Layer index of the map, where a successful find occured. If the find misses, then it will not be changed</param>
        /// <param name="lastMatchIndex">The index of the last find result in the selected Layers. If the index greater than 0 and a new layer is selected, then the find will continue
        /// from (lastMatchIndex + 1).</param>
        /// <param name="lastMatchColKey">Index of the last matching column. If it is other than -1, it will be used for searching. This can be usefull, when you want to provide auto-complete</param>
        /// <returns>Returns the text of the databaseentry of a match. </returns>
        public string FindValueEx(string findvalue, int[] mapLayerIdxs, string[] columnKeys, FindFlags findType, ref int lastMapLayerIndex, ref int lastMatchIndex, ref string lastMatchColKey)
        {
            
            List<int> visibleMapLayerIdxs = new List<int>();
            if (mapLayerIdxs == null)
            {
                for (int i = 0; i < this.MapLayers.Count; i++)
                {
                    if (this.MapLayers[i].IsVisible)
                    {
                        visibleMapLayerIdxs.Add(i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < mapLayerIdxs.Length; i++)
                {
                    // Only visible layers are searched, including when the caller names the
                    // indices explicitly.
                    if (this.MapLayers[mapLayerIdxs[i]].IsVisible)
                    {
                        visibleMapLayerIdxs.Add(mapLayerIdxs[i]);
                    }
                }
            }
            int[] LN = visibleMapLayerIdxs.ToArray();
            // When no visible layer is left, both cursors are reset to -1 and null is returned, so
            // the next call starts fresh.
            if (LN.Length == 0)
            {
                lastMapLayerIndex = -1;
                lastMatchIndex = -1;
                return null;
            }
           
            // Suche die Startebene.
            int currentListIdx = -1;
            // A negative last layer starts the search at the first searchable layer. A last layer
            // that is no longer searchable also falls back to the first.
            if (lastMapLayerIndex < 0)
            {
                lastMapLayerIndex = LN[0];
                currentListIdx = 0;
            }
            else
            {
                for (int i = 0; i < LN.Length; i++)
                {
                    if (LN[i] == lastMapLayerIndex)
                    {
                        currentListIdx = i;
                        break;
                    }
                }
            }
            if (currentListIdx < 0)
            {
                currentListIdx = 0;
            }

            int startIdxInEbene = lastMatchIndex;
            string searchResult = null;
            
            // The loop moves from layer to layer until the search in a layer reports a match,
            // which leaves lastMatchIndex different from -1. Backwards mode walks the list
            // downward, and otherwise it walks upward.
            while ((startIdxInEbene == lastMatchIndex || lastMatchIndex == -1) // Bei einzelnen Ebenen lastMatchIndex der aktuellen Ebene
                && (currentListIdx > -1 && currentListIdx < LN.Length))
            {
                MapLayer ml = MapLayers[LN[currentListIdx]];
                searchResult = ml.FindValue(findvalue, columnKeys, findType, ref lastMatchIndex, ref lastMatchColKey, this);
                if (lastMatchIndex != -1)
                {
                    break;
                }
                if ((findType & FindFlags.Backwards) != 0)
                {
                    currentListIdx--;
                    if (currentListIdx >= 0)
                    {
                        lastMapLayerIndex = LN[currentListIdx];
                    }
                    
                }
                else
                {
                    currentListIdx++;
                    if (currentListIdx < LN.Length)
                    {
                        lastMapLayerIndex = LN[currentListIdx];
                    }
                }
            }
            // The zoom event is raised after every search, because a search can move the view to
            // the match.
            if (_ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
            return searchResult;
        }

		/// <summary> Kopiert anhand eines Identitaetsobjekts alle Informationen in ein Zielobjekt</summary>
        /// <param name="scrMapLayer">Kartenebene der Quelle</param>
        /// <param name="objectIndex">Nummer des Objektes in der Ebene</param>
        /// <param name="destMap">Zielkarte</param>
        public Dictionary<string, string> CopyRegionTo(string srcMapLayerKey, Int32 objectIndex, Map destMap)
        {
            MapLayer scrMapLayer = _mapLayers[srcMapLayerKey];
            
            if (scrMapLayer == null)
            {
                throw new RegioApplicationException(ExceptionReason.MapLayerWithKeyNotExists, srcMapLayerKey);
            }
            int objectKey;
            // The special External and All keys are passed through unchanged. Any other value is
            // treated as an object index and turned into its key.
            if (objectIndex == (int)ConstantObjectKey.External || objectIndex == (int)ConstantObjectKey.All)
            {
                objectKey = objectIndex;
            } else {
                objectKey = scrMapLayer.Layer.GetObjectKey(objectIndex);
            }

            Dictionary<string, string> copyTable = new Dictionary<string, string>();
            // The returned table maps each copied source key to its new key in the destination
            // map, both as strings.
            foreach (KeyValuePair<int, int> item in scrMapLayer.BackendMapLayer.CopyRegions(objectKey, destMap.BackendMap))
            {
                copyTable.Add(item.Key.ToString(), item.Value.ToString());
            }
            return copyTable;
        }

        /// <summary>
        /// Copies the region like the three-argument overload. In each point layer of a customer
        /// column, only the objects whose value in that column is regionValue stay visible, in
        /// place of those found by geo position.
        /// </summary>
        public Dictionary<string, string> CopyRegionTo(string srcMapLayerKey, Int32 objectIndex, Column[] customerColumns, string regionValue, Map destMap)
        {
            Dictionary<string, string> copyTable = CopyRegionTo(srcMapLayerKey, objectIndex, destMap);
            destMap.Layout.StartTransaction("TA_CopyRegions");
            try
            {
                foreach (Column column in customerColumns)
                {
                    Layer layer = column.Layer;
                    for (int m = 0; m < destMap.MapLayers.Count; m++)
                    {
                        MapLayer destMapLayer = destMap.MapLayers[m];
                        if (destMapLayer.Layer.Key != layer.Key)
                            continue;
                        destMapLayer.BackendMapLayer.SetObjectVisible((int)ConstantObjectKey.All, false);
                        for (int i = 0; i < layer.ObjectCount; i++)
                        {
                            object value = layer.GetValue(i, column.Index);
                            if (value != null && value != DBNull.Value && value.ToString() == regionValue)
                                destMapLayer.BackendMapLayer.SetObjectVisible(layer.GetObjectKey(i), true);
                        }
                    }
                }
            }
            catch
            {
                destMap.Layout.RollbackTransaction();
                throw;
            }
            finally
            {
                destMap.Layout.CommitTransaction();
            }
            return copyTable;
        }

        public void CopyContentsTo(string scrMapLayerKey, Int32 objectIndex, Single scale, Map destMap)
        {
            // A negative object index is ignored and nothing is copied.
            if (objectIndex >= 0)
            {
                MapLayer scrMapLayer = _mapLayers[scrMapLayerKey];
                Point p = scrMapLayer.Layer.GetObjectCentroid(objectIndex);

                try
                {
                    destMap.Layout.StartTransaction("TA_CopyContentTo");
                    BackendMap.CopyContentsTo(destMap.InternalMap);
                    // The destination view is centred on the centroid of the source object, and
                    // the given scale is then applied to the destination map.
                    destMap.CentralPoint = p;
                    destMap.Scale = scale;
                }
                catch
                {
                    destMap.Layout.RollbackTransaction();
                }
                finally
                {
                    destMap.Layout.CommitTransaction();    
                }
            }
        }

        public Dictionary<string, string> CopyContentsAndHideExternalPoints(string scrMapLayerKey, Int32 objectIndex, Single scale, Map destMap)
        {
            // A negative object index copies nothing and returns null. Null is also returned when
            // the copy fails, after the rollback.
            if (objectIndex >= 0)
            {
                destMap.Layout.StartTransaction("TA_CopyContentTo");
                try
                {
                    MapLayer scrMapLayer = _mapLayers[scrMapLayerKey];
                    Point p = scrMapLayer.Layer.GetObjectCentroid(objectIndex);

                    Dictionary<IMapItem, IMapItem> copyTable = BackendMap.CopyContentsTo(destMap.InternalMap);
                    // Das Objekt, das als Quelle diente, muss ansonsten verschwinden.
                    if (copyTable.ContainsKey(scrMapLayer.InternalMapLayer))
                    {
                        IMapLayer ml = copyTable[scrMapLayer.InternalMapLayer] as IMapLayer;
                        ml.SetObjectVisible(-3, false);
                        ml.SetObjectVisible(ml.Layer.GetObjectKey(objectIndex), true);
                    }

                    destMap.CentralPoint = p;
                    destMap.Scale = scale;

                    Dictionary<string, string> copyTableReturn = new Dictionary<string, string>();
                    foreach (KeyValuePair<IMapItem, IMapItem> item in copyTable)
                    {
                        copyTableReturn.Add(item.Key.Key.ToString(), item.Value.Key.ToString());
                    }
                    return copyTableReturn;
                }
                catch
                {
                    destMap.Layout.RollbackTransaction();
                }
                finally
                {
                    destMap.Layout.CommitTransaction();
                }
            }

            return null;
        }


        public void CopyContentsTo(Map destMap)
        {
            BackendMap.CopyContentsTo(destMap.InternalMap);
            destMap.UpdateIfInsideTransaction();
        }


		/// <summary> 
        /// Copies informations based upon an identification objects into the destinybject
        /// </summary>
        /// <param name="srcMapLayer">Key of the source layer</param>
        /// <param name="objectKey">Key of the object</param>
        /// <param name="destMap">Destination map</param>
        public void CopyRegionToByKey(string srcMapLayerKey, Int32 objectKey, Map destMap)
        {
            MapLayer scrMapLayer = _mapLayers[srcMapLayerKey];
            if (scrMapLayer == null)
            {
                throw new RegioApplicationException(ExceptionReason.MapLayerWithKeyNotExists, srcMapLayerKey);
            }
            scrMapLayer.BackendMapLayer.CopyRegions(objectKey, destMap.BackendMap);
            // An empty destination map is fitted to the copied region, a change of its view that
            // the backend does not report, so it is raised here as the other view changes raise it.
            if (destMap._ZoomRectChangedEventEnabled)
            {
                Layout.Application.Raise_ZoomRectChanged(destMap);
            }
        }

       

        public IMap InternalMap { get {return BackendMap;}}

        /// <summary>
        /// Showing the next section in the bookmark order. It is cyclic on last bookmark selected it starts with the first.
        /// </summary>
        public void NextBookmark()
        {
            if (BackendMap.Bookmarks != null && BackendMap.Bookmarks.Count > 0)
            {
                // Stepping forward wraps from the last bookmark to the first. If the index already
                // lies past the end, for example after bookmarks were removed, nothing is shown.
                if (_BookmarkIndex < BackendMap.Bookmarks.Count - 1)
                {
                    _BookmarkIndex++;
                    SymeLor.GeoMarketing.Interfaces.MapBookmark mb = (SymeLor.GeoMarketing.Interfaces.MapBookmark)BackendMap.Bookmarks[_BookmarkIndex];
                    ShowSection(mb.CentralPoint, mb.Scale);
                }
                else if (_BookmarkIndex == BackendMap.Bookmarks.Count - 1)
                {
                    _BookmarkIndex = 0;
                    SymeLor.GeoMarketing.Interfaces.MapBookmark mb = (SymeLor.GeoMarketing.Interfaces.MapBookmark)BackendMap.Bookmarks[_BookmarkIndex];
                    ShowSection(mb.CentralPoint, mb.Scale);
                }
            }
        }

        /// <summary>
        /// Showing the previous section in the bookmark order. It is cyclic on last bookmark selected it starts with the first.
        /// </summary>
        public void PreviousBookmark()
        {
            if (BackendMap.Bookmarks != null && BackendMap.Bookmarks.Count > 0)
            {
                // Stepping backward wraps from the first bookmark to the last.
                if (_BookmarkIndex > 0)
                {
                    _BookmarkIndex--;
                    SymeLor.GeoMarketing.Interfaces.MapBookmark mb = (SymeLor.GeoMarketing.Interfaces.MapBookmark)BackendMap.Bookmarks[_BookmarkIndex];
                    ShowSection(mb.CentralPoint, mb.Scale);
                }
                else if (_BookmarkIndex == 0)
                {
                    _BookmarkIndex = BackendMap.Bookmarks.Count - 1;
                    SymeLor.GeoMarketing.Interfaces.MapBookmark mb = (SymeLor.GeoMarketing.Interfaces.MapBookmark)BackendMap.Bookmarks[_BookmarkIndex];
                    ShowSection(mb.CentralPoint, mb.Scale);
                }
            }
        }

        

        public void UpdateTableWithContainedLayers(Hashtable ht)
        {
            for (Int32 i = 0; i < MapLayers.Count; i++)
            {
                // The table counts how often each layer key occurs across maps. The first
                // occurrence adds 1, and each further occurrence increments the stored count.
                string key = MapLayers[i].Layer.Key;
                if (ht.ContainsKey(key))
                {
                    Int32 integerValue = (Int32)(ht[key]);
                    ht[key] = ++integerValue;
                }
                else
                {
                    ht.Add(key, 1);
                }
            }
        }





        /// <summary>
        /// Get/Set the grid description of the map. Grids cannot be added/removed/changed otherwise.
        /// Grid will be marked as modified as soon as execution as been transfer to another thread.
        /// </summary>
        public MapGridDescription MapGrid
        {
            get
            {
                MapGridDescription desc = (MapGridDescription)ApiTools.ToApi(BackendMap.Grid);
                RgFont f = desc.LabelFont;
                // The backend stores the label size in layout units, and the API exposes it in
                // points.
                f.Size = (float)UnitConverter.LayoutUnitsToPoint(f.Size);
                desc.LabelFont = f;
                return desc;
            }
            set
            {
                RgFont f = new RgFont(value.LabelFont);
                // The size is converted in a copy, so the caller's label font keeps its points.
                f.Size = (float)UnitConverter.PointToLayoutUnits(f.Size);
                value.LabelFont = f;
                BackendMap.Grid = ApiTools.ToInterfaces(value);
            }
        }

        /// <summary>
        /// An id autocomplete. Find works on column objects. In order to support autocomplete feature, it can be
        /// configured to just search objects in a column that contain the searched expression. (FindFlags.AutoCompleteSearch = true) config strings
        /// must be taken from the grid.RowValue.
        /// </summary>
        /// <param name="findvalue">The searched expression</param>
        /// <param name="findType">Has a bit array with many flags. Check the documentation for FindFlags for details.</param>
        /// <param name="lastMatchLayer">Is used to continue the search from a certain matching point.</param>
        /// <param name="lastMatchIndex">Is used to mark the last matching position in order to continue the search from exactly that point.</param>
        /// <param name="lastMatchColKey">The column, where the match can be found.</param>
        /// <returns>Returns the contents of the database row of the found object.</returns>
        public string FindInBackgroundMaps(string findvalue, FindFlags findType, ref string lastMatchLayer, ref int lastMatchIndex, ref string lastMatchColKey)
        {
            // Column keys are converted to the backend's integer form for the call and back to
            // strings for the caller.
            int lastMatchColKeyInt = ApiTools.ToBackendColumnKey(lastMatchColKey);
            string result = InternalMap.FindInBackgroundProject(findvalue, (SymeLor.GeoMarketing.Shared.FindFlags)findType, ref lastMatchLayer, ref lastMatchIndex, ref lastMatchColKeyInt);
            lastMatchColKey = ApiTools.ToApiColumnKey(lastMatchColKeyInt);
            // An event is raised only when the background search reports a layer, meaning a match
            // was found.
            if(_ZoomRectChangedEventEnabled && lastMatchLayer != null)
            {
                Layout.Application.Raise_ZoomRectChanged(this);
            }
            return result;
        }


        /// <summary>
        /// Order the layers on the map automatically via the layertypes
        /// </summary>
        public void AutoOrder()
        {
            BackendMap.RootGroup.AutoOrder();
        }

        
        /// <summary>
        /// This method will try to create a map with all default layers, defined as those, which are defined
        /// in the project the current map is connected to.
        /// The corresponding background layers will be added as well, supplying the map with a title map and the country 
        /// map in a zoomlevel, as it is neccessary for the map to be visible.
        /// </summary>
        public void InitDefault()
        {
            InitDefault(true);
        }


        public void InitDefault(bool includeStrategyMaps)
        {
            Layout.StartTransaction("TA_InitDefaultMap");
            bool value = ZoomRectChangedEventEnabled;
            // Zoom events are suppressed for the whole set-up and restored in finally, even when
            // it fails.
            ZoomRectChangedEventEnabled = false;
            try
            {
                // The background maps are added without fitting to each one, and the view is
                // fitted once to all of them afterwards.
                AddBackgroundMaps(Application.BackgroundProjectTree.Root, includeStrategyMaps);
                FitInMap();
            }
            catch
            {
                Layout.RollbackTransaction();
            }
            finally
            {
                Layout.CommitTransaction();
                ZoomRectChangedEventEnabled = value;
            }
        }


        /// <summary>
        /// Gets all potential legends on the map.
        /// </summary>
        public MapLegendElement[] GetLegends()
        {
            List<MapLegendElement> result = new List<MapLegendElement>();
            foreach (IMapLegendElement backendLegend in InternalMap.GetLegends())
            {
                // Backend legends without an API element on any page are left out of the result.
                MapLegendElement legend = Layout.SearchElementOnPages(backendLegend.Key) as MapLegendElement;
                if (legend != null)
                {
                    result.Add(legend);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the first potential legend that contains an MapItem Item.
        /// </summary>
        /// <param name="mapLayer">the Item in the legend to search</param>
        public MapLegendElement GetLegend(MapLayer mapLayer)
        {
            if (mapLayer == null)
            {
                throw new ArgumentException("mapLayer must not be null");
            }
            MapLegendElement[] candidates = GetLegends();
            MapLegendElement result = null;
            foreach (MapLegendElement candidate in candidates)
            {
                RgMapLegendItem[] items = candidate.GetLegendItems();
                foreach (RgMapLegendItem item in items)
                {
                    // A legend where the layer is visible wins at once. Otherwise the first legend
                    // that lists the layer at all is returned, or null if none does.
                    if (item.Type == RgMapLegendItemType.Item
                        && item.MapItemKey == mapLayer.Key
                        && item.Visible)
                    {
                        return candidate;
                    }
                    else if (item.Type == RgMapLegendItemType.Item
                        && item.MapItemKey == mapLayer.Key
                        && result == null)
                    {
                        result = candidate;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets all potential map scales on the map.
        /// </summary>
        public MapScaleElement[] GetMapScales()
        {
            List<MapScaleElement> result = new List<MapScaleElement>();
            foreach (IMapScaleElement backendScale in InternalMap.GetMapScales())
            {
                MapScaleElement scale = Layout.SearchElementOnPages(backendScale.Key) as MapScaleElement;
                if (scale != null)
                {
                    result.Add(scale);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets all potential NorthArrows on the map.
        /// </summary>
        public NorthArrowElement[] GetNorthArrows()
        {
            List<NorthArrowElement> result = new List<NorthArrowElement>();
            foreach (INorthArrowElement backendNorthArrow in InternalMap.GetNorthArrows())
            {
                NorthArrowElement northArrow = Layout.SearchElementOnPages(backendNorthArrow.Key) as NorthArrowElement;
                if (northArrow != null)
                {
                    result.Add(northArrow);
                }
            }
            return result.ToArray();
        }


        public override string ToString()
        {
            Section[] sections = this.Layout.GetSections();
            for (int i = 0; i < sections.Length; i++)
            {
                // A map on a master page is named by its section number. Other maps are named by
                // page number. Both numberings, and the map number on the page, start at 1.
                if (sections[i].MasterPage == this.Page)
                {
                    return RegioApplication.StringTable.Get("MapOnMasterPage", (i + 1), Array.IndexOf(this.Page.Maps13, this) + 1);
                }
            }
            int pageIndex;
            // This loop assumes the map's page is in the layout. It counts pages until it reaches
            // that page.
            for (pageIndex = 0; this.Layout.GetPage(pageIndex) != Page; pageIndex++) ;
            return RegioApplication.StringTable.Get("MapOnPage", pageIndex + 1, Array.IndexOf(this.Page.Maps13, this) + 1);
        }

        internal Map(IMap im, Layout L) 
            : base(im, L) 
        {
            InitType(RgLayoutElementType.Map);
            // The content is built before the projection is read. During InitContent, work-layer
            // events are held back by _Initializing.
            InitContent();
            CreateProjectionFromBackend();
        }

        internal void RefreshAfterContentChange()
        {
            IList maps = BackendMap.MapLayers;

            // API layers whose backend key has disappeared release the local reference they took
            // for each open layout instance. This keeps the project layer's reference count in
            // step with its use.
            for (int i = 0; i < _mapLayers.Count; i++)
            {
                bool isNew = false;
                for (int k = 0; k < maps.Count; k++)
                {
                    if (((IMapLayer)maps[k]).Key == ApiTools.ToBackendMapLayerKey(_mapLayers[i].Key))
                    {
                        isNew = true;
                        break;
                    }
                }
                if (!isNew) // RemoveLocalRef
                {
                    // Exactly one reference is released per open instance, which mirrors the
                    // AddLocalRef loops below.
                    for (int c = 0; c < Layout.LocalOpenInstances; c++)
                    {
                        _mapLayers[i].Layer.RemoveLocalRef();
                    }
                }
            }

            MapLayerCollection tempColl = new MapLayerCollection();
            MapLayer apiLayer = null;
            for (int i = 0; i < maps.Count; i++) // neue maplayers
            {
                IMapLayer bemap = (IMapLayer)maps[i];
                // Wrappers that already exist are reused, so callers holding a MapLayer keep a
                // live object and its references are not counted twice.
                if (_mapLayers.Exists(ApiTools.ToApiMapLayerKey(bemap.Key)))
                {
                    apiLayer = _mapLayers[ApiTools.ToApiMapLayerKey(bemap.Key)];
                    tempColl.Add(apiLayer);
                }
                else
                {

                    // Project layers are tried first. Layers from background projects are used
                    // only when the project does not know the key.
                    Layer layer = this.Project.Layers[bemap.Layer.Key];
                    if (layer != null)
                    {
                        apiLayer = new MapLayer(layer, this, bemap, null);
                        tempColl.Add(apiLayer);
                        
                        // A newly seen layer takes one local reference per open layout instance,
                        // matching what RemoveLayerRefs and the release loop above expect.
                        for (Int32 k = 0; k < Layout.LocalOpenInstances; k++)
                        {
                            apiLayer.Layer.AddLocalRef();
                        }

                    }
                    else
                    {
                        foreach (BackgroundProject project in Layout.Application.BackgroundProjectTree.AvailableBackgroundProjects)
                        {
                            // The first background project that holds the key adds a wrapper.
                            // Further projects with the same key are not used.
                            if (project.Layers[bemap.Layer.Key] != null)
                            {
                                apiLayer = new MapLayer(project.Layers[bemap.Layer.Key], this, bemap, null);
                                tempColl.Add(apiLayer);
                                for (Int32 k = 0; k < Layout.LocalOpenInstances; k++)
                                {
                                    apiLayer.Layer.AddLocalRef();
                                }
                                break;
                            }
                        }
                    }
                }
            }
            // The new collection replaces the old one completely, in backend order. Layers whose
            // Layer cannot be found anywhere are left out.
            _mapLayers.Clear();
            _mapLayers = tempColl;
            // Projection and the element tree are rebuilt after the layer collection, so they
            // reflect the same content.
            CreateProjectionFromBackend();
            _MapElementsRoot.RefreshElements();
        }

        internal void UpdateIfInsideTransaction()
        {
            // Outside a transaction the backend Changed event triggers this refresh. Inside one,
            // it is done at once so that lookups right after an insert can find the new layer.
            if (Layout.IsTransactionRunning)
            {
                RefreshAfterContentChange();  
            }
        }

        /// <summary>
        /// Initialises coll. map layers
        /// </summary>
        internal void InitContent()
        {
            _Initializing = true;

            _mapLayers = new MapLayerCollection();
            
            MapLayer apiLayer = null;
            IList maps = BackendMap.MapLayers;

            // fill map collection with maplayers
            for (Int32 i = 0; i < maps.Count; i++)
            {
                IMapLayer bemap = (IMapLayer)maps[i];
                Layer layer = this.Project.Layers[bemap.Layer.Key];
                if (layer != null)
                {
                    // Only layers known to the project are wrapped here. RefreshAfterContentChange
                    // also looks in background projects.
                    apiLayer = new MapLayer(layer, this, bemap, null);
                    _mapLayers.Add(apiLayer);
                }
            }

            _MapElementsRoot = new MapElementGroup(this, null, BackendMap.RootGroup, null);
            
            _Initializing = false;
        }

        internal void AddLayerRefs()
        {
            for (int i = 0; i < this.MapLayers.Count; i++)
            {
                this.MapLayers[i].Layer.AddLocalRef();
            }
        }

        internal void RemoveLayerRefs()
        {
            for (int i = 0; i < this.MapLayers.Count; i++)
            {
                this.MapLayers[i].Layer.RemoveLocalRef();
            }
        }

        /// <summary>
        /// Setzt den obersten MapLayer als Work-Layer, wenn noch keiner gesetzt ist.
        /// </summary>
        internal void UpdateWorkLayer()
        {
            // When there is no work layer, the topmost layer, which is the last index in drawing
            // order, becomes the work layer. An empty map keeps none.
            if (WorkLayer == null && MapLayers.Count > 0)
            {
                WorkLayer = MapLayers[MapLayers.Count - 1];
            }
        }
        /// <summary>
        /// Determines the position of a maplayer.
        /// </summary>
        internal Int32 GetMapLayerPosition(MapLayer ml)
        {
            for (Int32 i = 0; i < MapLayers.Count; i++)
            {
                if (MapLayers[i].Key == ml.Key)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Liefert den WorkLayer-Objekt. Mit diesem kann durch die GUI interagiert werden
          /// </summary>
        private MapLayer SearchWorkLayer()
        {
            IMapLayer wl = BackendMap.WorkLayer;
            if (wl != null)
            {
                for (Int32 i = 0; i < _mapLayers.Count; i++)
                {
                    // The API key is the string form of the backend integer key, so the two are
                    // compared as strings.
                    if (_mapLayers[i].Key == wl.Key.ToString())
                    {
                        return _mapLayers[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fuehrt in eine Referenzkarte eine Kartenebene einer anderen ein
        /// </summary>
        /// <param name="maplayer">Die Einzufuegende Datenebene</param>
        internal MapLayer AddMapLayer(MapLayer maplayer)
        {
            IMapLayer bemap = maplayer.BackendMapLayer.CloneTo(BackendMap.RootGroup);

            if (Layout.IsTransactionRunning)
            {
                // Inside a transaction the clone is added to the API collection at once and takes
                // one local reference, so that the lookup below succeeds.
                this.MapLayers.Insert(new MapLayer(maplayer.Layer, this, bemap, null), -1);
                maplayer.Layer.AddLocalRef();
            }

            return _mapLayers[ApiTools.ToApiMapLayerKey(bemap.Key)];
        }

        /// <summary>
        /// Dirty Scripting Interface as workarround, because the Api should not do this
        /// </summary>
        internal IMap BackendMap
        {
            get
            {
                return (IMap)base.InternalLayoutElement;
            }
        }

        /// <summary>
        /// Ueberprueft die Grenzen des MapLayer-Arrays
        /// </summary>
        private Boolean IsValidMapLayerIndex(Int32 index)
        {
            return index >= 0 && index < MapLayers.Count;
        }

        /// <summary>
        /// Berechnet aus einer Millimeterangabe (layout) den Kartenwert im Layout-System
        /// </summary>
        /// <param name="mm">Die Millimeter-Koordinate</param>
        internal Double MmToMapLog(Double mm)
        {
            // The factor 100 turns millimetres into layout units (hundredths of a millimetre)
            // before the backend converts them to map units.
            return BackendMap.LayoutToGeo(mm * 100);
        }

        /// <summary>
        /// Berechnet aus einer Kartenangabe (layout) den Millimeterwert im Layout-System
        /// </summary>
        /// <param name="maplog">Die Kartenkoordinate</param>
        internal Double MapLogToMm(Double maplog)
        {
            // This is the inverse of MmToMapLog: the backend result is in layout units and is
            // divided by 100 to give millimetres.
            return (BackendMap.GeoToLayout(maplog)) / 100;
        }


        /// <summary>
        /// Nimmt die Werte des BEProjectionmetadata in das Aufrufobjekt Projection
        ///  </summary> 
        private void CreateProjectionFromBackend()
        {
            _Projection = new Projection(BackendMap.Projection);
        }

        internal override void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, Double dScale)
        {
            base.ReArrange_LayoutSizeChanged(size, centerOld, centerNew, dScale);

            if (dScale != 0)
            {
                // The scale is divided by the layout resize factor. For example, a dScale of 2
                // turns 1:50000 into 1:25000. A factor of 0 leaves the scale unchanged.
                Scale /= (Single)dScale;
            }

            for (Int32 i = 0; i < MapLayers.Count; i++)
            {
                MapLayer ml = MapLayers[i];
                // Layers with constant fonts have their labels rescaled by the same factor as the
                // layout. All objects are addressed through the All key.
                if (ml.HasConstantFonts)
                {
                    ml.ScaleLabelFont((Int32)ConstantObjectKey.All, (Single)dScale);
                }
            }
        }

        /// <summary>
        /// The index moves only when a bookmark matches this exact centre and scale. Otherwise the
        /// previous position is kept, so Next and Previous continue from there.
        /// </summary>
        private void SetBookmarkIndex(Point CentralPoint, Single scale)
        {
            ArrayList bookmarks = new ArrayList(BackendMap.Bookmarks);
            if (bookmarks != null) 
            {
                for (Int32 i = 0; i < bookmarks.Count; i++)
                {
                    SymeLor.GeoMarketing.Interfaces.MapBookmark bookmark = (SymeLor.GeoMarketing.Interfaces.MapBookmark)bookmarks[i];
                    if (bookmark.CentralPoint == CentralPoint && bookmark.Scale == scale)
                    {
                        _BookmarkIndex = i;
                        return;
                    }
                }
            }
            
        }


        /// <summary>
        /// Creates an array for the use in backend methods, when parameters are needed as boolean[].
        /// </summary>
        /// <param name="mapLayersToCheck">The maplayers to check</param>
        /// <returns></returns>
        private Boolean[] GetIncludeLayers(MapLayer[] mapLayersToCheck)
        {
            // The flags are indexed by map layer position, so the array must be exactly
            // MapLayers.Count long. Each listed layer sets the flag at its own Index, and layers
            // that are not listed stay false.
            Boolean[] includeLayers = new Boolean[MapLayers.Count];
            for (Int32 i = 0; i < includeLayers.Length; i++)
            {
                includeLayers[i] = false;
            }
            for (Int32 i = 0; i < mapLayersToCheck.Length; i++)
            {
                // A layer listed twice just sets the same flag twice. The caller's array must not
                // be null here, because every picking method passes it straight through.
                includeLayers[mapLayersToCheck[i].Index] = true;
            }
            return includeLayers;
        }

        private static int CompareMapElementsByIndex(MapElement me0, MapElement me1)
        {
            // Null entries sort before every element. Two nulls compare as equal.
            if (me0 == null)
            {
                if (me1 == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }

            if (me1 == null)
            {
                return 1;
            }

            me0.Map.MapLayers.GetIndexOf(me0.Key);
            me0.Map.MapLayers.GetIndexOf(me1.Key);

            // Elements are ordered by ElementIndex alone. Equal indices compare as 0, so their
            // relative order after Array.Sort is not fixed.
            if (me0.ElementIndex < me1.ElementIndex)
            {
                return -1;
            }
            else if (me0.ElementIndex != me1.ElementIndex)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

       

        private void AddBackgroundMaps(BackgroundProjectTreeNode backgroundProjectTreeNode, bool addStrategyMaps)
        {
            // Subfolders are processed first, depth first, before the projects in this folder.
            foreach (BackgroundProjectTreeNode node in backgroundProjectTreeNode.Folders)
            {
                AddBackgroundMaps(node, addStrategyMaps);
            }

            bool value = _ZoomRectChangedEventEnabled;
            _ZoomRectChangedEventEnabled = false;
            try
            {
                foreach (BackgroundProject backgroundProject in backgroundProjectTreeNode.BackgroundProjects)
                {
                    // An empty DefaultBackgroundProjects list means every project is used.
                    // Otherwise only the listed project keys are used.
                    if (Application.Settings.DefaultBackgroundProjects.Length == 0
                        || Array.IndexOf(Application.Settings.DefaultBackgroundProjects, backgroundProject.BackgroundProjectKey) >= 0)
                    {
                        foreach (BackgroundMap map in backgroundProject.BackgroundMaps)
                        {
                            // When strategy maps are excluded, maps whose metadata key ends in "
                            // pointplus" or " db" are skipped.
                            if (addStrategyMaps || (!(map.MetadataKey.EndsWith(" pointplus") || map.MetadataKey.EndsWith(" db"))))
                            {
                                // suppressFitIn is true so that adding each map does not change
                                // the view. An equivalent map that is already present is not added
                                // again.
                                InsertSorted(map, true);
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                _ZoomRectChangedEventEnabled = value;
                // Each recursion level raises its own zoom event when events are enabled. Callers
                // that want a single event switch events off around the call.
                if (_ZoomRectChangedEventEnabled)
                {
                    Application.Raise_ZoomRectChanged(this);
                }
            }
        }


        protected override void InitListeners()
        {
            // These three subscriptions must match the removals in RemoveListeners exactly,
            // handler for handler.
            InternalLayoutElement.Changed += new ChangeEventHandler(Handle_BackendMap_Changed);
            BackendMap.MapLayersFiring += new BeforeAndAfterFiringHandler(Handle_BackendMap_MapLayersFiring);
            Application.AfterRefreshBackgroundProjectsForMapUpdates += new DefaultHandler(Handle_Application_AfterRefreshBackgroundProjectsForMapUpdates);
        }


        internal override void RemoveListeners()
        {
            InternalLayoutElement.Changed -= new ChangeEventHandler(Handle_BackendMap_Changed);
            BackendMap.MapLayersFiring -= new BeforeAndAfterFiringHandler(Handle_BackendMap_MapLayersFiring);
            Application.AfterRefreshBackgroundProjectsForMapUpdates -= new DefaultHandler(Handle_Application_AfterRefreshBackgroundProjectsForMapUpdates);
        }


        private void Handle_Application_AfterRefreshBackgroundProjectsForMapUpdates()
        {
            // Background refreshes can arrive after this map has been disposed. In that case the
            // element tree is left alone.
            if (!IsDisposed)
            {
                ElementRoot.RefreshElements();
            }
        }

        private void Handle_BackendMap_MapLayersFiring(bool complete)
        {
            // The backend fires once before a layer state change, with complete false, and once
            // after it, with complete true.
            if (complete)
            {
                Application.Raise_AfterChangeMapLayerState(this);
            }
            else
            {
                Application.Raise_BeforeChangeMapLayerState(this);
            }
        }

        private void Handle_BackendMap_Changed(object sender, int changes, bool causedByYou, params object[] data)
        {
            base.BackendElementChanged(sender, changes, causedByYou, data);
            LayoutElementChangeTypes change = (LayoutElementChangeTypes)changes;
            // Any change to layers or groups rebuilds the API collection before MapContentChanged
            // is raised, so handlers see the new content. The work layer is checked afterwards,
            // because it depends on the rebuilt list.
            if ((change & LayoutElementChangeTypes.MapLayer) != 0
                || (change & LayoutElementChangeTypes.MapLayerOrderChanged) != 0
                || (change & LayoutElementChangeTypes.MapGroups) != 0
                || (change & LayoutElementChangeTypes.MapGroup) != 0)
            {
                RefreshAfterContentChange();
                Application.Raise_MapContentChanged(this);
                UpdateWorkLayer();
            }
            if ((change & LayoutElementChangeTypes.ProjectionMetaData) != 0)
            {
                // The cached Projection wrapper is recreated before MapViewChanged is raised.
                CreateProjectionFromBackend();
                Application.Raise_MapViewChanged(this);
            } 
            if ((change & LayoutElementChangeTypes.MapDetail) != 0)
            {
                Application.Raise_MapDetailChanged(this);
            }
            if ((change & LayoutElementChangeTypes.ZoomRect) != 0)
            {
                Application.Raise_ZoomRectChanged(this);
            }
        }

	}
}
