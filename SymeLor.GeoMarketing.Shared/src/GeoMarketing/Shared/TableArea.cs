namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// The constructor takes columns first, then rows, unlike the field order; swapped arguments
    /// give a transposed area. Nothing enforces index 1 &lt;= index 2.
    /// </summary>
    public struct TableArea
    {
        public TableArea(int columnIndex1, int columnIndex2, int rowIndex1, int rowIndex2)
        {
            RowIndex1 = rowIndex1;
            RowIndex2 = rowIndex2;
            ColumnIndex1 = columnIndex1;
            ColumnIndex2 = columnIndex2;
        }

        /// <summary>
        /// Row index of the upper left corner.
        /// </summary>
        public int RowIndex1;

        /// <summary>
        /// Row index of the lower right corner.
        /// </summary>
        public int RowIndex2;

        /// <summary>
        /// Column index of the upper left corner.
        /// </summary>
        public int ColumnIndex1;

        /// <summary>
        /// Column index of the lower right corner.
        /// </summary>
        public int ColumnIndex2;
    }
}
