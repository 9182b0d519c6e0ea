/*
 * Callback type that receives a layer, one int index and a CancelEventArgs whose Cancel flag a
 * handler may set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeDeleteLayerObjectsHandler(Layer layer, int index, CancelEventArgs cea);
}
