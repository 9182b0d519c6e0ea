/*
 * Project member that ties a set of layers to one routing index.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using SymeLor.GeoMarketing.Shared;

	public interface IRouteCouplingIndex : IProjectMember
	{
		IRoutingIndex RoutingIndex { get; }
		ILayer[] Layers { get; }
	}
}
