/*
 * Declares an internal class with no state, whose only constructor does nothing.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi.Wizard
{
	internal class ResourceClassLoader
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceClassLoader()
        {
        }
    }
}
