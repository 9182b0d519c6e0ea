/*
 * Identifies a network node by a point and a level, with an ordering and an equality that use the
 * same three fields, so the value works as a key in both sorted and hashed collections.
 */
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// A node of the isochrone network: a segment end point on its level, so crossings on
    /// different levels (bridges) stay apart. Ordered by X, Y and level.
    /// </summary>
    public struct IsochronesSnapPoint : IComparable<IsochronesSnapPoint>, IEquatable<IsochronesSnapPoint>
    {
        public Point Point;
        public int Level;

        public IsochronesSnapPoint(Point point, int level)
        {
            Point = point;
            Level = level;
        }

        /// <summary>
        /// X decides first, then Y, then level. For example, (1,9) on level 5 sorts before (2,0) on
        /// level 0.
        /// </summary>
        public int CompareTo(IsochronesSnapPoint other)
        {
            if (Point.X != other.Point.X)
                return Point.X.CompareTo(other.Point.X);
            if (Point.Y != other.Point.Y)
                return Point.Y.CompareTo(other.Point.Y);
            return Level.CompareTo(other.Level);
        }

        public bool Equals(IsochronesSnapPoint other)
        {
            return Point.X == other.Point.X && Point.Y == other.Point.Y && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type is unequal.
            return obj is IsochronesSnapPoint && Equals((IsochronesSnapPoint)obj);
        }

        public override int GetHashCode()
        {
            // Values equal under Equals give the same hash, since both use X, Y and Level.
            return Point.GetHashCode() ^ Level;
        }

        public static bool operator ==(IsochronesSnapPoint a, IsochronesSnapPoint b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(IsochronesSnapPoint a, IsochronesSnapPoint b)
        {
            return !a.Equals(b);
        }
    }
}
