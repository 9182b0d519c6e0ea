using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A group of map elements (map layers, background maps and other groups) in the element tree
    /// of a map. The root group of a map holds all of them.
    /// </summary>
    public partial class MapElementGroup : MapElement
    {
        /// <summary>
        /// The backend group.
        /// </summary>
        private IMapItemGroup _InternalGroup;

        /// <summary>
        /// The wrappers of the group's items, in the backend's order.
        /// </summary>
        private Collection<MapElement> _MapElements = new Collection<MapElement>();

        /// <summary>
        /// The constructor. For the groups of a background map, backgroundProjectMap is the map of
        /// the background project that holds the map layers; else it is null.
        /// </summary>
        internal MapElementGroup(Map map, Map backgroundProjectMap, IMapItemGroup group, IMapMixin containingMixin)
            : base(map, group, containingMixin)
        {
            _InternalGroup = group;
            if (backgroundProjectMap != null)
            {
                SetBackgroundProjectMap(backgroundProjectMap);
            }
            RefreshElements();
        }

        /// <summary>
        /// Returns the backend group.
        /// </summary>
        public IMapItemGroup InternalGroup
        {
            get { return _InternalGroup; }
        }

        /// <summary>
        /// Returns the elements of the group.
        /// </summary>
        public Collection<MapElement> MapElements
        {
            get { return _MapElements; }
        }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        public new string Name
        {
            get { return _InternalGroup.Name; }
            set
            {
                if (IsBackgroundMapElement)
                {
                    return;
                }
                _InternalGroup.SetName(value);
            }
        }

        /// <summary>
        /// Gets or sets whether the group is shown. Undefined is only read, never set.
        /// </summary>
        public MapLayerGroupVisibility Visible
        {
            get { return _InternalGroup.Visible ? MapLayerGroupVisibility.Visible : MapLayerGroupVisibility.NotVisible; }
            set
            {
                if (value != MapLayerGroupVisibility.Undefined)
                {
                    _InternalGroup.Visible = (value == MapLayerGroupVisibility.Visible);
                }
            }
        }

        /// <summary>
        /// Rebuilds the element wrappers from the backend group. Wrappers of items that still
        /// exist are kept.
        /// </summary>
        public void RefreshElements()
        {
            Collection<MapElement> elements = new Collection<MapElement>();
            Map layerMap = IsBackgroundMapElement ? _BackgroundProjectMap : Map;
            foreach (IMapItem item in _InternalGroup.Items)
            {
                MapElement existing = FindChild(item.Key.ToString());
                if (item is IMapLayer)
                {
                    MapLayer mapLayer = layerMap == null ? null : layerMap.MapLayers[ApiTools.ToApiMapLayerKey(item.Key)];
                    if (mapLayer != null)
                    {
                        elements.Add(mapLayer);
                    }
                }
                else if (item is IMapMixin)
                {
                    if (existing is BackgroundMap)
                    {
                        elements.Add(existing);
                        continue;
                    }
                    IMapMixin mixin = (IMapMixin)item;
                    BackgroundMap treeMap = Map.Application.BackgroundProjectTree.FindLayout(mixin.MetadataKey);
                    // The Backend finds a mixin's map by its LayoutKey only: a map of a layout
                    // without one gives the mixin no root group to show.
                    if (treeMap != null && mixin.RootGroup != null)
                    {
                        elements.Add(treeMap.CreateGuest(Map, mixin));
                    }
                }
                else if (item is IMapItemGroup)
                {
                    if (existing is MapElementGroup)
                    {
                        ((MapElementGroup)existing).RefreshElements();
                        elements.Add(existing);
                    }
                    else
                    {
                        elements.Add(new MapElementGroup(Map, _BackgroundProjectMap, (IMapItemGroup)item, _InternalMixin));
                    }
                }
            }
            _MapElements = elements;
        }

        private MapElement FindChild(string key)
        {
            foreach (MapElement element in _MapElements)
            {
                if (element.Key == key)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the map layers directly in this group.
        /// </summary>
        public Collection<MapLayer> GetChildMapLayers()
        {
            Collection<MapLayer> result = new Collection<MapLayer>();
            foreach (MapElement element in _MapElements)
            {
                if (element is MapLayer)
                {
                    result.Add((MapLayer)element);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the map layers of this group and of all groups below it, in drawing order.
        /// </summary>
        public Collection<MapLayer> GetAllChildMapLayers()
        {
            Collection<MapLayer> result = new Collection<MapLayer>();
            foreach (MapElement element in GetAllChildElements(false))
            {
                if (element is MapLayer)
                {
                    result.Add((MapLayer)element);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the elements of this group and of all groups below it, in drawing order; the
        /// groups themselves only when includeGroups is true.
        /// </summary>
        public Collection<MapElement> GetAllChildElements(bool includeGroups)
        {
            Collection<MapElement> result = new Collection<MapElement>();
            AddAllChildElements(result, includeGroups);
            return result;
        }

        private void AddAllChildElements(Collection<MapElement> result, bool includeGroups)
        {
            foreach (MapElement element in _MapElements)
            {
                if (element is MapElementGroup)
                {
                    if (includeGroups)
                    {
                        result.Add(element);
                    }
                    ((MapElementGroup)element).AddAllChildElements(result, includeGroups);
                }
                else
                {
                    result.Add(element);
                }
            }
        }

        /// <summary>
        /// Returns the element with the key in this group or below it, or null.
        /// </summary>
        public MapElement SearchElementByKey(string key)
        {
            if (Key == key)
            {
                return this;
            }
            foreach (MapElement element in _MapElements)
            {
                if (element.Key == key)
                {
                    return element;
                }
                if (element is MapElementGroup)
                {
                    MapElement found = ((MapElementGroup)element).SearchElementByKey(key);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the background map with the metadata key in this group or below it, or null.
        /// </summary>
        public BackgroundMap SearchBackgroundMap(string metadataKey)
        {
            foreach (MapElement element in GetAllChildElements(false))
            {
                BackgroundMap backgroundMap = element as BackgroundMap;
                if (backgroundMap != null && backgroundMap.MetadataKey == metadataKey)
                {
                    return backgroundMap;
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts a layer into the group at the position (-1 appends it) and returns its map layer.
        /// </summary>
        public MapLayer InsertLayer(Layer layer, int position)
        {
            if (position < 0 || position > _InternalGroup.ItemCount)
            {
                position = _InternalGroup.ItemCount;
            }
            IMapLayer mapLayer = _InternalGroup.AddLayer(layer.InternalLayer, position);
            Map.UpdateIfInsideTransaction();
            return Map.MapLayers[ApiTools.ToApiMapLayerKey(mapLayer.Key)];
        }

        /// <summary>
        /// Inserts a background map into the group at the position (-1 appends it).
        /// </summary>
        public BackgroundMap InsertBackgroundMap(BackgroundMap backgroundMap, int position)
        {
            if (position < 0 || position > _InternalGroup.ItemCount)
            {
                position = _InternalGroup.ItemCount;
            }
            IMapMixin mixin = _InternalGroup.AddMixin(backgroundMap.MetadataKey, position);
            Map.UpdateIfInsideTransaction();
            return Map.ElementRoot.SearchElementByKey(mixin.Key.ToString()) as BackgroundMap;
        }

        /// <summary>
        /// Puts count elements from start into a new group with the name and returns it.
        /// </summary>
        public MapElementGroup CreateGroup(string name, int start, int count)
        {
            IMapItemGroup group = _InternalGroup.CreateGroup(name, start, count);
            Map.UpdateIfInsideTransaction();
            RefreshElements();
            return SearchElementByKey(group.Key.ToString()) as MapElementGroup;
        }

        /// <summary>
        /// Dissolves the group; its elements move to the parent group.
        /// </summary>
        public void UnGroup()
        {
            _InternalGroup.Ungroup();
            Map.UpdateIfInsideTransaction();
        }

        /// <summary>
        /// Copies the contents of this group into another group.
        /// </summary>
        public void CloneTo(MapElementGroup destination)
        {
            _InternalGroup.CloneContentsTo(destination.InternalGroup);
            destination.Map.UpdateIfInsideTransaction();
        }
    }
}
