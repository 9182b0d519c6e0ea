namespace SymeLor.GeoMarketing.Interfaces
{
	using System.Collections.Generic;
	using System.Drawing;
	using SymeLor.GeoMarketing.Shared;

	public interface IRoutingIndex : IProjectMember
	{
		ICollection<RoutingEdge> GetOutgoingEdges(RoutingVertex vertex, bool pedestrian);
		ICollection<RoutingEdge> GetIncomingEdges(RoutingVertex vertex, bool pedestrian);
		/// <summary>
		/// The object index is a long, so it is wider than the int object keys used elsewhere.
		/// </summary>
		IGeoObject GetGeoObject(long extendedObjIdx);
		/// <summary>
		/// Returns null when no vertex can be found for the point.
		/// </summary>
		RoutingVertex? NextVertex(Point geoPoint);
		ILayer[] ReferencedLayers { get; }
		/// <summary>
		/// Neighbouring indices are passed in together with the speed profiles, and progress is
		/// reported through the callback.
		/// </summary>
		int[] BuildRoutingHierarchy(SpeedProfile[] speedProfiles, IRoutingIndex[] neighbors, BuildRoutingHierarchyCallback callback);
		
		/// <summary>
		/// Copies the routing hierarchy of another routing index. Returns true if the hierarchy could be applied.
		/// </summary>
		bool ImportRoutingHierarchy(IRoutingIndex source);
	}
}
