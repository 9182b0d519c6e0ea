/*
 * Orders layers by name with the culture-sensitive string.Compare, so sorted layer lists read
 * alphabetically.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.DistrictApi
{
    class LayerComparer : IComparer<Layer>
    {
        #region IComparer<Layer> Members

        int IComparer<Layer>.Compare(Layer x, Layer y)
        {
            return string.Compare(x.Name, y.Name);
        }

        #endregion
    }
}
