/*
 * Map scale styles: two text forms and four drawn distance bar variants.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum MapScaleType
    {
        TextColon,
        TextTilde,
        Distance,
        DistanceDivided,
        DistanceBlackWhite,
        DistanceSnake
    }
}
