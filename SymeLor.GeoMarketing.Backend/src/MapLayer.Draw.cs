/*
 * Draws parts of a map layer away from the page: the layer's legend block into a caller's
 * Graphics, or chosen objects into a bitmap or metafile sized from their fit rectangle. Each
 * public entry first rejects a disposed layer, then works inside a layout transaction under a read
 * lock, rolling back and rethrowing on failure and committing in finally. Both image kinds end in
 * DrawObjects, which gives the map's view to the active renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Draws the legend or single objects of the map layer outside the layout: into a Graphics,
	/// a bitmap or a metafile.
	/// </summary>
	public partial class MapLayer
	{
		public void DrawLegend(Graphics g, LayoutDisplayContext dc, RECTANGLE targetRectangle)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// The transaction gets no name, as for the other read-only entries here, and the read
			// lock holds the layout still while the block is drawn.
			Transaction ta = ((Layout)_map.Layout).StartAndGetTransaction(null);
			try
			{
				((Layout)_map.Layout).ReadLock(ta);
				using (DrawManager drawManager = new DrawManager(g, dc, Backend.CacheManager))
				using (DrawManagerBuffer dmBuffer = drawManager.CreateBuffer())
				{
					// A legend element that belongs to no map lends its default fonts to the block.
					MapLegendElement legend = new MapLegendElement((ProjectMember)_map.Owner, _map.ManagedPage, -1);
					legend.DrawMapLayerBlock(this, drawManager, dmBuffer, targetRectangle);
				}
			}
			catch
			{
				((Layout)_map.Layout).RollbackTransaction();
				throw;
			}
			finally
			{
				((Layout)_map.Layout).CommitTransaction();
			}
		}

		public Metafile DrawObjectsToMetafile(int[] objectKeys, int dpi)
		{
			return (Metafile)DrawObjectsToImage(objectKeys, dpi, int.MaxValue, true);
		}

		public Bitmap DrawObjectsToBitmap(int[] objectKeys, int dpi, int maxEdgePixel)
		{
			return (Bitmap)DrawObjectsToImage(objectKeys, dpi, maxEdgePixel, false);
		}

		/// <summary>
		/// The objects are drawn with the active renderer at the map's view, cut to their fit
		/// rectangle; the longer image side is at most maxEdgePixel.
		/// </summary>
		private Image DrawObjectsToImage(int[] objectKeys, int dpi, int maxEdgePixel, bool metafile)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = ((Layout)_map.Layout).StartAndGetTransaction(null);
			try
			{
				((Layout)_map.Layout).ReadLock(ta);
				_layer.ReadLock(ta);
				// Keys the layer does not know give a negative index and are dropped; the rest are
				// sorted ascending, so objects go to the renderer in unsorted-index order,
				// duplicates included.
				List<int> indices = new List<int>();
				foreach (int key in objectKeys)
				{
					int index = _layer.GetUnsortedObjectIndex(key);
					if (index >= 0)
						indices.Add(index);
				}
				indices.Sort();

				// The seed rectangle is inverted (left +∞, right −∞, top −∞, bottom +∞) and
				// therefore empty, and GetFitRectangle gets a copy of the keys rather than the
				// caller's array.
				RectF fit = GetFitRectangle(false, this, new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity), (int[])objectKeys.Clone());
				RECTANGLE layoutRect = new RECTANGLE(fit);
				// Pixels per millimetre: 300 dpi gives 300 / 25.4 ≈ 11.81, so a 100 × 50 mm fit is
				// about 1181 × 591 pixels.
				double scale = dpi / 25.4;
				double width = UnitConverter.LayoutUnitsToMm(layoutRect.AbsWidth) * scale;
				double height = UnitConverter.LayoutUnitsToMm(layoutRect.AbsHeight) * scale;
				double longest = Math.Max(width, height);
				// Both sides shrink by the same factor, keeping the aspect ratio: with
				// maxEdgePixel 800 the example becomes about 800 × 400. The metafile path passes
				// int.MaxValue and is never shrunk.
				if (longest > maxEdgePixel)
				{
					width = width * maxEdgePixel / longest;
					height = height * maxEdgePixel / longest;
				}
				// Ceiling rounds a part pixel up, and the minimum of 1 keeps a zero-sized fit,
				// such as one point, from giving an empty image.
				int w = Math.Max(1, (int)Math.Ceiling(width));
				int h = Math.Max(1, (int)Math.Ceiling(height));

				LayoutDisplayContext ldc = new LayoutDisplayContext();
				ldc.Init(layoutRect, new RECTANGLE(0, 0, w, h), 1);
				// The fit goes back through the map's transformation and projection to a
				// geographic box, which the renderer receives.
				RectF logical = _map.Transformation.ApplyBackward(fit, true);
				BoundingBox geoBox = _map.Projection.Unproject(logical);
				int safeGeoDistance = _map.SafeGeoDistance(ldc);

				if (metafile)
				{
					// Mono's libgdiplus records nothing into a metafile, and drawing through the HDC of a
					// metafile's Graphics ends the process there: no picture is made.
					if (Type.GetType("Mono.Runtime") != null)
						return null;
					Metafile result;
					// The 1 × 1 bitmap only lends a reference device context; its HDC is released
					// in finally before anything draws into the metafile.
					using (Bitmap reference = new Bitmap(1, 1))
					using (Graphics referenceGraphics = Graphics.FromImage(reference))
					{
						IntPtr hdc = referenceGraphics.GetHdc();
						try
						{
							result = new Metafile(hdc, new RectangleF(0, 0, w, h), MetafileFrameUnit.Pixel);
						}
						finally
						{
							referenceGraphics.ReleaseHdc(hdc);
						}
					}
					using (Graphics g = Graphics.FromImage(result))
					using (DrawManager drawManager = new DrawManager(g, ldc, Backend.CacheManager))
					using (DrawManagerBuffer dmBuffer = drawManager.CreateBuffer())
					{
						DrawObjects(drawManager, dmBuffer, geoBox, safeGeoDistance, indices.ToArray());
					}
					return result;
				}
				using (DrawManager drawManager = new DrawManager(ldc, w, h, dpi, Backend.CacheManager, true))
				{
					// The buffer is disposed before Result is read.
					using (DrawManagerBuffer dmBuffer = drawManager.CreateBuffer())
						DrawObjects(drawManager, dmBuffer, geoBox, safeGeoDistance, indices.ToArray());
					return drawManager.Result;
				}
			}
			catch
			{
				((Layout)_map.Layout).RollbackTransaction();
				throw;
			}
			finally
			{
				((Layout)_map.Layout).CommitTransaction();
			}
		}

		private void DrawObjects(DrawManager drawManager, DrawManagerBuffer dmBuffer, BoundingBox geoBox, int safeGeoDistance, int[] unsortedIndices)
		{
			// Both output paths render at the map's view because the manager gets the map's
			// projection, transformation and central point before the active renderer, the first
			// in the list, draws.
			drawManager.Projection = _map.Projection;
			drawManager.Transformation = _map.Transformation;
			drawManager.ReferencePoint = _map.CentralPoint;
			((IBackendRenderer)ActiveRenderer).Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, unsortedIndices);
		}
	}
}
