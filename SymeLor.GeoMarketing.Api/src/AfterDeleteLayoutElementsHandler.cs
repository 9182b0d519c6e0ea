/*
 * Callback type that receives one Layout and returns nothing, so a handler has no way to cancel or
 * answer.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void AfterDeleteLayoutElementsHandler(
        Layout layout);

}
