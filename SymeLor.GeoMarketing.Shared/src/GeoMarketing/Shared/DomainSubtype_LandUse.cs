/*
 * Land-use subtype codes: every odd value from 1 to 25, CityArea as the only even code 2, and
 * Other as 99.
 */
#region Using Directives


#endregion

namespace SymeLor.GeoMarketing.Shared
{
	public enum DomainSubtype_LandUse
	{
		Runway								= 13,
		AirportGround						= 7,
		Hospital							= 17,
		ShoppingCenter						= 21,
		University							= 23,
		GreenArea							= 19,
		IndustrialHarbor					= 15,
		Industrial							= 11,
		Residential							= 3,
		MinorResidential					= 1,
		CityDistrict						= 25,
		Mud									= 5,
		Forest								= 9,
		CityArea							= 2,
		Other								= 99,
	}
}
