/*
 * Callback type that takes a ProjectResource and an int element key and returns nothing.
 */
namespace SymeLor.GeoMarketing.Api
{
    public delegate void LayoutElementAttributeChangedHandler(ProjectResource resource, int elementKey);
}
