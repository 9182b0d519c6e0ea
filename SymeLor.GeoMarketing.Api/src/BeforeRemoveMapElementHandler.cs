/*
 * Callback type that receives a MapElement and a CancelEventArgs whose Cancel flag a handler may
 * set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeRemoveMapElementHandler(
        MapElement mapElement, CancelEventArgs e);
}
