/*
 * Callback type that receives a layer and two ints giving the first and last object index
 * concerned.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void GeoObjectsChangedHandler
        (Layer layer, int firstObjectIndex, int lastObjectIndex);
}
