namespace SymeLor.GeoMarketing.Backend
{
	using System.Collections.Generic;
	using ClipperLib;
	using System.Drawing;

	/// <summary>
	/// Simplified polygon clipper for using boolean operations
	/// of polygon union, difference, intersection and XOR. 
	/// Polygons are defined in screen coordinates.
	/// </summary>
	public class PolygonClipper
	{
		#region Attributes
		/// <summary>
		/// Running result of all operations so far; each operation uses it as the subject.
		/// </summary>
		private List<List<IntPoint>> _currentResult;
		private ClipperLib.Clipper clipper;
		#endregion

		#region Constructor
		/// <summary>
		/// Creates a new polygon clipper instance
		/// </summary>
		public PolygonClipper()
		{
			// Clear sets _currentResult again, so that assignment below is redundant.
			Clear();
			clipper = new ClipperLib.Clipper();
			_currentResult = new List<List<IntPoint>>();
		}
		#endregion

		#region Clear
		/// <summary>
		/// Clears the polygon clipper
		/// </summary>
		public void Clear()
		{
			_currentResult = new List<List<IntPoint>>();
		}
		#endregion

		#region IsEmpty
		/// <summary>
		/// Gets whether this polygon clipper contains no polygons.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return (_currentResult.Count == 0);
			}
		}
		#endregion

		#region Methods

		#region Intersect
		/// <summary>
		/// Intersects with the specified polygon.
		/// </summary>
		/// <param name="polygon">The intersector</param>
		/// <param name="holes">Support for old function calls / no holes supported</param>
		public void Intersect(Point[][] polygon, bool[] holes)
		{
			Intersect(polygon);
		}
		#endregion
		#region Union
		/// <summary>
		/// Performs a union with the specified polygon.
		/// </summary>
		/// <param name="polygon">The unioner</param>
		/// <param name="holes">Support for older function calls / no holes supported</param>
		public void Union(Point[][] polygon, bool[] holes)
		{
			Union(polygon);
		}
		#endregion

		#region Intersect
		/// <summary>
		/// Intersects with the specified polygon.
		/// </summary>
		/// <param name="polygon">The intersector</param>
		public void Intersect(Point[][] polygon)
		{
			Clip(polygon, ClipType.ctIntersection);
		}
		#endregion

		#region Union
		/// <summary>
		/// Performs a union with the specified polygon.
		/// </summary>
		/// <param name="polygon">The unioner</param>
		public void Union(Point[][] polygon)
		{
			Clip(polygon, ClipType.ctUnion);
		}
		#endregion

		#region Xor
		/// <summary>
		/// Performs an xor-combination with the specified polygon.
		/// </summary>
		/// <param name="polygon">The xor-er</param>
		public void Xor(Point[][] polygon)
		{
			Clip(polygon, ClipType.ctXor);
		}
		#endregion

		#region Difference
		/// <summary>
		/// Subtract the specified polygon.
		/// </summary>
		/// <param name="polygon">The subtrahend</param>
		public void Difference(Point[][] polygon)
		{
			Clip(polygon, ClipType.ctDifference);
		}
		#endregion

		#region Clip
		private void Clip(Point[][] polygon, ClipType clipType)
		{
			List<List<IntPoint>> paths = GetPaths(polygon);
			List<List<IntPoint>> result = new List<List<IntPoint>>();
			// The clipper is shared, so it is cleared before each operation, or inputs from the
			// previous one would carry over.
			clipper.Clear();
			clipper.AddPaths(_currentResult, PolyType.ptSubject, true);
			clipper.AddPaths(paths, PolyType.ptClip, true);
			// The result replaces the running state. Applied to an empty state, Union yields the
			// polygon itself, while Intersect yields nothing.
			clipper.Execute(clipType, result);
			_currentResult = result;
		}

		private List<List<IntPoint>> GetPaths(Point[][] polygon)
		{
			List<List<IntPoint>> paths = new List<List<IntPoint>>();

			for (int p = 0; p < polygon.Length; p++)
			{
				Point[] points = polygon[p];
				List<IntPoint> path = new List<IntPoint>();
				for (int i = 0; i < points.Length; i++)
				{
					// Screen points are integers already, so they convert to clipper coordinates
					// without loss.
					path.Add(new IntPoint(points[i].X, points[i].Y));
				}
				paths.Add(path);
			}
			return paths;
		}
		#endregion

		#region GetResult
		/// <summary>
		/// Gets the result.
		/// Caution: Holes are never returned.
		/// </summary>
		/// <returns>The result polygons</returns>
		public Point[][] GetResult()
		{
			Point[][] ret = new Point[_currentResult.Count][];

			for (int i = 0; i < ret.Length; i++)
			{
				ret[i] = new Point[_currentResult[i].Count];

				for (int j = 0; j < ret[i].Length; j++)
				{
					// Clipper coordinates are 64-bit; values come from int inputs, so narrowing
					// back keeps them.
					ret[i][j].X = (int)_currentResult[i][j].X;
					ret[i][j].Y = (int)_currentResult[i][j].Y;
				}
			}
			return ret;
		}
		#endregion
		#endregion
	}
}
