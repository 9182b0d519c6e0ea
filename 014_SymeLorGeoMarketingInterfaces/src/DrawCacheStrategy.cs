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
    }
}
