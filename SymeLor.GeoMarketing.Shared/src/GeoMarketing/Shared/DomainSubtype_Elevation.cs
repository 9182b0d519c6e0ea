/*
 * Elevation subtype codes: elevation 1, hillshading 3, and 99 for any other.
 */
namespace SymeLor.GeoMarketing.Shared
{
	public enum DomainSubtype_Elevation
	{
		Elevation							= 1,
		Hillshading							= 3,
		Other								= 99
	}
}
