/*
 * Legend block that shows the size illustration for one part of a chart by handing each task to
 * the ChartRenderer. The renderer computes the size, draws the block on screen and in PDF, and
 * builds the layout element, using the part index, the block's position and the legend's
 * single-text font.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    class ChartSizeIllustrationBlock: MapLegendBlock
    {
        ChartRenderer _renderer;
        int _partIndex;
        ChartDescription _partDescription;

        public ChartSizeIllustrationBlock(ChartRenderer renderer, int partIndex, ChartDescription partDescr)
        {
            _renderer = renderer;
            _partIndex = partIndex;
            _partDescription = partDescr;
        }

        public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
        {
            // The size is computed only while its width is negative, so later layout passes keep
            // the first result.
            if (this._size.Width >= 0)
                return;

            // Passed by ref, so the renderer may update the stored part description.
            this._size = _renderer.GetLegendSizeIllustrationSize(ref _partDescription, legend.GetFont(LegendTextStyle.Single));
        }
        public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
        {
            // Sets up one font slot, at index 0, before the renderer draws.
            drawManager.InitFonts(1);

            FontDescription fd = legend.GetFont(LegendTextStyle.Single);
            drawManager.SetupFont(0, fd);

            _renderer.DrawLegendSizeIllustration(drawManager, buffer, 
                _partIndex, new RectF(_position), fd.Size);
        }
        public override void DrawPdf(MapLegendElement legend, Map map, IGraphics igraphics, int dpi, FileBuffer fileBuffer)
        {
            FontDescription fd = legend.GetFont(LegendTextStyle.Single);
            // Converts a geo-fixed font size into layout units with the map's scale and marks it
            // layout-fixed before passing it to the PDF renderer.
            if (fd.Fixation == SizeFixationType.Geo)
            {
                fd.Size = (float)map.GeoToLayout(fd.Size);
                fd.Fixation = SizeFixationType.Layout;
            }

            _renderer.DrawLegendSizeIllustration(legend, map, igraphics, fileBuffer,
                _partIndex, new RectF(_position), fd);
        }
        public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
        {
            FontDescription fd = legend.GetFont(LegendTextStyle.Single);

            return _renderer.CreateLegendSizeIllustrationElement(legend.ManagedPage, _partIndex, new RectF(_position), fd);
        }
    }
}
