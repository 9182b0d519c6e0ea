/*
 * Callback type that receives only the layer, with no detail on which of its columns changed.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void ColumnsChangeHandler(Layer layer);
}
