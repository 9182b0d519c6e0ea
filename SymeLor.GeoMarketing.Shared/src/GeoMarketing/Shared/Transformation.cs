using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Maps projected map coordinates to the view (layout) and back. Forward, a point is moved by
	/// the pre-shift (usually the negated map centre), scaled per axis, rotated by RotationAngle,
	/// seen in perspective when the map plane is tilted, and moved by the post-shift (usually the
	/// centre of the map frame). The plane is tilted by TiltAngle about an axis through the centre
	/// that lies at TiltAxisAngle to the x axis; the eye looks at the centre from the distance
	/// given to the constructor. All angles are in radians.
	/// </summary>
	[Serializable]
	public class Transformation
	{
		private PointF _preShift;
		private double _xScale;
		private double _yScale;
		private double _rotationAngle;
		private double _tiltAngle;
		private double _tiltAxisAngle;
		private PointF _postShift;
		private double _distance;

		public Transformation(PointF preShift, double xScale, double yScale, double rotationAngle, double tiltAngle, double tiltAxisAngle, PointF postShift, double distance)
		{
			_preShift = preShift;
			_xScale = xScale;
			_yScale = yScale;
			_rotationAngle = rotationAngle;
			_tiltAngle = tiltAngle;
			_tiltAxisAngle = tiltAxisAngle;
			_postShift = postShift;
			_distance = distance;
		}

		public double XScaleFactor
		{
			get { return _xScale; }
		}

		public double YScaleFactor
		{
			get { return _yScale; }
		}

		public double RotationAngle
		{
			get { return _rotationAngle; }
			set { _rotationAngle = value; }
		}

		public double TiltAngle
		{
			get { return _tiltAngle; }
			set { _tiltAngle = value; }
		}

		public double TiltAxisAngle
		{
			get { return _tiltAxisAngle; }
			set { _tiltAxisAngle = value; }
		}

		public PointF ApplyForward(PointF p)
		{
			return ApplyForward(new PointD(p)).ToPointF();
		}

		public PointD ApplyForward(PointD p)
		{
			double x = (p.X + _preShift.X) * _xScale;
			double y = (p.Y + _preShift.Y) * _yScale;
			double cos = Math.Cos(_rotationAngle);
			double sin = Math.Sin(_rotationAngle);
			double rx = x * cos - y * sin;
			double ry = x * sin + y * cos;
			if (_tiltAngle != 0)
			{
				// s runs along the tilt axis, t across it. The tilt lifts t out of the plane by
				// t * sin(tilt); the perspective then shrinks what lies farther from the eye.
				double ax = Math.Cos(_tiltAxisAngle);
				double ay = Math.Sin(_tiltAxisAngle);
				double s = rx * ax + ry * ay;
				double t = -rx * ay + ry * ax;
				double f = _distance / (_distance + t * Math.Sin(_tiltAngle));
				s *= f;
				t *= Math.Cos(_tiltAngle) * f;
				rx = s * ax - t * ay;
				ry = s * ay + t * ax;
			}
			return new PointD(rx + _postShift.X, ry + _postShift.Y);
		}

		public PointF ApplyBackward(PointF p)
		{
			double rx = p.X - (double)_postShift.X;
			double ry = p.Y - (double)_postShift.Y;
			if (_tiltAngle != 0)
			{
				double ax = Math.Cos(_tiltAxisAngle);
				double ay = Math.Sin(_tiltAxisAngle);
				double s = rx * ax + ry * ay;
				double t = -rx * ay + ry * ax;
				double sinTilt = Math.Sin(_tiltAngle);
				t = t * _distance / (_distance * Math.Cos(_tiltAngle) - t * sinTilt);
				s /= _distance / (_distance + t * sinTilt);
				rx = s * ax - t * ay;
				ry = s * ay + t * ax;
			}
			double cos = Math.Cos(_rotationAngle);
			double sin = Math.Sin(_rotationAngle);
			double x = rx * cos + ry * sin;
			double y = -rx * sin + ry * cos;
			return new PointF((float)(x / _xScale - _preShift.X), (float)(y / _yScale - _preShift.Y));
		}

		public Point ApplyForward(Point p)
		{
			PointF r = ApplyForward(new PointF(p.X, p.Y));
			return new Point((int)Math.Round(r.X), (int)Math.Round(r.Y));
		}

		/// <summary>
		/// Transforms a rectangle (layout orientation, Top the larger y). With boundingBox the
		/// result is the box around all four transformed corners, which a rotation needs; without
		/// it only the top-left and bottom-right corners are transformed.
		/// </summary>
		public RectF ApplyForward(RectF r, bool boundingBox)
		{
			return Apply(r, boundingBox, true);
		}

		public RectF ApplyBackward(RectF r, bool boundingBox)
		{
			return Apply(r, boundingBox, false);
		}

		private RectF Apply(RectF r, bool boundingBox, bool forward)
		{
			PointF topLeft = new PointF(r.Left, r.Top);
			PointF bottomRight = new PointF(r.Right, r.Bottom);
			if (!boundingBox)
			{
				topLeft = forward ? ApplyForward(topLeft) : ApplyBackward(topLeft);
				bottomRight = forward ? ApplyForward(bottomRight) : ApplyBackward(bottomRight);
				return new RectF(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
			}
			RectF result = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			foreach (PointF corner in new PointF[] { topLeft, new PointF(r.Right, r.Top), bottomRight, new PointF(r.Left, r.Bottom) })
				result = result.AddL(forward ? ApplyForward(corner) : ApplyBackward(corner));
			return result;
		}
	}
}
