/*
 * Draws one symbol at each object's anchor, taken from the cell of a symbol matrix. The cell is
 * given by the ranges of two numeric columns. Reading, normalizing, sizing, saving, XML and legend
 * work are left to static PortfolioRenderer helpers, always with LayerType.Point. The matrix is
 * flattened into the base class's _symbols at index x * ny + y, where ny is the number of Y
 * ranges, and UpdateChildAttributes and GetLegendBlock use the same formula. SetParameter fires
 * RendererDataChanged before and after it replaces _data, so HandleDataChanged can move the
 * DataChanged hooks of both columns.
 */
using System;
using System.Collections.Generic;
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
	/// Symbol portfolio renderer (type 7): draws one symbol at the anchor point of every object,
	/// on any layer type, taken from the cell [x, y] of the symbol matrix that the value ranges
	/// of two numeric data columns give (see PortfolioRenderer, whose data handling it shares).
	/// Drawing, hit tests and symbol rectangles are in SymbolRendererBase.
	/// </summary>
	public class SymbolPortfolioRenderer : SymbolRendererBase
	{
		/// <summary>
		/// Symbols is a two-dimensional array indexed [x, y] over the X and Y ranges.
		/// </summary>
		private PortfolioRendererData _data;
		/// <summary>
		/// These two columns are cached by BeginDraw and read through GetCellIndex when each object
		/// is drawn.
		/// </summary>
		private Column _columnX;
		private Column _columnY;

		public SymbolPortfolioRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset)
		{
			_layer = owner.Layer;
			if (br != null)
			{
				// The draw-objects flag precedes the part PortfolioRenderer.ReadData reads,
				// matching the order of the saved record.
				_drawObjects = br.ReadBoolean();
				// The binary format has no transparency field.
				_drawTransparent = true;
			}
			// With a null reader ReadData is still called, with null, and its result is later
			// replaced by SetParameter in CreateCopy.
			_data = PortfolioRenderer.ReadData(br, legendSettings, LayerType.Point, _owner.Project);
			// The draw-objects flag is kept in DrawObjectOutlines.
			_data.DrawObjectOutlines = _drawObjects;
			_data.DrawTransparent = _drawTransparent;
			UpdateParentAttributes();
		}

		public SymbolPortfolioRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			_data = PortfolioRenderer.ReadData(element);
			_drawObjects = _data.DrawObjectOutlines;
			_drawTransparent = _data.DrawTransparent;
			UpdateParentAttributes();
			_writeBackInternalOffset = 1;
		}

		/// <summary>
		/// Rebuilds _symbols from the symbol matrix, row by row, with the size stagger applied.
		/// </summary>
		private void UpdateParentAttributes()
		{
			_symbols.Clear();
			// Example: 3 X ranges and 2 Y ranges give the order [0,0], [0,1], [1,0], ..., so cell
			// [2,1] lands at index 2 * 2 + 1 = 5.
			for (int x = 0; x < _data.CategoriesX.Length; x++)
			{
				for (int y = 0; y < _data.CategoriesY.Length; y++)
				{
					SymbolDescription sym = _data.Symbols[x, y];
					// The stagger is taken by the X index, so all cells in one X range get the
					// same staggered size.
					sym.Size = PortfolioRenderer.StaggeredSize(_data, x, sym.Size);
					_symbols.Add(sym);
				}
			}
		}

		protected override void UpdateChildAttributes()
		{
			int ny = _data.CategoriesY.Length;
			// This is the inverse of the flattening: for example i = 5 with ny = 2 gives cell [2,
			// 1].
			for (int i = 0; i < _symbols.Count && i < _data.CategoriesX.Length * ny; i++)
				_data.Symbols[i / ny, i % ny] = _symbols[i];
		}

		protected override bool UsesColumn(int columnID)
		{
			return _data.ColumnID_X == columnID || _data.ColumnID_Y == columnID;
		}

		public override void InitDependencies()
		{
			base.InitDependencies();
			if (_layer != null)
				RegisterEvents();
		}

		private void RegisterEvents()
		{
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged);
			EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
			EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.AnchorsChanged);
			// Only the layer's NameChanged goes to HandlePotentialLegendUpdate; the two columns
			// are hooked for DataChanged only.
			EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_X) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Y) as Column, EventHub.EventType.DataChanged);
			EventHub.Register(HandleDataChanged, this, EventHub.EventType.RendererDataChanged);
			EventHub.Register(HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
		}

		/// <summary>
		/// The pre-event unhooks the old data columns, the post-event hooks the new ones.
		/// </summary>
		private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// The pre-event sees the old column IDs and unhooks them; the post-event sees the new
			// IDs and hooks them.
			foreach (int columnID in new int[] { _data.ColumnID_X, _data.ColumnID_Y })
			{
				Column column = _layer.GetColumnByID(columnID) as Column;
				if (!postEvent)
					EventHub.Deregister(HandleEvents, column, EventHub.EventType.DataChanged);
				else
					EventHub.Register(HandleEvents, column, EventHub.EventType.DataChanged);
			}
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
			EventHub.DeregisterAllForListener(this);
			_data = null;
			base.Dispose();
		}

		protected override void BeginDraw()
		{
			_columnX = (Column)_layer.GetColumnByID(_data.ColumnID_X);
			_columnY = (Column)_layer.GetColumnByID(_data.ColumnID_Y);
		}

		protected override int GetSymbolIndex(int objectIndex)
		{
			// The result is the flattened cell index into _symbols.
			return PortfolioRenderer.GetCellIndex(_data, _columnX, _columnY, objectIndex);
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			// The copy starts from a null reader and takes a deep clone of this data through
			// SetParameter.
			SymbolPortfolioRenderer copy = new SymbolPortfolioRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>
		/// DATA (a deep copy), RECTANGLE (object ID and map item), KEYAT (layout point and map
		/// mixin) and LEGEND_DEFAULT_TEXTS (fills the given data).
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
							return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex((int)keys[0]), skinItem);
						}
					case "KEYAT":
						{
							_layer.ReadLock(ta);
							IMapMixin context = (IMapMixin)keys[1];
							return GetKeyAt((Point)keys[0], context != null ? (IMapItem)context : _mapLayer);
						}
					case "LEGEND_DEFAULT_TEXTS":
						{
							_layer.ReadLock(ta);
							PortfolioRendererData data = (PortfolioRendererData)keys[0];
							// The passed object is filled in place and returned.
							PortfolioRenderer.FillLegendTexts(data, _layer);
							return data;
						}
				}
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				// The pre-event fires before any change, so HandleDataChanged still sees the old
				// column IDs.
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				switch (paramKey)
				{
					case "DATA":
						ta.SaveObjectMemento(this);
						// The data is cloned, so the caller's object is never shared.
						_data = ((PortfolioRendererData)parameters[0]).DeepClone();
						PortfolioRenderer.Normalize(_data);
						if (_owner is Layout) // adjust fixation mode of symbols
						{
							for (int x = 0; x < _data.CategoriesX.Length; x++)
								for (int y = 0; y < _data.CategoriesY.Length; y++)
									_mapLayer.AdjustFixation(ref _data.Symbols[x, y]);
						}
						_drawObjects = _data.DrawObjectOutlines;
						_drawTransparent = _data.DrawTransparent;
						// Both columns are refreshed before the legend texts, which depend on
						// them, are built.
						BeginDraw();
						UpdateParentAttributes();
						if (_data.AdjustLegendAutomatically)
							PortfolioRenderer.FillLegendTexts(_data, _layer);
						break;
				}
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.SymbolPortfolioRenderer; }
		}

		public override int GetDataSize(object exportHints)
		{
			// Must equal what the base part and SaveData write together.
			return base.GetDataSize(exportHints) + PortfolioRenderer.GetDataSize(_data, LayerType.Point);
		}

		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			// The draw-objects flag is not written here; it belongs to the base part, which the
			// constructor reads first.
			PortfolioRenderer.SaveData(bw, _data, LayerType.Point, _owner.Project);
		}

		public override void TestRealloc(Dictionary<string, long> updates) { }

		/// <summary>
		/// Holds a deep clone of the data. MemorySize grows with the range counts and the number of
		/// cells.
		/// </summary>
		private class Memento : IMemento
		{
			public int MemorySize
			{
				get
				{
					int size = 400; // struct sizeof and strings
					size += (Data.CategoriesX.Length + Data.CategoriesY.Length) * 36;
					size += Data.CategoriesX.Length * Data.CategoriesY.Length * 176;
					return size;
				}
			}

			public PortfolioRendererData Data;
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
			_drawObjects = _data.DrawObjectOutlines;
			_drawTransparent = _data.DrawTransparent;
			UpdateParentAttributes();
		}

		public override bool LegendUpdate()
		{
			// Acts only with automatic legend text, inside the current backend transaction.
			if (_data.AdjustLegendAutomatically)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
				PortfolioRenderer.FillLegendTexts(_data, _layer);
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
			}
			return true;
		}

		public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			int ny = _data.CategoriesY.Length;
			// Each legend cell (x, y) shows _symbols[x * ny + y], the same symbol that is drawn
			// for that cell.
			return PortfolioRenderer.CreateLegendBlock(_data, _layer,
				delegate(int x, int y) { return new SymbolLegendBlock(_symbols[x * ny + y], _owner.Project, true); });
		}

		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			// Walks the matrix's own dimensions. Every bound key must be in keyRewriteTable.
			for (int x = 0; x < _data.Symbols.GetLength(0); x++)
				for (int y = 0; y < _data.Symbols.GetLength(1); y++)
				{
					if (_data.Symbols[x, y].IsBound) // heed renumbering
						_data.Symbols[x, y].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
							keyRewriteTable[Tools.GetIntKey(_data.Symbols[x, y].SymbolKey)]);
				}
			// _symbols is rebuilt so that drawing uses the rewritten keys.
			UpdateParentAttributes();
		}

		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			FinishImport(source, keyRewriteTable);
		}

		public override void UpdateReferences()
		{
			// Both columns are found again by their stored IDs.
			BeginDraw();
		}

		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;
			// The helper may change the stored symbols, so UpdateParentAttributes then rebuilds
			// _symbols from them.
			XmlElement e = PortfolioRenderer.CreateXml(xmlDoc, "symbolPortfolioRenderer", _data, LayerType.Point, (Project)_owner.Project);
			UpdateParentAttributes();
			return e;
		}
	}
}
