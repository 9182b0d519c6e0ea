/*
 * Draws a filled circle in one fixed color as a legend signature, sized through the legend's
 * layout scaling instead of the map projection. CalcSize computes the block size once and keeps
 * it. Draw, DrawPdf and ConvertToLayoutElement each place the circle with GetFinalPosition,
 * centered horizontally and near-aligned vertically. They then send it to the screen draw buffer,
 * a PDF graphics surface or an ellipse layout element, each with a default brush whose foreground
 * is the stored color.
 */
using SymeLor.GeoMarketing.LowLevelBackend;
using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;
using System;
using System.Drawing;
using Color = System.Drawing.Color;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// 色を指定したサークルで図例と色を表す。
	/// 射影変換しない固定された図例ブロックサイズを実現する。
	/// </summary>
	internal class DotLegendBlock : SignatureLegendBlock
	{
		Color _color;
		float _dotSize;
		SymeLor.GeoMarketing.Shared.SizeFixationType _fixation;

		/// <summary>
		/// 色とサイズの指定で初期化する。
		/// </summary>
		public DotLegendBlock(Color color, float size, SymeLor.GeoMarketing.Shared.SizeFixationType fixation)
		{
			_color = color;
			_dotSize = size;
			_fixation = fixation;
		}

		/// <summary>
		/// このブロック自体の最小領域を計算する。
		/// サークルの直径が大きいのは困るので、半径を使う。
		/// </summary>
		public override void CalcSize(MapLegendElement legend, SymeLor.GeoMarketing.Shared.RECTANGLE rect, int signatureWidth)
		{
			// The size is computed only while _size.Width is negative; once it is set, later calls
			// return at once and keep it, even when given a different legend, rect or
			// signatureWidth.
			if (_size.Width >= 0 )
				return;

			float radius = legend.LayoutSize(_dotSize, _fixation);
			// The radius is rounded up and used for both sides, so a radius of 4.2 gives a 5 by 5
			// block.
			_size = new Size((int)Math.Ceiling(radius), (int)Math.Ceiling(radius));

			return;
		}

		/// <summary>
		/// ドロー。
		/// </summary>
		public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
		{
			SymeLor.GeoMarketing.Shared.RECTANGLE rect = this.GetFinalPosition(legend, StringAlignment.Center, StringAlignment.Near);

			drawManager.LayerType = SymeLor.GeoMarketing.Shared.LayerType.Background;
			// A single brush slot 0 is prepared and the buffer cleared before the ellipse is
			// added, so only this circle is drawn with that brush.
			drawManager.InitBrushes(1);
			var descBrush = SymeLor.GeoMarketing.Shared.BrushDescription.CreateDefault();
			descBrush.Foreground = _color;
			drawManager.SetupBrush(0, descBrush);
			drawManager.ClearObject(buffer);
			drawManager.AddLayoutEllipse(rect, buffer);
			drawManager.DrawObject(-1, -1, 0, buffer);
		}

		/// <summary>
		/// PDFの出力を行う。
		/// </summary>
		public override void DrawPdf(MapLegendElement legend, Map map, IGraphics igraphics, int dpi, FileBuffer fileBuffer)
		{
			SymeLor.GeoMarketing.Shared.RECTANGLE rect = this.GetFinalPosition(legend, StringAlignment.Center, StringAlignment.Near);

			var descBrush = SymeLor.GeoMarketing.Shared.BrushDescription.CreateDefault();
			descBrush.Foreground = _color;
			igraphics.Brush = PdfHelper.ToPdfBrush(descBrush, fileBuffer);

			// The legend rectangle is converted to the coordinates of legend.Page before drawing.
			var rectangleF = PdfHelper.ToPdfCoords(rect, legend.Page);
			igraphics.DrawEllipse(rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height,
				Infragistics.Documents.Reports.Graphics.PaintMode.Fill);
		}

		/// <summary>
		/// レイアウトエレメントに変換。
		/// </summary>
		public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
		{
            SymeLor.GeoMarketing.Shared.RECTANGLE rect = this.GetFinalPosition(legend, StringAlignment.Center, StringAlignment.Near);
			var el = new EllipseElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, rect, -1);

			var descBrush = SymeLor.GeoMarketing.Shared.BrushDescription.CreateDefault();
			descBrush.Foreground = _color;
			el.Brush = descBrush;
			// With an invisible pen the element shows only its fill, like the other two outputs.
			el.Pen = SymeLor.GeoMarketing.Shared.PenDescription.CreateInvisible();
			el.Shadow = SymeLor.GeoMarketing.Shared.ShadowDescription.CreateDefault();

			return el;
		}
	}
}
