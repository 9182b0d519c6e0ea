/*
 * Abstract base for legend blocks: it stores the parent, the measured size and the laid-out
 * position, and supplies defaults that container blocks combine. Containers measure children with
 * CalcSize before placing them with DoLayout, and the defaults return int.MaxValue and 0 as
 * neutral values for the minimum and maximum those containers take. Helpers cover horizontal
 * alignment of content, PDF output through a rendered bitmap and placing the block inside an outer
 * rectangle.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using Drawing = System.Drawing;
    using Graphics = Infragistics.Documents.Reports.Graphics;

    public abstract class MapLegendBlock
    {
        protected MapLegendBlock _parent;
        protected Drawing.Size _size;
        protected SymeLor.GeoMarketing.Shared.RECTANGLE _position;

        protected MapLegendBlock()
        {
            _parent = null;
            // Size reads this field directly and reports -1 by -1 until a subclass measures the
            // block.
            _size = new Drawing.Size(-1, -1);
            _position = new SymeLor.GeoMarketing.Shared.RECTANGLE();
        }

        public void SetParent(MapLegendBlock parent)
        {
            _parent = parent;
        }

        public abstract void CalcSize(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                     Shared.RECTANGLE rect,
                                     int signatureWidth);

        public virtual void CalcSignatureWidth(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                                            Shared.RECTANGLE rect)
        {
        }

        public abstract void Draw(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
                                    SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager,
                                                            SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer buffer);

        public abstract void DrawPdf(SymeLor.GeoMarketing.Backend.MapLegendElement mapLegendElement, 
                                            SymeLor.GeoMarketing.Backend.Map map,
                                                Graphics.IGraphics igraphics,
                                                           int dpi,
                                         Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer);

        public abstract SymeLor.GeoMarketing.Backend.LayoutElement ConvertToLayoutElement(MapLegendElement legend);

        /// <summary>
        /// Default placement adopts the rectangle the parent assigns; containers override it to
        /// place their children as well.
        /// </summary>
        public virtual void DoLayout(MapLegendElement legend, SymeLor.GeoMarketing.Shared.RECTANGLE rect, int signatureWidth)
        {
            _position = rect;
        }

        public virtual int SignatureLeft
        {
            get { return int.MaxValue; }
        }

        public virtual void AlignSignatures(int left, int signatureWidth)
        { }

        /// <summary>
        /// Shifts the block, and through the virtual PushRight its children, so content of the
        /// given width sits centered or right-aligned in rect according to the legend's normal
        /// alignment; Near leaves everything unchanged. rect.Left is updated to match. Example:
        /// rect from 0 to 100 with width 60 gives adjLeft 40 for Far, and (40 + 0) / 2 = 20 for
        /// Center.
        /// </summary>
        protected void AdjustAlignment(SymeLor.GeoMarketing.Backend.MapLegendElement legend, int width, ref Shared.RECTANGLE rect)
        {
			if (legend.NormalAlignment == Drawing.StringAlignment.Center)
			{
				int adjLeft = rect.Right - width;
				adjLeft = (adjLeft + rect.Left) / 2;
				PushRight(adjLeft - rect.Left);
				rect.Left = adjLeft;
			}
			else if (legend.NormalAlignment == Drawing.StringAlignment.Far)
			{
				int adjLeft = rect.Right - width;
				PushRight(adjLeft - rect.Left);
				rect.Left = adjLeft ;
			}
		}

        /// <summary>
        /// Only the horizontal edges move; Top and Bottom stay.
        /// </summary>
        public virtual void PushRight(int offset)
        {
            _position.Left += offset;
            _position.Right += offset;
        }

        public virtual int SignatureWidth
        {
            get { return 0; }
        }

        public Drawing.Size Size
        {
            get { return _size; }
        }

        public SymeLor.GeoMarketing.Shared.RECTANGLE Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Renders the block through its screen Draw method into a bitmap sized from _position at
        /// the given dpi, using the legend map's transformation, projection and central point, then
        /// places that bitmap in the PDF at _position converted to page coordinates. The block must
        /// be laid out first, since _position sets both the pixel size and the placement.
        /// </summary>
        protected void DrawPdfBitmap(MapLegendElement legend,
                                     Graphics.IGraphics igraphics,
                                     int dpi,
                                     Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer)
        {
            var pixels = PdfHelper.ToPixelSize(_position, dpi);
            var ldc = new Shared.LayoutDisplayContext();
            ldc.Init(_position, new Shared.RECTANGLE(0, 0, pixels.Width, pixels.Height),1f);
            using (var dm = new LowLevelBackend.DrawManager(ldc,
                                             pixels.Width, pixels.Height,
                                             dpi, Backend.CacheManager, true))
            {
                using (LowLevelBackend.DrawManagerBuffer dummyBuffer = dm.CreateBuffer())
                {
                    dm.Transformation = legend.Map.Transformation;
                    dm.Projection = legend.Map.Projection;
                    dm.ReferencePoint = legend.Map.CentralPoint;
                    Draw(legend, dm, dummyBuffer);
                }
                using (var bmpMapLegend = dm.Result)
                {
                    var rect = PdfHelper.ToPdfCoords(_position, legend.Page);

                    PdfHelper.DrawImage(bmpMapLegend,
                                    igraphics,
                                    rect,
                                    Drawing.Color.Transparent,
                                    1.0f,
                                    dpi,
                                    fileBuffer,
                                    true);
                }
            }
        }


        public Shared.RECTANGLE GetFinalPosition(SymeLor.GeoMarketing.Backend.MapLegendElement legend,
             Drawing.StringAlignment horizAlign, Drawing.StringAlignment vertAlign)
		{
            return GetFinalPosition(legend, this._position, horizAlign, vertAlign);
        }

        /// <summary>
        /// Places a box of this block's Size inside outerPos; dx and dy start as the free space.
        /// Horizontally Near keeps the left edge, Center splits the space and Far pushes right;
        /// vertically, with Y growing upward, Near keeps the box at the top and Far drops it to the
        /// bottom. Example: outer 100 by 50 at left 0, bottom 0, size 60 by 20, centered both ways:
        /// dx 20, dy 15, result left 20, top 35, right 80, bottom 15.
        /// </summary>
        public virtual Shared.RECTANGLE GetFinalPosition(SymeLor.GeoMarketing.Backend.MapLegendElement legend, Shared.RECTANGLE outerPos, Drawing.StringAlignment horizAlign, Drawing.StringAlignment vertAlign)
        {
            int dx = outerPos.AbsWidth - _size.Width;
            int dy = outerPos.AbsHeight - _size.Height;
            switch (horizAlign)
            {
                case Drawing.StringAlignment.Near: dx = 0; break;
                case Drawing.StringAlignment.Center: dx /= 2; break;
                case Drawing.StringAlignment.Far: break;
            }
            switch (vertAlign)
            {
                case Drawing.StringAlignment.Center: dy /= 2; break;
                case Drawing.StringAlignment.Far: dy = 0; break;
                case Drawing.StringAlignment.Near: break;
            }
            int left = outerPos.Left + dx;
            int bottom = outerPos.Bottom + dy;
            return new Shared.RECTANGLE(left, bottom + _size.Height, left + _size.Width, bottom);
        }

        /// <summary>
        /// Blocks without editable text return null; containers override this to ask the child
        /// under the point.
        /// </summary>
        internal virtual SymeLor.GeoMarketing.Interfaces.MapLegendTextEditInfo GetTextEditInfo(Drawing.Point layoutPos, SymeLor.GeoMarketing.Backend.MapLegendElement mapLegendElement)
        {
            return null;
        }

        internal virtual void DisableEditing()
        {}
    }
}
