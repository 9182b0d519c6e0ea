/*
 * Defines the key and value structs used by the street network indices. A Vertex holds a point, a
 * level and a code computed from the point, and orders by that code before the coordinates. A
 * segment pairs a travel time in minutes with the vertex it ends at.
 */
namespace SymeLor.GeoMarketing.District
{
    using System;
    using System.Collections.Concurrent;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using SymeLor.GeoMarketing.Backend;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    /// <summary>
    /// Explicit offsets pack the code at byte 0, the point's two ints at bytes 4 to 11 and the
    /// level at byte 12.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct Vertex : IEquatable<Vertex>, IComparable<Vertex>
    {
        [FieldOffset(0)]
        public UInt32 HilbertCode;

        [FieldOffset(4)]
        public Point Point;

        [FieldOffset(4 + 8)]
        public sbyte Z; // 4 for X, 4 for Y, 1 for Z ==> 9

        public Vertex(Point p, sbyte z)
        {
            Point = p;
            // The code is only computed here, so changing Point afterwards leaves CompareTo
            // sorting by the old value.
            HilbertCode = GeometryTools.CalcHilbertCode(p);
            Z = z;
        }

        /// <summary>
        /// The code is left out because it follows from Point.
        /// </summary>
        public bool Equals(Vertex other)
        {
            return Point == other.Point && Z == other.Z;
        }

        /// <summary>
        /// For example, two vertices at the same point with levels 0 and 1 tie on code, Y and X, so
        /// the level decides and the first sorts lower.
        /// </summary>
        public int CompareTo(Vertex other)
        {

            if (HilbertCode != other.HilbertCode)
            {
                return HilbertCode.CompareTo(other.HilbertCode);
            }
            if (Point.Y != other.Point.Y)
            {
                return Point.Y.CompareTo(other.Point.Y);
            }
            if (Point.X != other.Point.X)
            {
                return Point.X.CompareTo(other.Point.X);
            }
            else return Z.CompareTo(other.Z);
        }
    }

    /// <summary>
    /// an edge in the isochrones graph with all data for hotlink calculation
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct SimpleIsochronesSegment
    {
        [FieldOffset(0)]
        public float Length;			// minutes

        /// <summary>
        /// The float takes bytes 0 to 3, so the packed vertex starts right after it.
        /// </summary>
        [FieldOffset(4)]
        public Vertex EndPoint;

        /// <summary>
        /// constructs the struct
        /// </summary>
        /// <param name="length">the minutes-to-drive for the edge</param>
        /// <param name="end">the destination vertex</param>
        public SimpleIsochronesSegment(float length, Vertex end)
        {
            Length = length;
            EndPoint = end;
        }
    }
}
