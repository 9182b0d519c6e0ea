/*
 * Wraps a System.Drawing Point so points can be ordered row by row, comparing Y first and X only
 * on a tie, and tested for equality by their coordinates.
 */
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
	public struct ComparablePoint : IEquatable<ComparablePoint>, IComparable<ComparablePoint> 
	{
		public Point Point;

        public ComparablePoint(Point p)
        {
            this.Point = p;
        }

        public int CompareTo(ComparablePoint other)
        {
            // Example: (5,1) sorts before (0,2) because the Y values differ, while (1,3) sorts
            // before (4,3) by X.
            if(Point.Y != other.Point.Y)
                return ((int)Point.Y).CompareTo(other.Point.Y);
            else
                return ((int)Point.X).CompareTo(other.Point.X);
        }
		
		public bool Equals(ComparablePoint other)
		{
			return Point.X == other.Point.X && Point.Y == other.Point.Y;
		}
	}
}
