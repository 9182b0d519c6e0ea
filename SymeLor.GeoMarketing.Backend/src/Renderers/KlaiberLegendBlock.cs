/*
 * Legend block that shows a small axis diagram: two or three arrows from a common origin, a text
 * label near each arrow tip, and a brush swatch in the corner between the axes. With no third text
 * it uses two labels and a flat brush swatch; otherwise it uses three labels and a cube-style
 * swatch. Every position is a multiple of the legend's single-text character height, measured down
 * from the top of the given rectangle with Y decreasing. The same arrow geometry is built three
 * times: for screen drawing, for a PDF bitmap and for layout elements. Text editing is forwarded
 * only to the label children.
 */
namespace SymeLor.GeoMarketing.Backend.Renderers
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.LowLevelBackend;
	using SymeLor.GeoMarketing.Shared;

	using Infragistics.Documents.Reports.Graphics;
	using Point = System.Drawing.Point;
	using Infragistics.Documents.Reports.Utils;
	using Color = System.Drawing.Color;

	internal class KlaiberLegendBlock : MapLegendBlock
	{
		TextLegendBlock[] _textChildren;
		MapLegendBlock _rectChild;

		public KlaiberLegendBlock(BrushDescription brush, string xText, string yText, string zText, MapLegendTextEditInfo.UpdateTextDelegate xUpdate, MapLegendTextEditInfo.UpdateTextDelegate yUpdate, MapLegendTextEditInfo.UpdateTextDelegate zUpdate)
		{
			// A null third text selects the two-axis variant; '#' in each label is shown as a
			// space.
			if (zText == null)
			{
				_textChildren = new TextLegendBlock[2];
				_textChildren[0] = new TextLegendBlock(xText.Replace('#', ' '), LegendTextStyle.Single, System.Drawing.StringAlignment.Near, xUpdate);
				_textChildren[1] = new TextLegendBlock(yText.Replace('#', ' '), LegendTextStyle.Single, System.Drawing.StringAlignment.Near, yUpdate);
				_rectChild = new BrushLegendBlock(brush, true, true);
			}
			else
			{
				_textChildren = new TextLegendBlock[3];
				_textChildren[0] = new TextLegendBlock(xText.Replace('#', ' '), LegendTextStyle.Single, System.Drawing.StringAlignment.Near, xUpdate);
				_textChildren[1] = new TextLegendBlock(yText.Replace('#', ' '), LegendTextStyle.Single, System.Drawing.StringAlignment.Near, yUpdate);
				_textChildren[2] = new TextLegendBlock(zText.Replace('#', ' '), LegendTextStyle.Single, System.Drawing.StringAlignment.Near, zUpdate);
				_rectChild = new CubeBrushLegendBlock(brush, true);
			}
		}

		/// <summary>
		/// Size depends on the children's final positions, so computing it runs the full layout.
		/// </summary>
		public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
		{
			DoLayout(legend, rect, signatureWidth);
		}

		public override void DoLayout(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
		{
			// Labels must be measured before their positions are chosen.
			foreach (MapLegendBlock child in _textChildren)
			{
				child.CalcSize(legend, rect, 0);
			}

			FontDescription font = legend.GetFont(LegendTextStyle.Single);
			int charHeight = (int)legend.LayoutSize(font.Size, font.Fixation);

			// Places the first label about 5.5 character heights right of and 6 below the top-left
			// corner, which is the far end of the horizontal arrow (5 wide, bottom at 6.5 down).
			// The second label sits at the top-left corner, near the tip of the vertical arrow.
			_textChildren[0].DoLayout(legend, _textChildren[0].GetFinalPosition(legend, new RECTANGLE(rect.Left + (int)(5.5f * charHeight), rect.Top - 6 * charHeight, rect.Right, rect.Bottom), System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Near), 0);
			_textChildren[1].DoLayout(legend, _textChildren[1].GetFinalPosition(legend, rect, System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Near), 0);

			int right = System.Math.Max(_textChildren[0].Position.Right, _textChildren[1].Position.Right);

			if (_textChildren.Length > 2)
			{
				// Places the third label near the diagonal arrow's tip, which lies about 4 to the
				// right and 2.5 down.
				_textChildren[2].DoLayout(legend, _textChildren[2].GetFinalPosition(legend, new RECTANGLE(rect.Left + (int)(4.5f * charHeight), rect.Top - 1 * charHeight, rect.Right, rect.Bottom), System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Near), 0);
				right = System.Math.Max(right, _textChildren[2].Position.Right);
			}

			// The swatch spans 0 to 3.5 character heights across and 3 to 6.5 down, so its
			// bottom-left corner is the arrows' origin.
			_rectChild.DoLayout(legend, new RECTANGLE(rect.Left, rect.Top - (int)(3 * charHeight), rect.Left + (int)(3.5f * charHeight), rect.Top - (int)(6.5f * charHeight)), 0);

			// The block's height runs down to the first label's bottom, because that label sits
			// lowest; its width reaches the rightmost label.
			_size = new System.Drawing.Size(right - rect.Left, rect.Top - _textChildren[0].Position.Bottom);
			_position = new RECTANGLE(rect.Left, rect.Top, right, _textChildren[0].Position.Bottom);
		}

		public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
		{
			DrawArrows(legend, drawManager, buffer);

			foreach (MapLegendBlock child in _textChildren)
			{
				child.Draw(legend, drawManager, buffer);
			}

			_rectChild.Draw(legend, drawManager, buffer);
		}

		/// <summary>
		/// Draws the arrows as separate polyline parts with one triangle-headed pen on the
		/// foreground layer.
		/// </summary>
		unsafe void DrawArrows(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
		{
			drawManager.LayerType = LayerType.Foreground;
			drawManager.InitPens(1);

			PenDescription pen = PenDescription.CreateDefault();
			pen.EndArrow.Style = ArrowStyle.TriangleArrow;
			pen.EndArrow.Width = 3;
			pen.EndArrow.Length = 3;
			drawManager.SetupPen(0, pen);

			Point[] viewArrow = new Point[2];

			drawManager.ClearObject(buffer);

			FontDescription font = legend.GetFont(LegendTextStyle.Single);
			float charHeight = legend.LayoutSize(font.Size, font.Fixation);
			// With a character height of 10, the arrow box spans Left to Left+50 and Top-15 to
			// Top-65; the origin is its bottom-left corner.
			RECTANGLE arrowRect = new RECTANGLE(_position.Left, _position.Top - (int)(1.5f * charHeight), _position.Left + (int)(5 * charHeight), _position.Top - (int)(6.5f * charHeight));
			// All arrows share pPt[0] as the origin, so only the tip is rewritten between parts,
			// and each EndPart keeps the arrows from being joined.
			fixed (Point* pPt = viewArrow)
			{
				// X-arrow
				pPt[0].X = arrowRect.Left;
				pPt[0].Y = arrowRect.Bottom;
				pPt[1].X = arrowRect.Left;
				pPt[1].Y = arrowRect.Top;
				drawManager.AddLayoutPoints(pPt, 2, buffer);
				drawManager.EndPart(buffer);

				// Y-arrow
				pPt[1].X = arrowRect.Right;
				pPt[1].Y = arrowRect.Bottom;
				drawManager.AddLayoutPoints(pPt, 2, buffer);
				drawManager.EndPart(buffer);

				if (_textChildren.Length > 2)
				{
					// Z-arrow
					pPt[1].X = arrowRect.Left + (4 * arrowRect.AbsWidth) / 5;
					// The diagonal tip lies at 4/5 of the box's width and height; with a character
					// height of 10 that is (Left+40, Top-25).
					pPt[1].Y = arrowRect.Bottom + (4 * arrowRect.AbsHeight) / 5;
					drawManager.AddLayoutPoints(pPt, 2, buffer);
					drawManager.EndPart(buffer);
				}
			}

			drawManager.DrawObject(0, -1, -1, buffer);
		}

		public override void DrawPdf(MapLegendElement legend, Map map, IGraphics igraphics, int dpi, FileBuffer fileBuffer)
		{
			// The arrows are drawn into a bitmap that matches the block's pixel size at the given
			// dpi. The bitmap is placed on the block's PDF rectangle with a transparent
			// background, and the labels and swatch are then drawn as PDF content.
			Size sizePixel = PdfHelper.ToPixelSize(_position, dpi);

			LayoutDisplayContext ctx = new LayoutDisplayContext();
			// Maps the block's layout rectangle onto the whole bitmap.
			ctx.Init(_position, new RECTANGLE(0, 0, sizePixel.Width, sizePixel.Height), 1.0f);
			using (DrawManager dmArrow = new DrawManager(ctx, sizePixel.Width, sizePixel.Height, (float)dpi, Backend.CacheManager, true))
			{
				using (DrawManagerBuffer arrowBuffer = dmArrow.CreateBuffer())
				{
					this.DrawArrows(legend, dmArrow, arrowBuffer);
				}

				using (Bitmap bmArrow = dmArrow.Result)
				{
					RectangleF pdfRect = PdfHelper.ToPdfCoords(_position, legend.Page);
					SymeLor.GeoMarketing.Backend.PdfHelper.DrawImage(bmArrow, igraphics, pdfRect, Color.Transparent, 1.0f, dpi, fileBuffer, true);
				}
			}

			foreach (MapLegendBlock child in _textChildren)
			{
				child.DrawPdf(legend, map, igraphics, dpi, fileBuffer);
			}

			_rectChild.DrawPdf(legend, map, igraphics, dpi, fileBuffer);
		}

		public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
		{
			List<ILayoutElement> children = new List<ILayoutElement>();

			PolylineElement polyline;
			PenDescription pen = PenDescription.CreateDefault();
			pen.EndArrow.Style = ArrowStyle.TriangleArrow;
			pen.EndArrow.Width = 3;
			pen.EndArrow.Length = 3;

			FontDescription font = legend.GetFont(LegendTextStyle.Single);
			float charHeight = legend.LayoutSize(font.Size, font.Fixation);
			// Uses the same arrow box as DrawArrows, so the layout element matches the drawn
			// legend.
			RECTANGLE arrowRect = new RECTANGLE(_position.Left, _position.Top - (int)(1.5f * charHeight), _position.Left + (int)(5 * charHeight), _position.Top - (int)(6.5f * charHeight));
			// X-arrow
			polyline = new PolylineElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, new Point[] { new Point(arrowRect.Left, arrowRect.Bottom), new Point(arrowRect.Left, arrowRect.Top) }, -1);
			polyline.Pen = pen;
			children.Add(polyline);
			// Y-arrow
			polyline = new PolylineElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, new Point[] { new Point(arrowRect.Left, arrowRect.Bottom), new Point(arrowRect.Right, arrowRect.Bottom) }, -1);
			polyline.Pen = pen;
			children.Add(polyline);

			if (_textChildren.Length > 2)
			{
				// Z-arrow
				polyline = new PolylineElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, new Point[] { new Point(arrowRect.Left, arrowRect.Bottom), new Point(arrowRect.Left + (int)(4 * charHeight), arrowRect.Bottom + (int)(4 * charHeight)) }, -1);
				polyline.Pen = pen;
				children.Add(polyline);
			}

			foreach (MapLegendBlock child in _textChildren)
			{
				children.Add(child.ConvertToLayoutElement(legend));
			}

			children.Add(_rectChild.ConvertToLayoutElement(legend));

			return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, children.ToArray(), -1);
		}

		internal override MapLegendTextEditInfo GetTextEditInfo(Point layoutPos, MapLegendElement mapLegendElement)
		{
			// Only labels can be edited; a point on the arrows or the swatch returns null.
			foreach (MapLegendBlock child in _textChildren)
			{
				if (child.Position.IsPointInsideL(layoutPos))
					return child.GetTextEditInfo(layoutPos, mapLegendElement);
			}
			return null;
		}

		internal override void DisableEditing()
		{
			foreach (MapLegendBlock child in _textChildren)
			{
				child.DisableEditing();
			}
		}
	}
}
