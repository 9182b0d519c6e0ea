/*
 * Whether an isochron limit is a distance in kilometers or a travel time in minutes.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum IsochronCalcMode
    {
        Kilometers,
        Minutes
    }
}
