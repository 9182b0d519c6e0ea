namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// How categories are merged into the "other" category: not at all, every category whose
    /// frequency lies below the limit, or every category below the limit's most frequent ones.
    /// Written to and read from category files by name (CategoryFileManager).
    /// </summary>
    public enum OtherCategoryMode
    {
        None,
        BelowFrequency,
        BelowMostFrequent
    }
}
