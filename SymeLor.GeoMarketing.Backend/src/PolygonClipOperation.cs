/*
 * Lists four operation choices, numbered zero to three in declaration order.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    public enum PolygonClipOperation
    {
        Intersect,
        Union,
        Xor,
        Difference
    }
}
