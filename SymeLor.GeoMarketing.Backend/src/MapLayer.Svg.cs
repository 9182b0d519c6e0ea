using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The click map of a layer in the SVG export (Map.CreateSVG): one SVG path per visible
	/// object and the object's column values for the JavaScript or PHP data of each filter value.
	/// </summary>
	public partial class MapLayer
	{
		/// <summary>
		/// A JavaScript (JSON) string literal with quotes.
		/// </summary>
		internal static string ToJSON(string value)
		{
			if (value == null)
				return "null";
			StringBuilder sb = new StringBuilder("\"");
			foreach (char c in value)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ' || c == '<' || c == '>')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.Append('"').ToString();
		}

		/// <summary>
		/// A single-quoted PHP string literal.
		/// </summary>
		internal static string ToPhp(string value)
		{
			if (value == null)
				return "null";
			return "'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
		}

		/// <summary>
		/// Builds the clickable paths of the visible objects in pixels of ldc. Every object goes to
		/// the unfiltered set "" and to the sets of its filter values (cell split at '|'); sets
		/// that receive an object are marked in bisEmpty and their clickMapMaxRecs grow by its
		/// bounds. In the static mode the data go to MAP_DATA, else to the PHP include of
		/// layerVariable and the paths to the geo file of level 0. Returns null for layers
		/// without areas or points.
		/// </summary>
		internal XmlElement CreateSVGClickMap(
			XmlDocument document,
			LayoutDisplayContext ldc,
			SVGLayerDescription config,
			int additionalZoomLevels,
			SvgDynamicMode dynamicMode,
			Dictionary<string, BuilderSet> bsets,
			Dictionary<string, bool> bisEmpty,
			Dictionary<string, RectF> clickMapMaxRecs,
			out string clickMapScriptCode,
			Progress outerProgress,
			StringBuilder[] geofiles,
			int layerVariable)
		{
			clickMapScriptCode = null;
			if (_layer.Type != LayerType.Polygon && _layer.Type != LayerType.Point)
				return null;

			string levelId = "vl" + layerVariable;
			IProjection projection = _map.Projection;
			Transformation transformation = _map.Transformation;
			List<Column> valueColumns = new List<Column>();
			foreach (int[] keys in new int[][] { config.UnfilteredColumnKeys, config.FilteredColumnKeys })
			{
				if (keys == null)
					continue;
				foreach (int key in keys)
				{
					Column c = _layer.GetColumnByID(key) as Column;
					if (c != null)
						valueColumns.Add(c);
				}
			}
			Column filterColumn = config.FilterColumnKey >= 0 ? _layer.GetColumnByID(config.FilterColumnKey) as Column : null;
			bool dynamic = dynamicMode != SvgDynamicMode.FullyStatic;

			XmlElement group = document.CreateElement("g", Map.SVG_NAMESPACE_URI);
			group.SetAttribute("id", levelId);
			group.SetAttribute("class", "clickmap");

			Progress progressObj = outerProgress.CreateChild("Progress_BuildImageMap", 0, _layer.PhysicalObjectCount_Impl, true);
			progressObj.SetFormatArgs(_layer.Name);
			EventProgressParam progress = ((IProgress)_map.Owner.Project.Backend).CreateProgress(progressObj);
			progress.FireStart();
			try
			{
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || !IsObjectVisible_Impl(i))
						continue;
					progress.FireStep(i);
					if (progress.Cancelled)
						throw new TransactionCancelledException();

					RECTANGLE bounds = new RECTANGLE(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
					StringBuilder d = new StringBuilder();
					if (_layer.Type == LayerType.Point)
					{
						// a point is clicked on its symbol: the rectangle the renderer draws it in, as
						// in the HTML image map (CreateHTMLImageMap)
						RectF rect = ((IBackendRenderer)ActiveRenderer).GetLayoutRectangle(i, this).IntersectL(new RectF(_map.EffectiveRectangle));
						if (rect.Left > rect.Right || rect.Bottom > rect.Top)
							continue;
						Point p1 = ldc.FromLayoutToClipBoxPixel(new PointF(rect.Left, rect.Top));
						Point p2 = ldc.FromLayoutToClipBoxPixel(new PointF(rect.Right, rect.Bottom));
						bounds = bounds.AddP(p1).AddP(p2);
						d.AppendFormat(CultureInfo.InvariantCulture, "M{0} {1}L{2} {1}L{2} {3}L{0} {3}Z", p1.X, p1.Y, p2.X, p2.Y);
					}
					else foreach (Point[] part in _layer.GetGeoObject_Unsorted_Impl(i).GetCoords())
					{
						PointF[] projected = projection.Project(part, null);
						for (int j = 0; j < projected.Length; j++)
						{
							Point p = ldc.FromLayoutToClipBoxPixel(transformation.ApplyForward(projected[j]));
							bounds = bounds.AddP(p);
							d.Append(j == 0 ? "M" : "L").Append(p.X.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(p.Y.ToString(CultureInfo.InvariantCulture));
						}
						if (_layer.Type == LayerType.Polygon)
							d.Append('Z');
					}
					if (d.Length == 0)
						continue;

					int objectKey = _layer.UnsortedIndexToKey_Impl(i);
					string id = "o" + layerVariable + "_" + objectKey.ToString(CultureInfo.InvariantCulture);
					if (dynamic)
					{
						if (geofiles[0] == null)
							geofiles[0] = new StringBuilder();
						geofiles[0].AppendLine(levelId + "\t" + id + "\t" + d);
					}
					else
					{
						XmlElement path = document.CreateElement("path", Map.SVG_NAMESPACE_URI);
						path.SetAttribute("id", id);
						path.SetAttribute("d", d.ToString());
						group.AppendChild(path);
					}

					List<string> values = new List<string>();
					foreach (Column c in valueColumns)
						values.Add(c.GetFormattedValue(i));

					foreach (string set in TargetSets(filterColumn, i, config.IncludeEmptyFilterValues, bsets))
					{
						bisEmpty[set] = true;
						RectF r = clickMapMaxRecs[set];
						clickMapMaxRecs[set] = new RectF(Math.Min(r.Left, bounds.Left), Math.Min(r.Top, bounds.Top),
							Math.Max(r.Right, bounds.Right), Math.Max(r.Bottom, bounds.Bottom));
						BuilderSet bset = bsets[set];
						if (dynamic)
						{
							string layerKey = layerVariable.ToString(CultureInfo.InvariantCulture);
							if (bset.ServerBuildersPerLayer == null || !bset.ServerBuildersPerLayer.ContainsKey(layerKey))
								bset.AppendServerLine(layerKey, "<?php $data=[");
							List<string> php = values.ConvertAll<string>(ToPhp);
							bset.AppendServerLine(layerKey, "\t" + ToPhp(id) + " => [" + string.Join(", ", php.ToArray()) + "],");
						}
						else
						{
							List<string> json = values.ConvertAll<string>(ToJSON);
							bset.AppendJavaScriptLine("\t" + ToJSON(id) + " : { l : " + ToJSON(levelId) + ", v : [" + string.Join(", ", json.ToArray()) + "] },");
						}
					}
				}
			}
			finally
			{
				progress.FireReset();
			}

			clickMapScriptCode =
				"#" + levelId + " path { fill: #000000; fill-opacity: 0; stroke: none; cursor: pointer; }\n" +
				"#" + levelId + " path:hover { fill-opacity: 0.3; }";
			return group;
		}

		// The unfiltered set takes every object; a filter set the objects whose cell names it.
		private static List<string> TargetSets(Column filterColumn, int unsortedIndex, bool includeEmptyFilterValues, Dictionary<string, BuilderSet> bsets)
		{
			List<string> sets = new List<string>();
			string cell = filterColumn == null ? null : filterColumn.GetFormattedValue(unsortedIndex);
			bool empty = filterColumn != null && cell.Trim().Length == 0;
			if (bsets.ContainsKey("") && (!empty || includeEmptyFilterValues))
				sets.Add("");
			if (cell == null)
				return sets;
			foreach (string part in cell.Split('|'))
			{
				string value = part.Trim();
				if (value.Length > 0 && bsets.ContainsKey(value) && !sets.Contains(value))
					sets.Add(value);
			}
			return sets;
		}
	}
}
