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
	/// ABC renderer (type 12): an ABC analysis of one numeric data column. The objects are
	/// ordered by their value, largest first, and every object gets the share in percent that all
	/// larger objects together have of the column's total (as Layer.ClassifyABC takes it, the
	/// largest object 0, none 100); the ranges (A, B, C, ...) are
	/// ranges of that cumulative share. With a group-by column (GroupByColumnID not -1) the
	/// analysis runs within each group of objects with the same group value. Every range has its
	/// own brush (area layers), pen (line layers) or symbol (point layers), entry i belonging to
	/// Categories[i]. Built like the category renderer, with the share in place of a column
	/// value.
	/// </summary>
	public class AbcRenderer : RendererBase
	{
		private AbcRendererData _data;
		private IndividualRenderer _penRenderer;

		/// <summary>
		/// The cumulative share of every physical object in percent; decimal.MaxValue marks an
		/// object without a value. Null until BeginDraw computes it, before drawing or when an
		/// object's range is asked for (as the label pass does before the drawing).
		/// </summary>
		private decimal[] _shares;

		public AbcRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset)
		{
			_layer = owner.Layer;
			LoadData(br, legendSettings);
		}

		public AbcRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			LoadData(element);
			_writeBackInternalOffset = 1;
		}

		private void LoadData(XmlElement element)
		{
			_data = new AbcRendererData();
			_data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
			_data.GroupByColumnID = XmlTools.ParseIntAttribute(element, "groupColumnId", -1);
			_data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundType", BoundInclusionMode.GreaterEqAndLessThan);
			_data.UseIndividualLineWidths = XmlTools.ParseBooleanAttribute(element, "indivLineWidths", false);
			_data.SizeStagger.Type = XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
			_data.SizeStagger.FirstSize = XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0f);
			_data.SizeStagger.LastSize = XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0f);

			List<CategoryRange> categories = new List<CategoryRange>();
			List<string> captions = new List<string>();
			List<BrushDescription> brushes = new List<BrushDescription>();
			List<PenDescription> pens = new List<PenDescription>();
			List<SymbolDescription> symbols = new List<SymbolDescription>();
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
			UpdateParentAttributes();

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
		/// Reads what SaveData writes: the header, the group-by column, the legend texts, then per range its bounds,
		/// its caption and its style record (by layer type). A null reader gives empty data.
		/// </summary>
		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			_data = new AbcRendererData();
			if (br == null)
				return;

			RGX_CategoryRenderer rgx = RGX_CategoryRenderer.ReadFrom(br);
			_data.ColumnID = rgx.ColumnID;
			_data.GroupByColumnID = br.ReadInt32();
			_data.BoundInclusionMode = (BoundInclusionMode)rgx.BoundInclusionMode;
			_data.UseIndividualLineWidths = rgx.UseIndividualLineWidths != 0;
			_data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically != 0;
			_data.ShowLegendObjectCounts = rgx.ShowLegendObjectCounts != 0;
			_data.LegendColumns = rgx.LegendColumns;
			if (legendSettings != null)
			{
				legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
				legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
				legendSettings.Heading3Font = legendSettings.NormalFont = rgx.LegendItemFont.ToFontDescription();
			}
			_data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.TitleLength));
			_data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.SubtitleLength));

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
				float size = _data.SizeStagger.FirstSize;
				if (_data.SizeStagger.Type == SizeStaggerType.Staggered && count > 1)
					size += (float)i / (count - 1) * (_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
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
			for (int i = 0; i < _data.Categories.Length && i < _symbols.Count; i++)
				_data.Symbols[i] = _symbols[i];
		}

		/// <summary>
		/// The cumulative share in percent of every physical object (see the class comment),
		/// decimal.MaxValue for a deleted object, a null value, a null group value or a group
		/// whose total is zero. A group column ID below 0 means no grouping.
		/// </summary>
		private decimal[] CalcShares(int columnID, int groupColumnID)
		{
			decimal[] result = new decimal[_layer.PhysicalObjectCount_Impl];
			for (int i = 0; i < result.Length; i++)
				result[i] = decimal.MaxValue;
			Column column = (Column)_layer.GetColumnByID(columnID);
			if (column == null)
				return result;
			Column groupColumn = groupColumnID < 0 ? null : (Column)_layer.GetColumnByID(groupColumnID);

			// group value -> object indices
			Dictionary<object, List<int>> groups = new Dictionary<object, List<int>>();
			object noGroup = new object();
			for (int i = 0; i < result.Length; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || (column.IsNullable_Impl && column.IsNull_Impl(i)))
					continue;
				object group = noGroup;
				if (groupColumn != null)
				{
					if (groupColumn.IsNullable_Impl && groupColumn.IsNull_Impl(i))
						continue;
					group = groupColumn[i];
				}
				List<int> list;
				if (!groups.TryGetValue(group, out list))
					groups[group] = list = new List<int>();
				list.Add(i);
			}

			foreach (List<int> members in groups.Values)
			{
				decimal total = 0;
				foreach (int i in members)
					total += column.GetValueAsDecimal(i);
				if (total == 0)
					continue;
				decimal sum = 0;
				foreach (int i in members.OrderByDescending(i => column.GetValueAsDecimal(i)))
				{
					result[i] = 100 * sum / total;
					sum += column.GetValueAsDecimal(i);
				}
			}
			return result;
		}

		public override void InitDependencies()
		{
			base.InitDependencies();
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
			EventHub.Register(new EventHub.Listener(this.HandleDataChanged), this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer.GetColumnByID(_data.GroupByColumnID) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// The pre-event unhooks the old data columns, the post-event hooks the new ones.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			foreach (int columnID in new int[] { _data.ColumnID, _data.GroupByColumnID })
			{
				Column column = _layer.GetColumnByID(columnID) as Column;
				if (!postEvent)
					EventHub.Deregister(new EventHub.Listener(this.HandleEvents), column, EventHub.EventType.DataChanged);
				else
					EventHub.Register(new EventHub.Listener(this.HandleEvents), column, EventHub.EventType.DataChanged);
			}
		}

		/// <summary>
		/// Any change of the objects or the data makes the shares be computed anew when next
		/// needed.
		/// </summary>
		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			_shares = null;
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
				return;
			if (type == EventHub.EventType.SymbolRedrawn)
				return;
			if (sender is IndividualRenderer)
				((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
			else
				this.RedrawOnEvent(ta, postEvent, args);
		}

		public override void Dispose()
		{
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
			if (_shares == null || _shares.Length != _layer.PhysicalObjectCount_Impl)
				_shares = CalcShares(_data.ColumnID, _data.GroupByColumnID);
		}

		private int GetCategoryIndex(int objectIndex)
		{
			BeginDraw();
			if (_shares == null || objectIndex >= _shares.Length)
				return -1;
			return Column.GetCategoryIndex(_shares[objectIndex], _data.Categories);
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
			foreach (ILayerRenderer renderer in _mapLayer.Renderers)
			{
				if (renderer is IndividualRenderer)
				{
					_penRenderer = (IndividualRenderer)renderer;
					return _penRenderer.InitPens(dm);
				}
			}
			_penRenderer = null;
			dm.InitPens(1);
			dm.SetupPen(0, PenDescription.CreateDefault());
			return 1;
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			AbcRenderer copy = new AbcRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>
		/// The visible objects' shares for the column and group-by column given as the first two
		/// keys, objects without a share left out.
		/// </summary>
		private decimal[] GetVisibleShares(object[] keys)
		{
			decimal[] shares = CalcShares((int)keys[0], (int)keys[1]);
			List<decimal> result = new List<decimal>();
			for (int i = 0; i < shares.Length; i++)
			{
				if (shares[i] != decimal.MaxValue && _mapLayer.IsObjectVisible_Impl(i))
					result.Add(shares[i]);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The visible objects' values of the column.
		/// </summary>
		private decimal[] GetVisibleValues(int columnID)
		{
			Column column = (Column)_layer.GetColumnByID(columnID);
			List<decimal> result = new List<decimal>();
			for (int i = 0; column != null && i < _layer.PhysicalObjectCount_Impl; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || (column.IsNullable_Impl && column.IsNull_Impl(i)) || !_mapLayer.IsObjectVisible_Impl(i))
					continue;
				result.Add(column.GetValueAsDecimal(i));
			}
			return result.ToArray();
		}

		/// <summary>
		/// DATA, RECTANGLE (object ID and map item), LEGEND_DEFAULT_TEXTS (fills the given data),
		/// PARTITION_COUNT (column, group-by column, ranges: the number of visible objects per
		/// range of the share) and HISTOGRAM (column, group-by column, number of bars: the
		/// column's values).
		/// </summary>
		public override object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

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
							IMapItem skinItem = (IMapItem)keys[1];
							if (skinItem == null) skinItem = _mapLayer;
							float scale = skinItem.Map.Scale;
							if (skinItem is MapMixin) scale /= skinItem.Map.BackgroundScaleFactor;
							return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex((int)keys[0]), skinItem, scale);
						}
					case "LEGEND_DEFAULT_TEXTS":
						{
							_layer.ReadLock(ta);
							AbcRendererData data = (AbcRendererData)keys[0];
							if (data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
								data.CategoryCaptions = new string[data.Categories.Length];
							FillLegendTexts(data);
							return data;
						}
					case "PARTITION_COUNT":
						{
							CategoryRange[] categories = (CategoryRange[])keys[2];
							int[] counts = new int[categories.Length];
							foreach (decimal d in GetVisibleShares(keys))
							{
								int index = Column.GetCategoryIndex(d, categories);
								if (index >= 0)
									counts[index]++;
							}
							return counts;
						}
					case "HISTOGRAM":
						return LocationDistanceRenderer.CreateHistogram(GetVisibleValues((int)keys[0]), (int)keys[2]);
				}
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// Only "DATA" changes state: every range takes the bound inclusion mode, the captions and
		/// style arrays are padded with defaults, or cut, to one per range, and the shares are
		/// computed anew at the next drawing.
		/// </summary>
		public override void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
						{
							ta.SaveObjectMemento(this);
							_data = ((AbcRendererData)parameters[0]).DeepClone();
							int count = _data.Categories.Length;
							for (int i = 0; i < count; i++)
								_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
							_data.CategoryCaptions = LocationDistanceRenderer.Resize(_data.CategoryCaptions, count, "");
							_data.Brushes = LocationDistanceRenderer.Resize(_data.Brushes, count, BrushDescription.CreateDefault());
							_data.Pens = LocationDistanceRenderer.Resize(_data.Pens, count, PenDescription.CreateDefault());
							_data.Symbols = LocationDistanceRenderer.Resize(_data.Symbols, count, SymbolDescription.CreateDefault());
							if (_owner is Layout) // adjust fixation mode of pens and symbols
							{
								for (int i = 0; i < count; i++)
								{
									_mapLayer.AdjustFixation(ref _data.Pens[i]);
									_mapLayer.AdjustFixation(ref _data.Symbols[i]);
								}
							}
							_shares = null;
							UpdateParentAttributes();
							if (_data.AdjustLegendAutomatically)
								FillLegendTexts(_data);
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
			get { return (ushort)BuiltinLayerRendererType.AbcRenderer; }
		}

		/// <summary>
		/// The automatic legend texts: the range bounds as captions, the column name as title
		/// and the layer name as subtitle.
		/// </summary>
		private void FillLegendTexts(AbcRendererData data)
		{
			if (data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
				data.CategoryCaptions = new string[data.Categories.Length];
			string title;
			MapLegendElement.UpdateLegendAutoText(data.Categories, data.CategoryCaptions, null, _layer, out title, out data.LegendSubtitle);
			IColumn column = _layer.GetColumnByID(data.ColumnID);
			data.LegendTitle = column == null ? "" : column.Name;
		}

		private string Caption(int i)
		{
			return i < _data.CategoryCaptions.Length && _data.CategoryCaptions[i] != null ? _data.CategoryCaptions[i] : "";
		}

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
			int size = sizeof(RGX_CategoryRenderer) + 4;
			size += Encoding.UTF8.GetByteCount(_data.LegendTitle) + Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			for (int i = 0; i < _data.Categories.Length; i++)
				size += sizeof(RGX_CategoryRange) + 4 + Encoding.UTF8.GetByteCount(Caption(i)) + StyleSize();
			return size;
		}

		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			RGX_CategoryRenderer rgx = new RGX_CategoryRenderer();
			rgx.ColumnID = _data.ColumnID;
			rgx.CategoryCount = _data.Categories.Length;
			rgx.BoundInclusionMode = (byte)_data.BoundInclusionMode;
			rgx.UseIndividualLineWidths = (byte)(_data.UseIndividualLineWidths ? 1 : 0);
			rgx.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
			rgx.ShowLegendObjectCounts = (byte)(_data.ShowLegendObjectCounts ? 1 : 0);
			rgx.LegendColumns = (byte)(_data.LegendColumns > 255 ? 255 : _data.LegendColumns);
			rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
			byte[] title = Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[] subtitle = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
			rgx.TitleLength = title.Length;
			rgx.SubtitleLength = subtitle.Length;
			rgx.WriteTo(bw);
			bw.Write(_data.GroupByColumnID);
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
				get { return 324 + 256 + Data.Categories.Length * (96 + 20 + 96 + 176); }
			}

			public AbcRendererData Data;
		}

		public override IMemento CreateMemento()
		{
			Memento memento = new Memento();
			memento.Data = _data.DeepClone();
			return memento;
		}

		public override void RestoreState(IMemento memento)
		{
			_data = ((Memento)memento).Data;
			_shares = null;
			UpdateParentAttributes();
		}

		public override bool LegendUpdate()
		{
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				FillLegendTexts(_data);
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
				for (int i = 0; i < _shares.Length; i++)
				{
					int index = GetCategoryIndex(i);
					if (index >= 0 && _mapLayer.IsObjectVisible_Impl(i))
						objectCounts[index]++;
				}
			}

			TableLegendBlock tableBlock = new TableLegendBlock(_data.Categories.Length, objectCounts == null ? 2 : 3, _data.LegendColumns);
			groupBlock.AddChild(tableBlock);
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				switch (_layer.Type)
				{
					case LayerType.Polygon: tableBlock.SetChild(i, 0, new BrushLegendBlock(_brushes[i])); break;
					case LayerType.Line: tableBlock.SetChild(i, 0, new PenLegendBlock(_pens[i])); break;
					default: tableBlock.SetChild(i, 0, new SymbolLegendBlock(_symbols[i], _owner.Project, true)); break;
				}
				// The captions separate their parts by '#'; a legend row shows them one space apart.
				string caption = string.Join(" ", Caption(i).Replace("\n", " ").Split('#').Select(part => part.Trim()).Where(part => part.Length > 0));
				tableBlock.SetChild(i, 1, new TextLegendBlock(caption, LegendTextStyle.ItemText, StringAlignment.Near, null));
				if (objectCounts != null)
					tableBlock.SetChild(i, 2, new TextLegendBlock("(" + objectCounts[i] + ")", LegendTextStyle.ItemText, StringAlignment.Far, null));
			}
			return groupBlock;
		}

		/// <summary>
		/// Rewrites bound symbol keys through keyRewriteTable.
		/// </summary>
		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			for (int i = 0; i < _data.Symbols.Length; i++)
			{
				if (_data.Symbols[i].IsBound) // heed renumbering
					_data.Symbols[i].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
						keyRewriteTable[Tools.GetIntKey(_data.Symbols[i].SymbolKey)]);
			}
			UpdateParentAttributes();
		}

		public override void UpdateReferences()
		{
			_shares = null;
		}

		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;

			XmlElement e = xmlDoc.CreateElement("abcRenderer");
			e.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));
			e.SetAttribute("groupColumnId", XmlTools.Format(_data.GroupByColumnID));
			e.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
			e.SetAttribute("indivLineWidths", XmlTools.Format(_data.UseIndividualLineWidths));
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
