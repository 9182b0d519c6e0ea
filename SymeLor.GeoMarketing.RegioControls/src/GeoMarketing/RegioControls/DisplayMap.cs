/*
 * Converts points, point arrays, rectangles and multipolygons between source coordinates and
 * viewport pixels for one map. Going to the viewport, the map's Transformation is applied forward
 * first and the display context maps the result. Going back, the display context runs first and
 * the transformation is applied backward, so each ToSource undoes its ToViewport twin. The
 * transformation is read fresh from the map on every call, so whatever it currently holds is used.
 */
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;

namespace SymeLor.GeoMarketing.RegioControls
{
	/// <summary>
	/// Maps between source and viewport coordinates belonging to a map instance.
	/// </summary>
	public class DisplayMap : ICoordinateMapper
	{

		#region Fields
		/// <summary>
		/// Supplies the source-side Transformation through InternalMap; only read, never replaced,
		/// after construction.
		/// </summary>
		private Map _Map;
		/// <summary>
		/// Owns the zoom and pan step between transformed coordinates and viewport pixels.
		/// </summary>
		private LayoutDisplayContext _DisplayContext;

		#endregion


		#region Construction / Initialization / Cleanup

		/// <summary>
		/// Initializes an DisplayMap instance with the specified map.
		/// </summary>
		/// <param name="map">The target map</param>
        /// <param name="ldc">The display context</param>
		internal DisplayMap(Map map, LayoutDisplayContext ldc)
		{
			_Map = map;
            _DisplayContext = ldc;
		}

        #endregion

        #region Transformation functions

		#region 1. source->viewport (ToViewport)
		public PointF ToViewport(PointF p)
		{
			Transformation trf = _Map.InternalMap.Transformation;
			
			PointF p1 = trf.ApplyForward(p);

			return _DisplayContext.ToViewport(p1);
		}
		#endregion

		#region 2. viewport->source (inverse to 1.)
		public PointF ToSource(PointF p)
        {
			Transformation trf = _Map.InternalMap.Transformation;

			// The order is reversed from ToViewport: the viewport step is removed before the map
			// transformation is inverted.
			PointF p1 = _DisplayContext.ToSource(p);

			return trf.ApplyBackward(p1);
		}
		#endregion

		#region 3. source->viewport
		public PointF[] ToViewport(PointF[] p)
		{
			Transformation trf = _Map.InternalMap.Transformation;

			PointF[] p1 = new PointF[p.Length];
			for (int i=0; i<p.Length; i++)
				p1[i] = trf.ApplyForward(p[i]);

			return _DisplayContext.ToViewport(p1);
        }
		#endregion

		#region 4. viewport->source
		public PointF[] ToSource(PointF[] p)
        {
			Transformation trf = _Map.InternalMap.Transformation;

			PointF[] p1 = _DisplayContext.ToSource(p);
			
			for (int i=0; i<p.Length; i++)
				p1[i] = trf.ApplyBackward(p1[i]);

			return p1;
		}
		#endregion

		#region 5. source->viewport
		public RectF ToViewport(RectF r)
		{
			// Rectangles are not mapped by their two corners alone: the outline is turned into a
			// polygon, each vertex is mapped, and a bounding box is taken, so a rotating or
			// skewing mapping still yields a box enclosing the whole shape.
			PointF[] p = Tools.RectangleToPolygon(r);
			p = ToViewport(p);
			return Tools.CalcBoxP(p);
		}
		#endregion

		#region 6. viewport->source
		public RectF ToSource(RectF r)
		{
			PointF[] p = Tools.RectangleToPolygon(r);
			p = ToSource(p);
			return Tools.CalcBoxL(p);
		}
		#endregion

		#region 7. source->viewport
		/// <summary>
		/// Rewrites the multipolygon in place. Polygon vertices are mapped one by one, while
		/// ellipses and round rectangles are mapped through their bounding rectangles only.
		/// </summary>
		public void ToViewport(MultiPolygonF mp)
		{
			Transformation trf = _Map.InternalMap.Transformation;

			for (int i=0; i<mp.PolygonCount; i++)
			{
				PointF[] p = mp.GetPolygon(i).Points;
				for (int j=0; j<p.Length; j++)
				{
					p[j] = trf.ApplyForward(p[j]);
					p[j] = _DisplayContext.ToViewport(p[j]);
				}
			}

			for (int i=0; i<mp.EllipseCount; i++)
			{
				RectF r = mp.GetEllipse(i);

				r = trf.ApplyForward(r,true);
				r = _DisplayContext.ToViewport(r);
				
				mp.SetEllipse(i,r);
			}

            for (int i = 0; i < mp.RoundRectCount; i++)
            {
				RoundRectDescriptionF d = mp.GetRoundRect(i);

				// The corner radius is first expressed relative to the untransformed rectangle and
				// then rebuilt for the mapped one, so the rounding keeps its proportion when the
				// size changes under zoom.
				float relativeRadius = Tools.CalcRoundingFactor(d.Rectangle, d.RoundRadius);

				d.Rectangle = trf.ApplyForward(d.Rectangle,true);	
				d.Rectangle = _DisplayContext.ToViewport(d.Rectangle);	
                d.RoundRadius = Tools.CalcRoundingRadius(d.Rectangle, relativeRadius);

                mp.SetRoundRect(i, d);
            }

		}
		#endregion

		#region 8. viewport->source
		public void ToSource(MultiPolygonF mp)
		{
			Transformation trf = _Map.InternalMap.Transformation;

			for (int i=0; i<mp.PolygonCount; i++)
			{
				PointF[] p = mp.GetPolygon(i).Points;

				// Same three passes as ToViewport, but each shape leaves the viewport space first
				// and only then has the transformation inverted.
				p = _DisplayContext.ToSource(p);

				for (int j=0; j<p.Length; j++)
					p[j] = trf.ApplyBackward(p[j]);
			}

			for (int i=0; i<mp.EllipseCount; i++)
			{
				RectF r = mp.GetEllipse(i);

				r = _DisplayContext.ToSource(r);
				r = trf.ApplyBackward(r,true);
				
				mp.SetEllipse(i,r);
			}

            for (int i = 0; i < mp.RoundRectCount; i++)
            {
				RoundRectDescriptionF d = mp.GetRoundRect(i);

				float relativeRadius = Tools.CalcRoundingFactor(d.Rectangle, d.RoundRadius);

				d.Rectangle = _DisplayContext.ToSource(d.Rectangle);	
				d.Rectangle = trf.ApplyBackward(d.Rectangle,true);	
                d.RoundRadius = Tools.CalcRoundingRadius(d.Rectangle, relativeRadius);

                mp.SetRoundRect(i, d);
            }
		}
		#endregion

		#region 9.
		public PointF[] GetViewportEllipsePolygon(RectF rEllipse)
		{
			// Unlike the ellipse pass in ToViewport(MultiPolygonF), which maps only the bounding
			// rectangle, the ellipse is sampled into points in source space and every sample is
			// transformed. The returned polygon therefore follows the transformation point by
			// point.
			PointD[] pels = Tools.CalcEllipseArc(rEllipse,0f,360f,361);

			Transformation trf = _Map.InternalMap.Transformation;

			PointF[] pvp = new PointF[pels.Length];
			for (int i=0; i<pels.Length; i++)
			{
				pvp[i] = trf.ApplyForward(pels[i]).ToPointF();
				pvp[i] = _DisplayContext.ToViewport(pvp[i]);
			}

			return pvp;
		}
		#endregion

		#region 10.
		public PointF[] GetViewportRoundRectPolygon(RectF rRoundRect, float roundRadius)
		{
            // Same approach as GetViewportEllipsePolygon: the outline is built in source space and
            // each vertex is mapped to the viewport.
            PointD[] pels = Tools.CalcRoundRectPolygon(rRoundRect, roundRadius, true);

			Transformation trf = _Map.InternalMap.Transformation;

			PointF[] pvp = new PointF[pels.Length];
			for (int i=0; i<pels.Length; i++)
			{
				pvp[i] = trf.ApplyForward(pels[i]).ToPointF();
				pvp[i] = _DisplayContext.ToViewport(pvp[i]);
			}

			return pvp;
		}
		#endregion

		#endregion
	}
}
