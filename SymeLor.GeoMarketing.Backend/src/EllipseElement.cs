/*
 * Represents an ellipse on a layout page, built from a binary stream, from explicit bounds or from
 * XML, with its fill, pen and shadow fields held by the filled-element base. Its bounding
 * rectangle is drawn four ways: on screen through a DrawManager, into PDF through IGraphics, as a
 * selection highlight, and as a map-layer object whose geo bounds are projected around their
 * center. A position change runs inside an owner transaction that snapshots the element as a
 * Memento first, and RestoreState writes such a snapshot back into the same fields.
 */
using System;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

using Infragistics.Documents.Reports.Graphics;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Pen = Infragistics.Documents.Reports.Graphics.Pen;
using Infragistics.Documents.Reports.Utils;

using System.Drawing;
using System.Xml;


namespace SymeLor.GeoMarketing.Backend
{
	public class EllipseElement : FilledLayoutElement, IEllipseElement
	{
		#region constructor

		public EllipseElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset)
			: base(owner, page, group, br, LayoutElementType.EllipseElement, offset)
		{
		}

		public EllipseElement(ProjectMember owner, Page page, GroupElement group, int key, RECTANGLE rect,
							  int unsortedIndex)
			: base(owner, page, group, LayoutElementType.EllipseElement, rect, key, unsortedIndex)
		{
		}

		public EllipseElement(XmlElement element, ProjectMember owner, Page page, GroupElement group)
			: base(element, owner, page, group, LayoutElementType.EllipseElement)
		{
		}

		#endregion

		public void SetRectangle(RECTANGLE r)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
			try
			{
				// The write lock and the snapshot come before SetBoundingRectangle, so the memento
				// holds the bounds from before the change.
				_owner.WriteLock(t);

				t.SaveObjectMemento(this);

				SetBoundingRectangle(r);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox,
											  LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras,
											  Page activePage)
		{
			// Uses one brush, pen and shadow slot each, all at index 0, which the DrawObjectShadow
			// and DrawObject calls below refer to.
			drawManager.ClearObject(dmBuffer);
			drawManager.LayerType = LayerType.Polygon;

			drawManager.InitBrushes(1);
			drawManager.SetupBrush(0, _brush);

			drawManager.InitPens(1);
			drawManager.SetupPen(0, _pen);

			drawManager.InitShadows(1);
			drawManager.SetupShadow(0, _shadow);

			drawManager.AddLayoutEllipse(_rect, dmBuffer);
			drawManager.EndPart(dmBuffer);
			// The shadow is drawn before the object so the ellipse paints over it.
			drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
			drawManager.DrawObject(0, -1, 0, dmBuffer);
		}

		protected internal override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
		{
			epp.FireStep();
			epp.Progress.Value += 1;
			// If either the brush or the pen has no PDF form, the whole element is drawn through
			// the bitmap path instead.
			if (!PdfHelper.SupportsBrush(_brush) || !PdfHelper.SupportsPen(_pen))
			{
				DrawPdfBitmap(igraphics, activePage, mapDpi, fileBuffer, epp);
				return;
			}

			// Shadow
			if (_shadow.ShadowColor.A != 0)
			{
				// A shadow is drawn only when its color is not fully transparent and it has a
				// nonzero offset.
				if (_shadow.Offset.X != 0 || _shadow.Offset.Y != 0)
				{
					igraphics.SaveState();
					RectangleF pRect = PdfHelper.ToPdfCoords(_rect, _shadow, _page);
					igraphics.Brush = PdfHelper.ToPdfBrush(_brush, _shadow);
					igraphics.Pen = PdfHelper.ToPdfPen(_pen, _shadow);
					igraphics.DrawEllipse(pRect.X, pRect.Y, pRect.Width, pRect.Height, PaintMode.FillStroke);
					igraphics.RestoreState();
				}
			}

			// Main
			igraphics.SaveState();
			RectangleF paintMainRect = PdfHelper.ToPdfCoords(_rect, _page);
			igraphics.Brush = PdfHelper.ToPdfBrush(_brush, fileBuffer);
			igraphics.DrawEllipse(paintMainRect.X, paintMainRect.Y, paintMainRect.Width, paintMainRect.Height, PaintMode.FillInterior);
			igraphics.RestoreState();

			// Border
			igraphics.SaveState();
			// ToPdfPens can give several pens; each strokes the same outline in turn, so later
			// pens draw over earlier ones.
			foreach (Pen pen in PdfHelper.ToPdfPens(_pen))
			{
				igraphics.Pen = pen;
				igraphics.DrawEllipse(paintMainRect.X, paintMainRect.Y, paintMainRect.Width, paintMainRect.Height, PaintMode.Stroke);
			}
			igraphics.RestoreState();
		}

		protected internal override void DrawSelection(DrawManager drawManager, DrawManagerBuffer dmBuffer,
													   RECTANGLE clipBox, LayoutDisplayContext dc,
													   IMapLayer[] workLayers, bool toggle)
		{
			bool drawShadow = false;
			// A highlight is drawn only for fills opaque enough: solid needs foreground alpha
			// above 127, pattern and texture need the two alphas to sum above 255 (200 + 100 = 300
			// qualifies), gradient always qualifies, and any other type draws nothing.
			switch (_brush.Type)
			{
				case BrushType.Solid:
					if (_brush.Foreground.A > 127)
					{
						drawShadow = true;
					}
					break;
				case BrushType.Pattern:
				case BrushType.Texture:
					if (_brush.Foreground.A + _brush.Background.A > 255)
					{
						drawShadow = true;
					}
					break;
				case BrushType.Gradient:
					drawShadow = true;
					break;
			}

			if (drawShadow)
			{
				drawManager.LayerType = LayerType.Polygon;
				drawManager.ClearObject(dmBuffer);

				// The highlight is a default brush with a black foreground, filling the element's
				// Rectangle.
				BrushDescription brush = BrushDescription.CreateDefault();
				brush.Foreground = Color.Black;

				drawManager.InitBrushes(1);
				drawManager.SetupBrush(0, brush);

				drawManager.AddLayoutEllipse(Rectangle, dmBuffer);
				drawManager.DrawObject(-1, -1, 0, dmBuffer);
			}
		}

		protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer,
													   LayoutDisplayContext dc, MapLayer ml)
		{
			// Objects hidden on this layer are skipped before any attributes are set.
			if (!ml.IsObjectVisible_Impl(_unsortedIndex))
			{
				return;
			}

			drawManager.LayerType = LayerType.Polygon;
			// The cast throws if the layer's active renderer is not an ObjectRenderer.
			ObjectRenderer r = (ObjectRenderer) ml.ActiveRenderer;
			r.InitAttributes(drawManager, _unsortedIndex, this);

			drawManager.ClearObject(dmBuffer);

			// Determine the ellipse's size and position
			IProjection proj = drawManager.Projection;
			RECTANGLE r0 = _rect;
			// Integer division truncates: bounds Left 10, Right 30, Top 50, Bottom 20 give center
			// (20, 35).
			Point center = new Point((r0.Left + r0.Right)/2, (r0.Top + r0.Bottom)/2);
			PointF pCenter = proj.Project(center);
			RectF ellipseRect = new RectF(pCenter.X, pCenter.Y, pCenter.X, pCenter.Y);
			int deltaLongitude = r0.Right - r0.Left;
			// The longitude span is scaled by the fixed factors into a length and then projected
			// at the center to get the drawn width; the height is found the same way from the
			// latitude span.
			float deltaX = proj.Project(deltaLongitude/180000000.0*Math.PI*
										6378.137f, center);
			int deltaLatitude = r0.Top - r0.Bottom;
			float deltaY = proj.Project(deltaLatitude/180000000.0*Math.PI*
										6378.137f, center);
			// The projected rectangle starts as a point at the projected center and is widened by
			// half of each extent on every side.
			ellipseRect.Left = ellipseRect.Left - deltaX/2;
			ellipseRect.Right = ellipseRect.Right + deltaX/2;
			ellipseRect.Bottom = ellipseRect.Bottom - deltaY/2;
			ellipseRect.Top = ellipseRect.Top + deltaY/2;

			drawManager.AddMapEllipse(ellipseRect, dmBuffer);
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
			drawManager.DrawObject(0, -1, 0, dmBuffer);
		}

		protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer,
															LayoutDisplayContext dc, MapLayer ml, int id)
		{
			// Uses the same geometry as ObjLayer_Draw but draws the ellipse with the given id
			// instead of its colors, and does no visibility check.
			drawManager.LayerType = LayerType.Polygon;
			ObjectRenderer r = (ObjectRenderer) ml.ActiveRenderer;
			r.InitAttributes(drawManager, _unsortedIndex, this);

			drawManager.ClearObject(dmBuffer);

			// Determine the ellipse's size and position
			IProjection proj = drawManager.Projection;
			RECTANGLE r0 = _rect;
			Point center = new Point((r0.Left + r0.Right)/2, (r0.Top + r0.Bottom)/2);
			PointF pCenter = proj.Project(center);
			RectF ellipseRect = new RectF(pCenter.X, pCenter.Y, pCenter.X, pCenter.Y);
			int deltaLongitude = r0.Right - r0.Left;
			float deltaX = proj.Project(deltaLongitude / 180000000.0 * Math.PI * 6378.137f, center);
			int deltaLatitude = r0.Top - r0.Bottom;
			float deltaY = proj.Project(deltaLatitude / 180000000.0 * Math.PI * 6378.137f, center);
			ellipseRect.Left -= deltaX / 2;
			ellipseRect.Right += deltaX / 2;
			ellipseRect.Bottom -= deltaY / 2;
			ellipseRect.Top += deltaY / 2;

			drawManager.AddMapEllipse(ellipseRect, dmBuffer);
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectID(0, id, dmBuffer);
		}

		protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer,
																 LayoutDisplayContext dc, MapLayer ml)
		{
			RECTANGLE r0 = _rect;
			Point center = new Point((r0.Left + r0.Right)/2, (r0.Top + r0.Bottom)/2);
			// Only the center is tested, so an ellipse counts as inside when its center lies in
			// the region, whatever its extent.
			return drawManager.GeoPointInsideRegion(center);
		}

		internal override int GetStorageSize()
		{
			int st = 0;
			// Adds nothing to the base size.
			st += base.GetStorageSize();
			return st;
		}

		internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
		{
			// Without a renderer the element is written with its own StoreTo at the write-back
			// offset; with one, the base export is used.
			if (objRenderer == null)
			{
				StoreTo(bw, _writeBackInternalOffset);
			}
			else
			{
				base.Export(bw, objRenderer);
			}
		}

		/// <summary>
		/// Snapshot of the fields that RestoreState writes back: pen, brush, shadow, hyperlink,
		/// bounds and group.
		/// </summary>
		private class Memento : IMemento
		{
			public PenDescription Pen;
			public BrushDescription Brush;
			public ShadowDescription Shadow;
			public string Hyperlink;

			public RECTANGLE Position;
			public GroupElement Group;

			public int MemorySize
			{
				get { return 224; }
			}
		}

		public override IMemento CreateMemento()
		{
			return new Memento
				{
					Pen = _pen.Clone(),
					Brush = _brush,
					Shadow = _shadow,
					Position = _rect,
					Group = _group,
					Hyperlink = _hyperlink
				};
		}

		public override void RestoreState(IMemento memento)
		{
			// The cast throws if the memento was not made by this class's CreateMemento.
			Memento m = (Memento) memento;
			_pen = m.Pen;
			_brush = m.Brush;
			_shadow = m.Shadow;
			_rect = m.Position;
			_group = m.Group;
			_hyperlink = m.Hyperlink;
		}
	}
}
