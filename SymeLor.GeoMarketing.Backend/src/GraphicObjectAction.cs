/*
 * Declares a public callback type that takes a single integer unsorted index.
 */
namespace SymeLor.GeoMarketing.Backend
{
    public delegate void GraphicObjectAction(int unsortedIndex);
}
