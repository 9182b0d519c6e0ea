/*
 * Implements the Eckert IV pseudocylindrical projection around a chosen central meridian, in
 * integer coordinates within ±180000000 longitude and ±90000000 latitude. Project solves the
 * forward equation by Newton iteration, while Unproject inverts it in closed form after clamping
 * the logical point into the outline that CanUnproject tests. The meridian opposite the central
 * one is the cut meridian where the map splits, and the continuity tests and bounding-box methods
 * all work against it. The constructor must set the cut meridian before it measures the map size
 * with Project.
 */
using System;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Projections
{
    public unsafe class EckertIVProjection : IProjection
    {
          const double SQRT_4PLUSPI = 2.6723758443732786; // Math.Sqrt(4 + Math.PI)
        const double SQRT_PI = 1.7724538509055160; // Math.Sqrt(Math.PI)
        const double C1 = 1.7453292519943295e-08;
        const double C2 = 2 + Math.PI / 2;
        const double C3 = 2693.0931756639343;
        const double C4 = 8460.601736098622;
        const double C5 = 0.00011819490282036639;
        const double C6 = 4.736662856426298;
        const double C7 = 12756.2744140625;
        const double C8 = 180000000 / Math.PI;
        /// <summary>
        /// Bounds |y| in CanUnproject and Unproject, and is also the radius of the rounded outline
        /// ends they test.
        /// </summary>
        const float _maxYExtent = 8460.602f;
        const float _quad_maxYExtent = _maxYExtent * _maxYExtent;

        int _centralMeridian;
        int _cutMeridian;

        float _width;
        float _height;

        byte[] _projCode = new byte[64];
        /// <summary>
        /// The projection code is a two-byte type tag followed by the central meridian as an int at
        /// offset 2; the remaining bytes stay zero.
        /// </summary>
        public EckertIVProjection(int centralMeridian)
        {
            _centralMeridian = centralMeridian;
            fixed (byte* p = _projCode)
            {
                *(ushort*)p = 0x621;
                *(int*)(p + 2) = _centralMeridian;
            }

            // The cut meridian lies half a turn from the central one and stays in range: central
            // 10000000 gives -170000000, and central 0 gives 180000000.
            if (_centralMeridian > 0)
            {
                _cutMeridian = _centralMeridian - 180000000;
            }
            else
            {
                _cutMeridian = _centralMeridian + 180000000;
            }

            // The height is the projected Y of the pole on the central meridian, and the width is
            // the projected X of the cut meridian on the equator.
            _height = Math.Abs(Project(new Point(_centralMeridian, 90000000)).Y);
            _width = Math.Abs(Project(new Point(_cutMeridian, 0)).X);
        }

        public override string Name
        {
            get 
            {
                return "Projection_EckertIV";
            }
        }

        public override byte[] ProjectionCode
        {
            get 
            {
                return _projCode;
            }
        }

        /// <summary>
        /// With central meridian 0 the cut meridian is 180000000, so a box whose back edge is
        /// exactly 180000000 counts as continuous; otherwise a box is split when it covers the cut
        /// meridian at its middle latitude.
        /// </summary>
        public override bool IsContinuous(BoundingBox bbox)
        {
            if (_centralMeridian == 0)
            {
                if (bbox.BackEast == 180000000 || bbox.BackWest == 180000000)
                {
                    return true;
                }
            }

            return !bbox.Contains(new Point(_cutMeridian, bbox.LatCenter));
        }
      
        /// <summary>
        /// An endpoint on the cut meridian is itself the cut point, and a vertical segment is never
        /// split. Other cases swap the endpoints by a recursive call until either p.X &lt; q.X
        /// within half a turn, or the segment is taken to run east from p across ±180000000 to q.
        /// </summary>
        public override bool IsContinuous(Point p, Point q, out Point cutPoint)
        {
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
                cutPoint = new Point(0, 0);
                return true;
            }

            if (q.X < 0)
            {
                if (p.X < q.X)
                {
                    if (_cutMeridian > p.X && _cutMeridian < q.X)
                    {
                        // Both ends lie west of 0 with p farther west; the cut lies strictly
                        // between them and its Y is interpolated along the segment.
                        cutPoint = new Point((int)_cutMeridian,
                            (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                        return false;
                    }
                }
                else if (p.X > q.X + 180000000)
                {
                    // Here p lies more than half a turn east of q, so the segment wraps with a
                    // longitude span of q.X - p.X + 360000000, and the cut can lie east of p or
                    // west of q.
                    if (_cutMeridian > p.X)
                    {
                        cutPoint = new Point((int)_cutMeridian,
                            (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360000000) * (_cutMeridian - p.X)));
                        return false;
                    }

                    // West of q, the distance from p to the cut is also measured across the wrap,
                    // which is why 360000000 is added.
                    if (_cutMeridian < q.X)
                    {
                        cutPoint = new Point((int)_cutMeridian,
                            (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X + 360000000) * (_cutMeridian - p.X + 360000000)));
                        return false;
                    }
                }
                else
                {
                    // the first condition of the if statement above wasn't fulfilled, try the reverted segment
                    return this.IsContinuous(q, p, out cutPoint);
                }
            }
            else
            {
                // Swapping puts a reversed segment into ascending order, and a segment spanning
                // more than half a turn ends up in the wrap case of the q.X < 0 branch, since its
                // new end lies west of 0.
                if (p.X > q.X || p.X < q.X - 180000000)
                {
                    // the first condition ( q.X < 0) wasn't fulfilled, and the second condition (p.X<q.X) wasn't fulfilled.
                    // The only thing left to try is (p.X>q.X)
                    return this.IsContinuous(q, p, out cutPoint);
                }

                // else p.X <= q.X <= p.X+180000000 : continue
                if (_cutMeridian > p.X && _cutMeridian < q.X)
                {
                    // For cut 150000000, p (100000000, 0) and q (170000000, 70000000), the
                    // interpolated Y is 70000000 / 70000000 * 50000000 = 50000000.
                    cutPoint = new Point((int)_cutMeridian,
                        (int)(p.Y + 1.0 * (q.Y - p.Y) / (q.X - p.X) * (_cutMeridian - p.X)));
                    return false;
                }
            }

            // No crossing was found; (0, 0) only fills the out parameter.
            cutPoint = new Point(0, 0);
            return true;
        }

        /// <summary>
        /// The offset from the central meridian is wrapped into ±180000000 first, so an offset of
        /// -190000000 becomes 170000000 and lands on the east side.
        /// </summary>
        public override PointF Project(Point p)
        {
            p.X -= _centralMeridian;
            while (p.X < -180000000) p.X += 360000000;
            while (p.X > 180000000) p.X -= 360000000;

            double phi = p.X * C1;
            double lambda = p.Y * C1;
            double s = Math.Sin(lambda);
            double x = lambda / 2.0;
            double d = 0.0;
            double sn = Math.Sin(x);
            double cs = Math.Cos(x);
            // Newton's method on x + sin x cos x + 2 sin x = C2 * s, whose derivative is 2 cos x
            // (1 + cos x). It starts at lambda / 2 and stops once a step is at most 1e-7. On the
            // equator s is 0, so the first step is 0 and x stays 0.
            do
            {
                d = -(x + sn * cs + 2.0 * sn - C2 * s) / (2.0 * cs * (1 + cs));
                x += d;
                sn = Math.Sin(x);
                cs = Math.Cos(x);
            } while (Math.Abs(d) > 1e-7);

            // X scales with 1 + cos x, which peaks at x = 0, so each meridian lies farthest out on
            // the equator; Y depends only on sin x.
            return new PointF((float)(C3 * phi * (1.0 + cs)), (float)(C4 * sn));
        }

        public override RectF Project(BoundingBox bbox)
        {
            RectF result = base.Project(bbox);

            // When the box spans the equator, its edges are widest there, so the equator points at
            // both edges are added, taken from the back edges when SmallerFromBack is set.
            if(bbox.Contains(new Point(bbox.LongCenter, 0)))
            {
                if(bbox.SmallerFromBack)
                {
                    result = result.AddL(Project(new Point(bbox.BackWest, 0)));
                    result = result.AddL(Project(new Point(bbox.BackEast, 0)));
                }
                else
                {
                    result = result.AddL(Project(new Point(bbox.West, 0)));
                    result = result.AddL(Project(new Point(bbox.East, 0)));
                }
            }

            // A box covering the cut meridian wraps around the map, so its X range is made
            // symmetric about 0. It uses the cut meridian's width at the box latitude nearest the
            // equator.
            if(bbox.Contains(new Point(_cutMeridian, bbox.LatCenter)))
            {
                float x = 0;
                // Prevent south/north BBox = int.MinValue
                if (bbox.North == int.MinValue) bbox.North = int.MinValue + 1;
                // Math.Abs below throws OverflowException for int.MinValue, so both values are
                // raised by one.
                if (bbox.South == int.MinValue) bbox.South = int.MinValue + 1;

                if (bbox.Contains(new Point(_cutMeridian, 0)))
                {
                    // equator falls inside of box.
                    PointF p = Project(new Point(_cutMeridian, 0));
                    x = Math.Abs(p.X);
                }
                else
                {
                    // get the latitude closer to the equator
                    if (Math.Abs(bbox.North) > Math.Abs(bbox.South))
                    {
                        // North is farther from the equator, so South is used, because the cut
                        // meridian is wider there.
                        PointF p = Project(new Point(_cutMeridian, bbox.South));
                        x = Math.Abs(p.X);
                    }
                    else
                    {
                        PointF p = Project(new Point(_cutMeridian, bbox.North));
                        x = Math.Abs(p.X);
                    }
                }

                result.Left = -x;
                result.Right = x;
            }

            return result;
        }

        /// <summary>
        /// The distance is returned unchanged, and referencePoint is not used.
        /// </summary>
        public override float Project(double geoDist, Point referencePoint)
        {
            return (float)geoDist;
        }

        /// <summary>
        /// The valid outline is a band of half-width _maxYExtent with round ends of radius
        /// _maxYExtent: at y = 0 the limit on |x| is 16921.204, and at |y| = _maxYExtent it is
        /// 8460.602.
        /// </summary>
        public override bool CanUnproject(PointF p)
        {
            if(Math.Abs(p.Y) > _maxYExtent)
            {
                return false;
            }

            double d = Math.Sqrt(_quad_maxYExtent - p.Y * p.Y);
            if(Math.Abs(p.X) > _maxYExtent + d)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Points outside the CanUnproject outline are clamped onto it rather than rejected, so
        /// every input yields a point.
        /// </summary>
        public override Point Unproject(PointF p)
        {
            if(Math.Abs(p.Y) > _maxYExtent)
            {
                p.Y = (float)(Math.Sign(p.Y) * _maxYExtent);       
            }

            // Math.Max keeps the value under the root from going negative through float rounding
            // when |y| equals the limit.
            double d = Math.Sqrt(Math.Max(0, _quad_maxYExtent - p.Y * p.Y));
            if(Math.Abs(p.X) > _maxYExtent + d)
            {
                p.X = (float)(Math.Sign(p.X) * (_maxYExtent + d));
            }

            // yy plays the part of sin x from Project. The latitude comes from that equation's
            // left side divided by C2 before the arcsine, and the longitude comes from X divided
            // by the 1 + cos x factor.
            double yy = p.Y * C5;
            double x = Math.Asin(yy);
            double cos = Math.Cos(x);
            int longit = (int)Math.Round(C6 * p.X / (C7 * (1.0 + cos)) * C8) + _centralMeridian;
            int lat = (int)Math.Round(Math.Asin((x + yy * cos + 2 * yy) / C2) * C8);

            while (longit < -180000000) longit += 360000000;
            while (longit > 180000000) longit -= 360000000;
            // The longitude is wrapped into ±180000000 after the central meridian is added, while
            // the latitude is only clamped.
            if(lat > 90000000)
            {
                lat = 90000000;
            }
            if(lat < -90000000)
            {
                lat = -90000000;
            }

            return new Point(longit, lat);
        }

        /// <summary>
        /// Unprojects one horizontal row of the rectangle into a box with zero latitude height. d
        /// is the outline's half-width at y, and an edge at or beyond it means that side reaches
        /// the cut meridian.
        /// </summary>
        private BoundingBox BBoxUnprojectAtY(float y, float left, float right)
        {
            double d = Math.Sqrt(Math.Max(_quad_maxYExtent - y * y, 0));
            d += _maxYExtent;

            if (left <= -d)
            {
                if (right >= d)
                {
                    // project longitude from 0 to 360
                    int lat = this.Unproject(new PointF(0, y)).Y;
                    // Both sides reach the outline, so the whole longitude range is covered, and
                    // the latitude comes from the point at x = 0.
                    return new BoundingBox(-180000000, lat, 180000000, lat, 0, 360000000);
                }
                else
                {
                    Point p = this.Unproject(new PointF(right, y));
                    // Only the left side is off the map, so the row runs from the cut meridian to
                    // the unprojected right edge.
                    return new BoundingBox(_cutMeridian, p.Y, p.X, p.Y);
                }
            }
            else
            {
                if (right >= d)
                {
                    Point p = this.Unproject(new PointF(left, y));
                    // Only the right side is off the map, so the row runs from the unprojected
                    // left edge to the cut meridian.
                    return new BoundingBox(p.X, p.Y, _cutMeridian, p.Y);
                }
                else
                {
                    Point p = this.Unproject(new PointF(left, y));
                    Point q = this.Unproject(new PointF(right, y));
                    return new BoundingBox(p.X, p.Y, q.X, p.Y);
                }
            }
        }

        /// <summary>
        /// Clamps the rectangle to the map's height, then merges the top and bottom rows. The
        /// equator row is merged too when the rectangle straddles it, because that row is widest
        /// and can reach longitudes the others miss.
        /// </summary>
        public override BoundingBox Unproject(RectF rect)
        {
            if (rect.Top > (float)_maxYExtent)
            {
                rect.Top = (float)_maxYExtent;
            }
            if(rect.Bottom < -(float)_maxYExtent)
            {
                rect.Bottom = -(float)_maxYExtent;
            }

            BoundingBox box = BBoxUnprojectAtY(rect.Top, rect.Left, rect.Right);
            box.Merge(BBoxUnprojectAtY(rect.Bottom, rect.Left, rect.Right));
            if(rect.Top > 0 && rect.Bottom < 0)
            {
                box.Merge(BBoxUnprojectAtY(0, rect.Left, rect.Right));
            }

            return box;
        }

        /// <summary>
        /// The value is returned unchanged, like Project(double, Point).
        /// </summary>
        public override double Unproject(float logicalDist, Point referencePoint)
        {
            return logicalDist;
        }

        public override IProjectionFactory Factory
        {
            get 
            {
                return new EckertIVProjectionFactory();
            }
        }

        /// <summary>
        /// Index 0, the central meridian, is the only parameter.
        /// </summary>
        public override int GetParamValue(int index)
        {
            if (index == 0)
            {
                return _centralMeridian;
            }
            
            throw new IndexOutOfRangeException();
        }

        public override RectF PreviewBox
        {
            get 
            {
                // The box is symmetric about the origin and uses the sizes measured in the
                // constructor.
                return MakeSquare(new RectF(-_width, _height, _width, -_height));
            }
        }

        public override Point UndistortedCenter
        {
            get { return new Point(_centralMeridian, 0); }
        }
    }
}
