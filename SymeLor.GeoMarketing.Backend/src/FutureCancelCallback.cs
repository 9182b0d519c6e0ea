/*
 * Declares an internal callback type that takes no parameters and returns a boolean.
 */
namespace SymeLor.GeoMarketing.Backend {
    internal delegate bool FutureCancelCallback();
}
