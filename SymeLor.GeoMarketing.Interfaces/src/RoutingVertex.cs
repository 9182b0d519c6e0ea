/*
 * A routing-graph node given by position and level at fixed byte offsets. CompareTo orders
 * vertices by X, then Y, then Level. Equals tests those same three fields, so equal vertices
 * always compare as zero.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// A vertex of the routing graph: a geographic position on a certain level.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RoutingVertex : IComparable<RoutingVertex>, IEquatable<RoutingVertex>
    {
        /// <summary>
        /// System.Drawing.Point is two 32-bit ints filling bytes 0 to 7, so Level follows directly
        /// at offset 8.
        /// </summary>
        [FieldOffset(0)]
        public Point GeoPosition;

        [FieldOffset(8)]
        public sbyte Level;

        public RoutingVertex(Point position, sbyte level)
        {
            GeoPosition = position;
            Level = level;
        }

        /// <summary>
        /// Example: (5,3) at level 0 against (5,7) at level -1 has equal X, so Y decides and the
        /// result is negative although its Level is higher.
        /// </summary>
        public int CompareTo(RoutingVertex other)
        {
            if (GeoPosition.X != other.GeoPosition.X)
            {
                return GeoPosition.X.CompareTo(other.GeoPosition.X);
            }
            if (GeoPosition.Y != other.GeoPosition.Y)
            {
                return GeoPosition.Y.CompareTo(other.GeoPosition.Y);
            }
            return Level.CompareTo(other.Level);
        }

        public bool Equals(RoutingVertex other)
        {
            return GeoPosition.X == other.GeoPosition.X && GeoPosition.Y == other.GeoPosition.Y && Level == other.Level;
        }
    }
}
