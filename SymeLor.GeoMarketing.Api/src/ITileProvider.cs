namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A source of online map tiles that can be put on a map as a <see cref="MapTile">MapTile</see>.
    /// </summary>
    public interface ITileProvider
    {
        /// <summary>
        /// Gets the name of the provider as the program shows it.
        /// </summary>
        string Name { get; }
    }
}
