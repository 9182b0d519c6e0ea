namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Explicit values; None is 0, the default.
    /// </summary>
    public enum TableSelectionMode
    {
        None = 0,    //! no selection
        Cell = 1,
        // Selection by Gridindex
        Row = 2,
        Column = 3,

        Table = 4,
        ColumnWidth = 5
    }
}
