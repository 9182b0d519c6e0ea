/*
 * Declares a filled layout element that ties a north arrow description to a map.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface INorthArrowElement: IFilledLayoutElement
	{
		NorthArrowDescription Description { get; set; }
		IMap Map { get; set; }
	}
}
