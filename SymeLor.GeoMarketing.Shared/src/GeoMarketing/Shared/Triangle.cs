using System;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// A triangle of a triangulation, given by three indexes into a point array.
	/// </summary>
	public class Triangle
	{
		private int[] _points;

		public Triangle(int p1, int p2, int p3)
		{
			_points = new int[] { p1, p2, p3 };
		}

		/// <summary>
		/// A copy of the three point indexes, in the order given to the constructor.
		/// </summary>
		public int[] GetPoints()
		{
			return (int[])_points.Clone();
		}

		/// <summary>
		/// Lowers every index by three, the size of the enclosing start triangle that
		/// DelaunayTriangulation puts in front of the caller's points.
		/// </summary>
		public void Shift()
		{
			for (int i = 0; i < _points.Length; i++)
				_points[i] -= 3;
		}
	}
}
