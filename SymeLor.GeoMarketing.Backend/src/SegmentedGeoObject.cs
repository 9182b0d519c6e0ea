/*
 * Represents a geometry whose parts are built from shared coordinate segments held in a layer.
 * Each part is a list of segment descriptions giving an offset, a length and a direction;
 * GetCoords fetches every segment from the layer and joins them, reversing backward segments.
 * Point arrays are rebuilt on every call, not cached.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    public class SegmentedGeoObject : ISegmentedGeoObject, IGeoObject
    {
        #region Private Properties
        private Layer _segmentLayer;
        private SGO_SegmentDescription[][] _segments; 
        private Point _centroid;
        #endregion

        #region Constructor & Init
        public SegmentedGeoObject(Layer segmentLayer, SGO_SegmentDescription[][] segments, Point centroid)
        {
            this._segmentLayer = segmentLayer;
            this._segments = segments;
            this._centroid = centroid;
        }
        #endregion

        #region ISegmentedGeoObject Members

        public Layer SegmentLayer
        {
            get { return _segmentLayer; }
        }

        /// <summary>
        /// Builds the whole part first, so reading many vertices this way repeats the full segment
        /// fetch for each one.
        /// </summary>
        public Point GetCoords(int part, int vertex)
        {
            return GetCoords(part)[vertex];
        }

        public Point[] GetCoords(int part)
        {
            // The output size is the sum of each length minus one, since every segment drops its
            // last point in the direction it is walked; segments of 4 and 3 points give 5 points.
            SGO_SegmentDescription[] sgd = this.GetSegmentedCoords(part);
            int l = 0;
            for( int i=0; i<sgd.Length; ++i )
                l += sgd[i].Length -1;

            Point[] asScreenCoords = new Point[l];
            int u = 0;
            for( int i=0; i<sgd.Length; ++i )
            {
                Point[] seg = this.GetSegment(sgd[i].Offset, sgd[i].Length);
                if( sgd[i].Forward )
                {
                    Array.Copy(seg, 0, asScreenCoords, u, seg.Length-1);
                    u += seg.Length-1;
                }
                else
                    for( int j=seg.Length-1; j>0; --j )
                        asScreenCoords[u++] = seg[j];
            }
            return asScreenCoords;
        }

        public Point[][] GetCoords()
        {
            Point[][] result = new Point[_segments.Length][];
            for(int i=0;i<_segments.Length;i++)
                result[i] = GetCoords(i);
            return result;
        }

        public int PartCount
        {
            get
            {
                return _segments.Length;
            }
        }

        public Point Centroid
        {
            get
            {
                return _centroid;
            }
            set
            {
                _centroid = value;
            }
        }
        #endregion

        #region Segment Members


        public SGO_SegmentDescription[] GetSegmentedCoords(int partIndex)
        {
            return _segments[partIndex];
        }

        public SGO_SegmentDescription[][] GetSegmentedCoords()
        {
            // Returns the stored array itself, so changes by the caller change this object.
            return _segments;
        }

        public Point[] GetSegment(long offset, int length)
        {
            return _segmentLayer.GetGeoSegment(offset, length);
        }

        #endregion
    }
}
