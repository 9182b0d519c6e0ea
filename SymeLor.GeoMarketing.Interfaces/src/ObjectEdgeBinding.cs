using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// information about edges and their relation to the "interior" of a closed polygon
	/// </summary>
	public struct ObjectEdgeBinding
	{
		/// <summary>
		/// id of the edge to be bound
		/// </summary>
		public long EdgeId;
		/// <summary>
		/// pixel coordinates of a point on that edge
		/// </summary>
		public System.Drawing.Point StartPoint;
		/// <summary>
		/// id of the object around which the binding is saved
		/// </summary>
		public long ObjectId;
		/// <summary>
		/// number specifying the rotation direction and the position of the edge in the object. Negative values are mapped clockwise and positive ones counter clockwise from the object's exterior ring. WARNING: 0 and 1 are considered the same position!
		/// </summary>
		public float Position;
	}
}
