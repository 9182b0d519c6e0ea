/*
 * Callback type that receives an array of columns and a CancelEventArgs whose Cancel flag a
 * handler may set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeDeleteColumnsHandler(
        Column[] columns, CancelEventArgs cea);
}
