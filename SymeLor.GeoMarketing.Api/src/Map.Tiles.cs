namespace SymeLor.GeoMarketing.Api
{
    public partial class Map
    {
        /// <summary>
        /// Inserts the tiles of a provider into the map and returns their map tile.
        /// </summary>
        public MapTile InsertSorted(ITileProvider provider)
        {
            return _MapElementsRoot.InsertMapTile(provider, -1);
        }
    }
}
