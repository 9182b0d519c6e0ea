/*
 * Water-line subtype codes: minor 1, all 2, major 3, other 99.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum DomainSubtype_HydroLine
    {
        Major								= 3,
        Minor								= 1,
        All									= 2,
        Other								= 99,
    }
}
