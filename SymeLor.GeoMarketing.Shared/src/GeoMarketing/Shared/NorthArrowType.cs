/*
 * Drawing styles for a north arrow, from a plain triangle to compass roses.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum NorthArrowType
    {
        Triangle,
        NArrow,
        CompassRoseBlackCircle,
        CompassRoseBlackWhite,
    }
}
