/*
 * Draws one symbol at each object's anchor, picked by the value range of one numeric column that
 * the object's value falls in. _data is filled in one of three ways: from the binary record, from
 * XML, or through SetParameter("DATA"), which CreateCopy uses. Each path ends in
 * UpdateParentAttributes, which rebuilds the base class's _symbols list, one entry per range, with
 * the size stagger applied. BeginDraw caches the column so that GetSymbolIndex can map each object
 * to a range. SetParameter fires RendererDataChanged before and after it replaces _data, so
 * HandleDataChanged can move the column hooks from the old column to the new one. Reads and writes
 * run inside owner transactions, and writes save a memento first.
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
	/// Symbol renderer (type 6): draws one symbol at the anchor point of every object, on any
	/// layer type, chosen by the value range (category) of one numeric data column. The data is
	/// that of the category renderer; only its Symbols are used, entry i belonging to
	/// Categories[i]. Drawing, hit tests and symbol rectangles are in SymbolRendererBase.
	/// </summary>
	public class SymbolCategoryRenderer : SymbolRendererBase
	{
		/// <summary>
		/// Holds all settings. Symbols[i] and CategoryCaptions[i] belong to Categories[i].
		/// SetParameter and RestoreState replace the whole object, and Dispose sets it to null.
		/// </summary>
		private CategoryRendererData _data;
		/// <summary>
		/// The data column cached by BeginDraw, SetParameter and UpdateReferences. While it is
		/// null, GetSymbolIndex gives no object a symbol.
		/// </summary>
		private Column _column;

		public SymbolCategoryRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset)
		{
			// The layer resolves the data column by ID for drawing, event hooks and legend texts.
			_layer = owner.Layer;
			// legendSettings receives the three legend fonts stored in the binary header.
			LoadData(br, legendSettings);
		}

		public SymbolCategoryRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			LoadData(element);
			_writeBackInternalOffset = 1;
		}

		/// <summary>
		/// XML loading: one "category" element per range with its bounds, its caption and its
		/// symbol; a range without a symbol element gets a default one.
		/// </summary>
		private void LoadData(XmlElement element)
		{
			_data = new CategoryRendererData();

			// A missing columnId gives -1, and a missing boundType gives GreaterEqAndLessThan.
			_data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
			_data.BoundInclusionMode = XmlTools.ParseEnumAttribute<BoundInclusionMode>(element, "boundType", BoundInclusionMode.GreaterEqAndLessThan);
			_data.DrawObjects = _drawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
			_data.DrawTransparent = _drawTransparent = XmlTools.ParseBooleanAttribute(element, "drawTransparent", true);

			// Only the XML form carries the size stagger; LoadData(BinaryReader) leaves
			// SizeStagger as CategoryRendererData sets it.
			_data.SizeStagger.Type = XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
			_data.SizeStagger.FirstSize = XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0f);
			_data.SizeStagger.LastSize = XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0f);

			// Each category element adds exactly one entry to each of these three lists, so index
			// i in all three describes the same range.
			List<CategoryRange> categories = new List<CategoryRange>();
			List<string> captions = new List<string>();
			List<SymbolDescription> symbols = new List<SymbolDescription>();

			foreach (XmlElement e1 in element.SelectNodes("category"))
			{
				CategoryRange range = new CategoryRange();
				// Missing bounds read as 0.
				range.LowerBound = XmlTools.ParseDecimalAttribute(e1, "lower", 0);
				range.UpperBound = XmlTools.ParseDecimalAttribute(e1, "upper", 0);
				// Every range takes the renderer-wide inclusion mode; no per-range mode is stored.
				range.InclusionMode = _data.BoundInclusionMode;
				categories.Add(range);
				captions.Add(XmlTools.GetStringAttribute(e1, "caption", ""));
				XmlElement sy = (XmlElement)e1.SelectSingleNode("symbol");
				// A default symbol keeps Symbols as long as Categories, which
				// UpdateParentAttributes indexes by range number.
				symbols.Add(sy != null ? XmlTools.ParseSymbolElement(sy) : SymbolDescription.CreateDefault());
			}

			_data.Categories = categories.ToArray();
			_data.CategoryCaptions = captions.ToArray();
			_data.Symbols = symbols.ToArray();

			// Runs before the legend is parsed, because it needs only the ranges, the symbols and
			// the stagger.
			UpdateParentAttributes();

			// Without a legend element, the legend fields keep the defaults of
			// CategoryRendererData.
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
		/// Reads what SaveTo and SaveData write: the draw-objects flag, the category header, the
		/// legend texts, then per range its bounds, its caption and its symbol record. A null
		/// reader gives empty data (CreateCopy fills it through SetParameter).
		/// </summary>
		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			// With a null reader the renderer stays in this empty state until SetParameter("DATA")
			// replaces _data.
			_data = new CategoryRendererData();
			_symbols.Clear();
			if (br == null)
			{
				return;
			}

			// The draw-objects flag comes first because it is the base part of the record;
			// GetDataSize counts it in base.GetDataSize.
			_drawObjects = br.ReadBoolean();
			// The binary format has no transparency field.
			_drawTransparent = true;
			_data.DrawObjects = _drawObjects;
			_data.DrawTransparent = _drawTransparent;

			// A fixed-size header holds the column ID, the bound mode, the legend flags, the
			// fonts, the two text lengths and the range count.
			RGX_CategoryRenderer rgx = RGX_CategoryRenderer.ReadFrom(br);
			_data.ColumnID = rgx.ColumnID;
			// Cleared here; BeginDraw or UpdateReferences resolves the column by ID later.
			_column = null;
			_data.BoundInclusionMode = (BoundInclusionMode)rgx.BoundInclusionMode;
			_data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically != 0;
			_data.ShowLegendObjectCounts = rgx.ShowLegendObjectCounts != 0;
			_data.LegendColumns = rgx.LegendColumns;

			// The fonts go to the caller's legend settings and are not kept in _data. SaveData
			// writes default fonts in their place.
			if (legendSettings != null)
			{
				legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
				legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
				// The item font serves both as the third heading font and as the normal font.
				legendSettings.Heading3Font = legendSettings.NormalFont = rgx.LegendItemFont.ToFontDescription();
			}

			// The title bytes and then the subtitle bytes follow the header, with their lengths
			// taken from it.
			_data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.TitleLength));
			_data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(rgx.SubtitleLength));

			_data.Categories = new CategoryRange[rgx.CategoryCount];
			_data.CategoryCaptions = new string[rgx.CategoryCount];
			_data.Symbols = new SymbolDescription[rgx.CategoryCount];
			for (int i = 0; i < rgx.CategoryCount; i++)
			{
				RGX_CategoryRange cr = RGX_CategoryRange.ReadFrom(br);
				_data.Categories[i].LowerBound = cr.LowerBound;
				_data.Categories[i].UpperBound = cr.UpperBound;
				_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
				// Each caption is an Int32 byte count followed by that many UTF-8 bytes, as
				// SaveData writes it.
				_data.CategoryCaptions[i] = Encoding.UTF8.GetString(br.ReadBytes(br.ReadInt32()));
				_data.Symbols[i] = RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription();
			}

			// No size stagger is read from the binary record, so this only copies the stored
			// symbols into _symbols.
			UpdateParentAttributes();
		}

		/// <summary>
		/// Rebuilds _symbols from _data.Symbols and applies the size stagger: Constant gives all
		/// symbols the first size, Staggered spreads the sizes evenly from the first to the last.
		/// </summary>
		private void UpdateParentAttributes()
		{
			// _symbols is cleared so that it ends with exactly one entry per range, in range
			// order.
			_symbols.Clear();
			// Symbols[i] is read for every range, so Symbols must be at least as long as
			// Categories; SetParameter pads it to that length.
			for (int i = 0; i < _data.Categories.Length; i++)
			{
				SymbolDescription sym = _data.Symbols[i];
				switch (_data.SizeStagger.Type)
				{
					case SizeStaggerType.Constant:
						sym.Size = _data.SizeStagger.FirstSize;
						break;
					case SizeStaggerType.Staggered:
						// Example: FirstSize 4, LastSize 10 and 4 ranges give sizes 4, 6, 8 and
						// 10. With one range the divisor Length - 1 would be 0, so the first size
						// is used instead. With type None the stored size is kept.
						if (_data.SizeStagger.FirstSize == _data.SizeStagger.LastSize || _data.Categories.Length == 1)
							sym.Size = _data.SizeStagger.FirstSize;
						else
							sym.Size = _data.SizeStagger.FirstSize + (float)i / (_data.Categories.Length - 1) *
								(_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
						break;
				}
				_symbols.Add(sym);
			}
		}

		protected override void UpdateChildAttributes()
		{
			// Copies symbols edited through the base list back into _data, stopping at the shorter
			// of the two. Any staggered sizes are copied back with them.
			for (int i = 0; i < _data.Categories.Length && i < _symbols.Count; i++)
				_data.Symbols[i] = _symbols[i];
		}

		protected override bool UsesColumn(int columnID)
		{
			return _data.ColumnID == columnID;
		}

		public override void InitDependencies()
		{
			base.InitDependencies();
			// Without a layer no hooks are set up, because every hook target comes from the layer.
			if (_layer != null)
				RegisterEvents();
		}

		/// <summary>
		/// Changes to geometry, objects, visibility, anchors or the column's data lead to a redraw.
		/// The renderer's own RendererDataChanged moves the column hooks. Name changes of the layer
		/// and of the column go to HandlePotentialLegendUpdate.
		/// </summary>
		private void RegisterEvents()
		{
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.AnchorsChanged);
			EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(HandleDataChanged, this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
			EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// The pre-event unhooks the old data column, the post-event hooks the new one.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// SetParameter fires the pre-event before it replaces _data and the post-event after,
			// so this lookup finds the old column first and the new column second.
			Column column = _layer.GetColumnByID(_data.ColumnID) as Column;
			if (!postEvent)
			{
				EventHub.Deregister(HandleEvents, column, EventHub.EventType.DataChanged);
				EventHub.Deregister(HandlePotentialLegendUpdate, column, EventHub.EventType.NameChanged);
			}
			else
			{
				EventHub.Register(HandleEvents, column, EventHub.EventType.DataChanged);
				EventHub.Register(HandlePotentialLegendUpdate, column, EventHub.EventType.NameChanged);
			}
			// A data change is also a redraw trigger, so the shared gate below runs next.
			HandleEvents(ta, sender, type, postEvent, null);
		}

		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// No redraw happens when the map layer is gone, deleted, hidden at the current map
			// scale, or using another renderer.
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
				return;
			if (type == EventHub.EventType.SymbolRedrawn)
				return;
			RedrawOnEvent(ta, postEvent, args);
		}

		public override void Destroy()
		{
			Dispose();
		}

		public override void Dispose()
		{
			// Removes every hook this renderer holds, including those added by HandleDataChanged.
			// After this _data is null; the public accessors check _disposed before they touch it.
			EventHub.DeregisterAllForListener(this);
			_data = null;
			base.Dispose();
		}

		protected override void BeginDraw()
		{
			// Resolved once per drawing pass, so GetSymbolIndex does not look the column up for
			// each object.
			_column = (Column)_layer.GetColumnByID(_data.ColumnID);
		}

		/// <summary>
		/// The category of the object's value; -1 (no symbol) for a null value or a value in no
		/// range.
		/// </summary>
		protected override int GetSymbolIndex(int objectIndex)
		{
			// Without a column no object gets a symbol.
			if (_column == null)
				return -1;
			if (_column.IsNullable_Impl && _column.IsNull_Impl(objectIndex))
				return -1;
			// The result is the range index, which is also the position of the symbol in _symbols.
			return Column.GetCategoryIndex(_column.GetValueAsDecimal(objectIndex), _data.Categories);
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			// The copy starts empty from a null reader. SetParameter then deep-clones the data,
			// pads it and fires the change events inside its own transaction.
			SymbolCategoryRenderer copy = new SymbolCategoryRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>
		/// DATA (a deep copy), RECTANGLE (object ID and map item: the symbol's layout rectangle),
		/// KEYAT (layout point and map mixin: the key of the object whose symbol is there) and
		/// LEGEND_DEFAULT_TEXTS (fills the given data).
		/// </summary>
		public override object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// On every path CommitTransaction runs in finally; an exception first triggers
			// RollbackTransaction and is then rethrown.
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				switch (paramKey)
				{
					case "DATA":
						// A deep clone, so changes the caller makes do not reach this renderer.
						return _data.DeepClone();
					case "RECTANGLE":
						{
							_layer.ReadLock(ta);
							// keys[0] is the object ID, which is mapped to the unsorted object
							// index. A null map item falls back to this renderer's map layer.
							IMapItem skinItem = (IMapItem)keys[1];
							if (skinItem == null) skinItem = _mapLayer;
							return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex((int)keys[0]), skinItem);
						}
					case "KEYAT":
						{
							_layer.ReadLock(ta);
							IMapMixin context = (IMapMixin)keys[1];
							// A null context falls back to this renderer's map layer.
							return GetKeyAt((Point)keys[0], context != null ? (IMapItem)context : _mapLayer);
						}
					case "LEGEND_DEFAULT_TEXTS":
						{
							_layer.ReadLock(ta);
							CategoryRendererData data = (CategoryRendererData)keys[0];
							// A caption array of the wrong length is replaced by a new array of
							// null entries, one per range.
							if (data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
								data.CategoryCaptions = new string[data.Categories.Length];
							// The passed object is filled in place and returned. The title and
							// subtitle come from its own column ID, not from _data.
							MapLegendElement.UpdateLegendAutoText(data.Categories, data.CategoryCaptions,
								(Column)_layer.GetColumnByID(data.ColumnID), _layer, out data.LegendTitle, out data.LegendSubtitle);
							return data;
						}
				}
				// Unknown keys give null.
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// Only "DATA" changes state: every range takes the renderer's bound inclusion mode, and
		/// the captions and symbols are padded with defaults, or cut, to one per range.
		/// </summary>
		public override void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				// The pre-event fires for every key, not only for DATA, and before any change, so
				// the hooks are still moved off the old column.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
						{
							// The memento is taken before _data is replaced, so it holds the old
							// data.
							ta.SaveObjectMemento(this);
							// The data is cloned, so the caller's object is never shared.
							_data = ((CategoryRendererData)parameters[0]).DeepClone();
							int count = _data.Categories.Length;
							for (int i = 0; i < count; i++)
								_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
							// Example: with 3 ranges and 1 caption, the caption is copied and two
							// empty strings are added. With 3 ranges and 5 captions, the first 3
							// are kept and the fill loop does not run.
							if (_data.CategoryCaptions.Length != count)
							{
								string[] captions = new string[count];
								Array.Copy(_data.CategoryCaptions, captions, Math.Min(count, _data.CategoryCaptions.Length));
								for (int i = _data.CategoryCaptions.Length; i < count; i++)
									captions[i] = "";
								_data.CategoryCaptions = captions;
							}
							// Symbols are fitted the same way, with default symbols filling the
							// gap.
							if (_data.Symbols.Length != count)
							{
								SymbolDescription[] symbols = new SymbolDescription[count];
								Array.Copy(_data.Symbols, symbols, Math.Min(count, _data.Symbols.Length));
								for (int i = _data.Symbols.Length; i < count; i++)
									symbols[i] = SymbolDescription.CreateDefault();
								_data.Symbols = symbols;
							}
							// Fixation is adjusted only when the owner is a Layout.
							if (_owner is Layout) // adjust fixation mode of symbols
							{
								for (int i = 0; i < count; i++)
									_mapLayer.AdjustFixation(ref _data.Symbols[i]);
							}
							_drawObjects = _data.DrawObjects;
							_drawTransparent = _data.DrawTransparent;
							// The column is refreshed before the legend text is built, which reads
							// it.
							_column = (Column)_layer.GetColumnByID(_data.ColumnID);
							// _symbols is rebuilt before the post-event, so the redraw it triggers
							// sees the new symbols.
							UpdateParentAttributes();
							// With automatic legend text, the title and subtitle are rebuilt from
							// the new column.
							if (_data.AdjustLegendAutomatically)
								MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions,
									_column, _layer, out _data.LegendTitle, out _data.LegendSubtitle);
						}
						break;
				}
				// The post-event reaches HandleDataChanged, which hooks the new column and starts
				// the redraw.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.SymbolCategoryRenderer; }
		}

		private string Caption(int i)
		{
			// Gives "" for an index past the captions or for a null entry, so saving, XML and the
			// legend never see null.
			return i < _data.CategoryCaptions.Length && _data.CategoryCaptions[i] != null ? _data.CategoryCaptions[i] : "";
		}

		/// <summary>
		/// Must equal the bytes SaveTo writes: the draw-objects flag (base), the header, both
		/// legend texts, and per range its bounds, its caption with a length prefix and its symbol
		/// record.
		/// </summary>
		public unsafe override int GetDataSize(object exportHints)
		{
			// sizeof of the header structs needs the unsafe context. Example: title "AB" with no
			// subtitle and one range captioned "x" gives base + header + 2 + 0 + (range + 4 + 1 +
			// symbol).
			int size = base.GetDataSize(exportHints) + sizeof(RGX_CategoryRenderer);
			size += Encoding.UTF8.GetByteCount(_data.LegendTitle);
			size += Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
			for (int i = 0; i < _data.Categories.Length; i++)
				size += sizeof(RGX_CategoryRange) + 4 + Encoding.UTF8.GetByteCount(Caption(i)) + sizeof(RGX_SymbolDescription);
			return size;
		}

		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			// Writes everything after the draw-objects flag, in the order LoadData(BinaryReader)
			// reads it.
			RGX_CategoryRenderer rgx = new RGX_CategoryRenderer();
			rgx.ColumnID = _data.ColumnID;
			rgx.CategoryCount = _data.Categories.Length;
			rgx.BoundInclusionMode = (byte)_data.BoundInclusionMode;
			rgx.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
			rgx.ShowLegendObjectCounts = (byte)(_data.ShowLegendObjectCounts ? 1 : 0);
			// LegendColumns is stored in a byte, so counts above 255 are saved as 255.
			rgx.LegendColumns = (byte)(_data.LegendColumns > 255 ? 255 : _data.LegendColumns);
			// Default fonts are written because the loaded fonts went to the legend settings and
			// are not kept here.
			rgx.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());

			// The byte lengths are stored in the header, and the bytes follow right after it.
			byte[] title = Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[] subtitle = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
			rgx.TitleLength = title.Length;
			rgx.SubtitleLength = subtitle.Length;
			rgx.WriteTo(bw);
			bw.Write(title);
			bw.Write(subtitle);

			for (int i = 0; i < _data.Categories.Length; i++)
			{
				RGX_CategoryRange cr = new RGX_CategoryRange();
				cr.LowerBound = _data.Categories[i].LowerBound;
				cr.UpperBound = _data.Categories[i].UpperBound;
				cr.WriteTo(bw);

				// Caption(i) turns a missing or null caption into "", which is stored as length 0.
				byte[] caption = Encoding.UTF8.GetBytes(Caption(i));
				bw.Write(caption.Length);
				bw.Write(caption);

				// The symbol record is built with the project.
				new RGX_SymbolDescription(_data.Symbols[i], _owner.Project).WriteTo(bw);
			}
		}

		public override void TestRealloc(Dictionary<string, long> updates) { }

		#region Memento
		/// <summary>
		/// Holds a deep clone of the data. MemorySize grows with the number of ranges and symbols
		/// on top of fixed amounts.
		/// </summary>
		private class Memento : IMemento
		{
			public int MemorySize
			{
				get
				{
					int size = 324; // struct sizeof
					if (Data.Categories != null)
						size += Data.Categories.Length * 96;
					if (Data.Symbols != null)
						size += Data.Symbols.Length * 176;
					size += 256; // Strings
					return size;
				}
			}

			public CategoryRendererData Data;
		}

		public override IMemento CreateMemento()
		{
			Memento memento = new Memento();
			memento.Data = _data.DeepClone();
			return memento;
		}

		public override void RestoreState(IMemento memento)
		{
			// The stored object is used as it is, without a clone. The flags and _symbols are
			// derived from it again.
			_data = ((Memento)memento).Data;
			_drawObjects = _data.DrawObjects;
			_drawTransparent = _data.DrawTransparent;
			UpdateParentAttributes();
		}
		#endregion

		#region Legend
		public override bool LegendUpdate()
		{
			// Acts only with automatic legend text, inside the current backend transaction, with
			// the legend events around the change. It returns true in either case.
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions,
					(Column)_layer.GetColumnByID(_data.ColumnID), _layer, out _data.LegendTitle, out _data.LegendSubtitle);
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
			}
			return true;
		}

		public override bool AdjustLegendAutomatically
		{
			get { return ReadLegend(() => _data.AdjustLegendAutomatically); }
			set
			{
				// Turning automatic text on rebuilds the texts at once; turning it off leaves the
				// current texts as they are.
				WriteLegend("TA_SetLegendAdjustAutomatically", value != _data.AdjustLegendAutomatically, delegate
				{
					_data.AdjustLegendAutomatically = value;
					if (value)
						MapLegendElement.UpdateLegendAutoText(_data.Categories, _data.CategoryCaptions,
							(Column)_layer.GetColumnByID(_data.ColumnID), _layer, out _data.LegendTitle, out _data.LegendSubtitle);
				});
			}
		}

		public override bool ShowLegendObjectCount
		{
			get { return ReadLegend(() => _data.ShowLegendObjectCounts); }
			set { WriteLegend("TA_SetLegendShowObjectCount", value != _data.ShowLegendObjectCounts, delegate { _data.ShowLegendObjectCounts = value; }); }
		}

		/// <summary>
		/// Setting a title or subtitle by hand turns off automatic legend text.
		/// </summary>
		public override string LegendTitle
		{
			get { return ReadLegend(() => _data.LegendTitle); }
			set
			{
				// null is stored as "", and setting the same text again changes nothing.
				string text = value ?? "";
				WriteLegend("TA_SetLegendTitle", !text.Equals(_data.LegendTitle), delegate { _data.AdjustLegendAutomatically = false; _data.LegendTitle = text; });
			}
		}

		public override string LegendSubtitle
		{
			get { return ReadLegend(() => _data.LegendSubtitle); }
			set
			{
				string text = value ?? "";
				WriteLegend("TA_SetLegendSubtitle", !text.Equals(_data.LegendSubtitle), delegate { _data.AdjustLegendAutomatically = false; _data.LegendSubtitle = text; });
			}
		}

		public override int LegendColumns
		{
			get { return ReadLegend(() => _data.LegendColumns); }
			set
			{
				// At least one legend column is kept.
				int columns = Math.Max(1, value);
				// Example: a value of 0 or -3 is stored as 1.
				WriteLegend("TA_SetLegendColumns", columns != _data.LegendColumns, delegate { _data.LegendColumns = columns; });
			}
		}

		/// <summary>
		/// Wraps a read of _data in a read-locked transaction, following the pattern of
		/// GetParameter.
		/// </summary>
		private T ReadLegend<T>(Func<T> read)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				return read();
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// Runs change inside a write transaction, with the memento saved first and the legend
		/// events around it, when changed is true.
		/// </summary>
		private void WriteLegend(string transactionName, bool changed, Action change)
		{
			// The transaction is opened and committed even when nothing changed; only then are the
			// events, the memento and the change skipped.
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(transactionName);
			try
			{
				_owner.WriteLock(ta);
				if (changed)
				{
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
					ta.SaveObjectMemento(this);
					change();
					EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
				}
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// Field -2 edits the legend title and -1 the subtitle; other fields cannot be edited.
		/// </summary>
		private MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field)
		{
			switch (field)
			{
				// Goes through the property, so an edit in the legend also turns off automatic
				// text.
				case -2: return delegate(string newText) { LegendTitle = newText; };
				case -1: return delegate(string newText) { LegendSubtitle = newText; };
			}
			return null;
		}

		/// <summary>
		/// Title and subtitle (when not empty), then a table with one row per range: the symbol,
		/// the range caption and, optionally, the object count.
		/// </summary>
		public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock groupBlock = new GroupLegendBlock();

			// Empty titles add no block. Only the title and subtitle blocks get an edit callback.
			if (!string.IsNullOrEmpty(_data.LegendTitle))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.CategoryTitle, StringAlignment.Near, CreateLegendTextCallback(-2)));
			if (!string.IsNullOrEmpty(_data.LegendSubtitle))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.CategorySubtitle, StringAlignment.Near, CreateLegendTextCallback(-1)));

			int[] objectCounts = null;
			Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
			// Counts are made only when they are switched on and the column exists. CountPartition
			// fills one count per range for this map layer.
			if (_data.ShowLegendObjectCounts && column != null)
			{
				objectCounts = new int[_data.Categories.Length];
				column.CountPartition(_data.Categories, objectCounts, _mapLayer);
			}

			// The table has two columns (symbol and caption), or three with counts, laid out in
			// LegendColumns columns.
			TableLegendBlock tableBlock = new TableLegendBlock(_data.Categories.Length, objectCounts == null ? 2 : 3, _data.LegendColumns);
			groupBlock.AddChild(tableBlock);

			for (int i = 0; i < _data.Categories.Length; i++)
			{
				// _symbols[i] carries the staggered size, and it relies on _symbols having one
				// entry per range.
				tableBlock.SetChild(i, 0, new SymbolLegendBlock(_symbols[i], _owner.Project, true));
				// The captions separate their parts by '#'; a legend row shows them one space apart.
				string caption = string.Join(" ", Caption(i).Replace("\n", " ").Split('#').Select(part => part.Trim()).Where(part => part.Length > 0));
				// Example: "0 - 10#\nhigh" becomes "0 - 10# high", splits into "0 - 10" and "
				// high", and ends as "0 - 10 high"; "a##b" gives "a b".
				tableBlock.SetChild(i, 1, new TextLegendBlock(caption, LegendTextStyle.ItemText, StringAlignment.Near, null));
				if (objectCounts != null)
					tableBlock.SetChild(i, 2, new TextLegendBlock("(" + objectCounts[i] + ")", LegendTextStyle.ItemText, StringAlignment.Far, null));
			}

			return groupBlock;
		}
		#endregion

		/// <summary>
		/// Rewrites bound symbol keys through keyRewriteTable after import.
		/// </summary>
		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			// Every bound symbol's key must be in keyRewriteTable; the Dictionary indexer throws
			// KeyNotFoundException for a missing one.
			for (int i = 0; i < _data.Symbols.Length; i++)
			{
				if (_data.Symbols[i].IsBound) // heed renumbering
					_data.Symbols[i].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
						keyRewriteTable[Tools.GetIntKey(_data.Symbols[i].SymbolKey)]);
			}
			// _symbols is rebuilt so that drawing uses the rewritten keys.
			UpdateParentAttributes();
		}

		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			// The XML element and the path queue are not used.
			FinishImport(source, keyRewriteTable);
		}

		public override void UpdateReferences()
		{
			// The column is found again by its stored ID.
			_column = (Column)_layer.GetColumnByID(_data.ColumnID);
		}

		/// <summary>
		/// The XML form LoadData(XmlElement) reads.
		/// </summary>
		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;

			XmlElement e = xmlDoc.CreateElement("symbolCategoryRenderer");
			e.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));
			e.SetAttribute("boundType", _data.BoundInclusionMode.ToString());
			e.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
			e.SetAttribute("drawTransparent", XmlTools.Format(_data.DrawTransparent));
			// The stagger attributes are left out for None; loading then falls back to None with
			// sizes 0.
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
				// The symbol is passed by ref, so the call can change the stored symbol.
				// UpdateParentAttributes below carries any such change into _symbols.
				e1.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Symbols[i], (Project)_owner.Project));
			}
			UpdateParentAttributes();

			XmlElement c = xmlDoc.CreateElement("legend");
			e.AppendChild(c);
			c.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			c.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
			c.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			// null texts are written as "".
			c.SetAttribute("title", _data.LegendTitle ?? "");
			c.SetAttribute("subtitle", _data.LegendSubtitle ?? "");
			return e;
		}
	}
}
