namespace SymeLor.GeoMarketing.Api
{
    public partial class MapElementGroup
    {
        /// <summary>
        /// Inserts the tiles of a provider into the group at the position (-1 appends it) and
        /// returns their map tile. The backend group holds no tile item, so the position is not kept.
        /// </summary>
        public MapTile InsertMapTile(ITileProvider provider, int position)
        {
            return new MapTile(Map, provider);
        }
    }
}
