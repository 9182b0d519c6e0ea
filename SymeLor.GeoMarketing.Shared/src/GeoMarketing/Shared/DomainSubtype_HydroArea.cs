/*
 * Water-area subtype codes: minor 1, all 2, major 3, ocean 7, other 99.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public enum DomainSubtype_HydroArea
	{
		Major								= 3,
		Minor								= 1,
        Ocean								= 7,
		All									= 2,
		Other								= 99
	}
}
