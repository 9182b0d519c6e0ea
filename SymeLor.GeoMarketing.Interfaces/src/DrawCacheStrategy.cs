namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Decides whether the map is drawn directly or through a cached image.
    /// </summary>
    public enum DrawCacheStrategy
    {
        DirectDraw = 0,
        OnlyWithBackground = 1,
        UseAlways = 2,
        // Other versions' names of these values, which callers in this code use:
        Default = OnlyWithBackground,
        NeverDraw = UseAlways,
        AlwaysDraw = DirectDraw,
    }
}
