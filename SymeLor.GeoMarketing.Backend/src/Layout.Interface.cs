/*
 * Implements the ILayout members of Layout that act on a single page. The older single-page calls
 * go to the first page, and element-key calls go to the page of the first key. Element creation,
 * grouping and drawing are passed on to Page. Adding an unbound legend, writing a PDF and applying
 * a template run inside Layout's own transaction, and each of them first checks whether the layout
 * has been disposed. ApplyTemplate also copies elements from the template's master pages and can
 * copy formats from the template's elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using Infragistics.Documents.Reports.PDF;
using Infragistics.Documents.Reports.Utils;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The ILayout members that work on one page: the older single-page calls go to the first
	/// page, the others to the page given or to the page of the elements given.
	/// </summary>
	public partial class Layout
	{
		private Page FirstPage
		{
			// The cast assumes that GetFirstPage returns this backend's Page type.
			get { return (Page)GetFirstPage(); }
		}

		/// <summary>
		/// The page of the first element of the keys.
		/// </summary>
		private Page PageOf(int[] elementKeys)
		{
			// An empty key array has no page to resolve, so it is rejected instead of being sent
			// to a page.
			if (elementKeys == null || elementKeys.Length == 0)
				throw new ArgumentException("Err_NoElements");
			// Only the first key chooses the page; the remaining keys are passed on to that page's
			// method as given.
			LayoutElement le = FindElement(elementKeys[0]);
			if (le == null)
				throw new ArgumentException("Err_InvalidElementKey");
			return (Page)le.Page;
		}

		#region adding elements (first page)
		[Obsolete]
		public IRectangleElement AddRectangle(RECTANGLE r)
		{
			return FirstPage.AddRectangle(r);
		}

		[Obsolete]
		public IRectangleElement AddRoundedRectangle(RECTANGLE r, int roundRadius)
		{
			return FirstPage.AddRoundedRectangle(r, roundRadius);
		}

		[Obsolete]
		public IEllipseElement AddEllipse(RECTANGLE r)
		{
			return FirstPage.AddEllipse(r);
		}

		[Obsolete]
		public IMap AddMap(RECTANGLE r)
		{
			return FirstPage.AddMap(r);
		}

		[Obsolete]
		public IMap AddMap(RECTANGLE r, ILayer[] layers)
		{
			return FirstPage.AddMap(r, layers);
		}

		[Obsolete]
		public IPolygonElement AddPolygon(Point[] points)
		{
			return FirstPage.AddPolygon(points);
		}

		[Obsolete]
		public IPolylineElement AddPolyline(Point[] points)
		{
			return FirstPage.AddPolyline(points);
		}

		[Obsolete]
		public ITextElement AddText(RECTANGLE r, string text, FontDescription font)
		{
			return FirstPage.AddText(r, text, font);
		}

		[Obsolete]
		public IImageElement AddImage(RECTANGLE r, byte[] imageData)
		{
			return FirstPage.AddImage(r, imageData);
		}

		[Obsolete]
		public IImageElement AddImage(RECTANGLE r, string filename)
		{
			return FirstPage.AddImage(r, filename);
		}

		[Obsolete]
		public IOleElement AddOleObject(Point center, IDataObject iDataObject)
		{
			return FirstPage.AddOleObject(center, iDataObject);
		}

		[Obsolete]
		public IOleElement AddOleObject(RECTANGLE r, Shared.WinTypes.OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, out bool activateImmediately)
		{
			return FirstPage.AddOleObject(r, oleData, filenameBuffer, out activateImmediately);
		}

		[Obsolete]
		public IOleElement AddOleObject(RECTANGLE r, IEmbeddedResource resource, bool displayAsIcon)
		{
			return FirstPage.AddOleObject(r, resource, displayAsIcon);
		}

		/// <summary>
		/// A legend for the map layer on the page of its map (first page when the map is elsewhere).
		/// </summary>
		public IMapLegendElement AddLegend(IMapLayer mapLayer, LegendSettings settings)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Map map = mapLayer.Map as Map;
			// The legend goes on its map's page only when the layer's map is a backend Map owned
			// by this layout. Any other map, or none, puts it on the first page.
			Page page = map != null && map.Owner == this ? (Page)map.Page : FirstPage;
			return page.AddLegend(mapLayer, settings);
		}

		/// <summary>
		/// A legend connected to no map on the first page.
		/// </summary>
		public IMapLegendElement AddUnboundLegend()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// The layout is loaded before the transaction starts, so the first page and the
			// element keys are available.
			LoadNow();
			Page page = FirstPage;
			Transaction ta = StartAndGetTransaction("TA_AddLegendElement");
			try
			{
				WriteLock(ta);
				// The page's state is saved in the transaction before the page is changed.
				ta.SaveObjectMemento(page);
				int key = CreateElementKey();
				// ChildrenChanged is fired with false before the legend is created and with true
				// after it is placed, both times carrying the new key.
				EventHub.FireEvent(ta, page, EventHub.EventType.ChildrenChanged, false, new object[] { key });
				MapLegendElement le = new MapLegendElement(this, page, key);
				// The new legend is placed above the page's existing elements.
				page.ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, page, EventHub.EventType.ChildrenChanged, true, new object[] { key });
				return le;
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}
		#endregion

		#region groups
		[Obsolete]
		public IGroupElement Group(ILayoutElement[] elements)
		{
			if (elements == null || elements.Length == 0)
				throw new ArgumentException("Err_NoElements");
			// The group is formed on the page of the first element.
			return ((Page)elements[0].Page).Group(elements);
		}

		public IGroupElement Group(IPage page, ILayoutElement[] elements)
		{
			return ((Page)page).Group(elements);
		}
		#endregion

		#region drawing
		public void Draw(Graphics g, RECTANGLE[] clipBoxes, LayoutDisplayContext dc, TimeSpan feedbackFrequency,
			DrawFeedbackDelegate feedback, IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap)
		{
			FirstPage.Draw(g, clipBoxes, dc, feedbackFrequency, feedback, workLayers, drawAsVectors, targetBitmap, false);
		}

		public void Draw(IPage page, Graphics g, RECTANGLE[] clipBoxes, LayoutDisplayContext dc, TimeSpan feedbackFrequency,
			DrawFeedbackDelegate feedback, IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap)
		{
			((Page)page).Draw(g, clipBoxes, dc, feedbackFrequency, feedback, workLayers, drawAsVectors, targetBitmap, false);
		}

		public void Draw_SwitchMapLayer(IPage page, Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer from, IMapLayer to)
		{
			((Page)page).Draw_SwitchMapLayer(targetBitmap, ldc, from, to);
		}

		public void Draw_SwitchMapLayer(Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer from, IMapLayer to)
		{
			FirstPage.Draw_SwitchMapLayer(targetBitmap, ldc, from, to);
		}

		public void Draw_UpdateSelections(Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer[] workLayers)
		{
			FirstPage.Draw_UpdateSelections(targetBitmap, ldc, workLayers);
		}

		public void Draw_UpdateSelections(IPage page, Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer[] workLayers)
		{
			((Page)page).Draw_UpdateSelections(targetBitmap, ldc, workLayers);
		}

		[Obsolete]
		public Metafile DrawElementsToMetafile(int[] elementKeys, int dpi)
		{
			return PageOf(elementKeys).DrawElementsToMetafile(elementKeys, dpi);
		}

		[Obsolete]
		public Bitmap DrawElementsToBitmap(int[] elementKeys, int dpi, int maxEdgePixel)
		{
			return PageOf(elementKeys).DrawElementsToBitmap(elementKeys, dpi, maxEdgePixel);
		}

		/// <summary>
		/// Writes all pages of all sections as one PDF document; false when cancelled.
		/// </summary>
		public bool CreatePdf(Stream targetStream, int mapDpi)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				LoadNow();
				FileBuffer fileBuffer = new FileBuffer();
				PdfDocument pdfDoc = new PdfDocument();
				// Progress counts from 0 up to the number of pages, matching the page-by-page loop
				// below.
				Progress progress = new Progress("Progress_ExportPDF", 0, PageCount, 0, true);
				foreach (Section section in _sections)
				{
					foreach (IPage page in section.GetPages())
					{
						// Pages are drawn in section order. A page returning false stops the
						// export at once, and the document is not published to the stream.
						if (!((Page)page).DrawPdf(pdfDoc, mapDpi, fileBuffer, progress))
							return false;
					}
				}
				// Publish runs only after every page of every section has been drawn.
				pdfDoc.Publish(targetStream);
				return true;
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}
		#endregion

		#region templates
		/// <summary>
		/// Takes over page size, margins and master page of the template's sections (the last
		/// one for sections the template lacks) and, with applyTemplateFormats, the formats of
		/// the template's first element of each element type.
		/// </summary>
		public void ApplyTemplate(ILayout itemplate, bool applyTemplateFormats)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// The template must be a backend Layout, and both layouts are loaded before locking.
			Layout template = (Layout)itemplate;
			template.LoadNow();
			LoadNow();

			Transaction ta = StartAndGetTransaction("TA_ApplyTemplate");
			try
			{
				// This layout takes a write lock and the template takes a read lock in the same
				// transaction, because the template is only read from.
				WriteLock(ta);
				template.ReadLock(ta);
				for (int i = 0; i < _sections.Count; i++)
				{
					Section target = _sections[i];
					// Target sections beyond the template's count reuse its last section. For
					// example, with 3 target sections and 2 template sections, target 2 takes
					// template section 1. The template therefore needs at least one section
					// whenever this layout has any.
					Section source = template._sections[Math.Min(i, template._sections.Count - 1)];
					target.SetSizeAndMargins(source.Size, source.HeaderMargin, source.FooterMargin);

					// The target master page is cleared first, so it ends up holding only the
					// template's master elements.
					Page targetMaster = (Page)target.MasterPage;
					foreach (ILayoutElement le in targetMaster.InternalElements)
						targetMaster.RemoveElement((LayoutElement)le, ta);
					Page sourceMaster = (Page)source.MasterPage;
					List<int> keys = new List<int>();
					foreach (ILayoutElement le in sourceMaster.InternalElements)
						keys.Add(le.Key);
					if (keys.Count > 0)
					{
						using (TempCacheStream stream = new TempCacheStream(Backend.CacheManager))
						{
							// The template's master elements are serialized by key into a
							// temporary cache stream. The stream is rewound to position 0 so that
							// the insert reads from the start.
							template.SaveElementsToStream(stream, keys.ToArray());
							stream.Position = 0;
							targetMaster.InsertElementsFromStream(stream, new Dictionary<int, int>(), ta);
						}
					}
				}

				if (applyTemplateFormats)
				{
					Dictionary<LayoutElementType, LayoutElement> formats = new Dictionary<LayoutElementType, LayoutElement>();
					// Only the first template element of each type is kept as that type's format
					// source, in the order of template.Elements.
					foreach (ILayoutElement le in template.Elements)
					{
						if (!formats.ContainsKey(le.Type))
							formats[le.Type] = (LayoutElement)le;
					}
					foreach (ILayoutElement le in Elements)
					{
						LayoutElement original;
						// Elements whose type has no counterpart in the template keep their
						// current format.
						if (formats.TryGetValue(le.Type, out original))
							((LayoutElement)le).CloneFormat(original, ta);
					}
				}
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}
		#endregion
	}
}
