/*
 * Callback type that receives a Map and a CancelEventArgs whose Cancel flag a handler may set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeChangeZoomRectHandler(Map map,
        CancelEventArgs e);
}
