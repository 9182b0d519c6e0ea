/*
 * Extends the drawn element with a brush that fills the rectangle, adding the brush after the pen,
 * shadow and link in every persistence path. The same transaction, lock and event pattern as the
 * base class guards the Brush accessors. DrawSelection decides from the brush's opacity whether to
 * paint an inverted black box under the selection. DrawPdf_Before and DrawPdf_After are meant to
 * run in that order. The first draws the shadow and fill and returns the page rectangle, and the
 * second strokes the outline onto that rectangle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend.Renderers;

using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;


namespace SymeLor.GeoMarketing.Backend
{
	public abstract class FilledLayoutElement : DrawnLayoutElement, IFilledLayoutElement
	{
		/// <summary>
		/// Set by every constructor; the XML form reads it from the "brush" child that CreateXml
		/// writes.
		/// </summary>
		protected BrushDescription _brush;
		
		#region Construction
		/// <summary>
		/// The base constructor consumes the pen, shadow and link first, so the brush struct must
		/// come right after them, matching StoreTo's order.
		/// </summary>
		public FilledLayoutElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, LayoutElementType type, long offset)
			: base(owner, page, group, br, type, offset)
		{
			_brush = RGX_BrushDescription.ReadFrom(br).ToBrushDescription();
		}

		public FilledLayoutElement(ProjectMember owner, Page page, GroupElement group, LayoutElementType type, RECTANGLE rect, int key, int unsortedIndex)
			: base(owner, page, group, type, rect, key, unsortedIndex)
		{
			_brush = BrushDescription.CreateDefault();
		}

		public FilledLayoutElement(XmlElement element, ProjectMember owner, Page page, GroupElement group, LayoutElementType type)
			: base(element, owner, page, group, type)
		{
			_brush = XmlTools.ParseBrushElement((XmlElement)element.SelectSingleNode("brush"));
		}
		#endregion
		
		
		#region IFilledLayoutElement Members

		public virtual BrushDescription Brush
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _brush;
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
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				// Like the pen setter, this has no equality check, so every assignment fires
				// BrushChanged before and after and saves a memento.
				Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementBrush");

				try
				{
					_owner.WriteLock(transaction);

					EventHub.FireEvent(transaction, this, EventHub.EventType.BrushChanged, false);
					transaction.SaveObjectMemento(this);
					_brush = value;
					EventHub.FireEvent(transaction, this, EventHub.EventType.BrushChanged, true);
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

		public virtual void SetBrush(BrushDescription brush, BrushDescription.UpdateFlags flags)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			// Merges the parts of brush selected by flags into the current brush and writes the
			// result through the Brush setter, inside this outer transaction.
			Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementBrush");

			try
			{
				_owner.WriteLock(transaction);

				// Update brush properties (event is fired from property setter)
				this.Brush = this.Brush.Update(brush, flags);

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
		
		#endregion

		internal override int GetStorageSize()
		{
			unsafe
			{
				// Adds only the brush struct to the base size, since StoreTo appends exactly one
				// brush struct.
				return base.GetStorageSize() + sizeof(RGX_BrushDescription);
			}
		}
		
		internal override void StoreTo(BinaryWriter bw, long offset)
		{
			base.StoreTo(bw, offset);
			RGX_BrushDescription rgx = new RGX_BrushDescription(_brush);
			rgx.WriteTo(bw);
		}
		
		internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
		{
			base.Export(bw, objRenderer);
			
			// Uses the renderer's rendered brush for this _unsortedIndex, so objRenderer must not
			// be null.
			BrushDescription rendered_brush = (BrushDescription) objRenderer.GetParameter("BRUSH_I", _unsortedIndex);
			new RGX_BrushDescription(rendered_brush).WriteTo(bw);
		}

		internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
		{
			XmlElement res = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
			
			// With a renderer, the rendered brush is written; otherwise the stored one is.
			if (objRenderer != null)
			{
				BrushDescription rendered_brush = (BrushDescription) objRenderer.GetParameter("BRUSH_I", _unsortedIndex);
				res.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", rendered_brush));
			}
			else
			{
				res.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _brush));
			}
			
			return res;
		}

		#region ISelectableLayoutElement Members

		/// <summary>
		/// Only the brush decides whether an inverted box is drawn; an unlisted brush type leaves
		/// useInversePen false and nothing is drawn.
		/// </summary>
		protected internal override void DrawSelection(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc, IMapLayer[] workLayers, bool toggle)
		{
			bool useInversePen = false;
			// If the brush stack has any content that could have filled the whole rectangle, then perform inversion for further, more selective, drawings
			BrushDescription descr = this.Brush;
			switch (descr.Type)
			{
				case BrushType.Solid:
					// Only visibly filled brushes will replace previous content
					if (descr.Foreground.A > 255 / 2)
					{
						useInversePen = true; 
					}
					break;
				case BrushType.Gradient:
				case BrushType.Pattern:
					// The two alphas must sum above 255; for example, 200 + 100 qualifies, while
					// 128 + 127 = 255 does not.
					if (descr.Foreground.A + descr.Background.A > 255)
					{
						useInversePen = true; 
					}
					break;
				case BrushType.Texture:
					useInversePen = true; 
					break;
			}
			// If there is something to fill the box, then add inversion.
			// If there is nothing to fill the box, then using inversion would invert the content currently displayed in the target bitmap, so no inversion will be needed by subsequent drawing operations.
			if (useInversePen)
			{
				// Clears the buffer, sets up one black default brush in slot 0, then draws this
				// element's rectangle with it.
				drawManager.LayerType = LayerType.Normal;
				// Clear
				drawManager.ClearObject(dmBuffer);

				// Draw brush black
				BrushDescription descr2 = BrushDescription.CreateDefault();
				descr2.Foreground = System.Drawing.Color.Black;
				drawManager.InitBrushes(1);
				drawManager.SetupBrush(0, descr2);

				drawManager.AddLayoutBox(this.Rectangle, dmBuffer);
				// The third argument selects brush slot 0 set up above.
				drawManager.DrawObject(-1/*INVERSE*/, -1, 0, dmBuffer);
			}
		}

		#endregion

		internal override void CloneFormat(LayoutElement original, Transaction ta)
		{
			base.CloneFormat(original, ta);
			
			EventHub.FireEvent(ta, this, EventHub.EventType.BrushChanged, false);
			// Uses the caller's transaction ta, like the base CloneFormat it follows. The cast
			// throws if original is not a FilledLayoutElement.
			ta.SaveObjectMemento(this);
			_brush = ((FilledLayoutElement)original)._brush;
			EventHub.FireEvent(ta, this, EventHub.EventType.BrushChanged, true);
			
		}
		
		/// <summary>
		/// Draws the shadow, then the fill, and returns the element's rectangle in PDF page
		/// coordinates for DrawPdf_After. Each step is wrapped in SaveState/RestoreState, so brush
		/// and pen changes do not leak into later drawing.
		/// </summary>
		protected RectangleF DrawPdf_Before(IGraphics igraphics, FileBuffer fileBuffer, int dpi)
		{
			RectangleF rect;

			// Shadow
			if (_shadow.ShadowColor.A != 0)
			{
				// The shadow is drawn only when its color is not fully transparent and its offset
				// is non-zero on at least one axis.
				if (_shadow.Offset.X != 0 || _shadow.Offset.Y != 0)
				{
					igraphics.SaveState();
					igraphics.Brush = PdfHelper.ToPdfBrush(_brush, _shadow);
					igraphics.Pen = PdfHelper.ToPdfPen(_pen, _shadow);
					rect = PdfHelper.ToPdfCoords(_rect, _shadow, _page);
					igraphics.DrawRectangle(rect.X, rect.Y, rect.Width, rect.Height, PaintMode.FillStroke);
					igraphics.RestoreState();
				}
			}

			// Fill: Use native brush if we can. Otherwise draw image.
			igraphics.SaveState();
			RectangleF layoutRect = PdfHelper.ToPdfCoords(_rect, _page);
			// A brush PdfHelper supports is filled natively. Any other brush is rasterized at dpi
			// into a bitmap covering _rect and then placed as an image over the same page
			// rectangle.
			if (PdfHelper.SupportsBrush(_brush))
			{
				igraphics.Brush = PdfHelper.ToPdfBrush(_brush, fileBuffer);
				igraphics.DrawRectangle(layoutRect.X, layoutRect.Y, layoutRect.Width, layoutRect.Height, PaintMode.Fill);
			}
			else
			{
				// Brush marking its own region
				Size pixSize = PdfHelper.ToPixelSize(_rect, dpi);
				LayoutDisplayContext ldc2 = new LayoutDisplayContext();
				ldc2.Init(_rect, new RECTANGLE(0, 0, pixSize.Width, pixSize.Height), 1.0f);
				// The bitmap is one pixel larger in each dimension than the size computed from
				// _rect.
				using (DrawManager drawManager = new DrawManager(ldc2, pixSize.Width + 1, pixSize.Height + 1, dpi, Backend.CacheManager, true))
				{
					drawManager.LayerType = LayerType.Normal;
					using (DrawManagerBuffer dm_buffer = drawManager.CreateBuffer())
					{
						// Markup (solid black)
						drawManager.InitBrushes(1);
						drawManager.SetupBrush(0, _brush);
						drawManager.AddLayoutBox(_rect, dm_buffer);
						drawManager.DrawObject(-1, -1, 0, dm_buffer);
					}
					using (Bitmap bmp = drawManager.Result)
					{
						PdfHelper.DrawImage(bmp, igraphics, layoutRect, System.Drawing.Color.Transparent, 1.0f, dpi, fileBuffer, true);
					}
				}
			}
			igraphics.RestoreState();
			return layoutRect;
		}

		/// <summary>
		/// Expects the rectangle returned by DrawPdf_Before. Supported pens are stroked natively;
		/// otherwise the outline is rasterized and placed as an image.
		/// </summary>
		protected void DrawPdf_After(RectangleF rect, IGraphics igraphics, IPage activePage, int dpi, FileBuffer fileBuffer)
		{
			igraphics.SaveState();

			// Outline
			if (PdfHelper.SupportsPen(_pen))
			{
				Infragistics.Documents.Reports.Graphics.Pen[] pdfPens = PdfHelper.ToPdfPens(_pen);
				foreach (Infragistics.Documents.Reports.Graphics.Pen pdfPen in pdfPens)	// Multi-draw for blur emulation. We have already saved state, so no extra Save/Restore is needed.
				{
					igraphics.Pen = pdfPen;
					igraphics.DrawRectangle(rect.X, rect.Y, rect.Width, rect.Height, PaintMode.Stroke);
				}
			}
			else	// Draw outline color
			{
				RECTANGLE formattedRectangle = this.FormattedRectangle; // considering the actual width of the pen, userControl selection frames will be aligned properly
				// This fallback maps the bitmap onto FormattedRectangle, which covers the pen
				// width and shadow offset. It draws the box at _rect with pen slot 0 and no brush,
				// and takes its page coordinates from activePage.
				RectangleF layoutRect = PdfHelper.ToPdfCoords(formattedRectangle, activePage);
				Size pixSize = PdfHelper.ToPixelSize(formattedRectangle, dpi);
				LayoutDisplayContext ldc2 = new LayoutDisplayContext();
				ldc2.Init(formattedRectangle, new RECTANGLE(0, 0, pixSize.Width, pixSize.Height), 1.0f);
				using (DrawManager drawManager = new DrawManager(ldc2, pixSize.Width, pixSize.Height, dpi, Backend.CacheManager, true))
				{
					drawManager.LayerType = LayerType.Normal;
					using (DrawManagerBuffer dm_buffer = drawManager.CreateBuffer())
					{
						drawManager.InitPens(1);
						drawManager.SetupPen(0, _pen);
						drawManager.AddLayoutBox(_rect, dm_buffer);
						drawManager.DrawObject(0, -1, -1, dm_buffer);
					}
					using (Bitmap bmp = drawManager.Result)
					{
						PdfHelper.DrawImage(bmp, igraphics, layoutRect, System.Drawing.Color.Transparent, 1.0f, dpi, fileBuffer, true);
					}
				}
			}

			igraphics.RestoreState();
		}
	}

}
