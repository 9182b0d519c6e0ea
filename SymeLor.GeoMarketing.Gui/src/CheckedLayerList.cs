/*
 * Keeps two in-memory selection records for the GUI: which layers are checked for each map, and
 * which columns are checked for each layer. CheckedLayerList holds one entry per map key, each
 * with a collection of checked layers, and answers check-state queries by comparing Key values.
 * CheckedColumnList stores column keys under layer keys. It can write these keys to a stream and
 * read them back as an ordered run of BinaryFormatter values. Once the list grows to a fixed
 * limit, it prunes entries whose layers are missing from the open project. Every lookup is a
 * linear scan by Key.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using GeoMarketing = SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	#region CheckedLayerListEntry
	internal class CheckedLayerListEntry
	{
		#region Private Fields

		private Api.Map _Map;
		/// <summary>
		/// The collection passed in is stored as-is, not copied, so later AddCheckedLayer and
		/// RemoveCheckedLayer calls change the caller's collection object too.
		/// </summary>
		private Collection<Api.Layer> _CheckedLayers;

		#endregion Private Fields

		#region Constructor

		public CheckedLayerListEntry(Api.Map map, Collection<Api.Layer> checkedLayers)
		{
			_Map = map;
			_CheckedLayers = checkedLayers;
		}

		#endregion Constructor

		#region Properties

		public Api.Map Map
		{
			get { return _Map; }
			set { _Map = value; }
		}

		public Collection<Api.Layer> CheckedLayers
		{
			get { return _CheckedLayers; }
			set { _CheckedLayers = value; }
		}

		#endregion Properties
	}
	#endregion CheckedLayerListEntry

	#region CheckedLayerList
	internal class CheckedLayerList
	{
		#region Private Fields

		/// <summary>
		/// Holds one entry per map key, because AddMap ignores maps that are already present.
		/// </summary>
		private Collection<CheckedLayerListEntry> _CheckedLayerList = new Collection<CheckedLayerListEntry>();

		#endregion Private Fields

		#region Constructor

		public CheckedLayerList()
		{
		}
		#endregion Constructor

		#region Custom Methods

		internal bool MapExists(Api.Map map)
		{
			for (int i = 0; i < _CheckedLayerList.Count; i++)
			{
				if (_CheckedLayerList[i].Map.Key == map.Key)
				{
					return true;
				}
			}
			return false;
		}

		internal void AddMap(Api.Map map, Collection<Api.Layer> chkLayers)
		{
			if (!MapExists(map))
			{
				_CheckedLayerList.Add(new CheckedLayerListEntry(map, chkLayers));
			}
		}

		/// <summary>
		/// Ignored when the map has no entry yet, so AddMap must come first. A layer with the same
		/// Key already in the entry is not added twice.
		/// </summary>
		internal void AddCheckedLayer(Api.Map map, Api.Layer layer)
		{
			int listIndex = FindMap(map);
			if (listIndex != -1)
			{
				if (FindCheckedLayer(listIndex, layer) == -1)
				{
					_CheckedLayerList[listIndex].CheckedLayers.Add(layer);
				}
			}
		}

		internal void RemoveCheckedLayer(Api.Map map, Api.Layer layer)
		{
			int listIndex = FindMap(map);
			if (listIndex != -1)
			{
				int checkedLayerIndex = FindCheckedLayer(listIndex, layer);
				if (checkedLayerIndex != -1)
				{
					_CheckedLayerList[listIndex].CheckedLayers.RemoveAt(checkedLayerIndex);
				}
			}
		}

		/// <summary>
		/// Replaces the entry's collection reference rather than its contents. An unknown map is
		/// ignored, not added.
		/// </summary>
		internal void SetCheckedLayers(Api.Map map, Collection<Api.Layer> checkedLayers)
		{
			int listIndex = FindMap(map);
			if (listIndex != -1)
			{
				_CheckedLayerList[listIndex].CheckedLayers = checkedLayers;
			}
		}

		/// <summary>
		/// Both a map with no entry and a layer absent from the map's collection give Unchecked.
		/// Indeterminate is never returned.
		/// </summary>
		internal CheckState GetCheckState(Api.Map map, Api.Layer layer)
		{
			int listIndex = FindMap(map);
			if (listIndex != -1)
			{
				if (FindCheckedLayer(listIndex, layer) != -1)
				{
					return CheckState.Checked;
				}
				else
				{
					return CheckState.Unchecked;
				}
			}
			else
			{
				return CheckState.Unchecked;
			}
		}

		internal void Clear()
		{
			_CheckedLayerList.Clear();
		}

		private int FindCheckedLayer(int entryIndex, Api.Layer layer)
		{
			// An index outside the list gives -1, the same result as a layer that is not found.
			if ((entryIndex >= 0) && (entryIndex < _CheckedLayerList.Count))
			{
				for (int i = 0; i < _CheckedLayerList[entryIndex].CheckedLayers.Count; i++)
				{
					if (_CheckedLayerList[entryIndex].CheckedLayers[i].Key == layer.Key)
					{
						return i;
					}
				}
			}
			return -1;
		}

		private int FindMap(Api.Map map)
		{
			for (int i = 0; i < _CheckedLayerList.Count; i++)
			{
				if (_CheckedLayerList[i].Map.Key == map.Key)
				{
					return i;
				}
			}
			return -1;
		}
		#endregion Custom Methods
	}
	#endregion CheckedLayerList

	#region CheckedColumnList
	internal class CheckedColumnList
	{
		private class ListEntry
		{
			#region Private Fields

			private string _LayerKey = "";
			private Collection<string> _ColumnKeys = new Collection<string>();

			#endregion Private Fields

			#region Constructor

			public ListEntry(string layerKey)
			{
				_LayerKey = layerKey;
			}
			#endregion Constructor

			#region Properties

			public string LayerKey
			{
				get { return _LayerKey; }
			}

			public Collection<string> ColumnKeys
			{
				get { return _ColumnKeys; }
			}
			#endregion Properties

			#region Custom Methods

			public bool ColumnExists(Api.Column column)
			{
				return _ColumnKeys.Contains(column.Key);
			}
			#endregion Custom Methods
		}

		private sealed class PrimitiveOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(int).FullName)
				{
					return typeof(int);
				}
				throw new SerializationException("Unexpected type in stream: " + typeName);
			}
		}

		#region Private Fields

		/// <summary>
		/// Lookups return the first entry whose layer key matches.
		/// </summary>
		private Collection<ListEntry> _List = new Collection<ListEntry>();

		#endregion Private Fields

		#region Constants

		/// <summary>
		/// Once the list reaches this count, every further new entry triggers CompressList.
		/// </summary>
		private const int MAX_ENTRY_COUNT = 1000;

		private const string SECTION_ID = "CheckedInfoBrowserColumnSection";

		#endregion Constants

		#region Constructor

		public CheckedColumnList()
		{
		}
		#endregion Constructor

		#region Custom Methods

		public void LoadFromBinary(System.IO.MemoryStream ms)
		{
			try
			{
				// Cleared first, so a stream with another section id, or one that fails midway,
				// leaves an empty or partly read list instead of merging with the old contents.
				_List.Clear();

				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// The binder refuses every type the formatter asks it to bind except Int32. The stream is
				// expected to hold only the strings and ints written by SaveToBinary.
				bFormatter.Binder = new PrimitiveOnlyBinder();

				string sectionId = (string)bFormatter.Deserialize(ms);
				if (sectionId != SECTION_ID)
				{
					return;
				}

				// The read order mirrors SaveToBinary: section id, entry count, then for each
				// entry its layer key, column count and column keys.
				int listCount = (int)bFormatter.Deserialize(ms);
				for (int i = 0; i < listCount; i++)
				{
					string layerKey = (string)bFormatter.Deserialize(ms);
					ListEntry listEntry = CreateListEntry(layerKey);
					int colCount = (int)bFormatter.Deserialize(ms);
					for (int j = 0; j < colCount; j++)
					{
						string colKey = (string)bFormatter.Deserialize(ms);
						listEntry.ColumnKeys.Add(colKey);
					}
				}
			}
			catch (System.Exception ex)
			{
				// Errors are passed to the shared handler instead of propagating to the caller.
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		public void SaveToBinary(System.IO.MemoryStream ms)
		{
			try
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

				// Written first so that LoadFromBinary can stop on a stream that does not start
				// with this id.
				bFormatter.Serialize(ms, SECTION_ID);
				bFormatter.Serialize(ms, _List.Count);
				foreach (ListEntry listEntry in _List)
				{
					bFormatter.Serialize(ms, listEntry.LayerKey);
					bFormatter.Serialize(ms, listEntry.ColumnKeys.Count);
					foreach (string colKey in listEntry.ColumnKeys)
					{
						bFormatter.Serialize(ms, colKey);
					}
				}
			}
			catch (System.Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// A new layer starts with every column it currently has marked as checked. An existing
		/// entry is left unchanged.
		/// </summary>
		public void AddLayer(Api.Layer layer)
		{
			if (!LayerExists(layer))
			{
				ListEntry listEntry = CreateListEntry(layer.Key);
				for (int i = 0; i < layer.Columns.Count; i++)
				{
					AddColumn(layer.Columns[i], listEntry);
				}
			}
		}

		/// <summary>
		/// Returns columns in stored key order and skips keys the layer no longer has, without
		/// removing them; SyncWith does that pruning. An unknown layer gives an empty collection.
		/// </summary>
		public Collection<Api.Column> GetColumns(Api.Layer layer)
		{
			Collection<Api.Column> columns = new Collection<Api.Column>();
			ListEntry listEntry = FindListEntry(layer);
			if (listEntry != null)
			{
				foreach (string colKey in listEntry.ColumnKeys)
				{
					if (layer.Columns.Exist(colKey))
					{
						columns.Add(layer.Columns[colKey]);
					}
				}
			}
			return columns;
		}

		/// <summary>
		/// Takes effect only when the column's layer already has an entry, for example one created
		/// by AddLayer.
		/// </summary>
		public void AddColumn(Api.Column column)
		{
			ListEntry listEntry = FindListEntry(column.Layer);
			if (listEntry != null)
			{
				AddColumn(column, listEntry);
			}
		}

		public void RemoveColumn(Api.Column column)
		{
			ListEntry listEntry = FindListEntry(column.Layer);
			if (listEntry != null)
			{
				RemoveColumn(column, listEntry);
			}
		}

		public bool ColumnExists(Api.Column column)
		{
			ListEntry listEntry = FindListEntry(column.Layer);
			return ((listEntry != null) && (listEntry.ColumnExists(column)));
		}

		public bool LayerExists(Api.Layer layer)
		{
			return FindListEntry(layer) != null;
		}

		public void SyncWith(Api.Layer layer)
		{
			ListEntry listEntry = FindListEntry(layer);
			if (listEntry == null)
			{
				return;
			}

			for (int i = 0; i < listEntry.ColumnKeys.Count; i++)
			{
				if (!layer.Columns.Exist(listEntry.ColumnKeys[i]))
				{
					listEntry.ColumnKeys.RemoveAt(i);
					// Stepping back re-examines the element that shifted into slot i. Example:
					// with keys a, b, c where b is missing, b is removed at index 1, i drops to 0
					// and then rises to 1, which now holds c.
					i--;
				}
			}
		}

		private ListEntry CreateListEntry(string layerKey)
		{
			ListEntry listEntry = new ListEntry(layerKey);
			_List.Add(listEntry);
			// Example: with 999 entries, adding one makes 1000 and runs CompressList. If nothing
			// is pruned, each further add runs it again.
			if (_List.Count >= MAX_ENTRY_COUNT)
			{
				CompressList();
			}

			return listEntry;
		}

		private void CompressList()
		{
			// With no project open, nothing is pruned, so the list can grow past the limit.
			if (GuiManager.RegioApplication.IsProjectOpen)
			{
				for (int i = 0; i < _List.Count; i++)
				{
					if (!GuiManager.RegioApplication.Project.Layers.Exist(_List[i].LayerKey))
					{
						_List.RemoveAt(i);
						// Uses the same step-back as SyncWith, so no entry is skipped after a
						// removal.
						i--;
					}
				}
			}
		}

		private ListEntry FindListEntry(Api.Layer layer)
		{
			foreach (ListEntry listEntry in _List)
			{
				if (listEntry.LayerKey == layer.Key)
				{
					return listEntry;
				}
			}
			return null;
		}

		private void AddColumn(Api.Column column, ListEntry listEntry)
		{
			if (!listEntry.ColumnExists(column))
			{
				listEntry.ColumnKeys.Add(column.Key);
			}
		}

		private void RemoveColumn(Api.Column column, ListEntry listEntry)
		{
			if (listEntry.ColumnExists(column))
			{
				// Collection.Remove drops only the first equal key.
				listEntry.ColumnKeys.Remove(column.Key);
			}
		}
		#endregion Custom Methods
	}
	#endregion CheckedColumnList
}
