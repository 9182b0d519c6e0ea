/*
 * Callback type whose only argument is a CancelEventArgs, so a handler can only set or read
 * Cancel.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void DefaultCancelHandler(CancelEventArgs e);
}
