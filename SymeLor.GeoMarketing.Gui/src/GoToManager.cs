/*
 * Steps through the search hits for an address on one map. The first Search for a map and an
 * address runs the map's GoTo search and moves the view to the first hit. Each repeat call with
 * the same map and address moves to the next hit and wraps to the first after the last. One shared
 * instance holds the map, address, results and current index, and drops them when the application
 * reports a content change for that map. NavigateTo moves the stored map's view to a given hit.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    internal class GoToManager
    {
        public GoToResult[] Results
        {
            get
            {
                return _GoToResults;
            }
        }

        public static GoToManager Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Created when the class is first used. Its constructor reads
        /// GuiComponentAccessor.Instance, so the accessor must already be initialized then;
        /// otherwise Instance throws and the type cannot initialize.
        /// </summary>
        private static GoToManager _Instance = new GoToManager();

        /// <summary>
        /// Holds the index of the hit now shown; -1 means none yet, and the next Search step raises
        /// it to 0.
        /// </summary>
        private int _CurrentIndex = -1;

        private SymeLor.GeoMarketing.Api.Map _Map;

        private GoToResult[] _GoToResults; // Created by _Map.InternalMap.GoToSearch(address);
        private string _Address;

        private GoToManager()
        {
            GuiComponentAccessor.Instance.RegioApplication.MapContentChanged += new MapContentChangedHandler(Handle_RegioApplication_MapContentChanged);
        }

        private void Handle_RegioApplication_MapContentChanged(Api.Map map)
        {
            if (_Map == map)
            {
                _CurrentIndex = -1;
                _GoToResults = null;
                _Address = null;
            }
        }

        public string Search(Api.Map map, string address, out bool newResults)
        {
            newResults = false;

            if (map == null || address == null)
            {
                return "";
            }

            // Runs a new search when nothing is stored, when the map key or address differs, or
            // when the stored map was disposed; otherwise the stored results are reused and the
            // next hit is shown.
            if (_Map == null || _Address == null || _Map.Key != map.Key || _Address != address || _Map.IsDisposed)
            {
                // neuer Aufruf der GoTo-Anzeige
                IGeocoder[] geocoders = map.InternalMap.Owner.Project.Backend.BackgroundGeocoders;
                IGoToIndex[] indices = map.InternalMap.Owner.Project.Backend.BackgroundGoToIndices;

                // Returns this fixed key, without touching the stored state, when there are
                // neither background geocoders nor GoTo indices.
                if ((geocoders == null || geocoders.Length == 0) && (indices == null || indices.Length == 0))
                {
                    return "NoSearchableBackgroundMapContained";
                }

                _Map = map;
                _CurrentIndex = -1;
                _GoToResults = null;
                _Address = address;
                _GoToResults = _Map.InternalMap.GoToSearch(address);
                newResults = true;
            }

            // A search that returned null gives an empty description.
            if (_GoToResults == null)
            {
                return "";
            }

            // Example with 3 hits: successive calls show indices 0, 1, 2, 0, 1 and so on.
            if (_CurrentIndex < _GoToResults.Length - 1)
            {
                _CurrentIndex++;
            }
            else
            {
                _CurrentIndex = 0;
            }

            GoToResult gtr = _GoToResults[_CurrentIndex];

            Point mapPosition = new Point(0, 0);
            float scale = 0;

            _Map.InternalMap.ConvertToMapSettings(gtr.BoundingBox, out mapPosition, out scale);
            // Keeps the scale at 2000 or more, so a very small bounding box does not zoom in
            // further than that.
            scale = System.Math.Max(2000, scale);

            _Map.UpdateView(mapPosition, scale);

            return gtr.Description;
        }

        /// <summary>
        /// Works on the map stored by the last new search; before any such Search, _Map is null.
        /// </summary>
        internal string NavigateTo(GoToResult gtr)
        {
            Point mapPosition = new Point(0, 0);
            float scale = 0;

            _Map.InternalMap.ConvertToMapSettings(gtr.BoundingBox, out mapPosition, out scale);
            scale = System.Math.Max(2000, scale);

            _Map.UpdateView(mapPosition, scale);

            return gtr.Description;
        }
    }
}
