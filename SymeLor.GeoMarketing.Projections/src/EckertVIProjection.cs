/*
 * Maps integer longitude/latitude points, where a full turn is 360000000 units, to plane
 * coordinates and back, and converts bounding boxes and segments while handling the seam on the
 * meridian opposite the central one. The constructor stores the central meridian, writes it into
 * the projection code and derives the cut meridian. It then measures the map's half width and half
 * height by projecting two points, so Project must work before those fields are set. Forward
 * projection solves for an auxiliary angle by Newton iteration. Inverse projection first clamps
 * the plane point into the map outline, and rectangle inversion unprojects the top, bottom and,
 * when straddled, middle rows.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  public class EckertVIProjection : IProjection
  {
    private const double SQRT_2PLUSPI = 2.2675080272382259;
    private const double C1 = 1.7453292519943295E-08;
    private const double C2 = 2.5707963267948966;
    private const double C3 = 2812.8399681123415;
    private const double C4 = 5625.6799362246829;
    private const double C5 = 0.00017775629103263318;
    private const double C6 = 0.00017775629103263318;
    private const double C7 = 1.5707963267948966;
    private const double C8 = 57295779.513082327;
    private int _centralMeridian;
    /// <summary>
    /// Meridian 180000000 units away from the central one, where the map is split; it always stays
    /// within ±180000000.
    /// </summary>
    private int _cutMeridian;
    /// <summary>
    /// Serialized parameters: a 16-bit value at offset 0, then the central meridian as a 4-byte
    /// integer at offset 2; the remaining bytes stay zero.
    /// </summary>
    private byte[] _projCode = new byte[64];
    private float _height;
    private float _width;
    private const double _maxYExtent = 8836.79737954548;

    public EckertVIProjection(int centralMeridian)
    {
      this._centralMeridian = centralMeridian;
      unsafe
      {
        fixed (byte* hPtr = this._projCode)
        {
          *(short*) hPtr = (short) 1570;
          *(int*) (hPtr + 2) = this._centralMeridian;
        }
      }
      // Example: central meridian 30000000 gives a cut at −150000000; central −30000000 gives
      // +150000000, and central 0 gives +180000000.
      this._cutMeridian = this._centralMeridian <= 0 ? this._centralMeridian + 180000000 : this._centralMeridian - 180000000;
      // Half width is the x of the cut meridian on the equator, the widest place on the map; half
      // height is the y of the pole on the central meridian.
      this._width = System.Math.Abs(this.Project(new Point(this._cutMeridian, 0)).X);
      this._height = System.Math.Abs(this.Project(new Point(this._centralMeridian, 90000000)).Y);
    }

    public override string Name
    {
      get
      {
        return "Projection_EckertVI";
      }
    }

    public override byte[] ProjectionCode
    {
      get
      {
        return this._projCode;
      }
    }

    public override SymeLor.GeoMarketing.Shared.RectF PreviewBox
    {
      get
      {
        return this.MakeSquare(new SymeLor.GeoMarketing.Shared.RectF(-this._width, this._height, this._width, -this._height));
      }
    }

    public override Point UndistortedCenter
    {
      get
      {
        return new Point(this._centralMeridian, 0);
      }
    }

    public override bool IsContinuous(BoundingBox bbox)
    {
      // With central meridian 0 the cut is at +180000000, so a box that merely ends on that edge
      // is treated as not crossing it.
      if (this._centralMeridian == 0 && (bbox.BackEast == 180000000 || bbox.BackWest == 180000000))
        return true;
      // Otherwise the box is split exactly when it contains the cut meridian at its middle
      // latitude.
      return !bbox.Contains(new Point(this._cutMeridian, bbox.LatCenter));
    }

    /// <summary>
    /// Returns false with the crossing point when segment p–q meets the cut meridian. A longitude
    /// span larger than 180000000 is read as going the other way round across ±180000000. Cases are
    /// normalised by swapping p and q, which takes at most one recursive step.
    /// </summary>
    public override bool IsContinuous(Point p, Point q, out Point cutPoint)
    {
      if (p.X == this._cutMeridian)
      {
        cutPoint = p;
        return false;
      }
      if (q.X == this._cutMeridian)
      {
        cutPoint = q;
        return false;
      }
      // A north–south segment cannot cross a meridian unless it lies on it, and that case was
      // handled above.
      if (p.X == q.X)
      {
        cutPoint = new Point(0, 0);
        return true;
      }
      if (q.X < 0)
      {
        if (p.X < q.X)
        {
          if (this._cutMeridian > p.X && this._cutMeridian < q.X)
          {
            // Linear interpolation of latitude at the cut longitude along the segment.
            cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X) * (double) (this._cutMeridian - p.X)));
            return false;
          }
        }
        else if (p.X > q.X + 180000000)
        {
          // Here p lies far east of the negative q, so the segment runs east from p past
          // +180000000 and wraps to q, with a span of q.X − p.X + 360000000. Example: p.X
          // 170000000, q.X −170000000 and cut 180000000 give a span of 20000000 and a cut point
          // halfway in latitude.
          if (this._cutMeridian > p.X)
          {
            cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X + 360000000) * (double) (this._cutMeridian - p.X)));
            return false;
          }
          if (this._cutMeridian < q.X)
          {
            // The cut lies on the wrapped part west of q, so its offset from p also gets the extra
            // turn.
            cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X + 360000000) * (double) (this._cutMeridian - p.X + 360000000)));
            return false;
          }
        }
        else
          return this.IsContinuous(q, p, out cutPoint);
      }
      else
      {
        // Puts the western endpoint first, and swaps when the eastward span exceeds half a turn so
        // that the wrap case above handles it.
        if (p.X > q.X || p.X < q.X - 180000000)
          return this.IsContinuous(q, p, out cutPoint);
        if (this._cutMeridian > p.X && this._cutMeridian < q.X)
        {
          cutPoint = new Point(this._cutMeridian, (int) ((double) p.Y + (double) (q.Y - p.Y) / (double) (q.X - p.X) * (double) (this._cutMeridian - p.X)));
          return false;
        }
      }
      // No crossing; cutPoint is set to (0, 0), as on every continuous return except the early
      // endpoint checks.
      cutPoint = new Point(0, 0);
      return true;
    }

    public override PointF Project(Point p)
    {
      // Longitude is taken relative to the central meridian and wrapped into ±180000000; the while
      // loops also cope with offsets beyond one turn.
      p.X -= this._centralMeridian;
      while (p.X < -180000000)
        p.X += 360000000;
      while (p.X > 180000000)
        p.X -= 360000000;
      double sinLatitude = System.Math.Sin((double) p.Y * 1.7453292519943295E-08);
      double theta = (double) p.Y * 1.7453292519943295E-08;
      double lastStep = 0.0;
      double cosTheta = System.Math.Cos(theta);
      double step;
      // Newton iteration on theta + sin(theta) = C2·sin(latitude). Each step divides the residual
      // by its derivative 1 + cos(theta), and the loop stops once a step is at most 1E-07. Theta
      // starts at the scaled latitude itself.
      do
      {
        double sinTheta = System.Math.Sin(theta);
        double correction = -(theta + sinTheta - 2.5707963267948966 * sinLatitude) / (1.0 + cosTheta);
        lastStep = step = correction;
        theta += correction;
        cosTheta = System.Math.Cos(theta);
      }
      while (System.Math.Abs(step) > 1E-07);
      // x scales the relative longitude by 1 + cos(theta), so meridians narrow toward the poles; y
      // is proportional to theta alone.
      return new PointF((float) ((double) p.X * 1.7453292519943295E-08 * (1.0 + cosTheta) * 2812.8399681123415), (float) (5625.6799362246829 * theta));
    }

    public override RectF Project(BoundingBox bbox)
    {
      // Starts from the base-class rectangle and widens it, because the widest points of a box can
      // lie inside it rather than at its corners.
      RectF rect = base.Project(bbox);
      // When the equator crosses the box, the box's edge points on the equator are added, since x
      // is largest there for a given longitude.
      if (bbox.Contains(new Point(bbox.LongCenter, 0)))
      {
        if (bbox.SmallerFromBack)
        {
          rect = rect.AddL(this.Project(new Point(bbox.BackWest, 0)));
          rect = rect.AddL(this.Project(new Point(bbox.BackEast, 0)));
        }
        else
        {
          rect = rect.AddL(this.Project(new Point(bbox.West, 0)));
          rect = rect.AddL(this.Project(new Point(bbox.East, 0)));
        }
      }
      // A box containing the seam reaches both map edges, so the rectangle is made symmetric about
      // x = 0.
      if (bbox.Contains(new Point(this._cutMeridian, bbox.LatCenter)))
      {
        float halfWidth;
        // Math.Abs(int.MinValue) throws OverflowException, so such latitudes are nudged by one
        // before Abs is taken below.
        if (bbox.North == int.MinValue)
          bbox.North = int.MinValue + 1;
        if (bbox.South == int.MinValue)
          bbox.South = int.MinValue + 1;
        if (bbox.Contains(new Point(this._cutMeridian, 0)))
        {
          halfWidth = this._width;
        }
        else
        {
          // Without the equator in the box, the widest latitude is whichever of North and South
          // lies nearer to it.
          halfWidth = System.Math.Abs(bbox.North) <= System.Math.Abs(bbox.South) ? System.Math.Abs(this.Project(new Point(this._cutMeridian, bbox.North)).X) : System.Math.Abs(this.Project(new Point(this._cutMeridian, bbox.South)).X);
        }
        rect.Left = -halfWidth;
        rect.Right = halfWidth;
      }
      return rect;
    }

    public override float Project(double geoDist, Point referencePoint)
    {
      // Distances pass through unchanged, and the reference point is not used.
      return (float) geoDist;
    }

    public override bool CanUnproject(PointF p)
    {
      // Accepts points inside the map outline: |y| within the height bound, and |x| within the
      // bound times 1 plus the cosine term at that y, clamped to zero or more.
      if ((double) System.Math.Abs(p.Y) > 8836.79737954548)
        return false;
      double num = System.Math.Max(0.0, System.Math.Cos((double) p.Y * 0.00017775629103263318)) * 8836.79737954548;
      if ((double) System.Math.Abs(p.X) > 8836.79737954548 + num)
        return false;
      return true;
    }

    public override Point Unproject(PointF p)
    {
      // Points outside the outline are clamped onto it first, y before x because the x limit
      // depends on y, so every input yields a geographic point.
      if ((double) System.Math.Abs(p.Y) > 8836.79737954548)
        p.Y = (float) ((double) System.Math.Sign(p.Y) * 8836.79737954548);
      if ((double) System.Math.Abs(p.X) > 8836.79737954548 + System.Math.Max(System.Math.Cos((double) p.Y * 0.00017775629103263318), 0.0) * 8836.79737954548)
        p.X = (float) ((double) System.Math.Sign(p.X) * (8836.79737954548 + System.Math.Max(System.Math.Cos((double) p.Y * 0.00017775629103263318), 0.0) * 8836.79737954548));
      double latitudeSign = System.Math.Sign(0.00017775629103263318 * (double) p.Y);
      double theta = 0.00017775629103263318 * (double) p.Y;
      // Keeps theta within a quarter turn so that the latitude formula stays inside the Asin
      // domain.
      if (System.Math.Abs(theta) > 1.5707963267948966)
        theta = latitudeSign * 1.5707963267948966;
      int longitude = (int) System.Math.Round(SQRT_2PLUSPI * (double) p.X / (6378.1372070312500 * (1.0 + System.Math.Cos(theta))) * 57295779.513082327) + this._centralMeridian;
      // Inverts the forward relation theta + sin(theta) = C2·sin(latitude) directly, with no
      // iteration.
      int latitude = (int) System.Math.Round(System.Math.Asin((theta + System.Math.Sin(theta)) / 2.5707963267948966) * 57295779.513082327);
      while (longitude < -180000000)
        longitude += 360000000;
      while (longitude > 180000000)
        longitude -= 360000000;
      // Rounding can push latitude just beyond ±90000000, so it is clamped.
      if (latitude > 90000000)
        latitude = 90000000;
      if (latitude < -90000000)
        latitude = -90000000;
      return new Point(longitude, latitude);
    }

    /// <summary>
    /// Unprojects one horizontal row of the rectangle into a box with zero latitude extent. A
    /// rectangle end beyond the outline's half width at y means the box reaches the cut meridian;
    /// both ends beyond means the whole longitude range.
    /// </summary>
    private BoundingBox BBoxUnprojectAtY(float y, float left, float right)
    {
      double cosTheta = System.Math.Max(System.Math.Cos((double) y * 0.00017775629103263318), 0.0);
      double halfWidth = (cosTheta + 1.0) * 8836.79737954548;
      if ((double) left <= -halfWidth)
      {
        if ((double) right >= halfWidth)
        {
          int y1 = this.Unproject(new PointF(0.0f, y)).Y;
          return new BoundingBox(-180000000, y1, 180000000, y1, 0, 360000000);
        }
        Point point = this.Unproject(new PointF(right, y));
        return new BoundingBox(this._cutMeridian, point.Y, point.X, point.Y);
      }
      if ((double) right >= halfWidth)
      {
        Point point = this.Unproject(new PointF(left, y));
        return new BoundingBox(point.X, point.Y, this._cutMeridian, point.Y);
      }
      Point leftPoint = this.Unproject(new PointF(left, y));
      Point rightPoint = this.Unproject(new PointF(right, y));
      return new BoundingBox(leftPoint.X, leftPoint.Y, rightPoint.X, leftPoint.Y);
    }

    /// <summary>
    /// Top and bottom are clamped to the map height. The result merges the rows at the top, the
    /// bottom and, if the rectangle spans y = 0, the equator, where the outline is widest.
    /// </summary>
    public override BoundingBox Unproject(RectF rect)
    {
      if ((double) rect.Top > 8836.79737954548)
        rect.Top = 8836.798f;
      if ((double) rect.Bottom < -8836.79737954548)
        rect.Bottom = -8836.798f;
      BoundingBox box = this.BBoxUnprojectAtY(rect.Top, rect.Left, rect.Right);
      box.Merge(this.BBoxUnprojectAtY(rect.Bottom, rect.Left, rect.Right));
      if ((double) rect.Top > 0.0 && (double) rect.Bottom < 0.0)
        box.Merge(this.BBoxUnprojectAtY(0.0f, rect.Left, rect.Right));
      return box;
    }

    public override double Unproject(float logicalDist, Point referencePoint)
    {
      return (double) logicalDist;
    }

    public override IProjectionFactory Factory
    {
      get
      {
        return (IProjectionFactory) new EckertVIProjectionFactory();
      }
    }

    /// <summary>
    /// Only index 0, the central meridian, exists; any other index throws.
    /// </summary>
    public override int GetParamValue(int index)
    {
      switch (index)
      {
        case 0:
          return this._centralMeridian;
        default:
          throw new IndexOutOfRangeException();
      }
    }
  }
}
