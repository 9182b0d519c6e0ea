/*
 * Draws a point layer either as single point symbols or as cluster symbols, depending on the map
 * scale and on how densely the points lie in layout space. Settings live in one
 * ClusterRendererData object that is stored as a BinaryFormatter blob, both in binary files
 * (length-prefixed) and in XML (Base64). Every change of that data goes through
 * UpdateParentAttributes, which rebuilds the symbol list that Draw, hit tests and the legend index
 * into. Edits made through SetParameter run inside a transaction with a memento, so undo can
 * restore the earlier data. Registered events trigger a redraw only while this is the map layer's
 * active, visible renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Cluster renderer (type 21) of point layers: the visible points are grouped into layout
	/// cells, each the square around its first point reaching twice the largest cluster symbol
	/// size to each side; a cell with at least
	/// MinElementCount points is drawn as one cluster symbol with its element count (or the sum
	/// of the cluster column) as text, coloured and sized by the class of its share of the
	/// largest cluster. Points in other cells, and all points below the visible scale limit,
	/// get the single point symbol. _symbols holds the single point symbol at 0 and the cluster
	/// symbol of class k at 1 + k.
	/// </summary>
	public class ClusterRenderer : SymbolRendererBase
	{
		private ClusterRendererData _data;

		public ClusterRenderer(MapLayer owner, BinaryReader br, long offset) :
			base(owner.Map.Layout, owner, br, offset)
		{
			_layer = owner.Layer;
			_data = new ClusterRendererData();
			if (br != null)
			{
				// Reads a boolean, then an Int32 byte count, then that many bytes of serialized
				// data; SaveData writes the count and the bytes.
				_drawObjects = br.ReadBoolean();
				_data = FromBytes(br.ReadBytes(br.ReadInt32()));
			}
			UpdateParentAttributes();
		}

		public ClusterRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner)
		{
			_data = FromBytes(Convert.FromBase64String(element.GetAttribute("data")));
			UpdateParentAttributes();
			_writeBackInternalOffset = 1;
		}

		private static ClusterRendererData FromBytes(byte[] bytes)
		{
			return (ClusterRendererData)new BinaryFormatter().Deserialize(new MemoryStream(bytes));
		}

		private byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, _data);
			return ms.ToArray();
		}

		/// <summary>
		/// Rebuilds _symbols from _data and must run after any change of _data. For example, with
		/// MinClusterSymbolSize 4, MaxClusterSymbolSize 12 and limit 0.5, the class symbol gets
		/// size 8. Classes beyond SymbolColors keep the cluster symbol's own colour.
		/// </summary>
		private void UpdateParentAttributes()
		{
			_symbols.Clear();
			_symbols.Add(_data.SinglePointSymbol);
			for (int k = 0; k < _data.ScaleLimits.Length; k++)
			{
				SymbolDescription sym = _data.ClusterSymbol;
				sym.Size = _data.MinClusterSymbolSize + (_data.MaxClusterSymbolSize - _data.MinClusterSymbolSize) * _data.ScaleLimits[k];
				if (k < _data.SymbolColors.Length)
				{
					sym.Color = sym.VariableColor = _data.SymbolColors[k];
					sym.UsesOriginalColor = false;
				}
				_symbols.Add(sym);
			}
		}

		/// <summary>
		/// Only the single point symbol is written back, because the cluster symbols are derived
		/// from _data.
		/// </summary>
		protected override void UpdateChildAttributes()
		{
			_data.SinglePointSymbol = _symbols[0];
		}

		protected override bool UsesColumn(int columnID)
		{
			return _data.ColumnID == columnID;
		}

		public override void InitDependencies()
		{
			base.InitDependencies();
			if (_layer != null)
			{
				EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged);
				EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
				EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
				// Listening to its own RendererDataChanged makes SetParameter edits trigger a
				// redraw.
				EventHub.Register(HandleEvents, this, EventHub.EventType.RendererDataChanged);
			}
		}

		private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// Ignores events unless the map layer exists, is not deleted, is visible at the
			// current scale and uses this renderer.
			if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
				return;
			RedrawOnEvent(ta, postEvent, args);
		}

		public override void Dispose()
		{
			EventHub.DeregisterAllForListener(this);
			base.Dispose();
		}

		/// <summary>Hit tests and selection marks use the single point symbol.</summary>
		protected override int GetSymbolIndex(int objectIndex)
		{
			return 0;
		}

		public override void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices)
		{
			bool[] initialized = null;
			float scale = Map.CalcScale(drawManager.Projection, drawManager.Transformation, drawManager.ReferencePoint, drawManager.SkinItem, _mapLayer);
			// Below ScaleLimitForVisibleClusterSymbols, or with no class symbols, every cell falls
			// back to single point symbols.
			bool clusters = _symbols.Count > 1 && scale >= _data.ScaleLimitForVisibleClusterSymbols;
			// layout size of the largest cluster symbol: a Geo size is a layout size times the scale
			float edge = 2 * (_data.ClusterSymbol.Fixation == SizeFixationType.Geo ? _data.MaxClusterSymbolSize / scale : _data.MaxClusterSymbolSize);
			if (edge <= 0)
				edge = 1;

			// int.MinValue means no column, so each element counts as 1.
			Column column = _data.ColumnID == int.MinValue ? null : (Column)_layer.GetColumnByID(_data.ColumnID);
			// a cell is the square around its first point, so a close group is not cut by a fixed grid line
			List<PointF> seeds = new List<PointF>();
			List<List<int>> cells = new List<List<int>>();
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || !_mapLayer.IsObjectVisible_Impl(i))
					continue;
				// BinarySearch requires sortedIndices to be sorted in ascending order.
				if (sortedIndices != null && Array.BinarySearch<int>(sortedIndices, i) < 0)
					continue;
				PointF p = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(_mapLayer.GetGeoAnchorPoint_Impl(i)));
				// Linear search over all seeds: a point joins the first cell whose seed lies
				// within the reach, even if a later seed is closer.
				int c = seeds.FindIndex(seed => Math.Abs(seed.X - p.X) <= edge && Math.Abs(seed.Y - p.Y) <= edge);
				if (c < 0)
				{
					seeds.Add(p);
					cells.Add(new List<int>());
					c = cells.Count - 1;
				}
				cells[c].Add(i);
			}

			// Keyed by the cell list itself, so only cells that qualify as clusters get an entry;
			// null column values add 0.
			Dictionary<List<int>, double> values = new Dictionary<List<int>, double>();
			double maxValue = 0;
			foreach (List<int> cell in cells)
			{
				if (!clusters || cell.Count < Math.Max(1, _data.MinElementCount))
					continue;
				double value = 0;
				foreach (int i in cell)
					value += column == null ? 1 : (column.IsNullable_Impl && column.IsNull_Impl(i) ? 0 : (double)column.GetValueAsDecimal(i));
				values[cell] = value;
				maxValue = Math.Max(maxValue, value);
			}

			if (_data.LabelsVisible)
			{
				FontDescription font = _data.LabelFont;
				font.Size *= _data.LabelFontScaleFactor;
				drawManager.InitFonts(1);
				drawManager.SetupFont(0, font);
			}
			// Cells without an entry in values are drawn as their individual points with symbol 0.
			foreach (List<int> cell in cells)
			{
				double value;
				if (!values.TryGetValue(cell, out value))
				{
					InitSymbol(drawManager, ref initialized, 0);
					foreach (int i in cell)
						drawManager.DrawSymbol(_mapLayer.GetGeoAnchorPoint_Impl(i), 0);
					continue;
				}
				// Long sums keep the sum of many geo coordinates from overflowing before the
				// average is taken.
				long x = 0, y = 0;
				foreach (int i in cell)
				{
					Point g = _mapLayer.GetGeoAnchorPoint_Impl(i);
					x += g.X;
					y += g.Y;
				}
				Point center = new Point((int)(x / cell.Count), (int)(y / cell.Count));
				int k = 0;
				// With maxValue 0 the share is 1. For example, with ScaleLimits {0.25, 0.5, 1}, a
				// share of 0.4 passes 0.25 and stops at 0.5, so k is 1 and symbol 2 is drawn. The
				// last class takes every share above the second-to-last limit.
				double share = maxValue > 0 ? value / maxValue : 1;
				while (k < _data.ScaleLimits.Length - 1 && share > _data.ScaleLimits[k])
					k++;
				InitSymbol(drawManager, ref initialized, 1 + k);
				drawManager.DrawSymbol(center, 1 + k);
				if (_data.LabelsVisible)
				{
					PointF layout = drawManager.Transformation.ApplyForward(drawManager.Projection.Project(center));
					// Uses font slot 0 set up above; the value is formatted with at most two
					// decimals, for example 3 becomes "3" and 2.5 becomes "2.5".
					drawManager.DrawTextAtLayoutPoint(Point.Round(layout), 0f, value.ToString("0.##"), ContentAlignment.MiddleCenter, 0);
				}
			}
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			// Starts from default data with no reader, then goes through SetParameter so the copy
			// gets fixation adjustment, rebuilt symbols and events.
			ClusterRenderer copy = new ClusterRenderer((MapLayer)forMapLayer, null, -1);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>DATA: a deep copy of the data.</summary>
		public override object GetParameter(string paramKey, params object[] keys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// The clone keeps callers from changing the renderer's data; any other key yields
			// null.
			return paramKey == "DATA" ? _data.DeepClone() : null;
		}

		/// <summary>DATA: takes a copy of the data; symbols get the map layer's fixation.</summary>
		public override void SetParameter(string paramKey, params object[] parameters)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (paramKey != "DATA")
				return;

			Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
			try
			{
				_owner.WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
				// The memento is taken before _data is replaced, so undo restores the previous
				// data.
				ta.SaveObjectMemento(this);
				_data = ((ClusterRendererData)parameters[0]).DeepClone();
				// Fixation is adjusted to the map layer only when the owner is a Layout.
				if (_owner is Layout)
				{
					_mapLayer.AdjustFixation(ref _data.SinglePointSymbol);
					_mapLayer.AdjustFixation(ref _data.ClusterSymbol);
				}
				UpdateParentAttributes();
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.ClusterRenderer; }
		}

		public override int GetDataSize(object exportHints)
		{
			return base.GetDataSize(exportHints) + 4 + ToBytes().Length;
		}

		public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
		{
			byte[] bytes = ToBytes();
			bw.Write(bytes.Length);
			bw.Write(bytes);
		}

		public override void TestRealloc(Dictionary<string, long> updates) { }

		private class Memento : IMemento
		{
			/// <summary>
			/// A fixed estimate of 1024 bytes, whatever the size of the data.
			/// </summary>
			public int MemorySize { get { return 1024; } }
			public ClusterRendererData Data;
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
			// Symbols are rebuilt because they are derived from the restored data.
			UpdateParentAttributes();
		}

		public override bool LegendUpdate()
		{
			return true;
		}

		public override string LegendTitle
		{
			get { return _data.LegendTitle; }
			// Null becomes an empty string, so the legend's empty checks and serialization always
			// see a string.
			set { _data.LegendTitle = value ?? ""; }
		}

		public override string LegendSubtitle
		{
			get { return _data.LegendSubtitle; }
			set { _data.LegendSubtitle = value ?? ""; }
		}

		/// <summary>
		/// Title and subtitle (when not empty), then the single point symbol and the cluster
		/// symbol of the largest class, each with its legend text.
		/// </summary>
		public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
		{
			GroupLegendBlock groupBlock = new GroupLegendBlock();
			if (!string.IsNullOrEmpty(_data.LegendTitle))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.CategoryTitle, StringAlignment.Near, null));
			if (!string.IsNullOrEmpty(_data.LegendSubtitle))
				groupBlock.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.CategorySubtitle, StringAlignment.Near, null));

			TableLegendBlock tableBlock = new TableLegendBlock(2, 2, 1);
			groupBlock.AddChild(tableBlock);
			tableBlock.SetChild(0, 0, new SymbolLegendBlock(_symbols[0], _owner.Project, false));
			tableBlock.SetChild(0, 1, new TextLegendBlock(_data.LegendSinglePointSymbolLabel ?? "", LegendTextStyle.ItemText, StringAlignment.Near, null));
			// The last entry is the largest class symbol; with no ScaleLimits it is the single
			// point symbol itself.
			tableBlock.SetChild(1, 0, new SymbolLegendBlock(_symbols[_symbols.Count - 1], _owner.Project, false));
			tableBlock.SetChild(1, 1, new TextLegendBlock(_data.LegendClusterSymbolLabel ?? "", LegendTextStyle.ItemText, StringAlignment.Near, null));
			return groupBlock;
		}

		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
		{
			// Only bound symbols carry a resource key to remap; a key missing from the table makes
			// the dictionary indexer throw KeyNotFoundException.
			if (_data.SinglePointSymbol.IsBound)
				_data.SinglePointSymbol.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
					keyRewriteTable[Tools.GetIntKey(_data.SinglePointSymbol.SymbolKey)]);
			if (_data.ClusterSymbol.IsBound)
				_data.ClusterSymbol.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Symbol,
					keyRewriteTable[Tools.GetIntKey(_data.ClusterSymbol.SymbolKey)]);
			// Rebuilding lets the cluster class symbols pick up the remapped cluster symbol key.
			UpdateParentAttributes();
		}

		public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
		{
			// The XML element and path queue are not needed here; the remapping is the same as for
			// binary import.
			FinishImport(source, keyRewriteTable);
		}

		/// <summary>The element LoadData reads: the data as SaveData writes it, in Base64.</summary>
		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			if (saveBlocks)
				_writeBackInternalOffset = 1;
			XmlElement e = xmlDoc.CreateElement("clusterRenderer");
			e.SetAttribute("data", Convert.ToBase64String(ToBytes()));
			return e;
		}
	}
}
