/*
 * Callback type whose ref Boolean Cancel lets a handler write a cancel flag back, with untyped
 * args after it.
 */
using System;

namespace SymeLor.GeoMarketing.Api {
    public delegate void CommonCancelEventHandler(ref Boolean Cancel, params object[] args);
}
