/*
 * Callback type that takes any number of untyped arguments, so each handler must cast every
 * element itself.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void CommonEventHandler(
        params object[] args);
}
