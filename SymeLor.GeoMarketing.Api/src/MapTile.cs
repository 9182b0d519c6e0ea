namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The online map tiles of a <see cref="ITileProvider">tile provider</see> on a map. The backend
    /// has no tile item, so the element holds only its provider and whether it is shown.
    /// </summary>
    public class MapTile : MapElement
    {
        private ITileProvider _Provider;
        private bool _Visible = true;

        /// <summary>
        /// Gets the provider of the tiles.
        /// </summary>
        public ITileProvider Provider
        {
            get { return _Provider; }
        }

        /// <summary>
        /// Gets or sets whether the tiles are drawn.
        /// </summary>
        public override bool IsVisible
        {
            get { return _Visible; }
            set { _Visible = value; }
        }

        internal MapTile(Map map, ITileProvider provider)
            : base(map, null, null)
        {
            _Provider = provider;
        }
    }
}
