/*
 * Declares a public callback type that receives a map, a geographic box, draw managers and an
 * integer distance.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    public delegate void CosmeticDrawCallback(Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance);
}
