namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// The outcome of importing one cell: which row and column, and whether it went in.
    /// </summary>
    public class ImportResult
    {
        public ImportResultType ResultType;
        public int RowIndex;
        public int ColumnIndex;

        public ImportResult()
        {
        }

        /// <summary>
        /// columnIndex is -1 when the result is about the whole row.
        /// </summary>
        public ImportResult(ImportResultType resultType, int columnIndex, int rowIndex)
        {
            ResultType = resultType;
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
        }
    }
}
