using System;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Represents the interface from a layout coordinate system 
    /// to a service-specific destination  coordinate system. Destination can be a 
    /// rectangle in a pixel coordinate system ( presenting metafile or screen output) or 
    /// a source coordinate system in a service specific coordinate system representing an artwork layout
    /// (for example the shapefile coordinate system)
    /// 
    /// Invariants between pixel coordinate system ( positive x to right positive y down - left top is origin = 0,0).
    /// and Layout coordinate system ( positive x to right, positive y up - left bottom is origin = 0,0)
    /// (1) For the layout to pixel direction the layout aspect ratio is sustained by enlarging the size of the 
    /// coresponding axis in the pixel rect. 
    /// 
    /// </summary>
    public class LayoutDisplayContext : ICoordinateMapper
    {

        /// <summary>
        /// Every public member forwards to this instance, so this class keeps no state of its own.
        /// Init and the clip box setters must be called on it before the transforms give meaningful
        /// results.
        /// </summary>
        private SymeLor.GeoMarketing.Shared.LayoutDisplayContext _InternalDisplayContext;

        /// <summary>
        /// Creates an empty LayoutDisplayContext
        /// </summary>
        public LayoutDisplayContext()
        {
            // A fresh instance is created per wrapper, so two wrappers never share clip box,
            // screen clip box or layout settings.
            _InternalDisplayContext = new SymeLor.GeoMarketing.Shared.LayoutDisplayContext();
        }


        /// <summary>
        /// Initializes the LayoutDisplayContext for a pixel device
        /// </summary>
        /// <param name="rcPixel">Rectangle in pixels defining the destination viewport for the layout in pixel coordinates.
        /// Positive x axis of the pixel rectangle is to right. Y axis is positive downwards.
        /// Left top corner of the rectangle corrdinate system is coordinate origin
        /// </param>
        /// <param name="szLayout">The size of the layout in layout coordinates</param>
        /// <param name="AspectRatio">Layout aspect ratio</param>
        public void Init(RECTANGLE rcPixel, System.Drawing.Size szLayout, float AspectRatio)
        {
            // Layout y grows upward and pixel y grows downward, so this mapping flips the vertical
            // axis. The aspect ratio is kept by enlarging the matching axis of the pixel
            // rectangle, so the used pixel area can differ from rcPixel.
            _InternalDisplayContext.Init(rcPixel, szLayout, AspectRatio);
        }

        /// <summary>
        /// Initialize the Layout display context to map between a both rectangle based coordinate systems.
        /// The source coordinate system must have the same apect ratio as the layout coordiate system.
        /// </summary>
        /// <param name="rSource">Rectangle based source corrdinate system</param>
        /// <param name="rDest">Rectangle based dest coordinate system</param>
        /// <param name="AspectRatio">Aspect ration of source and dest coordinates</param>
        public void Init(RECTANGLE rSource, RECTANGLE rDest, float AspectRatio)
        {
            // Both rectangles are treated as having the given aspect ratio. A source rectangle
            // with another ratio is not corrected here.
            _InternalDisplayContext.Init(rSource, rDest, AspectRatio);
        }

        /// <summary>
        /// Transforms a point from  Layout coordinates to the destination  coordinates (to a service specific layout representation)
        /// </summary>
        /// <param name="p">Point in layout coordinates</param>
        /// <returns>Point in destination coordinates</returns>
        public PointF ToViewport(PointF p)
        {
            // The ToViewport and ToSource pairs work against whatever destination the last Init
            // call set up, pixel or service coordinates.
            return _InternalDisplayContext.ToViewport(p);
        }


        /// <summary>
        /// Transforms a point from  destination coordinates (a service specific layout coordinates) to layout coordinates 
        /// </summary>
        /// <param name="p">Point in destination coordinates</param>
        /// <returns>Point in layout coordinates</returns>
        public PointF ToSource(PointF p)
        {
            return _InternalDisplayContext.ToSource(p);
        }


        /// <summary>
        /// Transforms and array of points from  Layout coordinates to the destination  coordinates (to a service specific layout representation)
        /// </summary>
        /// <param name="p">Array of points in layout coordinates</param>
        /// <returns>Array of points in destination coordinates</returns>
        public PointF[] ToViewport(PointF[] p)
        {
            return _InternalDisplayContext.ToViewport(p);
        }


        /// <summary>
        /// Transforms an array of points from  destination coordinates (a service specific layout coordinates) to layout coordinates 
        /// </summary>
        /// <param name="p">Array of points in destination coordinates</param>
        /// <returns>Array of points in layout coordinates</returns>
        public PointF[] ToSource(PointF[] p)
        {
            return _InternalDisplayContext.ToSource(p);
        }

        /// <summary>
        /// Transforms a multipolygon in layout coordinates to a multipolygon in destination coordiates
        /// </summary>
        /// <param name="mp">MultiPolygonF in layout coordinates</param>        
        public void ToViewport(MultiPolygonF mp)
        {
            // This returns nothing, so the multipolygon passed in is the one that holds the
            // result. Callers who still need the layout coordinates must copy it first.
            _InternalDisplayContext.ToViewport(mp);
        }


        /// <summary>
        /// Transforms a multipolygon in destination coordinates (e.g screen or raster coordinates for a specific service)
        /// to a multipolygon in layout coordinates 
        /// </summary>
        /// <param name="mp">MultiPolygon in destination coordinates</param>
        public void ToSource(MultiPolygonF mp)
        {
            // Like ToViewport on a multipolygon, the argument itself carries the result.
            _InternalDisplayContext.ToSource(mp);
        }

        /// <summary>
        /// Transforms a rectangle  from  layout coordinates to destination coordinates 
        /// </summary>
        /// <param name="r">Rectangle in layout coordinates</param>
        /// <returns>Rectangle in  destination coordinates</returns>
        public RectF ToViewport(RectF r)
        {
            return _InternalDisplayContext.ToViewport(r);
        }


        /// <summary>
        /// Transforms a rectangle in destiation coordinates (e.g screen or raster coordinates for a specific service)
        /// to a rect in layout coordinates
        /// </summary>
        /// <param name="r">Rectangle in destination coordinates</param>
        /// <returns>Rectangle in layout cooridinates</returns>
        public RectF ToSource(RectF r)
        {
            return _InternalDisplayContext.ToSource(r);
        }


        /// <summary>
        /// Retrieves point presenting a polygon inscribing the source (geographic) coordinates of an viewport (pixel)
        /// based ellipse.
        /// </summary>
        /// <param name="rEllipse">Ellipse in viewport (pixel)  cooridnates</param>
        /// <returns>Array of points presenting points in layout coordinates defining a polygon casting the ellipse.</returns>
        public PointF[] GetViewportEllipsePolygon(RectF rEllipse)
        {
            // The ellipse is given in viewport units and the polygon comes back in layout units. A
            // shape drawn on screen can therefore be stored in layout space.
            return _InternalDisplayContext.GetViewportEllipsePolygon(rEllipse);
        }


        /// <summary>
        /// Retrieves point presenting a polygon inscribing the source (geographic) coordinates of an viewport (pixel)
        /// based round rectangle.
        /// </summary>
        /// <param name="rRoundRect">Bounding box of round rect in viewport (pixel)  cooridnates</param>
        /// <param name="roundRadius">Round radius in viewport (pixel) coordinates</param>
        /// <returns>Array of points presenting points in layout coordinates defining a polygon casting the round rect.</returns>
        public PointF[] GetViewportRoundRectPolygon(RectF rRoundRect, float roundRadius)
        {
            // The roundRadius argument is in viewport units, the same as the bounding box, not in
            // layout units.
            return _InternalDisplayContext.GetViewportRoundRectPolygon(rRoundRect, roundRadius);
        }



        /// <summary>
        /// Retrieves the size of the layout.
        /// </summary>
        public System.Drawing.Size LayoutSize
        {
            get { return _InternalDisplayContext.LayoutSize; }
        }

        /// <summary>
        /// Rectangle representing the layout boundaries in layout corrdinates, i.e 0,0,LayoutWidth,LayoutHeight
        /// </summary>
        public RECTANGLE LayoutRectangle
        {
            // The origin is always 0,0, so this rectangle differs from LayoutSize only in type.
            get { return _InternalDisplayContext.LayoutRectangle; }
        }

        /// <summary>
        /// Returns a rectangle rededfining the viewport in pixel coordinates.
        /// </summary>
        public RECTANGLE PixelRectangle
        {
            get { return _InternalDisplayContext.PixelRectangle; }
        }

        /// <summary>
        /// Transforms a point from layout coordinates to pixel coordinates
        /// </summary>
        /// <param name="p">Point in layout coordinates</param>
        /// <returns>Point in pixel coordinates</returns>
        public System.Drawing.Point ToPixel(System.Drawing.Point p)
        {
            // The integer overloads return Point or RECTANGLE, so results are whole numbers. Going
            // from layout to pixel and back may not give the starting value exactly. Use the
            // PointF overloads when precision matters.
            return _InternalDisplayContext.ToPixel(p);
        }


        /// <summary>
        /// Transforms a point from layout coordinates to pixel coordinates
        /// </summary>
        /// <param name="p">Point in layout coordinates</param>
        /// <returns>Point in pixel coordinates</returns>
        public System.Drawing.PointF ToPixel( System.Drawing.PointF p )
        {
            return _InternalDisplayContext.ToPixel(p);
        }


        /// <summary>
        /// Transforms a point in pixel coordinates to layout coordinates.
        /// </summary>
        /// <param name="p">Point in pixel coordiantes</param>
        /// <returns>Point in layout coordinates</returns>
        public System.Drawing.Point ToLayout(System.Drawing.Point p)
        {
            return _InternalDisplayContext.ToLayout(p);
        }

        /// <summary>
        /// Transform a array of points from layout coordinates to pixel coordinates.
        /// </summary>
        /// <param name="points">Array of points in layout coordinates</param>
        /// <returns>Array of points in pixel coordinates</returns>
        public System.Drawing.Point[] ToPixel(System.Drawing.Point[] points)
        {
            return _InternalDisplayContext.ToPixel(points);
        }


        /// <summary>
        /// Transform a array of points from layout coordinates to pixel coordinates.
        /// </summary>
        /// <param name="points">Array of points in layout coordinates</param>
        /// <returns>Array of points in pixel coordinates</returns>
        public System.Drawing.PointF[] ToPixel(System.Drawing.PointF[] points)
        {
            return _InternalDisplayContext.ToPixel(points);
        }

        /// <summary>
        /// Transform a array of points in pixel coordinates to layout coordinates.
        /// </summary>
        /// <param name="points">Array of points in pixel coordinates</param>
        /// <returns>Array of points in layout coordinates</returns>
        public System.Drawing.Point[] ToLayout(System.Drawing.Point[] points)
        {
            return _InternalDisplayContext.ToLayout(points);
        }

        /// <summary>
        /// Transform a rectangle in layout coordinates to pixel coordinates
        /// </summary>
        /// <param name="r">Rectangle in layout coordinates</param>
        /// <returns>Rectangle in pixel coordinates</returns>
        public RECTANGLE ToPixel(RECTANGLE r)
        {
            return _InternalDisplayContext.ToPixel(r);
        }


        /// <summary>
        /// Transform a rectangle in pixel coordinates to layout coordinates.
        /// </summary>
        /// <param name="r">Rectangle in pixel coordinates</param>
        /// <returns>Rectangle in layout coordinates</returns>
        public RECTANGLE ToLayout(RECTANGLE r)
        {
            return _InternalDisplayContext.ToLayout(r);
        }

        /// <summary>
        /// Transform an array of rectangles in layout coordinates to pixel coordinates.
        /// </summary>
        /// <param name="rects">Array of rectangles in layout coordinates</param>
        /// <returns>Array of rectangles in pixel coordinates</returns>
        public RECTANGLE[] ToPixel(RECTANGLE[] rects)
        {
            return _InternalDisplayContext.ToPixel(rects);
        }


        /// <summary>
        /// Transform an array of rectangles in pixel coordinates to layout coordinates.
        /// </summary>
        /// <param name="rects">Array of rects in pixel coordinates</param>
        /// <returns>Array of rects in layout coordinates</returns>
        public RECTANGLE[] ToLayout(RECTANGLE[] rects)
        {
            return _InternalDisplayContext.ToLayout(rects);
        }

        /// <summary>
        /// Transforms a rectangle in layout coordinates to pixel coordinates.
        /// </summary>
        /// <param name="r">Rectangle in layout coordinates</param>
        /// <returns>Recangle in pixel coordinates</returns>
        public Rectangle ToPixel(Rectangle r)
        {
            return _InternalDisplayContext.ToPixel(r);
        }

        /// <summary>
        /// Transforms a rectangle in pixel coordinates to layout coordinates.
        /// </summary>
        /// <param name="r">Rectangle in pixel coordinates</param>
        /// <returns>Rectangle in layout coordinates</returns>
        public Rectangle ToLayout(Rectangle r)
        {
            return _InternalDisplayContext.ToLayout(r);
        }

        /// <summary>
        /// Transforms a collection of points (polygons and donuts) in pixel to layout coordinates. 
        /// </summary>
        /// <param name="mp">Collection of points in pixel coordinates</param>
        public void ToLayout(MultiPolygon mp)
        {
             // Like the MultiPolygonF overloads, the multipolygon passed in holds the result.
             _InternalDisplayContext.ToLayout(mp);
        }


        /// <summary>
        /// Transforms a collection of points (polygons and donuts) in layout to pixel coordinates. 
        /// </summary>
        /// <param name="mp">Collection of points in layout coordinates</param>
        public void ToPixel(MultiPolygon mp)
        {
            _InternalDisplayContext.ToPixel(mp);
        }

        /// <summary>
        /// Transforms a vector in pixel coordinates to layout coordinates
        /// </summary>
        /// <param name="v">Vector in pixel coordinates</param>
        /// <returns>Vector in layout coordinates</returns>
        public Vector ToLayout(Vector v)
        {
            // A vector carries no origin, so here only the scale and axis direction of the mapping
            // would apply, not its offset.
            return _InternalDisplayContext.ToLayout(v);
        }


        /// <summary>
        /// Transforms a vector in layout coordinates to pixel coordinates
        /// </summary>
        /// <param name="v">Vector in layout coordinates</param>
        /// <returns>Vector in pixel coordinates</returns>
        public Vector ToPixel(Vector v)
        {
            return _InternalDisplayContext.ToPixel(v);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout point in layout coordinates to viewport coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// </summary>
        /// <param name="p">Point in layout coordinates</param>
        /// <returns>Point in viewport coordinates</returns>
        public Point FromLayoutToClipBoxPixel(Point p)
        {
            // The ClipBox family gives different results from ToPixel. It also uses ClipBox,
            // ScreenClipBox and UseScreenClipBoxOrigin, so those should be set before calling.
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(p);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a list with layout points in layout coordinates to ClipBox coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// In detail the source coordinates is translated to ClipBox pixel coordinates
        /// by using FromLayoutToClipBoxPixel.        
        /// </summary>
        /// <param name="points">Points in layout coordinates</param>
        /// <returns>Points in viewport coordinates</returns>        
        public Point[] FromLayoutToClipBoxPixel(Point[] points)
        {
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(points);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout point in layout coordinates to viewport coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// by using FromLayoutToClipBoxPixel.        
        /// </summary>
        /// <param name="pf">Point in layout coordinates</param>
        /// <returns>Point in viewport coordinates</returns>
        public Point FromLayoutToClipBoxPixel(PointF pf)
        {
           return _InternalDisplayContext.FromLayoutToClipBoxPixel(pf);
        }


        /// <summary>
        /// This forwards to the same overload as FromLayoutToClipBoxPixel(PointF), whose declared
        /// result is Point. The cast to PointF cannot bring back a fraction, so results are whole
        /// numbers.
        /// </summary>
        public PointF FromLayoutToClipBoxPixel_Float(PointF pf)
        {
            return (PointF)_InternalDisplayContext.FromLayoutToClipBoxPixel(pf);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout rectangle in layout coordinates to viewport coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// </summary>
        /// <param name="r">Rectangle in layout coordinates</param>
        /// <returns>Rectangle in viewport coordinates</returns>
        public RECTANGLE FromLayoutToClipBoxPixel(RECTANGLE r)
        {
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(r);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout rectangle in layout coordinates to viewport coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// </summary>
        /// <param name="r">Rectangle in layout coordinates</param>
        /// <returns>Rectangle in viewport coordinates</returns>
        public RectF FromLayoutToClipBoxPixel(RectF r)
        {
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(r);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout size in layout coordinates to viewport coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// Be aware that a size whether as Size nor as SizeF does not contains anything about it's origin point,
        /// so just scaling is translated, not the origin of the size.         
        /// </summary>
        /// <param name="s">Size in layout coordinates</param>
        /// <returns>Size in viewport coordinates</returns>
        public Size FromLayoutToClipBoxPixel(System.Drawing.Size s)
        {
            // A size has no origin, so only the scale of the clip box mapping is applied. ClipBox
            // and ScreenClipBox offsets do not change the result.
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(s);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout size in layout coordinates to viewport coordinates using the rectangle defined in ClipBox, ScreenClipBox and UseScreenClipBoxOrigin values.
        /// Be aware that a size whether as Size nor as SizeF does not contains anything about it's origin point,
        /// so just scaling is translated, not the origin of the size.         
        /// </summary>
        /// <param name="s">Size in layout coordinates</param>
        /// <returns>Size in viewport coordinates</returns>
        public System.Drawing.SizeF FromLayoutToClipBoxPixel(System.Drawing.SizeF s)
        {
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(s);
        }

        /// <summary>
        /// Translates the SCALE and ORIGIN of a layout MultiPolygon in layout coordinates to viewport coordinates using the rectangle defined in ClipBox
        /// and ScreenClipBox for each single part of the multipolygon.
        /// The ClipBox values is here the rect of the screen or metafile, the ScreenClipBox value represents the rect where the map to be rendered look like
        /// on screen. The UseScreenClipBoxOrigin will normally false.        
        /// </summary>
        /// <param name="mp">Multipolygon in raw source coordinates</param>        
        /// <returns>Multipolygon in ClipBox coordinates</returns>
        public MultiPolygon FromLayoutToClipBoxPixel(MultiPolygon mp)
        {
            // Unlike ToPixel(MultiPolygon), this overload returns a multipolygon. Callers should
            // use the return value.
            return _InternalDisplayContext.FromLayoutToClipBoxPixel(mp);
        }

        /// <summary>
        /// This is the reverse of FromLayoutToClipBoxPixel(Point) and depends on the same ClipBox,
        /// ScreenClipBox and UseScreenClipBoxOrigin values. Changing them between the two calls
        /// breaks the round trip.
        /// </summary>
        public Point FromClipBoxPixelToLayout(Point p)
        {
            return _InternalDisplayContext.FromClipBoxPixelToLayout(p);
        }

        public RECTANGLE FromClipBoxPixelToLayout(RECTANGLE r)
        {
            return _InternalDisplayContext.FromClipBoxPixelToLayout(r);
        }


        public Size FromClipBoxPixelToLayout(Size s)
        {
           // As on the forward side, only scale is applied to a size.
           return _InternalDisplayContext.FromClipBoxPixelToLayout(s);
        }
           
      
        /// <summary>
        /// Defines the clipbox for layout pixel coordinates mapping. This parameter defines
        /// the part of the layout that should be visible in the defined viewport. 
        /// </summary>
        public RECTANGLE ClipBox
        {
            get { return _InternalDisplayContext.ClipBox; }
            // Changing this changes the results of every FromLayoutToClipBoxPixel and
            // FromClipBoxPixelToLayout call made afterwards. It has no effect on the ToPixel and
            // ToLayout results.
            set { _InternalDisplayContext.ClipBox = value; }
        }

        /// <summary>
        /// Defines the screen clip rectangle which represents the visible part of the map on output screen 
        /// ( e.g a legend canvas )
        /// </summary>
        public RECTANGLE ScreenClipBox
        {
            get { return _InternalDisplayContext.ScreenClipBox; }
            set { _InternalDisplayContext.ScreenClipBox = value; }
        }

        /// <summary>
        /// Specifies if the clipping box origin point should be used as origin 
        /// for the source coordinate. To swichting of this value is useful if the output device
        /// is is already set to a logical coordinate system for printing ( e.g Metafile with preserved Annotation tag)
        /// or so .. 
        /// </summary>
        public bool UseScreenClipBoxOrigin
        {
            get { return _InternalDisplayContext.UseScreenClipBoxOrigin; }
            // Set this to false when the output device already maps to logical coordinates, so the
            // clip box offset is not applied twice.
            set { _InternalDisplayContext.UseScreenClipBoxOrigin = value; }
        }


        /// <summary>
        /// Returns the map aspect ratio
        /// </summary>
        public float AspectRatio
        {
            get { return _InternalDisplayContext.AspectRatio; }
        }

        /// <summary>
        /// This exposes the shared instance itself, not a copy. Changes made through it also show
        /// up through this wrapper.
        /// </summary>
        public SymeLor.GeoMarketing.Shared.LayoutDisplayContext InternalDisplayContext
        {
            get { return _InternalDisplayContext; }
        }
    }
}
