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
        ColumnWidth = 5,

        // Hit modes of the layout's table element and of its resize handles.
        ColumnHeader = 6,
        RowHeader = 7,
        Error = 8,
        Forbidden = 9,
        South = 10,
        SouthRow = 11,
        East = 12,
        SouthEast = 13,
        Free = 14
    }
}
