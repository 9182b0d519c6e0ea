/*
 * Declares a per-object callback that takes an integer key and a by-reference cancel flag.
 */
namespace SymeLor.GeoMarketing.Backend
{
    public delegate void ForEachSelectedDelegate(int objectKey, ref bool cancel);
}
