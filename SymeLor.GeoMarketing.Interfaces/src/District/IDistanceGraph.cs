/*
 * Declares a graph over layer objects whose vertex IDs convert to and from object indices, with
 * float-weighted edges that callers can add, remove, count and commit.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces.District
{
	public interface IDistanceGraph
	{
		System.Collections.Generic.IDictionary<int, float> GetEdges(int vertexID);
		int GetVertexID(int objectIndex);
		int GetObjectIndex(int vertexID);

		int CalcGraphComponentCount();

		void ConnectComponents(double defaultSpeed, double factor);

		int EdgeCount { get; }
		void AddEdge(int fromVertexID, int toVertexID, float weight);
		void RemoveEdge(int fromVertexID, int toVertexID);

		void Commit();

		bool IsDriveTime { get; }
		GeoLengthUnit LengthUnit { get; }
	}
}
