/*
 * Defines the blocks a map legend is built from: a text line, an empty spacer row and the samples
 * shown in the legend's signature column (plain, multi-layer, cube, sphere, pie and ring brush
 * fills, a pen line and a symbol image). Each block measures itself in layout units in CalcSize
 * and stores its placed rectangle in _position during DoLayout. The three outputs read that
 * rectangle, so layout has to run before them: Draw renders on screen through DrawManager, DrawPdf
 * writes into a PDF through IGraphics and PdfHelper, and ConvertToLayoutElement turns the block
 * into editable layout elements. Sample sizes all derive from the layout height of the legend's
 * Normal font. Samples share one column through CalcSignatureWidth, SignatureWidth and
 * AlignSignatures.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Shared;

    using IGraphics = Infragistics.Documents.Reports.Graphics.IGraphics;
    using PaintMode = Infragistics.Documents.Reports.Graphics.PaintMode;

    /// <summary>
    /// A line of legend text in one of the legend's text styles. The text may hold line breaks.
    /// An update callback makes the text editable in the layout.
    /// </summary>
    public class TextLegendBlock : MapLegendBlock
    {
        /// <summary>
        /// Never null: the constructor turns a null text into an empty string, so measuring and
        /// drawing need no null check.
        /// </summary>
        private string _text;
        private LegendTextStyle _style;
        private StringAlignment _alignment;
        /// <summary>
        /// The edit callback; while it is null GetTextEditInfo offers no editing for this block.
        /// </summary>
        private MapLegendTextEditInfo.UpdateTextDelegate _update;

        /// <summary>
        /// Without an update callback the text can't be edited.
        /// </summary>
        public TextLegendBlock(string text, LegendTextStyle style, StringAlignment alignment)
            : this(text, style, alignment, null)
        {
        }

        public TextLegendBlock(string text, LegendTextStyle style, StringAlignment alignment, MapLegendTextEditInfo.UpdateTextDelegate update)
        {
            _text = text ?? string.Empty;
            _style = style;
            _alignment = alignment;
            _update = update;
        }

        /// <summary>
        /// A free legend text; with the Individual style it is drawn in its own font and
        /// alignment instead of those of the legend.
        /// </summary>
        public TextLegendBlock(string text, LegendTextStyle style, StringAlignment alignment, MapLegendTextEditInfo.UpdateTextDelegate update,
                               StringAlignment individualAlignment, FontDescription individualFont)
            : this(text, style, style == LegendTextStyle.Individual ? individualAlignment : alignment, update)
        {
            // The font is stored whatever the style, but LayoutFont uses it only when the style is
            // Individual.
            _individualFont = individualFont;
        }

        /// <summary>
        /// Stays null for the other constructors, so even an Individual style then falls back to
        /// the legend's font.
        /// </summary>
        private FontDescription? _individualFont;

        /// <summary>
        /// The style's font with its size in layout units, so measuring and drawing agree.
        /// </summary>
        private FontDescription LayoutFont(MapLegendElement legend)
        {
            // The individual font wins only when the style is Individual and a font was given; in
            // every other case the legend's font for the style is used.
            FontDescription fd = _style == LegendTextStyle.Individual && _individualFont.HasValue ? _individualFont.Value : legend.GetFont(_style);
            // Must come before the next line: LayoutSize converts using the font's original
            // fixation, and setting Fixation first would convert with the wrong one.
            fd.Size = legend.LayoutSize(fd.Size, fd.Fixation);
            // Marks the size as already being in layout units, matching the value converted above.
            fd.Fixation = SizeFixationType.Layout;
            return fd;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            // Measured at the origin with no rotation and top-left anchoring, so only the extent
            // counts; Ceiling rounds fractions up (12.2 by 30.6 becomes 13 by 31) so the box never
            // ends up smaller than the text.
            RectF box = DrawManager.GetLayoutTextBoundingRect(new PointF(0, 0), 0.0f, _text, ContentAlignment.TopLeft, LayoutFont(legend));
            _size = new Size((int)Math.Ceiling(box.AbsWidth), (int)Math.Ceiling(box.AbsHeight));
        }

        public override void DoLayout(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            // Recomputes the size itself, so DoLayout doesn't depend on an earlier CalcSize call.
            CalcSize(legend, rect, signatureWidth);
            // Horizontal placement follows the text alignment; vertically the block sits at the
            // near edge of the given rectangle.
            _position = GetFinalPosition(legend, rect, _alignment, StringAlignment.Near);
        }

        /// <summary>
        /// Maps the horizontal alignment to a top-anchored content alignment; Near and any other
        /// value give TopLeft.
        /// </summary>
        private ContentAlignment TextAlignment
        {
            get
            {
                switch (_alignment)
                {
                    case StringAlignment.Center: return ContentAlignment.TopCenter;
                    case StringAlignment.Far: return ContentAlignment.TopRight;
                    default: return ContentAlignment.TopLeft;
                }
            }
        }

        /// <summary>
        /// The point on the top edge of _position that matches TextAlignment, so text drawn there
        /// with that alignment fills the laid-out box. Example: Left 100, Right 200, Top 50 and
        /// Center give (150, 50).
        /// </summary>
        private Point Anchor
        {
            get
            {
                switch (_alignment)
                {
                    case StringAlignment.Center: return new Point((_position.Left + _position.Right) / 2, _position.Top);
                    case StringAlignment.Far: return new Point(_position.Right, _position.Top);
                    default: return new Point(_position.Left, _position.Top);
                }
            }
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            // A single font slot; the trailing 0 of the draw call selects it.
            drawManager.InitFonts(1);
            drawManager.SetupFont(0, LayoutFont(legend));
            drawManager.DrawTextAtLayoutPoint(Anchor, 0.0f, _text, TextAlignment, 0);
        }

        public override void DrawPdf(MapLegendElement mapLegendElement, Map map, IGraphics igraphics, int dpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            // The PDF uses the same layout font as measurement, so the output matches the computed
            // size.
            FontDescription fd = LayoutFont(mapLegendElement);
            Infragistics.Documents.Reports.Graphics.Font font = PdfHelper.ToPdfFont(fd);
            igraphics.Font = font;
            igraphics.Brush = PdfHelper.ToPdfBrush(fd);
            // The anchor is converted to PDF coordinates against the legend's page, and the same
            // alignment keeps the text at the side of the box it was laid out to.
            PdfHelper.DrawText(igraphics, font, _text, PdfHelper.ToPdfCoords(Anchor, mapLegendElement.Page), TextAlignment);
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            // The layout element takes over the laid-out rectangle, the text and the layout font,
            // and the alignment is set on it next.
            TextElement te = new TextElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, _position, _text, LayoutFont(legend), -1, 0);
            te.Alignment = TextAlignment;
            return te;
        }

        internal override MapLegendTextEditInfo GetTextEditInfo(Point layoutPos, MapLegendElement mapLegendElement)
        {
            // Null means this block offers no editing at the point: either it has no callback or
            // the point lies outside its rectangle.
            if (_update == null || !_position.IsPointInsideL(layoutPos))
            {
                return null;
            }
            MapLegendTextEditInfo info = new MapLegendTextEditInfo();
            info.LayoutRectangle = _position;
            info.Font = LayoutFont(mapLegendElement);
            info.Text = _text;
            info.Update = _update;
            return info;
        }

        internal override void DisableEditing()
        {
            // After this, GetTextEditInfo returns null for every point.
            _update = null;
        }
    }

    /// <summary>
    /// An empty row that separates the blocks of two presentations in a legend: half a normal
    /// line high.
    /// </summary>
    public class SpacerLegendBlock : MapLegendBlock
    {
        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            // The spacer is half a Normal line high and has no width.
            FontDescription fd = legend.GetFont(LegendTextStyle.Normal);
            // Example: a Normal font of 11 layout units gives 5.5, rounded up to 6.
            _size = new Size(0, (int)Math.Ceiling(legend.LayoutSize(fd.Size, fd.Fixation) / 2));
        }

        public override void DoLayout(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            CalcSize(legend, rect, signatureWidth);
            // A zero-width box whose bottom is Top minus the height: layout y grows upward, so the
            // spacer reaches down from the rectangle's top.
            _position = new RECTANGLE(rect.Left, rect.Top, rect.Left, rect.Top - _size.Height);
        }

        /// <summary>
        /// Nothing to draw; the spacer only takes up room.
        /// </summary>
        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
        }

        /// <summary>
        /// Nothing to write to the PDF.
        /// </summary>
        public override void DrawPdf(MapLegendElement mapLegendElement, Map map, IGraphics igraphics, int dpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            // An empty group, so the conversion still yields an element but one without content.
            return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, new ILayoutElement[0], -1);
        }
    }

    /// <summary>
    /// Base of the samples (brush, pen, symbol, ...) in the first column of a legend table. All
    /// samples of a legend share one signature column: AlignSignatures gives each the common left
    /// edge and width.
    /// </summary>
    public abstract class SignatureLegendBlock : MapLegendBlock
    {
        /// <summary>
        /// The height of a normal legend line in layout units, the unit of all sample sizes.
        /// </summary>
        protected static int LineHeight(MapLegendElement legend)
        {
            // Every sample size is derived from this height.
            FontDescription fd = legend.GetFont(LegendTextStyle.Normal);
            // At least 1 so no sample gets a zero size; example: 10.3 layout units becomes 11.
            return Math.Max(1, (int)Math.Ceiling(legend.LayoutSize(fd.Size, fd.Fixation)));
        }

        /// <summary>
        /// The signature width is the sample's own CalcSize width, measured with a signature width
        /// of 0.
        /// </summary>
        public override void CalcSignatureWidth(MapLegendElement legend, RECTANGLE rect)
        {
            CalcSize(legend, rect, 0);
        }

        public override int SignatureWidth
        {
            // Negative widths count as 0 when the common column width is worked out.
            get { return Math.Max(0, _size.Width); }
        }

        public override int SignatureLeft
        {
            get { return _position.Left; }
        }

        /// <summary>
        /// Moves the block to the shared column's left edge and widens it to the column, never
        /// narrowing it below its own width.
        /// </summary>
        public override void AlignSignatures(int left, int signatureWidth)
        {
            _position.Left = left;
            // Example: left 20, column width 30, own width 22 gives Right 50; an own width of 40
            // gives Right 60.
            _position.Right = left + Math.Max(signatureWidth, _size.Width);
        }

        /// <summary>
        /// The sample box: the block's size, centred in the signature column and at the top of
        /// its row.
        /// </summary>
        protected virtual RECTANGLE SampleRectangle(MapLegendElement legend)
        {
            // Centred horizontally in the block's position and at the near (top) edge vertically.
            return GetFinalPosition(legend, StringAlignment.Center, StringAlignment.Near);
        }

        public override void DrawPdf(MapLegendElement mapLegendElement, Map map, IGraphics igraphics, int dpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            // Fallback for samples without a vector PDF form: the sample is written as a bitmap.
            DrawPdfBitmap(mapLegendElement, igraphics, dpi, fileBuffer);
        }

        /// <summary>
        /// Fills and outlines the given layout polygon parts with brush 0 and pen 0.
        /// </summary>
        protected static unsafe void DrawLayoutParts(DrawManager drawManager, DrawManagerBuffer buffer, BrushDescription brush, PenDescription pen, IList<Point[]> parts)
        {
            // Brush and pen slot 0 are set up, ClearObject starts a new object and each part is
            // closed with EndPart, so all parts form one object; in the DrawObject calls in this
            // file the first argument picks the pen, the third the brush and -1 leaves one out.
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, brush);
            drawManager.InitPens(1);
            drawManager.SetupPen(0, pen);
            drawManager.ClearObject(buffer);
            foreach (Point[] part in parts)
            {
                // Pinning keeps the array in place while its pointer is passed to AddLayoutPoints.
                fixed (Point* p = part)
                {
                    drawManager.AddLayoutPoints(p, part.Length, buffer);
                }
                drawManager.EndPart(buffer);
            }
            drawManager.DrawObject(0, -1, 0, buffer);
        }

        /// <summary>
        /// A closed layout polygon as an editable layout element with the given brush and pen.
        /// </summary>
        protected static LayoutElement CreatePolygonElement(MapLegendElement legend, Point[] points, BrushDescription brush, PenDescription pen)
        {
            // Repeats the first point at the end to close the ring: 4 corners become 5 points.
            // Points must hold at least one point.
            Point[] closed = new Point[points.Length + 1];
            Array.Copy(points, closed, points.Length);
            closed[points.Length] = points[0];
            PolygonElement pe = new PolygonElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, closed, -1);
            pe.Brush = brush;
            pe.Pen = pen;
            return pe;
        }
    }

    /// <summary>
    /// A rectangle filled with a brush: two lines wide and one line high, square when asked for.
    /// A block that fills its rectangle takes the whole rectangle its parent lays it out in.
    /// </summary>
    public class BrushLegendBlock : SignatureLegendBlock
    {
        /// <summary>
        /// Copied and filled as given; Draw and the layout element outline it with the default pen.
        /// </summary>
        protected BrushDescription _brush;
        /// <summary>
        /// Square means one line high and one wide; otherwise the box is twice as wide as high.
        /// </summary>
        protected bool _square;
        /// <summary>
        /// When set, DoLayout takes the size of the whole given rectangle and SampleRectangle uses
        /// the laid-out position.
        /// </summary>
        protected bool _fillRectangle;

        public BrushLegendBlock(BrushDescription brush)
            : this(brush, false, false)
        {
        }

        public BrushLegendBlock(BrushDescription brush, bool square, bool fillRectangle)
        {
            _brush = brush;
            _square = square;
            _fillRectangle = fillRectangle;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            int h = LineHeight(legend);
            // Example: a line height of 12 gives 24 by 12, or 12 by 12 when square.
            _size = new Size(_square ? h : 2 * h, h);
        }

        public override void DoLayout(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            // The size is replaced before the base layout places the block; CalcSize, as used by
            // CalcSignatureWidth, still gives the line-based size.
            if (_fillRectangle)
            {
                _size = new Size(rect.AbsWidth, rect.AbsHeight);
            }
            base.DoLayout(legend, rect, signatureWidth);
        }

        protected override RECTANGLE SampleRectangle(MapLegendElement legend)
        {
            // A filling block draws over its full position instead of a centred box.
            return _fillRectangle ? _position : base.SampleRectangle(legend);
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            RECTANGLE r = SampleRectangle(legend);
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, _brush);
            drawManager.InitPens(1);
            // The default pen outlines the filled box.
            drawManager.SetupPen(0, PenDescription.CreateDefault());
            drawManager.ClearObject(buffer);
            drawManager.AddLayoutBox(r, buffer);
            drawManager.EndPart(buffer);
            drawManager.DrawObject(0, -1, 0, buffer);
        }

        public override void DrawPdf(MapLegendElement mapLegendElement, Map map, IGraphics igraphics, int dpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            // Brushes PdfHelper can't express as PDF fills go through the bitmap fallback.
            if (!PdfHelper.SupportsBrush(_brush))
            {
                base.DrawPdf(mapLegendElement, map, igraphics, dpi, fileBuffer);
                return;
            }
            RectangleF r = PdfHelper.ToPdfCoords(SampleRectangle(mapLegendElement), mapLegendElement.Page);
            igraphics.Brush = PdfHelper.ToPdfBrush(_brush, fileBuffer);
            // Only the first of the pens converted from the default pen is used.
            igraphics.Pen = PdfHelper.ToPdfPens(PenDescription.CreateDefault())[0];
            igraphics.DrawRectangle(r.X, r.Y, r.Width, r.Height, PaintMode.FillStroke);
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            RectangleElement re = new RectangleElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, SampleRectangle(legend), -1);
            re.Brush = _brush;
            re.Pen = PenDescription.CreateDefault();
            // The layout element also gets a default shadow, which Draw doesn't render.
            re.Shadow = ShadowDescription.CreateDefault();
            return re;
        }
    }

    /// <summary>
    /// A polygon sample shaded with several brushes on top of each other, as an object with a
    /// skin of several fills is drawn.
    /// </summary>
    public class MultiBrushLegendBlock : SignatureLegendBlock
    {
        /// <summary>
        /// One fill per entry, drawn in order so later brushes lie over earlier ones.
        /// </summary>
        private BrushDescription[] _brushes;

        public MultiBrushLegendBlock(IList<BrushDescription> brushes)
        {
            // Copies the given list into an own array, so later changes to the caller's list don't
            // reach the block.
            _brushes = new BrushDescription[brushes.Count];
            brushes.CopyTo(_brushes, 0);
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            int h = LineHeight(legend);
            _size = new Size(2 * h, h);
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            RECTANGLE r = SampleRectangle(legend);
            drawManager.LayerType = Shared.LayerType.Polygon;
            // One brush slot per fill, indexed like _brushes.
            drawManager.InitBrushes(_brushes.Length);
            for (int i = 0; i < _brushes.Length; i++)
            {
                drawManager.SetupBrush(i, _brushes[i]);
            }
            drawManager.InitPens(1);
            drawManager.SetupPen(0, PenDescription.CreateDefault());
            drawManager.ClearObject(buffer);
            drawManager.AddLayoutBox(r, buffer);
            drawManager.EndPart(buffer);
            // The same box is filled once per brush with no pen, in array order.
            for (int i = 0; i < _brushes.Length; i++)
            {
                drawManager.DrawObject(-1, -1, i, buffer);
            }
            // The outline is drawn last, pen only, so it stays visible over all fills.
            drawManager.DrawObject(0, -1, -1, buffer);
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            RECTANGLE r = SampleRectangle(legend);
            List<ILayoutElement> children = new List<ILayoutElement>();
            for (int i = 0; i < _brushes.Length; i++)
            {
                RectangleElement re = new RectangleElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, r, -1);
                re.Brush = _brushes[i];
                // Only the last rectangle gets the visible default pen; the others are
                // invisible-edged so the outline isn't repeated.
                re.Pen = i == _brushes.Length - 1 ? PenDescription.CreateDefault() : PenDescription.CreateInvisible();
                children.Add(re);
            }
            return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, children.ToArray(), -1);
        }
    }

    /// <summary>
    /// A horizontal line drawn with a pen, two legend lines long.
    /// </summary>
    public class PenLegendBlock : SignatureLegendBlock
    {
        /// <summary>
        /// Drawn along a horizontal line through the middle of the sample box.
        /// </summary>
        private PenDescription _pen;

        public PenLegendBlock(PenDescription pen)
        {
            _pen = pen;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            int h = LineHeight(legend);
            // Example: a line height of 12 gives a box 24 wide and 12 high.
            _size = new Size(2 * h, h);
        }

        private Point[] Line(MapLegendElement legend)
        {
            RECTANGLE r = SampleRectangle(legend);
            // The vertical middle of the box; Top 40 and Bottom 28 give y 34, with integer
            // division rounding toward zero.
            int y = (r.Top + r.Bottom) / 2;
            return new Point[] { new Point(r.Left, y), new Point(r.Right, y) };
        }

        public override unsafe void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            Point[] line = Line(legend);
            // A line layer with only a pen; no brush is set up.
            drawManager.LayerType = Shared.LayerType.Line;
            drawManager.InitPens(1);
            drawManager.SetupPen(0, _pen);
            drawManager.ClearObject(buffer);
            fixed (Point* p = line)
            {
                drawManager.AddLayoutPoints(p, line.Length, buffer);
            }
            drawManager.EndPart(buffer);
            // Pen 0 only, no brush.
            drawManager.DrawObject(0, -1, -1, buffer);
        }

        public override void DrawPdf(MapLegendElement mapLegendElement, Map map, IGraphics igraphics, int dpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            // Pens PdfHelper can't express as PDF lines go through the bitmap fallback.
            if (!PdfHelper.SupportsPen(_pen))
            {
                base.DrawPdf(mapLegendElement, map, igraphics, dpi, fileBuffer);
                return;
            }
            Infragistics.Documents.Reports.Graphics.Point[] line = PdfHelper.ToPdfCoords(Line(mapLegendElement), mapLegendElement.Page);
            // One pen description can turn into several PDF pens; each strokes the same line in
            // turn.
            foreach (Infragistics.Documents.Reports.Graphics.Pen pen in PdfHelper.ToPdfPens(_pen))
            {
                igraphics.Pen = pen;
                igraphics.DrawLine(line[0].X, line[0].Y, line[1].X, line[1].Y);
            }
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            PolylineElement pe = new PolylineElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, Line(legend), -1);
            pe.Pen = _pen;
            return pe;
        }
    }

    /// <summary>
    /// A symbol sample. At its real size the symbol is as large as on the map (its size taken
    /// through the legend's map); otherwise it is fitted into one legend line.
    /// </summary>
    public class SymbolLegendBlock : SignatureLegendBlock
    {
        /// <summary>
        /// The symbol's image comes from a project resource when bound, otherwise from its raw
        /// image.
        /// </summary>
        private SymbolDescription _symbol;
        private IProject _project;
        /// <summary>
        /// Chooses between the symbol's own size and one legend line.
        /// </summary>
        private bool _realSize;

        public SymbolLegendBlock(SymbolDescription symbol, IProject project, bool realSize)
        {
            _symbol = symbol;
            _project = project;
            _realSize = realSize;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            // Always a square: one line high by default.
            int size = LineHeight(legend);
            if (_realSize)
            {
                // Real size converts the symbol's own size with its fixation into layout units, at
                // least 1.
                size = Math.Max(1, (int)Math.Ceiling(legend.LayoutSize(_symbol.Size, _symbol.Fixation)));
            }
            _size = new Size(size, size);
        }

        /// <summary>
        /// The image data of the symbol: from the project's resource when the symbol is bound to
        /// one, else its own raw image.
        /// </summary>
        private byte[] ImageData()
        {
            // A bound symbol whose resource is missing or isn't an EmbeddedResource falls back to
            // the raw image.
            if (_symbol.IsBound && _project != null)
            {
                EmbeddedResource resource = _project.GetResource(_symbol.SymbolKey) as EmbeddedResource;
                if (resource != null)
                {
                    return resource.Data;
                }
            }
            return _symbol.RawImage;
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            byte[] data = ImageData();
            // Without any image data nothing is drawn and the box stays empty.
            if (data == null)
            {
                return;
            }
            RECTANGLE r = SampleRectangle(legend);
            // Three corners (top-left, top-right, bottom-left) place the image; the fourth follows
            // from them.
            Point[] corners = new Point[] { new Point(r.Left, r.Top), new Point(r.Right, r.Top), new Point(r.Left, r.Bottom) };
            // Recolouring applies only to symbols with a variable colour that don't keep their
            // original colour; otherwise both colours are passed as Color.Empty.
            bool recolor = _symbol.UsesVariableColor && !_symbol.UsesOriginalColor;
            // The stream wraps the image bytes only for the draw call and is disposed right after.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
            {
                drawManager.DrawLayoutImage(ms, corners, _symbol.Alpha, _symbol.TransparentColor,
                    recolor ? _symbol.VariableColor : Color.Empty, recolor ? _symbol.Color : Color.Empty);
            }
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            EmbeddedResource resource = null;
            if (_symbol.IsBound && _project != null)
            {
                resource = _project.GetResource(_symbol.SymbolKey) as EmbeddedResource;
            }
            // A symbol with no usable resource but a raw image gets its image stored as an
            // exclusive resource of the owner's project, so the image element has a resource to
            // reference.
            if (resource == null && _symbol.RawImage != null)
            {
                resource = (EmbeddedResource)((ProjectMember)legend.Owner).Project.AddExclusiveResource(_symbol.RawImage);
            }
            if (resource == null)
            {
                // With no image at all the conversion yields an empty group.
                return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, new ILayoutElement[0], -1);
            }
            return new ImageElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, SampleRectangle(legend), resource, -1);
        }
    }

    /// <summary>
    /// A cube seen from the front right: front face, top and side, as the cube charts draw it.
    /// </summary>
    public class CubeBrushLegendBlock : SignatureLegendBlock
    {
        private BrushDescription _brush;
        /// <summary>
        /// When set, the cube takes the whole given rectangle, as with BrushLegendBlock.
        /// </summary>
        private bool _fillRectangle;

        public CubeBrushLegendBlock(BrushDescription brush, bool fillRectangle)
        {
            _brush = brush;
            _fillRectangle = fillRectangle;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            int h = LineHeight(legend);
            // Always a square of one line, before any fill.
            _size = new Size(h, h);
        }

        public override void DoLayout(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            if (_fillRectangle)
            {
                _size = new Size(rect.AbsWidth, rect.AbsHeight);
            }
            base.DoLayout(legend, rect, signatureWidth);
        }

        protected override RECTANGLE SampleRectangle(MapLegendElement legend)
        {
            return _fillRectangle ? _position : base.SampleRectangle(legend);
        }

        /// <summary>
        /// Front, top and side face; the depth is a third of the box. Y grows upward.
        /// </summary>
        private List<Point[]> Faces(MapLegendElement legend)
        {
            RECTANGLE r = SampleRectangle(legend);
            // The depth is a third of the smaller side, with integer division; a 12 by 12 box
            // gives 4.
            int d = Math.Min(r.AbsWidth, r.AbsHeight) / 3;
            // The rectangle's corners are normalised, so the faces come out right whichever way it
            // is oriented; top is the larger y.
            int left = Math.Min(r.Left, r.Right), right = Math.Max(r.Left, r.Right);
            int bottom = Math.Min(r.Top, r.Bottom), top = Math.Max(r.Top, r.Bottom);
            List<Point[]> faces = new List<Point[]>();
            // Front face. Example for a box from (0,0) to (12,12) with d 4: front (0,0) to (8,8);
            // top (0,8), (8,8), (12,12), (4,12); side (8,0), (12,4), (12,12), (8,8).
            faces.Add(new Point[] { new Point(left, bottom), new Point(right - d, bottom), new Point(right - d, top - d), new Point(left, top - d) });
            faces.Add(new Point[] { new Point(left, top - d), new Point(right - d, top - d), new Point(right, top), new Point(left + d, top) });
            faces.Add(new Point[] { new Point(right - d, bottom), new Point(right, bottom + d), new Point(right, top), new Point(right - d, top - d) });
            return faces;
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            List<Point[]> faces = Faces(legend);
            // Each face is its own object with its own shade, drawn front, top, side, so later
            // faces lie over earlier ones where they touch.
            for (int i = 0; i < faces.Count; i++)
            {
                DrawLayoutParts(drawManager, buffer, Shade(i), PenDescription.CreateDefault(), new Point[][] { faces[i] });
            }
        }

        /// <summary>
        /// The front face in the brush colour, the top lighter, the side darker.
        /// </summary>
        private BrushDescription Shade(int face)
        {
            // Face 0 and any index other than 1 or 2 keep the brush's foreground.
            BrushDescription b = _brush;
            if (face == 1)
                b.Foreground = System.Windows.Forms.ControlPaint.Light(b.Foreground);
            else if (face == 2)
                b.Foreground = System.Windows.Forms.ControlPaint.Dark(b.Foreground);
            return b;
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            List<Point[]> faces = Faces(legend);
            List<ILayoutElement> children = new List<ILayoutElement>();
            for (int i = 0; i < faces.Count; i++)
            {
                children.Add(CreatePolygonElement(legend, faces[i], Shade(i), PenDescription.CreateDefault()));
            }
            return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, children.ToArray(), -1);
        }
    }

    /// <summary>
    /// A circle in the brush, or a shaded sphere as the sphere charts draw it.
    /// </summary>
    public class SphereBrushLegendBlock : SignatureLegendBlock
    {
        /// <summary>
        /// Filled as given; when shaded a lighter highlight is drawn on top.
        /// </summary>
        private BrushDescription _brush;
        /// <summary>
        /// Shaded hides the outline and adds the highlight; the layout element ignores it and is
        /// always a plain outlined ellipse.
        /// </summary>
        private bool _shaded;

        public SphereBrushLegendBlock(BrushDescription brush, bool shaded)
        {
            _brush = brush;
            _shaded = shaded;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            int h = LineHeight(legend);
            // Always a square of one line, so the ellipse is a circle.
            _size = new Size(h, h);
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            RECTANGLE r = SampleRectangle(legend);
            drawManager.LayerType = Shared.LayerType.Polygon;
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, _brush);
            drawManager.InitPens(1);
            // A shaded sphere has no outline, so only the fill and highlight show.
            drawManager.SetupPen(0, _shaded ? PenDescription.CreateInvisible() : PenDescription.CreateDefault());
            drawManager.ClearObject(buffer);
            drawManager.AddLayoutEllipse(r, buffer);
            drawManager.EndPart(buffer);
            drawManager.DrawObject(0, -1, 0, buffer);
            if (_shaded)
            {
                // The highlight: a lighter disc towards the upper left, a third of the diameter.
                BrushDescription light = _brush;
                light.Foreground = System.Windows.Forms.ControlPaint.LightLight(_brush.Foreground);
                // Example: width 12 gives d 4; the highlight box starts 2 in from the left and 2
                // down from the top edge and is 4 by 4.
                int d = r.AbsWidth / 3;
                int left = Math.Min(r.Left, r.Right) + d / 2;
                int top = Math.Max(r.Top, r.Bottom) - d / 2;
                drawManager.SetupBrush(0, light);
                drawManager.ClearObject(buffer);
                drawManager.AddLayoutEllipse(new RECTANGLE(left, top, left + d, top - d), buffer);
                drawManager.EndPart(buffer);
                // Brush slot 0, now holding the lighter brush, with no pen.
                drawManager.DrawObject(-1, -1, 0, buffer);
            }
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            // The layout element is a plain ellipse with default pen and shadow, without the
            // highlight Draw adds.
            EllipseElement el = new EllipseElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, SampleRectangle(legend), -1);
            el.Brush = _brush;
            el.Pen = PenDescription.CreateDefault();
            el.Shadow = ShadowDescription.CreateDefault();
            return el;
        }
    }

    /// <summary>
    /// A pie slice (a quarter circle) or a ring segment, as the stacked and ring charts draw a
    /// value.
    /// </summary>
    public class PieBrushLegendBlock : SignatureLegendBlock
    {
        /// <summary>
        /// Fills the outline and is used with the default pen.
        /// </summary>
        protected BrushDescription _brush;

        public PieBrushLegendBlock(BrushDescription brush)
        {
            _brush = brush;
        }

        /// <summary>
        /// The inner radius as a part of the outer one: none for a pie slice.
        /// </summary>
        protected virtual double InnerRatio
        {
            // Subclasses override this to cut out an inner part; 0 leaves the slice full.
            get { return 0.0; }
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            int h = LineHeight(legend);
            // Always a square of one line.
            _size = new Size(h, h);
        }

        /// <summary>
        /// The quarter from 0 to 90 degrees around the lower left corner of the sample box.
        /// </summary>
        protected Point[] Outline(MapLegendElement legend)
        {
            RECTANGLE r = SampleRectangle(legend);
            int left = Math.Min(r.Left, r.Right);
            int bottom = Math.Min(r.Top, r.Bottom);
            // The radius is the smaller side, centred on the lower-left corner, so the quarter
            // just fills a square box.
            double radius = Math.Min(r.AbsWidth, r.AbsHeight);
            double inner = radius * InnerRatio;
            // 12 steps give 13 points 7.5 degrees apart along the arc.
            const int steps = 12;
            List<Point> points = new List<Point>();
            for (int i = 0; i <= steps; i++)
            {
                double a = Math.PI / 2 * i / steps;
                // Example: radius 12 gives (left+12, bottom) for i 0 and (left, bottom+12) for i
                // 12.
                points.Add(new Point(left + (int)Math.Round(radius * Math.Cos(a)), bottom + (int)Math.Round(radius * Math.Sin(a))));
            }
            // A ring goes back along the inner arc in reverse order so the outline doesn't cross
            // itself; a slice closes at the corner.
            if (inner > 0)
            {
                for (int i = steps; i >= 0; i--)
                {
                    double a = Math.PI / 2 * i / steps;
                    points.Add(new Point(left + (int)Math.Round(inner * Math.Cos(a)), bottom + (int)Math.Round(inner * Math.Sin(a))));
                }
            }
            else
            {
                points.Add(new Point(left, bottom));
            }
            return points.ToArray();
        }

        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            // The slice is one polygon part filled with the brush and outlined with the default
            // pen.
            DrawLayoutParts(drawManager, buffer, _brush, PenDescription.CreateDefault(), new Point[][] { Outline(legend) });
        }

        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            // CreatePolygonElement repeats the first point, closing the outline in the layout
            // element.
            return CreatePolygonElement(legend, Outline(legend), _brush, PenDescription.CreateDefault());
        }
    }

    /// <summary>
    /// A ring segment: a pie slice with its inner half left out.
    /// </summary>
    public class RingBrushLegendBlock : PieBrushLegendBlock
    {
        public RingBrushLegendBlock(BrushDescription brush)
            : base(brush)
        {
        }

        protected override double InnerRatio
        {
            // Half the outer radius: a radius of 12 leaves an inner radius of 6.
            get { return 0.5; }
        }
    }
}
