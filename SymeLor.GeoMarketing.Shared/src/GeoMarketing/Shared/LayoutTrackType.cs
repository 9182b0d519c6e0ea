/*
 * Interactive layout operations, from shifting, stretching or adding objects to map zoom,
 * rectangle or ellipse selection, moving labels or charts, and info queries. Unknown is zero and
 * therefore the default.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum LayoutTrackType
    {
        Unknown=0,
        ShiftObjects=1,
        StretchObjects=2,
        AddObject=3,
        MapZoom=4,
        RectangleLayerSelection=5,
        EllipseLayerSelection=6,
        ShiftLayerLabel = 7,
        ShiftChart = 8,
        GetInfo=9,
        GetInfoByCircle=10
    }
}
