using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Star renderer (type 15): connects every object of the map layer with the location (an
	/// object of the location layer) whose group column holds the same value as the object's own
	/// group column. The lines take their pen from the distance range of the connection, or, with
	/// FormatByValue, from the group value. Loading, saving, undo and the legend are in
	/// ConnectionRendererBase.
	/// </summary>
	public class StarRenderer : ConnectionRendererBase
	{
		/// <summary>
		/// One connection: the local object, its geographic end points, the distance in the
		/// renderer's length unit and the group value the two ends share.
		/// </summary>
		protected class Connection
		{
			public int LocalIndex;
			public Point Origin;
			public Point Target;
			public decimal Distance;
			public object Value;
		}

		/// <summary>
		/// The connections of the current data; null until CacheValues builds them.
		/// </summary>
		protected List<Connection> _connections;

		public StarRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner.Map.Layout, owner, br, offset, legendSettings)
		{
		}

		public StarRenderer(MapLayer owner, XmlElement element) :
			base(owner.Map.Layout, owner, element)
		{
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.StarRenderer; }
		}

		protected override void CacheValues()
		{
			if (_connections == null)
				_connections = CreateConnections(_data.LocationLayerKey, _data.LocalGroupColumnID, _data.LocationGroupColumnID, _data.LengthUnit);
		}

		protected override void Uncache()
		{
			_connections = null;
		}

		/// <summary>
		/// The geographic point a connection of the layer's object starts or ends at: the
		/// centroid of a point, the anchor point of any other object.
		/// </summary>
		protected Point GetObjectPoint(Layer layer, MapLayer mapLayer, int unsortedIndex)
		{
			if (layer.Type == LayerType.Point || mapLayer == null)
				return layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
			return mapLayer.GetGeoAnchorPoint_Impl(unsortedIndex);
		}

		/// <summary>
		/// Connects each live object with a group value to every live location of the same
		/// value. Objects without a value, or whose value does not convert to the location
		/// column's type, get no connection.
		/// </summary>
		protected virtual List<Connection> CreateConnections(string locationLayerKey, int localColumnID, int locationColumnID, GeoLengthUnit unit)
		{
			List<Connection> result = new List<Connection>();
			Layer locationLayer = string.IsNullOrEmpty(locationLayerKey) ? null : (Layer)_owner.Project.GetLayer(locationLayerKey);
			Column localColumn = (Column)_layer.GetColumnByID(localColumnID);
			if (locationLayer == null || localColumn == null)
				return result;
			Column locationColumn = (Column)locationLayer.GetColumnByID(locationColumnID);
			if (locationColumn == null)
				return result;
			MapLayer locationMapLayer = locationLayer == _locationLayer ? _locationMapLayer : null;

			// location group value -> location indices
			Dictionary<object, List<int>> locations = new Dictionary<object, List<int>>();
			for (int i = 0; i < locationLayer.PhysicalObjectCount_Impl; i++)
			{
				if (locationLayer.IsDeletedOrGrouped_Impl(i) || (locationColumn.IsNullable_Impl && locationColumn.IsNull_Impl(i)))
					continue;
				object value = locationColumn[i];
				List<int> list;
				if (!locations.TryGetValue(value, out list))
					locations[value] = list = new List<int>();
				list.Add(i);
			}

			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || (localColumn.IsNullable_Impl && localColumn.IsNull_Impl(i)))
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
				List<int> targets;
				if (value == null || Convert.IsDBNull(value) || !locations.TryGetValue(value, out targets))
					continue;
				Point origin = GetObjectPoint(_layer, _mapLayer, i);
				foreach (int target in targets)
					result.Add(CreateConnection(i, origin, GetObjectPoint(locationLayer, locationMapLayer, target), localColumn[i], unit));
			}
			return result;
		}

		protected Connection CreateConnection(int localIndex, Point origin, Point target, object value, GeoLengthUnit unit)
		{
			Connection c = new Connection();
			c.LocalIndex = localIndex;
			c.Origin = origin;
			c.Target = target;
			c.Value = value;
			c.Distance = (decimal)UnitConverter.Convert(GeoLengthUnit.Kilometer, unit, GeometryTools.GeoDistance(origin, target));
			return c;
		}

		/// <summary>
		/// The pen of a connection: the index of its value with FormatByValue, else the index of
		/// its distance range; -1 draws nothing.
		/// </summary>
		protected int GetPenIndex(Connection c)
		{
			if (_data.FormatByValue)
				return GetValueIndex(c.Value);
			return Column.GetCategoryIndex(c.Distance, _data.Categories);
		}

		protected override void Draw(DrawManager dm, DrawManagerBuffer dmBuffer, int[] sortedIndices)
		{
			InitPens(dm);
			Transformation transf = dm.Transformation;
			IProjection proj = dm.Projection;
			Point refPoint = dm.ReferencePoint;
			RectF mapRect = new RectF(dm.EffectiveMapRectangle);
			// The height (in percent, 0 to 100) bows the line through its midpoint by that share
			// of its length.
			PointF offset3D = new PointF(0, _data.Height3D / 100f);
			foreach (Connection c in _connections)
			{
				if (!_mapLayer.IsObjectVisible_Impl(c.LocalIndex))
					continue;
				int penIndex = GetPenIndex(c);
				if (penIndex < 0 || penIndex >= _pens.Count)
					continue;
				dm.ClearObject(dmBuffer);
				AddLine(dm, dmBuffer, c.Origin, c.Target, transf, proj, refPoint, offset3D, mapRect);
				dm.DrawObject(penIndex, -1, -1, dmBuffer);
			}
		}

		/// <summary>
		/// Counts the visible connections per pen (value or distance range).
		/// </summary>
		protected override void CalcCategoryCounts(int[] counts)
		{
			CacheValues();
			foreach (Connection c in _connections)
			{
				if (!_mapLayer.IsObjectVisible_Impl(c.LocalIndex))
					continue;
				int index = GetPenIndex(c);
				if (index >= 0 && index < counts.Length)
					counts[index]++;
			}
		}

		protected override string[] CreateLegendItems()
		{
			if (_data.FormatByValue)
			{
				Column column = (Column)_layer.GetColumnByID(_data.LocalGroupColumnID);
				string[] names = new string[_data.Values.Length];
				for (int i = 0; i < names.Length; i++)
					names[i] = (column == null ? Convert.ToString(_data.Values[i]) : column.Format(_data.Values[i])).Replace("\n", " ");
				return names;
			}
			return _data.CategoryCaptions;
		}

		protected override void UpdateLegendAutoText()
		{
			FillLegendTexts(_data);
		}

		/// <summary>
		/// The automatic legend texts: the group column and layer name for values, the range
		/// bounds for distances.
		/// </summary>
		private void FillLegendTexts(StarRubiniRendererData data)
		{
			if (data.FormatByValue)
			{
				Column column = (Column)_layer.GetColumnByID(data.LocalGroupColumnID);
				data.LegendTitle = column == null ? "" : column.Name;
				data.LegendSubtitle = _layer.Name;
				return;
			}
			if (data.CategoryCaptions == null || data.CategoryCaptions.Length != data.Categories.Length)
				data.CategoryCaptions = new string[data.Categories.Length];
			MapLegendElement.UpdateLegendAutoText(data.Categories, data.CategoryCaptions, null, _layer, out data.LegendTitle, out data.LegendSubtitle);
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			StarRenderer copy = new StarRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		/// <summary>
		/// DATA, LEGEND_DEFAULT_TEXTS (fills the given data), PARTITION (location layer, local and
		/// location group column, unit, partition type, bound mode, range count), PARTITION_COUNT
		/// (the same first four, then the ranges) and HISTOGRAM (the same first four, then the
		/// number of bars).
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
					case "LEGEND_DEFAULT_TEXTS":
						{
							StarRubiniRendererData data = (StarRubiniRendererData)keys[0];
							FillLegendTexts(data);
							return data;
						}
					case "PARTITION":
						{
							decimal[] distances = GetDistances(keys);
							return Column.CreatePartition(distances, (PartitionType)keys[4], (BoundInclusionMode)keys[5], (int)keys[6], null, null);
						}
					case "PARTITION_COUNT":
						{
							CategoryRange[] categories = (CategoryRange[])keys[4];
							int[] counts = new int[categories.Length];
							foreach (decimal d in GetDistances(keys))
							{
								int index = Column.GetCategoryIndex(d, categories);
								if (index >= 0)
									counts[index]++;
							}
							return counts;
						}
					case "HISTOGRAM":
						{
							decimal[] distances = GetDistances(keys);
							uint[] heights = new uint[(int)keys[4]];
							if (distances.Length == 0 || heights.Length == 0)
								return new HistogramReply(heights, 0, 0);
							decimal min = decimal.MaxValue, max = decimal.MinValue;
							foreach (decimal d in distances)
							{
								min = Math.Min(min, d);
								max = Math.Max(max, d);
							}
							foreach (decimal d in distances)
							{
								int bar = max == min ? 0 : (int)((d - min) / (max - min) * heights.Length);
								heights[Math.Min(bar, heights.Length - 1)]++;
							}
							return new HistogramReply(heights, min, max);
						}
				}
				return null;
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		/// <summary>
		/// The distances of the visible connections for the location layer, group columns and
		/// unit given as the first four keys.
		/// </summary>
		private decimal[] GetDistances(object[] keys)
		{
			List<decimal> result = new List<decimal>();
			foreach (Connection c in CreateConnections((string)keys[0], (int)keys[1], (int)keys[2], (GeoLengthUnit)keys[3]))
			{
				if (_mapLayer.IsObjectVisible_Impl(c.LocalIndex))
					result.Add(c.Distance);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Only "DATA" changes state: the memento is saved first, the pens and the location layer
		/// follow the new data and the connections are built anew at the next drawing.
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
						ta.SaveObjectMemento(this);
						_data = ((StarRubiniRendererData)parameters[0]).DeepClone();
						if (!_data.FormatByValue)
						{
							for (int i = 0; i < _data.Categories.Length; i++)
								_data.Categories[i].InclusionMode = _data.BoundInclusionMode;
						}
						_locationLayer = string.IsNullOrEmpty(_data.LocationLayerKey) ? null : (Layer)_owner.Project.GetLayer(_data.LocationLayerKey);
						UpdateLocationMapLayer(this, 0, true, null);
						UpdateParentAttributes();
						if (_data.AdjustLegendAutomatically)
							UpdateLegendAutoText();
						Uncache();
						break;
				}
				EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
			}
			catch { _owner.RollbackTransaction(); throw; }
			finally { _owner.CommitTransaction(); }
		}

		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			return CreateXml("starRenderer", xmlDoc, saveBlocks, exportHints);
		}
	}
}
