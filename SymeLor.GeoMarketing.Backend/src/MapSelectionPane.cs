/*
 * Keeps a list of markings, each tying a layer to a colour and a set of object keys, and paints
 * them over a map. The constructor hooks DrawCallback onto the map's AdditionalDraw event, so each
 * redraw walks the markings in list order and hands each one to a polygon, line or point routine
 * by layer type. Each routine sets up the shared DrawManager and draws the selected objects.
 * Callers get a key from CreateMarking and pass it to the setters and getters; setters ignore
 * unknown keys, and getters return black or an empty array for them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	public class MapSelectionPane : IMapSelectionPane, IDisposable
	{
		
#region Inner Members

		/// <summary>
		/// Patterns cycled across polygon markings; DrawPolygon treats index 0 as a solid fill, so
		/// the first entry is never used as a hatch.
		/// </summary>
		private static readonly System.Drawing.Drawing2D.HatchStyle[] HATCHES = new System.Drawing.Drawing2D.HatchStyle[] {
			System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal,
			System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal,
			System.Drawing.Drawing2D.HatchStyle.Vertical,
			System.Drawing.Drawing2D.HatchStyle.Horizontal,
		};

		#endregion
		
		#region Fields

		/// <summary>
		/// A list rather than a dictionary, so insertion order sets the drawing order and the
		/// polygon hatch sequence.
		/// </summary>
		private List<KeyValuePair<int, LayerSettings>> _settings;
		private Map _linkedMap;
		private bool _disposed;

		#endregion
		
		#region CreationAndDestruction

		public MapSelectionPane(Map linkedMap)
		{
			_settings = new List<KeyValuePair<int, LayerSettings>>();
			_linkedMap = linkedMap;
			// The map's event now holds a reference to this pane until Dispose removes it.
			_linkedMap.AdditionalDraw += DrawCallback;
			_disposed = false;
		}
		
		~MapSelectionPane()
		{
			// Dispose suppresses finalization, so this only runs when Dispose was never called.
			if (!_disposed) {
				Dispose();
			}
		}
		
		#endregion

		#region Functions
		/// <summary>
		/// Tries candidates from 0 upward, rescanning the list for each, and takes the first unused
		/// key, so keys freed by RemoveMarking are reused. With keys 0, 1 and 3 in use, 0 and 1 are
		/// found and 2 is returned.
		/// </summary>
		public int CreateMarking(ILayer layer)
		{
			LayerSettings newSetting = LayerSettings.CreateDefault(layer as Layer);
			int nextKey = 0;
			while (true)
			{
				bool found = false;
				foreach (KeyValuePair<int, LayerSettings> kvp in _settings) {
					if (kvp.Key == nextKey) {
						found = true;
						break;
					}
				}
				
				if (found) {
					++nextKey;
				} else {
					_settings.Add(new KeyValuePair<int, LayerSettings>(nextKey, newSetting));
					return nextKey;
				}
			}
		}
		
		public void RemoveMarking(int markingKey)
		{
			// Removes only the first entry with the key; an unknown key does nothing.
			for (int i = 0; i < _settings.Count; ++i) {
				if (_settings[i].Key == markingKey) {
					_settings.RemoveAt(i);
					return;
				}
			}
		}

		public void SetColor(int markingKey, Color color)
		{
			foreach (KeyValuePair<int, LayerSettings> kvp in _settings) {
				if (kvp.Key == markingKey) {
					// LayerSettings is a class, so assigning through the KeyValuePair copy changes
					// the stored entry.
					kvp.Value.Color = color;
					return;
				}
			}
		}

		public Color GetColor(int markingKey)
		{
			foreach (KeyValuePair<int, LayerSettings> kvp in _settings) {
				if (kvp.Key == markingKey) {
					return kvp.Value.Color;
				}
			}
			return Color.Black;
		}
		
		public void SetSelection(int markingKey, int[] objectKeys)
		{
			foreach (KeyValuePair<int, LayerSettings> kvp in _settings) {
				if (kvp.Key == markingKey) {
					// The caller's array is stored by reference, so later edits to its elements
					// appear on the next redraw.
					kvp.Value.ObjectKeys = objectKeys;
					return;
				}
			}
		}
		
		public int[] GetSelection(int markingKey)
		{
			foreach (KeyValuePair<int, LayerSettings> kvp in _settings) {
				if (kvp.Key == markingKey) {
					return kvp.Value.ObjectKeys;
				}
			}
			return new int[0];
		}
		
		
		public IMap LinkedMap
		{
			get {
				return _linkedMap;
			}
		}		
		#endregion
		
		#region Implementation
		
		private void DrawCallback(Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			// Counts only polygon markings, so lines and points don't advance the pattern. Polygon
			// markings get indices 0, 1, 2, 3, giving solid, backward diagonal, vertical and
			// horizontal; the fifth gets 4 % 4 = 0, solid again.
			int hatchIndex = 0;
			foreach (KeyValuePair<int, LayerSettings> kvp in _settings) {
				Layer layer = kvp.Value.Layer;
				// Markings whose layer has any other type are skipped.
				switch (layer.Type) {
					case LayerType.Polygon:
					{
						DrawPolygon(layer, kvp.Value, hatchIndex % HATCHES.Length, map, geoBox, dm, dmBuffer, safeGeoDistance);
						++hatchIndex;
					} break;
					
					case LayerType.Line:
					{
						DrawLine(layer, kvp.Value, map, geoBox, dm, dmBuffer, safeGeoDistance);
					} break;
					
					case LayerType.Point:
					{
						DrawPoint(layer, kvp.Value, map, geoBox, dm, dmBuffer, safeGeoDistance);
					} break;
				}
			}
		}

		
		private static unsafe void DrawPolygon(Layer layer, LayerSettings settings, int hatchIndex, Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			BrushDescription brushDescr = BrushDescription.CreateDefault();
			if (hatchIndex > 0) {
				// 0 means SOLID (and in this case, the color should already be correct)
				brushDescr = BrushDescription.FromHatch(HATCHES[hatchIndex]);
			}
			brushDescr.Foreground = settings.Color;
			brushDescr.Background = Color.Transparent;
			
			// Setup
			dm.InitBrushes(1);
			dm.SetupBrush(0, brushDescr);
			dm.LayerType = LayerType.Polygon;
			
			// Draw
			foreach (int objectKey in settings.ObjectKeys) {
				// A negative index means the key isn't in the layer, so that key is skipped.
				int objIndex = layer.GetUnsortedObjectIndex(objectKey);
				if (objIndex >= 0) {
					Point[][] allParts = layer.GetGeoObject_Unsorted_Impl(objIndex).GetCoords();
					
					// The buffer is cleared once per object; each part is pinned, added and closed
					// with EndPart, and the whole multi-part object is then drawn in one call.
					dm.ClearObject(dmBuffer);
					foreach (Point[] parts in allParts) {
						fixed (Point* pParts = parts) {
							dm.AddGeoPoints(pParts, parts.Length, dmBuffer);
							dm.EndPart(dmBuffer);
						}
					}
					dm.DrawObject(-1, -1, 0, dmBuffer);
				}
			}
		}

		
		private static unsafe void DrawLine(Layer layer, LayerSettings settings, Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			PenDescription penDescr = PenDescription.CreateDefault();
			penDescr.Parts[0].Foreground = settings.Color;
			
			// Setup
			dm.InitPens(1);
			dm.SetupPen(0, penDescr);
			dm.LayerType = LayerType.Line;
			
			// Draw
			foreach (int objectKey in settings.ObjectKeys) {
				int objIndex = layer.GetUnsortedObjectIndex(objectKey);
				if (objIndex >= 0) {
					Point[][] allParts = layer.GetGeoObject_Unsorted_Impl(objIndex).GetCoords();
					
					dm.ClearObject(dmBuffer);
					foreach (Point[] parts in allParts) {
						fixed (Point* pParts = parts) {
							dm.AddGeoPoints(pParts, parts.Length, dmBuffer);
							dm.EndPart(dmBuffer);
						}
					}
					dm.DrawObject(0, -1, -1, dmBuffer);
				}
			}
		}
		
		private static void DrawPoint(Layer layer, LayerSettings settings, Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			PenDescription penDescr = PenDescription.CreateDefault();
			// Forces full opacity on the marker outline, whatever alpha the marking colour has.
			penDescr.Parts[0].Foreground = Color.FromArgb(255, settings.Color);
			
			// Setup
			dm.InitPens(1);
			dm.SetupPen(0, penDescr);
			dm.LayerType = LayerType.Polygon;
			
			// Draw
			bool valid = false;
			foreach (int objectKey in settings.ObjectKeys) {
				int objIndex = layer.GetUnsortedObjectIndex(objectKey);
				if (objIndex >= 0) {
					Point point = layer.GetGeoObjectCentroid_Unsorted_Impl(objIndex);
					// Centroids that can't be mapped to layout space are skipped. The marker is a
					// 200-unit square around the point: layout (500, 300) gives left 400, top 400,
					// right 600, bottom 200.
					Point layoutPt = map.GeoToLayout(point, out valid);
					if (!valid) {
						continue;
					}
					// +/- 100 should be enough
					RECTANGLE rect = new RECTANGLE(layoutPt.X - 100, layoutPt.Y + 100, layoutPt.X + 100, layoutPt.Y - 100);
					
					dm.ClearObject(dmBuffer);
					dm.AddLayoutEllipse(rect, dmBuffer);
					dm.DrawObject(0, -1, -1, dmBuffer);
				}
			}			
		}
		
		#endregion
		
		#region IDisposable Functions
		
		public void Dispose()
		{
			// After this the map no longer calls DrawCallback, so the markings stop being painted.
			_linkedMap.AdditionalDraw -= DrawCallback;
			_disposed = true;
			GC.SuppressFinalize(this);
		}
		
		#endregion
		
		#region Inner Classes
		/// <summary>
		/// Per-marking state, changed in place by the pane's setters.
		/// </summary>
		private class LayerSettings
		{
			public Layer Layer;
			public Color Color;
			public int[] ObjectKeys;
			
			public static LayerSettings CreateDefault(Layer layer)
			{
				return new LayerSettings() {
					Layer = layer,
					ObjectKeys = new int[0],
					Color = Color.Black,
				};
			}
		}
		#endregion
	}
	
		
}
