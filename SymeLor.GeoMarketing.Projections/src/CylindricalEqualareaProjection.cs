/*
 * Implements the cylindrical equal-area projection on a sphere of radius 6378.137, with longitude
 * and latitude held as integers in millionths of a degree (C1 converts them to radians, C2 back).
 * The constructor writes both parameters into a 64-byte projection code and precomputes scale
 * factors from the cosine of the standard parallel, which Project, Unproject and CanUnproject
 * share. The meridian opposite the central one is the cut line that the IsContinuous overloads
 * test against, and box projection widens to the full map width when a box wraps across it.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Projections
{
  public class CylindricalEqualareaProjection : IProjection
  {

    private const double C1 = 1.7453292519943295E-8;
    private const double C2 = 57295779.513082325;

    private int _centralMeridian;
    private int _standardParallel;
    /// <summary>
    /// Cosine of the standard parallel; x is scaled by it and y by its reciprocal, which keeps
    /// areas unchanged. It is forced to 0 near a polar standard parallel, and every method then
    /// takes its degenerate branch.
    /// </summary>
    private float _widthFactor;
    private int _cutMeridian;
    private double _f1;
    private double _f2;
    private double _f3;
    private double _f4;
    private double _f5;
    private byte[] _projCode = new byte[0x40];

    public unsafe CylindricalEqualareaProjection(int centralMeridian, int standardParallel)
    {
      this._centralMeridian = centralMeridian;
      // The sign is dropped, so a parallel and its negative give identical projections, codes and
      // parameter values.
      this._standardParallel = Math.Abs(standardParallel);
      // A 16-bit type value at offset 0, the central meridian at offset 2 and the standard
      // parallel at offset 6; the remaining bytes stay zero.
      fixed (byte* numRef = this._projCode)
      {
        *((short*) numRef) = 0x20;
        *((int*) (numRef + 2)) = this._centralMeridian;
        *((int*) (numRef + 6)) = this._standardParallel;
      }
      this._widthFactor = (float) Math.Cos((double) this._standardParallel * C1);
      if (this._widthFactor < 1E-06)
      {
        this._widthFactor = 0f;
      }
      // f1 maps a longitude offset to x, f2 maps sin(latitude) to y, f3 is the half width (x at
      // 180 degrees from the central meridian), and f4 and f5 invert f1 and f2. With a zero width
      // factor f2 and f4 become infinite, so the other methods test for zero first.
      this._f1 = ((this._widthFactor * 6378.137f) * 3.141592653589793) / 180000000.0;
      this._f2 = 6378.137f / ((double) this._widthFactor);
      this._f3 = (6378.137f * this._widthFactor) * 3.141592653589793;
      this._f4 = 180000000.0 / ((this._widthFactor * 6378.137f) * 3.141592653589793);
      this._f5 = ((double) this._widthFactor) / 6378.137f;
      // Example: central meridian 10000000 gives a cut at -170000000; central meridian 0 gives
      // +180000000, never -180000000.
      this._cutMeridian = (this._centralMeridian > 0) ? (this._centralMeridian - 180000000) : (this._centralMeridian + 180000000);
    }

    public override string Name
    {
      get{ return "Projection_CylindricalEqualarea"; }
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
    /// Decides whether the segment p-q, taken the short way round in longitude, crosses the cut
    /// meridian, swapping the endpoints recursively until p is the western end. On a crossing,
    /// cutPoint gets the cut longitude and a latitude interpolated linearly in longitude; otherwise
    /// it is (0, 0).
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
          // The segment wraps across ±180000000 eastward from p, so the span is q.X - p.X +
          // 360000000. Example with the cut at 180000000: p = (170000000, 10000000) and q =
          // (-170000000, 20000000) give span 20000000 and cutPoint (180000000, 15000000).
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
      if (this._widthFactor == 0f)
      {
        return new PointF(0f, 0f);
      }
      // The offset is wrapped into -180000000..180000000, so the two sides of the cut land at
      // opposite map edges.
      p.X -= this._centralMeridian;
      while (p.X < -180000000)
      {
        p.X += 360000000;
      }
      while (p.X > 180000000)
      {
        p.X -= 360000000;
      }
      // Example with standard parallel 0 (width factor 1): a point 90000000 east of the central
      // meridian at latitude 90000000 projects to about (10018.75, 6378.14).
      return new PointF((float) (p.X * this._f1), (float) (Math.Sin((double) p.Y * C1) * this._f2));
    }

    public override RectF Project(BoundingBox bbox)
    {
      if (bbox.SmallerFromBack)
      {
        PointF pointf = this.Project(new Point(bbox.BackWest, bbox.South));
        PointF pointf2 = this.Project(new Point(bbox.BackEast, bbox.North));
        // When the projected west edge lies east of the east edge, the box wraps over the cut, and
        // the full width -f3..f3 is used.
        if (pointf.X > pointf2.X)
        {
          return new RectF((float) -this._f3, pointf2.Y, (float) this._f3, pointf.Y);
        }
        return new RectF(pointf.X, pointf2.Y, pointf2.X, pointf.Y);
      }
      PointF p = this.Project(new Point(bbox.West, bbox.South));
      PointF ef3 = this.Project(new Point(bbox.East, bbox.North));
      if (p.X > ef3.X)
      {
        return new RectF((float) -this._f3, ef3.Y, (float) this._f3, p.Y);
      }
      return new RectF(p.X, ef3.Y, ef3.X, p.Y);
    }

    public override float Project(double geoDist, Point referencePoint)
    {
      // Distances are returned unchanged whatever the reference point; Unproject(float, Point) is
      // the matching identity.
      return (float) geoDist;
    }

    public override bool CanUnproject(PointF p)
    {
      if (this._widthFactor == 0f)
      {
        return Math.Abs(p.X) < 1E-07;
      }
      if (Math.Abs(p.Y) > this._f2)
      {
        return false;
      }
      if (Math.Abs(p.X) > this._f3)
      {
        return false;
      }
      return true;
    }

    public override Point Unproject(PointF p)
    {
      if (this._widthFactor == 0f)
      {
        return new Point(this._centralMeridian, 0);
      }
      // Points outside the map are clamped to its edge instead of rejected; CanUnproject reports
      // the same limits.
      if (Math.Abs(p.Y) > this._f2)
      {
        p.Y = (float) (Math.Sign(p.Y) * this._f2);
      }
      if (Math.Abs(p.X) > ((6378.137f * this._widthFactor) * 3.141592653589793))
      {
        p.X = (float) (Math.Sign(p.X) * this._f3);
      }
      int longitude = ((int) Math.Round((double) (p.X * this._f4))) + this._centralMeridian;
      while (longitude < -180000000)
      {
        longitude += 360000000;
      }
      while (longitude > 180000000)
      {
        longitude -= 360000000;
      }
      // The inner clamp keeps Math.Asin from getting y * f5 pushed past ±1 by float rounding,
      // which would give NaN.
      int latitude = (int) Math.Round((Math.Asin(Math.Max(-1.0, Math.Min(1.0, (double) (p.Y * this._f5)))) * C2));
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
      if ((rect.Left <= -this._f3) && (rect.Right >= this._f3))
      {
        return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, 0, 360000000);
      }
      // If the east longitude comes out less than the west one, the pair is kept as a wrapped box
      // when east is negative and west positive; any other order falls back to all longitudes.
      if (topRight.X < bottomLeft.X)
      {
        if ((topRight.X < 0) && (bottomLeft.X > 0))
        {
          return new BoundingBox(bottomLeft.X, bottomLeft.Y, topRight.X, topRight.Y);
        }
        return new BoundingBox(-180000000, bottomLeft.Y, 180000000, topRight.Y, 0, 360000000);
      }
      return new BoundingBox(bottomLeft.X, bottomLeft.Y, topRight.X, topRight.Y);
    }

    public override double Unproject(float logicalDist, Point referencePoint)
    {
      return (double) logicalDist;
    }

    public override IProjectionFactory Factory
    {
      get{ return new CylindricalEqualareaProjectionFactory(); }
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
                        // The cut meridian is exactly 180000000 from the central one, so this x is
                        // ±f3 and the preview spans the full width and pole-to-pole height before
                        // MakeSquare.
                        float dist = Math.Abs(this.Project(new Point(this._cutMeridian, 0)).X);
                        bbox.Left = -dist;
                        bbox.Right = dist;
          return base.MakeSquare(bbox);
      }
    }

	public override Point UndistortedCenter
	{
		get { return new Point (this._centralMeridian, this._standardParallel);}
	}

  }
}
