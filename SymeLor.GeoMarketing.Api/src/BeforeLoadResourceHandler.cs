/*
 * Callback type that receives a ProjectResource and a CancelEventArgs whose Cancel flag a handler
 * may set.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeLoadResourceHandler(ProjectResource resource,
        CancelEventArgs e);
}
