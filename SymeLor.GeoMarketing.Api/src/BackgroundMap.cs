using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// A map lying in a <see cref="BackgroundProject">BackgroundProject</see> that can be used by a <see cref="Map">Map</see>
	/// </summary>
	public class BackgroundMap : MapElement
	{
		private Layout _Layout;
		private Map _Map;
		private Map _HostingMap;
		private BackgroundProject _Project;
		private string _MetadataKey;
		private MapElementGroup _MapElementsRoot;

		/// <summary>
		/// Gets the project containing the background map
		/// </summary>
		public BackgroundProject Project
		{
			get
			{
				return _Project;
			}
		}
		/// <summary>
		/// Gets the name of the background map used as caption
		/// </summary>
		public new string Name
		{
			get
			{
				return _Layout.Name;
			}
		}
		/// <summary>
		/// Gets the metadata key of the background map
		/// </summary>
		public string MetadataKey
		{
			get
			{
				return _MetadataKey;
			}
		}
		/// <summary>
		/// Gets the map hosting this background map, if exists. For background maps loaded from a background map tree, null is returned.
		/// </summary>
		public Map HostingMap
		{
			get
			{
				return _HostingMap;
			}
		}
		/// <summary>
		/// Gets the root group of the background map's map elements.
		/// </summary>
		public MapElementGroup ElementRoot
		{
			get
			{
				return _MapElementsRoot;
			}
		}
		/// <summary>
		/// Gets a value indicating whether this background map belongs to a Map of another, hosting project.
		/// </summary>
		public bool IsGuest
		{
			get
			{
				return _HostingMap != null;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether or not the background map is visible on the hosting map
		/// </summary>
		public bool Visible
		{
			get
			{
				// A background map that is not embedded in a hosting map has no internal element,
				// so it reports itself as hidden.
				return InternalElement != null && InternalElement.Visible;
			}
			set
			{
				// Setting this on a map that has no internal element changes nothing.
				if (InternalElement != null)
				{
					InternalElement.Visible = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the skin of the background map in a metadata like format
		/// </summary>
		public string Skin
		{
			get
			{
				// The internal element is read as an IMapMixin here, so it must implement that
				// interface.
				if (InternalElement != null)
				{
					return ((IMapMixin)InternalElement).Skin;
				}
				return null;
			}
			set
			{
				if (InternalElement != null)
				{
                    ((IMapMixin)InternalElement).Skin = value;
				}
			}
		}

		/// <summary>
		/// Removes this background map from its map
		/// </summary>
		public override void Remove()
		{
			// Background map elements cannot be removed through this method, so the call returns
			// without raising any event.
			if (this.IsBackgroundMapElement)
			{
				return;
			}
			System.ComponentModel.CancelEventArgs ce = new System.ComponentModel.CancelEventArgs(false);
            // Handlers can cancel the removal by setting Cancel, and in that case the element is
            // left in place.
            _Map.Application.Raise_BeforeRemoveMapElement(this, ce);

			if (ce.Cancel)
			{
				return;
			}
			
			this._InternalElement.Remove();
			// This uses the hosting map, so Remove is only meaningful on a guest; a map from the
			// tree has no hosting map.
			_HostingMap.UpdateIfInsideTransaction();
		}
        /// <summary>
        /// Returns the background map name
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return Name;
        }

		//class used if constructed through backgroundmap tree
		internal BackgroundMap(BackgroundProject project, Layout layout, string metadataKey)
            :base(null, null, null)
		{
            _Layout = layout;
			_Project = project;
			_MetadataKey = metadataKey;
            SetMap();
        }

		internal BackgroundMap(BackgroundProject project, Layout layout, string metadataKey, Map hostingMap, IMapMixin mixIn)
            : base(hostingMap, mixIn, mixIn)
		{
			_Layout = layout;
			_Project = project;
			_MetadataKey = metadataKey;
            SetMap();
		}

		/// <summary>
		/// A guest shares the project, layout, key and source map with this instance, but its
		/// element root is built over the mixin's root group inside the hosting map.
		/// </summary>
		internal BackgroundMap CreateGuest(Map hostingMap, IMapMixin mixIn)
		{
			BackgroundMap guest = new BackgroundMap(_Project, _Layout, _MetadataKey, hostingMap, mixIn);
			guest._Map = _Map;
			guest._HostingMap = hostingMap;
			guest._MapElementsRoot = new MapElementGroup(hostingMap, _Map, mixIn.RootGroup, mixIn);
			return guest;
		}

		/// <summary>
		/// Only the first page of the layout is searched, and the first map found there is used; if
		/// the page has no map, _Map is null.
		/// </summary>
		private void SetMap()
		{
			for (int i = 0; i < _Layout.GetFirstPage().ElementCount; i++)
			{
				if (_Layout.GetFirstPage().Element(i) is Map)
				{
					_Map = (Map)_Layout.GetFirstPage().Element(i);
					return;
				}
			}
			_Map = null;
		}
        /// <summary>
        /// Gets the filtered background map layers
        /// </summary>
        /// <param name="mapLayers"></param>
        internal void GetFilteredChildMapLayers(Collection<MapLayer> mapLayers)
        {
            // The result is every layer of this background map except those whose LayerKey matches
            // a hosting layer that is visible at the current scale. A layer without a LayerKey is
            // always kept.
            Dictionary<string, bool> layerKeys = new Dictionary<string, bool>();
            foreach (MapLayer mapLayer in _HostingMap.ElementRoot.GetAllChildMapLayers())
            {
                if (mapLayer.IsVisible && mapLayer.ObjectsVisibleInCurrentScale && mapLayer.Layer.Metadata.ContainsKey("LayerKey"))
                {
                    layerKeys[mapLayer.Layer.Metadata["LayerKey"]] = true;
                }
            }
            // Nested layers are included here, as are the hosting map's nested layers checked
            // above.
            foreach (MapLayer mapLayer in ElementRoot.GetAllChildMapLayers())
            {
                if (!mapLayer.Layer.Metadata.ContainsKey("LayerKey") || !layerKeys.ContainsKey(mapLayer.Layer.Metadata["LayerKey"]))
                {
                    mapLayers.Add(mapLayer);
                }
            }
        }
	}
}
