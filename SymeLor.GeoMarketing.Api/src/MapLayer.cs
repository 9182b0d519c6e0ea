using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// A layer as a map shows it: visibility, labels, presentations and quick infos. Wraps the
	/// backend map layer; the map holds one instance per map layer.
	/// </summary>
	public class MapLayer : MapElement
	{
		/// <summary>What changed in a MapLayerStateChanged event.</summary>
		public enum StateChangeStyle
		{
			e_Normal,
			Visibility,
			Selection,
			Active,
			ActiveSelected,
			WorkLayer,
			WorkingLayer
		}

		/// <summary>Object keys that address more than one object.</summary>
		public class PlotOrientation
		{
			/// <summary>All objects of the layer.</summary>
			public const int All = (int)ConstantObjectKey.All;
		}

		/// <summary>Backend type code of the label renderer.</summary>
		const ushort LABEL_RENDERER_TYPE = 2;

		Layer _Layer;
		IMapLayer _backendMapLayer;
		Presentations _Presentations;

		internal MapLayer(Layer layer, Map map, IMapLayer iml, IMapMixin containingMixin)
			: base(map, iml, containingMixin)
		{
			_Layer = layer;
			_backendMapLayer = iml;
			_backendMapLayer.Changed += new ChangeEventHandler(Handle_BackendMapLayer_Changed);
		}

		// A layer shown or hidden (also by Undo or Redo) is told as a state change, which the
		// layer list reads back into its check.
		void Handle_BackendMapLayer_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			if ((((MapLayerChangeTypes)changes) & MapLayerChangeTypes.VisibilityChanged) != 0)
				Application.Raise_MapLayerStateChanged(StateChangeStyle.e_Normal, this, null);
		}

		#region wrapped backend
		/// <summary>Gets the layer shown by this map layer.</summary>
		public Layer Layer { get { return _Layer; } }
		/// <summary>Gets the backend map layer.</summary>
		public IMapLayer BackendMapLayer { get { return _backendMapLayer; } }
		/// <summary>Gets the backend map layer.</summary>
		public IMapLayer InternalMapLayer { get { return _backendMapLayer; } }
		/// <summary>Gets the background project part that holds this map layer, or null.</summary>
		public IMapMixin InternalMixin { get { return _InternalMixin; } }
		/// <summary>Gets this map layer as a map element.</summary>
		public MapElement MapElement { get { return this; } }
		/// <summary>Gets the application.</summary>
		public RegioApplication Application { get { return Map.Application; } }
		/// <summary>True once the backend map layer is gone.</summary>
		public bool IsDisposed { get { return _backendMapLayer.Disposed; } }

		/// <summary>Gets the presentations of the map layer.</summary>
		public Presentations Presentations
		{
			get
			{
				if (_Presentations == null)
					_Presentations = new Presentations(this);
				return _Presentations;
			}
		}

		ILayerRenderer Labels
		{
			get
			{
				if (_backendMapLayer.LabelRenderer == null)
					_backendMapLayer.LabelRenderer = _backendMapLayer.CreateLabelRenderer(LABEL_RENDERER_TYPE);
				return _backendMapLayer.LabelRenderer;
			}
		}

		IColumn BackendColumn(string columnKey)
		{
			Column column = _Layer.Columns[columnKey];
			if (column == null)
				throw new RegioApplicationException(ExceptionReason.InvalidColumnKey, columnKey);
			return column.BackendColumn;
		}
		#endregion

		#region position and state
		/// <summary>Gets the index of the map layer in the map's layer list.</summary>
		public int Index { get { return Map.MapLayers.GetIndexOf(Key); } }
		/// <summary>Gets the index of the map layer in the map's layer list.</summary>
		public int Position { get { return Index; } }

		/// <summary>Gets or sets whether the layer is shown.</summary>
		public override bool IsVisible
		{
			get { return _backendMapLayer.Visible; }
			set { _backendMapLayer.Visible = value; }
		}

		/// <summary>Gets or sets whether this is the work layer of its map.</summary>
		public bool IsWorkLayer
		{
			get
			{
				MapLayer workLayer = Map.WorkLayer;
				return workLayer != null && workLayer.Key == Key;
			}
			set
			{
				if (value)
					Map.WorkLayer = this;
				else if (IsWorkLayer)
					Map.WorkLayer = null;
			}
		}

		/// <summary>Gets or sets the scales at which the objects are shown.</summary>
		public VisibilityRange ObjectVisibilityRange
		{
			get
			{
				VisibilityScaleBounds bounds = _backendMapLayer.VisibilityScaleBounds;
				return new VisibilityRange(bounds.MinimumObjectScale, bounds.MaximumObjectScale);
			}
			set
			{
				VisibilityScaleBounds bounds = _backendMapLayer.VisibilityScaleBounds;
				bounds.MinimumObjectScale = value.FromScale;
				bounds.MaximumObjectScale = value.ToScale;
				_backendMapLayer.VisibilityScaleBounds = bounds;
			}
		}

		/// <summary>Gets or sets the scales at which the labels are shown.</summary>
		public VisibilityRange LabelVisibilityRange
		{
			get
			{
				VisibilityScaleBounds bounds = _backendMapLayer.VisibilityScaleBounds;
				return new VisibilityRange(bounds.MinimumLabelScale, bounds.MaximumLabelScale);
			}
			set
			{
				VisibilityScaleBounds bounds = _backendMapLayer.VisibilityScaleBounds;
				bounds.MinimumLabelScale = value.FromScale;
				bounds.MaximumLabelScale = value.ToScale;
				_backendMapLayer.VisibilityScaleBounds = bounds;
			}
		}

		/// <summary>True if the objects are shown at the map's current scale.</summary>
		public bool ObjectsVisibleInCurrentScale { get { return _backendMapLayer.CurrentlyVisible(Map.Scale); } }

		/// <summary>Gets or sets whether a legend of the map shows this layer.</summary>
		public bool IsLegendVisible
		{
			get
			{
				foreach (IMapLegendElement legend in Map.BackendMap.GetLegends())
				{
					if (legend.IsMapItemShown(_backendMapLayer))
						return true;
				}
				return false;
			}
			set
			{
				foreach (IMapLegendElement legend in Map.BackendMap.GetLegends())
					legend.SetMapItemShown(_backendMapLayer, value, false);
			}
		}

		/// <summary>Gets or sets the quick infos shown for the objects.</summary>
		public QuickInfoDescription[] QuickInfos
		{
			get
			{
				QuickinfoLine[] lines = _backendMapLayer.Quickinfo;
				if (lines == null)
					return null;
				QuickInfoDescription[] result = new QuickInfoDescription[lines.Length];
				for (int i = 0; i < lines.Length; i++)
					result[i] = new QuickInfoDescription(ApiTools.ToApiColumnKey(lines[i].ColumnID), lines[i].Prefix, lines[i].Suffix);
				return result;
			}
			set
			{
				QuickinfoLine[] lines = new QuickinfoLine[value == null ? 0 : value.Length];
				for (int i = 0; i < lines.Length; i++)
				{
					lines[i].ColumnID = ApiTools.ToBackendColumnKey(value[i].ColumnKey);
					lines[i].Prefix = value[i].Prefix;
					lines[i].Suffix = value[i].Suffix;
				}
				_backendMapLayer.Quickinfo = lines;
			}
		}

		/// <summary>Saves the formats of the map layer as the layer's defaults.</summary>
		public void SaveDefaultSettings(MapLayerSettingsSaveLoadFlags flags)
		{
			_backendMapLayer.SaveDefaultSettings(ApiTools.ToInterfaces(flags));
		}

		/// <summary>Applies the layer's default formats to the map layer.</summary>
		public void LoadDefaultSettings(MapLayerSettingsSaveLoadFlags flags)
		{
			_backendMapLayer.LoadDefaultSettings(ApiTools.ToInterfaces(flags));
		}

		/// <summary>Copies the map layer with its formats into another map.</summary>
		public void CopyTo(Map targetMap)
		{
			_backendMapLayer.CloneTo((IMapItemGroup)targetMap.ElementRoot.InternalGroup);
			targetMap.UpdateIfInsideTransaction();
		}

		/// <summary>Exports the layer with the formats of this map layer.</summary>
		public void ExportAsTemplate(string filename, LayerExportFormat format, string layerName)
		{
			format.InternalFilter.Export(_backendMapLayer, filename, Application.InternalApplication, Map.Project.InternalProject, null, layerName);
		}
		#endregion

		#region object visibility and filter
		/// <summary>Shows or hides an object; negative keys address several objects.</summary>
		public void SetObjectsVisible(int objectKey, bool visible)
		{
			_backendMapLayer.SetObjectVisible(objectKey, visible);
		}

		/// <summary>Shows or hides the objects that are not selected.</summary>
		public void SetNotSelectedObjectsVisible(bool visible)
		{
			foreach (int key in _Layer.GetAllObjectKeys())
			{
				if (!_Layer.IsSelected(_Layer.GetObjectIndex(key)))
					_backendMapLayer.SetObjectVisible(key, visible);
			}
		}

		/// <summary>True if the object is shown.</summary>
		public bool IsObjectVisible(int objectKey) { return _backendMapLayer.IsObjectVisible(objectKey); }

		/// <summary>True if any object is shown.</summary>
		public bool IsAnyObjectVisible() { return _backendMapLayer.IsAnyObjectVisible(); }

		string FilterMetadataKey { get { return "ObjectFilter." + Map.Key + "." + Key; } }
		string FilterActiveMetadataKey { get { return "ObjectFilterActive." + Map.Key + "." + Key; } }

		/// <summary>
		/// Gets or sets the formula that decides which objects are shown while the filter is
		/// active. It is kept in the layer's metadata.
		/// </summary>
		public string ObjectFilter
		{
			get
			{
				string filter;
				return _Layer.Metadata.TryGetValue(FilterMetadataKey, out filter) ? filter : null;
			}
			set
			{
				if (value == null)
					_Layer.Metadata.Remove(FilterMetadataKey);
				else
					_Layer.Metadata[FilterMetadataKey] = value;
				if (ObjectFilterActive)
					ApplyObjectFilter();
			}
		}

		/// <summary>True if the filter formula is valid for the layer.</summary>
		public bool ObjectFilterValid
		{
			get
			{
				string filter = ObjectFilter;
				return !String.IsNullOrEmpty(filter) && _Layer.InternalLayer.TestSelectionFormula(filter) == null;
			}
		}

		/// <summary>Gets or sets whether only the objects matching the filter are shown.</summary>
		public bool ObjectFilterActive
		{
			get
			{
				string active;
				return _Layer.Metadata.TryGetValue(FilterActiveMetadataKey, out active) && active == "1";
			}
			set
			{
				_Layer.Metadata[FilterActiveMetadataKey] = value ? "1" : "0";
				if (value)
					ApplyObjectFilter();
				else
					_backendMapLayer.SetObjectVisible((int)ConstantObjectKey.All, true);
			}
		}

		void ApplyObjectFilter()
		{
			if (!ObjectFilterValid)
				return;
			int[] matching = _Layer.InternalLayer.GetMatchingKeys(ObjectFilter);
			HashSet<int> shown = new HashSet<int>(matching);
			foreach (int key in _Layer.GetAllObjectKeys())
				_backendMapLayer.SetObjectVisible(key, shown.Contains(key));
		}
		#endregion

		#region picking and selecting
		/// <summary>Gets the key of the object at a layout point, -1 if none.</summary>
		public int GetObjectKeyAt(Point layoutPoint, LayoutDisplayContext ldc, bool testInvisibleObjects)
		{
			return _backendMapLayer.GetObjectKeyAt(ldc.ToPixel(layoutPoint), ldc.InternalDisplayContext, testInvisibleObjects, _InternalMixin);
		}

		/// <summary>Gets the key of the object whose label is at a layout point, -1 if none.</summary>
		public int GetObjectKeyFromLabelPos(Point layoutPoint, LayoutDisplayContext ldc)
		{
			return _backendMapLayer.GetLabelKeyAt(ldc.ToPixel(layoutPoint), ldc.InternalDisplayContext, _InternalMixin);
		}

		/// <summary>Gets the keys of the objects inside an object of another layer.</summary>
		public int[] GetObjectKeysInObject(Layer layer, int objectKey, bool testInvisibleObjects)
		{
			return _backendMapLayer.GetObjectKeysInObject(layer.InternalLayer, objectKey, testInvisibleObjects, _InternalMixin);
		}

		/// <summary>Selects the objects inside a layout rectangle.</summary>
		public void SelectObjectsInRect(RECTANGLE layoutRect, LayoutDisplayContext ldc)
		{
			_backendMapLayer.SelectWithRectangle(ldc.ToPixel(layoutRect), ldc.InternalDisplayContext, false, _InternalMixin);
			_Layer.RaiseSelectionChangedIfIdle();
		}

		/// <summary>Selects the objects inside the ellipse of a layout rectangle.</summary>
		public void SelectObjectsInEllipse(RECTANGLE layoutRect, LayoutDisplayContext ldc)
		{
			_backendMapLayer.SelectWithEllipse(ldc.ToPixel(layoutRect), ldc.InternalDisplayContext, false, _InternalMixin);
			_Layer.RaiseSelectionChangedIfIdle();
		}

		/// <summary>Selects the objects inside a layout polygon.</summary>
		public void SelectObjectsInPolygon(Point[] layoutPolygon, LayoutDisplayContext ldc)
		{
			_backendMapLayer.SelectWithPolygon(ldc.ToPixel(layoutPolygon), ldc.InternalDisplayContext, false, _InternalMixin);
			_Layer.RaiseSelectionChangedIfIdle();
		}

		/// <summary>Starts a series of selection changes of the layer.</summary>
		public void BeginSelection() { _Layer.BeginSelection(); }

		/// <summary>Ends what BeginSelection began.</summary>
		public void EndSelection() { _Layer.EndSelection(); }

		/// <summary>Gets the geo point at which the presentation symbol of an object stands.</summary>
		public Point GetSymbolPoint(int objectKey) { return _backendMapLayer.GetGeoAnchorPoint(objectKey); }

		/// <summary>Moves the presentation symbol of an object to a geo point.</summary>
		public void SetSymbolPoint(int objectKey, Point geoPoint) { _backendMapLayer.SetGeoAnchorPoint(objectKey, geoPoint); }

		/// <summary>
		/// Finds the next match of a text in the columns, after the given match; returns the
		/// matching text, null when none is left.
		/// </summary>
		public string FindValue(string value, string[] columnKeys, FindFlags flags, ref int lastMatchIndex, ref string lastMatchColumnKey, Map activeMap)
		{
			int[] ids = columnKeys == null ? null : Array.ConvertAll(columnKeys, k => ApiTools.ToBackendColumnKey(k));
			int column = lastMatchColumnKey == null ? -1 : ApiTools.ToBackendColumnKey(lastMatchColumnKey);
			string result = _backendMapLayer.FindValue(value, ids, (SymeLor.GeoMarketing.Shared.FindFlags)flags, ref lastMatchIndex, ref column, activeMap == null ? null : activeMap.BackendMap);
			lastMatchColumnKey = column < 0 ? null : ApiTools.ToApiColumnKey(column);
			return result;
		}
		#endregion

		#region objects
		/// <summary>Copies the selected objects into another layer, with the formats of this map layer.</summary>
		public void CopySelectedObjectsTo(Layer target)
		{
			_Layer.InternalLayer.CopySelectedObjectsTo(target.InternalLayer, _backendMapLayer);
		}

		/// <summary>Writes objects to a stream (for the clipboard).</summary>
		public void SaveObjectsToStream(Stream stream, int[] objectKeys) { _backendMapLayer.SaveObjectsToStream(stream, objectKeys); }

		/// <summary>Inserts the objects of a stream written by SaveObjectsToStream; returns their number.</summary>
		public int InsertObjectsFromStream(Stream stream) { return _Layer.InternalLayer.InsertObjectsFromStream(stream); }

		/// <summary>Draws objects into a metafile.</summary>
		public Metafile DrawObjectsToMetafile(int[] objectKeys, int dpi) { return _backendMapLayer.DrawObjectsToMetafile(objectKeys, dpi); }

		/// <summary>
		/// Writes an HTML image map of the visible objects; returns their keys.
		/// </summary>
		public int[] CreateHTMLImageMap(TextWriter writer, string imageMapName, LayoutDisplayContext ldc, string[] tooltipColumnKeys, string[] tooltipPrefixes, string[] tooltipSuffixes, bool createLinks, string linkColumnKey, string autoLinkPattern, bool xhtml, string linkTarget)
		{
			return CreateHTMLImageMap(writer, imageMapName, ldc, tooltipColumnKeys, tooltipPrefixes, tooltipSuffixes, createLinks, linkColumnKey, autoLinkPattern, xhtml, linkTarget, null);
		}

		/// <summary>
		/// Writes an HTML image map of the visible objects, reporting progress; returns their keys.
		/// </summary>
		public int[] CreateHTMLImageMap(TextWriter writer, string imageMapName, LayoutDisplayContext ldc, string[] tooltipColumnKeys, string[] tooltipPrefixes, string[] tooltipSuffixes, bool createLinks, string linkColumnKey, string autoLinkPattern, bool xhtml, string linkTarget, Progress outerProgress)
		{
			QuickinfoLine[] tooltip = new QuickinfoLine[tooltipColumnKeys == null ? 0 : tooltipColumnKeys.Length];
			for (int i = 0; i < tooltip.Length; i++)
			{
				tooltip[i].ColumnID = ApiTools.ToBackendColumnKey(tooltipColumnKeys[i]);
				tooltip[i].Prefix = tooltipPrefixes == null ? "" : tooltipPrefixes[i];
				tooltip[i].Suffix = tooltipSuffixes == null ? "" : tooltipSuffixes[i];
			}
			int linkColumn = String.IsNullOrEmpty(linkColumnKey) ? -1 : ApiTools.ToBackendColumnKey(linkColumnKey);
			return _backendMapLayer.CreateHTMLImageMap(writer, imageMapName, ldc.InternalDisplayContext, tooltip, createLinks, linkColumn, autoLinkPattern, xhtml, linkTarget, outerProgress);
		}
		#endregion

		#region statistics
		/// <summary>Counts the shown objects per range of a column.</summary>
		public int[] CountObjectsInRanges(string columnKey, Range[] ranges, RangeBoundsMode boundsMode)
		{
			int[] counts = new int[ranges.Length];
			BackendColumn(columnKey).CountPartition(Layer.ToCategories(ranges, boundsMode), counts, _backendMapLayer);
			return counts;
		}

		/// <summary>Counts the shown objects per pair of ranges of two columns.</summary>
		public int[,] CountObjectsIn2DRanges(string xColumnKey, string yColumnKey, Range[] xRanges, Range[] yRanges, RangeBoundsMode xBoundsMode, RangeBoundsMode yBoundsMode)
		{
			int[,] counts = new int[xRanges.Length, yRanges.Length];
			_Layer.InternalLayer.CountPartition2D(BackendColumn(xColumnKey).ColumnID, Layer.ToCategories(xRanges, xBoundsMode),
				BackendColumn(yColumnKey).ColumnID, Layer.ToCategories(yRanges, yBoundsMode), counts, _backendMapLayer);
			return counts;
		}

		/// <summary>Counts the shown objects per value.</summary>
		public int[] CountObjectsWithValues(string columnKey, object[] values)
		{
			int[] counts = new int[values.Length];
			BackendColumn(columnKey).CountValues(values, counts, _backendMapLayer);
			return counts;
		}

		/// <summary>Computes the bounds of the ranges for a column over the shown objects.</summary>
		public void CreateRanges(string columnKey, RangeCalcMode calcMode, RangeBoundsMode boundsMode, Range[] ranges)
		{
			Layer.CreateRanges(BackendColumn(columnKey), calcMode, boundsMode, ranges, _backendMapLayer);
		}

		/// <summary>Counts the shown objects in equal steps between the minimum and the maximum of a column.</summary>
		public void CreateHistogram(string columnKey, uint[] heights, out decimal minValue, out decimal maxValue)
		{
			BackendColumn(columnKey).CreateHistogram(heights, _backendMapLayer, out minValue, out maxValue);
		}

		/// <summary>
		/// Counts the shown objects in equal steps over the ranges of two columns: heights[i, j]
		/// holds the objects in step i of the x column and step j of the y column.
		/// </summary>
		public void CreateHistogram(string xColumnKey, string yColumnKey, uint[,] heights, out decimal xMinValue, out decimal yMinValue, out decimal xMaxValue, out decimal yMaxValue)
		{
			_Layer.InternalLayer.Create2DHistogram(heights, BackendColumn(xColumnKey), BackendColumn(yColumnKey), _backendMapLayer, out xMinValue, out yMinValue, out xMaxValue, out yMaxValue);
		}

		/// <summary>Counts the shown objects in equal steps between the given bounds.</summary>
		public void CreateHistogramInRange(string columnKey, uint[] heights, decimal minValue, decimal maxValue)
		{
			int[] counts = new int[heights.Length];
			BackendColumn(columnKey).CountPartition(HistogramCategories(heights.Length, minValue, maxValue), counts, _backendMapLayer);
			for (int i = 0; i < counts.Length; i++)
				heights[i] = (uint)counts[i];
		}

		/// <summary>
		/// The bars of a histogram between the given bounds: equal steps, each holding its lower
		/// bound; the last one also holds the upper bound.
		/// </summary>
		internal static CategoryRange[] HistogramCategories(int count, decimal minValue, decimal maxValue)
		{
			CategoryRange[] categories = new CategoryRange[count];
			decimal step = count == 0 ? 0 : (maxValue - minValue) / count;
			for (int i = 0; i < count; i++)
			{
				categories[i].LowerBound = minValue + i * step;
				categories[i].UpperBound = (i == count - 1) ? maxValue : minValue + (i + 1) * step;
				categories[i].InclusionMode = BoundInclusionMode.GreaterEqAndLessThan | ((i == count - 1) ? BoundInclusionMode.IncludeUpper : 0);
			}
			return categories;
		}

		/// <summary>Gets the distinct values of a column among the shown objects.</summary>
		public object[] GetCharacteristicValues(string columnKey, int maxCount, bool returnEmptyClass, out bool incomplete)
		{
			return BackendColumn(columnKey).GetDistinctValues(maxCount, out incomplete, _backendMapLayer, returnEmptyClass);
		}
		#endregion

		#region sizes
		/// <summary>Gets or sets whether symbol sizes stay the same at every map scale.</summary>
		public bool HasConstantSymbols
		{
			get { return _backendMapLayer.SymbolsAreLayoutFixed; }
			set { _backendMapLayer.AdjustFixation(_backendMapLayer.PensAreLayoutFixed, value, _backendMapLayer.FontsAreLayoutFixed); }
		}

		/// <summary>Gets or sets whether pen widths stay the same at every map scale.</summary>
		public bool HasConstantPens
		{
			get { return _backendMapLayer.PensAreLayoutFixed; }
			set { _backendMapLayer.AdjustFixation(value, _backendMapLayer.SymbolsAreLayoutFixed, _backendMapLayer.FontsAreLayoutFixed); }
		}

		/// <summary>Gets or sets whether label font sizes stay the same at every map scale.</summary>
		public bool HasConstantFonts
		{
			get { return _backendMapLayer.FontsAreLayoutFixed; }
			set { _backendMapLayer.AdjustFixation(_backendMapLayer.PensAreLayoutFixed, _backendMapLayer.SymbolsAreLayoutFixed, value); }
		}

		/// <summary>
		/// Turns a size in millimetres into the stored size: layout units when the size is
		/// constant, else layout units at the map's current scale.
		/// </summary>
		public float ToInternalSize(float size, bool constant)
		{
			SizeFixationType fixation;
			return ToInternalSize(size, constant, out fixation);
		}

		/// <summary>As ToInternalSize, also giving the kind of size stored.</summary>
		public float ToInternalSize(float size, bool constant, out SizeFixationType fixation)
		{
			fixation = constant ? SizeFixationType.Layout : SizeFixationType.Geo;
			double layoutUnits = UnitConverter.MmToLayoutUnits(size);
			return (float)(constant ? layoutUnits : layoutUnits * Map.Scale);
		}

		/// <summary>The inverse of ToInternalSize.</summary>
		public float ToExternalSize(float size, bool constant)
		{
			double layoutUnits = constant ? size : size / Map.Scale;
			return (float)UnitConverter.LayoutUnitsToMm(layoutUnits);
		}

		/// <summary>A copy of the symbol with its size as stored.</summary>
		public RgSymbol ToInternalSize(RgSymbol symbol)
		{
			RgSymbol result = (RgSymbol)symbol.Clone();
			result.Size = ToInternalSize(symbol.Size, HasConstantSymbols);
			return result;
		}

		/// <summary>A copy of the stored symbol with its size in millimetres.</summary>
		public RgSymbol ToExternalSize(RgSymbol symbol)
		{
			RgSymbol result = (RgSymbol)symbol.Clone();
			result.Size = ToExternalSize(symbol.Size, HasConstantSymbols);
			return result;
		}

		/// <summary>A copy of the pen with its width as stored.</summary>
		public RgPen ToInternalSize(RgPen pen)
		{
			RgPen result = new RgPen(pen);
			result.Size = ToInternalSize(pen.Size, HasConstantPens);
			return result;
		}

		/// <summary>A copy of the stored pen with its width in millimetres.</summary>
		public RgPen ToExternalSize(RgPen pen)
		{
			RgPen result = new RgPen(pen);
			result.Size = ToExternalSize(pen.Size, HasConstantPens);
			return result;
		}

		/// <summary>A copy of the font with its size (in points) as stored.</summary>
		public RgFont ToInternalSize(RgFont font)
		{
			RgFont result = new RgFont(font);
			double layoutUnits = UnitConverter.PointToLayoutUnits(font.Size);
			result.Size = (float)(HasConstantFonts ? layoutUnits : Map.LayoutToProjected(layoutUnits));
			result.Fixation = HasConstantFonts ? SizeFixationType.Layout : SizeFixationType.Geo;
			return result;
		}

		/// <summary>A copy of the stored font with its size in points.</summary>
		public RgFont ToExternalSize(RgFont font)
		{
			RgFont result = new RgFont(font);
			double layoutUnits = HasConstantFonts ? font.Size : Map.ProjectedToLayout(font.Size);
			result.Size = (float)UnitConverter.LayoutUnitsToPoint(layoutUnits);
			return result;
		}

		/// <summary>Scales the presentation symbols of an object (or of several).</summary>
		public void ScaleSymbols(int objectKey, float factor)
		{
			if (_backendMapLayer.ActiveRenderer != null)
				_backendMapLayer.ActiveRenderer.SetParameter("SCALE_SYMBOL", objectKey, factor);
		}

		/// <summary>Scales the presentation pens of an object (or of several).</summary>
		public void ScalePens(int objectKey, float factor)
		{
			if (_backendMapLayer.ActiveRenderer != null)
				_backendMapLayer.ActiveRenderer.SetParameter("SCALE_PEN", objectKey, factor);
		}
		#endregion

		#region labels
		/// <summary>Gets or sets the columns whose values form the labels.</summary>
		public string[] LabelColumns
		{
			get
			{
				int[] ids = (int[])Labels.GetParameter("COLUMNS");
				return ids == null ? new string[0] : Array.ConvertAll(ids, id => ApiTools.ToApiColumnKey(id));
			}
			set
			{
				int[] ids = value == null ? new int[0] : Array.ConvertAll(value, k => ApiTools.ToBackendColumnKey(k));
				Labels.SetParameter("COLUMNS", ids);
			}
		}

		/// <summary>Gets or sets whether labels are drawn over the map, not in it.</summary>
		public bool ShowLabelsOnTop
		{
			get { return _backendMapLayer.LabelsOnTop; }
			set { _backendMapLayer.LabelsOnTop = value; }
		}

		/// <summary>Gets or sets whether overlapping labels are left out.</summary>
		public bool LabelOverlappingControlActive
		{
			get { return (bool)Labels.GetParameter("OVERLAP_CONTROL"); }
			set { Labels.SetParameter("OVERLAP_CONTROL", value); }
		}

		/// <summary>Gets or sets the minimum distance between labels.</summary>
		public int MinimumLabelDistance
		{
			get { return (int)Labels.GetParameter("MINIMUM_DISTANCE"); }
			set { Labels.SetParameter("MINIMUM_DISTANCE", value); }
		}

		/// <summary>Shows or hides the label of an object (or of several).</summary>
		public void SetLabelsVisible(int objectKey, bool visible)
		{
			SetLabelVisibility(objectKey, visible ? LabelVisibility.OverlapControl : LabelVisibility.Invisible);
		}

		/// <summary>Sets how the label of an object (or of several) is shown.</summary>
		public void SetLabelVisibility(int objectKey, LabelVisibility visibility)
		{
			Labels.SetParameter("VISIBILITY", objectKey, visibility);
		}

		/// <summary>Gets how the label of an object is shown.</summary>
		public LabelVisibility GetLabelVisibility(int objectKey)
		{
			return (LabelVisibility)Labels.GetParameter("VISIBILITY", objectKey);
		}

		/// <summary>True if the label of an object is drawn.</summary>
		public bool IsLabelVisible(int objectKey)
		{
			return GetLabelVisibility(objectKey) != LabelVisibility.Invisible;
		}

		/// <summary>Gets the font of the label of an object.</summary>
		public RgFont GetLabelFont(int objectKey)
		{
			return ToExternalSize(new RgFont((FontDescription)Labels.GetParameter("FONT", objectKey)));
		}

		/// <summary>Gets the fonts of the label lines of an object.</summary>
		public RgFont[] GetLabelFonts(int objectKey)
		{
			FontDescription[] fonts = (FontDescription[])Labels.GetParameter("FONTS", objectKey);
			return Array.ConvertAll(fonts, f => ToExternalSize(new RgFont(f)));
		}

		/// <summary>Gets the label font used last.</summary>
		public RgFont LastUsedLabelFont
		{
			get { return ToExternalSize(new RgFont(((FontDescription[])Labels.GetParameter("LAST_FONT_USED"))[0])); }
		}

		/// <summary>Sets the parts of the label font of an object (or of several) that the flags name.</summary>
		public void SetLabelFont(int objectKey, RgFont font, FontUpdateType12 update)
		{
			Labels.SetParameter("FONT", objectKey, ToInternalSize(font).InternalFont, (FontDescription.UpdateFlags)(int)update);
		}

		/// <summary>Sets the label font of an object (or of several), all of it or its size, type or colour.</summary>
		public void SetLabelFont(int objectKey, RgFont font, AttributeUpdateType update)
		{
			Labels.SetParameter("FONT", objectKey, ToInternalSize(font).InternalFont, ToFontFlags(update));
		}

		/// <summary>Sets the fonts of the label lines of an object (or of several).</summary>
		public void SetLabelFonts(int objectKey, RgFont[] fonts, AttributeUpdateType update)
		{
			FontDescription[] internalFonts = Array.ConvertAll(fonts, f => ToInternalSize(f).InternalFont);
			FontDescription.UpdateFlags[] flags = new FontDescription.UpdateFlags[fonts.Length];
			for (int i = 0; i < flags.Length; i++)
				flags[i] = ToFontFlags(update);
			Labels.SetParameter("FONTS", objectKey, internalFonts, flags);
		}

		static FontDescription.UpdateFlags ToFontFlags(AttributeUpdateType update)
		{
			switch (update)
			{
				case AttributeUpdateType.OnlySize: return FontDescription.UpdateFlags.Size;
				case AttributeUpdateType.OnlyType: return FontDescription.UpdateFlags.FontFace;
				case AttributeUpdateType.OnlyColor: return FontDescription.UpdateFlags.Color;
				default: return FontDescription.UpdateFlags.All;
			}
		}

		/// <summary>Scales the label font of an object (or of several).</summary>
		public void ScaleLabelFont(int objectKey, float factor)
		{
			Labels.SetParameter("SCALE", objectKey, factor);
		}

		/// <summary>Gets the geo point the label of an object is anchored at.</summary>
		public Point GetLabelPoint(int objectKey)
		{
			return ((LabelPosition)Labels.GetParameter("POSITION", objectKey)).LabelAnchor;
		}

		/// <summary>Anchors the label of an object at a geo point.</summary>
		public void SetLabelPoint(int objectKey, Point geoPoint)
		{
			Labels.SetParameter("ANCHOR", objectKey, geoPoint);
		}

		/// <summary>Moves the label of an object to a layout point (an aligned label becomes free, drawn there).</summary>
		public void SetLabelLayoutPoint(int objectKey, Point layoutPoint)
		{
			LabelPosition position = (LabelPosition)Labels.GetParameter("POSITION_LAYOUT", objectKey);
			position.LabelAnchor = layoutPoint;
			if (position.PositionType == LabelPositionType.Aligned)
				position.PositionType = LabelPositionType.Free;
			Labels.SetParameter("POSITION_LAYOUT", objectKey, position);
		}

		/// <summary>Gets the outline of the label of an object in layout coordinates.</summary>
		public Point[] GetLabelRect(int objectKey, LayoutDisplayContext ldc)
		{
			Point[] pixels = (Point[])Labels.GetParameter("BOUNDING_POLYGON", objectKey, ldc.InternalDisplayContext, _InternalMixin);
			return pixels == null ? null : ldc.ToLayout(pixels);
		}

		/// <summary>Gets how the label of an object is placed.</summary>
		public LabelDescription11 GetLabelDescription11(int objectKey)
		{
			LabelPosition position = (LabelPosition)Labels.GetParameter("POSITION", objectKey);
			PenDescription pen = (PenDescription)Labels.GetParameter("PEN", objectKey);
			return new LabelDescription11((ApiLabelPositionType)(int)position.PositionType, ToExternalSize(new RgPen(pen)),
				position.OuterAlignment, ApiTools.ToHorizontalAlignment(position.InnerAlignment), position.Angle);
		}

		/// <summary>Gets how the label of an object is placed (older form).</summary>
		public LabelDescription GetLabelDescription(int objectKey)
		{
			LabelDescription11 d = GetLabelDescription11(objectKey);
			LabelDescription result = new LabelDescription();
			result.DisplayAtLabelPoint = d.LabelPositionType != ApiLabelPositionType.Aligned;
			result.DrawConnectionLine = d.LabelPositionType == ApiLabelPositionType.FreeWithAnchor;
			result.ConnectionLinePen = d.ConnectionLinePen;
			result.OuterAlignment = d.OuterAlignment;
			result.InnerAlignment = d.InnerAlignment;
			result.Angle = d.Angle;
			return result;
		}

		/// <summary>Sets how the label of an object (or of several) is placed.</summary>
		public void SetLabelDescription(int objectKey, LabelDescription11 description)
		{
			LabelPosition position = new LabelPosition();
			position.PositionType = (LabelPositionType)(int)description.LabelPositionType;
			position.OuterAlignment = description.OuterAlignment;
			position.InnerAlignment = ApiTools.ToContentAlignment(description.InnerAlignment);
			position.Angle = description.Angle;
			Labels.SetParameter("POSITION", objectKey, position,
				LabelPosition.UpdateFlags.PositionType | LabelPosition.UpdateFlags.OuterAlignment | LabelPosition.UpdateFlags.InnerAlignment | LabelPosition.UpdateFlags.Angle);
			if (description.ConnectionLinePen != null)
				Labels.SetParameter("PEN", objectKey, ToInternalSize(description.ConnectionLinePen).InternalPen);
		}

		/// <summary>Sets how the label of an object (or of several) is placed (older form).</summary>
		public void SetLabelDescription(int objectKey, LabelDescription description)
		{
			ApiLabelPositionType type = !description.DisplayAtLabelPoint ? ApiLabelPositionType.Aligned
				: description.DrawConnectionLine ? ApiLabelPositionType.FreeWithAnchor : ApiLabelPositionType.Free;
			SetLabelDescription(objectKey, new LabelDescription11(type, description.ConnectionLinePen, description.OuterAlignment, description.InnerAlignment, description.Angle));
		}

		/// <summary>Gets the label format shared by an object (or by several).</summary>
		public CombinedLabelFormat GetCommonLabelFormat(int objectKey)
		{
			return ApiTools.ToApi((SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat)Labels.GetParameter("COMBINED_FORMAT", objectKey), this);
		}

		/// <summary>Sets the label format of an object (or of several).</summary>
		public void SetCommonLabelFormat(int objectKey, CombinedLabelFormat format)
		{
			Labels.SetParameter("COMBINED_FORMAT", objectKey, ApiTools.ToInterfaces(format, this));
		}
		#endregion
	}
}
