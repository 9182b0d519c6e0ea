/*
 * How grid labels show coordinates: as decimal degrees or as degrees, minutes and seconds.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum GridLabelStyle
    {
        DecimalDegree,
        DegreeMinuteSecond
    }
}
