/*
 * Converts the map's drawing descriptions (brushes, pens, fonts, symbols, rectangles and points)
 * into Infragistics report graphics objects, and draws text and images onto an IGraphics. Every
 * position or size passes through UnitConverter.LayoutUnitsToPoint, and every Y value is turned
 * into page height minus Y using page.Section.Size. Images made for the PDF get a Flate compressor
 * and embedding, are sealed, and are attached to the caller's FileBuffer. SupportsBrush and
 * SupportsPen report which descriptions the ToPdfBrush and ToPdfPens converters draw faithfully.
 * The overloads taking a ShadowDescription swap in the shadow colour and add the shadow offset.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using sd_img = System.Drawing.Image;
using sd_bmp = System.Drawing.Bitmap;
using sd_mf = System.Drawing.Imaging.Metafile;
using System.Drawing.Imaging;
using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;

namespace SymeLor.GeoMarketing.Backend
{
    static class PdfHelper
    {
        public const int MAX_TILE_SIZE = 2048; // adobe does not seem to print larger patterns correctly

        /// <summary>
        /// Solid, Pattern and Texture brushes are always accepted, and gradients only when they are
        /// Linear or LinearOut. Any other gradient kind would reach the solid-foreground fallback
        /// in ToPdfBrush, so it is reported as unsupported.
        /// </summary>
        public static bool SupportsBrush(BrushDescription bd)
        {
            switch (bd.Type)
            {
                case BrushType.Solid: return true;
                case BrushType.Gradient:
                    switch (bd.GradientType)
                    {
                        case GradientType.LinearOut:
                        case GradientType.Linear: return true;
                        default: return false;
                    }
                case BrushType.Pattern: return true;
                case BrushType.Texture: return true;
            }
            return false;
        }

        /// <summary>
        /// Gradient, pattern and texture brushes return straight from the switch without checking
        /// alpha. Only a Solid brush falls through to the shared tail, where a fully transparent
        /// foreground gives null, meaning "no fill".
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Brush ToPdfBrush(BrushDescription bd, FileBuffer fileBuffer)
        {
            switch (bd.Type)
            {
                case BrushType.Solid:
                    break;
                case BrushType.Gradient:
                    switch (bd.GradientType)
                    {
                        case GradientType.Linear:
                            return new LinearGradientBrush(new Infragistics.Documents.Reports.Graphics.Color(bd.Foreground), new Infragistics.Documents.Reports.Graphics.Color(bd.Background), bd.GradientAngle);
                        // LinearOut puts the background at both ends and the foreground at the
                        // midpoint. A gradient running along GradientAngle therefore peaks in the
                        // foreground colour halfway across and fades back out.
                        case GradientType.LinearOut:
                            var cb = new ColorBlend();
                            cb.Add(new Infragistics.Documents.Reports.Graphics.Color(bd.Background), 0.0f);
                            cb.Add(new Infragistics.Documents.Reports.Graphics.Color(bd.Foreground), 0.5f);
                            cb.Add(new Infragistics.Documents.Reports.Graphics.Color(bd.Background), 1.0f);
                            return new LinearGradientBrush(cb, bd.GradientAngle);
                        // Other gradient kinds are drawn as a flat fill in the foreground colour.
                        default:
                            return new SolidColorBrush(new Infragistics.Documents.Reports.Graphics.Color(bd.Foreground));
                    }
                case BrushType.Pattern:
                    // Builds an 8x8 tile from the 64-bit TextureStyle: pixel (x, y) reads bit 8*y
                    // + x. For example, pixel (3, 2) reads bit 19, and bit 63 is the bottom-right
                    // pixel.
                    using (sd_img img = new sd_bmp(8, 8))
                    {
                        ulong style = bd.TextureStyle;
                        // One byte of the pattern per row, lowest byte first; a set bit is drawn
                        // in the foreground colour.
                        for (int y = 0; y < 8; y++)
                            for (int x = 0; x < 8; x++)
                                ((sd_bmp)img).SetPixel(x, y, ((style >> (8 * y + x)) & 1UL) != 0 ? bd.Foreground : bd.Background);
                        // The second argument is the same flag DrawImage passes as perPixelAlpha.
                        // Here it is true, so the tile keeps its alpha.
                        Infragistics.Documents.Reports.Graphics.Image pdfImg = new Infragistics.Documents.Reports.Graphics.Image(img, true);
                        // Compressor and embedding preferences are set before Seal, and the image
                        // is tied to the document's FileBuffer so the tile data is written into
                        // the output.
                        pdfImg.Attach(fileBuffer);
                        pdfImg.Preferences.Compressor = new FlateCompressor();
                        pdfImg.Preferences.Embed = true;
                        pdfImg.Seal();

                        // The using block disposes the 8x8 bitmap once this return expression has
                        // been evaluated, so the brush must not depend on that bitmap afterwards.
                        return new Infragistics.Documents.Reports.Graphics.TextureBrush(pdfImg);
                    }
                case BrushType.Texture:
                    {
                        // Texture brushes load their bitmap by InternalTextureID through
                        // Tools.GetResourceTexture. They get the same compression, embedding and
                        // sealing as the pattern tile, but without the alpha flag.
                        Infragistics.Documents.Reports.Graphics.Image img = new Infragistics.Documents.Reports.Graphics.Image(Tools.GetResourceTexture(bd.InternalTextureID), false);
                        img.Attach(fileBuffer);
                        img.Preferences.Compressor = new FlateCompressor();
                        img.Preferences.Embed = true;
                        img.Seal();

                        return new Infragistics.Documents.Reports.Graphics.TextureBrush(img);
                    }
            }

            // Only Solid brushes reach this point.
            if (bd.Foreground.A == 0)
                return null;

            return new SolidColorBrush(new Infragistics.Documents.Reports.Graphics.Color(bd.Foreground));
        }


        /// <summary>
        /// The shadow brush is always a flat fill in sd.ShadowColor, whatever the source brush
        /// looks like. It is null only when the source would paint nothing: for Solid, a
        /// transparent foreground; for Gradient and Pattern, both colours transparent. A Texture
        /// never gives null.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Brush ToPdfBrush(BrushDescription bd, ShadowDescription sd)
        {
            switch (bd.Type)
            {
                case BrushType.Solid:
                    break;
                case BrushType.Gradient:
                case BrushType.Pattern:
                    if (bd.Foreground.A == 0 && bd.Background.A == 0)
                        return null;
                    return new SolidColorBrush(new Infragistics.Documents.Reports.Graphics.Color(sd.ShadowColor));
                case BrushType.Texture:
                    return new SolidColorBrush(new Infragistics.Documents.Reports.Graphics.Color(sd.ShadowColor));
            }

            if (bd.Foreground.A == 0)
                return null;

            return new SolidColorBrush(new Infragistics.Documents.Reports.Graphics.Color(sd.ShadowColor));
        }

        /// <summary>
        /// Text is filled with the font's foreground colour. A fully transparent colour returns
        /// null so the caller can skip drawing.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Brush ToPdfBrush(FontDescription fd)
        {
            if (fd.Foreground.A == 0)
                return null;

            return new SolidColorBrush(new Infragistics.Documents.Reports.Graphics.Color(fd.Foreground));
        }

        /// <summary>
        /// An invisible pen counts as supported because ToPdfPens returns an empty array for it.
        /// Any start or end arrow makes the pen unsupported. Of the three parts, only those with a
        /// non-transparent foreground or background are checked, and each of those must use one of
        /// the dash styles SupportsDashStyle accepts.
        /// </summary>
        public static bool SupportsPen(PenDescription pd)
        {
            if (pd.IsInvisible)
                return true;

            if (pd.StartArrow.Style != ArrowStyle.None ||
                pd.EndArrow.Style != ArrowStyle.None)
                return false;

            for (int i = 0; i < 3; i++)
                if (pd.Parts[i].Foreground.A != 0 || pd.Parts[i].Background.A != 0)
                    if (!SupportsDashStyle(pd.Parts[i].DashStyle))
                        return false;

            return true;
        }

        /// <summary>
        /// Returns the pens to stroke, in order, for the three parts of the description; fully
        /// transparent parts add nothing. A solid part gives one foreground pen. A dashed part
        /// gives two: a solid background pen first and the dashed foreground pen second, so the
        /// gaps between dashes show the background colour. The result holds zero to six pens.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Pen[] ToPdfPens(PenDescription pd)
        {
            if (pd.IsInvisible)
                return new Infragistics.Documents.Reports.Graphics.Pen[0];

            var l = new System.Collections.Generic.List<Infragistics.Documents.Reports.Graphics.Pen>();

            for (int i = 0; i < 3; i++)
                if (pd.Parts[i].Foreground.A != 0 || pd.Parts[i].Background.A != 0)
                {
                    Infragistics.Documents.Reports.Graphics.DashStyle dashStyle = ToPdfDashStyle(pd.Parts[i].DashStyle);
                    // The choice is made on the mapped style. Any RegioDashStyle that
                    // ToPdfDashStyle sends to Solid, including unlisted values, takes the
                    // single-pen branch.
                    if (dashStyle != Infragistics.Documents.Reports.Graphics.DashStyle.Solid)
                    {
                        Infragistics.Documents.Reports.Graphics.Pen p = new Infragistics.Documents.Reports.Graphics.Pen(new Infragistics.Documents.Reports.Graphics.Color(pd.Parts[i].Background));
                        // Width is PercentWidth percent of pd.Size, converted to points, with a
                        // floor of 0.01. For example, Size 40 and PercentWidth 50 give 20 layout
                        // units before conversion. A part whose width comes out as zero still gets
                        // a hairline pen.
                        p.Width = Math.Max(0.01f, (float)UnitConverter.LayoutUnitsToPoint(pd.Parts[i].PercentWidth * pd.Size / 100));
                        // Round joins and caps are used for every pen, so the background and
                        // foreground strokes of a dashed part end in the same shape.
                        p.Join = LineJoin.Round;
                        p.Cap = LineCap.Round;
                        l.Add(p);

                        p = new Infragistics.Documents.Reports.Graphics.Pen(new Infragistics.Documents.Reports.Graphics.Color(pd.Parts[i].Foreground));
                        p.Width = Math.Max(0.01f, (float)UnitConverter.LayoutUnitsToPoint(pd.Parts[i].PercentWidth * pd.Size / 100));
                        p.Join = LineJoin.Round;
                        p.Cap = LineCap.Round;
                        p.Style = dashStyle;
                        l.Add(p);
                    }
                    else
                    {
                        Infragistics.Documents.Reports.Graphics.Pen p = new Infragistics.Documents.Reports.Graphics.Pen(new Infragistics.Documents.Reports.Graphics.Color(pd.Parts[i].Foreground));
                        p.Width = Math.Max(0.01f, (float)UnitConverter.LayoutUnitsToPoint(pd.Parts[i].PercentWidth * pd.Size / 100));
                        p.Join = LineJoin.Round;
                        p.Cap = LineCap.Round;
                        l.Add(p);
                    }
                }

            return l.ToArray();
        }

        /// <summary>
        /// Only these five styles are reported as supported, even though ToPdfDashStyle maps more.
        /// Placeholder, sized and beeline styles make SupportsPen return false.
        /// </summary>
        private static bool SupportsDashStyle(RegioDashStyle regioDashStyle)
        {
            switch (regioDashStyle)
            {
                case RegioDashStyle.Solid:
                case RegioDashStyle.Fine:
                case RegioDashStyle.Dash:
                case RegioDashStyle.Dot:
                case RegioDashStyle.DashDot:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The default label shares the Solid case, so any value not listed draws as a solid line.
        /// Several styles fold onto one library style; for instance, Large, Medium, Dash and
        /// Beeline all become Dash, and Fine becomes DashDotDot.
        /// </summary>
        private static Infragistics.Documents.Reports.Graphics.DashStyle ToPdfDashStyle(RegioDashStyle regioDashStyle)
        {
            switch (regioDashStyle)
            {
                default:
                case RegioDashStyle.Solid:
                    return Infragistics.Documents.Reports.Graphics.DashStyle.Solid;
                case RegioDashStyle.Large:
                case RegioDashStyle.Medium:
                case RegioDashStyle.Medium_Fine_Placeholder:
                case RegioDashStyle.Dash:
                case RegioDashStyle.Beeline:
                    return Infragistics.Documents.Reports.Graphics.DashStyle.Dash;
                case RegioDashStyle.Small:
                case RegioDashStyle.Dot:
                    return Infragistics.Documents.Reports.Graphics.DashStyle.Dot;
                case RegioDashStyle.Small_Fine_Placeholder:
                case RegioDashStyle.DashDot:
                case RegioDashStyle.DashDot_Fine_Placeholder:
                    return Infragistics.Documents.Reports.Graphics.DashStyle.DashDot;
                case RegioDashStyle.Fine:
                case RegioDashStyle.Beeline_Fine_Placeholder:
                    return Infragistics.Documents.Reports.Graphics.DashStyle.DashDotDot;
            }
        }

        /// <summary>
        /// The shadow outline is a single undashed pen in the shadow colour. Its width comes from
        /// part 0 only, with the same 0.01 floor as ToPdfPens, so wider inner or outer parts do not
        /// widen the shadow. An invisible pen gives null.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Pen ToPdfPen(PenDescription pd, ShadowDescription sd)
        {
            if (pd.IsInvisible)
                return null;

            Infragistics.Documents.Reports.Graphics.Pen p = new Infragistics.Documents.Reports.Graphics.Pen(new Infragistics.Documents.Reports.Graphics.Color(sd.ShadowColor));
            p.Width = Math.Max(0.01f, (float)UnitConverter.LayoutUnitsToPoint(pd.Parts[0].PercentWidth * pd.Size / 100));
            p.Join = LineJoin.Round;
            p.Cap = LineCap.Round;
            return p;
        }

        /// <summary>
        /// The layout-unit font size is converted to points. The font is marked for embedding with
        /// subsetting, so only the glyphs that are used go into the PDF.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Font ToPdfFont(FontDescription fd)
        {
            return new Infragistics.Documents.Reports.Graphics.Font(fd.FontFamily, (float)UnitConverter.LayoutUnitsToPoint(fd.Size), ToPdfFontStyle(fd.Style))
                {
                    Preferences = 
                    {
                        Embed = true,
                        Subset = true
                    }
                };
        }

        /// <summary>
        /// Starts from the zero value and ORs in each of the four System.Drawing style flags that
        /// is set. Regular therefore maps to the empty style, and Bold | Underline maps to Bold |
        /// Underline.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.FontStyle ToPdfFontStyle(System.Drawing.FontStyle sdStyle)
        {
            Infragistics.Documents.Reports.Graphics.FontStyle ret = new Infragistics.Documents.Reports.Graphics.FontStyle();

            if ((sdStyle & System.Drawing.FontStyle.Bold) != 0)
                ret |= Infragistics.Documents.Reports.Graphics.FontStyle.Bold;
            if ((sdStyle & System.Drawing.FontStyle.Italic) != 0)
                ret |= Infragistics.Documents.Reports.Graphics.FontStyle.Italic;
            if ((sdStyle & System.Drawing.FontStyle.Underline) != 0)
                ret |= Infragistics.Documents.Reports.Graphics.FontStyle.Underline;
            if ((sdStyle & System.Drawing.FontStyle.Strikeout) != 0)
                ret |= Infragistics.Documents.Reports.Graphics.FontStyle.StrikeOut;

            return ret;
        }

        /// <summary>
        /// A bound symbol is loaded from the symbol project's resource under SymbolKey. If no
        /// EmbeddedResource is found, or the symbol is unbound, sd.OriginalImage is used instead.
        /// Either way, the image is recoloured when a variable colour is set and the original
        /// colour is not requested, and symSize receives the drawn size in points from CalcSize.
        /// </summary>
        public static sd_img GetSymbolImage(SymbolDescription sd, IProject symbolProject, Map map, out SizeF symSize)
        {
            if (sd.IsBound)
            {
                EmbeddedResource symbol = symbolProject.GetResource(sd.SymbolKey) as EmbeddedResource;
                if (symbol != null)
                {
                    // The stream is left open because the image keeps reading from it for its
                    // whole lifetime.
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(symbol.Data);
                    {
                        // FromStream may return a bitmap or a metafile, and ColorConvert handles
                        // both.
                        sd_img ret = sd_img.FromStream(ms);
                        if (sd.UsesVariableColor && !sd.UsesOriginalColor)
                            ret = ColorConvert(ret, sd.VariableColor, sd.Color);
                        symSize = CalcSize(ret, sd, map);

                        return ret;
                    }
                }

            }

            // ColorConvert edits a bitmap in place and disposes a metafile it replaces. The image
            // returned here can therefore be the description's own OriginalImage object, altered
            // or superseded.
            sd_img img = sd.OriginalImage;
            if (sd.UsesVariableColor && !sd.UsesOriginalColor)
                img = ColorConvert(img, sd.VariableColor, sd.Color);

            symSize = CalcSize(img, sd, map);

            return img;
        }

        /// <summary>
        /// Scales the image so its longer side equals the symbol size in points, keeping the aspect
        /// ratio. A Geo-fixed size is first turned into layout units by the map. For example,
        /// bounds of 40x20 and a size of 10 pt give 10x5, and bounds of 20x40 give 5x10. Square
        /// bounds take the else branch and become size x size.
        /// </summary>
        private static SizeF CalcSize(sd_img img, SymbolDescription sd, Map map)
        {
            GraphicsUnit graphicsUnit = GraphicsUnit.World;
            RectangleF bounds = img.GetBounds(ref graphicsUnit);
            SizeF ret = new SizeF(bounds.Width, bounds.Height);
            float size = (float)sd.Size;
            if (sd.Fixation == SizeFixationType.Geo)
                size = (float)map.GeoToLayout(size);
            size = (float)UnitConverter.LayoutUnitsToPoint(size);
            if (ret.Width > ret.Height)
            {
                ret.Height = size * ret.Height / ret.Width;
                ret.Width = size;
            }
            else
            {
                ret.Width = size * ret.Width / ret.Height;
                ret.Height = size;
            }

            return ret;
        }

        /// <summary>
        /// Replaces every occurrence of sourceColor with targetColor; equal colours return the
        /// input untouched. A bitmap is modified in place and returned as the same object. Any
        /// other image is treated as a metafile: it is re-recorded into a new EMF with a colour
        /// remap, the input is disposed, and the new metafile is returned. Callers must then use
        /// only the return value.
        /// </summary>
        public static unsafe sd_img ColorConvert(sd_img image, System.Drawing.Color sourceColor, System.Drawing.Color targetColor)
        {
            if (sourceColor == targetColor)
                return image;

            if (image is sd_bmp)
            {
                int sourceArgb = sourceColor.ToArgb();
                int targetArgb = targetColor.ToArgb();
                var img = (sd_bmp)image;

                // Locking as 32bpp ARGB lets each pixel be read and written as one int, in the
                // same form that Color.ToArgb produces.
                BitmapData data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                for (int y = 0; y < img.Height; y++)
                {
                    // Each row starts at Scan0 plus y times Stride, not y times Width*4, so
                    // addressing follows the locked buffer's own row layout.
                    int* scan = (int*)(((byte*)data.Scan0.ToPointer()) + y * data.Stride);
                    for (int x = 0; x < img.Width; x++)
                        if (scan[x] == sourceArgb)
                            scan[x] = targetArgb;
                }

                img.UnlockBits(data);
            }
            else
            {
                sd_mf mf = (sd_mf)image;
                sd_mf ret = null;
                // A 1x1 bitmap, set to the metafile's resolution, supplies only the reference
                // device context the new metafile is recorded against.
                using (sd_bmp bitmap = new sd_bmp(1, 1, PixelFormat.Format32bppArgb))
                {
                    bitmap.SetResolution(mf.HorizontalResolution, mf.VerticalResolution);
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        IntPtr hdc = graphics.GetHdc();
                        try
                        {
                            // Bounds are requested in Document units, and the unit GetBounds hands
                            // back is cast to MetafileFrameUnit. The two enums share numeric
                            // values for the Pixel, Point, Inch, Document and Millimeter units.
                            GraphicsUnit graphicsUnit = GraphicsUnit.Document;
                            RectangleF bounds = mf.GetBounds(ref graphicsUnit);
                            MetafileFrameUnit frameUnit = (MetafileFrameUnit)graphicsUnit;
                            ret = new sd_mf(hdc, bounds, frameUnit, EmfType.EmfOnly);
                            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(ret))
                            {
                                g.Clear(System.Drawing.Color.Transparent);
                                // The three points are the upper-left, upper-right and lower-left
                                // corners of the destination. They equal the source bounds, so the
                                // drawing is copied at the same size and position.
                                PointF[] ptRect = { new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top), new PointF(bounds.Left, bounds.Bottom) };
                                using (ImageAttributes imageAttributes = new ImageAttributes())
                                {
                                    System.Drawing.Imaging.ColorMap colorMap = new ColorMap();
                                    colorMap.OldColor = sourceColor;
                                    colorMap.NewColor = targetColor;
                                    imageAttributes.SetRemapTable(new ColorMap[] { colorMap });
                                    // The remap table applies the colour swap while the old
                                    // metafile is played into the new one. As with bitmaps, only
                                    // exact colour matches change.
                                    g.DrawImage(mf, ptRect, bounds, graphicsUnit, imageAttributes);
                                    g.Flush();
                                }
                            }
                        }
                        finally
                        {
                            // The device context is released in finally because the reference
                            // Graphics cannot be used or disposed correctly while its HDC is still
                            // held, including after an exception.
                            graphics.ReleaseHdc();
                        }
                    }
                }
                // Disposing here ends the input metafile's life, so the caller's reference to it
                // must not be used again.
                mf.Dispose();
                return ret;
            }

            return image;
        }

        /// <summary>
        /// Left, width and height are converted directly. The top edge becomes page height minus
        /// Top. For example, on a page 1000 layout units high, Top 200 becomes 800 before
        /// conversion to points.
        /// </summary>
        public static System.Drawing.RectangleF ToPdfCoords(RECTANGLE rect, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;
            return new System.Drawing.RectangleF((float)UnitConverter.LayoutUnitsToPoint(rect.Left),
                                          (float)UnitConverter.LayoutUnitsToPoint((pageSize.Height - rect.Top)),
                                          (float)UnitConverter.LayoutUnitsToPoint(rect.AbsWidth),
                                          (float)UnitConverter.LayoutUnitsToPoint(rect.AbsHeight));
        }

        public static System.Drawing.RectangleF ToPdfCoords(RectF rect, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;
            return new System.Drawing.RectangleF((float)UnitConverter.LayoutUnitsToPoint(rect.Left),
                                          (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - rect.Top),
                                          (float)UnitConverter.LayoutUnitsToPoint(rect.AbsWidth),
                                          (float)UnitConverter.LayoutUnitsToPoint(rect.AbsHeight));
        }

        /// <summary>
        /// Converts the rectangle's absolute size from layout units to inches, multiplies by dpi
        /// and rounds. For example, a rectangle 2 inches wide at 300 dpi gives 600 pixels.
        /// </summary>
        public static System.Drawing.Size ToPixelSize(RECTANGLE rect, int dpi)
        {
            return new System.Drawing.Size
            {
                Width = (int)Math.Round(UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, rect.AbsWidth) * dpi),
                Height = (int)Math.Round(UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, rect.AbsHeight) * dpi)
            };
        }

        public static System.Drawing.Size ToPixelSize(RectF rect, int dpi)
        {
            return new System.Drawing.Size
            {
                Width = (int)Math.Round(UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, rect.AbsWidth) * dpi),
                Height = (int)Math.Round(UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, rect.AbsHeight) * dpi)
            };
        }

        /// <summary>
        /// Applies the same transform as the rectangle overloads to a single point: X is converted
        /// as is, and Y becomes page height minus Y before conversion.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Point ToPdfCoords(System.Drawing.Point p, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;
            return new Infragistics.Documents.Reports.Graphics.Point(
                (float)UnitConverter.LayoutUnitsToPoint(p.X),
                (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - p.Y));
        }

        public static Infragistics.Documents.Reports.Graphics.Point ToPdfCoords(System.Drawing.PointF p, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;
            return new Infragistics.Documents.Reports.Graphics.Point(
                (float)UnitConverter.LayoutUnitsToPoint(p.X),
                (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - p.Y));
        }

        /// <summary>
        /// The page size is read once and every point is mapped as in the single-point overload.
        /// The output keeps the input's order and length, and an empty array gives an empty array.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Point[] ToPdfCoords(System.Drawing.Point[] coords, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;

            Infragistics.Documents.Reports.Graphics.Point[] ret = new Infragistics.Documents.Reports.Graphics.Point[coords.Length];
            for (int i = 0; i < coords.Length; i++)
                ret[i] = new Infragistics.Documents.Reports.Graphics.Point((float)UnitConverter.LayoutUnitsToPoint(coords[i].X),
                                                               (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - coords[i].Y));
            return ret;
        }

        public static Infragistics.Documents.Reports.Graphics.Point[] ToPdfCoords(System.Drawing.PointF[] coords, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;

            Infragistics.Documents.Reports.Graphics.Point[] ret = new Infragistics.Documents.Reports.Graphics.Point[coords.Length];
            for (int i = 0; i < coords.Length; i++)
                ret[i] = new Infragistics.Documents.Reports.Graphics.Point(
                    (float)UnitConverter.LayoutUnitsToPoint(coords[i].X),
                    (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - coords[i].Y));
            return ret;
        }

        /// <summary>
        /// The shadow offset is added to Left, and Offset.Y is added after the flip rather than
        /// subtracted from Top. For example, with page height 1000, Top 200 and offset (5, 5), the
        /// result has Left + 5 and a Y of 805 before conversion. Width and height are unchanged.
        /// </summary>
        public static System.Drawing.RectangleF ToPdfCoords(RECTANGLE rect, ShadowDescription sd, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;
            return new System.Drawing.RectangleF(
                (float)UnitConverter.LayoutUnitsToPoint(rect.Left + sd.Offset.X),
                (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - rect.Top + sd.Offset.Y),
                (float)UnitConverter.LayoutUnitsToPoint(rect.AbsWidth),
                (float)UnitConverter.LayoutUnitsToPoint(rect.AbsHeight));
        }

        public static System.Drawing.RectangleF ToPdfCoords(RectF rect, ShadowDescription sd, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;
            return new System.Drawing.RectangleF(
                (float)UnitConverter.LayoutUnitsToPoint(rect.Left + sd.Offset.X),
                (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - rect.Top + sd.Offset.Y),
                (float)UnitConverter.LayoutUnitsToPoint(rect.AbsWidth),
                (float)UnitConverter.LayoutUnitsToPoint(rect.AbsHeight));
        }

        /// <summary>
        /// Every point is shifted by the shadow offset in the same way as the rectangle shadow
        /// overloads: X before conversion, and Y added after the flip.
        /// </summary>
        public static Infragistics.Documents.Reports.Graphics.Point[] ToPdfCoords(System.Drawing.Point[] coords, ShadowDescription sd, IPage page)
        {
            System.Drawing.Size pageSize = page.Section.Size;

            Infragistics.Documents.Reports.Graphics.Point[] ret = new Infragistics.Documents.Reports.Graphics.Point[coords.Length];
            for (int i = 0; i < coords.Length; i++)
                ret[i] = new Infragistics.Documents.Reports.Graphics.Point(
                    (float)UnitConverter.LayoutUnitsToPoint(coords[i].X + sd.Offset.X),
                    (float)UnitConverter.LayoutUnitsToPoint(pageSize.Height - coords[i].Y + sd.Offset.Y));
            return ret;
        }

        /// <summary>
        /// Splits the text on line breaks, treating CRLF and LF alike, and draws each line
        /// separately. Lines are spaced 1.15 times the font size apart. Horizontal alignment is
        /// worked out per line from that line's measured width. Vertical alignment shifts the whole
        /// block so the anchor sits at its top, middle or bottom.
        /// </summary>
        public static void DrawText(IGraphics igraphics, Infragistics.Documents.Reports.Graphics.Font font, string text, Infragistics.Documents.Reports.Graphics.Point textAnchor, ContentAlignment alignment)
        {
            // The font is set before any GetStringWidth call, so widths are measured in the font
            // being drawn.
            igraphics.Font = font;
            float verticalStep = font.Size * 1.15f;

            text = text.Replace("\r\n", "\n");
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                float w = igraphics.GetStringWidth(lines[i]);
                // Each line starts from a fresh clone, so the caller's anchor is never changed and
                // earlier lines' shifts do not build up.
                Infragistics.Documents.Reports.Graphics.Point pointAnchor = textAnchor.Clone();
                switch (alignment)
                {
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.BottomLeft:
                        break;

                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.BottomCenter:
                        pointAnchor.X -= 0.5f * w;
                        break;

                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.TopRight:
                    case ContentAlignment.BottomRight:
                        pointAnchor.X -= w;
                        break;
                }

                switch (alignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        pointAnchor.Y += verticalStep * i;
                        break;

                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.MiddleCenter:
                        // The block is shifted back by half its total height. For example, three
                        // lines at size 10 have a step of 11.5, so the lines sit at -17.25, -5.75
                        // and +5.75 from the anchor.
                        pointAnchor.Y += (-verticalStep * (float)lines.Length / 2) + verticalStep * i;
                        break;

                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        // The block is shifted back by its full height. With the same three lines,
                        // the offsets are -34.5, -23 and -11.5, so the last line sits one step
                        // before the anchor.
                        pointAnchor.Y += (-verticalStep * (float)lines.Length) + verticalStep * i;
                        break;
                }

                igraphics.DrawString(pointAnchor.X, pointAnchor.Y, lines[i]);
            }
        }

        /// <summary>
        /// Draws an image into a rectangle given in points. A metafile that needs per-pixel alpha,
        /// or an image finer than dpi, is first rendered to a temporary bitmap at dpi. The result
        /// is wrapped as a compressed, embedded PDF image attached to the FileBuffer. A key colour
        /// with non-zero alpha is passed on for the colour-keyed draw. Only the temporary bitmap is
        /// disposed here; the caller's image is left alone.
        /// </summary>
        public static void DrawImage(sd_img sdImg, IGraphics igraphics, System.Drawing.RectangleF rect, System.Drawing.Color keyColor, float alpha, int dpi, FileBuffer fileBuffer, bool perPixelAlpha)
        {
            sd_bmp bitmap = null;
            // Pixels per point, times 72, gives pixels per inch, and the smaller axis decides. For
            // example, a 3000-pixel-wide image in a 144-pt rectangle gives about 1500 dpi. At a
            // requested 300 dpi it is resampled to 600 pixels wide.
            float effectiveDpi = Math.Min(sdImg.Width / rect.Width, sdImg.Height / rect.Height) * 72;
            if (((sdImg is sd_mf) && perPixelAlpha) || (effectiveDpi > dpi))
            {
                System.Drawing.Size pixelSize = new System.Drawing.Size
                {
                    Width = (int)Math.Round(UnitConverter.Convert(InternalLengthUnit.Point, LayoutLengthUnit.Inch, rect.Width) * dpi),
                    Height = (int)Math.Round(UnitConverter.Convert(InternalLengthUnit.Point, LayoutLengthUnit.Inch, rect.Height) * dpi)
                };
                // A target that rounds to zero pixels on either axis is skipped entirely, with
                // nothing drawn.
                if (pixelSize.Width <= 0 || pixelSize.Height <= 0) return;
                bitmap = new sd_bmp(pixelSize.Width, pixelSize.Height, PixelFormat.Format32bppArgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    g.Clear(System.Drawing.Color.Transparent);
                    // The temporary bitmap is cleared to transparent first, so the areas the image
                    // leaves empty keep zero alpha.
                    g.DrawImage(sdImg, new System.Drawing.Rectangle(0, 0, pixelSize.Width, pixelSize.Height));
                }
                sdImg = bitmap;
            }

            // From here on, sdImg is either the caller's image or the resampled bitmap, and
            // perPixelAlpha decides whether the PDF image keeps its alpha.
            Infragistics.Documents.Reports.Graphics.Image img = new Infragistics.Documents.Reports.Graphics.Image(sdImg, perPixelAlpha);
            img.Preferences.Compressor = new FlateCompressor();
            img.Preferences.Embed = true;
            img.Seal();
            img.Attach(fileBuffer);
            if (keyColor.A != 0)
                igraphics.DrawImage(img, rect.X, rect.Y, rect.Width, rect.Height, new Infragistics.Documents.Reports.Graphics.Color(keyColor), alpha);
            else
                igraphics.DrawImage(img, rect.X, rect.Y, rect.Width, rect.Height, alpha);

            // The temporary bitmap is disposed only after DrawImage has consumed the PDF image
            // built from it.
            if (bitmap != null)
                bitmap.Dispose();
        }
    }
}
