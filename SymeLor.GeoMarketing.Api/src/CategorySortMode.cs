namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Order of the categories in the legend preview of a characteristics presentation: as
    /// given, by value or by frequency.
    /// </summary>
    public enum CategorySortMode
    {
        None,
        Values,
        Frequency
    }
}
