/*
 * Describes a rectangle with rounded corners as a polygon, built from the rectangle and a corner
 * radius that the backend rectangle keeps. There are two spaces: the stored integer radius for
 * layout coordinates, and a map radius read and written through the projection for object-layer
 * elements. The rounding factor is the radius as a share of half the shorter side, so 0 gives
 * sharp corners and 1 gives fully rounded ends, in both spaces.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    #region CLASS RoundRectangle

    public class RoundRectangleElement : LayoutElement
    {
        public override Point[] Points
        {
            get
            {
                if (!this.IsObjectLayerElement)
                {
                    // The radius is read fresh on each call, so the polygon follows any radius
                    // change at once. Its float vertices are truncated to integers.
                    int roundingRadius = (InternalLayoutElement as IRectangleElement).RoundRadius;
                    PointF[] points = ApiTools.GetRoundRectPolygon(Rectangle, roundingRadius);
                    Point[] ret = new Point[points.Length];
                    for (int i = 0; i < ret.Length; i++)
                    {
                        ret[i].X = (int)points[i].X;
                        ret[i].Y = (int)points[i].Y;
                    }
                    return ret;
                }
                else
                    return new Point[0];
            }
        }

        public override PointF[] GetProjectedPoints(Projection projection)
        {
            if (IsObjectLayerElement)
            {
                // Object-layer elements use the map-space radius from the backend, so the rounding
                // stays in proportion to the projected rectangle.
                float roundingRadius = (InternalLayoutElement as IRectangleElement).GetMapRoundRadius(projection.InternalProjection);
                PointF[] points = ApiTools.GetRoundRectPolygonF(GetProjectedRectangle(projection), roundingRadius);
                return points;
            }
            else
                return new PointF[0];
        }
        public int RoundRadius
        {
            get
            {
                return (InternalLayoutElement as IRectangleElement).RoundRadius;
            }
            set
            {
                (InternalLayoutElement as IRectangleElement).RoundRadius = value;
            }
        }

        /// <summary>
        /// Elements that are not on an object layer get 0 here, not their stored radius.
        /// </summary>
        public float GetProjectedRoundRadius(Projection projection)
        {
            if (IsObjectLayerElement)
                return (InternalLayoutElement as IRectangleElement).GetMapRoundRadius(projection.InternalProjection);
            else
                return 0;
        }

        public void SetProjectedRoundRadius(float radius, Projection projection)
        {
            if (IsObjectLayerElement)
                (InternalLayoutElement as IRectangleElement).SetMapRoundRadius(radius, projection.InternalProjection);
        }

        public float RoundingFactor
        {
            get
            {
                // Divides the radius by half the shorter side. For a 200 by 100 rectangle with
                // radius 25 that is 25 / 50 = 0.5. The division is in float, so a rectangle whose
                // shorter side is zero gives Infinity or NaN and does not throw.
                return (float)RoundRadius / (float)(Math.Min(Rectangle.AbsWidth, Rectangle.AbsHeight) / 2);
            }
            set
            {
                // Values outside 0..1 are ignored without a message. The new radius is truncated
                // to an integer, so 0.33 on a shorter side of 100 gives (int)16.5 = 16.
                if (value >= 0 && value <= 1.0f)
                {
                    RoundRadius = (int)((Math.Min(Rectangle.AbsWidth, Rectangle.AbsHeight) / 2) * value);
                }
            }
        }
        public float GetProjectedRoundingFactor(Projection projection)
        {
            RectF r = GetProjectedRectangle(projection);
            float radius = GetProjectedRoundRadius(projection);
            // The same ratio, taken in projected float space. For an element that is not on an
            // object layer the projected radius is 0, so the result is 0 whenever the projected
            // rectangle has a nonzero shorter side.
            return (float)radius / (float)(Math.Min(r.AbsWidth, r.AbsHeight) / 2.0f);
        }

        public void SetProjectedRoundingFactor(float factor, Projection projection)
        {
            RectF r = GetProjectedRectangle(projection);
            // Factors outside 0..1 leave the radius unchanged. Within that range the radius is set
            // in projected space, which only object-layer elements accept.
            if (factor >= 0 && factor <= 1.0f)
            {
                float rounding = (float)((Math.Min(r.AbsWidth, r.AbsHeight) / 2.0f) * factor);
                SetProjectedRoundRadius(rounding, projection);
            }
        }

        #region CONSTRUCTORS
        internal RoundRectangleElement(IRectangleElement ile, ProjectResource resource)
            :
            base(ile, resource)
        {
            InitType (RgLayoutElementType.RoundRectangle); 
        }
        #endregion
    }
    #endregion
}
