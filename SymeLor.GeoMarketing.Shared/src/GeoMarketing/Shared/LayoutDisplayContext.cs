/*
 * Maps between layout and pixel coordinates with one affine transform per axis, pixel = layout ×
 * factor + offset. The layout rectangle is scaled as large as fits, keeping the aspect ratio,
 * centered in the pixel rectangle, and flipped on any axis where the two rectangles run in
 * opposite directions. An Init overload computes the factors and offsets and must run before any
 * mapping, unless the context comes from ReadFrom or Clone. ToViewport and ToPixel apply the
 * transform, ToSource and ToLayout invert it, and the integer overloads round the float results.
 * The ClipBox methods also shift results by the clip box's Left and Top.
 */
#region Using Directives

using System;
using System.Drawing.Printing;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

#endregion

namespace SymeLor.GeoMarketing.Shared
{
	[Serializable]
	public class LayoutDisplayContext : ICoordinateMapper, IEquatable<LayoutDisplayContext>, ICloneable
	{
		#region Private fields

		/// <summary>
		/// Destination rectangle in pixels as given to Init; its center becomes the image of the
		/// layout center.
		/// </summary>
		private RECTANGLE _rcPixel;
		/// <summary>
		/// Source rectangle in layout units; the Size overload of Init builds it with Top at the
		/// layout height and Bottom at 0, so layout y points up.
		/// </summary>
		private RECTANGLE _rcLayout;
		/// <summary>
		/// Width and height of the source; the RectF overload of Init rounds them to whole units.
		/// </summary>
		private Size _szLayout;
		/// <summary>
		/// Origin for the ClipBox methods, whose results subtract its Left and Top; every Init
		/// overload resets it to the pixel rectangle.
		/// </summary>
		private RECTANGLE _rcClip;
		/// <summary>
		/// Only stored, serialized, compared and cloned here; no mapping reads it, and Init resets
		/// it to the pixel rectangle.
		/// </summary>
		private RECTANGLE _rcClipScreen;
		/// <summary>
		/// No mapping in this class reads it either; the constructor sets it false and Init leaves
		/// it as it is.
		/// </summary>
		private bool _UseScreenClipBoxOrigin;
		/// <summary>
		/// Ratio |yFactor| / |xFactor| that Init enforces; it stays 1 until Init or ReadFrom sets
		/// it.
		/// </summary>
		private float _fAspectRatio;
		/// <summary>
		/// Pixels per layout unit on each axis, signed, so a negative value flips that axis. Both
		/// stay 0 until Init, so ToSource and ToLayout would divide by zero.
		/// </summary>
		private float _xFactor;
		private float _yFactor;
		/// <summary>
		/// Pixel position of layout coordinate 0 on each axis, with the centering shift already
		/// included.
		/// </summary>
		private float _xOffset;
		private float _yOffset;

		#endregion

		#region Public methods

		/// <summary>
		/// Standard Konstruktor
		/// </summary>
		public LayoutDisplayContext()
		{
            // Factors and offsets keep their default 0 here, so the context maps every point to
            // (0,0) until an Init overload runs.
            _fAspectRatio = 1f;
			_UseScreenClipBoxOrigin = false;
		}

		/// <summary>
		/// Maps a layout of szLayout units placed at the origin (Top = height, Bottom = 0) into
		/// rcPixel. The clip boxes are reset to rcPixel, so any ClipBox set before this call is
		/// lost; set it afterwards.
		/// </summary>
		public void Init(RECTANGLE rcPixel,Size szLayout,float AspectRatio)
		{
			_rcPixel = rcPixel;
			_szLayout = szLayout;
			_fAspectRatio = AspectRatio;
			
			_rcClip = rcPixel;
			_rcClipScreen = rcPixel;

			_rcLayout = new RECTANGLE(0, szLayout.Height, szLayout.Width, 0);
			
			RECTANGLE layoutRect = _rcLayout;
			RECTANGLE pixelRect = _rcPixel;

			// Starts from the negated layout center. After scaling and adding the pixel center
			// below, the layout center lands exactly on the pixel center.
			_xOffset = (-0.5f*(layoutRect.Left+layoutRect.Right));
			_yOffset = (-0.5f*(layoutRect.Top+layoutRect.Bottom));
			
			// Widths and heights are signed. Top − Bottom is negative for a pixel rectangle whose
			// Top is the smaller value, and that sign passes into the factor and flips the axis.
			// If a layout side and the matching pixel side are both 0, the quotient is NaN and
			// Math.Sign throws ArithmeticException. A zero layout side alone gives an infinite
			// ratio, and the other axis then sets the scale.
			float dLayoutWidth = (float)layoutRect.Right - (float)layoutRect.Left;
			float dLayoutHeight = (float)layoutRect.Top - (float)layoutRect.Bottom;
			float dPixelWidth = (float)pixelRect.Right - (float)pixelRect.Left;
			float dPixelHeight = (float)pixelRect.Top - (float)pixelRect.Bottom;

			// Each factor is the smaller of the two axis scales once the aspect ratio is applied,
			// so the whole layout fits and |yFactor| = AspectRatio · |xFactor|. Example: layout
			// 200×100, rcPixel Left 0, Top 0, Right 400, Bottom 400, ratio 1. The width ratio is
			// 400/200 = 2 and the height ratio is −400/100 = −4, so xFactor = min(2, 4) = 2 and
			// yFactor = −min(2, 4) = −2.
			_xFactor = System.Math.Sign(dPixelWidth/dLayoutWidth) * 
				System.Math.Min(System.Math.Abs(dPixelWidth/dLayoutWidth),System.Math.Abs(dPixelHeight/dLayoutHeight)/_fAspectRatio);
			_yFactor = System.Math.Sign(dPixelHeight/dLayoutHeight) * 
				System.Math.Min(System.Math.Abs(dPixelWidth/dLayoutWidth)*_fAspectRatio,System.Math.Abs(dPixelHeight/dLayoutHeight));
			
			// Continuing the example: xOffset = −100·2 + 200 = 0 and yOffset = −50·(−2) + 200 =
			// 300. Layout (0,0) maps to pixel (0,300) and (200,100) to (400,100), a 400×200 image
			// centered vertically.
			_xOffset *= _xFactor;
			_yOffset *= _yFactor;

			_xOffset += 0.5f * ((float)pixelRect.Left + (float)pixelRect.Right);
			_yOffset += 0.5f * ((float)pixelRect.Top + (float)pixelRect.Bottom);
		}
		/// <summary>
		/// Same computation as the Size overload, but the source rectangle is taken as given rather
		/// than built at the origin. LayoutSize becomes (Right − Left, Top − Bottom), so a source
		/// whose Top is below its Bottom yields a negative height.
		/// </summary>
		public void Init(RECTANGLE rSource,RECTANGLE rDest,float AspectRatio)
		{
			_rcPixel = rDest;
			_szLayout = new Size(rSource.Right-rSource.Left,rSource.Top-rSource.Bottom);
			_fAspectRatio = AspectRatio;
			
			_rcClip = rDest;
			_rcClipScreen = rDest;

			_rcLayout = rSource;
			
			RECTANGLE layoutRect = _rcLayout;
			RECTANGLE pixelRect = _rcPixel;

			_xOffset = (-0.5f*(layoutRect.Left+layoutRect.Right));
			_yOffset = (-0.5f*(layoutRect.Top+layoutRect.Bottom));
			
			float dLayoutWidth = (float)layoutRect.Right - (float)layoutRect.Left;
			float dLayoutHeight = (float)layoutRect.Top - (float)layoutRect.Bottom;
			float dPixelWidth = (float)pixelRect.Right - (float)pixelRect.Left;
			float dPixelHeight = (float)pixelRect.Top - (float)pixelRect.Bottom;

			_xFactor = System.Math.Sign(dPixelWidth/dLayoutWidth) * 
				System.Math.Min(System.Math.Abs(dPixelWidth/dLayoutWidth),System.Math.Abs(dPixelHeight/dLayoutHeight)/_fAspectRatio);
			_yFactor = System.Math.Sign(dPixelHeight/dLayoutHeight) * 
				System.Math.Min(System.Math.Abs(dPixelWidth/dLayoutWidth)*_fAspectRatio,System.Math.Abs(dPixelHeight/dLayoutHeight));
			
			_xOffset *= _xFactor;
			_yOffset *= _yFactor;

			_xOffset += 0.5f * ((float)pixelRect.Left + (float)pixelRect.Right);
			_yOffset += 0.5f * ((float)pixelRect.Top + (float)pixelRect.Bottom);
		}

		/// <summary>
		/// Same computation again, but the factors and offsets come from the float rectangle
		/// itself, so fractional bounds count exactly. LayoutSize is rounded to whole units, and
		/// LayoutRectangle holds the RECTANGLE built from rSource.
		/// </summary>
		public void Init(RectF rSource, RECTANGLE rDest, float AspectRatio)
		{
			_rcPixel = rDest;
			_szLayout = new Size((int)System.Math.Round(rSource.Right-rSource.Left), (int)System.Math.Round(rSource.Top-rSource.Bottom));
			_fAspectRatio = AspectRatio;

			_rcClip = rDest;
			_rcClipScreen = rDest;

			_rcLayout = new RECTANGLE(rSource);

			RectF layoutRect = rSource;
			RECTANGLE pixelRect = _rcPixel;

			_xOffset = (float)(-0.5f * (layoutRect.Left + layoutRect.Right));
			_yOffset = (float)(-0.5f * (layoutRect.Top + layoutRect.Bottom));

			float dLayoutWidth = (float)layoutRect.Right - (float)layoutRect.Left;
			float dLayoutHeight = (float)layoutRect.Top - (float)layoutRect.Bottom;
			float dPixelWidth = (float)pixelRect.Right - (float)pixelRect.Left;
			float dPixelHeight = (float)pixelRect.Top - (float)pixelRect.Bottom;

			_xFactor = System.Math.Sign(dPixelWidth / dLayoutWidth) *
				System.Math.Min(System.Math.Abs(dPixelWidth / dLayoutWidth), System.Math.Abs(dPixelHeight / dLayoutHeight) / _fAspectRatio);
			_yFactor = System.Math.Sign(dPixelHeight / dLayoutHeight) *
				System.Math.Min(System.Math.Abs(dPixelWidth / dLayoutWidth) * _fAspectRatio, System.Math.Abs(dPixelHeight / dLayoutHeight));

			_xOffset *= _xFactor;
			_yOffset *= _yFactor;

			_xOffset += 0.5f * ((float)pixelRect.Left + (float)pixelRect.Right);
			_yOffset += 0.5f * ((float)pixelRect.Top + (float)pixelRect.Bottom);
		}

		/// <summary>
		/// Forward transform without rounding or clamping; ToPixel(PointF) computes the same
		/// values.
		/// </summary>
		public PointF ToViewport(PointF p)
		{
			return new PointF(p.X*_xFactor+_xOffset,p.Y*_yFactor+_yOffset);
		}
		/// <summary>
		/// Inverse transform; with a zero factor, as before Init, the division gives an infinite or
		/// NaN coordinate.
		/// </summary>
		public PointF ToSource(PointF p)
		{
			return new PointF((p.X-_xOffset)/_xFactor,(p.Y-_yOffset)/_yFactor);
		}
		/// <summary>
		/// Returns a new array and leaves p untouched; an empty input gives an empty result, and
		/// the ToSource array overload works the same way.
		/// </summary>
		public PointF[] ToViewport(PointF[] p)
		{
			PointF[] RetVal = new PointF[p.Length];
			for(int i=0;i<p.Length;i++)
			{
				RetVal[i] = ToViewport(p[i]);
			}
			return RetVal;
		}
		public PointF[] ToSource(PointF[] p)
		{
			PointF[] RetVal = new PointF[p.Length];
			for(int i=0;i<p.Length;i++)
			{
				RetVal[i] = ToSource(p[i]);
			}
			return RetVal;
		}
		/// <summary>
		/// Transforms mp in place. Polygon points are overwritten in the arrays obtained from
		/// GetPolygon(i).Points, while ellipses and rounded rectangles are written back through
		/// their setters.
		/// </summary>
		public void ToViewport(MultiPolygonF mp)
		{
			for(int i=0;i<mp.PolygonCount;i++)
			{
				PointF[] p = mp.GetPolygon(i).Points;
				for(int j=0;j<p.Length;j++)
				{
					p[j] = ToViewport(p[j]);
				}
			}
			for(int i=0;i<mp.EllipseCount;i++)
			{
				RectF r = ToViewport(mp.GetEllipse(i));
				mp.SetEllipse(i,r);
			}
			for(int i=0;i<mp.RoundRectCount;i++)
			{
				RoundRectDescriptionF rrd = mp.GetRoundRect(i);
				// The rounding factor is taken from the rectangle before it is mapped, then turned
				// back into a radius for the mapped rectangle, so the radius follows the change in
				// size. Reading it after Rectangle is reassigned would measure the mapped
				// rectangle twice.
				float f = Tools.CalcRoundingFactor(rrd.Rectangle,rrd.RoundRadius);
				rrd.Rectangle = ToViewport(rrd.Rectangle);
				rrd.RoundRadius = Tools.CalcRoundingRadius(rrd.Rectangle,f);
				mp.SetRoundRect(i,rrd);
			}
		}
		/// <summary>
		/// Inverse of ToViewport(MultiPolygonF), with the same in-place writes and the same order
		/// of steps for rounded rectangles.
		/// </summary>
		public void ToSource(MultiPolygonF mp)
		{
			for(int i=0;i<mp.PolygonCount;i++)
			{
				PointF[] p = mp.GetPolygon(i).Points;
				for(int j=0;j<p.Length;j++)
				{
					p[j] = ToSource(p[j]);
				}
			}
			for(int i=0;i<mp.EllipseCount;i++)
			{
				RectF r = ToSource(mp.GetEllipse(i));
				mp.SetEllipse(i,r);
			}
			for(int i=0;i<mp.RoundRectCount;i++)
			{
				RoundRectDescriptionF rrd = mp.GetRoundRect(i);
				float f = Tools.CalcRoundingFactor(rrd.Rectangle,rrd.RoundRadius);
				rrd.Rectangle = ToSource(rrd.Rectangle);
				rrd.RoundRadius = Tools.CalcRoundingRadius(rrd.Rectangle,f);
				mp.SetRoundRect(i,rrd);
			}
		}
		public RectF ToViewport(RectF r)
		{
			// Maps all four corners from Tools.RectangleToPolygon and lets Tools.CalcBoxP form the
			// result from them, rather than mapping the edges one by one. ToSource uses
			// Tools.CalcBoxL for the layout side instead.
			PointF[] poly = Tools.RectangleToPolygon(r);
			poly = ToViewport(poly);
			return Tools.CalcBoxP(poly);
		}
		public RectF ToSource(RectF r)
		{
			PointF[] poly = Tools.RectangleToPolygon(r);
			poly = ToSource(poly);
			return Tools.CalcBoxL(poly);
		}
		public PointF[] GetViewportEllipsePolygon(RectF rEllipse)
		{
			// The ellipse box is mapped first and the arc is computed in viewport space, so the
			// returned points lie on the mapped ellipse; the PointD results are narrowed to
			// PointF.
			rEllipse = ToViewport(rEllipse);
			PointD[] RetVal = Tools.CalcEllipseArc(rEllipse,0,360,361);
			PointF[] ret = new PointF[RetVal.Length];
			for (int i = 0; i < RetVal.Length; i++)
			{
				ret[i] = RetVal[i].ToPointF();
			}
			return ret;
		}
		public PointF[] GetViewportRoundRectPolygon(RectF rRoundRect,float roundRadius)
		{
			// The radius is kept as a fraction of the width across the mapping. Example: radius 5
			// on width 50 gives 0.1, and a mapped width of 100 gives radius 10. Unlike the
			// MultiPolygonF path, only the width is used here, and a zero width makes the ratio
			// infinite or NaN.
			float ratio = roundRadius / rRoundRect.AbsWidth;
			rRoundRect = ToViewport(rRoundRect);
			roundRadius = ratio * rRoundRect.AbsWidth;

			PointD[] RetVal = Tools.CalcRoundRectPolygon(rRoundRect,roundRadius,false);
			PointF[] ret = new PointF[RetVal.Length];
			for (int i = 0; i < RetVal.Length; i++)
			{
				ret[i] = RetVal[i].ToPointF();
			}
			return ret;
		}

		/// <summary>
		/// Größe des Layoutausschnitts
		/// </summary>
		public Size LayoutSize
		{
			get {return _szLayout;}
		}

		/// <summary>
		/// Layout-Aulsschnitt abzüglich Offset (also RECTANGLE mit Width x Height)
		/// </summary>
		public RECTANGLE LayoutRectangle
		{
			get {return _rcLayout;}
		}		

		/// <summary>
		/// gibt die Auflösung der Pixel an
		/// </summary>
		public RECTANGLE PixelRectangle
		{
			get {return _rcPixel;}
		}

		/// <summary>
		/// Rechnet eine Punktkoordinate im Layout in eine Pixelkoordinate um
		/// </summary>
		/// <param name="p">Koordinate im Layout</param>
		/// <returns>Pixelkoordinate</returns>
		public Point ToPixel(Point p)
		{
			int x;
			// Values beyond the int range are clamped rather than cast. For example, a point
			// mapped to 3e9 becomes Int32.MaxValue and one at −3e9 becomes Int32.MinValue.
			if (p.X * _xFactor + _xOffset > 2147483648.0f)
			{
				x = Int32.MaxValue;
			}
			else if (p.X * _xFactor + _xOffset < -2147483648.0f)
			{
				x = Int32.MinValue;
			}
			else
			{
				// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4; every
				// integer result in this class is rounded the same way.
				x = (int)System.Math.Round(p.X * _xFactor + _xOffset);
			}
			int y;
			if (p.Y * _yFactor + _yOffset > 2147483648.0f)
			{
				y = Int32.MaxValue;
			}
			else if (p.Y * _yFactor + _yOffset < -2147483648.0f)
			{
				y = Int32.MinValue;
			}
			else
			{
				y = (int)System.Math.Round(p.Y * _yFactor + _yOffset);
			}

			return new Point(x,y);
		}

		/// <summary>
		/// Rechnet eine Punktkoordinate im Layout in eine Pixelkoordinate um
		/// </summary>
		/// <param name="p">Koordinate im Layout</param>
		/// <returns>Pixelkoordinate</returns>
		public PointF ToPixel(PointF p)
		{
			// Float counterpart with no clamping or rounding.
			return new PointF(p.X * _xFactor + _xOffset,p.Y * _yFactor + _yOffset);
		}

		/// <summary>
		/// Rechnet eine Pixelkoordinate in eine Punktkoordinate im Layout um
		/// </summary>
		/// <param name="p">Pixelkoordinate</param>
		/// <returns>Punktkoordinate im Layout</returns>
		public Point ToLayout(Point p)
		{
			// Inverse mapping rounded to whole layout units, without the clamping that
			// ToPixel(Point) applies.
			return new Point((int)System.Math.Round((p.X-_xOffset)/_xFactor),(int)System.Math.Round((p.Y-_yOffset)/_yFactor));
		}

		/// <summary>
		/// Rechnet eine Pixelkoordinate in eine Punktkoordinate im Layout um
		/// </summary>
		/// <param name="p">Pixelkoordinate</param>
		/// <returns>Punktkoordinate im Layout</returns>
		public PointF ToLayout(PointF p)
		{
			return new PointF((float)((p.X-_xOffset)/_xFactor),(float)((p.Y-_yOffset)/_yFactor));
		}

		/// <summary>
		/// Rechnet eine Array von Punktkoordinaten im Layout in eine Array von Pixelkoordinaten um
		/// </summary>
		/// <param name="points">Punktkoordinaten im Layout</param>
		/// <returns>Pixelkoordinaten</returns>
		public Point[] ToPixel(Point[] points)
		{
			Point[] RetVal = new Point[points.Length];
			for(int i=0;i<RetVal.Length;i++)
			{
				RetVal[i] = ToPixel(points[i]);
			}
			return RetVal;
		}

		/// <summary>
		/// Rechnet eine Array von Punktkoordinaten im Layout in eine Array von Pixelkoordinaten um
		/// </summary>
		/// <param name="points">Punktkoordinaten im Layout</param>
		/// <returns>Pixelkoordinaten</returns>
		public PointF[] ToPixel(PointF[] points)
		{
			PointF[] RetVal = new PointF[points.Length];
			for(int i=0;i<RetVal.Length;i++)
			{
				RetVal[i] = ToPixel(points[i]);
			}
			return RetVal;
		}

		/// <summary>
		/// Rechnet eine Array von Pixelkoordinaten in eine Array von Punktkoordinaten im Layout um
		/// </summary>
		/// <param name="points">Pixelkoordinaten</param>
		/// <returns>Punktkoordinaten im Layout</returns>
		public Point[] ToLayout(Point[] points)
		{
			Point[] RetVal = new Point[points.Length];
			for(int i=0;i<RetVal.Length;i++)
			{
				RetVal[i] = ToLayout(points[i]);
			}
			return RetVal;
		}

		/// <summary>
		/// Rechnet eine Rechtecksfläche im Layout in eine Rechtecksfläche in Pixelkoordinaten um
		/// </summary>
		/// <param name="r">die Fläche im Layout</param>
		/// <returns>die Fläche im Fenster</returns>
		public RECTANGLE ToPixel(RECTANGLE r)
		{
			// Goes through RectF and ToViewport, so the corners are mapped and boxed there; each
			// edge is then rounded on its own.
			RectF rRet = new RectF(r.Left,r.Top,r.Right,r.Bottom);
			rRet = ToViewport(rRet);
			return new RECTANGLE((int)System.Math.Round(rRet.Left),(int)System.Math.Round(rRet.Top),(int)System.Math.Round(rRet.Right),(int)System.Math.Round(rRet.Bottom));
		}

		/// <summary>
		/// Rechnet eine Rechtecksfläche in Pixelkoordinaten in eine Rechtecksfläche im Layout um
		/// </summary>
		/// <param name="r">die Fläche im Fenster</param>
		/// <returns>die Fläche im Layout</returns>
		public RECTANGLE ToLayout(RECTANGLE r)
		{
			RectF rRet = new RectF(r.Left,r.Top,r.Right,r.Bottom);
			rRet = ToSource(rRet);
			return new RECTANGLE((int)System.Math.Round(rRet.Left),(int)System.Math.Round(rRet.Top),(int)System.Math.Round(rRet.Right),(int)System.Math.Round(rRet.Bottom));
		}

		/// <summary>
		/// Rechnet ein Feld von Rechtecksflächen im Layout in deren Zeichenflächen in Pixelkoordinaten um
		/// </summary>
		/// <param name="rects">Rechtecke im Layout</param>
		/// <returns>Zeichenflächen im Fenster</returns>
		public RECTANGLE[] ToPixel(RECTANGLE[] rects)
		{
			RECTANGLE[] RetVal = new RECTANGLE[rects.Length];
			for(int i=0;i<rects.Length;i++)
			{
				RetVal[i] = ToPixel(rects[i]);
			}
			return RetVal;
		}

		/// <summary>
		/// Rechnet ein Feld von Rechtecksflächen in Pixelkoordinaten in deren Rechtsflächen im Layout um
		/// </summary>
		/// <param name="rects">Zeichenflächen im Fenster</param>
		/// <returns>Rechtsflächen im Layout</returns>
		public RECTANGLE[] ToLayout(RECTANGLE[] rects)
		{
			RECTANGLE[] RetVal = new RECTANGLE[rects.Length];
			for(int i=0;i<rects.Length;i++)
			{
				RetVal[i] = ToLayout(rects[i]);
			}
			return RetVal;			
		}

		/// <summary>
		/// Rechnet eine Rechtecksfläche im Layout in eine Rechtecksfläche in Pixelkoordinaten um
		/// </summary>
		/// <param name="r">die Fläche im Layout</param>
		/// <returns>die Fläche im Fenster</returns>
		public Rectangle ToPixel(Rectangle r)
		{
			// The Rectangle's Left, Top, Right and Bottom become RectF edges, and the result's
			// height is Bottom − Top of the mapped box.
			RectF rRet =new RectF(r.Left,r.Top,r.Right,r.Bottom);
			rRet = ToViewport(rRet);
			return new Rectangle((int)System.Math.Round(rRet.Left),(int)System.Math.Round(rRet.Top),(int)System.Math.Round(rRet.Right-rRet.Left),(int)System.Math.Round(rRet.Bottom-rRet.Top));
		}

		/// <summary>
		/// Rechnet eine Rechtecksfläche in Pixelkoordinaten in eine Rechtecksfläche im Layout um
		/// </summary>
		/// <param name="r">die Fläche im Fenster</param>
		/// <returns>die Fläche im Layout</returns>
		public Rectangle ToLayout(Rectangle r)
		{
			RectF rRet = new RectF(r.Left,r.Top,r.Right,r.Bottom);
			rRet = ToSource(rRet);
			// Height is taken as Top − Bottom here, the reverse of ToPixel(Rectangle).
			return new Rectangle((int)System.Math.Round(rRet.Left),(int)System.Math.Round(rRet.Top),(int)System.Math.Round(rRet.Right-rRet.Left),(int)System.Math.Round(rRet.Top-rRet.Bottom));
		}

		/// <summary>
		/// Works on a MultiPolygonF built from mp, maps that to layout space, then rounds the
		/// results back into mp. The loops rely on polyF having the same polygons, points, ellipses
		/// and rounded rectangles in the same order as mp.
		/// </summary>
		public void ToLayout(MultiPolygon mp)
		{
			MultiPolygonF polyF = new MultiPolygonF(mp);
			ToSource(polyF);
			for(int i=0;i<mp.PolygonCount;i++)
			{
				Point[] pts = mp.GetPolygon(i).Points;
				PointF[] ptsF = polyF.GetPolygon(i).Points;
				for(int j=0;j<pts.Length;j++)
				{
					pts[j].X = (int)System.Math.Round(ptsF[j].X);
					pts[j].Y = (int)System.Math.Round(ptsF[j].Y);
				}
			}
			for(int i=0;i<mp.EllipseCount;i++)
			{
				RECTANGLE r = new RECTANGLE(polyF.GetEllipse(i));
				mp.SetEllipse(i,r);
			}
			for(int i=0;i<mp.RoundRectCount;i++)
			{
				RoundRectDescription rrd = new RoundRectDescription(polyF.GetRoundRect(i));
				mp.SetRoundRect(i,rrd);
			}
		}

		/// <summary>
		/// Pixel counterpart of ToLayout(MultiPolygon) with the same rounding; unlike
		/// ToPixel(Point), nothing is clamped to the int range.
		/// </summary>
		public void ToPixel(MultiPolygon mp)
		{
			MultiPolygonF polyF = new MultiPolygonF(mp);
			ToViewport(polyF);
			for(int i=0;i<mp.PolygonCount;i++)
			{
				Point[] pts = mp.GetPolygon(i).Points;
				PointF[] ptsF = polyF.GetPolygon(i).Points;
				for(int j=0;j<pts.Length;j++)
				{
					pts[j].X = (int)System.Math.Round(ptsF[j].X);
					pts[j].Y = (int)System.Math.Round(ptsF[j].Y);
				}
			}
			for(int i=0;i<mp.EllipseCount;i++)
			{
				RECTANGLE r = new RECTANGLE(polyF.GetEllipse(i));
				mp.SetEllipse(i,r);
			}
			for(int i=0;i<mp.RoundRectCount;i++)
			{
				RoundRectDescription rrd = new RoundRectDescription(polyF.GetRoundRect(i));
				mp.SetRoundRect(i,rrd);
			}
		}


		
		/// <summary>
		/// Rechnet einen Vektor im Pixelkoordinatensystem in einen Vektor im Layoutkoordinatensystem um
		/// </summary>
		/// <param name="v">Vektor im Pixelkoordinatensystem</param>
		/// <returns>Vektor im Layout (mm)</returns>
		public Vector ToLayout(Vector v)
		{
			// Maps the origin and the vector's tip as points and subtracts them, so the offset
			// cancels and only the factor remains. Each endpoint is rounded first, so the result
			// can be one unit off v divided by the factor. Example: with xFactor 2 and xOffset 0,
			// pixel vector (10,0) gives layout x 5.
			Point dummy = new Point(0,0);
			Point dummy2 = new Point(v.x,v.y);
			
			dummy = ToLayout(dummy);
			dummy2 = ToLayout(dummy2);

			return new Vector(dummy2.X-dummy.X,dummy2.Y-dummy.Y);
		}

		/// <summary>
		/// Rechnet einen Vektor im Layoutkoordinatensystem in einen Vektor im Pixelkoordinatensystem um
		/// </summary>
		/// <param name="v">Vektor im Layout (mm)</param>
		/// <returns>Vektor im Pixelkoordinatensystem</returns>
		public Vector ToPixel(Vector v)
		{
			// Layout-to-pixel counterpart; it goes through ToPixel(Point), so tips outside the int
			// range are clamped.
			Point dummy = new Point(0,0);
			Point dummy2 = new Point(v.x,v.y);
			
			dummy = ToPixel(dummy);
			dummy2 = ToPixel(dummy2);

			return new Vector(dummy2.X-dummy.X,dummy2.Y-dummy.Y);
		}

		public Point FromLayoutToClipBoxPixel(Point p)
		{
			// Gives the pixel position relative to the clip box's top-left corner. With ClipBox
			// Left 100 and Top 50, pixel (130,70) becomes (30,20). Right after Init, the clip box
			// equals the pixel rectangle.
			Point RetVal = ToPixel(p);
			RetVal.X -= _rcClip.Left;
			RetVal.Y -= _rcClip.Top;
			return RetVal;
		}
		public Point[] FromLayoutToClipBoxPixel(Point[] points)
		{
			Point[] RetVal = new Point[points.Length];
			for(int i=0;i<points.Length;i++)
			{
				RetVal[i] = FromLayoutToClipBoxPixel(points[i]);
			}
			return RetVal;
		}
		public Point FromLayoutToClipBoxPixel(PointF pf)
		{
			// Rounds the viewport point before subtracting, and skips the int clamping of
			// ToPixel(Point).
			PointF pt = ToViewport(pf);
			return new Point((int)System.Math.Round(pt.X) - _rcClip.Left,(int)System.Math.Round(pt.Y)-_rcClip.Top);
		}
		/// <summary>
		/// Unrounded variant, used by the RectF and SizeF overloads.
		/// </summary>
		public PointF FromLayoutToClipBoxPixel_Float(PointF pf)
		{
			PointF pt = ToViewport(pf);
			return new PointF(pt.X - _rcClip.Left, pt.Y - _rcClip.Top);
		}
		public RECTANGLE FromLayoutToClipBoxPixel(RECTANGLE r)
		{
			// Maps the (Left, Top) and (Right, Bottom) corners separately and lets
			// Tools.PixelRectangleFromPoints form the result from them.
			Point p1 = new Point(r.Left,r.Top);
			Point p2 = new Point(r.Right,r.Bottom);
			p1 = FromLayoutToClipBoxPixel(p1);
			p2 = FromLayoutToClipBoxPixel(p2);
			return Tools.PixelRectangleFromPoints(p1,p2);
		}
		public RectF FromLayoutToClipBoxPixel(RectF r)
		{
			PointF p1 = new PointF(r.Left, r.Top);
			PointF p2 = new PointF(r.Right, r.Bottom);
			p1 = FromLayoutToClipBoxPixel_Float(p1);
			p2 = FromLayoutToClipBoxPixel_Float(p2);
			// Min and max make Left ≤ Right and Top ≤ Bottom even when a negative factor swaps the
			// corners.
			return new RectF(System.Math.Min(p1.X,p2.X),System.Math.Min(p1.Y,p2.Y),System.Math.Max(p1.X,p2.X),System.Math.Max(p1.Y,p2.Y));
		}
		public Size FromLayoutToClipBoxPixel(Size s)
		{
			Point p = new Point(0,0);
			// Treats s as a layout rectangle from (0,0) to (Width, −Height), hanging below a top
			// edge at 0, and reads the mapped extent as Right − Left by Bottom − Top. The offset
			// and clip origin cancel in those differences.
			RECTANGLE r = new RECTANGLE(p.X,p.Y,p.X+s.Width,p.Y-s.Height);
			r = FromLayoutToClipBoxPixel(r);
			return new Size(r.Right-r.Left,r.Bottom-r.Top);
		}
		public SizeF FromLayoutToClipBoxPixel(SizeF s)
		{
			// Example with xFactor 2 and yFactor −2: s = (10, 5) gives corners (0,0) and (10,−5),
			// which map 20 apart in x and 10 apart in y. The min/max box yields (20, 10) for
			// either sign of yFactor.
			RectF r = new RectF(0, 0, s.Width, -s.Height);
			r = FromLayoutToClipBoxPixel(r);
			return new SizeF(r.Right - r.Left, r.Bottom - r.Top);
		}
		public MultiPolygon FromLayoutToClipBoxPixel(MultiPolygon mp)
		{
			// Reads every element from mp and writes the converted values into the MultiPolygon
			// built from it, which is then returned. Polygon points go through the Point overload,
			// so they are rounded and clamped.
			MultiPolygon RetVal = new MultiPolygon(mp);
			for(int i=0;i<mp.PolygonCount;i++)
			{
				Point[] pts = mp.GetPolygon(i).Points;
				Point[] pt2 = RetVal.GetPolygon(i).Points;
				for(int j=0;j<pts.Length;j++)
				{
					pt2[j] = FromLayoutToClipBoxPixel(pts[j]);
				}
			}
			for(int i=0;i<mp.EllipseCount;i++)
			{
				RECTANGLE r = FromLayoutToClipBoxPixel(mp.GetEllipse(i));
				RetVal.SetEllipse(i,r);
			}
			for(int i=0;i<mp.RoundRectCount;i++)
			{
				RoundRectDescription rrd = mp.GetRoundRect(i);
				// As in ToViewport(MultiPolygonF), the rounding factor is taken before the
				// rectangle is replaced; the new radius is rounded to an int.
				float f = Tools.CalcRoundingFactor(new RectF(rrd.Rectangle),rrd.RoundRadius);
				rrd.Rectangle = FromLayoutToClipBoxPixel(rrd.Rectangle);
				rrd.RoundRadius = (int)System.Math.Round(Tools.CalcRoundingRadius(new RectF(rrd.Rectangle),f));
				RetVal.SetRoundRect(i,rrd);
			}
			return RetVal;
		}

		/// <summary>
		/// Ideal um von einem <seealso cref="Graphics"/>-Objekt zum nächsten Koordinaten umzurennen
		/// </summary>
		/// <param name="p">Fensterkoordinaten</param>
		/// <returns>Layoutkoordinaten</returns>
		public Point FromClipBoxPixelToLayout(Point p)
		{
			// Undoes FromLayoutToClipBoxPixel(Point) up to rounding by adding the clip origin back
			// before the inverse mapping. With ClipBox (100, 50), point (30,20) becomes pixel
			// (130,70) first.
			Point RetVal = new Point(p.X + _rcClip.Left, p.Y + _rcClip.Top);
			return ToLayout(RetVal);
		}

		/// <summary>
		/// Ideal um von einem <seealso cref="Graphics"/>-Objekt zum nächsten Koordinaten umzurennen
		/// </summary>
		/// <param name="p">Fensterkoordinaten</param>
		/// <returns>Layoutkoordinaten</returns>
		public PointF FromClipBoxPixelToLayout(PointF p)
		{
			PointF RetVal = new PointF(p.X + _rcClip.Left, p.Y + _rcClip.Top);
			return ToLayout(RetVal);
		}

		/// <summary>
		/// Ideal um von einem <seealso cref="Graphics"/>-Objekt zum nächsten Koordinaten umzurennen
		/// </summary>
		/// <param name="r">Fensterkoordinaten</param>
		/// <returns>Layoutkoordinaten</returns>
		public RECTANGLE FromClipBoxPixelToLayout(RECTANGLE r)
		{
			// Converts the corners separately, and Tools.LayoutRectangleFromPoints builds the
			// layout rectangle from them.
			Point p1 = new Point(r.Left,r.Top);
			Point p2 = new Point(r.Right,r.Bottom);
			p1 = FromClipBoxPixelToLayout(p1);
			p2 = FromClipBoxPixelToLayout(p2);
			return Tools.LayoutRectangleFromPoints(p1,p2);
		}

		/// <summary>
		/// Ideal um von einem <seealso cref="Graphics"/>-Objekt zum nächsten Koordinaten umzurennen
		/// </summary>
		/// <param name="s">Fensterkoordinaten</param>
		/// <returns>Layoutkoordinaten</returns>
		public Size FromClipBoxPixelToLayout(Size s)
		{
			Point p = new Point(0,0);
			// The pixel box runs from (0,0) to (Width, Height), and the layout height is read as
			// Top − Bottom, the mirror of FromLayoutToClipBoxPixel(Size).
			RECTANGLE r = new RECTANGLE(p.X,p.Y,p.X+s.Width,p.Y+s.Height);
			r = FromClipBoxPixelToLayout(r);
			return new Size(r.Right-r.Left,r.Top-r.Bottom);
		}

		/// <summary>
		/// Gibt an, welchen Bereich des Viewports man sehen will
		/// </summary>
		public RECTANGLE ClipBox
		{
			// Setting it shifts only the ClipBox results; factors and offsets stay as Init set
			// them. It takes part in Equals but not in GetHashCode.
			get {return _rcClip;}
			set {_rcClip = value;}
		}
		
		public RECTANGLE ScreenClipBox
		{
			get {return _rcClipScreen;}
			set {_rcClipScreen = value;}
		}

		public bool UseScreenClipBoxOrigin
		{
			get {return _UseScreenClipBoxOrigin;}
			set {_UseScreenClipBoxOrigin = value;}
		}

		public float AspectRatio
		{
			// Read-only; only Init, ReadFrom and Clone set the field.
			get {return _fAspectRatio;}
		}

		public double XLengthToLayout(double pixelLength)
		{
			// Length conversion on the x axis only: it scales without an offset and keeps the sign
			// of xFactor. With xFactor 2, 10 pixels are 5 layout units. After Init, the y factor's
			// magnitude is AspectRatio times this one.
			return pixelLength / _xFactor;
		}

		public double XLengthToPixel(double layoutLength)
		{
			return layoutLength * _xFactor;
		}

		#endregion

		#region Public static methods

		public void WriteTo(System.IO.BinaryWriter bw)
		{
			// Writes the rectangles and size, then the flag, the aspect ratio and the computed
			// factors and offsets, so ReadFrom restores the mapping without Init. ReadFrom must
			// read the same fields in exactly this order, so a field added here must be added
			// there at the same place.
			bw.Write(_rcPixel.Left);
			bw.Write(_rcPixel.Top);
			bw.Write(_rcPixel.Right);
			bw.Write(_rcPixel.Bottom);
			bw.Write(_rcLayout.Left);
			bw.Write(_rcLayout.Top);
			bw.Write(_rcLayout.Right);
			bw.Write(_rcLayout.Bottom);
			bw.Write(_szLayout.Width);
			bw.Write(_szLayout.Height);
			bw.Write(_rcClip.Left);
			bw.Write(_rcClip.Top);
			bw.Write(_rcClip.Right);
			bw.Write(_rcClip.Bottom);
			bw.Write(_rcClipScreen.Left);
			bw.Write(_rcClipScreen.Top);
			bw.Write(_rcClipScreen.Right);
			bw.Write(_rcClipScreen.Bottom);
			bw.Write(_UseScreenClipBoxOrigin);
			bw.Write(_fAspectRatio);
			bw.Write(_xFactor);
			bw.Write(_yFactor);
			bw.Write(_xOffset);
			bw.Write(_yOffset);
		}

		public static LayoutDisplayContext ReadFrom(System.IO.BinaryReader br)
		{
			// Reads in WriteTo's order: Int32 for every rectangle and size field, one Boolean,
			// then five Singles. A stream that ends early makes the reader throw
			// EndOfStreamException.
			LayoutDisplayContext Ret = new LayoutDisplayContext();
			Ret._rcPixel.Left = br.ReadInt32();
			Ret._rcPixel.Top = br.ReadInt32();
			Ret._rcPixel.Right = br.ReadInt32();
			Ret._rcPixel.Bottom = br.ReadInt32();
			Ret._rcLayout.Left = br.ReadInt32();
			Ret._rcLayout.Top = br.ReadInt32();
			Ret._rcLayout.Right = br.ReadInt32();
			Ret._rcLayout.Bottom = br.ReadInt32();
			Ret._szLayout.Width = br.ReadInt32();
			Ret._szLayout.Height = br.ReadInt32();
			Ret._rcClip.Left = br.ReadInt32();
			Ret._rcClip.Top = br.ReadInt32();
			Ret._rcClip.Right = br.ReadInt32();
			Ret._rcClip.Bottom = br.ReadInt32();
			Ret._rcClipScreen.Left = br.ReadInt32();
			Ret._rcClipScreen.Top = br.ReadInt32();
			Ret._rcClipScreen.Right = br.ReadInt32();
			Ret._rcClipScreen.Bottom = br.ReadInt32();
			Ret._UseScreenClipBoxOrigin = br.ReadBoolean();
			Ret._fAspectRatio = br.ReadSingle();
			Ret._xFactor = br.ReadSingle();
			Ret._yFactor = br.ReadSingle();
			Ret._xOffset = br.ReadSingle();
			Ret._yOffset = br.ReadSingle();
			return Ret;

		}

		public override bool Equals(Object obj)
		{
			// A null or any object that is not a LayoutDisplayContext gives false before the typed
			// overload is reached.
			if (!(obj is LayoutDisplayContext))
			{
				return false;
			}
			else
			{
				return Equals((LayoutDisplayContext)obj);
			}
		}

		public bool Equals(LayoutDisplayContext ldc)
		{
			// Compares every field, with exact == on the floats; ldc must not be null.
			return this._xFactor == ldc._xFactor 
				&& this._yFactor == ldc._yFactor 
				&& this._xOffset == ldc._xOffset 
				&& this._yOffset == ldc._yOffset 
				&& this._rcClip.Equals(ldc._rcClip)
				&& this._rcClipScreen.Equals(ldc._rcClipScreen)
				&& this._rcLayout.Equals(ldc._rcLayout)
				&& this._rcPixel.Equals(ldc._rcPixel)
				&& this._szLayout.Equals(ldc._szLayout)
				&& this._UseScreenClipBoxOrigin == ldc._UseScreenClipBoxOrigin
				&& this._fAspectRatio == ldc._fAspectRatio;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Hashes only the factors, offsets, layout size, flag and aspect ratio. Equals
				// compares all of these, so equal contexts hash alike. Changing ClipBox or
				// ScreenClipBox alters equality but not the hash, and unchecked lets the
				// multiplications wrap.
				int hash = _xFactor.GetHashCode();
				hash = hash * 31 + _yFactor.GetHashCode();
				hash = hash * 31 + _xOffset.GetHashCode();
				hash = hash * 31 + _yOffset.GetHashCode();
				hash = hash * 31 + _szLayout.GetHashCode();
				hash = hash * 31 + _UseScreenClipBoxOrigin.GetHashCode();
				hash = hash * 31 + _fAspectRatio.GetHashCode();
				return hash;
			}
		}

		#endregion

		#region Implementation of ICloneable

		public object Clone()
		{
			// Assigns all eleven fields, including the computed factors and offsets, so the clone
			// maps exactly like this instance without calling Init.
			return new LayoutDisplayContext()
			{
				_fAspectRatio = this._fAspectRatio,
				_rcClip = this._rcClip,
				_rcClipScreen = this._rcClipScreen,
				_rcLayout = this._rcLayout,
				_rcPixel = this._rcPixel,
				_szLayout = this._szLayout,
				_UseScreenClipBoxOrigin = this._UseScreenClipBoxOrigin,
				_xFactor = this._xFactor,
				_xOffset = this._xOffset,
				_yFactor = this._yFactor,
				_yOffset = this._yOffset
			};
		}
		#endregion
	}
}
