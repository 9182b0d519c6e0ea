/*
 * Units for geographic lengths, implicitly numbered from Kilometer as zero to Foot as four.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum GeoLengthUnit
    {
        Kilometer,
        Meter,
        Mile,
        Yard,
        Foot,
    }

}
