/*
 * Gives each object of a layer a category by its "radial sum", a distance-ordered running total of
 * a data column around its assigned location, then draws it with that range's style. Settings come
 * from XML or a binary record into a RadialRendererData, which UpdateParentAttributes turns into
 * the base class's brush, pen and symbol lists. CalcSums fills the per-object _sums cache, which
 * BeginDraw, GetCategoryIndex and the legend build on demand. Any event on the layer, the location
 * layer or the data column only clears that cache, so the next draw or query recomputes it.
 * GetParameter serves editor queries, and SetParameter replaces the whole data set inside a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Xml;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Radial renderer (type 14): every object belongs to a location (the next one of the
	/// location layer when both match columns are -1, else the next one whose match column holds
	/// the object's own match value). Going outward from each location, by distance, the values
	/// of the data column of its objects are added up; an object gets the sum of the objects
	/// nearer than itself, absolute or (UseAbsoluteValues false) in percent of the location's
	/// total, so from 0 up to below 100 as the default classes [0, 20) ... [80, 100) hold them.
	/// The ranges are ranges of that sum. Every range has its own brush (area layers), pen
	/// (line layers) or symbol (point layers), entry i belonging to Categories[i].
	/// </summary>
	public class RadialRenderer : RendererBase
	{
		/// <summary>
		/// Holds every setting; SetParameter, RestoreState and the load methods replace it as a
		/// whole, and every replacement is followed by UpdateParentAttributes so the base style
		/// lists match it.
		/// </summary>
		private RadialRendererData _data;
		/// <summary>
		/// Set by InitPens to the map layer's IndividualRenderer on non-line layers, so GetPenIndex
		/// can ask it for outline pens; null on line layers or when the map layer has none.
		/// </summary>
		private IndividualRenderer _penRenderer;

		/// <summary>
		/// The radial sum of every physical object; decimal.MaxValue marks an object without a
		/// location or a value. Null until BeginDraw computes it, before drawing
		/// or when an object's range is asked for (as the label pass does before the drawing).
		/// </summary>
		private decimal[] _sums;

		public RadialRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset)
		{
			// _layer must be set before LoadData, which picks the style record to read from
			// _layer.Type.
			_layer = owner.Layer;
			LoadData(br, legendSettings);
		}

		public RadialRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			LoadData(element);
			// The XML form gets the same internal write-back offset that CreateXml sets when
			// saving blocks.
			_writeBackInternalOffset = 1;
		}

		/// <summary>
		/// Missing attributes fall back to defaults: no location layer, columns -1, percent mode,
		/// GreaterEqAndLessThan bounds and no size stagger.
		/// </summary>
		private void LoadData(XmlElement element)
		{
			_data = new RadialRendererData();
			_data.LocationLayerKey = XmlTools.GetStringAttribute(element, "locationLayer", "");
			_data.LocalMatchColumnID = XmlTools.ParseIntAttribute(element, "localColumnId", -1);
			_data.LocationMatchColumnID = XmlTools.ParseIntAttribute(element, "locationColumnId", -1);
			_data.DataColumnID = XmlTools.ParseIntAttribute(element, "dataColumnId", -1);
			_data.UseAbsoluteValues = XmlTools.ParseBooleanAttribute(element, "absolute", false);
			_data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundType", BoundInclusionMode.GreaterEqAndLessThan);
			_data.SizeStagger.Type = XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
			_data.SizeStagger.FirstSize = XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0f);
			_data.SizeStagger.LastSize = XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0f);

			List<CategoryRange> categories = new List<CategoryRange>();
			List<string> captions = new List<string>();
			List<BrushDescription> brushes = new List<BrushDescription>();
			List<PenDescription> pens = new List<PenDescription>();
			List<SymbolDescription> symbols = new List<SymbolDescription>();
			// Each category element yields one entry in all five lists, so index i lines up across
			// ranges, captions and styles even when a style element is missing and a default takes
			// its place.
			foreach (XmlElement e1 in element.SelectNodes("category"))
			{
				CategoryRange range = new CategoryRange();
				range.LowerBound = XmlTools.ParseDecimalAttribute(e1, "lower", 0);
				range.UpperBound = XmlTools.ParseDecimalAttribute(e1, "upper", 0);
				range.InclusionMode = _data.BoundInclusionMode;
				categories.Add(range);
				captions.Add(XmlTools.GetStringAttribute(e1, "caption", ""));
				XmlElement b = (XmlElement)e1.SelectSingleNode("brush");
				brushes.Add(b != null ? XmlTools.ParseBrushElement(b) : BrushDescription.CreateDefault());
				XmlElement p = (XmlElement)e1.SelectSingleNode("pen");
				pens.Add(p != null ? XmlTools.ParsePenElement(p) : PenDescription.CreateDefault());
				XmlElement sy = (XmlElement)e1.SelectSingleNode("symbol");
				symbols.Add(sy != null ? XmlTools.ParseSymbolElement(sy) : SymbolDescription.CreateDefault());
			}
			_data.Categories = categories.ToArray();
			_data.CategoryCaptions = captions.ToArray();
			_data.Brushes = brushes.ToArray();
			_data.Pens = pens.ToArray();
			_data.Symbols = symbols.ToArray();
			// Runs after the arrays are filled, since it indexes Brushes, Pens and Symbols by
			// range.
			UpdateParentAttributes();

			// Without a legend element the legend fields keep whatever RadialRendererData starts
			// with.
			XmlElement legend = (XmlElement)element.SelectSingleNode("legend");
			if (legend != null)
			{
				_data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legend, "autoText", true);
				_data.ShowLegendObjectCounts = XmlTools.ParseBooleanAttribute(legend, "objectCount", false);
				_data.LegendColumns = XmlTools.ParseIntAttribute(legend, "columns", 1);
				_data.LegendTitle = XmlTools.GetStringAttribute(legend, "title", "");
				_data.LegendSubtitle = XmlTools.GetStringAttribute(legend, "subtitle", "");
			}
		}

		/// <summary>
		/// Reads what SaveData writes: the header, the data column, the legend texts, then per range its bounds,
		/// its caption and its style record (by layer type). A null reader gives empty data.
		/// </summary>
		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			_data = new RadialRendererData();
			// CreateCopy passes a null reader and then fills the data through
			// SetParameter("DATA").
			if (br == null)
				return;

			RGX_LocationDistanceRenderer rgx = RGX_LocationDistanceRenderer.ReadFrom(br);
			// A negative stored key means no location layer.
			_data.LocationLayerKey = rgx.LocationLayerKey < 0 ? "" : Tools.CreateResourceKey(ProjectResourceType.Layer, rgx.LocationLayerKey);
			_data.LocalMatchColumnID = rgx.LocalMatchColumn;
			_data.LocationMatchColumnID = rgx.LocationMatchColumn;
			// The data column ID is the first int after the fixed header, in the order SaveData
			// writes it.
			_data.DataColumnID = br.ReadInt32();
			_data.BoundInclusionMode = (BoundInclusionMode)rgx.BoundInclusionMode;
			_data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically != 0;
			_data.ShowLegendObjectCounts = rgx.ShowLegendObjectCounts != 0;
			_data.LegendColumns = rgx.LegendColumns;
			_data.UseAbsoluteValues = rgx.UseAbsoluteValues != 0;
			if (legendSettings != null)
			{
				legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
				legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
				legendSettings.Heading3Font = legendSettings.NormalFont = rgx.LegendItemFont.ToFontDescription();
			}
			_data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.TitleLength));
			_data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.SubtitleLength));

			// Every per-range array is sized from the stored count, so a range with no matching
			// style keeps the defaults set below.
			int count = rgx.CategoryCount;
			_data.Categories = new CategoryRange[count];
			_data.CategoryCaptions = new string[count];
			_data.Brushes = new BrushDescription[count];
			_data.Pens = new PenDescription[count];
			_data.Symbols = new SymbolDescription[count];
			for (int i = 0; i < count; i++)
			{
				RGX_CategoryRange cr = RGX_CategoryRange.ReadFrom(br);
				_data.Categories[i].LowerBound = cr.LowerBound;
				_data.Categories[i].UpperBound = cr.UpperBound;
				_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
				_data.CategoryCaptions[i] = Encoding.UTF8.GetString(br.ReadBytes(br.ReadInt32()));
				_data.Brushes[i] = BrushDescription.CreateDefault();
				_data.Pens[i] = PenDescription.CreateDefault();
				_data.Symbols[i] = SymbolDescription.CreateDefault();
				// Only polygon, line and point layers have a style record in the stream; for any
				// other type nothing is read, matching SaveData and StyleSize.
				switch (_layer.Type)
				{
					case LayerType.Polygon: _data.Brushes[i] = RGX_BrushDescription.ReadFrom(br).ToBrushDescription(); break;
					case LayerType.Line: _data.Pens[i] = RGX_PenDescription.ReadFrom(br).ToPenDescription(); break;
					case LayerType.Point: _data.Symbols[i] = RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription(); break;
				}
			}
			UpdateParentAttributes();
		}

		/// <summary>
		/// Rebuilds the style lists from _data; pens and symbols get the size stagger (Constant:
		/// the first size; Staggered: evenly from the first to the last size over the ranges).
		/// </summary>
		private void UpdateParentAttributes()
		{
			_brushes.Clear();
			_pens.Clear();
			_symbols.Clear();
			int count = _data.Categories.Length;
			for (int i = 0; i < count; i++)
			{
				// Example with 5 ranges, first size 2 and last size 10 under Staggered: i = 2
				// gives 2 + 2/4 * 8 = 6, so the sizes run 2, 4, 6, 8, 10. With a single range only
				// the first size is used.
				float size = _data.SizeStagger.FirstSize;
				if (_data.SizeStagger.Type == SizeStaggerType.Staggered && count > 1)
					size += (float)i / (count - 1) * (_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
				// Under None the pens and symbols keep their own sizes; brushes never take a size.
				bool stagger = _data.SizeStagger.Type == SizeStaggerType.Constant || _data.SizeStagger.Type == SizeStaggerType.Staggered;
				_brushes.Add(_data.Brushes[i]);
				PenDescription pen = _data.Pens[i];
				if (stagger) pen.Size = size;
				_pens.Add(pen);
				SymbolDescription sym = _data.Symbols[i];
				if (stagger) sym.Size = size;
				_symbols.Add(sym);
			}
		}

		protected override void UpdateChildAttributes()
		{
			// Only symbols flow back into _data; the bound on both lengths keeps a shorter symbol
			// list from indexing past its end.
			for (int i = 0; i < _data.Categories.Length && i < _symbols.Count; i++)
				_data.Symbols[i] = _symbols[i];
		}

		/// <summary>
		/// The radial sum of every physical object (see the class comment), decimal.MaxValue for
		/// an object without a location (deleted, no match value, no matching location) or
		/// without a data value.
		/// </summary>
		private decimal[] CalcSums(string locationLayerKey, int localColumnID, int locationColumnID, int dataColumnID, bool absolute)
		{
			// Every slot starts as the "no sum" marker, so any early return or skipped object
			// leaves that marker in place.
			decimal[] result = new decimal[_layer.PhysicalObjectCount_Impl];
			for (int i = 0; i < result.Length; i++)
				result[i] = decimal.MaxValue;
			// Without a location layer, or without a data column below, every object stays
			// unassigned.
			Layer locationLayer = string.IsNullOrEmpty(locationLayerKey) ? null : (Layer)_owner.Project.GetLayer(locationLayerKey);
			if (locationLayer == null)
				return result;
			Column localColumn = (Column)_layer.GetColumnByID(localColumnID);
			Column locationColumn = (Column)locationLayer.GetColumnByID(locationColumnID);
			// Matching needs both columns to exist; if either ID is unknown, objects fall back to
			// the nearest of all live locations.
			bool matched = localColumn != null && locationColumn != null;

			Column dataColumn = (Column)_layer.GetColumnByID(dataColumnID);
			if (dataColumn == null)
				return result;

			// the live locations, grouped by their match value when matching
			Dictionary<object, List<Point>> locations = new Dictionary<object, List<Point>>();
			List<Point> all = new List<Point>();
			// location point -> its objects with their distances
			Dictionary<Point, List<KeyValuePair<float, int>>> assigned = new Dictionary<Point, List<KeyValuePair<float, int>>>();
			// Deleted or grouped locations are left out of both the full list and the match
			// groups.
			for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++)
			{
				if (locationLayer.IsDeletedOrGrouped_Impl(i))
					continue;
				Point p = locationLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
				all.Add(p);
				// Locations with a null match value can still be nearest in unmatched mode but
				// never join a match group.
				if (matched && !(locationColumn.IsNullable_Impl && locationColumn.IsNull_Impl(i)))
				{
					List<Point> list;
					if (!locations.TryGetValue(locationColumn[i], out list))
						locations[locationColumn[i]] = list = new List<Point>();
					list.Add(p);
				}
			}

			// Objects that are deleted, grouped or have a null data value keep the marker and add
			// nothing to any total.
			for (int i = 0; i < result.Length; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || (dataColumn.IsNullable_Impl && dataColumn.IsNull_Impl(i)))
					continue;
				List<Point> candidates = all;
				if (matched)
				{
					// The local value is converted to the location column's type before the
					// lookup, so keys of different column types can meet; a value that fails to
					// convert skips the object.
					if (localColumn.IsNullable_Impl && localColumn.IsNull_Impl(i))
						continue;
					object value;
					try
					{
						value = locationColumn.ConvertToColumnType_TypeSafe(localColumn[i]);
					}
					catch (FormatException)
					{
						continue;
					}
					// An object whose match value has no location group stays unassigned instead
					// of falling back to all locations.
					if (value == null || Convert.IsDBNull(value) || !locations.TryGetValue(value, out candidates))
						continue;
				}
				// Point layers measure from the object's centroid, and other layers from the map
				// layer's anchor point.
				Point origin = _layer.Type == LayerType.Point ? _layer.GetGeoObjectCentroid_Unsorted_Impl(i) : _mapLayer.GetGeoAnchorPoint_Impl(i);
				float nearest = float.MaxValue;
				Point next = Point.Empty;
				// The strict comparison keeps the first of equally near locations in list order,
				// which is the location layer's object order.
				foreach (Point location in candidates)
				{
					float distance = GeometryTools.GeoDistance(origin, location);
					if (distance < nearest)
					{
						nearest = distance;
						next = location;
					}
				}
				// Still float.MaxValue only when the candidate list was empty, so no location was
				// found.
				if (nearest == float.MaxValue)
					continue;
				List<KeyValuePair<float, int>> objects;
				// Groups are keyed by the location's point, so locations at identical coordinates
				// share one group and one total.
				if (!assigned.TryGetValue(next, out objects))
					assigned[next] = objects = new List<KeyValuePair<float, int>>();
				objects.Add(new KeyValuePair<float, int>(nearest, i));
			}

			// Example: three objects at distances 1, 2 and 3 with values 5, 15 and 30 give a total
			// of 50. Absolute sums are 0, 5 and 20, and percent sums are 0, 10 and 40.
			foreach (List<KeyValuePair<float, int>> objects in assigned.Values)
			{
				decimal total = 0;
				foreach (KeyValuePair<float, int> o in objects)
					total += dataColumn.GetValueAsDecimal(o.Value);
				// A zero total cannot be divided in percent mode, so that group's objects keep the
				// marker.
				if (!absolute && total == 0)
					continue;
				decimal sum = 0;
				// The object's own value is added only after its result is stored, so the nearest
				// object always gets 0. OrderBy keeps equal distances in the order the objects
				// were added.
				foreach (KeyValuePair<float, int> o in objects.OrderBy(o => o.Key))
				{
					result[o.Value] = absolute ? sum : 100 * sum / total;
					sum += dataColumn.GetValueAsDecimal(o.Value);
				}
			}
			return result;
		}

		public override void InitDependencies()
		{
			base.InitDependencies();
			// Registration needs a layer; without one the renderer gets no change events and its
			// sums are only reset explicitly.
			if (_layer != null)
				RegisterEvents();
		}

		private void RegisterEvents()
		{
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer, EventHub.EventType.AnchorsChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer.GetColumnByID(_data.DataColumnID) as Column, EventHub.EventType.DataChanged);
			// Changes on the location layer matter too, since moving or deleting a location
			// changes every assignment.
			Layer locationLayer = string.IsNullOrEmpty(_data.LocationLayerKey) ? null : (Layer)_owner.Project.GetLayer(_data.LocationLayerKey);
			if (locationLayer != null)
			{
				EventHub.Register(new EventHub.Listener(this.HandleEvents), locationLayer, EventHub.EventType.GeometryChanged);
				EventHub.Register(new EventHub.Listener(this.HandleEvents), locationLayer, EventHub.EventType.ObjectsChanged);
			}
			EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// Any change of the objects, the locations or the data makes the sums be computed
		/// anew when next needed.
		/// </summary>
		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// Cleared before the visibility checks, so a hidden or inactive renderer still
			// recomputes on its next use.
			_sums = null;
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
				return;
			if (type == EventHub.EventType.SymbolRedrawn)
				return;
			// A pen change from the individual renderer is handed back to that renderer to redraw
			// its outlines; everything else redraws this renderer.
			if (sender is IndividualRenderer)
				((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
			else
				this.RedrawOnEvent(ta, postEvent, args);
		}

		public override void Dispose()
		{
			// Deregisters every listener added in RegisterEvents before the data is dropped.
			EventHub.DeregisterAllForListener(this);
			_data = null;
			base.Dispose();
		}

		public override void Destroy()
		{
			Dispose();
		}

		protected override void BeginDraw()
		{
			// Also recomputes when the layer's object count changed, since the cached array is
			// indexed by physical object.
			if (_sums == null || _sums.Length != _layer.PhysicalObjectCount_Impl)
				_sums = CalcSums(_data.LocationLayerKey, _data.LocalMatchColumnID, _data.LocationMatchColumnID, _data.DataColumnID, _data.UseAbsoluteValues);
		}

		private int GetCategoryIndex(int objectIndex)
		{
			BeginDraw();
			// BeginDraw runs first so callers outside a draw pass, such as labels and the legend,
			// get current sums; an index past the array yields -1.
			if (_sums == null || objectIndex >= _sums.Length)
				return -1;
			return Column.GetCategoryIndex(_sums[objectIndex], _data.Categories);
		}

		protected override int GetBrushIndex(int objectIndex)
		{
			return GetCategoryIndex(objectIndex);
		}

		/// <summary>
		/// On line layers the range's pen; on other layers the outline pen of the individual
		/// renderer, or the single default pen InitPens sets up without one.
		/// </summary>
		public override int GetPenIndex(int objectIndex)
		{
			if (_layer.Type == LayerType.Line)
				return GetCategoryIndex(objectIndex);
			if (_penRenderer != null)
				return _penRenderer.GetPenIndex(objectIndex);
			return 0;
		}

		internal override int GetSymbolIndex(int objectIndex)
		{
			return GetCategoryIndex(objectIndex);
		}

		public override int InitPens(DrawManager dm)
		{
			if (_layer.Type == LayerType.Line)
				return base.InitPens(dm);
			// Non-line layers borrow outline pens from the first IndividualRenderer on the map
			// layer, and GetPenIndex then defers to it.
			foreach (ILayerRenderer renderer in _mapLayer.Renderers)
			{
				if (renderer is IndividualRenderer)
				{
					_penRenderer = (IndividualRenderer)renderer;
					return _penRenderer.InitPens(dm);
				}
			}
			// Without one, a single default pen is set up and GetPenIndex returns 0 for every
			// object.
			_penRenderer = null;
			dm.InitPens(1);
			dm.SetupPen(0, PenDescription.CreateDefault());
			return 1;
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			// A null reader yields empty data, which DATA then replaces with a clone of this
			// renderer's settings.
			RadialRenderer copy = new RadialRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>
		/// The visible objects' sums for the location layer, the match columns and the data column
		/// given as the first four keys and the absolute flag, objects without a sum left out.
		/// </summary>
		private decimal[] GetVisibleSums(object[] keys, bool absolute)
		{
			// keys[0] to keys[3] are the location layer key and the local, location and data
			// column IDs, which may differ from the stored data so editors can preview other
			// settings.
			decimal[] sums = CalcSums((string)keys[0], (int)keys[1], (int)keys[2], (int)keys[3], absolute);
			List<decimal> result = new List<decimal>();
			for (int i = 0; i < sums.Length; i++)
			{
				// Objects without a sum or hidden on the map layer are left out, so partitions,
				// counts and histograms reflect only visible objects.
				if (sums[i] != decimal.MaxValue && _mapLayer.IsObjectVisible_Impl(i))
					result.Add(sums[i]);
			}
			return result.ToArray();
		}

		/// <summary>
		/// DATA, RECTANGLE (object ID and map item), LEGEND_DEFAULT_TEXTS (fills the given data),
		/// PARTITION (location layer, local and location match column, data column, absolute,
		/// partition type, bound mode, range count), PARTITION_COUNT (the same first four, the
		/// ranges, absolute) and HISTOGRAM (the same first four, the number of bars, absolute).
		/// </summary>
		public override object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// All queries run under a read lock on the owner inside a transaction, which is
			// committed in finally.
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				switch (paramKey)
				{
					case "DATA":
						return _data.DeepClone();
					case "RECTANGLE":
						{
							_layer.ReadLock(ta);
							// A null map item means the renderer's own map layer is used.
							IMapItem skinItem = (IMapItem)keys[1];
							if (skinItem == null) skinItem = _mapLayer;
							float scale = skinItem.Map.Scale;
							// Items of type MapMixin have their map scale divided by the
							// background scale factor.
							if (skinItem is MapMixin) scale /= skinItem.Map.BackgroundScaleFactor;
							// keys[0] is an object ID, converted to the unsorted index that the
							// symbol rectangle lookup expects.
							return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex((int)keys[0]), skinItem, scale);
						}
					case "LEGEND_DEFAULT_TEXTS":
						{
							_layer.ReadLock(ta);
							RadialRendererData data = (RadialRendererData)keys[0];
							// A caption array of the wrong length is replaced by a fresh one, so
							// existing captions are lost before the automatic texts are written.
							if (data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
								data.CategoryCaptions = new string[data.Categories.Length];
							MapLegendElement.UpdateLegendAutoText(data.Categories, data.CategoryCaptions, null, _layer, out data.LegendTitle, out data.LegendSubtitle);
							return data;
						}
					case "PARTITION":
						// keys[4] is the absolute flag, followed by the partition type, the bound
						// mode and the range count.
						return Column.CreatePartition(GetVisibleSums(keys, (bool)keys[4]), (PartitionType)keys[5], (BoundInclusionMode)keys[6], (int)keys[7], null, null);
					case "PARTITION_COUNT":
						{
							CategoryRange[] categories = (CategoryRange[])keys[4];
							int[] counts = new int[categories.Length];
							foreach (decimal d in GetVisibleSums(keys, (bool)keys[5]))
							{
								int index = Column.GetCategoryIndex(d, categories);
								// Sums that fall in none of the given ranges are not counted.
								if (index >= 0)
									counts[index]++;
							}
							return counts;
						}
					case "HISTOGRAM":
						// Here keys[4] is the bar count and keys[5] the absolute flag.
						return LocationDistanceRenderer.CreateHistogram(GetVisibleSums(keys, (bool)keys[5]), (int)keys[4]);
				}
				// Unknown keys return null.
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// Only "DATA" changes state: every range takes the bound inclusion mode, the captions and
		/// style arrays are padded with defaults, or cut, to one per range, and the sums are
		/// computed anew when next needed.
		/// </summary>
		public override void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// The transaction is named for formatting, and changes are made under the owner's
			// write lock.
			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				// RendererDataChanged fires before the change with false and after it with true,
				// including for keys that change nothing.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
						{
							// The current state is saved in the transaction before _data is
							// replaced, so the change can be restored through CreateMemento and
							// RestoreState.
							ta.SaveObjectMemento(this);
							_data = ((RadialRendererData)parameters[0]).DeepClone();
							int count = _data.Categories.Length;
							for (int i = 0; i < count; i++)
								_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
							_data.CategoryCaptions = LocationDistanceRenderer.Resize(_data.CategoryCaptions, count, "");
							_data.Brushes = LocationDistanceRenderer.Resize(_data.Brushes, count, BrushDescription.CreateDefault());
							_data.Pens = LocationDistanceRenderer.Resize(_data.Pens, count, PenDescription.CreateDefault());
							_data.Symbols = LocationDistanceRenderer.Resize(_data.Symbols, count, SymbolDescription.CreateDefault());
							// Only renderers owned by a Layout adjust the fixation of their pens
							// and symbols through the map layer.
							if (_owner is Layout) // adjust fixation mode of pens and symbols
							{
								for (int i = 0; i < count; i++)
								{
									_mapLayer.AdjustFixation(ref _data.Pens[i]);
									_mapLayer.AdjustFixation(ref _data.Symbols[i]);
								}
							}
							// New location, column or range settings invalidate the cached sums.
							_sums = null;
							UpdateParentAttributes();
							// Automatic legend texts are rebuilt from the new ranges only when
							// that option is on.
							if (_data.AdjustLegendAutomatically)
								MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions, null, _layer, out _data.LegendTitle, out _data.LegendSubtitle);
						}
						break;
				}
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.RadialRenderer; }
		}

		/// <summary>
		/// Guards against a caption array shorter than the ranges or holding nulls; both give an
		/// empty caption.
		/// </summary>
		private string Caption(int i)
		{
			return i < _data.CategoryCaptions.Length && _data.CategoryCaptions[i] != null ? _data.CategoryCaptions[i] : "";
		}

		/// <summary>
		/// Byte size of one range's style record; 0 for layer types that store none.
		/// </summary>
		private unsafe int StyleSize()
		{
			switch (_layer.Type)
			{
				case LayerType.Polygon: return sizeof(RGX_BrushDescription);
				case LayerType.Line: return sizeof(RGX_PenDescription);
				case LayerType.Point: return sizeof(RGX_SymbolDescription);
			}
			return 0;
		}

		public unsafe override int GetDataSize(object exportHints)
		{
			// The header plus 4 bytes for the data column ID, then the UTF-8 title and subtitle;
			// this must match what SaveData writes byte for byte.
			int size = sizeof(RGX_LocationDistanceRenderer) + 4;
			size += Encoding.UTF8.GetByteCount(_data.LegendTitle) + Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			for (int i = 0; i < _data.Categories.Length; i++)
				size += sizeof(RGX_CategoryRange) + 4 + Encoding.UTF8.GetByteCount(Caption(i)) + StyleSize();
			return size;
		}

		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			RGX_LocationDistanceRenderer rgx = new RGX_LocationDistanceRenderer();
			rgx.LocationLayerKey = string.IsNullOrEmpty(_data.LocationLayerKey) ? -1 : Tools.GetIntKey(_data.LocationLayerKey);
			rgx.LocalMatchColumn = _data.LocalMatchColumnID;
			rgx.LocationMatchColumn = _data.LocationMatchColumnID;
			rgx.CategoryCount = _data.Categories.Length;
			rgx.BoundInclusionMode = (byte)_data.BoundInclusionMode;
			rgx.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
			rgx.ShowLegendObjectCounts = (byte)(_data.ShowLegendObjectCounts ? 1 : 0);
			// The stored field is one byte, so 300 legend columns are saved as 255.
			rgx.LegendColumns = (byte)(_data.LegendColumns > 255 ? 255 : _data.LegendColumns);
			rgx.UseAbsoluteValues = (byte)(_data.UseAbsoluteValues ? 1 : 0);
			rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
			// The header carries the byte lengths, so the texts are encoded before the header is
			// written.
			byte[] title = Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[] subtitle = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
			rgx.TitleLength = title.Length;
			rgx.SubtitleLength = subtitle.Length;
			// Write order is header, data column ID, title, subtitle, then per range bounds,
			// caption length, caption and style; LoadData(BinaryReader) reads in exactly this
			// order.
			rgx.WriteTo(bw);
			bw.Write(_data.DataColumnID);
			bw.Write(title);
			bw.Write(subtitle);
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				RGX_CategoryRange cr = new RGX_CategoryRange();
				cr.LowerBound = _data.Categories[i].LowerBound;
				cr.UpperBound = _data.Categories[i].UpperBound;
				cr.WriteTo(bw);
				byte[] caption = Encoding.UTF8.GetBytes(Caption(i));
				bw.Write(caption.Length);
				bw.Write(caption);
				switch (_layer.Type)
				{
					case LayerType.Polygon: new RGX_BrushDescription(_data.Brushes[i]).WriteTo(bw); break;
					case LayerType.Line: new RGX_PenDescription(_data.Pens[i]).WriteTo(bw); break;
					case LayerType.Point: new RGX_SymbolDescription(_data.Symbols[i], _owner.Project).WriteTo(bw); break;
				}
			}
		}

		public override void TestRealloc(Dictionary<string, long> updates) { }

		private class Memento : IMemento
		{
			public int MemorySize
			{
				// A fixed part plus a fixed amount per range, so the estimate grows linearly with
				// the range count.
				get { return 324 + 256 + Data.Categories.Length * (96 + 20 + 96 + 176); }
			}

			public RadialRendererData Data;
		}

		public override IMemento CreateMemento()
		{
			Memento memento = new Memento();
			memento.Data = _data.DeepClone();
			return memento;
		}

		public override void RestoreState(IMemento memento)
		{
			// Cached sums and style lists are rebuilt from the restored data.
			_data = ((Memento)memento).Data;
			_sums = null;
			UpdateParentAttributes();
		}

		public override bool LegendUpdate()
		{
			// With automatic texts off, the user's title, subtitle and captions stay untouched,
			// and the method still returns true.
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions, null, _layer, out _data.LegendTitle, out _data.LegendSubtitle);
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
			}
			return true;
		}

		/// <summary>
		/// Title and subtitle (when not empty), then a table with one row per range: the style,
		/// the range caption and, optionally, the number of visible objects in the range.
		/// </summary>
		public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock groupBlock = new GroupLegendBlock();
			if (!string.IsNullOrEmpty(_data.LegendTitle))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.CategoryTitle, StringAlignment.Near, null));
			if (!string.IsNullOrEmpty(_data.LegendSubtitle))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.CategorySubtitle, StringAlignment.Near, null));

			int[] objectCounts = null;
			if (_data.ShowLegendObjectCounts)
			{
				BeginDraw();
				objectCounts = new int[_data.Categories.Length];
				// Runs over every physical object; hidden objects and objects in no range are not
				// counted.
				for (int i = 0; i < _sums.Length; i++)
				{
					int index = GetCategoryIndex(i);
					if (index >= 0 && _mapLayer.IsObjectVisible_Impl(i))
						objectCounts[index]++;
				}
			}

			// The count column is added only when counts are shown.
			TableLegendBlock tableBlock = new TableLegendBlock(_data.Categories.Length, objectCounts == null ? 2 : 3, _data.LegendColumns);
			groupBlock.AddChild(tableBlock);
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				switch (_layer.Type)
				{
					case LayerType.Polygon: tableBlock.SetChild(i, 0, new BrushLegendBlock(_brushes[i])); break;
					case LayerType.Line: tableBlock.SetChild(i, 0, new PenLegendBlock(_pens[i])); break;
					// Point layers and any other type use the range's symbol.
					default: tableBlock.SetChild(i, 0, new SymbolLegendBlock(_symbols[i], _owner.Project, true)); break;
				}
				// The captions separate their parts by '#'; a legend row shows them one space apart.
				string caption = string.Join(" ", Caption(i).Replace("\n", " ").Split('#').Select(part => part.Trim()).Where(part => part.Length > 0));
				tableBlock.SetChild(i, 1, new TextLegendBlock(caption, LegendTextStyle.ItemText, StringAlignment.Near, null));
				// Counts are right-aligned in their own column.
				if (objectCounts != null)
					tableBlock.SetChild(i, 2, new TextLegendBlock("(" + objectCounts[i] + ")", LegendTextStyle.ItemText, StringAlignment.Far, null));
			}
			return groupBlock;
		}

		/// <summary>
		/// Rewrites bound symbol keys and the location layer key through keyRewriteTable.
		/// </summary>
		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			// Every bound symbol's key must be present in the table, since the indexer is used
			// without a check.
			for (int i = 0; i < _data.Symbols.Length; i++)
			{
				if (_data.Symbols[i].IsBound) // heed renumbering
					_data.Symbols[i].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
						keyRewriteTable[Tools.GetIntKey(_data.Symbols[i].SymbolKey)]);
			}
			// The location layer key is rewritten only when the table holds it; otherwise the old
			// key stays.
			if (!string.IsNullOrEmpty(_data.LocationLayerKey) && keyRewriteTable.ContainsKey(Tools.GetIntKey(_data.LocationLayerKey)))
				_data.LocationLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[Tools.GetIntKey(_data.LocationLayerKey)]);
			UpdateParentAttributes();
		}

		public override void UpdateReferences()
		{
			_sums = null;
		}

		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			// Saving blocks sets the same write-back offset as the XML constructor.
			if (saveBlocks)
				_writeBackInternalOffset = 1;

			XmlElement e = xmlDoc.CreateElement("radialRenderer");
			e.SetAttribute("locationLayer", _data.LocationLayerKey ?? "");
			e.SetAttribute("localColumnId", XmlTools.Format(_data.LocalMatchColumnID));
			e.SetAttribute("locationColumnId", XmlTools.Format(_data.LocationMatchColumnID));
			e.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
			e.SetAttribute("dataColumnId", XmlTools.Format(_data.DataColumnID));
			e.SetAttribute("absolute", XmlTools.Format(_data.UseAbsoluteValues));
			// Stagger attributes are written only when a stagger is set; on load, missing ones
			// fall back to None and sizes 0.
			if (_data.SizeStagger.Type != SizeStaggerType.None)
			{
				e.SetAttribute("sizeStagger", _data.SizeStagger.Type.ToString());
				e.SetAttribute("minStaggerSize", XmlTools.Format(_data.SizeStagger.FirstSize));
				e.SetAttribute("maxStaggerSize", XmlTools.Format(_data.SizeStagger.LastSize));
			}
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				XmlElement e1 = xmlDoc.CreateElement("category");
				e.AppendChild(e1);
				e1.SetAttribute("lower", XmlTools.Format(_data.Categories[i].LowerBound));
				e1.SetAttribute("upper", XmlTools.Format(_data.Categories[i].UpperBound));
				e1.SetAttribute("caption", Caption(i));
				switch (_layer.Type)
				{
					case LayerType.Polygon: e1.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _data.Brushes[i])); break;
					case LayerType.Line: e1.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", _data.Pens[i])); break;
					// The symbol is passed by reference, so the style lists are rebuilt below from
					// whatever _data now holds.
					case LayerType.Point: e1.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Symbols[i], (Project)_owner.Project)); break;
				}
			}
			UpdateParentAttributes();

			XmlElement c = xmlDoc.CreateElement("legend");
			e.AppendChild(c);
			c.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			c.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
			c.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			c.SetAttribute("title", _data.LegendTitle ?? "");
			c.SetAttribute("subtitle", _data.LegendSubtitle ?? "");
			return e;
		}
	}
}
