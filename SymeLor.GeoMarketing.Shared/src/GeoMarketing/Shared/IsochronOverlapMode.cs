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
        // Other versions' names of these values, which callers in this code use:
        Outread = AsObjects,
        Overlapping = AsObjects,
    }
}
