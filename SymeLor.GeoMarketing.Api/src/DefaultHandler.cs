/*
 * Parameterless callback type with no return value, for a notification that carries no data.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void DefaultHandler();
}
