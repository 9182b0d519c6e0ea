/*
 * Wraps a backend map layer group for its map: name, key, member count and start index pass
 * straight through, while visibility is worked out from the map's own layers in the group's index
 * range.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    public class MapLayerGroup
    {
        Map _Map;
        IMapLayerGroup _IMapLayerGroup;

        public string Name
        {
            get { return _IMapLayerGroup.Name; }
            set { _IMapLayerGroup.Name = value; }
        }
        public string Key
        {
            get { return _IMapLayerGroup.Key.ToString(); }
        }
        public int MemberCount
        {
            get { return _IMapLayerGroup.MapLayerCount; }
            set
            {
                _IMapLayerGroup.MapLayerCount = value;
            }
        }
        public int LowestIndex
        {
            get { return _IMapLayerGroup.StartIndex; }
            set
            {
                _IMapLayerGroup.StartIndex = value;
            }
        }
        public void Resolve()
        {
            _IMapLayerGroup.RemoveGroup();
        }
        public MapLayerGroupVisibility Visible
        {
            get
            {
                bool visible = true;
                bool hidden = true;
                // Scans indices StartIndex to StartIndex + MapLayerCount - 1; both flags start
                // true, so an empty group reports Visible.
                for (int i = _IMapLayerGroup.StartIndex; i < _IMapLayerGroup.StartIndex + _IMapLayerGroup.MapLayerCount; i++)
                {
                    if (_Map.MapLayers[i].IsVisible)
                        hidden = false;
                    else
                        visible = false;
                    // Returns as soon as one shown and one hidden layer have been seen; for
                    // example, a shown layer followed by a hidden one gives Undefined without
                    // reading the rest.
                    if (!visible && !hidden)
                        return MapLayerGroupVisibility.Undefined;
                }
                if (!visible)
                    return MapLayerGroupVisibility.NotVisible;
                return MapLayerGroupVisibility.Visible;
            }
            set
            {
                // Undefined matches neither branch, so setting it changes nothing.
                if (value == MapLayerGroupVisibility.NotVisible)
                {
                    _IMapLayerGroup.HideAll();
                }
                else if (value == MapLayerGroupVisibility.Visible)
                {
                    _IMapLayerGroup.ShowAll();
                }
            }
        }
        /// <summary>
        /// The map is kept for the visibility scan, which reads its MapLayers by index.
        /// </summary>
        internal MapLayerGroup(Map map, IMapLayerGroup imlg)
        {
            _Map = map;
            _IMapLayerGroup = imlg;
        }
    }
}
