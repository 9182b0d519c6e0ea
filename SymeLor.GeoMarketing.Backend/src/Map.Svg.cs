using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The image tiles of the SVG export (CreateSVG).
	/// </summary>
	public partial class Map
	{
		internal const string SVG_NAMESPACE_URI = "http://www.w3.org/2000/svg";
		internal const string XLINK_NAMESPACE_URI = "http://www.w3.org/1999/xlink";

		/// <summary>
		/// Renders the collected renderers into one image tile of the zoom level and returns the
		/// SVG image element placed at subClickMapRect (pixels of level 0). The tile is written as
		/// PNG into targetDirectory, or inlined as data URI. In the dynamic modes the tile is
		/// listed in the level's geo file instead of the SVG.
		/// </summary>
		private XmlElement CreateSVGElement(
			float dpi,
			RECTANGLE subViewPortLayout,
			RECTANGLE zeroBasedLayoutRect,
			RectF subClickMapRect,
			LayoutDisplayContext ldc,
			List<KeyValuePair<IBackendRenderer, MapMixin>> ormList,
			int filterVariable,
			XmlDocument document,
			string targetDirectory,
			bool inlineImages,
			bool includeEmptyBuilderSet,
			int zoomLevel,
			int gidx,
			List<string> r,
			SvgDynamicMode dynamicMode,
			StringBuilder[] geofiles)
		{
			int width = Math.Max(1, zeroBasedLayoutRect.AbsWidth);
			int height = Math.Max(1, zeroBasedLayoutRect.AbsHeight);
			byte[] png;
			using (DrawManager drawManager = new DrawManager(ldc, width, height, dpi, Backend.CacheManager, true))
			{
				drawManager.Projection = Projection;
				drawManager.Transformation = Transformation;
				drawManager.ReferencePoint = CentralPoint;
				// as the map's drawing does (BeginMapContent): the labels place themselves in these
				drawManager.SetInternalLayoutClip(subViewPortLayout);
				drawManager.EffectiveMapRectangle = EffectiveRectangle;
				BoundingBox geoBox = Projection.Unproject(Transformation.ApplyBackward(new RectF(subViewPortLayout), true));
				int safeGeoDistance = SafeGeoDistance(ldc);
				using (DrawManagerBuffer dmBuffer = drawManager.CreateBuffer())
				{
					foreach (KeyValuePair<IBackendRenderer, MapMixin> pair in ormList)
					{
						drawManager.SkinItem = SelectSkinItem(pair.Value, (MapLayer)pair.Key.MapLayer);
						pair.Key.Draw(geoBox, drawManager, dmBuffer, safeGeoDistance, null);
					}
				}
				using (Bitmap bitmap = drawManager.Result)
				using (MemoryStream stream = new MemoryStream())
				{
					bitmap.Save(stream, ImageFormat.Png);
					png = stream.ToArray();
				}
			}

			string levelClass = filterVariable < 0 ? "vlbgr" : "vl" + filterVariable;
			string fileName = "map_z" + zoomLevel + "_" + gidx + ".png";
			string href;
			if (inlineImages)
			{
				href = "data:image/png;base64," + Convert.ToBase64String(png);
			}
			else
			{
				File.WriteAllBytes(Path.Combine(targetDirectory, fileName), png);
				r.Add(fileName);
				href = fileName;
			}

			string x = subClickMapRect.Left.ToString("F1", CultureInfo.InvariantCulture);
			string y = subClickMapRect.Top.ToString("F1", CultureInfo.InvariantCulture);
			string w = subClickMapRect.AbsWidth.ToString("F1", CultureInfo.InvariantCulture);
			string h = subClickMapRect.AbsHeight.ToString("F1", CultureInfo.InvariantCulture);
			if (dynamicMode != SvgDynamicMode.FullyStatic && geofiles != null)
			{
				if (geofiles[zoomLevel] == null)
					geofiles[zoomLevel] = new StringBuilder();
				geofiles[zoomLevel].AppendLine(levelClass + "\t" + href + "\t" + x + "\t" + y + "\t" + w + "\t" + h);
			}

			XmlElement image = document.CreateElement("image", SVG_NAMESPACE_URI);
			image.SetAttribute("class", levelClass);
			image.SetAttribute("x", x);
			image.SetAttribute("y", y);
			image.SetAttribute("width", w);
			image.SetAttribute("height", h);
			image.SetAttribute("preserveAspectRatio", "none");
			image.SetAttribute("href", XLINK_NAMESPACE_URI, href);
			return image;
		}
	}
}
