/*
 * Declares a callback that maps an old offset and a new length to a long.
 */
namespace SymeLor.GeoMarketing.Backend
{
    public delegate long ReallocDelegate(long oldOffset, long newLength);
}
