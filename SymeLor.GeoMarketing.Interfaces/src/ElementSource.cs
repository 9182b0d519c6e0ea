/*
 * Locates an element's origin by a layer key string and two integer keys.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
    public struct ElementSource
    {
        public string LayerKey;
        public int MapKey;
        public int MapLayerKey;
    }
}
