/*
 * Declares a filled layout element that ties a scale description to a map.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IMapScaleElement: IFilledLayoutElement
	{
		MapScaleDescription Description { get; set; }
		IMap Map { get; set; }
	}
}
