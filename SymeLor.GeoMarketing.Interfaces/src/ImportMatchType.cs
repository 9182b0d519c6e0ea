/*
 * Four ways to match on import: exact, or choose the next, previous or nearest.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
  using SymeLor.GeoMarketing.Shared;


	public enum ImportMatchType
	{
		Exact, ChooseNext, ChoosePrev, ChooseNearest
	}
}
