/*
 * Implements the cylindrical equidistant projection on a sphere of radius 6378.137, with angles as
 * integers in millionths of a degree: x is the longitude offset from the central meridian scaled
 * by the cosine of the standard parallel, and y is latitude at a fixed scale. The constructor
 * writes the parameters into a 64-byte projection code and precomputes the x factors that Project,
 * Unproject and CanUnproject share. The meridian opposite the central one is the cut tested by the
 * IsContinuous overloads, and the distance conversions and CorrectSingularity depend on the
 * latitude of the reference point.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  public class CylindricalEquidistantProjection : IProjection
  {

    /// <summary>
    /// C1 times 90000000 equals C2, so C2 is the projected y of either pole; C3 is the reciprocal
    /// of C1 and turns y back into latitude.
    /// </summary>
    private const double C1 = 0.00011131949440665054;
    private const double C2 = 10018.754496598549;
    private const double C3 = 8983.152549606417;

    private int _centralMeridian;
    private int _standardParallel;
    private float _widthFactor;
    private int _cutMeridian;
    private double _f1;
    private double _f2;
    private double _f3;
    private double _f4;
    private byte[] _projCode = new byte[0x40];

    public unsafe CylindricalEquidistantProjection(int centralMeridian, int standardParallel)
    {
      this._centralMeridian = centralMeridian;
      this._standardParallel = Math.Abs(standardParallel);
      // Type value at offset 0, central meridian at offset 2, standard parallel (sign dropped) at
      // offset 6; the remaining bytes stay zero.
      fixed (byte* numRef = this._projCode)
      {
        *((short*) numRef) = 0x10;
        *((int*) (numRef + 2)) = this._centralMeridian;
        *((int*) (numRef + 6)) = this._standardParallel;
      }
      // Below 1E-06 the width factor is set to 0, and the methods then treat the map as the single
      // vertical line x = 0.
      this._widthFactor = (float) Math.Cos((((double) this._standardParallel) / 180000000.0) * 3.141592653589793);
      if (this._widthFactor < 1E-06)
      {
        this._widthFactor = 0f;
      }
      // f1 maps a longitude offset to x, f2 is the half width (x at 180 degrees from the central
      // meridian) and f3 inverts f1; for a zero width factor f3 is infinite, so Unproject branches
      // before using it.
      this._f1 = ((this._widthFactor * 6378.137f) * 3.141592653589793) / 180000000.0;
      this._f2 = (6378.137f * this._widthFactor) * 3.141592653589793;
      this._f3 = 180000000.0 / ((this._widthFactor * 6378.137f) * 3.141592653589793);
      this._f4 = C3;
      this._cutMeridian = (this._centralMeridian > 0) ? (this._centralMeridian - 180000000) : (this._centralMeridian + 180000000);
    }

    public override string Name
    {
      get{ return "Projection_CylindricalEquidistant"; }
    }

    public override byte[] ProjectionCode
    {
      get{ return this._projCode; }
    }

    public override bool IsContinuous(BoundingBox bbox)
    {
      if (this._centralMeridian == 0)
      {
        if ((bbox.BackEast == 180000000) || (bbox.BackWest == 180000000))
        {
          return true;
        }
      }
            return !bbox.Contains(new Point(this._cutMeridian, bbox.LatCenter));
    }

    /// <summary>
    /// Tests whether the segment, taken the short way in longitude, crosses the cut meridian,
    /// swapping endpoints recursively until p is western; a crossing gets a latitude interpolated
    /// linearly in longitude, and no crossing leaves cutPoint at (0, 0).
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
      if (p.X == q.X)
      {
        cutPoint = new Point(0, 0);
        return true;
      }
      if (q.X < 0)
      {
        if (p.X < q.X)
        {
                    if (((this._cutMeridian > p.X) && (this._cutMeridian < q.X))) {
            cutPoint = new Point(this._cutMeridian, (int) (p.Y + ((1.0 * (q.Y - p.Y)) / ((double) (q.X - p.X)) * (this._cutMeridian - p.X))));
            return false;
          }
        }
        else if (p.X > (q.X + 180000000))
        {
          // p and q straddle ±180000000, so the eastward span from p is q.X - p.X + 360000000.
          // Example with the cut at 180000000: p = (160000000, 0) and q = (-160000000, 40000000)
          // give span 40000000 and cut latitude 20000000.
          if (this._cutMeridian > p.X)
          {
            cutPoint = new Point(this._cutMeridian, (int) (p.Y + ((1.0 * (q.Y - p.Y)) / ((double) ((q.X - p.X) + 360000000)) * (this._cutMeridian - p.X))));
            return false;
          }
          if (this._cutMeridian < q.X)
          {
            cutPoint = new Point(this._cutMeridian, (int) (p.Y + ((1.0 * (q.Y - p.Y)) / ((double) ((q.X - p.X) + 360000000)) * ((this._cutMeridian - p.X) + 360000000))));
            return false;
          }
        }
        else
        {
          return this.IsContinuous(q, p, out cutPoint);
        }
      }
      else
      {
        if ((p.X > q.X) || (p.X < (q.X - 180000000)))
        {
          return this.IsContinuous(q, p, out cutPoint);
        }
        if ((this._cutMeridian > p.X) && (this._cutMeridian < q.X))
        {
                cutPoint = new Point(this._cutMeridian, (int) (p.Y + ((1.0 * (q.Y - p.Y)) / ((double) (q.X - p.X)) * (this._cutMeridian - p.X))));
          return false;
        }
      }
      cutPoint = new Point(0, 0);
      return true;
    }

    public override PointF Project(Point p)
    {
      p.X -= this._centralMeridian;
      while (p.X < -180000000)
      {
        p.X += 360000000;
      }
      while (p.X > 180000000)
      {
        p.X -= 360000000;
      }
      // Example with standard parallel 60000000 (width factor about 0.5): an offset of exactly
      // 180000000 is not wrapped and lands at x ≈ 10018.75, and latitude 45000000 gives y ≈
      // 5009.38 whatever the width factor.
      return new PointF((float) (p.X * this._f1), (float) (p.Y * C1));
    }

    public override RectF Project(BoundingBox bbox)
    {
      if (bbox.SmallerFromBack)
      {
        PointF pointf = this.Project(new Point(bbox.BackWest, bbox.South));
        PointF pointf2 = this.Project(new Point(bbox.BackEast, bbox.North));
        if (pointf.X > pointf2.X)
        {
          return new RectF((float) (-this._widthFactor * 6378.137f * 3.141592653589793), pointf2.Y, (float) (this._widthFactor * 6378.137f * 3.141592653589793), pointf.Y);
        }
        return new RectF(pointf.X, pointf2.Y, pointf2.X, pointf.Y);
      }
      PointF p = this.Project(new Point(bbox.West, bbox.South));
      PointF ef3 = this.Project(new Point(bbox.East, bbox.North));
      if (p.X > ef3.X)
      {
        return new RectF((float) (-this._widthFactor * 6378.137f * 3.141592653589793), ef3.Y, (float) (this._widthFactor * 6378.137f * 3.141592653589793), p.Y);
      }
      return new RectF(p.X, ef3.Y, ef3.X, p.Y);
    }

    public override float Project(double geoDist, Point referencePoint)
    {
      // Scales a ground distance by sqrt(widthFactor / cos(reference latitude)). The factor is 1
      // on the standard parallel, and about 0.707 at the equator with width factor 0.5;
      // Unproject(float, Point) divides by the same factor.
      return (float) (geoDist * Math.Sqrt(this._widthFactor / Math.Cos(((double) referencePoint.Y) / 180000000.0 * 3.141592653589793)));
    }

    public override bool CanUnproject(PointF p)
    {
      // y beyond the pole value C2 is rejected before the width test, so even the degenerate line
      // x = 0 has a vertical limit.
      if (Math.Abs(p.Y) > C2)
      {
        return false;
      }
      if (this._widthFactor == 0f)
      {
        return Math.Abs(p.X) < 1E-07;
      }
      if (Math.Abs(p.X) > ((6378.137f * this._widthFactor) * 3.141592653589793))
      {
        return false;
      }
      return true;
    }

    public override Point Unproject(PointF p)
    {
      // Clamping y to ±C2 here, x to ±f2 and latitude to ±90000000 below maps every input to some
      // point; with no width only the latitude is recovered, on the central meridian.
      if (Math.Abs(p.Y) > C2)
      {
        p.Y = (float) (Math.Sign(p.Y) * C2);
      }
      if (this._widthFactor == 0f)
      {
        int poleLatitude = (int) Math.Round((double) (p.Y * C3));
        if (poleLatitude > 90000000)
        {
          poleLatitude = 90000000;
        }
        if (poleLatitude < -90000000)
        {
          poleLatitude = -90000000;
        }
        return new Point(this._centralMeridian, poleLatitude);
      }
      if (Math.Abs(p.X) > this._f2)
      {
        p.X = (float) (Math.Sign(p.X) * this._f2);
      }
      int longitude = ((int) Math.Round((double) (p.X * this._f3))) + this._centralMeridian;
      while (longitude < -180000000)
      {
        longitude += 360000000;
      }
      while (longitude > 180000000)
      {
        longitude -= 360000000;
      }
      int latitude = (int) Math.Round((double) (p.Y * this._f4));
      if (latitude > 90000000)
      {
        latitude = 90000000;
      }
      if (latitude < -90000000)
      {
        latitude = -90000000;
      }
      return new Point(longitude, latitude);
    }

    public override BoundingBox Unproject(RectF rect)
    {
      Point bottomLeft = this.Unproject(new PointF(rect.Left, rect.Bottom));
      Point topRight = this.Unproject(new PointF(rect.Right, rect.Top));
      // 20037.508993197098 is twice C2, so this compares the rectangle against the half width ±f2.
      if ((rect.Left <= (-20037.508993197098 * this._widthFactor)) && (rect.Right >= (20037.508993197098 * this._widthFactor)))
      {
        return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, 0, 360000000);
      }
      // If the east longitude comes out less than the west one, a negative east and positive west
      // keep the full longitude range but pass the two unprojected longitudes as the last
      // constructor arguments; any other order gets 0 and 360000000.
      if (topRight.X < bottomLeft.X)
      {
        if ((topRight.X < 0) && (bottomLeft.X > 0))
        {
          return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, bottomLeft.X, topRight.X);
        }
        return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, 0, 360000000);
      }
      return new BoundingBox(bottomLeft.X, bottomLeft.Y, topRight.X, topRight.Y);
    }

    public override double Unproject(float logicalDist, Point referencePoint)
    {
      // With a zero width factor the distance factor is 0, so the inverse distance is reported as
      // infinite.
      if (this._widthFactor == 0f)
      {
        return double.PositiveInfinity;
      }
      return (logicalDist / Math.Sqrt(this._widthFactor / Math.Cos(((double) referencePoint.Y) / 180000000.0 * 3.141592653589793)));
    }

    public override IProjectionFactory Factory
    {
      get{ return new CylindricalEquidistantProjectionFactory(); }
    }

    public override int GetParamValue(int index)
    {
      switch (index)
      {
        case 0:
          return this._centralMeridian;

        case 1:
          return this._standardParallel;
      }
      throw new IndexOutOfRangeException();
    }

    public override RectF PreviewBox
    {
      get 
      {
          RectF bbox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
          bbox = bbox.AddL(this.Project(new Point(0, 90000000)));
          bbox = bbox.AddL(this.Project(new Point(0, -90000000)));
                        // The cut meridian projects to x = ±f2, so the preview spans the full
                        // width and pole-to-pole height before MakeSquare.
                        float dist = Math.Abs(this.Project(new Point(this._cutMeridian, 0)).X);
                        bbox.Left = -dist;
                        bbox.Right = dist;
          return base.MakeSquare(bbox);
      }
    }

    /// <summary>
    /// Pulls latitudes beyond ±89000000 back to that value, which keeps cos(latitude) in the
    /// distance conversions away from zero.
    /// </summary>
    public override Point CorrectSingularity(Point p)
    {
      if (p.Y > 89000000)
      {
        p.Y = 89000000;
      }
      else if (p.Y < -89000000)
      {
        p.Y = -89000000;
      }
      return p;
    }

	public override Point UndistortedCenter
	{
		get { return new Point (this._centralMeridian, this._standardParallel);}
	}

  }
}
