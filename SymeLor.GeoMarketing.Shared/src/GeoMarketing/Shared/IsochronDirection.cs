/*
 * Travel direction for isochrons: out from the center, toward it, or ignoring one-way rules.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum IsochronDirection
    {
        FromCenter,
        ToCenter,
        IgnoreOneWay,
    }
}
