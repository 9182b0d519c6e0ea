/*
 * Maps MicroDegree longitude and latitude to planar Eckert III coordinates and back, with meridian
 * spacing narrowing from the equator to the poles. The cut meridian, opposite the central one, is
 * where the map splits: the IsContinuous overloads report boxes and segments crossing it, and box
 * projection widens its result to the full map width there. Box conversions in both directions
 * start from exactly computed points and then merge in the base class heuristic results. The
 * 64-byte projection code is filled once in the constructor.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
    public class EckertIIIProjection : IProjection
    {
        private int _centralMeridian;
        private int _cutMeridian;
        /// <summary>
        /// Returned as is by ProjectionCode; holds a 16-bit type tag at offset 0 and the central
        /// meridian at offset 2, the remaining bytes staying zero.
        /// </summary>
        private byte[] _projCode = new byte[64];
        private const double C1 = 3189.068603515625;
        private const double C2 = 0.00011131949440665054;
        private const double C3 = 1.7453292519943295e-8;
        private const double C4 = Math.PI/2;
        private const double C5 = 20037.508993197098;
        private const float C6 = 0.0003135712f;
        private const double C7 = 57295779.513082325;
        /// <summary>
        /// Half the projected height; CanUnproject and Unproject treat |Y| up to this value as
        /// inside the map, and its square feeds the outline width test.
        /// </summary>
        private const double _maxYExtent = C5/2;
        private const double _quad_maxYExtent = _maxYExtent*_maxYExtent;

        unsafe public EckertIIIProjection(int centralMeridian)
        {
            _centralMeridian = centralMeridian;
            fixed (byte* pProjCode = _projCode)
            {
                *(short*)pProjCode = (short)ProjectionEnum.ECKERT_III;
                *(int*)(pProjCode + 2) = _centralMeridian;
            }
            // Moves 180 degrees in the direction that stays within ±180: central 30° gives a cut
            // at -150°, while central 0 takes the second branch and gives +180°.
            _cutMeridian = (_centralMeridian > 0 ? _centralMeridian - 180 * MicroDegree.C : _centralMeridian + 180 * MicroDegree.C);
        }

        public override String Name
        {
            get { return "Projection_EckertIII"; }
        }

        public override Byte[] ProjectionCode
        {
            get { return _projCode;}
        }

        #region Try to avoid singularity/discontinuity at the antimeridian
  
        public override bool IsContinuous(BoundingBox bbox)
        {
          // With a central meridian of 0 the cut lies at +180, so a box whose back edge ends
          // exactly there only touches the cut and still counts as continuous.
          if (_centralMeridian == 0)
          {
            if ((bbox.BackEast == MicroDegree.C * 180) || (bbox.BackWest ==  MicroDegree.C * 180))
              return true;
          }

          // Otherwise a box that contains the cut meridian at its centre latitude is split by it.
          return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter));
        }
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
          // An endpoint lying on the cut meridian is itself the cut point.
          if (p.X == _cutMeridian)
          {
            cutPoint = p;
            return false;
          }
          if (q.X == _cutMeridian)
          {
            cutPoint = q;
            return false;
          }
          if (p.X == q.X)
          {
            // A vertical segment cannot cross the cut; (0,0) only fills the out value, as in the
            // final return.
            cutPoint = new Point(0, 0);
            return true;
          }

          // The branches below take the shorter way round between the longitudes and swap the
          // endpoints where needed; for longitudes within ±180 degrees at most one swap happens
          // before a result.
          if (q.X < 0)
          {
            if (p.X < q.X)
            {
              if (_cutMeridian > p.X && _cutMeridian < q.X)
              {
                cutPoint = new Point(_cutMeridian,
                  (int)(p.Y + 1.0 * (q.Y - p.Y)/(q.X - p.X)*(_cutMeridian - p.X)));

                return false;
              }
            }
            else if (p.X > q.X + 180 * MicroDegree.C)
            {
                // Here the segment runs east from p across ±180 to q, a span of q.X - p.X + 360
                // degrees. With cut +180, p at 170 and q at -170 give span 20 and fraction (180 -
                // 170)/20 = 0.5, so the cut point takes the mean of both latitudes.
                if (_cutMeridian > p.X)
                {
                    cutPoint = new Point(_cutMeridian,
                      (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360 * MicroDegree.C) * (_cutMeridian - p.X)));

                    return false;
                }
                // The cut lies on the stretch from -180 to q, so its offset from p is measured
                // across the wrap by adding 360.
                if (_cutMeridian < q.X)
                {
                    cutPoint = new Point(_cutMeridian,
                        (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360 * MicroDegree.C) * (_cutMeridian - p.X + 360 * MicroDegree.C)));

                    return false;
                }
            }
            else
                return IsContinuous(q, p, out cutPoint);
        }
          else
          {
            // Puts p west of q and no more than 180 degrees apart; a pair further apart goes to
            // the q.X < 0 branch through the swap.
            if (p.X > q.X || p.X < q.X - 180 * MicroDegree.C)
              return IsContinuous(q, p, out cutPoint);

            if (_cutMeridian > p.X && _cutMeridian < q.X)
            {
              cutPoint = new Point(_cutMeridian,
                (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));

              return false;
            }
          }

          cutPoint = new Point(0, 0);
          return true;
        }
        #endregion

        #region Projection and Unprojection

        public override PointF Project(Point p)
        {
            // Longitude is taken relative to the central meridian and wrapped into ±180 degrees
            // before scaling.
            p.X -= _centralMeridian;
            while (p.X < -180 * MicroDegree.C)
                p.X += 360 * MicroDegree.C;
            while (p.X > 180 * MicroDegree.C)
                p.X -= 360 * MicroDegree.C;

            // y runs from -0.5 to 0.5, so 1 + sqrt(1 - 4y²) is 2 on the equator and 1 at either
            // pole: meridians at the poles lie half as far from the centre as on the equator,
            // while Y grows linearly with latitude.
            double y = (double)p.Y / (180 * MicroDegree.C);
            return new PointF((float)(C1 * (1 + Math.Sqrt(1 - 4 * y * y)) * p.X * C3),
                              (float)(C2 * p.Y));
        }

        public override RectF Project(BoundingBox bbox)
        {
            RectF pbb = base.Project(bbox);
            // A box spanning the equator is widest there, which its corners alone miss, so the
            // equator points under its west and east edges (or back edges when SmallerFromBack)
            // are added.
            if (bbox.Contains(new Point(bbox.LongCenter, 0)))
            {
                if (bbox.SmallerFromBack)
                {
                    pbb = pbb.AddL(Project(new Point(bbox.BackWest, 0)));
                    pbb = pbb.AddL(Project(new Point(bbox.BackEast, 0)));
                }
                else
                {
                    pbb = pbb.AddL(Project(new Point(bbox.West, 0)));
                    pbb = pbb.AddL(Project(new Point(bbox.East, 0)));
                }
            }
            // A box crossing the cut meridian covers the whole map width at its widest latitude,
            // so left and right are set from the half-width there.
            if (bbox.Contains(new Point(_cutMeridian, bbox.LatCenter)))
            {
                float halfWidth = 0;

                // Math.Abs below throws OverflowException on Int32.MinValue, so such edges are
                // moved up by one.
                if (bbox.North == Int32.MinValue)
                    bbox.North = Int32.MinValue + 1;
                if (bbox.South == Int32.MinValue)
                    bbox.South = Int32.MinValue + 1;

                if (bbox.Contains(new Point(_cutMeridian, 0)))
                {
                    PointF pp = Project(new Point(_cutMeridian, 0));
                    halfWidth = Math.Abs(pp.X);
                }
                else if (Math.Abs(bbox.North) > Math.Abs(bbox.South))
                {
                    // The edge with the smaller absolute latitude is nearer the equator and so
                    // wider; here that is South.
                    PointF pp = Project(new Point(_cutMeridian, bbox.South));
                    halfWidth = Math.Abs(pp.X);
                }
                else
                    halfWidth = Math.Abs(Project(new Point(_cutMeridian, bbox.North)).X);

                pbb.Left = -halfWidth;
                pbb.Right = halfWidth;
            }

            // Projecting the corners seems not to be enough
            return pbb.CombineL(HeuristicProject(bbox));
        }

        double ScaleAt(Point referencePoint)
        {
            // y is the absolute latitude as a fraction of 90 degrees; k is 1 on the equator and
            // grows without bound toward the poles as the cosine nears zero, and its square root
            // scales distances.
            double y = Math.Abs((double)referencePoint.Y / (90 * MicroDegree.C));
            double k = (1 + Math.Sqrt(1 - y * y)) / (2 * Math.Cos(y * C4));
            return Math.Sqrt(k);
        }

        public override Single Project(Double geoDist, Point referencePoint)
        {
            return (float)(geoDist * ScaleAt(referencePoint));
        }

        public override Boolean CanUnproject(PointF p)
        {
            if (Math.Abs(p.Y) > _maxYExtent)
                return false;

            // The half-width allowed at height Y is _maxYExtent plus a circle term: 2·_maxYExtent
            // at Y = 0, falling to _maxYExtent at the top and bottom edges.
            double xMax = Math.Sqrt(_quad_maxYExtent - p.Y * p.Y);
            if (Math.Abs(p.X) > _maxYExtent + xMax)
                return false;

            return true;
        }

        public override Point Unproject(PointF p)
        {
            // Points outside the outline are clamped onto it rather than rejected; Math.Max keeps
            // the root real against rounding at |Y| = _maxYExtent.
            if (Math.Abs(p.Y) > _maxYExtent)
                p.Y = (float)(Math.Sign(p.Y) * _maxYExtent);

            double xMax = Math.Sqrt(Math.Max(_quad_maxYExtent - p.Y * p.Y, 0));

            if (Math.Abs(p.X) > xMax + _maxYExtent)
                p.X = (float)(Math.Sign(p.X) * (xMax + _maxYExtent));

            // At the clamped top y is 0.5, so the same polar factor 1 as in Project is divided
            // out; latitude depends on Y alone.
            double y = (double)p.Y/C5;
            int x = (int)Math.Round((C6 * p.X / (1 + Math.Sqrt(1 - 4 * y * y)) * C7)) + _centralMeridian;
            int _y = (int)Math.Round(y * (180.0 * MicroDegree.C));

            // Wrapping after adding the central meridian keeps longitude within ±180 degrees, and
            // latitude is then clamped to ±90.
            while (x < -180 * MicroDegree.C)
                x += 360 * MicroDegree.C;
            while (x > 180 * MicroDegree.C)
                x -= 360 * MicroDegree.C;

            if (_y > 90 * MicroDegree.C)
                _y = 90 * MicroDegree.C;
            if (_y < -90 * MicroDegree.C)
                _y = -90 * MicroDegree.C;

            return new Point(x, _y);
        }

        BoundingBox BBoxUnprojectAtY(float y, float left, float right)
        {
            // xMax is the outline half-width at height y; an edge at or beyond it reaches the cut
            // meridian.
            double xMax = Math.Sqrt(Math.Max(_quad_maxYExtent - y * y, 0));
            xMax += _maxYExtent;

            // The row spans the whole map, so the result covers every longitude at that latitude.
            if (left <= -xMax && right >= xMax)
            {
                int my = Unproject(new PointF(0, y)).Y;
                return new BoundingBox(-180 * MicroDegree.C, my, 180 * MicroDegree.C, my, 0, 360 * MicroDegree.C);
            }

            // Only the left side is open, so the row runs from the cut meridian east to the
            // longitude under the right edge.
            if (left <= -xMax)
            {
                Point p1 = Unproject(new PointF(right, y));
                return new BoundingBox(_cutMeridian, p1.Y, p1.X, p1.Y);
            }

            if (right >= xMax)
            {
                Point p1 = Unproject(new PointF(left, y));
                return new BoundingBox(p1.X, p1.Y, _cutMeridian, p1.Y);
            }

            Point p2 = Unproject(new PointF(left, y));
            Point p3 = Unproject(new PointF(right, y));

            // Latitude depends on y alone, so p2.Y serves for both ends.
            return new BoundingBox(p2.X, p2.Y, p3.X, p2.Y);
        }

        public override BoundingBox Unproject(RectF rect)
        {
            if (rect.Top > _maxYExtent)
                rect.Top = Convert.ToSingle(_maxYExtent);
            if (rect.Bottom < -_maxYExtent)
                rect.Bottom = Convert.ToSingle(-_maxYExtent);

            BoundingBox bbox1 = BBoxUnprojectAtY(rect.Top, rect.Left, rect.Right);
            bbox1.Merge(BBoxUnprojectAtY(rect.Bottom, rect.Left, rect.Right));
            // A rect straddling the equator is widest there, so that row is merged too.
            if (rect.Top > 0 && rect.Bottom < 0)
                bbox1.Merge(BBoxUnprojectAtY(0, rect.Left, rect.Right));

            // Unprojecting the corners or even the edges seems not to be enough
            Boolean persistent;
            bbox1.Merge(HeuristicUnproject(rect, out persistent));
            return bbox1;
        }

        public override Double Unproject(Single logicalDist, Point referencePoint)
        {
            // Inverse of the distance projection: the same factor divides instead of multiplying.
            return logicalDist / ScaleAt(referencePoint);
        }

        #endregion

        #region Parameters of the projection
        public override IProjectionFactory Factory
        {
            get { return new EckertIIIProjectionFactory(); }
        }

        public override Int32 GetParamValue(Int32 index)
        {
            // Index 0, the central meridian, is the only valid index; any other index throws.
            switch (index)
            {
                case 0:
                    return _centralMeridian;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        public override RectF PreviewBox
        {
            get
            {
                // The half-height is the pole's Y on the central meridian and the half-width that
                // of the equator point on the cut meridian; MakeSquare then turns this into the
                // preview rect.
                float yMax = Math.Abs(Project(new Point(_centralMeridian, 90 * MicroDegree.C)).Y);
                float xMax = Math.Abs(Project(new Point(_cutMeridian, 0)).X);
                return base.MakeSquare(new RectF(-xMax, yMax, xMax, -yMax));
            }
        }

        public override Point CorrectSingularity(Point p)
        {
            // Keeps latitude one degree away from the poles, where ScaleAt's cosine denominator
            // nears zero.
            if (p.Y > 89 * MicroDegree.C)
                p.Y = 89 * MicroDegree.C;
            else if (p.Y < -89 * MicroDegree.C)
                p.Y = -89 * MicroDegree.C;

            return p;
        }

        public override Point UndistortedCenter
        {
            get { return new Point(_centralMeridian, 0); }
        }
        #endregion
    }
}
