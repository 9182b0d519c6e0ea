/*
 * Callback type that receives a column and an array listing every ColumnChangeEventInfo value that
 * applies.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void ColumnChangedHandler(
        Column Column,
        ColumnChangeEventInfo[] changes);
}
