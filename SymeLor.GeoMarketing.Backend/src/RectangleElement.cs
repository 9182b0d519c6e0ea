/*
 * Holds a rectangle layout element whose corners may be rounded, and keeps its corner radius in
 * step with its bounding box. The radius is loaded from and saved to binary and XML storage, and
 * changes go through owner transactions that fire RoundnessChanged or GeometryChanged events.
 * Map-facing members convert the stored integer radius to projected map units with the same
 * formula, evaluated at the centre of the rectangle. Screen, selection, object-layer and PDF
 * drawing build either a plain box or four quarter arcs from that radius. Mementos capture and
 * restore the radius together with pen, brush, shadow, position, group and hyperlink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.Compatibility;
using Infragistics.Documents.Reports.Text;
using Infragistics.Documents.Reports.Utils;
using Graphics = Infragistics.Documents.Reports.Graphics;

namespace SymeLor.GeoMarketing.Backend
{
	public class RectangleElement : FilledLayoutElement, IRectangleElement
	{
		// ***** PRIVATE DATA *****

		private const double RadiusDegInUnits = 1.8e+08;
		/// <summary>
		/// Used together with RadiusDegInUnits in the layout-to-map radius formula, value * PI *
		/// SphereRadius / RadiusDegInUnits, and in its inverse.
		/// </summary>
		private const double SphereRadius = 6378.13720703125;

		/// <summary>
		/// Corner radius in the same units as _rect; 0 draws square corners. The setters clamp it
		/// to at most half the width and half the height, with integer division, so a 101 x 40 box
		/// allows at most min(50, 20) = 20.
		/// </summary>
		private int _roundRadius;

		// ***** CONSTRUCTORS *****

		public RectangleElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, // _owner = null for objects in a background layer
			bool rounded, long offset)
			: base(owner, page, group, br, rounded ? LayoutElementType.RoundRectangle : LayoutElementType.Rectangle, offset)
		{
			// Read after the base constructor has consumed its own fields, so the order must match
			// StoreTo, which writes this Int32 last.
			_roundRadius = br.ReadInt32();
		}
		public RectangleElement(ProjectMember owner, Page page, GroupElement group, int key, RECTANGLE rect, int unsortedIndex) // _owner = null for objects in a background layer
			: base(owner, page, group, LayoutElementType.Rectangle, rect, key, unsortedIndex)
		{
			// This overload always creates a plain Rectangle with square corners.
			_roundRadius = 0;
		}
		public RectangleElement(ProjectMember owner, Page page, GroupElement group, int key, RECTANGLE rect, int roundRadius, int unsortedIndex) // _owner = null for objects in a background layer
			: base(owner, page, group, LayoutElementType.RoundRectangle, rect, key, unsortedIndex)
		{
			// Clamping against each half-side in turn leaves the smaller limit. For example, width
			// 100, height 40 and radius 30: the width check keeps 30, then the height check lowers
			// it to 20.
			if (roundRadius > _rect.AbsWidth / 2)
			{
				roundRadius = _rect.AbsWidth / 2;
			}
			if (roundRadius > _rect.AbsHeight / 2)
			{
				roundRadius = _rect.AbsHeight / 2;
			}
			_roundRadius = roundRadius;
		}

		// Loading
		public RectangleElement(XmlElement element, ProjectMember owner, Page page, GroupElement group) // _owner = null for objects in a background layer
			: base(element, owner, page, group, element.HasAttribute("roundRadius") ? LayoutElementType.RoundRectangle : LayoutElementType.Rectangle)
		{
			// A missing attribute yields 0; the type chosen above already depends on whether the
			// attribute exists.
			_roundRadius = XmlTools.ParseIntAttribute(element, "roundRadius", 0);
		}

		// ***** PUBLIC METHODS *****

		public void SetRectangle(RECTANGLE r)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
			}
			// Every mutator opens a named owner transaction, takes the write lock, and commits in
			// finally; the catch rolls back before rethrowing.
			Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
			try
			{
				_owner.WriteLock(transaction);
				// The box is updated first, so the radius checks below use the new size r rather
				// than the old _rect.
				SetBoundingRectangle(r);
				// Each clamp is wrapped in its own abort/apply RoundnessChanged pair, so shrinking
				// both sides can fire the pair twice.
				if (_roundRadius > r.AbsWidth / 2)
				{
					EventHub.FireEvent(transaction, this, EventHub.EventType.RoundnessChanged, false); // fire abort
					_roundRadius = r.AbsWidth / 2;
					EventHub.FireEvent(transaction, this, EventHub.EventType.RoundnessChanged, true); // fire apply
				}
				if (_roundRadius > r.AbsHeight / 2)
				{
					EventHub.FireEvent(transaction, this, EventHub.EventType.RoundnessChanged, false); // fire abort
					_roundRadius = r.AbsHeight / 2;
					EventHub.FireEvent(transaction, this, EventHub.EventType.RoundnessChanged, true); // fire apply
				}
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
		protected internal override void SetMapRectangle(RectF rect, IProjection proj)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
			}
			Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
			try
			{
				_owner.WriteLock(transaction);
				// The base call updates _rect, so refPoint below is the centre of the new layout
				// rectangle.
				base.SetMapRectangle(rect, proj);
				// Just an approximation: radius at this point, latitude
				System.Drawing.Point refPoint = new System.Drawing.Point((_rect.Left + _rect.Right) / 2, (_rect.Top + _rect.Bottom) / 2);
				// The stored radius is converted to map units at the centre point and then
				// compared with half the smaller side of the requested map rectangle.
				float rr = proj.Project(_roundRadius / RadiusDegInUnits * Math.PI * SphereRadius, refPoint);
				float maxRr = Math.Min(rect.AbsWidth / 2.0f, rect.AbsHeight / 2.0f);
				if (rr > maxRr)
				{
					rr = maxRr;
					// convert back to map-neutral value
					_roundRadius = (int) proj.Unproject((float) (rr * RadiusDegInUnits / Math.PI / SphereRadius), refPoint);
				}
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
		protected internal override void Stretch(Vector v, StretchType st, bool proportional, RECTANGLE box)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
			}
			// The current box becomes a polygon so the shared stretch routine can move its
			// corners; the stretched polygon's bounding box is then applied through SetRectangle,
			// which also re-clamps the radius.
			Polygon poly = new Polygon(_rect);
			System.Drawing.Point[] stretchPoly = poly.Points;
			Tools.StretchPolygon(st, v, stretchPoly, box, proportional);
			poly.Points = stretchPoly;
			poly.UpdateBox();
			SetRectangle(poly.Box);
		}

		public int RoundRadius
		{
			get
			{
				if (_disposed)
				{
					throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
				}
				// A read uses a transaction with no name and a read lock; it still commits in
				// finally after the value is returned.
				Transaction transaction = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _roundRadius;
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
			set
			{
				if (_disposed)
				{
					throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeRectangleRoundness");
				try
				{
					_owner.WriteLock(transaction);
					// The abort event fires and the memento is saved before the field changes, so
					// undo restores the old radius.
					EventHub.FireEvent(transaction, this, EventHub.EventType.RoundnessChanged, false); // fire abort
					transaction.SaveObjectMemento(this);
					// Only values above half a side are lowered; smaller values are stored
					// unchanged.
					if (value > _rect.AbsWidth / 2)
					{
						value = _rect.AbsWidth / 2;
					}
					if (value > _rect.AbsHeight / 2)
					{
						value = _rect.AbsHeight / 2;
					}
					_roundRadius = value;
					EventHub.FireEvent(transaction, this, EventHub.EventType.RoundnessChanged, true); // fire apply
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
		}

		// Convert roundRadius => mapRadiusX, mapRadiusY
		public float GetMapRoundRadius(IProjection proj)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
			}
			Transaction transaction = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(transaction);
				// Just an approximation: radius at this point, latitude
				System.Drawing.Point refPoint = new System.Drawing.Point((_rect.Left + _rect.Right) / 2, (_rect.Top + _rect.Bottom) / 2);
				// Same conversion as in SetMapRectangle: radius / RadiusDegInUnits * PI *
				// SphereRadius, projected at the rectangle centre.
				return proj.Project(_roundRadius / RadiusDegInUnits * Math.PI * SphereRadius, refPoint);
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
		public void SetMapRoundRadius(float value, IProjection proj)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType.FullName);
			}
			Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeRectangleRoundness");
			try
			{
				_owner.WriteLock(transaction);
				// GeometryChanged is raised on the owner with this element's unsorted index,
				// sorted index and key. This requires _owner to be a Layer, and the cast throws
				// otherwise.
				EventHub.ObjectRange objRange = new EventHub.ObjectRange(UnsortedIndex, ((Layer)_owner).UnsortedIndexToSortedIndex_Impl(UnsortedIndex), ((Layer)_owner).UnsortedIndexToKey_Impl(UnsortedIndex));
				EventHub.FireEvent(transaction, _owner, EventHub.EventType.GeometryChanged, false, objRange); // fire abort
				transaction.SaveObjectMemento(this);
				// Just an approximation: radius at this point, latitude
				System.Drawing.Point refPoint = new System.Drawing.Point((_rect.Left + _rect.Right) / 2, (_rect.Top + _rect.Bottom) / 2);
				// The limit is taken in map units from the current map rectangle, unlike the
				// RoundRadius setter, which clamps in layout units.
				RectF rect = GetMapRectangle(proj); // obtain current state
				if (value > rect.AbsWidth / 2)
				{
					value = rect.AbsWidth / 2;
				}
				if (value > rect.AbsHeight / 2)
				{
					value = rect.AbsHeight / 2;
				}
				// The clamped map value goes back through the inverse formula, and the int cast
				// truncates it to whole layout units.
				_roundRadius = (int) proj.Unproject((float) (value * RadiusDegInUnits / Math.PI / SphereRadius), refPoint);
				EventHub.FireEvent(transaction, _owner, EventHub.EventType.GeometryChanged, true, objRange); // fire apply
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

		protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, // interactive editor rectangle in layout units
			LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, // direct layout paint or not?
			Page activePage)
		{
			// One brush, one pen and one shadow are set up at slot 0, which the DrawObjectShadow
			// and DrawObject calls below refer to.
			drawManager.ClearObject(dmBuffer);

			drawManager.LayerType = LayerType.Vectors;
			drawManager.InitBrushes(1);
			drawManager.SetupBrush(0, _brush);
			drawManager.InitPens(1);
			drawManager.SetupPen(0, _pen);
			drawManager.InitShadows(1);
			drawManager.SetupShadow(0, _shadow);
			if (_roundRadius == 0)
			{
				drawManager.AddLayoutBox(_rect, dmBuffer);
			}
			else
			{
				var rect = _rect;
				// Each corner box is 2 * radius wide and tall, with Top - 2r lying inside the box.
				// The four arcs start at 180, 270, 0 and 90 degrees and each sweeps 90 degrees,
				// giving one quarter per corner in that order.
				RECTANGLE r = new RECTANGLE(rect.Left, rect.Top, rect.Left + 2 * _roundRadius, rect.Top - 2 * _roundRadius);
				drawManager.AddLayoutArc(r, 180.0f, 90.0f, dmBuffer);

				r = new RECTANGLE(rect.Right - 2 * _roundRadius, rect.Top, rect.Right, rect.Top - 2 * _roundRadius);
				drawManager.AddLayoutArc(r, 270.0f, 90.0f, dmBuffer);

				r = new RECTANGLE(rect.Right - 2 * _roundRadius, rect.Bottom + 2 * _roundRadius, rect.Right, rect.Bottom);
				drawManager.AddLayoutArc(r, 0.0f, 90.0f, dmBuffer);

				r = new RECTANGLE(rect.Left, rect.Bottom + 2 * _roundRadius, rect.Left + 2 * _roundRadius, rect.Bottom);
				drawManager.AddLayoutArc(r, 90.0f, 90.0f, dmBuffer);
			}
			// The part is closed before the shadow is drawn, and the shadow is drawn before the
			// object so the fill covers it.
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
			drawManager.DrawObject(0, -1, 0, dmBuffer);
		}

		protected internal override void DrawPdf(Infragistics.Documents.Reports.Graphics.IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp) // layout units to points
		{
			// A progress step fires before the cancel check, so a cancelled export still counts
			// this element's step.
			epp.FireStep();
			if (epp.Cancelled)
			{
				return;
			}
			epp.Progress.Value++;
			// Fills or outlines that the PDF helper cannot express are rendered as a bitmap
			// instead of vectors.
			if (!PdfHelper.SupportsBrush(_brush) || !PdfHelper.SupportsPen(_pen))
			{
				DrawPdfBitmap(igraphics, activePage, mapDpi, fileBuffer, epp);
				return;
			}
			RectangleF refRect;
			if (_roundRadius == 0)
			{
				// Square corners use the shared base path; only rounded corners are drawn here
				// directly.
				refRect = DrawPdf_Before(igraphics, fileBuffer, mapDpi);
				DrawPdf_After(refRect, igraphics, activePage, mapDpi, fileBuffer);
			}
			else
			{
				// Converted to points once; the corner size passed to DrawRoundedRect is 2 * rr,
				// matching the 2-radius arc boxes used for screen drawing.
				float rr = (float) UnitConverter.LayoutUnitsToPoint(_roundRadius);
				RectangleF rect;
				// first draw shadow 
				if (_shadow.ShadowColor.A != 0 &&
					(_shadow.Offset.X != 0 || _shadow.Offset.Y != 0))
				{
					igraphics.SaveState();
					igraphics.Brush = PdfHelper.ToPdfBrush(_brush, _shadow);
					igraphics.Pen = PdfHelper.ToPdfPen(_pen, _shadow);
					rect = PdfHelper.ToPdfCoords(_rect, _shadow, _page);
					// The shadow is drawn only when its colour is not fully transparent and it has
					// a non-zero offset. It is filled and stroked in one call inside its own saved
					// state.
					igraphics.DrawRoundedRect(rect.X, rect.Y, rect.Width, rect.Height, 2 * rr, 2 * rr, Graphics.PaintMode.FillStroke);
					igraphics.RestoreState();
				}
				// fill
				igraphics.SaveState();
				rect = PdfHelper.ToPdfCoords(_rect, _page);
				igraphics.Brush = PdfHelper.ToPdfBrush(_brush, fileBuffer);
				Graphics.Pen[] pdfPens = PdfHelper.ToPdfPens(_pen);
				// The fill uses only the brush; the outline is stroked separately afterwards.
				igraphics.DrawRoundedRect(rect.X, rect.Y, rect.Width, rect.Height, 2 * rr, 2 * rr, Graphics.PaintMode.Fill);
				igraphics.RestoreState();
				// draw
				igraphics.SaveState();
				// The pen description may expand to several PDF pens, and the same rounded outline
				// is stroked once per pen in array order.
				foreach (Graphics.Pen pdfPen in pdfPens)
				{
					igraphics.Pen = pdfPen;
					igraphics.DrawRoundedRect(rect.X, rect.Y, rect.Width, rect.Height, 2 * rr, 2 * rr, Graphics.PaintMode.Stroke);
				}
				igraphics.RestoreState();
			}
		}

		protected internal override void DrawSelection(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, // interactive editor rectangle in layout units
			LayoutDisplayContext dc,
			IMapLayer[] workLayers, bool toggle)
		{
			bool drawFrame = false;
			// A selection frame is drawn only for fills opaque enough to hide the usual marker.
			// Solid needs foreground alpha above 127. Pattern and texture need the
			// two alphas to sum past 255, for example 128 + 128. Gradient always draws one, and other
			// brush types never do.
			switch (_brush.Type)
			{
				case BrushType.Solid:
					if (_brush.Foreground.A > 127) drawFrame = true;
					break;
				case BrushType.Pattern:
				case BrushType.Texture:
					if (_brush.Foreground.A + _brush.Background.A > 255) drawFrame = true;
					break;
				case BrushType.Gradient:
					drawFrame = true;
					break;
			}
			if (drawFrame)
			{
				drawManager.LayerType = LayerType.Vectors;
				drawManager.ClearObject(dmBuffer);
				// The frame uses a default brush with a black foreground and does not set up any
				// pen or shadow.
				BrushDescription b = BrushDescription.CreateDefault();
				b.Foreground = Color.Black;
				drawManager.InitBrushes(1);
				drawManager.SetupBrush(0, b);

				// Same box-or-four-arcs outline as Draw, built in layout units.
				if (_roundRadius == 0)
				{
					drawManager.AddLayoutBox(_rect, dmBuffer);
				}
				else
				{
					var rect = _rect;
					RECTANGLE r = new RECTANGLE(rect.Left, rect.Top, rect.Left + 2 * _roundRadius, rect.Top - 2 * _roundRadius);
					drawManager.AddLayoutArc(r, 180.0f, 90.0f, dmBuffer);

					r = new RECTANGLE(rect.Right - 2 * _roundRadius, rect.Top, rect.Right, rect.Top - 2 * _roundRadius);
					drawManager.AddLayoutArc(r, 270.0f, 90.0f, dmBuffer);

					r = new RECTANGLE(rect.Right - 2 * _roundRadius, rect.Bottom + 2 * _roundRadius, rect.Right, rect.Bottom);
					drawManager.AddLayoutArc(r, 0.0f, 90.0f, dmBuffer);

					r = new RECTANGLE(rect.Left, rect.Bottom + 2 * _roundRadius, rect.Left + 2 * _roundRadius, rect.Bottom);
					drawManager.AddLayoutArc(r, 90.0f, 90.0f, dmBuffer);
				}
				drawManager.DrawObject(-1, -1, 0, dmBuffer);
			}
		}

		protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
		{
			// Hidden objects add nothing to the buffer.
			if (!ml.IsObjectVisible_Impl(_unsortedIndex))
			{
				return;
			}
			drawManager.ClearObject(dmBuffer);
			drawManager.LayerType = LayerType.Vectors;
			ObjectRenderer ren = (ObjectRenderer) ml.ActiveRenderer;
			// Pen, brush and shadow come from the layer's active renderer for this object rather
			// than from the element's own descriptions.
			ren.InitAttributes(drawManager, _unsortedIndex, this);
			// do not cache MapRectangle
			IProjection proj = drawManager.Projection;
			// The map rectangle is recomputed on each draw so it follows the current projection.
			RectF rect = GetMapRectangle(proj);
			// Just an approximation: radius at this point, latitude
			System.Drawing.Point refPoint = new System.Drawing.Point((_rect.Left + _rect.Right) / 2, (_rect.Top + _rect.Bottom) / 2);
			float rr = proj.Project(_roundRadius / RadiusDegInUnits * Math.PI * SphereRadius, refPoint);
			// The check uses the projected value, so a radius that projects to exactly 0 draws a
			// plain box.
			if (rr == 0)
			{
				drawManager.AddMapBox(rect, dmBuffer);
			}
			else
			{
				// The same corner layout as Draw, but in map coordinates built from the projected
				// radius rr.
				RectF r = new RectF(rect.Left, rect.Top, rect.Left + 2 * rr, rect.Top - 2 * rr);
				drawManager.AddMapArc(r, 180.0f, 90.0f, dmBuffer);

				r = new RectF(rect.Right - 2 * rr, rect.Top, rect.Right, rect.Top - 2 * rr);
				drawManager.AddMapArc(r, 270.0f, 90.0f, dmBuffer);

				r = new RectF(rect.Right - 2 * rr, rect.Bottom + 2 * rr, rect.Right, rect.Bottom);
				drawManager.AddMapArc(r, 0.0f, 90.0f, dmBuffer);

				r = new RectF(rect.Left, rect.Bottom + 2 * rr, rect.Left + 2 * rr, rect.Bottom);
				drawManager.AddMapArc(r, 90.0f, 90.0f, dmBuffer);
			}
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
			drawManager.DrawObject(0, -1, 0, dmBuffer);
		}

		protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
		{
			drawManager.ClearObject(dmBuffer);

			drawManager.LayerType = LayerType.Vectors;
			ObjectRenderer ren = (ObjectRenderer) ml.ActiveRenderer;
			// The geometry is built as in ObjLayer_Draw, but the shape is drawn with DrawObjectID
			// using the given id, without a shadow, and without the visibility check.
			ren.InitAttributes(drawManager, _unsortedIndex, this);

			IProjection proj = drawManager.Projection;
			RectF rect = GetMapRectangle(proj);
			// Just an approximation: radius at this point, latitude
			System.Drawing.Point refPoint = new System.Drawing.Point((_rect.Left + _rect.Right) / 2, (_rect.Top + _rect.Bottom) / 2);
			float rr = proj.Project(_roundRadius / RadiusDegInUnits * Math.PI * SphereRadius, refPoint);
			if (rr == 0)
			{
				drawManager.AddMapBox(rect, dmBuffer);
			}
			else
			{
				RectF r = new RectF(rect.Left, rect.Top, rect.Left + 2 * rr, rect.Top - 2 * rr);
				drawManager.AddMapArc(r, 180.0f, 90.0f, dmBuffer);

				r = new RectF(rect.Right - 2 * rr, rect.Top, rect.Right, rect.Top - 2 * rr);
				drawManager.AddMapArc(r, 270.0f, 90.0f, dmBuffer);

				r = new RectF(rect.Right - 2 * rr, rect.Bottom + 2 * rr, rect.Right, rect.Bottom);
				drawManager.AddMapArc(r, 0.0f, 90.0f, dmBuffer);

				r = new RectF(rect.Left, rect.Bottom + 2 * rr, rect.Left + 2 * rr, rect.Bottom);
				drawManager.AddMapArc(r, 90.0f, 90.0f, dmBuffer);
			}
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectID(0, id, dmBuffer);
		}
		protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
		{
			RECTANGLE r = _rect;
			// Only the centre point of the rectangle is tested against the region, not its whole
			// area.
			System.Drawing.Point p = new System.Drawing.Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);
			return drawManager.GeoPointInsideRegion(p);
		}

		// ***** INTERNAL METHODS *****

		internal override int GetStorageSize()
		{
			// The 4 bytes are the Int32 radius that StoreTo appends after the base data.
			return base.GetStorageSize() + 4;
		}
		internal override void StoreTo(BinaryWriter bw, long offset)
		{
			base.StoreTo(bw, offset);
			bw.Write(_roundRadius);
		}
		internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
		{
			if (objRenderer == null)
			{
				// Without a renderer, the element is written in its stored layout at
				// _writeBackInternalOffset; with one, the base export is followed by the radius,
				// so the radius is the last Int32 in both cases.
				StoreTo(bw, _writeBackInternalOffset);
			}
			else
			{
				base.Export(bw, objRenderer);
				bw.Write(_roundRadius);
			}
		}
		internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
		{
			var xe = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
			// The attribute is written only for RoundRectangle, and the XML constructor uses its
			// presence to pick that type. A plain Rectangle therefore reloads with radius 0.
			if (_type == LayoutElementType.RoundRectangle)
			{
				xe.SetAttribute("roundRadius", XmlTools.Format(_roundRadius));
			}
			return xe;
		}

		// **************************** IMPLEMENTATION OF IMEMENTO

		public override IMemento CreateMemento()
		{
			Memento memento = new Memento();
			// Only the pen is explicitly cloned; the other fields are assigned as they are.
			memento.Pen = (PenDescription) _pen.Clone();
			memento.Brush = _brush;
			memento.Shadow = _shadow;
			memento.Position = _rect;
			memento.Roundness = _roundRadius;
			memento.Group = _group;
			memento.Hyperlink = _hyperlink;
			return memento;
		}
		public override void RestoreState(IMemento memento)
		{
			// The cast requires a memento created by this class's CreateMemento.
			Memento mem = (Memento) memento;
			_pen = mem.Pen;
			_brush = mem.Brush;
			_shadow = mem.Shadow;
			_rect = mem.Position;
			_roundRadius = mem.Roundness;
			_group = mem.Group;
			_hyperlink = mem.Hyperlink;
		}

		// ***** PRIVATE CLASS *****

		private class Memento : IMemento
		{
			// Public properties
			public PenDescription Pen;
			public BrushDescription Brush;
			public ShadowDescription Shadow;
			public RECTANGLE Position;
			public int Roundness;
			public GroupElement Group;
			public string Hyperlink;

			public int MemorySize
			{
				get
				{
					// A fixed size is reported regardless of the content, for example the length
					// of the hyperlink string.
					return 228;
				}
			}
		}
	}
}
