/*
 * Keeps, for each integer map key, a list of expanded map element keys. Set stores a copy of the
 * given keys and replaces any earlier entry for that map key. Get hands back a fresh copy, or
 * null, and Clear drops everything. Set and Get both locate entries through Find, a linear scan,
 * so each map key appears at most once.
 */
using System.Collections.ObjectModel;


namespace SymeLor.GeoMarketing.Gui {
    internal class ExpandedMapElementManager {
        /// <summary> aufgeklappte MapElemente kommen ja gern und bei leerem Inhalt auch immer wieder dran vor </summary>
        private Collection<CollectionItem> _ExpandedMapElements;

        /// <summary> nur von Regiograph selbst aufzurufen.
        /// </summary>
        internal ExpandedMapElementManager() {
            _ExpandedMapElements = new Collection<CollectionItem>();
        }
        /// <param name="mapKey"> kann auch -1 (NewKey) sein, das ist OK. </param>
        public void Set(int mapKey, System.Collections.ObjectModel.Collection<string> expandedMapElementKeys) {
            // The CollectionItem constructor copies the keys, so later changes to the caller's
            // collection do not reach the stored entry; a null argument is stored as an empty
            // list.
            CollectionItem it = new CollectionItem(mapKey, expandedMapElementKeys);
            int index = Find(mapKey);
            if (index == -1) {
                _ExpandedMapElements.Add(it);
            }
            else {
                _ExpandedMapElements[index] = it;
            }
        }
        /// <summary> Liefert eine Kopie der Collection! </summary>
        public Collection<string> Get(int mapKey) {
            int index = Find(mapKey);
            // An unknown map key gives null, while a key stored with null or an empty list gives
            // an empty collection, so callers can tell the two apart.
            if (index == -1) return null;
            Collection<string> res = new Collection<string>();
            foreach (string key in _ExpandedMapElements[index].ExpandedMapElementKeys) {
                res.Add(key);
            }
            return res;
        }
        public void Clear() {
            _ExpandedMapElements.Clear();
        }

        /// <summary>
        /// Returns the index of the first entry with this key, or -1; -1 is also a valid map key,
        /// which is not a problem here because only the index is compared with -1.
        /// </summary>
        private int Find(int mapKey) {
            for (int i = 0; i < _ExpandedMapElements.Count; i++) {
                if (_ExpandedMapElements[i].MapKey == mapKey) return i;
            }
            return -1;
        }
        internal struct CollectionItem {
            public int MapKey;
            public Collection<string> ExpandedMapElementKeys;
            public CollectionItem(int mapKey, Collection<string> expandedMapElementKeys) {
                MapKey = mapKey;
                ExpandedMapElementKeys = new Collection<string>();
                if (expandedMapElementKeys != null) {
                    foreach (string expandedMapElementKey in expandedMapElementKeys) {
                        ExpandedMapElementKeys.Add(expandedMapElementKey);
                    }
                }
            }
        }
    }
}
