namespace SymeLor.GeoMarketing.Backend.Renderers
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Flags byte of a stored label renderer record: which optional values follow it and how the
    /// last used visibility is coded. The values are those LabelRenderer reads back (FLAG_*).
    /// </summary>
    [Flags]
    internal enum LabelRendererFlags : byte
    {
        LastVisDifferent = 0x01,
        OverlapControl = 0x02,
        MinLabelDist = 0x04,
        LastVisInverted = 0x08,
        NewMaximumLabelOffset = 0x10
    }

    /// <summary>
    /// One character of a label laid along a line: its centre in layout coordinates and its
    /// angle in degrees.
    /// </summary>
    internal struct DrawElement
    {
        public char Character;
        public PointF Position;
        public float Angle;

        public DrawElement(char character, PointF position, float angle)
        {
            Character = character;
            Position = position;
            Angle = angle;
        }
    }

    /// <summary>
    /// The rank of a place for a street label: the stretch from Start to End, scalar positions
    /// along the street line. A place that runs over the ends of the line (Overhang) is worst,
    /// then one that covers more occupied crossings, then one that covers more sharp bends; among
    /// equal ones the place nearer the middle of the line is better. The queue is ascending, so
    /// the best place compares lowest.
    /// </summary>
    internal class StreetLabelPlacementPriority : IComparable<StreetLabelPlacementPriority>
    {
        private bool _overhang;
        private int _occupiedCrossings;
        private int _bends;
        private double _distanceToMiddle;

        /// <param name="coords">The vertices of the street line.</param>
        /// <param name="crossingPointIndices">Sorted vertex indices of the stretch boundaries: the ends, the crossings and the sharp bends.</param>
        /// <param name="cumulatedFreeSpaces">The scalar position of the end of each stretch.</param>
        /// <param name="available">Vertex indices of the sharp bends.</param>
        /// <param name="start">Scalar position where the label starts.</param>
        /// <param name="end">Scalar position where the label ends.</param>
        /// <param name="crossings">The crossings, true where one is occupied by a label.</param>
        public StreetLabelPlacementPriority(Point[] coords, List<int> crossingPointIndices, double[] cumulatedFreeSpaces, List<int> available, double start, double end, Dictionary<Point, bool> crossings)
        {
            double lineLength = cumulatedFreeSpaces.Length > 0 ? cumulatedFreeSpaces[cumulatedFreeSpaces.Length - 1] : 0.0;
            double low = Math.Min(start, end);
            double high = Math.Max(start, end);
            _overhang = low < 0.0 || high > lineLength;
            _distanceToMiddle = Math.Abs((low + high) / 2.0 - lineLength / 2.0);

            // Boundary k lies at the start of stretch k: 0 for the first, else the end of the
            // stretch before it. The ends of the line are no crossings a label covers.
            for (int k = 1; k < crossingPointIndices.Count - 1 && k - 1 < cumulatedFreeSpaces.Length; k++)
            {
                double position = cumulatedFreeSpaces[k - 1];
                if (position <= low || position >= high)
                    continue;
                int vertex = crossingPointIndices[k];
                bool occupied;
                if (crossings.TryGetValue(coords[vertex], out occupied) && occupied)
                    _occupiedCrossings++;
                if (available.Contains(vertex))
                    _bends++;
            }
        }

        /// <summary>True when the label would run over an end of the street line.</summary>
        public bool Overhang
        {
            get { return _overhang; }
        }

        /// <summary>The number of occupied crossings the label would cover.</summary>
        public int OccupiedCrossings
        {
            get { return _occupiedCrossings; }
        }

        public int CompareTo(StreetLabelPlacementPriority other)
        {
            if (_overhang != other._overhang)
                return _overhang ? 1 : -1;
            if (_occupiedCrossings != other._occupiedCrossings)
                return _occupiedCrossings.CompareTo(other._occupiedCrossings);
            if (_bends != other._bends)
                return _bends.CompareTo(other._bends);
            return _distanceToMiddle.CompareTo(other._distanceToMiddle);
        }
    }
}
