/*
 * Maps every object of a layer to a brush, pen or symbol by finding the object's value in one
 * column within a list of category values. The settings live in a ValueBasedRendererData held in
 * _data. They are loaded from a binary stream, from XML or through SetParameter("DATA"), and
 * written back by SaveData and CreateXml. The working lists _brushes, _pens and _symbols are kept
 * aligned index by index with _data.Values. Before drawing, BeginDraw resolves the column, and
 * GetBrushIndex, GetPenIndex and GetSymbolIndex then look up each object through GetCategoryIndex.
 * For line and point layers, an individual renderer on the same map layer can be folded into a
 * combined index. Setters run inside owner transactions, save a memento for undo and fire
 * before/after events through EventHub. InitDependencies registers the listeners and Dispose
 * removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Globalization;
using System.Xml;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.Backend.Renderers
{
	public class ValueBasedRenderer : RendererBase
	{
		/// <summary>
		/// Set by InitPens to the first IndividualRenderer found on the map layer. GetPenIndex and
		/// the "Q_PEN" query use it to combine with or delegate to its pens. InitPens clears it for
		/// non-line layers when no such renderer exists.
		/// </summary>
		private IndividualRenderer _penRenderer;
		/// <summary>
		/// Set by InitSymbols only for point layers in UseIndividual stagger mode. GetSymbolIndex
		/// consults it only while the stagger type is UseIndividual.
		/// </summary>
		private IndividualRenderer _symbolRenderer;
		/// <summary>
		/// Resolved from _data.ColumnID by BeginDraw and UpdateReferences. It is null after a
		/// binary load until one of them runs, and meanwhile the index lookups return -1.
		/// </summary>
		private Column _column;

		private ValueBasedRendererData _data;
		/// <summary>
		/// Sorting string values in SetParameter and the binary search in GetCategoryIndex must use
		/// this same comparer, or lookups miss and fall back to the linear scan.
		/// </summary>
		private NaturalStringComparer _stringComparer = new NaturalStringComparer();

		/// <summary>
		/// The constructor that is called when the entity is read from the OBD
		/// </summary>
		public ValueBasedRenderer(Layer owner, BinaryReader br, long offset) :
			base(owner, null, br, offset)
		{
			// LoadData branches on _layer.Type, so the layer has to be stored before it is called.
			_layer = owner;
			this.LoadData(br, null);
		}
		
		/// <summary>
		/// The constructor that is called when an entity is created in this
		/// application session.
		/// </summary>
		public ValueBasedRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset)
		{
			_layer = owner.Layer;
			LoadData(br, legendSettings);
		}

		/// <summary>
		/// The constructor that is called if an entity is loaded from an XML file.
		/// </summary>
		public ValueBasedRenderer(Layer owner, XmlElement element) :
			base(owner, null)
		{
			LoadData(element);
			// CreateXml sets this same marker when it saves blocks.
			_writeBackInternalOffset = 1;
		}

		public ValueBasedRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			LoadData(element);
			_writeBackInternalOffset = 1;
		}

		private void LoadData(XmlElement element)
		{
			_data = new ValueBasedRendererData();

			// Each missing attribute falls back to a default: column -1, shared line widths, no
			// stagger and zero stagger sizes.
			_data.ColumnID = XmlTools.ParseIntAttribute(element, "columnId", -1);
			_data.UseIndividualLineWidths = XmlTools.ParseBooleanAttribute(element, "indivLineWidths", false);

			_data.SizeStagger.Type = XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
			_data.SizeStagger.FirstSize = XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0f);
			_data.SizeStagger.LastSize = XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0f);
			
			// Windows 8.1 compliance - happens in MapPortableControl
			if (_layer == null)
			{
				// Without a layer, the value list, styles and legend attributes are not read, so
				// _data keeps only the column, line-width and stagger settings.
				return;
			}			

			// Only the style list matching the layer type is created. It grows in step with
			// values, and the other two stay null in _data.
			List<object> values = new List<object>();
			List<BrushDescription> brushes = null;
			if (_layer.Type == Shared.LayerType.Area)
				brushes = new List<BrushDescription>();
			List<PenDescription> pens = null;
			if (_layer.Type == Shared.LayerType.Line)
				pens = new List<PenDescription>();
			List<SymbolDescription> symbols = null;
			if (_layer.Type == Shared.LayerType.Point)
				symbols = new List<SymbolDescription>();

			// CreateXml writes "colType" as String, Integer or Double only, so any other type name
			// lands in the string branch through the default case.
			ColumnType columnType = XmlTools.ParseEnumAttribute<ColumnType>(element, "colType", ColumnType.String);

			foreach (XmlElement e1 in element.SelectNodes("value"))
			{
				switch (columnType)
				{
					default:
					case ColumnType.String:
						values.Add(XmlTools.GetStringAttribute(e1, "value", ""));
						break;
					case ColumnType.Integer:
						values.Add(XmlTools.ParseIntAttribute(e1, "value", 0));
						break;
					case ColumnType.Double:
						values.Add(XmlTools.ParseDoubleAttribute(e1, "value", 0));
						break;
				}

				// A value without its style element still gets a default style, so the style list
				// keeps the same length as the value list.
				if (brushes != null)
				{
					XmlElement b = (XmlElement)e1.SelectSingleNode("brush");
					if (b != null)
					{
						brushes.Add(XmlTools.ParseBrushElement(b));
					}
					else
					{
						brushes.Add(BrushDescription.CreateDefault());
					}
				}

				if (pens != null)
				{
					XmlElement b = (XmlElement)e1.SelectSingleNode("pen");
					if (b != null)
					{
						pens.Add(XmlTools.ParsePenElement(b));
					}
					else
					{
						pens.Add(PenDescription.CreateDefault());
					}
				}

				if (symbols != null)
				{
					XmlElement b = (XmlElement)e1.SelectSingleNode("symbol");
					if (b != null)
					{
						symbols.Add(XmlTools.ParseSymbolElement(b));
					}
					else
					{
						symbols.Add(SymbolDescription.CreateDefault());
					}
				}
			}

			_data.Values = values.ToArray();
			if (brushes != null)
			{
				// _brushes takes the list itself, while _data.Brushes takes an array built from
				// it.
				_brushes = brushes;
				_data.Brushes = brushes.ToArray();
			}
			if (pens != null)
				_data.Pens = pens.ToArray();
			if (symbols != null)
				_data.Symbols = symbols.ToArray();

			// Must run after the style arrays are assigned, because it indexes _data.Symbols and
			// _data.Pens by value position to rebuild the working lists with stagger sizes.
			this.UpdateParentAttributes();

			// Without a legend element, the legend fields keep whatever a new
			// ValueBasedRendererData gives them.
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
		/// Starts from the base class requirement and raises it when legend object counts are
		/// shown. It also raises it when a size stagger is set, but only if keepLow is false.
		/// </summary>
		public override ushort GetMinimumVersion(bool keepLow)
		{
			ushort version = base.GetMinimumVersion(keepLow);

			if (_data.ShowLegendObjectCounts)
				version = Math.Max((ushort)3072, version);

			if (_data.SizeStagger.Type != SizeStaggerType.None && !keepLow)
				version = Math.Max(version, (ushort)3584);

			return version;
		}

		/// <summary>
		/// The stream layout is: a fixed header, then the title bytes, the subtitle bytes, and for
		/// each value its typed value followed by one style record for the layer type. SaveData
		/// writes the same order. A null reader, as CreateCopy passes, produces empty data instead.
		/// </summary>
		private void LoadData(BinaryReader br, LegendSettings legendSettings)
		{
			if (br != null)
			{
				RGX_ValueBasedRenderer rgx = RGX_ValueBasedRenderer.ReadFrom(br);

				// every stored value takes at least four bytes in the stream
				if (rgx.ValueCount < 0 || rgx.ValueCount > RemainingBytes(br) / 4)
					throw new InvalidDataException("Invalid value count in renderer data.");

				_data = new ValueBasedRendererData();
				_data.ColumnID = rgx.ColumnID;
				_column = null;
				_data.Values = new object[rgx.ValueCount];
				_data.UseIndividualLineWidths = (rgx.UseIndividualLineWidths==0 ? false : true);
				_data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically == 0 ? false : true;
				_data.Brushes = null;
				// The working lists are emptied here and refilled in the value loop below, so
				// nothing from earlier data survives.
				_brushes.Clear();
				_data.Pens = null;
				_pens.Clear();
				_data.Symbols = null;
				_symbols.Clear();

				// Only the constructor used within a session passes legend settings. The item font
				// fills both Heading3Font and NormalFont.
				if (legendSettings != null)
				{
					legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
					legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
					legendSettings.Heading3Font = legendSettings.NormalFont = rgx.LegendItemFont.ToFontDescription();
				}

				_data.LegendColumns = rgx.LegendColumns;
				// Title and subtitle bytes directly follow the header, in that order, with lengths
				// taken from the header.
				_data.LegendTitle = ReadUtf8String(br, rgx.TitleLength);
				_data.LegendSubtitle = ReadUtf8String(br, rgx.SubtitleLength);

				// IGR doesn't deserialize, but still needs the class (for StyleManager)
				
				if (_layer == null)
				{
					// The early return leaves Values holding ValueCount null slots and the style
					// arrays null, with the stream positioned after the subtitle.
					return;
				}

				// The column type is stored as a byte. For a type outside the cases below, no
				// value bytes are read and the slot stays null, but the style record is still
				// read.
				ColumnType columnType = (Shared.ColumnType)(rgx.ColumnType);
				for (int i = 0; i < rgx.ValueCount; i++)
				{
					switch (columnType)
					{
						case Shared.ColumnType.String:
							// Strings are stored with an Int32 byte-length prefix. ReadUtf8String
							// limits the read to what is left in the stream.
							int textlen = br.ReadInt32();
							_data.Values[i] = ReadUtf8String(br, textlen);
							break;
						case Shared.ColumnType.Integer:
							_data.Values[i] = br.ReadInt32();
							break;
						case Shared.ColumnType.LongInteger:
							_data.Values[i] = br.ReadInt64();
							break;
						case Shared.ColumnType.Double:
							_data.Values[i] = br.ReadDouble();
							break;
						case Shared.ColumnType.Decimal:
							_data.Values[i] = br.ReadDecimal();
							break;
						case Shared.ColumnType.DateTime:
							// Dates are stored as their Ticks value, which SaveData writes with
							// Convert.ToDateTime(...).Ticks.
							_data.Values[i] = new DateTime(br.ReadInt64());
							break;
					}

					// Exactly one style record follows each value for area, line and point layers.
					// Any other layer type reads none.
					switch (_layer.Type)
					{
						case Shared.LayerType.Area:
							_brushes.Add(RGX_BrushDescription.ReadFrom(br).ToBrushDescription());
							break;
						case Shared.LayerType.Line:
							_pens.Add(RGX_PenDescription.ReadFrom(br).ToPenDescription());
							break;
						case Shared.LayerType.Point:
							_symbols.Add(RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription());
							break;
					}
				}

				// Unlike the XML path, all three arrays are assigned here. The two that do not
				// match the layer type come out empty rather than null.
				_data.Brushes = _brushes.ToArray();
				_data.Pens = _pens.ToArray();
				_data.Symbols = _symbols.ToArray();				
			}
			else
			{
				// The reader-less path gives default data and empty working lists, which
				// SetParameter("DATA") is expected to fill, as CreateCopy does.
				_data = new ValueBasedRendererData();				

				_brushes.Clear();
				_pens.Clear();
				_symbols.Clear();
			}
		}

		/// <summary>
		/// For a seekable stream this is Length minus Position; for example, 100 − 60 gives 40,
		/// which caps the value count at 10. A non-seekable stream yields long.MaxValue, so the
		/// count check can never reject it.
		/// </summary>
		private static long RemainingBytes(BinaryReader br)
		{
			Stream s = br.BaseStream;
			return s.CanSeek ? s.Length - s.Position : long.MaxValue;
		}

		private static string ReadUtf8String(BinaryReader br, int length)
		{
			// Clamping means a length field larger than the rest of the stream reads only the
			// bytes that remain instead of asking ReadBytes for more.
			int count = (int)Math.Min((long)length, RemainingBytes(br));
			return Encoding.UTF8.GetString(br.ReadBytes(count));
		}

		/// <summary>
		/// Rebuilds _symbols for point layers or _pens for line layers from the _data arrays, one
		/// entry per value, overriding sizes according to the stagger type. Area layers are left
		/// untouched.
		/// </summary>
		private void UpdateParentAttributes()
		{
			if (_layer.Type == LayerType.Point)
			{
				_symbols.Clear();

				for (int i = 0; i < _data.Values.Length; i++)
				{
					SymbolDescription sym = _data.Symbols[i];
					switch (_data.SizeStagger.Type)
					{
						case SizeStaggerType.Constant:
							sym.Size = _data.SizeStagger.FirstSize;							
							break;
						case SizeStaggerType.Staggered:
							// For example, with five values, FirstSize 2 and LastSize 10, i=0
							// gives 2, i=2 gives 2 + 0.5·8 = 6 and i=4 gives 10. A single value
							// takes FirstSize, which keeps the formula from dividing by zero.
							if (_data.SizeStagger.FirstSize == _data.SizeStagger.LastSize || _data.Values.Length == 1)
							{
								sym.Size = _data.SizeStagger.FirstSize;
							}
							else
							{
								sym.Size = _data.SizeStagger.FirstSize + (float)i / (_data.Values.Length - 1) *
									(_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
							}
							break;
						// This covers None and UseIndividual, where each description keeps its own
						// size.
						default:
							// don't change any attributes
							break;
					}
					_symbols.Add(sym);
				}
			}

			if (_layer.Type == LayerType.Line)
			{
				_pens.Clear();

				for (int i = 0; i < _data.Values.Length; i++)
				{
					PenDescription pen = _data.Pens[i];
					switch (_data.SizeStagger.Type)
					{
						case SizeStaggerType.Constant:
							pen.Size = _data.SizeStagger.FirstSize;
							break;
						case SizeStaggerType.Staggered:
							// Only the single-value case needs guarding here, since equal first
							// and last sizes already give FirstSize through the formula.
							if (_data.Values.Length == 1)
							{
								pen.Size = _data.SizeStagger.FirstSize;
							}
							else
							{
								pen.Size = _data.SizeStagger.FirstSize + (float)i / (_data.Values.Length - 1) *
									(_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
							}
							break;
						default:
							// don't change any attributes
							break;
					}
					_pens.Add(pen);
				}
			}
		}

		/// <summary>
		/// Copies the working symbol list back into _data.Symbols for point layers, the reverse
		/// direction of UpdateParentAttributes. Pens and brushes are not copied back.
		/// </summary>
		protected override void UpdateChildAttributes()
		{
			if (_layer.Type == LayerType.Point)
			{
				for (int i = 0; i < _data.Values.Length; i++)
				{
					if (i >= _symbols.Count)
					{
						// Workaround: This can happen if this method is called when
						// a new value is added to the _data object, but before the
						// _symbols collection is updated. Since UpdateParentAttributes()
						// follows immediately, the update will take place afterwards anyway.
						break;
					}
					_data.Symbols[i] = _symbols[i];
				}
			}
		}

		/// <summary>
		/// Listeners are only registered when a layer exists, because every registration refers to
		/// _layer or to its column.
		/// </summary>
		public override void InitDependencies()
		{
			base.InitDependencies();
			if (_layer != null)
				this.RegisterEvents();
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			// The null reader gives the copy empty data. SetParameter then deep-clones this
			// renderer's data and resizes, sorts and fills the styles under the copy's own
			// transaction.
			ValueBasedRenderer copy = new ValueBasedRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>
		/// HandleEvents receives the redraw triggers, HandleDataChanged receives renderer-data and
		/// column-layout changes, and HandleRenderersChanged receives reordering. Column listeners
		/// are bound to the column resolved at registration time, so HandleDataChanged moves them
		/// when the column changes.
		/// </summary>
		private void RegisterEvents()
		{
			// geometry changed
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.GeometryChanged);

			// Objects added/changed
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.ObjectsChanged);

			// Visibility of some objects changed
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);

			// Data column values changed
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);

			// Renderer values changed
			EventHub.Register(new EventHub.Listener(this.HandleDataChanged), this, EventHub.EventType.RendererDataChanged);

			// Column layout changed, renderer might be affected
			EventHub.Register(new EventHub.Listener(this.HandleDataChanged), _layer, EventHub.EventType.ColumnsChanged);

			// Individual renderer changed in make-up mode
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
			EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);

			// Renderer is moved up/down in the list of renderers
			EventHub.Register(new EventHub.Listener(this.HandleRenderersChanged), _mapLayer, EventHub.EventType.RenderersChanged);

			// Name changes of both the layer and the current column are routed to the legend
			// update handler.
			EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
			EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), _layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
		}

		private void DeregisterEvents()
		{
			// Removes every registration of this object in one call, including those re-added by
			// HandleRenderersChanged and HandleDataChanged.
			EventHub.DeregisterAllForListener(this);
		}

		/// <summary>
		/// The pre-event removes the listeners on the individual renderer and the post-event adds
		/// them again, so they are re-registered after the reorder. The two halves must arrive as a
		/// pair, or the PenChanged and SymbolChanged listeners stay removed.
		/// </summary>
		private void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type,
			bool postEvent, object[] args)
		{
			if (!postEvent)
			{
				// Work-around: we're not sure the individual renderer is less later in the
				// queue; thus we need to deregister and register to ensure
				EventHub.Deregister(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
				EventHub.Deregister(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
			}
			else
			{
				EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
				EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
			}
		}

		/// <summary>
		/// ColumnsChanged is ignored unless its args contain this renderer's column ID. The
		/// pre-event deregisters the column listeners from the column resolved then. The post-event
		/// registers them on the column resolved afterwards, which follows a ColumnID changed by
		/// SetParameter.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type,
			bool postEvent, object[] args)
		{
			if (type == EventHub.EventType.ColumnsChanged)
			{
				// Array.IndexOf compares with Equals, so the ID must appear in args as a boxed
				// Int32 equal to ColumnID.
				if (args == null || Array.IndexOf(args, _data.ColumnID) < 0)
					return;
			}

			if (!postEvent)
			{
				EventHub.Deregister(new EventHub.Listener(this.HandleEvents),
					_layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Deregister(new EventHub.Listener(this.HandlePotentialLegendUpdate),
					_layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
			}
			else
			{
				EventHub.Register(new EventHub.Listener(this.HandleEvents),
					_layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.DataChanged);
				EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate),
					_layer.GetColumnByID(_data.ColumnID) as Column, EventHub.EventType.NameChanged);
			}

			// Both halves are forwarded for a redraw, with the original args dropped.
			this.HandleEvents(ta, sender, type, postEvent, null);
		}

		/// <summary>
		/// Redraws only for a map layer that exists, is not deleted, is visible at the map's
		/// current scale and has this renderer active.
		/// </summary>
		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type,
			bool postEvent, object[] args)
		{
			if (_mapLayer == null || _mapLayer.Deleted || // may have been deleted
				!_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || // may have become invisible
				_mapLayer.ActiveRenderer != this)
				return;

			if (type == EventHub.EventType.SymbolRedrawn) // don't recalculate symbol on repaint
				return;

			// Changes sent by the individual renderer matter only when this renderer folds
			// individual pens, line widths or symbol sizes into its own. In that case the
			// individual renderer performs the redraw.
			if (sender is IndividualRenderer)
			{
				// sent by IndividualRenderer when individual pens have changed.
				if (!this.UsesIndividualPens && !_data.UseIndividualLineWidths && 
					_data.SizeStagger.Type != SizeStaggerType.UseIndividual)
					return;

				((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
			}
			else
			{
				this.RedrawOnEvent(ta, postEvent, args);
			}
		}

		/// <summary>
		/// Deregistering first keeps a late event from reaching a handler after _data has been
		/// cleared.
		/// </summary>
		public override void Dispose()
		{
			this.DeregisterEvents();
			_data = null;
			base.Dispose();
		}

		public override void Destroy()
		{
			Dispose();
		}

		/// <summary>
		/// Returns the position of value in _data.Values, or -1. The binary search is only correct
		/// while Values is sorted with _stringComparer, which SetParameter does for string values.
		/// Other value types are sorted with the default comparer, so a miss falls back to a linear
		/// search. An InvalidOperationException from the comparer also leads to the linear search.
		/// </summary>
		protected int GetCategoryIndex(object value)
		{
			int idx;
			try
			{
				// binary search for categorical columns
				idx = Array.BinarySearch(_data.Values, value, _stringComparer);
			} catch (InvalidOperationException)
			{
				// for date/time columns
				idx = -1;
			}
			// A negative BinarySearch result is discarded. IndexOf then scans with Equals, so a
			// boxed Int32 does not match a stored Int64 of the same number, and with duplicates
			// the first match is returned.
			if (idx < 0)
			{
				// Not found with binary search. Perhaps numerical column -
				// try linear search.
				idx = Array.IndexOf(_data.Values, value);
			}

			return idx;
		}

		/// <summary>
		/// The result is a position in the brush array. It is -1 when no column is resolved or the
		/// object's value is null or unmatched, and callers such as "Q_BRUSH" then use a default
		/// brush.
		/// </summary>
		protected override int GetBrushIndex(int objectIndex)
		{
			if (_column == null)
				return -1;
			if (_column.IsNullable_Impl && _column.IsNull_Impl(objectIndex))
				return -1;
			object o = _column[objectIndex];
			return GetCategoryIndex(o);
		}
		
		/// <summary>
		/// For line layers with individual line widths or UseIndividual stagger, the category index
		/// is combined with the individual renderer's pen index. For example, with PenCount 4,
		/// category 2 and individual pen 1, the result is 2·4 + 1 = 9. Other layer types take the
		/// pen from the individual renderer, or pen 0.
		/// </summary>
		public override int GetPenIndex(int objectIndex)
		{
			if (_layer.Type == LayerType.Line)
			{
				if (_column == null)
					return -1; 
				if (_column.IsNullable_Impl && _column.IsNull_Impl(objectIndex))
					return -1;
				object o = _column[objectIndex];
				int idx = GetCategoryIndex(o);
				if (idx < 0)
					return -1;
				// Without individual widths, the category index is the pen index directly,
				// matching the pens that base.InitPens sets up.
				if (!_data.UseIndividualLineWidths && _data.SizeStagger.Type != SizeStaggerType.UseIndividual)
					return idx;

				if (_penRenderer != null)
				{
					_penRenderer.GetPenIndex(objectIndex);
					return idx * _penRenderer.PenCount + _penRenderer.GetPenIndex(objectIndex);
				}
				return idx;
			}
			else
			{
				// Slot 0 matches the single default pen that InitPens sets up when no individual
				// renderer exists.
				if (_penRenderer != null)
					return _penRenderer.GetPenIndex(objectIndex);
				else
					return 0;
			}
		}

		/// <summary>
		/// Resolving the column before every draw lets the index lookups follow the current
		/// ColumnID.
		/// </summary>
		protected override void BeginDraw()
		{
			_column = (Column)_layer.GetColumnByID(_data.ColumnID);
		}

		/// <summary>
		/// Like GetPenIndex, this combines the category index as idx·SymbolCount + individual
		/// index, but only in UseIndividual stagger mode with a symbol renderer known. Otherwise it
		/// returns the category position.
		/// </summary>
		internal override int GetSymbolIndex(int objectIndex)
		{
			if (_column == null)
				return -1;
			if (_column.IsNullable_Impl && _column.IsNull_Impl(objectIndex))
				return -1;
			object o = _column[objectIndex];
			int idx = GetCategoryIndex(o);
			if (_symbolRenderer == null || _data.SizeStagger.Type != SizeStaggerType.UseIndividual)
				return idx;
			int symbolIndex = _symbolRenderer.GetSymbolIndex(objectIndex);
			return idx * _symbolRenderer.SymbolCount + symbolIndex;
		}

		/// <summary>
		/// In UseIndividual mode on point layers, the first IndividualRenderer among the map
		/// layer's renderers is passed to the base setup for combined symbols. Otherwise the plain
		/// setup runs.
		/// </summary>
		protected override void InitSymbols(DrawManager dm)
		{
			if (_data.SizeStagger.Type == SizeStaggerType.UseIndividual && _layer.Type == LayerType.Point)
			{
				foreach (ILayerRenderer renderer in _mapLayer.Renderers)
				{
					IBackendRenderer dr = (IBackendRenderer)renderer;
					if (dr is IndividualRenderer)
					{
						_symbolRenderer = (IndividualRenderer)dr;
						base.InitSymbols(dm, _symbolRenderer);
						return;
					}
				}
			}

			base.InitSymbols(dm);

		}

		/// <summary>
		/// Returns the number of pens set up. Line layers without individual widths or stagger use
		/// the base pens, and line layers with them combine pens with the first IndividualRenderer
		/// found, or fall back to the base. Other layers take the individual renderer's pens, or a
		/// single default pen.
		/// </summary>
		public override int InitPens(SymeLor.GeoMarketing.LowLevelBackend.DrawManager dm)
		{
			if (_layer.Type == LayerType.Line && !_data.UseIndividualLineWidths &&
				_data.SizeStagger.Type != SizeStaggerType.UseIndividual)
			{
				return base.InitPens(dm);
			}
			if (_layer.Type == LayerType.Line)
			{
				foreach (ILayerRenderer renderer in _mapLayer.Renderers)
				{
					IBackendRenderer dr = (IBackendRenderer)renderer;
					if (dr is IndividualRenderer)
					{
						_penRenderer = (IndividualRenderer)dr;
						return InitPens(dm, _penRenderer);
					}
				}
				return base.InitPens(dm);
			}
			else
			{
				foreach (ILayerRenderer renderer in _mapLayer.Renderers)
				{
					IBackendRenderer dr = (IBackendRenderer)renderer;
					if (dr is IndividualRenderer)
					{
						_penRenderer = (IndividualRenderer)dr;
						return _penRenderer.InitPens(dm);
					}

				}
				// Clearing the field keeps GetPenIndex and "Q_PEN" consistent with the single
				// default pen in slot 0.
				_penRenderer = null;
				dm.InitPens(1);
				dm.SetupPen(0, PenDescription.CreateDefault());
				return 1;
			}
		}

		/// <summary>
		/// Runs each query under a read transaction with the owner read-locked. "DATA" returns a
		/// deep clone. "RECTANGLE" takes an object ID and an optional skin item.
		/// "LEGEND_DEFAULT_TEXTS" fills the titles of the data passed in. The "Q_" keys take an
		/// unsorted object index and return a description. Unknown keys return null.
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
						// A clone is returned so callers cannot change the renderer's data without
						// going through SetParameter.
						return _data.DeepClone();
					case "RECTANGLE":
						{
							_layer.ReadLock(ta);
							int objectID = (int)keys[0];
							IMapItem skinItem = (IMapItem)keys[1];
							if (skinItem == null) skinItem = _mapLayer;
							float scale = skinItem.Map.Scale;
							// For a MapMixin skin item, the map scale is divided by its background
							// scale factor before the rectangle is computed.
							if (skinItem is MapMixin) scale /= skinItem.Map.BackgroundScaleFactor;
							return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex(objectID), skinItem, scale);
						}
					case "LEGEND_DEFAULT_TEXTS":
						{
							_layer.ReadLock(ta);
							// The caller's data object itself receives the default texts and is
							// returned. This renderer's own _data is not touched.
							ValueBasedRendererData data = (ValueBasedRendererData)keys[0];
							string autoText, autoDescriptionText;
							Column column = (Column)_layer.GetColumnByID(data.ColumnID);
							MapLegendElement.UpdateLegendAutoText(new CategoryRange[0], new string[0],
								column, _layer, out autoText, out autoDescriptionText);
							data.LegendTitle = autoText;
							data.LegendSubtitle = autoDescriptionText;
							return data;
						}
					case "Q_BRUSH":
						{
							int unsortedObjectIndex = (int)keys[0];
							int brushIndex = GetBrushIndex(unsortedObjectIndex);
							// A negative index, meaning no column, a null value or no matching
							// category, yields a default brush rather than an error.
							if (brushIndex < 0)
								return BrushDescription.CreateDefault();
							return GetBrushDescription(brushIndex);
						}
					case "Q_PEN":
						{
							switch (_layer.Type)
							{
								case LayerType.Line:
									{
										int unsortedObjectIndex = (int)keys[0];
										int penIndex = GetPenIndex(unsortedObjectIndex);
										if (penIndex < 0)
											return PenDescription.CreateDefault();
										return GetPenDescription(penIndex);
									}
								default:
									// Non-line layers draw their outlines with the individual
									// renderer's pens, so the query is passed on to it.
									if (_penRenderer != null)
										return _penRenderer.GetParameter("Q_PEN", keys);
									else
										return PenDescription.CreateDefault();
							}
						}
					case "Q_SYMBOL":
						{
							int unsortedObjectIndex = (int)keys[0];
							int symbolIndex = GetSymbolIndex(unsortedObjectIndex);
							if (symbolIndex < 0)
								return SymbolDescription.CreateDefault();
							return GetSymbolDescription(symbolIndex);
						}
				}
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// Only "DATA" changes anything, yet the before and after events fire for any key. The data
		/// is deep-cloned, and the style array for the layer type is resized to the value count.
		/// Fixation is adjusted on layouts, and values are sorted together with their styles. The
		/// working lists and the automatic legend texts are then refreshed.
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
							// The memento captures the old data before it is replaced, so the
							// transaction can undo it.
							ta.SaveObjectMemento(this);
							_data = ((ValueBasedRendererData)parameters[0]).DeepClone();
							switch (_layer.Type)
							{
								case LayerType.Area:
									// Resizing keeps styles aligned with values. For example, with
									// five values and three brushes, the three are kept and two
									// defaults added; with two values and three brushes, only the
									// first two survive.
									if (_data.Brushes.Length != _data.Values.Length)
									{
										BrushDescription[] brushes = new BrushDescription[_data.Values.Length];
										Array.Copy(_data.Brushes, brushes,
											Math.Min(_data.Brushes.Length, brushes.Length));
										for (int i = _data.Brushes.Length; i < brushes.Length; i++)
											brushes[i] = BrushDescription.CreateDefault();
										_data.Brushes = brushes;
									}
									break;

								case LayerType.Line:
									if (_data.Pens.Length != _data.Values.Length)
									{
										PenDescription[] pens = new PenDescription[_data.Values.Length];
										Array.Copy(_data.Pens, pens, Math.Min(_data.Pens.Length, pens.Length));
										for (int i = _data.Pens.Length; i < pens.Length; i++)
											pens[i] = PenDescription.CreateDefault();
										_data.Pens = pens;
									}
									if (_owner is Layout) // adjust fixation mode of pens
									{
										for (int i = 0; i < _data.Pens.Length; i++)
											_mapLayer.AdjustFixation(ref _data.Pens[i]);
									}
									break;

								case LayerType.Point:
									if (_data.Symbols.Length != _data.Values.Length)
									{
										SymbolDescription[] symbols = new SymbolDescription[_data.Values.Length];
										Array.Copy(_data.Symbols, symbols,
											Math.Min(_data.Symbols.Length, symbols.Length));
										for (int i = _data.Symbols.Length; i < symbols.Length; i++)
											symbols[i] = SymbolDescription.CreateDefault();
										_data.Symbols = symbols;
									}
									if (_owner is Layout) // adjust fixation mode of symbols
									{
										for (int i = 0; i < _data.Symbols.Length; i++)
											_mapLayer.AdjustFixation(ref _data.Symbols[i]);
									}
									break;
							}

							// The comparer is chosen from the first value alone. Array.Sort(keys,
							// items) moves each style with its value, so style i keeps belonging
							// to value i. The default comparer throws InvalidOperationException if
							// the values cannot be compared with each other.
							if (_data.Values.Length > 0 && _data.Values[0] is string)
							{
								switch (_layer.Type)
								{
									case LayerType.Area: Array.Sort(_data.Values, _data.Brushes, _stringComparer); break;
									case LayerType.Line: Array.Sort(_data.Values, _data.Pens, _stringComparer); break;
									case LayerType.Point: Array.Sort(_data.Values, _data.Symbols, _stringComparer); break;
								}
							}
							else
							{
								switch (_layer.Type)
								{
									case LayerType.Area: Array.Sort(_data.Values, _data.Brushes); break;
									case LayerType.Line: Array.Sort(_data.Values, _data.Pens); break;
									case LayerType.Point: Array.Sort(_data.Values, _data.Symbols); break;
								}
							}

							// _brushes is rebuilt for every layer type, because SaveData writes
							// area styles from it.
							_brushes = new List<BrushDescription>(_data.Brushes);
							this.UpdateParentAttributes();

							if (_data.AdjustLegendAutomatically)
							{
								string autoText, autoDescriptionText;
								Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
								MapLegendElement.UpdateLegendAutoText(new CategoryRange[0], new string[0],
									column, _layer, out autoText, out autoDescriptionText);
								_data.LegendTitle = autoText;
								_data.LegendSubtitle = autoDescriptionText;
							}
						}
						break;
				}
				// The after event fires inside the same transaction, once all fields are
				// consistent again.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override ushort Type
		{
			get { return 5; }
		}

		/// <summary>
		/// Adds the header, the UTF-8 title and subtitle bytes, and per value its value size plus
		/// one style record. For string columns the UTF-8 bytes of each value are added too. For
		/// example, three area values "A", "BB" and "CCC" add 3·(4 + brush record size) + 6 bytes.
		/// Without a column only the header and texts count, matching SaveData.
		/// </summary>
		public unsafe override int GetDataSize(object exportHints)
		{
			int size = sizeof(RGX_ValueBasedRenderer);
			size += Encoding.UTF8.GetByteCount(_data.LegendTitle);
			size += Encoding.UTF8.GetByteCount(_data.LegendSubtitle);

			// For strings, the four bytes are the length prefix that SaveData writes before the
			// text bytes.
			int valueSize = 4; // string or integer
			Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
			if (column != null)
			{
				switch (column.Type)
				{
					case Shared.ColumnType.Integer:
					case Shared.ColumnType.String:
						valueSize = 4;
						break;
					case Shared.ColumnType.LongInteger:
					case Shared.ColumnType.Double:
					case Shared.ColumnType.DateTime:
						valueSize = 8;
						break;
					case Shared.ColumnType.Decimal:
						valueSize = 16;
						break;
				}

				int size2 = 0;
				switch (_layer.Type)
				{
					case Shared.LayerType.Area:
						size2 = _data.Values.Length * (valueSize + sizeof(RGX_BrushDescription));
						break;
					case Shared.LayerType.Line:
						size2 = _data.Values.Length * (valueSize + sizeof(RGX_PenDescription));
						break;
					case Shared.LayerType.Point:
						size2 = _data.Values.Length * (valueSize + sizeof(RGX_SymbolDescription));
						break;
				}
				size += size2;

				if (column.Type == Shared.ColumnType.String)
				{
					for (int i = 0; i < _data.Values.Length; i++)
						size += Encoding.UTF8.GetByteCount(Convert.ToString(_data.Values[i]));
				}
			}

			return size;
		}

		/// <summary>
		/// Writes the header, then the title and subtitle bytes, then each value followed by its
		/// style, in the order LoadData reads them back. The three font fields are always written
		/// as defaults, and the fonts in any legend settings are not saved here.
		/// </summary>
		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			RGX_ValueBasedRenderer rgx = new RGX_ValueBasedRenderer();
			rgx.ValueCount = _data.Values.Length;
			rgx.ColumnID = _data.ColumnID;
			rgx.UseIndividualLineWidths = (byte) (_data.UseIndividualLineWidths ? 1 : 0);
			rgx.AdjustLegendAutomatically = (byte) (_data.AdjustLegendAutomatically ? 1 : 0);
			// The header field is a byte, so larger column counts are clamped; for example, 300 is
			// stored as 255.
			rgx.LegendColumns = (byte) (_data.LegendColumns > 255 ? 255 : _data.LegendColumns);

			rgx.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
			rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());

			byte[] title = Encoding.UTF8.GetBytes(_data.LegendTitle);
			byte[] subtitle = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
			rgx.TitleLength = title.Length;
			rgx.SubtitleLength = subtitle.Length;

			Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
			ColumnType columnType = ColumnType.String;
			// With a count of zero, the loader reads no values after the titles, and the column
			// type stays String.
			if (column == null)
			{
				// save an RGX with count==0
				rgx.ValueCount = 0;
			}
			else
			{
				columnType = column.Type;
			}
			// The type written comes from the live column rather than from the stored values, and
			// the Convert calls below coerce each value to it.
			rgx.ColumnType = (byte)columnType;
			rgx.WriteTo(bw);
			
			bw.Write(title);
			bw.Write(subtitle);


			for (int i = 0; i < rgx.ValueCount; i++)
			{
				byte[] stringbuf;

				switch (columnType)
				{
					case ColumnType.String:
						stringbuf = Encoding.UTF8.GetBytes(Convert.ToString(_data.Values[i]));
						bw.Write(stringbuf.Length);
						bw.Write(stringbuf);
						break;
					case ColumnType.Integer:
						bw.Write(Convert.ToInt32(_data.Values[i]));
						break;
					case ColumnType.LongInteger:
						bw.Write(Convert.ToInt64(_data.Values[i]));
						break;
					case ColumnType.Double:
						bw.Write(Convert.ToDouble(_data.Values[i]));
						break;
					case ColumnType.Decimal:
						bw.Write(Convert.ToDecimal(_data.Values[i]));
						break;
					case ColumnType.DateTime:
						bw.Write(Convert.ToDateTime(_data.Values[i]).Ticks);
						break;
				}

				switch (_layer.Type)
				{
					case LayerType.Area:
						// Area styles are written from the _brushes working list, while line and
						// point styles come from the _data arrays.
						new RGX_BrushDescription(_brushes[i]).WriteTo(bw);
						break;

					case LayerType.Line:
						new RGX_PenDescription(_data.Pens[i]).WriteTo(bw);
						break;

					case LayerType.Point:
						new RGX_SymbolDescription(_data.Symbols[i], _owner.Project).WriteTo(bw);
						break;
				}

			}
		}
		
		public override void TestRealloc(Dictionary<string, long> updates) { }
		
		#region Memento
		/// <summary>
		/// Holds a deep clone of the renderer data for undo. MemorySize is computed from fixed
		/// amounts multiplied by the element counts.
		/// </summary>
		private class Memento : IMemento
		{
			public int MemorySize
			{
				get
				{
					int size = 324; // struct sizeof
					if (Data.Values != null)
						size += Data.Values.Length * 64;
					if (Data.Brushes != null)
						size += Data.Brushes.Length * 20;
					if (Data.Pens != null)
						size += Data.Pens.Length * 96;
					if (Data.Symbols != null)
						size += Data.Symbols.Length * 176;
					size += 256; // Strings
					return size;
				}
			}

			public ValueBasedRendererData Data;
		}

		public override IMemento CreateMemento()
		{
			Memento memento = new Memento();
			// Cloning keeps later edits to _data from changing the saved state.
			memento.Data = _data.DeepClone();
			return memento;
		}

		/// <summary>
		/// After restoring, _brushes and the pen or symbol working lists are rebuilt so they match
		/// the restored arrays.
		/// </summary>
		public override void RestoreState(IMemento memento)
		{
			_data = ((Memento)memento).Data;
			_brushes = new List<BrushDescription>(_data.Brushes);
			this.UpdateParentAttributes();
		}
		#endregion

		#region IBackendRenderer Members
		/// <summary>
		/// In automatic mode, recomputes title and subtitle from the layer and column between
		/// before/after LegendSettingsChanged events on the current transaction. No memento is
		/// saved here. The result is true in every case.
		/// </summary>
		public override bool LegendUpdate()
		{
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
				string autoText, autoDescriptionText;
				MapLegendElement.UpdateLegendAutoText(new CategoryRange[0], new string[0],
					column, _layer, out autoText, out autoDescriptionText);
				_data.LegendTitle = autoText;
				_data.LegendSubtitle = autoDescriptionText;
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
			}
			return true;
		}

		public override bool AdjustLegendAutomatically
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return _data.AdjustLegendAutomatically;
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
				try
				{
					_owner.WriteLock(ta);
					// Events and the memento happen only on a real change. Switching on recomputes
					// the texts, and switching off keeps the current ones.
					if (value != _data.AdjustLegendAutomatically)
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = value;
						if (value)
						{
							string autoText, autoDescriptionText;
							Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
							MapLegendElement.UpdateLegendAutoText(new CategoryRange[0], new string[0],
								column, _layer, out autoText, out autoDescriptionText);
							_data.LegendTitle = autoText;
							_data.LegendSubtitle = autoDescriptionText;
						}
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
		}

		public override bool ShowLegendObjectCount
		{
			get
			{
				return false; //NI
			}
			set
			{ } //NI
		}

		public override string LegendTitle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return _data.LegendTitle;
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
				try
				{
					_owner.WriteLock(ta);
					// A null title is stored as an empty string. Any differing title switches off
					// automatic mode, so LegendUpdate will not overwrite the user's text later.
					if (value == null) value = "";
					if (!value.Equals(_data.LegendTitle))
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						_data.LegendTitle = value;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
		}

		public override string LegendSubtitle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return _data.LegendSubtitle;
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
				try
				{
					_owner.WriteLock(ta);
					// Same rules as the title: null becomes empty, and a change turns off
					// automatic legend texts.
					if (value == null) value = "";
					if (!value.Equals(_data.LegendSubtitle))
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.AdjustLegendAutomatically = false;
						_data.LegendSubtitle = value;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
		}

		public override int LegendColumns
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return _data.LegendColumns;
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendColumns");
				try
				{
					_owner.WriteLock(ta);
					// Values below 1 are raised to 1, so 0 or −3 become a single legend column.
					if (value < 1) value = 1;
					if (value != _data.LegendColumns)
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
						ta.SaveObjectMemento(this);
						_data.LegendColumns = value;
						EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
					}
				}
				catch { _owner.RollbackTransaction(); throw; }
				finally { _owner.CommitTransaction(); }
			}
		}

		/// <summary>
		/// Returns an editor callback for a legend text field: -2 edits the title and -1 edits the
		/// subtitle. Any other field returns null. Each edit turns off automatic texts, saves a
		/// memento and fires both events even when the text is unchanged.
		/// </summary>
		public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int field)
		{
			switch (field)
			{
				case -2: // IGR has generic 'main legend item' presentation
					// Doesn't map to renderer title first of all
					return delegate(string newText)
					{
						if (_disposed)
							throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

						Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
						try
						{
							_owner.WriteLock(ta);
							EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
							ta.SaveObjectMemento(this);
							_data.AdjustLegendAutomatically = false;
							_data.LegendTitle = newText;
							EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
						}
						catch { _owner.RollbackTransaction(); throw; }
						finally { _owner.CommitTransaction(); }
					};
				case -1: // IGR splits legend entries hierarchically
					// The renderer fields "LegendTitle" and "DescriptionText" are combined
					return delegate(string newText)
					{
						if (_disposed)
							throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

						Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
						try
						{
							_owner.WriteLock(ta);
							EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
							ta.SaveObjectMemento(this);
							_data.AdjustLegendAutomatically = false;
							_data.LegendSubtitle = newText;
							EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
						}
						catch { _owner.RollbackTransaction(); throw; }
						finally { _owner.CommitTransaction(); }
					};
			}
			return null;
		}

		/// <summary>
		/// Builds a group with optional title and subtitle text blocks, followed by a table with
		/// one row per value: a style cell, the formatted value and an optional object count. Area
		/// rows use _data.Brushes, while line and point rows use the working lists carrying stagger
		/// sizes.
		/// </summary>
		public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock groupBlock = new GroupLegendBlock();

			if (_data.LegendTitle != null && !_data.LegendTitle.Equals(string.Empty))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.CategoryTitle, StringAlignment.Near, CreateLegendTextCallback(-2)));
			if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(string.Empty))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.CategorySubtitle, StringAlignment.Near, CreateLegendTextCallback(-1)));

			int[] objectCounts = null;
			Column column = (Column)_layer.GetColumnByID(_data.ColumnID);
			StringAlignment textAlignment = StringAlignment.Near;
			// Values of non-string columns are aligned to the far side, strings to the near side.
			if (column != null && column.Type != Shared.ColumnType.String)
				textAlignment = StringAlignment.Far;

			if (_data.ShowLegendObjectCounts && column!=null)
			{
				objectCounts = new int[_data.Values.Length];
				column.CountValues(_data.Values, objectCounts, _mapLayer);
			}

			// The third table column exists only when counts were computed, which needs both the
			// setting and a resolved column.
			int columnCount = (objectCounts == null ? 2 : 3);

			TableLegendBlock tableBlock = new TableLegendBlock(_data.Values.Length, columnCount, _data.LegendColumns);
			groupBlock.AddChild(tableBlock);

			for (int i = 0; i < _data.Values.Length; i++)
			{
				switch (_layer.Type)
				{
					case LayerType.Area:
						tableBlock.SetChild(i, 0, new BrushLegendBlock(_data.Brushes[i]));
						break;
					case LayerType.Line:
						tableBlock.SetChild(i, 0, new PenLegendBlock(_pens[i]));
						break;
					case LayerType.Point:
						tableBlock.SetChild(i, 0, new SymbolLegendBlock(_symbols[i], _owner.Project, true));
						break;
				}

				// Newlines become spaces so each entry stays on one line. Without a column, the
				// raw value's ToString is used.
				string str = (column == null ? _data.Values[i].ToString() : column.Format(_data.Values[i])).Replace("\n", " ");
				tableBlock.SetChild(i, 1, new TextLegendBlock(
					str, LegendTextStyle.ItemText, textAlignment, null));

				if (objectCounts != null)
					tableBlock.SetChild(i, 2, new TextLegendBlock(
						"(" + objectCounts[i] + ")", LegendTextStyle.ItemText, StringAlignment.Far, null));
			}

			return groupBlock;
		}
		#endregion

		#region IExportableToCollection Members

		/// <summary>
		/// Bound symbol keys are rewritten through the renumbering table. A key missing from the
		/// table makes the Dictionary indexer throw KeyNotFoundException. The working lists are
		/// rebuilt afterwards.
		/// </summary>
		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			for (int i = 0; i < _data.Symbols.Length; i++)
			{
				if (_data.Symbols[i].IsBound) // heed renumbering
					_data.Symbols[i].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource,
						keyRewriteTable[Tools.GetIntKey(_data.Symbols[i].SymbolKey)]);
			}
			UpdateParentAttributes();
		}

		#endregion

		/// <summary>
		/// Converts each pen and symbol size to the requested fixation through the map's geo/layout
		/// conversion, leaving entries that already have it alone. A memento is saved before each
		/// change made.
		/// </summary>
		public override void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
		{
			base.AdjustFixation(pensAreLayout, symbolsAreLayout, fontsAreLayout, ta);

			if (_data.Pens != null)
			{
				for (int i = 0; i < _data.Pens.Length; i++)
				{
					PenDescription pen = _data.Pens[i];
					if (pensAreLayout)
					{
						if (pen.Fixation != SizeFixationType.Layout)
						{
							ta.SaveObjectMemento(this);
							pen.Size = (float)_mapLayer.Map.GeoToLayout(pen.Size);
							pen.Fixation = SizeFixationType.Layout;
							_data.Pens[i] = pen;
						}
					}
					else
					{
						if (pen.Fixation != SizeFixationType.Geo)
						{
							ta.SaveObjectMemento(this);
							// Before converting to geo, the range is widened to include the
							// current size. For example, MinSize 1, MaxSize 4 and Size 6 give
							// MaxSize 6, and then Size is converted.
							pen.MinSize = Math.Min(pen.MinSize, pen.Size);
							pen.MaxSize = Math.Max(pen.MaxSize, pen.Size);
							pen.Size = (float)_mapLayer.Map.LayoutToGeo(pen.Size);
							pen.Fixation = SizeFixationType.Geo;
							_data.Pens[i] = pen;
						}
					}
				}
			}

			if (_data.Symbols != null)
			{
				for (int i = 0; i < _data.Symbols.Length; i++)
				{
					SymbolDescription sym = _data.Symbols[i];
					if (symbolsAreLayout)
					{
						if (sym.Fixation != SizeFixationType.Layout)
						{
							ta.SaveObjectMemento(this);
							sym.Size = (float)_mapLayer.Map.GeoToLayout(sym.Size);
							sym.Fixation = SizeFixationType.Layout;
							_data.Symbols[i] = sym;
						}
					}
					else
					{
						if (sym.Fixation != SizeFixationType.Geo)
						{
							ta.SaveObjectMemento(this);
							sym.MinSize = Math.Min(sym.MinSize, sym.Size);
							sym.MaxSize = Math.Max(sym.MaxSize, sym.Size);
							sym.Size = (float)_mapLayer.Map.LayoutToGeo(sym.Size);
							sym.Fixation = SizeFixationType.Geo;
							_data.Symbols[i] = sym;
						}
					}
				}
			}
		}

		#region IXmlSerializable Members

		public override void UpdateReferences()
		{
			// Same lookup as BeginDraw, letting the index methods work outside a draw.
			_column = (Column) _layer.GetColumnByID(_data.ColumnID);
		}

		/// <summary>
		/// Writes the attributes that LoadData(XmlElement) reads back. Stagger attributes appear
		/// only for a stagger other than None. colType is inferred from the first value's runtime
		/// type, where only Int32 and double are recognised and anything else is written as String.
		/// </summary>
		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;

			XmlElement e = (XmlElement)xmlDoc.CreateElement("valueBasedRenderer");
			e.SetAttribute("columnId", XmlTools.Format(_data.ColumnID));
			e.SetAttribute("indivLineWidths", XmlTools.Format(_data.UseIndividualLineWidths));

			if (_data.SizeStagger.Type != SizeStaggerType.None)
			{
				e.SetAttribute("sizeStagger", _data.SizeStagger.Type.ToString());
				e.SetAttribute("minStaggerSize", XmlTools.Format(_data.SizeStagger.FirstSize));
				e.SetAttribute("maxStaggerSize", XmlTools.Format(_data.SizeStagger.LastSize));
			}

			ColumnType columnType = ColumnType.String;
			if (_data.Values.Length > 0)
			{
				if (_data.Values[0] is Int32) columnType = ColumnType.Integer;
				else if (_data.Values[0] is double) columnType = ColumnType.Double;
			}
			e.SetAttribute("colType", columnType.ToString());

			for (int i = 0; i < _data.Values.Length; i++)
			{
				XmlElement e1 = (XmlElement)xmlDoc.CreateElement("value");
				e.AppendChild(e1);

				// Null values become an empty attribute. Types other than string, int and double
				// are formatted with the invariant culture.
				if (_data.Values[i] == null)
					e1.SetAttribute("value", "");
				else if (_data.Values[i] is string)
					e1.SetAttribute("value", (string)_data.Values[i]);
				else if (_data.Values[i] is int)
					e1.SetAttribute("value", XmlTools.Format((int)_data.Values[i]));
				else if (_data.Values[i] is double)
					e1.SetAttribute("value", XmlTools.Format((double)_data.Values[i]));

				else e1.SetAttribute("value", string.Format(CultureInfo.InvariantCulture,
					"{0}", _data.Values[i]));

				switch (_layer.Type)
				{
					case Shared.LayerType.Area:
						e1.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", _data.Brushes[i]));
						break;
					case Shared.LayerType.Line:
						e1.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", _data.Pens[i]));
						break; 
					case Shared.LayerType.Point:
						// The symbol entry is passed by ref, so the call can change the stored
						// entry in _data.Symbols.
						e1.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Symbols[i], (Project)_owner.Project));
						break;
				}
			}

			// Refreshes the working lists from _data after the symbol entries may have been
			// changed above.
			this.UpdateParentAttributes();

			XmlElement c = (XmlElement)xmlDoc.CreateElement("legend");
			e.AppendChild(c);
			c.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
			c.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
			c.SetAttribute("columns", XmlTools.Format(_data.LegendColumns));
			// A null title or subtitle leaves its attribute out, and LoadData then reads it back
			// as an empty string.
			if (_data.LegendTitle != null)
				c.SetAttribute("title", _data.LegendTitle);
			if (_data.LegendSubtitle != null)
				c.SetAttribute("subtitle", _data.LegendSubtitle);
			return e;
		}
		#endregion

	}
}
