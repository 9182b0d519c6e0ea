using System;

namespace SymeLor.GeoMarketing.Shared
{
    public enum ColumnSortOrder
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// A column a table is sorted by, with its direction.
    /// </summary>
    public class SortColumn
    {
        public SortColumn(int columnID, ColumnSortOrder sortOrder)
        {
            ColumnID = columnID;
            SortOrder = sortOrder;
        }

        public int ColumnID { get; set; }

        public ColumnSortOrder SortOrder { get; set; }
    }
}
