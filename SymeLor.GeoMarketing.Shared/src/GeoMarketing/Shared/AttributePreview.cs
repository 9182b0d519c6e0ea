/*
 * Paints small preview images of map drawing attributes (fill colours, brushes, pens, point
 * symbols, text styles, drop shadows, north arrows and map scales) onto a caller's Graphics. Most
 * public Render methods take the area to paint from graphics.ClipBounds and first call
 * DrawBackground, which fills it with one static backdrop brush chosen through the Background
 * property; that brush is shared by all calls until Background is set again. Pens get their
 * line-end shapes from SetPenCap, text is laid out by DrawText for both font and map-scale
 * previews, and pattern brushes are turned into an 8 by 8 bitmap by DrawPattern before tiling.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Font=System.Drawing.Font;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Only static members and a private constructor, so the class is never instantiated; every
    /// setting it keeps is static and shared by all previews.
    /// </summary>
    public class AttributePreview
    {
        /// <summary>
        /// Edge length in pixels of a pattern tile; 8 rows of 8 pixels use exactly the 64 bits of
        /// the ulong pattern that DrawPattern reads.
        /// </summary>
        private const int PATTERN_BASE_SIZE = 8;
		
        /// <summary>
        /// Backdrop brush painted by DrawBackground; the Background setter disposes it and puts a
        /// new one in its place.
        /// </summary>
        private static Brush _backgroundBrush = new SolidBrush(SystemColors.Control);
        /// <summary>
        /// Filled as an ellipse over the black backdrop when Background is Circle, so only the
        /// corners of the preview stay black.
        /// </summary>
        private static Brush _circleBrush = new SolidBrush(Color.White);
        /// <summary>
        /// Fill and outline of the object rectangle in RenderShadow, drawn over the coloured
        /// shadow.
        /// </summary>
        private static Brush _shadowObjBrush = new SolidBrush(Color.White);
        private static Pen _shadowObjPen = new Pen(Color.Black, 0.5f);
        /// <summary>
        /// Current backdrop kind; it starts as ControlColor to match the initial brush above.
        /// </summary>
        private static BackgroundType _background = BackgroundType.ControlColor;
        /// <summary>
        /// Wide white stroke drawn under the thin black hotspot cross in RenderSymbol so the cross
        /// stays visible on dark and light symbols alike.
        /// </summary>
        private static Pen _hotSpotPen = new Pen(Color.White, 3.0f);

        private AttributePreview()
        {
        }

        /// <summary>
        /// Setting a new kind replaces the static backdrop brush at once, so it affects every
        /// preview drawn after the assignment, not ones already on screen.
        /// </summary>
        public static BackgroundType Background
        {
            get { return _background; }
            set
			{
                // The old brush is disposed before the switch, so each case must assign a fresh
                // brush for DrawBackground to use.
                _backgroundBrush.Dispose();
				_background = value;
				switch( value )
				{
					case BackgroundType.ControlColor:	_backgroundBrush = new SolidBrush( SystemColors.Control ); break;
					case BackgroundType.White:			_backgroundBrush = new SolidBrush( Color.White ); break;
					// A very pale blue, close to white, built from explicit RGB components.
					case BackgroundType.LightBlue:		_backgroundBrush = new SolidBrush( Color.FromArgb(236, 236, 255) ); break;
					// Checkerboard and Weave use hatch brushes, so the cast to SolidBrush in
					// DrawBackground is reached only for ControlColor.
					case BackgroundType.CheckerBoard:	_backgroundBrush = new HatchBrush( HatchStyle.LargeCheckerBoard, Color.White, Color.Black ); break;
					// Circle starts from a black fill; DrawBackground then paints the white
					// ellipse on top.
					case BackgroundType.Circle:			_backgroundBrush = new SolidBrush( Color.Black ); break;
					case BackgroundType.Weave:			_backgroundBrush = new HatchBrush( HatchStyle.Weave, Color.Black, Color.White ); break;
					// A transparent fill leaves whatever the caller already drew under the
					// preview.
					case BackgroundType.None:			_backgroundBrush = new SolidBrush( Color.Transparent); break;
					// Rhombus is a white fill; DrawBackground adds the small grey diamond at the
					// centre.
					case BackgroundType.Rhombus:		_backgroundBrush = new SolidBrush( Color.White ); break;
				}
			}
        }

        /// <summary>
        /// Paints the current backdrop over the whole bounds; every public Render method that calls
        /// it does so before drawing its own content, so the content lies on top.
        /// </summary>
        private static void DrawBackground(Graphics graphics, RectangleF bounds)
        {
			// The colour is set again on each call so the brush follows the current system control
			// colour.
			if (Background == BackgroundType.ControlColor)
			{
				((SolidBrush) _backgroundBrush).Color = System.Drawing.SystemColors.Control;
			}
            graphics.FillRectangle(_backgroundBrush, bounds);
            // The Circle ellipse is inscribed in bounds, so for a 100 by 50 preview it is 100 wide
            // and 50 high, leaving four black corners.
            if (_background == BackgroundType.Circle)
            {
                graphics.FillEllipse(_circleBrush, bounds);
            }
            if (_background == BackgroundType.Rhombus)
            {
                // The diamond is 4 pixels across, centred; for bounds 0,0,100,50 the points are
                // (50,23), (52,25), (50,27) and (48,25).
                Point center = new Point((int) (bounds.X + bounds.Width/2), (int) (bounds.Y + bounds.Height/2));
                Point[] points = new Point[4];
                points[0] = new Point(center.X, center.Y - 2);
                points[1] = new Point(center.X + 2, center.Y);
                points[2] = new Point(center.X, center.Y + 2);
                points[3] = new Point(center.X - 2, center.Y);
                graphics.DrawPolygon(Pens.LightGray, points);
            }
        }

        /// <summary>
        /// Paints a plain colour preview; the backdrop shows through only where the colour's alpha
        /// is below 255, so a half-transparent colour is seen mixed with the checkerboard or other
        /// backdrop.
        /// </summary>
        public static void RenderColor(Color color, Graphics graphics)
        {
            // The caller's clip decides the area painted; the colour fill covers all of it.
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            Brush brush = new SolidBrush(color);
            graphics.FillRectangle(brush, bounds);
            brush.Dispose();
        }

        /// <summary>
        /// Unpacks a 64-bit mask into the 8 by 8 bitmap, one bit per pixel, the lowest bit first:
        /// rows run top to bottom and within a row columns run right to left. So bit 0 lands at
        /// (7,0), bit 7 at (0,0) and bit 8 at (7,1); a pattern of 0x80 sets only the top-left pixel
        /// to the foreground colour.
        /// </summary>
        private static void DrawPattern(ulong pattern, Bitmap bmp, Color foreground, Color background)
        {
            for (int i = 0; i < PATTERN_BASE_SIZE; ++i)
            {
                // Columns go from right to left, so the least significant bit of each byte is the
                // rightmost pixel of that row.
                for (int j = PATTERN_BASE_SIZE - 1; j >= 0; --j)
                {
                    // check if low order bit is set, we copy this bit to the image
                    if ((pattern & 1) != 0)
                    {
                        // SetPixel takes x first, so j is the column and i the row.
                        bmp.SetPixel(j, i, foreground);
                    }
                    else
                    {
                        bmp.SetPixel(j, i, background);
                    }
                    // Shifting after each pixel brings the next bit into the low position; after
                    // 64 pixels every bit has been read.
                    pattern >>= 1;
                }
            }
        }

        /// <summary>
        /// Fills the clip area with the brush described, choosing a solid, gradient, bit pattern or
        /// texture fill by brush.Type; each brush created here is disposed once the fill is done.
        /// </summary>
        public static void RenderBrush(BrushDescription brush, Graphics graphics)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            switch (brush.Type)
            {
				case BrushType.Solid:
                {
					Brush solidBrush = new SolidBrush(brush.Foreground);
                    graphics.FillRectangle(solidBrush, bounds);
                    solidBrush.Dispose();
                    break;
                }
                // Each gradient kind builds its own brush from Foreground and Background; the path
                // is shared by the path-based kinds and disposed after the fill.
                case BrushType.Gradient:
                {
					Brush gradientBrush = null;
					GraphicsPath gradientPath = new GraphicsPath();
                    switch (brush.GradientType)
                    {
                        case GradientType.Linear:
                        {
                            // A two-colour linear gradient from Foreground to Background running
                            // at GradientAngle degrees across the bounds.
                            gradientBrush = new LinearGradientBrush( bounds, brush.Foreground, brush.Background, brush.GradientAngle );
                            break;
                        }
                        case GradientType.LinearOut:
                        {
                            // The two Background colours passed here are replaced by the
                            // three-stop blend below: Background at both ends and Foreground in
                            // the middle (position 0.5).
                            gradientBrush = new LinearGradientBrush( bounds, brush.Background, brush.Background, brush.GradientAngle );
                            var blend = new ColorBlend(3);
                            blend.Colors = new Color[] { brush.Background, brush.Foreground, brush.Background };
                            blend.Positions = new float[] { 0, 0.5f, 1};
                            (gradientBrush as LinearGradientBrush).InterpolationColors = blend;
                            break;
                        }
                        case GradientType.RectangleOut:
                        {
                            // For a path gradient, blend position 0 is the path boundary and 1 its
                            // centre point, so this fades from Background at the rectangle's edges
                            // to Foreground at its centre.
                            gradientPath.AddRectangle(bounds);
                            gradientBrush = new PathGradientBrush(gradientPath);
                            var blend = new ColorBlend(2);
                            blend.Colors = new Color[] { brush.Background, brush.Foreground };
                            blend.Positions = new float[] { 0, 1};
                            (gradientBrush as PathGradientBrush).InterpolationColors = blend;
                            break;
                        }
                        case GradientType.CircleOut:
                        {
                            // The radius is half the diagonal, so the circle passes through the
                            // corners of bounds; for a 40 by 30 preview the diagonal is 50 and r
                            // is 25, and only the very corners reach pure Background.
                            float r = (float)Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / 2;
                            gradientPath.AddEllipse( (bounds.Left + bounds.Right) / 2 - r, (bounds.Top + bounds.Bottom) / 2 - r, 2 * r, 2 * r );
                            gradientBrush = new PathGradientBrush(gradientPath);
                            var blend = new ColorBlend(2);
                            blend.Colors = new Color[] { brush.Background, brush.Foreground };
                            blend.Positions = new float[] { 0, 1};
                            (gradientBrush as PathGradientBrush).InterpolationColors = blend;
                            break;
                        }
                        case GradientType.BevelLinearFromUpperLeft:
                        case GradientType.BevelLinearFromUpperRight:
                        case GradientType.BevelLinearFromLowerLeft:
                        case GradientType.BevelLinearFromLowerRight:
                        {
                            // The rectangle is twice the preview size and is placed so its centre,
                            // where the Foreground peak sits, falls on the named corner; its outer
                            // edges then coincide with the two opposite edges of the preview,
                            // which get Background.
                            RectangleF shape = new RectangleF();
                            switch (brush.GradientType)
                            {
                                case GradientType.BevelLinearFromUpperLeft:
                                {
                                    // UpperLeft: the shape spans from X-W to X+W and Y-H to Y+H,
                                    // so its centre is the top-left corner of bounds.
                                    shape.X = bounds.X - bounds.Width;
                                    shape.Y = bounds.Y - bounds.Height;
                                    break;
                                }
                                case GradientType.BevelLinearFromUpperRight:
                                {
                                    // UpperRight: X from X to X+2W puts the centre on the right
                                    // edge, and Y from Y-H puts it on the top edge.
                                    shape.X = bounds.X;
                                    shape.Y = bounds.Y - bounds.Height;
                                    break;
                                }
                                case GradientType.BevelLinearFromLowerLeft:
                                {
                                    // LowerLeft: the centre lands on the left edge horizontally
                                    // and on the bottom edge vertically.
                                    shape.X = bounds.X - bounds.Width;
                                    shape.Y = bounds.Y;
                                    break;
                                }
                                case GradientType.BevelLinearFromLowerRight:
                                {
                                    // LowerRight: the shape starts at the preview's own origin, so
                                    // its centre is the bottom-right corner.
                                    shape.X = bounds.X;
                                    shape.Y = bounds.Y;
                                    break;
                                }
                            }
                            shape.Width = 2 * bounds.Width;
                            shape.Height = 2 * bounds.Height;
                            gradientPath.AddRectangle(shape);
                            gradientBrush = new PathGradientBrush(gradientPath);
                            var blend = new ColorBlend(2);
                            blend.Colors = new Color[] { brush.Background, brush.Foreground };
                            blend.Positions = new float[] { 0, 1 };
                            (gradientBrush as PathGradientBrush).InterpolationColors = blend;
                            break;
                        }
                        // Builds a plus shape whose central square is the preview itself and whose
                        // four arms stretch ten times the preview's height or width beyond the
                        // centre; the inner corners of the plus are the four corners of bounds, so
                        // those corners sit on the path boundary and get Background while the
                        // centre gets Foreground.
                        case GradientType.BevelOut:
                        {
                            PointF[] points = new PointF[12];
                            float mx = 0.5f * (bounds.Left + bounds.Right);
                            float my = 0.5f * (bounds.Top + bounds.Bottom);
                            // Points are listed clockwise from the top-left corner: up the top
                            // arm, across, back down to the top-right corner, out along the right
                            // arm and so on around the shape.
                            points[0].X = bounds.Left;       points[0].Y = bounds.Top;
                            points[1].X = bounds.Left;       points[1].Y = my - 10 * bounds.Height;
                            points[2].X = bounds.Right;      points[2].Y = my - 10 * bounds.Height;
                            points[3].X = bounds.Right;      points[3].Y = bounds.Top;
                            points[4].X = mx + 10 * bounds.Width; points[4].Y = bounds.Top;
                            points[5].X = mx + 10 * bounds.Width; points[5].Y = bounds.Bottom;
                            points[6].X = bounds.Right;      points[6].Y = bounds.Bottom;
                            points[7].X = bounds.Right;      points[7].Y = my + 10 * bounds.Height;
                            points[8].X = bounds.Left;       points[8].Y = my + 10 * bounds.Height;
                            points[9].X = bounds.Left;       points[9].Y = bounds.Bottom;
                            points[10].X = mx - 10 * bounds.Width; points[10].Y = bounds.Bottom;
                            points[11].X = mx - 10 * bounds.Width; points[11].Y = bounds.Top;
                            gradientPath.AddPolygon(points);
                            gradientBrush = new PathGradientBrush(gradientPath);
                            var blend = new ColorBlend(2);
                            blend.Colors = new Color[] { brush.Background, brush.Foreground };
                            blend.Positions = new float[] { 0, 1 };
                            (gradientBrush as PathGradientBrush).InterpolationColors = blend;
                            break;
                        }
                    }
                    // Only the preview rectangle is filled, so the oversized bevel and plus shapes
                    // are seen just through that window.
                    graphics.FillRectangle( gradientBrush, bounds );
                    gradientBrush.Dispose();
                    if (gradientPath != null)
                        gradientPath.Dispose();
                    break;
                }
                case BrushType.Pattern:
                {
                    // An 8 by 8 tile filled by DrawPattern from brush.TextureStyle with the two
                    // brush colours, then repeated across the preview by a texture brush.
                    Bitmap patternImage = new Bitmap( PATTERN_BASE_SIZE, PATTERN_BASE_SIZE );
                    ulong pattern = brush.TextureStyle;
                    AttributePreview.DrawPattern(pattern, patternImage, brush.Foreground, brush.Background);
                    TextureBrush textureBrush = new TextureBrush(patternImage);
                    graphics.FillRectangle(textureBrush, bounds);
                    textureBrush.Dispose();
                    // The tile bitmap is disposed after the texture brush that uses it.
                    patternImage.Dispose();
                    break;
                }
                case BrushType.Texture:
                {
                    // The texture image comes from a resource lookup by InternalTextureID and is
                    // tiled over the preview without scaling.
                    Image texture = Tools.GetResourceTexture(brush.InternalTextureID);
                    TextureBrush textureBrush = new TextureBrush(texture);
                    graphics.FillRectangle(textureBrush, bounds);
                    textureBrush.Dispose();
                    break;
                }
            }
        }

        /// <summary>
        /// Draws a horizontal sample line through the middle of the preview, one stroke per pen
        /// part in array order, so later parts paint over earlier ones (a wide dark part followed
        /// by a narrow light part gives a cased line). One Pen object is reused for all parts, with
        /// its caps set once before the loop.
        /// </summary>
        public static void RenderPen(PenDescription pen, Graphics graphics)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            Pen p = new Pen(Color.Black);
            p.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            // Both line ends get their shapes from the pen description's arrows before any part is
            // drawn, so every part carries the same caps.
            SetPenCap(p, true, pen.StartArrow);
            SetPenCap(p, false, pen.EndArrow);
            for (int i = 0; i < pen.Parts.Length; i++)
            {
                // A part's width is a percentage of the pen size; Size 4 with PercentWidth 50
                // gives 4 * 50 * 0.01 = 2. A zero result is drawn 1 pixel wide so the part is
                // still seen.
                float w = pen.Size * pen.Parts[i].PercentWidth * 0.01f;
                if (w == 0.0f)
                {
                    w = 1.0f;
                }
                p.Width = w;
                // A translucent or dashed foreground would let the backdrop show through; in that
                // case a solid stroke in the part's background colour is drawn first, unless that
                // colour is fully transparent.
                if ((pen.Parts[i].Foreground.A < 255) || (pen.Parts[i].DashStyle != RegioDashStyle.Solid))
                {
                    if (pen.Parts[i].Background.A > 0)
                    {
                        p.Color = pen.Parts[i].Background;
                        p.DashStyle = DashStyle.Solid;
                        // The line runs from 10% to 90% of the preview width at mid height; for
                        // Left 0 and Right 100 it goes from x 10 to x 90.
                        graphics.DrawLine(p, (9 * bounds.Left + bounds.Right) / 10, (bounds.Top + bounds.Bottom) / 2, (bounds.Left + 9 * bounds.Right) / 10, (bounds.Top + bounds.Bottom) / 2);
                    }
                }
                p.Color = pen.Parts[i].Foreground;
                // Styles up to CustomDash are cast straight to DashStyle, so those values share
                // their numbers with the System.Drawing enumeration; higher values are the extra
                // styles built below.
                if (pen.Parts[i].DashStyle <= RegioDashStyle.CustomDash)
                {
                    p.DashStyle = (DashStyle)pen.Parts[i].DashStyle;
                }
                else
                {
                    // Dash pattern entries are in multiples of the pen width; WideDash {6, 5} at
                    // width 2 gives 12-pixel dashes and 10-pixel gaps. Flat dash caps keep each
                    // dash exactly its pattern length.
                    p.DashStyle = DashStyle.Custom;
                    p.DashCap = DashCap.Flat;
                    switch (pen.Parts[i].DashStyle)
                    {
                        case RegioDashStyle.WideDash:
                            {
                                p.DashPattern = new float[] { 6, 5 };
                                break;
                            }
                        case RegioDashStyle.LongDash:
                            {
                                p.DashPattern = new float[] { 12, 11 };
                                break;
                            }
                        case RegioDashStyle.WideDashDot:
                            {
                                p.DashPattern = new float[] { 9, 3, 1, 3 };
                                break;
                            }
                        case RegioDashStyle.LongDashDotDot:
                            {
                                // Alternating dash and gap lengths: one 24-unit dash followed by
                                // two 4-unit dots, each separated by 4-unit gaps.
                                p.DashPattern = new float[] { 24, 4, 4, 4, 4, 4 };
                                break;
                            }
                        case RegioDashStyle.DashDotDotDot:
                            {
                                // One 15-unit dash followed by three 1-unit dots, with 2-unit gaps
                                // between all of them.
                                p.DashPattern = new float[] { 15, 2, 1, 2, 1, 2, 1, 2 };
                                break;
                            }
                        case RegioDashStyle.LongDenseDash:
                            {
                                p.DashPattern = new float[] { 8, 1 };
                                break;
                            }
                        case RegioDashStyle.ShortWideDash:
                            {
                                p.DashPattern = new float[] { 2, 4 };
                                break;
                            }
                        case RegioDashStyle.WideDot:
                            {
                                p.DashPattern = new float[] { 1, 6 };
                                break;
                            }
                    }
                }
                // Any exception raised while drawing this part is swallowed and the loop goes on
                // with the next part.
                try
                {
                    graphics.DrawLine(p, (9 * bounds.Left + bounds.Right) / 10, (bounds.Top + bounds.Bottom) / 2, (bounds.Left + 9 * bounds.Right) / 10, (bounds.Top + bounds.Bottom) / 2);
                }
                catch { }
            }
            p.Dispose();
        }

		/// <summary>
		/// Same part-by-part drawing as RenderPen above, but along the caller's points and with no
		/// backdrop. Both the underlay and the foreground are drawn as open polylines. There is no
		/// try/catch here, so drawing errors reach the caller.
		/// </summary>
		public static void RenderPen(PenDescription pen, Graphics graphics, Point[] points)
		{
			// Caps are set once here and stay on the pen for each part drawn along the points.
			Pen p = new Pen(Color.Black);
			p.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			SetPenCap( p, true, pen.StartArrow );
			SetPenCap( p, false, pen.EndArrow );
			for( int i = 0; i < pen.Parts.Length; i++ )
			{
				float w = pen.Size * pen.Parts[i].PercentWidth * 0.01f;
				if( w == 0.0f )
				{
					w = 1.0f;
				}
				p.Width = w;
				// The solid underlay in the background colour follows the same rule as in the
				// preview overload, drawn along the whole polyline.
				if( pen.Parts[i].Foreground.A < 255 || pen.Parts[i].DashStyle != RegioDashStyle.Solid)
				{
					if ( pen.Parts[i].Background.A > 0 )
					{
						p.Color = pen.Parts[i].Background;
						p.DashStyle = DashStyle.Solid;
						graphics.DrawLines( p, points );
					}
				}
				p.Color = pen.Parts[i].Foreground;
				if( pen.Parts[i].DashStyle <= RegioDashStyle.CustomDash )
				{
					p.DashStyle = (DashStyle) pen.Parts[i].DashStyle;
				}
				else
				{
					p.DashStyle = DashStyle.Custom;
					p.DashCap = DashCap.Flat;
					switch( pen.Parts[i].DashStyle )
					{
						case RegioDashStyle.WideDash:
						{
							p.DashPattern = new float[] { 6, 5 };
							break;
						}
						case RegioDashStyle.LongDash:
						{
							p.DashPattern = new float[] { 12, 11 };
							break;
						}
						case RegioDashStyle.WideDashDot:
						{
							p.DashPattern = new float[] { 9, 3, 1, 3 };
							break;
						}
						case RegioDashStyle.LongDashDotDot:
						{
							p.DashPattern = new float[] { 24, 4, 4, 4, 4, 4 };
							break;
						}
						case RegioDashStyle.DashDotDotDot:
						{
							p.DashPattern = new float[] { 15, 2, 1, 2, 1, 2, 1, 2 };
							break;
						}
						case RegioDashStyle.LongDenseDash:
						{
							p.DashPattern = new float[] { 8, 1 };
							break;
						}
						case RegioDashStyle.ShortWideDash:
						{
							p.DashPattern = new float[] { 2, 4 };
							break;
						}
						case RegioDashStyle.WideDot:
						{
							p.DashPattern = new float[] { 1, 6 };
							break;
						}
					}
				}
				// Every part is stroked along the full point list, so the part strokes lie on top
				// of each other in array order.
				graphics.DrawLines( p, points );
			}
			p.Dispose();
		}

        /// <summary>
        /// Draws the symbol image scaled to the preview height and centred, with optional colour
        /// replacement, colour keying and overall transparency, and can mark the hotspot with a
        /// small cross. Nothing at all is drawn, not even the backdrop, when RawImage is null.
        /// </summary>
        public static void RenderSymbol(SymbolDescription symbol, Graphics graphics, bool renderHotspot, bool antialias)
        {
            if (symbol.RawImage == null)
            {
                return;
            }
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            // Integer centre of the preview; the image rectangle and the hotspot cross are both
            // placed relative to it.
            Point center = new Point((int) ((bounds.Left + bounds.Right) / 2), (int) ((bounds.Top + bounds.Bottom) / 2));
            ImageAttributes attributes = new ImageAttributes();
            // Recolouring applies only when the symbol keeps no original colours, uses a variable
            // colour and that colour differs from the wanted one; pixels exactly equal to
            // VariableColor are then drawn in Color.
            if (!symbol.UsesOriginalColor && symbol.UsesVariableColor && (symbol.Color != symbol.VariableColor))
            {
                ColorMap map = new ColorMap();
                map.OldColor = symbol.VariableColor;
                map.NewColor = symbol.Color;
                attributes.SetRemapTable(new ColorMap[] {map});
            }
            // An alpha of 0 in TransparentColor means no colour key; otherwise pixels of exactly
            // that colour are left out.
            if (symbol.TransparentColor.A != 0)
            {
                attributes.SetColorKey(symbol.TransparentColor, symbol.TransparentColor);
            }
            // Element [3,3] scales the alpha channel; Alpha 128 gives 128 / 255 = about 0.5, so
            // the symbol is drawn half transparent.
            if (symbol.Alpha < 255)
            {
                float alpha = symbol.Alpha/255.0f;
                ColorMatrix matrix = new ColorMatrix();
                matrix[3, 3] = alpha;
                attributes.SetColorMatrix(matrix);
            }
            float height = bounds.Height;
            GraphicsUnit unit = GraphicsUnit.Pixel;
            Image image = symbol.OriginalImage;
            // The source rectangle and unit come from the image itself; width and imageHeight keep
            // the original image's proportions even when the image is swapped for a bitmap below.
            RectangleF srcRect = image.GetBounds(ref unit);
            int width = (int) srcRect.Width;
            int imageHeight = (int) srcRect.Height;
            // A metafile asked for with antialiasing is first drawn onto a bitmap 2.5 times the
            // preview size, which the high-quality bicubic draw then scales down; for a 40 by 40
            // preview the bitmap is 100 by 100.
            if ((image is Metafile) && antialias)
            {
                Size largeSize = new Size((int) (bounds.Width*2.5), (int) (bounds.Height*2.5));
                Bitmap largeBitmap = new Bitmap(largeSize.Width, largeSize.Height);
                Graphics largeGraphics = Graphics.FromImage(largeBitmap);
                try
                {
                    largeGraphics.Clear(Color.Transparent);
                    // The source rectangle is the whole image (libgdiplus draws no metafile part).
                    largeGraphics.DrawImage(image, new Rectangle(0, 0, largeSize.Width, largeSize.Height));
                }
                finally
                {
                    if (largeGraphics != null)
                        largeGraphics.Dispose();
                }
                // The source rectangle now covers the whole enlarged bitmap, and the metafile is
                // disposed once replaced.
                srcRect = new RectangleF(0, 0, largeBitmap.Width, largeBitmap.Height);
                image.Dispose();
                image = largeBitmap;
            }
            // Scales the width to the preview height keeping the aspect ratio, corrected for
            // unequal horizontal and vertical DPI. A 64 by 32 image in a 100 by 50 preview at
            // equal DPI gets width 64 * 50 / 32 = 100 and height 50.
            width = (int) (width*height/imageHeight*graphics.DpiX/graphics.DpiY);
            imageHeight = (int) height;
            // Too wide for the preview, both sides are shrunk to fit; a 64 by 16 image in 100 by
            // 50 first gives width 200, then height 50 * 100 / 200 = 25 and width 100.
            if (width > bounds.Width)
            {
                imageHeight = (int) (imageHeight*bounds.Width/width);
                width = (int) bounds.Width;
            }
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, new Rectangle(center.X - width/2, center.Y - imageHeight/2, width, imageHeight),
                               srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, unit, attributes);

            if (renderHotspot)
            {
                // HotSpot is in percent of the symbol's size with 50,50 at its centre; X 100 gives
                // hx 0.5, placing the cross at the right edge of the drawn image.
                PointF relHotSpot = symbol.HotSpot;
                float hx = (relHotSpot.X - 50)/100.0f;
                float hy = (relHotSpot.Y - 50)/100.0f;
                Point hotSpot = new Point(center.X + (int) (width*hx), center.Y + (int) (imageHeight*hy));
                // The 3-pixel white arms are drawn first and the 1-pixel black arms on top, each
                // arm reaching 3 pixels from the hotspot.
                graphics.DrawLine(_hotSpotPen, hotSpot.X, hotSpot.Y - 3, hotSpot.X, hotSpot.Y + 3);
                graphics.DrawLine(_hotSpotPen, hotSpot.X - 3, hotSpot.Y, hotSpot.X + 3, hotSpot.Y);
                graphics.DrawLine(Pens.Black, hotSpot.X, hotSpot.Y - 3, hotSpot.X, hotSpot.Y + 3);
                graphics.DrawLine(Pens.Black, hotSpot.X - 3, hotSpot.Y, hotSpot.X + 3, hotSpot.Y);
            }

            // Both the image obtained from OriginalImage and the enlarged bitmap that may have
            // replaced it are disposed here.
            image.Dispose();
            attributes.Dispose();
        }

        /// <summary>
        /// Draws sample text centred in the preview; a null text is replaced by a short upper and
        /// lower case sample.
        /// </summary>
        public static void RenderFont(FontDescription font, string text, Graphics graphics)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            if (text == null)
            {
                text = "ABCD abcd";
            }
            PointF point = new PointF((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
            DrawText(font, text, graphics, point, StringAlignment.Center, StringAlignment.Center);
        }

        /// <summary>
        /// Like the centred overload, but places the text at one of the nine ContentAlignment
        /// positions, anchoring it at the matching edge or centre and aligning the text towards
        /// that anchor.
        /// </summary>
        public static void RenderFont(FontDescription font, string text, Graphics graphics, ContentAlignment alignment)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            if (text == null)
            {
                text = "ABCD abcd";
            }
            // Top-left anchor with near alignment; these starting values stay only when alignment
            // matches none of the cases below.
            PointF position = new PointF(bounds.Left, bounds.Top);
            StringAlignment horizontalAlignment = StringAlignment.Near;
            StringAlignment verticalAlignment = StringAlignment.Near;
            switch (alignment)
            {
                case ContentAlignment.BottomCenter:
                    {
                        // Bottom positions sit 1 pixel above the bottom edge, left and right
                        // positions 2 pixels in from the side, and top positions 1 pixel below the
                        // top.
                        position = new PointF((bounds.Left + bounds.Right) / 2, bounds.Bottom - 1);
                        verticalAlignment = StringAlignment.Far;
                        horizontalAlignment = StringAlignment.Center;
                        break;
                    }
                case ContentAlignment.BottomLeft:
                    {
                        position = new PointF(bounds.Left + 2, bounds.Bottom - 1);
                        verticalAlignment = StringAlignment.Far;
                        horizontalAlignment = StringAlignment.Near;
                        break;
                    }
                case ContentAlignment.BottomRight:
                    {
                        position = new PointF(bounds.Right - 2, bounds.Bottom - 1);
                        verticalAlignment = StringAlignment.Far;
                        horizontalAlignment = StringAlignment.Far;
                        break;
                    }
                case ContentAlignment.MiddleCenter:
                    {
                        position = new PointF((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
                        verticalAlignment = StringAlignment.Center;
                        horizontalAlignment = StringAlignment.Center;
                        break;
                    }
                case ContentAlignment.MiddleLeft:
                    {
                        position = new PointF(bounds.Left + 2, (bounds.Top + bounds.Bottom) / 2);
                        verticalAlignment = StringAlignment.Center;
                        horizontalAlignment = StringAlignment.Near;
                        break;
                    }
                case ContentAlignment.MiddleRight:
                    {
                        position = new PointF(bounds.Right - 2, (bounds.Top + bounds.Bottom) / 2);
                        verticalAlignment = StringAlignment.Center;
                        horizontalAlignment = StringAlignment.Far;
                        break;
                    }
                case ContentAlignment.TopCenter:
                    {
                        position = new PointF((bounds.Left + bounds.Right) / 2, bounds.Top + 1);
                        verticalAlignment = StringAlignment.Near;
                        horizontalAlignment = StringAlignment.Center;
                        break;
                    }
                case ContentAlignment.TopLeft:
                    {
                        position = new PointF(bounds.Left + 2, bounds.Top + 1);
                        verticalAlignment = StringAlignment.Near;
                        horizontalAlignment = StringAlignment.Near;
                        break;
                    }
                case ContentAlignment.TopRight:
                    {
                        position = new PointF(bounds.Right - 2, bounds.Top + 1);
                        verticalAlignment = StringAlignment.Near;
                        horizontalAlignment = StringAlignment.Far;
                        break;
                    }
            }
            DrawText(font, text, graphics, position, horizontalAlignment, verticalAlignment);
        }

        /// <summary>
        /// Draws one string anchored at a point, aligned horizontally and vertically to it, with an
        /// optional background box or halo. Size is read as pixels whatever the font's fixation,
        /// and is raised to at least 1 so a zero or negative size still draws.
        /// </summary>
        private static void DrawText(FontDescription font, string text, Graphics graphics, PointF anchor, StringAlignment horizAlign, StringAlignment vertAlign )
        {
            float size = font.Size;
            if (size < 1)
                size = 1;
            Font fnt = new Font(font.FontFamily, size, font.Style, GraphicsUnit.Pixel);
            // A copy of the typographic format is made so the alignment changes stay local to this
            // call.
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            sf.Alignment = horizAlign;
            sf.LineAlignment = vertAlign;
            Brush backgroundBrush = new SolidBrush(font.Background);
            // The background box pads the measured text by 0.625 * size on left and right and
            // 0.125 * size above and below. With size 16, text 80 by 18 centred at (100, 50): X =
            // 100 - 40 - 10 = 50, width 100, Y = 50 - 9 - 2 = 39, height 22.
            if (font.Effect == FontEffect.Rectangle)
            {
                SizeF textSize = graphics.MeasureString(text, fnt, Int32.MaxValue, sf);
                RectangleF place = new RectangleF();
                switch (horizAlign)
                {
                    case StringAlignment.Near:
                        {
                            place.X = anchor.X - 0.625f*size;
                            break;
                        }
                    case StringAlignment.Center:
                        {
                            place.X = anchor.X - textSize.Width/2 - 0.625f*size;
                            break;
                        }
                    case StringAlignment.Far:
                        {
                            place.X = anchor.X - textSize.Width - 0.625f*size;
                            break;
                        }
                }
                // Total horizontal padding is twice 0.625 * size, so the box is centred on the
                // text however it is aligned.
                place.Width = textSize.Width + 1.25f*size;
                switch (vertAlign)
                {
                    case StringAlignment.Near:
                        {
                            place.Y = anchor.Y - 0.125f*size;
                            break;
                        }
                    case StringAlignment.Center:
                        {
                            place.Y = anchor.Y - textSize.Height/2 - 0.125f*size;
                            break;
                        }
                    case StringAlignment.Far:
                        {
                            place.Y = anchor.Y - textSize.Height - 0.125f*size;
                            break;
                        }
                }
                // Total vertical padding is twice 0.125 * size.
                place.Height = textSize.Height + 0.25f*size;
                graphics.FillRectangle(backgroundBrush, place);
            }
            // A halo is the glyph outline widened by a pen of size / 10, at least 2; size 30 gives
            // 3 and size 12 gives 2. The widened outline is filled with the background colour,
            // then the glyphs themselves in the foreground colour.
            if (font.Effect == FontEffect.Halo)
            {
                GraphicsPath haloPath = new GraphicsPath();
                // The text becomes a path with the same family, style, size, anchor and format, so
                // the halo and the glyph fill line up with ordinary DrawString output.
                haloPath.AddString(text, fnt.FontFamily, (int) fnt.Style, fnt.Size, anchor, sf);
                float haloWidth = size/10;
                if (haloWidth < 2)
                    haloWidth = 2;
                Pen p = new Pen(Color.Black, haloWidth);
                // An unwidened copy is kept for the glyph fill and the clip, because Widen changes
                // haloPath in place.
                GraphicsPath boundPath = (GraphicsPath) haloPath.Clone();
                haloPath.Widen(p);
                Brush haloBrush = new SolidBrush(font.Background);
                Region oldClip = null;
                // With a translucent foreground the glyph interiors are cut out of the clip while
                // the halo is filled, so the halo colour does not show through the letters; the
                // previous clip is restored right after.
                if (font.Foreground.A < 255)
                {
                    oldClip = graphics.Clip;
                    graphics.SetClip(boundPath, CombineMode.Exclude);
                }
                // Both halo and glyph fills are antialiased, and the previous smoothing mode is
                // restored at the end.
                SmoothingMode oldSmoothing = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.FillPath(haloBrush, haloPath);
                if (font.Foreground.A < 255)
                {
                    graphics.Clip = oldClip;
                }
                haloBrush.Dispose();
                haloPath.Dispose();
                p.Dispose();
                Brush foreBrush = new SolidBrush(font.Foreground);
                graphics.FillPath(foreBrush, boundPath);
                graphics.SmoothingMode = oldSmoothing;
                foreBrush.Dispose();
                boundPath.Dispose();
            }
            else
            {
                // Without a halo the text is drawn directly, over the box if one was filled.
                Brush brush = new SolidBrush(font.Foreground);
                graphics.DrawString(text, fnt, brush, anchor, sf);
                brush.Dispose();
            }
            backgroundBrush.Dispose();
            sf.Dispose();
            fnt.Dispose();
        }

        /// <summary>
        /// Previews a drop shadow: a white rectangle half the preview's size, centred, with a
        /// shadow-coloured copy behind it shifted by the offset. With bounds 0,0,80,40 the object
        /// is 20,10,40,20, and an offset of (3.7, 2) is cut to (3, 2), giving a shadow at 23,12.
        /// </summary>
        public static void RenderShadow(ShadowDescription shadow, Graphics graphics)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            Brush shadowBrush = new SolidBrush(shadow.ShadowColor);
            Size offset = new Size((int) shadow.Offset.X, (int) shadow.Offset.Y);
            RectangleF objBounds = new RectangleF(bounds.X + bounds.Width/4, bounds.Y + bounds.Height/4,
                                                  bounds.Width/2,
                                                  bounds.Height/2);
            RectangleF shadowBounds = new RectangleF(objBounds.X + offset.Width, objBounds.Y + offset.Height,
                                                     objBounds.Width,
                                                     objBounds.Height);
            // The shadow is filled first so the object rectangle covers all but the offset strip.
            graphics.FillRectangle(shadowBrush, shadowBounds);
            graphics.FillRectangle(_shadowObjBrush, objBounds);
            graphics.DrawRectangle(_shadowObjPen, objBounds.X, objBounds.Y, objBounds.Width, objBounds.Height);
            shadowBrush.Dispose();
        }

        /// <summary>
        /// Draws one of the north arrow styles centred in the preview, sized from 90% of the
        /// preview's shorter side, using color for the main parts and secondColor for the second
        /// half where a style has one.
        /// </summary>
        public static void RenderNorthArrow(NorthArrowType type, Color color, Color secondColor, Graphics graphics)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            float size = 0.9f*Math.Min(bounds.Width, bounds.Height);
            PointF center = new PointF((bounds.Left + bounds.Right)/2, (bounds.Top + bounds.Bottom)/2);
            switch (type)
            {
                // A ring of radius 0.25 * size and two triangles sharing the vertical axis from
                // 0.5 * size above the centre to 0.3 * size below; the right triangle is filled
                // with color, the left with secondColor.
                case NorthArrowType.Triangle:
                    {
                        Pen outline = new Pen(color, 0.075f*size);
                        graphics.DrawEllipse(outline, center.X - 0.25f*size, center.Y - 0.25f*size, 0.5f*size, 0.5f*size);
                        outline.Dispose();

                        Pen border = new Pen(color);
                        Brush primaryBrush = new SolidBrush(color);
                        Brush secondaryBrush = new SolidBrush(secondColor);
                        PointF[] triangle = new PointF[3];
                        triangle[0].X = center.X;
                        triangle[0].Y = center.Y - 0.5f*size;
                        triangle[1].X = center.X;
                        triangle[1].Y = center.Y + 0.3f*size;
                        triangle[2].X = center.X + 0.2f*size;
                        triangle[2].Y = center.Y + 0.5f*size;
                        graphics.FillPolygon(primaryBrush, triangle);
                        graphics.DrawPolygon(border, triangle);
                        primaryBrush.Dispose();
                        // Only the third vertex moves, mirroring the triangle to the left side of
                        // the shared axis.
                        triangle[2].X = center.X - 0.2f*size;
                        graphics.FillPolygon(secondaryBrush, triangle);
                        graphics.DrawPolygon(border, triangle);
                        secondaryBrush.Dispose();
                        border.Dispose();
                        break;
                    }
                // A thick vertical line drawn from bottom to top, so its end cap, the fancy arrow
                // head, sits at the top; cap sizes scale with the pen width, so 5 by 5 here is
                // five line widths.
                case NorthArrowType.NArrow:
                    {
                        Pen arrowPen = new Pen(color, 0.075f*size);
                        ArrowDescription arrow = new ArrowDescription();
                        arrow.Length = arrow.Width = 5;
                        arrow.Style = ArrowStyle.FancyArrow;
                        SetPenCap(arrowPen, false, arrow);
                        graphics.DrawLine(arrowPen, center.X, center.Y + 0.5f*size, center.X, center.Y - 0.5f*size);
                        arrowPen.Dispose();
                        // A large "N" in world units is centred 0.2 * size below the centre, over
                        // the lower part of the line.
                        Font font = new Font("Arial", 0.7f*size, GraphicsUnit.World);
                        Brush fontBrush = new SolidBrush(color);
                        StringFormat format = StringFormat.GenericTypographic;
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        graphics.DrawString("N", font, fontBrush, new PointF(center.X, center.Y + 0.2f*size), format);
                        format.Dispose();
                        font.Dispose();
                        fontBrush.Dispose();
                        break;
                    }
                // Four pointed star centred 0.1 * size below the preview centre: its north tip is
                // at -0.3 * size, its south tip at +0.5 * size, and its east and west tips 0.4 *
                // size to each side at +0.1 * size. The ring shares that centre with radius 0.2 *
                // size, and the "N" sits above the north tip.
                case NorthArrowType.CompassRoseBlackCircle:
                    {
                        // points for compass rose
                        PointF[] polygon = new PointF[8];
                        polygon[0].X = polygon[4].X = center.X;
                        polygon[0].Y = center.Y - 0.3f*size;
                        polygon[1].X = polygon[3].X = center.X + 0.05f*size;
                        polygon[1].Y = polygon[7].Y = center.Y + 0.05f*size;
                        polygon[2].X = center.X + 0.4f*size;
                        polygon[2].Y = polygon[6].Y = center.Y + 0.1f*size;
                        polygon[3].Y = polygon[5].Y = center.Y + 0.15f*size;
                        polygon[4].Y = center.Y + 0.5f*size;
                        polygon[5].X = polygon[7].X = center.X - 0.05f*size;
                        polygon[6].X = center.X - 0.4f*size;
                        // black outline circle
                        Pen circlePen = new Pen(color, 0.025f*size);
                        graphics.DrawEllipse(circlePen, center.X - 0.2f*size, center.Y - 0.1f*size, 0.4f*size, 0.4f*size);
                        circlePen.Dispose();
                        // compass rose (north arrow with no southern half)
                        Brush primaryBrush = new SolidBrush(color);
                        graphics.FillPolygon(primaryBrush, polygon);
                        Font font = new Font("Arial", 0.2f*size, GraphicsUnit.World);
                        StringFormat format = StringFormat.GenericTypographic;
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        graphics.DrawString("N", font, primaryBrush, new PointF(center.X, center.Y - 0.4f*size), format);
                        format.Dispose();
                        font.Dispose();
                        primaryBrush.Dispose();
                        break;
                    }
                // Four pointed star centred 0.1 * size below the centre, with every tip split into
                // two halves of different colour. Points 0, 3, 6 and 9 are the tips, 2, 5, 8 and
                // 11 the star's centre, and 1, 4, 7 and 10 the flank points; the first polygon
                // fills one side of each tip.
                case NorthArrowType.CompassRoseBlackWhite:
                    {
                        // colours
                        Brush primaryBrush = new SolidBrush(color);
                        Brush secondaryBrush = new SolidBrush(secondColor);
                        // polygon for compass rose (north arrow with no eastern an western half)
                        PointF[] polygon = new PointF[12];
                        polygon[0].X = polygon[2].X = polygon[5].X = polygon[6].X = polygon[8].X = polygon[11].X = center.X;
                        polygon[0].Y = center.Y - 0.3f*size;
                        polygon[1].X = polygon[4].X = center.X + 0.1f*size;
                        polygon[1].Y = polygon[10].Y = center.Y;
                        polygon[2].Y = polygon[3].Y = polygon[5].Y = polygon[8].Y = polygon[9].Y = polygon[11].Y = center.Y + 0.1f*size;
                        polygon[3].X = center.X + 0.4f*size;
                        polygon[4].Y = polygon[7].Y = center.Y + 0.2f*size;
                        polygon[6].Y = center.Y + 0.5f*size;
                        polygon[7].X = polygon[10].X = center.X - 0.1f*size;
                        polygon[9].X = center.X - 0.4f*size;
                        Pen border = new Pen(color);
                        graphics.FillPolygon(primaryBrush, polygon);   // northern half of compass rose
                        graphics.DrawPolygon(border, polygon);
                        // Shifting the four flank points one place round moves each to the other
                        // side of its tip: point 1 goes from the right of the north tip to the
                        // left, and point 4 from below the east tip to above it. The second fill
                        // therefore covers the other half of all four tips.
                        PointF p = polygon[10];         // rotate nodes 1, 4, 7 and 10 to draw southern half with different color
                        polygon[10] = polygon[7];
                        polygon[7] = polygon[4];
                        polygon[4] = polygon[1];
                        polygon[1] = p;
                        graphics.FillPolygon(secondaryBrush, polygon);  // southern half of compass rose
                        graphics.DrawPolygon(border, polygon);
                        secondaryBrush.Dispose();
                        border.Dispose();
                        // The "N" is drawn with primaryBrush, which is disposed only after this.
                        Font font = new Font("Arial", 0.2f*size, GraphicsUnit.World);
                        StringFormat format = StringFormat.GenericTypographic;
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        graphics.DrawString("N", font, primaryBrush, new PointF(center.X, center.Y - 0.4f*size), format);
                        format.Dispose();
                        font.Dispose();
                        primaryBrush.Dispose();
                        break;
                    }
            }
        }

        /// <summary>
        /// Draws a sample map scale in one of several styles, using fixed sample numbers
        /// (1:1,000,000 or 100) with the unit names from UnitConverter. The font description's Size
        /// and Fixation are set from the preview height before each DrawText call.
        /// </summary>
        public static void RenderMapScale(MapScaleType type, Color color, Color secondColor, FontDescription font,
                                          LayoutLengthUnit layoutUnit, GeoLengthUnit mapUnit, Graphics graphics)
        {
            RectangleF bounds = graphics.ClipBounds;
            DrawBackground(graphics, bounds);
            PointF center = new PointF((bounds.Left + bounds.Right)/2, (bounds.Top + bounds.Bottom)/2);
            switch (type)
            {
                case MapScaleType.TextColon:
                    {
                        // Text styles use half the preview height as the pixel font size and
                        // centre the text.
                        float size = bounds.Height*0.5f;
                        font.Size = size;
                        font.Fixation = SizeFixationType.Pixel;
                        // "{0:n0}" formats with the current culture's group separator and no
                        // decimals, giving text such as "1 : 1,000,000".
                        DrawText(font, "1 : " + String.Format("{0:n0}", 1000000), graphics, center, StringAlignment.Center, StringAlignment.Center);
                        break;
                    }
                case MapScaleType.TextTilde:
                    {
                        float size = bounds.Height*0.5f;
                        font.Size = size;
                        font.Fixation = SizeFixationType.Pixel;
                        // Reads as "1 <layout unit> ~ 100 <map unit>".
                        string text = "1 " + UnitConverter.UnitToString(layoutUnit);
                        text += " ~ ";
                        text += String.Format("{0:n0}", 100) + " " + UnitConverter.UnitToString(mapUnit);
                        DrawText(font, text, graphics, center, StringAlignment.Center, StringAlignment.Center);
                        break;
                    }
                case MapScaleType.Distance:
                case MapScaleType.DistanceDivided:
                    {
                        // Bar styles use 0.35 of the preview height for both the tick height and
                        // the font size, and 90% of its width for the bar.
                        float size = bounds.Height*0.35f;
                        font.Size = size;
                        font.Fixation = SizeFixationType.Pixel;
                        float width = bounds.Width*0.9f;
                        Pen linePen = new Pen(color);
                        PointF[] points = new PointF[2];
                        points[0].X = center.X - width/2;
                        points[0].Y = center.Y - size;
                        points[1].X = points[0].X;
                        points[1].Y = center.Y;
                        // End ticks run from size above the centre line down to it; the bar itself
                        // is at half that height.
                        graphics.DrawLine(linePen, points[0], points[1]);
                        points[0].X = points[1].X = center.X + width/2;
                        graphics.DrawLine(linePen, points[0], points[1]);
                        if (type == MapScaleType.DistanceDivided)
                        {
                            // DistanceDivided adds four inner ticks at fifths of the bar, shorter
                            // than the end ticks; for a 180-pixel bar they fall at 36, 72, 108 and
                            // 144 pixels from its left end.
                            for (int i = 1; i < 5; ++i)
                            {
                                points[0].X = points[1].X = center.X - width/2 + i*width/5;
                                points[0].Y = center.Y - size*3/4;
                                points[1].Y = center.Y - size/4;
                                graphics.DrawLine(linePen, points[0], points[1]);
                            }
                        }
                        points[0].X = center.X - width/2;
                        points[1].X = center.X + width/2;
                        points[0].Y = points[1].Y = center.Y - size/2;
                        graphics.DrawLine(linePen, points[0], points[1]);
                        linePen.Dispose();
                        // The label is anchored at the centre with near vertical alignment, so it
                        // hangs below the bar.
                        DrawText(font, String.Format("{0:n0}", 100) + " " + UnitConverter.UnitToString(mapUnit), graphics, center,
                                 StringAlignment.Center, StringAlignment.Near);
                        break;
                    }
                // Nine alternating cells between -0.5 and +0.5 of the bar width, from center.Y -
                // size down to center.Y - size / 2: five narrow 4% cells, then four 20% cells, the
                // colours taking turns from color to secondColor.
                case MapScaleType.DistanceBlackWhite:
                    {
                        float size = bounds.Height*0.35f;
                        font.Size = size;
                        font.Fixation = SizeFixationType.Pixel;
                        float width = bounds.Width*0.9f;
                        Pen linePen = new Pen(color);
                        Brush primaryBrush = new SolidBrush(color);
                        Brush secondaryBrush = new SolidBrush(secondColor);
                        // left block
                        graphics.FillRectangle(primaryBrush, center.X - 0.5f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.5f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.FillRectangle(secondaryBrush, center.X - 0.46f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.46f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.FillRectangle(primaryBrush, center.X - 0.42f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.42f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.FillRectangle(secondaryBrush, center.X - 0.38f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.38f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.FillRectangle(primaryBrush, center.X - 0.34f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.34f*width, center.Y - size, 0.04f*width, 0.5f*size);
                        graphics.FillRectangle(secondaryBrush, center.X - 0.30f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.30f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        // center block
                        graphics.FillRectangle(primaryBrush, center.X - 0.1f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X - 0.1f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        // right block
                        graphics.FillRectangle(secondaryBrush, center.X + 0.10f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X + 0.1f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        graphics.FillRectangle(primaryBrush, center.X + 0.30f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        graphics.DrawRectangle(linePen, center.X + 0.3f*width, center.Y - size, 0.2f*width, 0.5f*size);
                        primaryBrush.Dispose();
                        secondaryBrush.Dispose();
                        linePen.Dispose();
                        DrawText(font, String.Format("{0:n0}", 100) + " " + UnitConverter.UnitToString(mapUnit), graphics, center,
                                 StringAlignment.Center, StringAlignment.Near);
                        break;
                    }
                // A square-wave line over the same cell boundaries as the black and white bar,
                // switching between center.Y - size / 2 and center.Y - size at each boundary.
                case MapScaleType.DistanceSnake:
                    {
                        float size = bounds.Height*0.35f;
                        font.Size = size;
                        font.Fixation = SizeFixationType.Pixel;
                        float width = bounds.Width*0.9f;
                        Pen linePen = new Pen(color);
                        PointF[] points = new PointF[20];
                        // In each group of four points, the first and last lie on the lower level
                        // and the middle two on the upper one.
                        for (int i = 0; i < 5; ++i)
                        {
                            points[4*i].Y = points[4*i + 3].Y = center.Y - 0.5f*size;
                            points[4*i + 1].Y = points[4*i + 2].Y = center.Y - size;
                        }
                        // Each pair of points shares an x, making a vertical step; following the
                        // array the line goes up at x0, across the top, down at x1, across the
                        // bottom, up at x2, and so on to the right end.
                        points[0].X = points[1].X = center.X - 0.5f*width;
                        points[2].X = points[3].X = center.X - 0.46f*width;
                        points[4].X = points[5].X = center.X - 0.42f*width;
                        points[6].X = points[7].X = center.X - 0.38f*width;
                        points[8].X = points[9].X = center.X - 0.34f*width;
                        points[10].X = points[11].X = center.X - 0.30f*width;
                        points[12].X = points[13].X = center.X - 0.10f*width;
                        points[14].X = points[15].X = center.X + 0.10f*width;
                        points[16].X = points[17].X = center.X + 0.30f*width;
                        points[18].X = points[19].X = center.X + 0.50f*width;
                        graphics.DrawLines(linePen, points);

                        linePen.Dispose();
                        DrawText(font, String.Format("{0:n0}", 100) + " " + UnitConverter.UnitToString(mapUnit), graphics, center,
                                 StringAlignment.Center, StringAlignment.Near);
                        break;
                    }
            }
        }

        /// <summary>
        /// Gives the start or end of the pen a line-end shape from the arrow description; the
        /// shape's coordinates are in multiples of the pen width. Circle, square, diamond, octagon
        /// and star are centred on the line's end, while the three arrow styles put their tip there
        /// with the body lying back along the line. Unknown and None styles get a round cap.
        /// </summary>
        private static void SetPenCap(Pen p, bool setStart, ArrowDescription arrow)
        {
            switch (arrow.Style)
            {
                case ArrowStyle.None:
                default:
                    {
                        if (setStart)
                        {
                            p.StartCap = LineCap.Round;
                        }
                        else
                        {
                            p.EndCap = LineCap.Round;
                        }
                        break;
                    }
                case ArrowStyle.Circle:
                    {
                        // Width sets the ellipse's extent across the line and Length its extent
                        // along it.
                        GraphicsPath path = new GraphicsPath();
                        path.AddEllipse(-arrow.Width/2, -arrow.Length/2, arrow.Width, arrow.Length);
                        CustomLineCap cap = new CustomLineCap(path, null);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                case ArrowStyle.Square:
                    {
                        GraphicsPath path = new GraphicsPath();
                        RectangleF bounds = new RectangleF(-arrow.Width/2, -arrow.Length/2, arrow.Width, arrow.Length);
                        path.AddRectangle(bounds);
                        CustomLineCap cap = new CustomLineCap(path, null);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                case ArrowStyle.Diamond:
                    {
                        // Diamond corners lie on the two axes at half the width and half the
                        // length.
                        GraphicsPath path = new GraphicsPath();
                        PointF[] points = new PointF[4];
                        points[0].X = 0;
                        points[0].Y = -arrow.Length/2;
                        points[1].X = arrow.Width/2;
                        points[1].Y = 0;
                        points[2].X = 0;
                        points[2].Y = arrow.Length/2;
                        points[3].X = -arrow.Width/2;
                        points[3].Y = 0;
                        path.AddLines(points);
                        path.CloseFigure();
                        CustomLineCap cap = new CustomLineCap(path, null);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                case ArrowStyle.Octagon:
                    {
                        // t = 1 / (1 + sqrt 2), about 0.414, is the side of a regular octagon
                        // relative to its width, so with Width 10 the flat edges run from -2.07 to
                        // 2.07.
                        float t = (float) (1.0f/(1.0f + Math.Sqrt(2)));
                        GraphicsPath path = new GraphicsPath();
                        PointF[] points = new PointF[8];
                        points[0].X = -arrow.Width/2*t;
                        points[0].Y = -arrow.Length/2;
                        points[1].X = arrow.Width/2*t;
                        points[1].Y = -arrow.Length/2;
                        points[2].X = arrow.Width/2;
                        points[2].Y = -arrow.Length/2*t;
                        points[3].X = arrow.Width/2;
                        points[3].Y = arrow.Length/2*t;
                        points[4].X = arrow.Width/2*t;
                        points[4].Y = arrow.Length/2;
                        points[5].X = -arrow.Width/2*t;
                        points[5].Y = arrow.Length/2;
                        points[6].X = -arrow.Width/2;
                        points[6].Y = arrow.Length/2*t;
                        points[7].X = -arrow.Width/2;
                        points[7].Y = -arrow.Length/2*t;
                        path.AddLines(points);
                        path.CloseFigure();
                        CustomLineCap cap = new CustomLineCap(path, null);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                case ArrowStyle.Star:
                    {
                        // Four pointed star with tips at the corners of the width by length box
                        // and inner points a quarter of the way out on each axis.
                        GraphicsPath path = new GraphicsPath();
                        PointF[] points = new PointF[8];
                        points[0].X = -arrow.Width/2;
                        points[0].Y = -arrow.Length/2;
                        points[1].X = 0;
                        points[1].Y = -arrow.Length/4;
                        points[2].X = arrow.Width/2;
                        points[2].Y = -arrow.Length/2;
                        points[3].X = arrow.Width/4;
                        points[3].Y = 0;
                        points[4].X = arrow.Width/2;
                        points[4].Y = arrow.Length/2;
                        points[5].X = 0;
                        points[5].Y = arrow.Length/4;
                        points[6].X = -arrow.Width/2;
                        points[6].Y = arrow.Length/2;
                        points[7].X = -arrow.Width/4;
                        points[7].Y = 0;
                        path.AddLines(points);
                        path.CloseFigure();
                        CustomLineCap cap = new CustomLineCap(path, null);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                case ArrowStyle.TriangleArrow:
                    {
                        GraphicsPath path = new GraphicsPath();
                        PointF[] points = new PointF[3];
                        points[0].X = 0;
                        points[0].Y = 0;
                        points[1].X = -arrow.Width/2;
                        points[1].Y = -arrow.Length;
                        points[2].X = arrow.Width/2;
                        points[2].Y = -arrow.Length;
                        path.AddLines(points);
                        path.CloseFigure();
                        // The base inset of half the arrow length ends the line inside the arrow
                        // head, so the stroke does not poke out past its base.
                        CustomLineCap cap = new CustomLineCap(path, null, LineCap.Flat, arrow.Length/2.0f);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                // Like the triangle but with a notch: the back edge steps in to a sixth of the
                // width at two thirds of the length.
                case ArrowStyle.FancyArrow:
                    {
                        GraphicsPath path = new GraphicsPath();
                        PointF[] points = new PointF[5];
                        points[0].X = 0;
                        points[0].Y = 0;
                        points[1].X = -arrow.Width/2;
                        points[1].Y = -arrow.Length;
                        points[2].X = -arrow.Width/6;
                        points[2].Y = -arrow.Length*2/3;
                        points[3].X = arrow.Width/6;
                        points[3].Y = -arrow.Length*2/3;
                        points[4].X = arrow.Width/2;
                        points[4].Y = -arrow.Length;
                        path.AddLines(points);
                        path.CloseFigure();
                        CustomLineCap cap = new CustomLineCap(path, null, LineCap.Flat, arrow.Length/2.0f);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
                // An open V: two slanted arms 0.85 wide at their back ends, meeting in an inner
                // point at Length / Width * 1.7 behind the tip.
                case ArrowStyle.VArrow:
                    {
                        GraphicsPath path = new GraphicsPath();
                        PointF[] points = new PointF[6];
                        points[0].X = 0;
                        points[0].Y = 0;
                        points[1].X = -arrow.Width/2;
                        points[1].Y = -arrow.Length;
                        points[2].X = -arrow.Width/2 + 0.85f;
                        points[2].Y = -arrow.Length;
                        points[3].X = 0;
                        points[3].Y = -arrow.Length/arrow.Width*1.7f;
                        points[4].X = arrow.Width/2 - 0.85f;
                        points[4].Y = -arrow.Length;
                        points[5].X = arrow.Width/2;
                        points[5].Y = -arrow.Length;
                        path.AddLines(points);
                        path.CloseFigure();
                        // The inset matches the inner point of the V, so the line ends where the
                        // two arms join; Length 6 and Width 4 give 6 / 4 * 1.7 = 2.55.
                        CustomLineCap cap = new CustomLineCap(path, null, LineCap.Round, 1.7f*arrow.Length/arrow.Width);
                        if (setStart)
                        {
                            p.StartCap = LineCap.Custom;
                            p.CustomStartCap = cap;
                        }
                        else
                        {
                            p.EndCap = LineCap.Custom;
                            p.CustomEndCap = cap;
                        }
                        cap.Dispose();
                        path.Dispose();
                        break;
                    }
            }
        }
    }
}
