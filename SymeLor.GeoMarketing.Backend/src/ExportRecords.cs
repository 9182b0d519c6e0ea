namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Drawing;
    using System.IO;

    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    /// <summary>
    /// The label position of one object in an exported layer file: visibility, position type,
    /// the two alignments as byte codes, the label anchor as absolute geo coordinates and the
    /// angle, in the order of the label record (RGX_LabelRendererRecord).
    /// </summary>
    internal struct Export_LabelPosition
    {
        public byte Visibility;
        public byte LabelPositionType;
        public byte OuterAlignment;
        public byte InnerAlignment;
        public Point AbsoluteLabelAnchor;
        public float Angle;

        /// <summary>
        /// Writes 16 bytes; ReadFrom reads them in the same order.
        /// </summary>
        public void WriteTo(BinaryWriter bw)
        {
            bw.Write(Visibility);
            bw.Write(LabelPositionType);
            bw.Write(OuterAlignment);
            bw.Write(InnerAlignment);
            bw.Write(AbsoluteLabelAnchor.X);
            bw.Write(AbsoluteLabelAnchor.Y);
            bw.Write(Angle);
        }

        public static Export_LabelPosition ReadFrom(BinaryReader br)
        {
            Export_LabelPosition p = new Export_LabelPosition();
            p.Visibility = br.ReadByte();
            p.LabelPositionType = br.ReadByte();
            p.OuterAlignment = br.ReadByte();
            p.InnerAlignment = br.ReadByte();
            p.AbsoluteLabelAnchor = new Point(br.ReadInt32(), br.ReadInt32());
            p.Angle = br.ReadSingle();
            return p;
        }

        public LabelPosition ToLabelPosition()
        {
            LabelPosition lp = new LabelPosition();
            lp.Visibility = (LabelVisibility)Visibility;
            lp.PositionType = (LabelPositionType)LabelPositionType;
            lp.OuterAlignment = Tools.FromByteCode(OuterAlignment);
            lp.InnerAlignment = Tools.FromByteCode(InnerAlignment);
            lp.LabelAnchor = AbsoluteLabelAnchor;
            lp.Angle = Angle;
            return lp;
        }
    }

    /// <summary>
    /// One area of a clickable HTML image map: the object it links to (-1 for a hole), its
    /// corners in pixels, its size and its pixel bounds. Areas sort largest first, so a smaller
    /// area written later lies on top of a larger one that contains it.
    /// </summary>
    internal class HTMLImageMapArea : IComparable<HTMLImageMapArea>
    {
        private int _objectIndex;
        private Point[] _coords;
        private float _area;
        private RECTANGLE _bounds;

        public HTMLImageMapArea(int objectIndex, Point[] coords, float area, RECTANGLE bounds)
        {
            _objectIndex = objectIndex;
            _coords = coords;
            _area = area;
            _bounds = bounds;
        }

        public int ObjectIndex
        {
            get { return _objectIndex; }
        }

        public Point[] Coords
        {
            get { return _coords; }
        }

        public float Area
        {
            get { return _area; }
        }

        public RECTANGLE Bounds
        {
            get { return _bounds; }
        }

        public int CompareTo(HTMLImageMapArea other)
        {
            return other._area.CompareTo(_area);
        }
    }

    /// <summary>
    /// A point object while a point layer is built: its position, Hilbert code, source object and
    /// the street edge it lies on. Compare orders by Hilbert code so that objects near each other
    /// are stored near each other, then by source object.
    /// </summary>
    internal struct PointElement
    {
        public Point Point;
        public uint Hilbertcode;
        public int UnsortedIndex;
        public long EdgeId;

        public static int Compare(PointElement a, PointElement b)
        {
            int result = a.Hilbertcode.CompareTo(b.Hilbertcode);
            if (result != 0)
                return result;
            return a.UnsortedIndex.CompareTo(b.UnsortedIndex);
        }
    }
}
