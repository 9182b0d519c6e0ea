/*
 * Callback type that receives a MapLayer and a CancelEventArgs whose Cancel flag a handler may
 * set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeRemoveMapLayerHandler(
        MapLayer maplayer, CancelEventArgs e);
}
