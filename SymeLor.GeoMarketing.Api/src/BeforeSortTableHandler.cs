/*
 * Callback type that receives a layer, its columns, a ColumnSortMode and a settable
 * CancelEventArgs.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeSortTableHandler(
        Layer layer,
        Column[] columns,
        ColumnSortMode mode,
        CancelEventArgs cea);
}
