/*
 * Callback type that receives the new name as a single string and returns nothing.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void ApplicationNameChangedHandler(string NewName);
}
