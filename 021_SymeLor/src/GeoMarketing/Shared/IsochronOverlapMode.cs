namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// NearestCenter is 0, the default.
    /// </summary>
    public enum IsochronOverlapMode
    {
        NearestCenter,
        AsOverlap,
        AsObjects,
    }
}
