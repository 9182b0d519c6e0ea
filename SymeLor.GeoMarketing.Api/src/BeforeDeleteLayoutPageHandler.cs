/*
 * Callback type that receives a section, a page index and a CancelEventArgs whose Cancel flag a
 * handler may set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeDeleteLayoutPageHandler(Section section, int index, System.ComponentModel.CancelEventArgs e);
}
