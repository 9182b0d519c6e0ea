using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
	/// <summary>
	/// Drawing of the suggestion members and territories on the district map and in the
	/// territory overview, and the search of list entries in a pixel region.
	/// </summary>
	partial class SuggestionList : IDistrictSuggestionList, IDisposable
	{
		/// <summary>
		/// Draws the members of the suggestions of the active owner as a selection of the base
		/// layer, through the renderer of the map layer that shows it.
		/// </summary>
		void DrawMembers(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, Map map)
		{
			Layer baseLayer = (Layer)_layer.BaseLayer;
			foreach (MapLayer mapLayer in map.MapLayers)
			{
				if (mapLayer.Layer != baseLayer)
					continue;
				UserLayerView view = new UserLayerView(baseLayer);
				foreach (Suggestion sugg in _suggestionList)
				{
					if (IsOwnerActive(sugg.FromOwner) || IsOwnerActive(sugg.ToOwner))
						view.SetSelected_Unsorted(sugg.UnsortedMemberIndex, true);
				}
				((IBackendRenderer)mapLayer.ActiveRenderer).DrawSelection(view, geoBox, drawManager, dmBuffer, 0, false);
				view.CloseTemp();
				return;
			}
		}

		/// <summary>
		/// Draws the outlines of all territories with the given pen.
		/// </summary>
		unsafe void DrawOwners(DrawManager drawManager, DrawManagerBuffer dmBuffer, PenDescription pd)
		{
			Layer ownerLayer = (Layer)_layer.BaseColumn.OwnerLayer;
			drawManager.LayerType = LayerType.Polygon;
			drawManager.InitPens(1);
			drawManager.SetupPen(0, pd);
			for (int i = 0; i < ownerLayer.PhysicalObjectCount_Impl; i++)
			{
				if (drawManager.Cancelled)
					break;
				if (ownerLayer.IsDeletedOrGrouped_Impl(i))
					continue;
				drawManager.ClearObject(dmBuffer);
				foreach (Point[] part in ownerLayer.GetGeoObject_Unsorted_Impl(i).GetCoords())
				{
					fixed (Point* pts = part)
					{
						drawManager.AddGeoPoints(pts, part.Length, dmBuffer);
					}
				}
				drawManager.DrawObject(0, -1, -1, dmBuffer);
			}
		}

		/// <summary>
		/// Draws the territory overview into rect, in the frame GetOwnerAt uses: the projected
		/// territories widened by 5 percent on each side. Active territories are filled darker.
		/// </summary>
		public void DrawOwners(Graphics g, RECTANGLE rect)
		{
			Layer ownerLayer = (Layer)_layer.BaseColumn.OwnerLayer;
			if (ownerLayer.Type != LayerType.Polygon)
			{
				return;
			}
			Transaction ta = ownerLayer.StartAndGetTransaction();
			try
			{
				ownerLayer.ReadLock(ta);
				IProjection theProjection;
				if (_map != null)
				{
					theProjection = _map.Projection;
				}
				else
				{
					Backend.Backend bk = (Backend.Backend)ownerLayer.Project.Backend;
					theProjection = bk.CreateDefaultProjection();
				}
				RectF bbox = ownerLayer.CalcProjectedBoundingBox(null, theProjection);
				SizeF diff = new SizeF(bbox.AbsWidth, bbox.AbsHeight);
				bbox.Left -= 0.05f * diff.Width;
				bbox.Right += 0.05f * diff.Width;
				bbox.Top += 0.05f * diff.Height;
				bbox.Bottom -= 0.05f * diff.Height;
				LayoutDisplayContext ldc = new LayoutDisplayContext();
				ldc.Init(new RECTANGLE(bbox), rect, g.DpiX / g.DpiY);
				using (Brush activeBrush = new SolidBrush(Color.SteelBlue))
				using (Brush otherBrush = new SolidBrush(Color.LightGray))
				{
					for (int i = 0; i < ownerLayer.PhysicalObjectCount_Impl; i++)
					{
						if (ownerLayer.IsDeletedOrGrouped_Impl(i))
							continue;
						bool active = IsOwnerActive(ownerLayer.UnsortedIndexToKey_Impl(i));
						foreach (Point[] part in ownerLayer.GetGeoObject_Unsorted_Impl(i).GetCoords())
						{
							if (part.Length < 3)
								continue;
							Point[] pixels = new Point[part.Length];
							for (int j = 0; j < part.Length; j++)
								pixels[j] = ldc.FromLayoutToClipBoxPixel(theProjection.Project(part[j]));
							g.FillPolygon(active ? activeBrush : otherBrush, pixels);
							g.DrawPolygon(Pens.Black, pixels);
						}
					}
				}
			}
			catch
			{
				ownerLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				ownerLayer.CommitTransaction();
			}
		}

		/// <summary>
		/// Returns, without duplicates and in list order, the indices of the suggestions whose
		/// member lies in the pixel region of the district map.
		/// </summary>
		public int[] FindListIndicesOnMap(Graphics g, LayoutDisplayContext ldc, RECTANGLE pixelRect)
		{
			if (_map == null)
			{
				return new int[0];
			}
			Layer baseLayer = (Layer)_layer.BaseLayer;
			Transaction ta = baseLayer.StartAndGetTransaction();
			try
			{
				baseLayer.ReadLock(ta);
				bool offMap;
				BoundingBox box = BoundingBox.CreateEmptyBoundingBox();
				box.Extend(_map.LayoutToGeo(ldc.FromClipBoxPixelToLayout(new Point(pixelRect.Left, pixelRect.Top)), out offMap));
				box.Extend(_map.LayoutToGeo(ldc.FromClipBoxPixelToLayout(new Point(pixelRect.Right, pixelRect.Bottom)), out offMap));
				Dictionary<int, bool> keys = new Dictionary<int, bool>();
				foreach (int k in baseLayer.GetOverlappingKeys_Impl(box))
				{
					keys[k] = true;
				}
				List<int> result = new List<int>();
				for (int i = 0; i < _suggestionList.Count; i++)
				{
					if (keys.ContainsKey(_suggestionList[i].MemberKey))
						result.Add(i);
				}
				return result.ToArray();
			}
			catch
			{
				baseLayer.RollbackTransaction();
				throw;
			}
			finally
			{
				baseLayer.CommitTransaction();
			}
		}
	}
}
