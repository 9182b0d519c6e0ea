using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class will be used to sort layers by their names.
    /// </summary>
    class LayerComparer : IComparer<Layer>
    {
        /// <summary>
        /// Compare the names of x and y
        /// </summary>
        int IComparer<Layer>.Compare(Layer x, Layer y)
        {
            // Uses culture-sensitive, case-sensitive ordering, and null names sort first; a null
            // layer in the list throws here.
            return String.Compare(x.Name, y.Name);
        }
    }
}
