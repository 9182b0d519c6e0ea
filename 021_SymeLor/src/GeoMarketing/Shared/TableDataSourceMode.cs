namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Explicit values; All is 0, the default.
    /// </summary>
    public enum TableDataSourceMode
    {
        All = 0,
        Selection = 1,
        Formula=2,
        HoldsData=3,
        Visibility=4,
        Objects=5,
        // Table of contents of the layout.
        TableOfContents=6
    }
}
