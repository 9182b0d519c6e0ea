using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Rubini renderer (type 16): like the star renderer, but the location layer is optional.
	/// With a location layer every object is connected with the locations of its group value;
	/// without one (empty key, location group column -1) the objects of the map layer that share
	/// a group value are connected with each other, every pair once.
	/// </summary>
	public class RubiniRenderer : StarRenderer
	{
		public RubiniRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings) :
			base(owner, br, offset, legendSettings)
		{
		}

		public RubiniRenderer(MapLayer owner, XmlElement element) :
			base(owner, element)
		{
		}

		public override ushort Type
		{
			get { return (ushort)BuiltinLayerRendererType.RubiniRenderer; }
		}

		protected override List<Connection> CreateConnections(string locationLayerKey, int localColumnID, int locationColumnID, GeoLengthUnit unit)
		{
			if (!string.IsNullOrEmpty(locationLayerKey))
				return base.CreateConnections(locationLayerKey, localColumnID, locationColumnID, unit);

			List<Connection> result = new List<Connection>();
			Column localColumn = (Column)_layer.GetColumnByID(localColumnID);
			if (localColumn == null)
				return result;

			// group value -> object indices
			Dictionary<object, List<int>> groups = new Dictionary<object, List<int>>();
			for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
			{
				if (_layer.IsDeletedOrGrouped_Impl(i) || (localColumn.IsNullable_Impl && localColumn.IsNull_Impl(i)))
					continue;
				object value = localColumn[i];
				List<int> list;
				if (!groups.TryGetValue(value, out list))
					groups[value] = list = new List<int>();
				list.Add(i);
			}

			foreach (KeyValuePair<object, List<int>> group in groups)
			{
				List<int> members = group.Value;
				for (int a = 0; a < members.Count; a++)
				{
					Point origin = GetObjectPoint(_layer, _mapLayer, members[a]);
					for (int b = a + 1; b < members.Count; b++)
						result.Add(CreateConnection(members[a], origin, GetObjectPoint(_layer, _mapLayer, members[b]), group.Key, unit));
				}
			}
			return result;
		}

		public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
		{
			RubiniRenderer copy = new RubiniRenderer((MapLayer)forMapLayer, null, -1, null);
			copy.SetParameter("DATA", _data);
			return copy;
		}

		public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
		{
			return CreateXml("rubiniRenderer", xmlDoc, saveBlocks, exportHints);
		}
	}
}
