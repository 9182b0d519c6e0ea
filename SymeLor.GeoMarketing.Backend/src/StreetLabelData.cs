using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Street label runs of a line layer found by LabelRenderer.CreateStreetLabelData: joined runs
    /// of segments of one name (forced and unforced), and the stretches left free beside placed
    /// labels, longest first, where further labels may go.
    /// </summary>
    public class StreetLabelData
    {
        /// <summary>
        /// A run of objects; the run starts at vertex StartVertexIndex of its first object and
        /// ends at vertex EndVertexIndex of its last.
        /// </summary>
        public class LineString
        {
            public int[] ObjectList;
            public int StartVertexIndex;
            public int EndVertexIndex;
        }

        /// <summary>
        /// A stretch of a street (layout coordinates) that can take the labels in the font.
        /// </summary>
        public class OptionalStreetSegmentGroup
        {
            public Point[] Polyline;
            public int FontIndex;
            public string[] Labels;
        }

        public List<LineString> ForcedStreetSegmentGroups = new List<LineString>();
        public List<LineString> UnforcedStreetSegmentGroups = new List<LineString>();
        public PriorityQueue<float, OptionalStreetSegmentGroup> OptionalStreetSegmentGroups = new PriorityQueue<float, OptionalStreetSegmentGroup>(false);
    }

    /// <summary>
    /// Key of a street segment end: the label name (as a number) and the point.
    /// </summary>
    public struct StreetMatchRecord : IEquatable<StreetMatchRecord>
    {
        public int NameIndex;
        public Point Point;

        public StreetMatchRecord(int nameIndex, Point point)
        {
            NameIndex = nameIndex;
            Point = point;
        }

        public bool Equals(StreetMatchRecord other)
        {
            return NameIndex == other.NameIndex && Point == other.Point;
        }

        public override bool Equals(object obj)
        {
            return obj is StreetMatchRecord && Equals((StreetMatchRecord)obj);
        }

        public override int GetHashCode()
        {
            return NameIndex * 397 ^ Point.GetHashCode();
        }
    }

    /// <summary>
    /// One drawable piece of a street object: the object, whether its label is forced, the first
    /// and last vertex index of the piece and its two end points. Sorted by object and vertex.
    /// </summary>
    public class StreetSatelliteRecord : IComparable<StreetSatelliteRecord>
    {
        public int ObjectIndex;
        public bool Forced;
        public PairOf<int> PointIndices;
        public PairOf<Point> StartEndPoint;

        public StreetSatelliteRecord(int objectIndex, bool forced, PairOf<int> pointIndices, PairOf<Point> startEndPoint)
        {
            ObjectIndex = objectIndex;
            Forced = forced;
            PointIndices = pointIndices;
            StartEndPoint = startEndPoint;
        }

        public int CompareTo(StreetSatelliteRecord other)
        {
            if (ObjectIndex != other.ObjectIndex)
                return ObjectIndex.CompareTo(other.ObjectIndex);
            return PointIndices[0].CompareTo(other.PointIndices[0]);
        }
    }

    /// <summary>
    /// Street pieces chained end to end: the objects in order, the end points and the vertex
    /// index where the run starts in its first and ends in its last object. Forced when any
    /// piece is.
    /// </summary>
    public class Sequence
    {
        public List<int> Segments = new List<int>();
        public Point Start;
        public Point End;
        public int StartPointIndex;
        public int EndPointIndex;
        public bool Forced;

        public Sequence(StreetSatelliteRecord record)
        {
            Segments.Add(record.ObjectIndex);
            StartPointIndex = record.PointIndices[0];
            EndPointIndex = record.PointIndices[1];
            Start = record.StartEndPoint[0];
            End = record.StartEndPoint[1];
            Forced = record.Forced;
        }

        public void Reverse()
        {
            Segments.Reverse();
            Point p = Start;
            Start = End;
            End = p;
            int i = StartPointIndex;
            StartPointIndex = EndPointIndex;
            EndPointIndex = i;
        }

        /// <summary>
        /// Puts the other run before this one; it is turned round first when it touches this
        /// start with its own start.
        /// </summary>
        public void AddFirstSequence(Sequence other)
        {
            if (other.End != Start && other.Start == Start)
                other.Reverse();
            Segments.InsertRange(0, other.Segments);
            Start = other.Start;
            StartPointIndex = other.StartPointIndex;
            Forced |= other.Forced;
        }

        /// <summary>
        /// Puts the other run after this one; it is turned round first when it touches this end
        /// with its own end.
        /// </summary>
        public void AddLastSequence(Sequence other)
        {
            if (other.Start != End && other.End == End)
                other.Reverse();
            Segments.AddRange(other.Segments);
            End = other.End;
            EndPointIndex = other.EndPointIndex;
            Forced |= other.Forced;
        }
    }
}
