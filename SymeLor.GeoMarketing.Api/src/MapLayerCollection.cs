using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Represents a list of MapLayer objects.
    /// </summary>
    public class MapLayerCollection: System.Collections.IEnumerable
    {
        /// <summary>
        /// The map layers in the collection.
        /// </summary>
        private Collection<MapLayer> _mapLayers = new Collection<MapLayer>();

        #region "Construct/Destruct"
        /// <summary>
        /// Do Not use! This maintains the Reagio api.
        /// </summary>
        internal MapLayerCollection() { }
        #endregion "Construct/Destruct"

        #region "Public Methods and Properties"
        /// <summary>
        /// Returns the number of MapLayer objects in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _mapLayers.Count;
            }
        }

        /// <summary>
        /// Returns the MapLayer object at the specified index.
        /// </summary>
        /// <param name="index">The index of the MapLayer.</param>
        public MapLayer this[int index]
        {
            get
            {
                return (MapLayer)_mapLayers[index];
            }
        }
        
        /// <summary>
        /// Returns the MapLayer object with the specified key.
        /// </summary>
        /// <param name="Key">The key of the MapLayer.</param>
        public MapLayer this[string Key]
        {
            get
            {
                for(int iLoop=0;iLoop<_mapLayers.Count;iLoop++)
                {
                    if(_mapLayers[iLoop].Key==Key)
                    {
                        return _mapLayers[iLoop];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a boolean specifying whether an item with the specified key exists.
        /// </summary>
        /// <param name="Key">The key of the MapLayer to check.</param>
        public bool Exists(string Key)
        {
            for (int iLoop = 0; iLoop < _mapLayers.Count; iLoop++)
            {
                if (_mapLayers[iLoop].Key == Key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a boolean specifying whether an item showing the layer with the specified key exists.
        /// </summary>
        /// <param name="layerKey">The key of the layer to check.</param>
        public bool LayerExists(string layerKey) {
          for (int iLoop = 0; iLoop < _mapLayers.Count; iLoop++) {
            // Compares the shown layer's key, not the map layer's own key. One layer can appear in
            // several map layers.
            if (_mapLayers[iLoop].Layer.Key == layerKey) {
              return true;
            }
          }
          return false;
        }

        /// <summary>
        /// Get the Index of the MapLayer object with the given key.
        /// </summary>
        /// <param name="Key">The key of the MapLayer.</param>
        public int GetIndexOf(string Key)
        {
            for (int iLoop = 0; iLoop < _mapLayers.Count; iLoop++)
            {
                if (_mapLayers[iLoop].Key == Key)
                {
                    return iLoop;
                }
            }
            return -1;
        }

        /// <summary>
        /// Convert to array.
        /// </summary>
        public MapLayer[] ToArray()
        {
            MapLayer[] ar = new MapLayer[_mapLayers.Count];
            // The Count check guards CopyTo; an empty collection gives an empty array, not null.
            if (_mapLayers.Count > 0)
                _mapLayers.CopyTo(ar, 0);
            return ar;
        }

        /// <summary>
        /// Returns a enumerator to the collection.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // This enumerates the live collection, so changing it during a foreach throws.
            return _mapLayers.GetEnumerator();
        }
        #endregion

        #region "Internal Methods"
        /// <summary>
        /// Insert a MapLayer into the collection.
        /// </summary>
        /// <param name="ml">The MapLayer to insert.</param>
        /// <param name="index">The index.</param>
        internal void Insert(MapLayer ml, int index)
        {
            _mapLayers.Insert(index, ml);
        }

        /// <summary>
        /// Add an MapLayer to the collection.
        /// </summary>
        /// <param name="ml">The MapLayer to add.</param>
        internal void Add(MapLayer ml)
        {
            _mapLayers.Add(ml);
        }
        /// <summary>
        /// Remove an MapLayer from the collection.
        /// </summary>
        /// <param name="index">The index.</param>
        internal void Remove(int index)
        {
            _mapLayers.RemoveAt(index);
        }
        /// <summary>
        /// Clear the collection.
        /// </summary>
        internal void Clear()
        {
            _mapLayers.Clear();
        }

        #endregion
    }
}
