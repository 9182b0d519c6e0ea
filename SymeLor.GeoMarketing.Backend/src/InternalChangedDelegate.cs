/*
 * Declares a callback that takes a lower and upper index and a committing flag.
 */
namespace SymeLor.GeoMarketing.Backend
{
    public delegate void InternalChangedDelegate(int lowerIndex, int upperIndex, bool committing);
}
