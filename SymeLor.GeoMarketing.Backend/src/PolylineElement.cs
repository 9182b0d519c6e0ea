/*
 * A polyline layout element stores its vertices as an integer point array and carries that array
 * between a binary store, XML, undo mementos and the draw manager. Three constructors fill the
 * array from a binary reader, a caller's array or a "points" XML element, and StoreTo/Export and
 * CreateXml write the same layouts back. The public accessors open a transaction on the owner and
 * take a read or write lock before touching the array. The Shift, Stretch and draw overrides use
 * the array directly and work inside the caller's current transaction. When the owner is a Layout
 * the integer bounding box is kept up to date; otherwise the owner is cast to Layer and a
 * projected map rectangle is stored.
 */
namespace SymeLor.GeoMarketing.Backend
{
	public class PolylineElement : DrawnLayoutElement, SymeLor.GeoMarketing.Interfaces.IPolylineElement, SymeLor.GeoMarketing.Interfaces.IDrawnLayoutElement, SymeLor.GeoMarketing.Interfaces.ILayoutElement
	{
		/// <summary>
		/// Vertex list in integer coordinates. The Points getter and setter hand out and take
		/// copies, but the projected Shift and Stretch overloads overwrite this array in place
		/// through Unproject.
		/// </summary>
		private System.Drawing.Point[] _vertices;

		/// <summary>
		/// Reads a 32-bit count and then one X,Y pair of 32-bit integers per vertex. The base
		/// constructor reads first, so this order must mirror StoreTo: base data, count, pairs. A
		/// count of zero yields an empty array.
		/// </summary>
		public PolylineElement(ProjectMember owner, Page page, GroupElement group, System.IO.BinaryReader br, long offset) : base(owner, page, group, br, SymeLor.GeoMarketing.Shared.LayoutElementType.Polyline, offset)
		{
			int count = br.ReadInt32();
			_vertices = new System.Drawing.Point[count];
			for (int i = 0; i < count; i++)
			{
				_vertices[i].X = br.ReadInt32();
				_vertices[i].Y = br.ReadInt32();
			}
		}
		/// <summary>
		/// Clones the caller's array so later edits to it do not reach this element. The base
		/// receives a default rectangle, and UpdateBBox(null) then computes the real box, firing
		/// its change events without a transaction.
		/// </summary>
		public PolylineElement(ProjectMember owner, Page page, GroupElement group, int key, System.Drawing.Point[] vertices, int unsortedIndex) : base(owner, page, group, SymeLor.GeoMarketing.Shared.LayoutElementType.Polyline, default(SymeLor.GeoMarketing.Shared.RECTANGLE), key, unsortedIndex)
		{
			_vertices = (System.Drawing.Point[])vertices.Clone();
			UpdateBBox(null);
		}
		/// <summary>
		/// Splits the text of the "points" child on ';' and converts each part with
		/// XmlTools.ConvertPoint, which reverses the format written by CreateXml.
		/// </summary>
		public PolylineElement(System.Xml.XmlElement element, ProjectMember owner, Page page, GroupElement group) : base(element, owner, page, group, SymeLor.GeoMarketing.Shared.LayoutElementType.Polyline)
		{
			System.Xml.XmlElement pointsElement = (System.Xml.XmlElement)element.SelectSingleNode("points");
			string[] parts = pointsElement.InnerText.Split(new char[] { ';' });
			_vertices = new System.Drawing.Point[parts.Length];
			for (int i = 0; i < _vertices.Length; i++)
			{
				_vertices[i] = XmlTools.ConvertPoint(parts[i]);
			}
		}
		/// <summary>
		/// The count is read under a read lock inside a transaction started on the owner. The catch
		/// rolls back and rethrows, and the finally commits on every path.
		/// </summary>
		public int PointCount
		{
			get
			{
				if (_disposed)
				{
					throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return _vertices.Length;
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
		/// <summary>
		/// The getter returns a clone, so callers that modify the returned array do not change the
		/// stored vertices.
		/// </summary>
		public System.Drawing.Point[] Points
		{
			get
			{
				if (_disposed)
				{
					throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return (System.Drawing.Point[])_vertices.Clone();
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
					throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				// Runs in a named transaction under a write lock. The memento is saved before any
				// change so the old vertices can be restored.
				Transaction ta = _owner.StartAndGetTransaction("TA_ChangePolylinePoints");
				try
				{
					_owner.WriteLock(ta);
					ta.SaveObjectMemento(this);
					// On a layout the events name this element, and UpdateBBox may fire nested
					// SizeOrPositionChanged events between the before and after GeometryChanged
					// events.
					if (_owner is Layout)
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, false, new object[0]);
						_vertices = (System.Drawing.Point[])value.Clone();
						UpdateBBox(ta);
						EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, true, new object[0]);
					}
					else
					{
						Layer layer = (Layer)_owner;
						// On a layer the events are raised on the layer itself. The range
						// identifies this object by its unsorted index together with the sorted
						// index and key that the layer maps it to.
						EventHub.ObjectRange range = new EventHub.ObjectRange(UnsortedIndex, layer.UnsortedIndexToSortedIndex_Impl(UnsortedIndex), layer.UnsortedIndexToKey_Impl(UnsortedIndex));
						EventHub.FireEvent(ta, _owner, EventHub.EventType.GeometryChanged, false, new object[] { range });
						EventHub.FireEvent(ta, _owner, EventHub.EventType.CentroidChanged, false, new object[] { range });
						SymeLor.GeoMarketing.Interfaces.IProjection proj = layer.DefaultProjection;
						_vertices = (System.Drawing.Point[])value.Clone();
						// The rectangle starts from infinities that the first projected point
						// replaces. It is then widened by every new vertex projected with the
						// layer's default projection.
						SymeLor.GeoMarketing.Shared.RectF mapRect = new SymeLor.GeoMarketing.Shared.RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
						foreach (System.Drawing.Point pt in value)
						{
							mapRect = mapRect.AddL(proj.Project(pt));
						}
						SetMapRectangle(mapRect, proj);
						EventHub.FireEvent(ta, _owner, EventHub.EventType.GeometryChanged, true, new object[] { range });
						EventHub.FireEvent(ta, _owner, EventHub.EventType.CentroidChanged, true, new object[] { range });
					}
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}
		/// <summary>
		/// Recomputes the integer box: Left and Bottom start at int.MaxValue and Right and Top at
		/// int.MinValue, so each vertex can only tighten them. Top takes the largest Y. For
		/// example, (1,5) and (4,2) give Left 1, Right 4, Bottom 2, Top 5. An empty array leaves
		/// the box inverted. Before and after events fire only when the box actually differs from
		/// _rect.
		/// </summary>
		private void UpdateBBox(Transaction ta)
		{
			SymeLor.GeoMarketing.Shared.RECTANGLE box;
			box.Left = box.Bottom = int.MaxValue;
			box.Right = box.Top = int.MinValue;
			for (int i = 0; i < _vertices.Length; i++)
			{
				if (_vertices[i].X < box.Left)
				{
					box.Left = _vertices[i].X;
				}
				if (_vertices[i].X > box.Right)
				{
					box.Right = _vertices[i].X;
				}
				if (_vertices[i].Y < box.Bottom)
				{
					box.Bottom = _vertices[i].Y;
				}
				if (_vertices[i].Y > box.Top)
				{
					box.Top = _vertices[i].Y;
				}
			}
			if (box != _rect)
			{
				EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, false, new object[0]);
				_rect = box;
				EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, true, new object[0]);
			}
		}
		/// <summary>
		/// Sets up one pen slot and one shadow slot from this element's pen and shadow. The
		/// vertices are pinned with fixed while the draw manager reads them as layout points. The
		/// shadow is drawn before the line so the line lands on top.
		/// </summary>
		protected internal override unsafe void Draw(SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager, SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer dmBuffer, SymeLor.GeoMarketing.Shared.RECTANGLE clipBox, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
		{
			drawManager.LayerType = SymeLor.GeoMarketing.Shared.LayerType.Line;
			drawManager.InitPens(1);
			drawManager.SetupPen(0, _pen);
			drawManager.InitShadows(1);
			drawManager.SetupShadow(0, _shadow);
			drawManager.ClearObject(dmBuffer);
			fixed (System.Drawing.Point* pts = _vertices)
			{
				drawManager.AddLayoutPoints(pts, _vertices.Length, dmBuffer);
			}
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectShadow(0, 0, -1, dmBuffer);
			drawManager.DrawObject(0, -1, -1, dmBuffer);
		}
		/// <summary>
		/// Steps the progress first and returns early when the export is cancelled. Pens the PDF
		/// helper cannot express fall back to a bitmap rendering.
		/// </summary>
		protected internal override void DrawPdf(Infragistics.Documents.Reports.Graphics.IGraphics igraphics, Page activePage, int mapDpi, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer, SymeLor.GeoMarketing.Interfaces.EventProgressParam epp)
		{
			epp.FireStep();
			if (epp.Cancelled)
			{
				return;
			}
			epp.Progress.Value += 1;
			if (!PdfHelper.SupportsPen(_pen))
			{
				DrawPdfBitmap(igraphics, activePage, mapDpi, fileBuffer, epp);
				return;
			}
			// A shadow is drawn only when its colour is not fully transparent and it has a nonzero
			// offset. A shadow with no offset would sit hidden under the line.
			if (_shadow.ShadowColor.A != 0)
			{
				if (_shadow.Offset.X != 0f || _shadow.Offset.Y != 0f)
				{
					igraphics.SaveState();
					igraphics.Pen = PdfHelper.ToPdfPen(_pen, _shadow);
					Infragistics.Documents.Reports.Graphics.Point[] shadowPoints = PdfHelper.ToPdfCoords(_vertices, _shadow, _page);
					igraphics.DrawLines(shadowPoints);
					igraphics.RestoreState();
				}
			}
			igraphics.SaveState();
			Infragistics.Documents.Reports.Graphics.Point[] pdfPoints = PdfHelper.ToPdfCoords(_vertices, _page);
			// ToPdfPens may yield several pens, and each one strokes the same polyline in turn.
			// SaveState and RestoreState keep these pen changes from leaking into later elements.
			foreach (Infragistics.Documents.Reports.Graphics.Pen pen in PdfHelper.ToPdfPens(_pen))
			{
				igraphics.Pen = pen;
				igraphics.DrawLines(pdfPoints);
			}
			igraphics.RestoreState();
		}
		/// <summary>
		/// Objects the map layer marks invisible are skipped. Pen attributes come from the layer's
		/// active renderer, which is cast to ObjectRenderer. The points are added as geo points,
		/// not layout points.
		/// </summary>
		protected internal override unsafe void ObjLayer_Draw(SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager, SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer dmBuffer, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, MapLayer ml)
		{
			if (!ml.IsObjectVisible_Impl(_unsortedIndex))
			{
				return;
			}
			drawManager.LayerType = SymeLor.GeoMarketing.Shared.LayerType.Line;
			SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer renderer = (SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer)ml.ActiveRenderer;
			renderer.InitAttributes(drawManager, _unsortedIndex, this);
			drawManager.ClearObject(dmBuffer);
			fixed (System.Drawing.Point* pts = _vertices)
			{
				drawManager.AddGeoPoints(pts, _vertices.Length, dmBuffer);
			}
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectShadow(0, 0, -1, dmBuffer);
			drawManager.DrawObject(0, -1, -1, dmBuffer);
		}
		/// <summary>
		/// Builds the same geometry as ObjLayer_Draw but calls DrawObjectID with the given id
		/// instead of drawing strokes. Unlike ObjLayer_Draw, it does no visibility check.
		/// </summary>
		protected internal override unsafe void ObjLayer_DrawIndex(SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager, SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer dmBuffer, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, MapLayer ml, int id)
		{
			drawManager.LayerType = SymeLor.GeoMarketing.Shared.LayerType.Line;
			SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer renderer = (SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer)ml.ActiveRenderer;
			renderer.InitAttributes(drawManager, _unsortedIndex, this);
			drawManager.ClearObject(dmBuffer);
			fixed (System.Drawing.Point* pts = _vertices)
			{
				drawManager.AddGeoPoints(pts, _vertices.Length, dmBuffer);
			}
			drawManager.EndPart(dmBuffer);
			drawManager.DrawObjectID(0, id, dmBuffer);
		}
		/// <summary>
		/// Only the geometry is loaded, with no pens or renderer attributes, before the draw
		/// manager is asked whether the object lies inside its region.
		/// </summary>
		protected internal override unsafe bool ObjLayer_IsInsideRegion(SymeLor.GeoMarketing.LowLevelBackend.DrawManager drawManager, SymeLor.GeoMarketing.LowLevelBackend.DrawManagerBuffer dmBuffer, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, MapLayer ml)
		{
			drawManager.LayerType = SymeLor.GeoMarketing.Shared.LayerType.Line;
			drawManager.ClearObject(dmBuffer);
			fixed (System.Drawing.Point* pts = _vertices)
			{
				drawManager.AddGeoPoints(pts, _vertices.Length, dmBuffer);
			}
			drawManager.EndPart(dmBuffer);
			return drawManager.ObjectInsideRegion(dmBuffer);
		}
		/// <summary>
		/// Works in the caller's current transaction. Both before events fire and the memento is
		/// saved before anything changes. The vertices are wrapped in a polygon inside a
		/// multipolygon because Tools.Shift takes a multipolygon. Polygon 0 of the result becomes
		/// the new vertex array.
		/// </summary>
		protected internal override void Shift(SymeLor.GeoMarketing.Shared.Vector v)
		{
			Transaction ta = Backend.CurrentTransaction;
			EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, false, new object[0]);
			EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, false, new object[0]);
			ta.SaveObjectMemento(this);
			SymeLor.GeoMarketing.Shared.Polygon polygon = new SymeLor.GeoMarketing.Shared.Polygon(Points);
			polygon.UpdateBox();
			SymeLor.GeoMarketing.Shared.MultiPolygon multiPolygon = new SymeLor.GeoMarketing.Shared.MultiPolygon(false);
			multiPolygon.AddPolygon(polygon);
			multiPolygon.UpdateBox();
			multiPolygon = SymeLor.GeoMarketing.Shared.Tools.Shift(multiPolygon, v);
			polygon = multiPolygon.GetPolygon(0);
			_vertices = polygon.Points;
			UpdateBBox(ta);
			EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, true, new object[0]);
			EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, true, new object[0]);
		}
		/// <summary>
		/// Points returns a copy, and StretchPolygon changes that copy in place. The copy then
		/// becomes the new vertex array, and the box is recomputed before the after events fire.
		/// </summary>
		protected internal override void Stretch(SymeLor.GeoMarketing.Shared.Vector v, SymeLor.GeoMarketing.Shared.StretchType st, bool proportional, SymeLor.GeoMarketing.Shared.RECTANGLE box)
		{
			Transaction ta = Backend.CurrentTransaction;
			EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, false, new object[0]);
			EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, false, new object[0]);
			ta.SaveObjectMemento(this);
			System.Drawing.Point[] points = Points;
			SymeLor.GeoMarketing.Shared.Tools.StretchPolygon(st, v, points, box, proportional);
			_vertices = points;
			UpdateBBox(ta);
			EventHub.FireEvent(ta, this, EventHub.EventType.SizeOrPositionChanged, true, new object[0]);
			EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, true, new object[0]);
		}
		/// <summary>
		/// Projects the vertices to map coordinates, shifts them there, stores the shifted box as
		/// the map rectangle and unprojects back into the existing vertex array. It fires no events
		/// itself.
		/// </summary>
		protected internal override void Shift(SymeLor.GeoMarketing.Shared.VectorF v, SymeLor.GeoMarketing.Interfaces.IProjection proj)
		{
			Transaction ta = Backend.CurrentTransaction;
			ta.SaveObjectMemento(this);
			System.Drawing.PointF[] projected = proj.Project(_vertices, (System.Drawing.PointF[])null);
			SymeLor.GeoMarketing.Shared.PolygonF polygon = new SymeLor.GeoMarketing.Shared.PolygonF(projected);
			polygon.UpdateBox();
			SymeLor.GeoMarketing.Shared.MultiPolygonF multiPolygon = new SymeLor.GeoMarketing.Shared.MultiPolygonF(false);
			multiPolygon.AddPolygon(polygon);
			multiPolygon.UpdateBox();
			multiPolygon = SymeLor.GeoMarketing.Shared.Tools.Shift(multiPolygon, v);
			polygon = multiPolygon.GetPolygon(0);
			polygon.UpdateBox();
			SetMapRectangle(polygon.Box, proj);
			proj.Unproject(polygon.Points, _vertices);
		}
		/// <summary>
		/// Stretches in projected map space and unprojects the result into the existing vertex
		/// array. The map rectangle is then rebuilt from the stretched projected points.
		/// </summary>
		protected internal override void Stretch(SymeLor.GeoMarketing.Shared.VectorF v, SymeLor.GeoMarketing.Shared.StretchType st, bool proportional, SymeLor.GeoMarketing.Shared.RectF box, SymeLor.GeoMarketing.Interfaces.IProjection proj)
		{
			Transaction ta = Backend.CurrentTransaction;
			ta.SaveObjectMemento(this);
			System.Drawing.PointF[] projected = proj.Project(_vertices, (System.Drawing.PointF[])null);
			SymeLor.GeoMarketing.Shared.Tools.StretchPolygon(st, v, projected, box, proportional);
			GetMapRectangle(proj);
			proj.Unproject(projected, _vertices);
			SymeLor.GeoMarketing.Shared.RectF mapRect = new SymeLor.GeoMarketing.Shared.RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			foreach (System.Drawing.PointF pt in projected)
			{
				mapRect = mapRect.AddL(pt);
			}
			SetMapRectangle(mapRect, proj);
		}
		/// <summary>
		/// Base size plus 4 bytes for the count plus the size of each Point, two 32-bit ints or 8
		/// bytes. Three vertices add 28 bytes. This must match what StoreTo writes.
		/// </summary>
		internal override unsafe int GetStorageSize()
		{
			return base.GetStorageSize() + 4 + _vertices.Length * sizeof(System.Drawing.Point);
		}
		/// <summary>
		/// Writes the count and then the X,Y pairs in the order the binary constructor reads them.
		/// </summary>
		internal override void StoreTo(System.IO.BinaryWriter bw, long offset)
		{
			base.StoreTo(bw, offset);
			bw.Write(_vertices.Length);
			for (int i = 0; i < _vertices.Length; i++)
			{
				bw.Write(_vertices[i].X);
				bw.Write(_vertices[i].Y);
			}
		}
		/// <summary>
		/// Without a renderer this falls back to a plain StoreTo at the write-back offset. With
		/// one, the base export is followed by the same count-and-pairs block.
		/// </summary>
		internal override void Export(System.IO.BinaryWriter bw, SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer objRenderer)
		{
			if (objRenderer == null)
			{
				StoreTo(bw, _writeBackInternalOffset);
				return;
			}
			base.Export(bw, objRenderer);
			bw.Write(_vertices.Length);
			for (int i = 0; i < _vertices.Length; i++)
			{
				bw.Write(_vertices[i].X);
				bw.Write(_vertices[i].Y);
			}
		}
		/// <summary>
		/// Joins the converted vertices with ';' and puts no separator before the first, so two
		/// vertices give "a;b". This is the format the XML constructor splits.
		/// </summary>
		internal override System.Xml.XmlElement CreateXml(System.Xml.XmlDocument xmlDoc, bool saveBlocks, SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer objRenderer, LayoutExportCoverage coverage, System.Collections.Generic.Dictionary<IBackendRenderer, object> rendererHints)
		{
			System.Xml.XmlElement element = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
			System.Xml.XmlElement pointsElement = xmlDoc.CreateElement("points");
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < _vertices.Length; i++)
			{
				if (i > 0)
				{
					sb.Append(';');
				}
				sb.Append(XmlTools.ConvertPoint(_vertices[i]));
			}
			pointsElement.AppendChild(xmlDoc.CreateTextNode(sb.ToString()));
			element.AppendChild(pointsElement);
			return element;
		}
		/// <summary>
		/// The vertices are cloned so that later in-place changes, such as Unproject in the
		/// projected Shift, do not alter the snapshot.
		/// </summary>
		public override IMemento CreateMemento()
		{
			return new Memento
			{
				Pen = _pen,
				Shadow = _shadow,
				Vertices = (System.Drawing.Point[])_vertices.Clone(),
				Group = _group,
				Hyperlink = _hyperlink
			};
		}
		/// <summary>
		/// Takes the memento's array itself as the vertex array, then recomputes the integer box
		/// without a transaction, which may fire SizeOrPositionChanged.
		/// </summary>
		public override void RestoreState(IMemento memento)
		{
			Memento state = (Memento)memento;
			_pen = state.Pen;
			_shadow = state.Shadow;
			_vertices = state.Vertices;
			_group = state.Group;
			_hyperlink = state.Hyperlink;
			UpdateBBox(null);
		}
		/// <summary>
		/// Projects every vertex under a read lock and widens a rectangle that starts from
		/// float.MaxValue and float.MinValue bounds.
		/// </summary>
		public override SymeLor.GeoMarketing.Shared.RectF GetMapRectangle(SymeLor.GeoMarketing.Interfaces.IProjection proj)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				SymeLor.GeoMarketing.Shared.RectF mapRect = new SymeLor.GeoMarketing.Shared.RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
				foreach (System.Drawing.Point pt in _vertices)
				{
					mapRect = mapRect.AddL(proj.Project(pt));
				}
				return mapRect;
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
		/// <summary>
		/// Page.ReArrange maps the points from the old page centre to the new one with the given
		/// scale. The result goes through SetPoints and so through the Points setter, with its
		/// transaction, lock and events.
		/// </summary>
		internal override void ReArrange_PageSizeChanged(System.Drawing.Size size, System.Drawing.Point centerOld, System.Drawing.Point centerNew, double dScale)
		{
			SetPoints(SymeLor.GeoMarketing.Backend.Page.ReArrange(Points, centerOld, centerNew, dScale));
		}
		/// <summary>
		/// Arrays with fewer than two points are ignored, so the polyline keeps its current
		/// vertices and always has at least one segment.
		/// </summary>
		private void SetPoints(System.Drawing.Point[] points)
		{
			if (points.Length < 2)
			{
				return;
			}
			Points = points;
		}

		/// <summary>
		/// Undo snapshot holding the pen, shadow, vertices, group and hyperlink that RestoreState
		/// writes back.
		/// </summary>
		private class Memento : IMemento
		{
			public Memento()
			{
			}

			public SymeLor.GeoMarketing.Shared.PenDescription Pen;
			public SymeLor.GeoMarketing.Shared.ShadowDescription Shadow;
			public System.Drawing.Point[] Vertices;
			public GroupElement Group;
			public string Hyperlink;
			public int MemorySize
			{
				get
				{
					// A fixed 192 plus 8 bytes per vertex, so 10 vertices report 272. Without
					// vertices, the size is just the fixed part.
					int size = 192;
					if (Vertices != null)
					{
						size += 8 * Vertices.Length;
					}
					return size;
				}
			}
		}
	}
}
