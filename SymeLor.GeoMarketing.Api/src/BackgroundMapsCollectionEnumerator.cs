/*
 * Walks a background map list by index, starting before the first item. MoveNext advances and
 * reports whether the index is in range, Current throws outside that range, and Reset goes back to
 * the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api
{
    public class BackgroundMapsCollectionEnumerator : IEnumerator
    {

        int _Current = -1;
        Collection<BackgroundMap> _BackgroundMaps;

        #region IEnumerator Member

        public object Current
        {

            get
            {

                if (_Current < 0 || _Current >= _BackgroundMaps.Count)

                    throw new InvalidOperationException();

                else

                    return _BackgroundMaps[_Current];

            }

        }


        public bool MoveNext()
        {

            // Calls past the end keep raising the index, so Current stays invalid until Reset.
            _Current++;

            return (_Current < _BackgroundMaps.Count);

        }


        public void Reset()
        {
            _Current = -1;
        }
        #endregion

        #region C# Constructor

        internal BackgroundMapsCollectionEnumerator(Collection<BackgroundMap> bkMaps)
        {

            _BackgroundMaps = bkMaps;

        }

        #endregion

    }
}
