using SymeLor.GeoMarketing.LowLevelBackend;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IntWrapper = SymeLor.GeoMarketing.Shared.PairOf<int>;
using SymeLor.GeoMarketing.Interfaces;
using Math = System.Math;
using BoundingBox = SymeLor.GeoMarketing.Interfaces.BoundingBox;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Geo-aware index of points
	/// </summary>
	public class PointGeoIndex : IDisposable
	{
		private CachedBTree<uint, Point> _bTree;

		/// <summary>
		/// Initialize an empty index
		/// </summary>
		public PointGeoIndex()
		{
			_bTree = new CachedBTree<uint, Point>(Backend.CacheManager, true);
		}

		// ================================ Accessors =========================================

		/// <summary>
		/// Returns whether or not the index database is empty
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return _bTree.Count == 0;
			}
		}

		// ================================ Data manipulation =================================

		/// <summary>
		/// Add a Point to the index
		/// </summary>
		/// <param name="point"></param>
		public void Add(Point point)
		{
			var hilbertCode = GeometryTools.CalcHilbertCode(point);

			_bTree.Insert(hilbertCode, point);
		}

		/// <summary>
		/// Add a Point to the index, except if an equal one is present
		/// </summary>
		/// <param name="point"></param>
		public void AddUnique(Point point)
		{
			if (Contains(point))
				return;

			uint hilbertCode = GeometryTools.CalcHilbertCode(point);

			_bTree.Insert(hilbertCode, point);
		}

		// ================================ Queries ===========================================

		/// <summary>
		/// Return an array of points that lie within the bounding box
		/// </summary>
		/// <param name="bbox"></param>
		/// <returns></returns>
		public Point[] Query(BoundingBox bbox)
		{
			// Transform bounding box into a range in Hilbert space,
			// collect candidates in that range
			uint minCode, maxCode;
			CalcHilbertCodes(bbox, out minCode, out maxCode);

			List<Point> candidates = new List<Point>();
			// Codes between minCode and maxCode include cells outside the box, so these are only
			// candidates.
			_bTree.CollectValues(minCode, maxCode, candidates);

			// Remove candidates that lie outside the bounding box
			for (int i = candidates.Count - 1; i >= 0; i--)
				if (!bbox.Contains(candidates[i]))
					candidates.RemoveAt(i);

			return candidates.ToArray();
		}

		/// <summary>
		/// Check, if a given point (or an equal one) is already stored in the index.
		/// </summary>
		/// <param name="p">Reference Point for equality check</param>
		/// <returns>True if an equal point exists in the index</returns>
		public bool Contains(Point p)
		{
			uint hilbertCode = GeometryTools.CalcHilbertCode(p);

			bool found = false;
			var val = _bTree.Search(hilbertCode, out found);
			if (!found)
				return false;
			else if(val.X == p.X && val.Y == p.Y)
				return true;
			
			// Several points can share one Hilbert code, so when the first hit differs, all of
			// them are compared.
			IEnumerable<Point> retVals = _bTree.SearchAll(hilbertCode);
			return retVals.Any((Point p1) => { return p1.X == p.X && p1.Y == p.Y; });
		}

		/// <summary>
		/// Get all points in the index
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Point> GetAll()
		{
			IntWrapper pos = _bTree.First();
			// A negative first index marks the end of the tree.
			while (pos[0] >= 0)
			{
				yield return _bTree.Get(pos).Value;
				pos = _bTree.Next(pos);
			}
		}

		/// <summary>
		/// Calc the range of Hilbert codes that covers the portion of the index that falls into a bounding box
		/// </summary>
		private static void CalcHilbertCodes(BoundingBox bbox, out uint minCode, out uint maxCode)
		{
			// When SmallerFromBack is set, the whole code range is scanned and the filter in Query
			// does all the work.
			if (bbox.SmallerFromBack)
			{
				minCode = 0U;
				maxCode = UInt32.MaxValue;
				return;
			}

			// Start inverted so the first cell reached replaces both bounds.
			minCode = UInt32.MaxValue;
			maxCode = 0;
			// Longitude is shifted from -180000000..180000000 into 0..1 and latitude from
			// -90000000..90000000 into 0..1, so West = 0 gives 0.5. Sixteen levels of two bits
			// each fill the 32-bit code.
			CalcHilbertCodes((bbox.West + 180000000) / 360000000.0,
							 (bbox.South + 90000000) / 180000000.0,
							 (bbox.East + 180000000) / 360000000.0,
							 (bbox.North + 90000000) / 180000000.0, 0, 16, ref minCode, ref maxCode);
		}

		/// <summary>
		/// Recursively widen the range of Hilbert codes by the sub-cells that the bbox touches
		/// </summary>
		private static void CalcHilbertCodes(double minX, double minY, double maxX,
			double maxY, uint prefix, int stepsLeft, ref uint minCode, ref uint maxCode)
		{
			// Decrement first so that 2 * stepsLeft addresses this level's two bits; at the top
			// level the quadrant lands in bits 30 and 31.
			stepsLeft--;

			// Stop recursion if bbox fills entire hilbert cube that corresponds to prefix -
			// prefix then becomes minCode, and all the following bits of the common ancestor are set to 1
			if (minX == 0.0 && maxX == 1.0 && minY == 0.0 && maxY == 1.0)
			{
				minCode = Math.Min(minCode, prefix);
				// Sets every lower bit, so the range covers the whole cell. With stepsLeft = 1 the
				// mask is (4 << 2) - 1 = 15. At the top level 4U << 30 wraps to 0 and the mask
				// becomes UInt32.MaxValue.
				maxCode = Math.Max(maxCode, prefix | ((4U << 2 * stepsLeft) - 1));
				return;
			}

			// Otherwise, split bbox and recursively check all quadrants that are not empty

			if (minX < 0.5)
			{
				if (minY < 0.5)
				{
					UInt32 newPrefix = prefix;

					// Coordinates are doubled and swapped or mirrored so the sub-cell is seen in
					// the orientation of its Hilbert sub-curve. At the last level only the cell's
					// own code is added.
					if (stepsLeft > 0)
						CalcHilbertCodes(2.0 * minY, Math.Min(2.0 * minX, 1.0),
								Math.Min(2.0 * maxY, 1.0), Math.Min(2.0 * maxX, 1.0),
								newPrefix, stepsLeft, ref minCode, ref maxCode);
					else
					{
						minCode = Math.Min(newPrefix, minCode);
						maxCode = Math.Max(newPrefix, maxCode);
					}
				}

				if (maxY >= 0.5)
				{
					UInt32 newPrefix = prefix | (1U << 2 * stepsLeft);

					if (stepsLeft > 0)
						CalcHilbertCodes(2.0 * minX, Math.Max(0.0, 2.0 * minY - 1.0),
							Math.Min(2.0 * maxX, 1.0), 2.0 * maxY - 1.0, newPrefix, stepsLeft, ref minCode, ref maxCode);
					else
					{
						minCode = Math.Min(newPrefix, minCode);
						maxCode = Math.Max(newPrefix, maxCode);
					}
				}
			}

			if (maxX >= 0.5)
			{
				if (minY < 0.5)
				{
					// Quadrant digits run 0, 1, 3, 2 around the cell, following the curve order.
					UInt32 newPrefix = prefix | (3U << 2 * stepsLeft);

					if (stepsLeft > 0)
						CalcHilbertCodes(Math.Max(0.0, 1.0 - 2.0 * maxY), 2.0 - 2.0 * maxX, 1.0 - 2.0 * minY,
							Math.Min(2.0 - 2.0 * minX, 1.0), newPrefix, stepsLeft, ref minCode, ref maxCode);
					else
					{
						minCode = Math.Min(newPrefix, minCode);
						maxCode = Math.Max(newPrefix, maxCode);
					}
				}

				if (maxY >= 0.5)
				{
					UInt32 newPrefix = prefix | (2U << 2 * stepsLeft);

					if (stepsLeft > 0)
						CalcHilbertCodes(Math.Max(0.0, 2.0 * minX - 1.0), Math.Max(0.0, 2.0 * minY - 1.0),
							2.0 * maxX - 1.0, 2.0 * maxY - 1.0, newPrefix, stepsLeft, ref minCode, ref maxCode);
					else
					{
						minCode = Math.Min(newPrefix, minCode);
						maxCode = Math.Max(newPrefix, maxCode);
					}
				}

			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases database resources.
		/// Note: Destructor is executed during Finalize which typically is not called timely,
		///		so you should release the GeoIndex explicitly.
		///		Executing Dispose() more than once has no additional effect.
		/// </summary>
		public void Dispose()
		{
			// The null check makes repeated Dispose calls harmless.
			if (_bTree != null)
				_bTree.Dispose();
			_bTree = null;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Finalizer releases the resources if Dispose was not called.
		/// It may be executed any later or not at all, so call Dispose explicitly.
		/// </summary>
		~PointGeoIndex()
		{
			Dispose();
		}
		#endregion
	}
}
