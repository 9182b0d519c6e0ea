/*
 * Wraps a list of background maps, supplied through the internal constructor, as a read-only view.
 * It offers a count, lookup by position or by metadata key, and enumeration through
 * BackgroundMapsCollectionEnumerator, which walks the same list instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api
{
    public class BackgroundMapsCollection : IEnumerable
    {
        /// <summary>
        /// Handed unchanged to each enumerator that GetEnumerator creates, so both read the same
        /// list.
        /// </summary>
        private Collection<BackgroundMap> _BackgroundMaps;

        #region IEnumerable Member

        /// <summary>
        /// Returns the number of background maps.
        /// </summary>
        public int Count
        {
            get { return _BackgroundMaps.Count; }
        }

        /// <summary>
        /// Returns the i-th background map.
        /// </summary>
        public BackgroundMap this[int index]
        {
            get
            {
                // An index outside 0..Count-1 throws the list's ArgumentOutOfRangeException.
                return _BackgroundMaps[index];
            }
        }

        /// <summary>
        /// Returns the background map with the given metadata key.
        /// </summary>
        public BackgroundMap this[string metaDataKey]
        {
            get
            {
                // Linear scan in list order: with duplicate keys the first match wins, and an
                // unknown key returns null.
                foreach (BackgroundMap bkMap in _BackgroundMaps)
                {
                    if (bkMap.MetadataKey == metaDataKey)
                    {
                        return bkMap;
                    }
                }

                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {

            return (IEnumerator)(new BackgroundMapsCollectionEnumerator(_BackgroundMaps));

        }

        #endregion

        #region Overloaded Constructor

        internal BackgroundMapsCollection(Collection<BackgroundMap> bkMaps)
        {

            _BackgroundMaps = bkMaps;

        }

        #endregion
    }
}
