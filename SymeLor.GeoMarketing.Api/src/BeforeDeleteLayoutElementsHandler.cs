/*
 * Callback type that receives a layout, the int keys of its elements and a settable
 * CancelEventArgs.
 */
using System.ComponentModel;


namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeDeleteLayoutElementsHandler(
        Layout layout, int[] keys, CancelEventArgs e);
}
