/*
 * Links objects of two layers whose values in a chosen column of each match, exactly or, with
 * prefix matching on, by prefix. Column IDs are the stored state; the Column objects are resolved
 * lazily from the relation's layers by CheckCols, which runs from the first constructor, the
 * FromColumn, ToColumn and IsValid getters, and CollectColumns, and which re-registers event
 * handlers each time it re-resolves. Column and layer events are turned into HandleFromChanged,
 * HandleToChanged or HandleUpdatePending calls on the owning relation. Key conversion maps a key
 * to an unsorted index, reads the formatted value there and searches the other column for it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SymeLor.GeoMarketing;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	internal class ColumnValueRelationImplementation : RelationImplementation
	{
		/// <summary>
		/// Column IDs are what CreateXml writes and CloneForNewLayers remaps; they stay usable when
		/// the cached Column objects are disposed and looked up again.
		/// </summary>
		private int _fromColumnId;
		private Column _fromColumn;
		private int _toColumnId;
		private Column _toColumn;
		/// <summary>
		/// When true, values match by prefix in both conversion directions rather than only by
		/// equality.
		/// </summary>
		private bool _prefixAllowed;

		public ColumnValueRelationImplementation(Relation rel, int fromColumn, int toColumn, bool prefixAllowed)
			: base(rel)
		{
			_fromColumnId = fromColumn;
			_toColumnId = toColumn;
			_fromColumn = _toColumn = null;
			_prefixAllowed = prefixAllowed;
			CheckCols();
		}

		public ColumnValueRelationImplementation(Project project, XmlElement element, Relation rel)
			: base(rel)
		{
			// Missing attributes fall back to 0 and false; columns are not resolved here but on
			// the first call that goes through CheckCols.
			_fromColumnId = XmlTools.ParseIntAttribute(element, "fromColumn", 0);
			_toColumnId = XmlTools.ParseIntAttribute(element, "toColumn", 0);
			_prefixAllowed = XmlTools.ParseBooleanAttribute(element, "prefixAllowed", false);
		}

		private void RegisterEvent()
		{
			// Reverted events need no action because the next CheckCols finds disposed columns and
			// re-resolves them; the other registrations all feed HandleEvent.
			EventHub.Register(HandleReverted, _relation.FromLayer_Impl, EventHub.EventType.Reverted);
			EventHub.Register(HandleReverted, _relation.ToLayer_Impl, EventHub.EventType.Reverted);
			EventHub.Register(HandleEvent, _fromColumn, EventHub.EventType.DataChanged);
			EventHub.Register(HandleEvent, _fromColumn, EventHub.EventType.DataUpdatePending);
			EventHub.Register(HandleEvent, _relation.FromLayer_Impl, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleEvent, _toColumn, EventHub.EventType.DataChanged);
			EventHub.Register(HandleEvent, _toColumn, EventHub.EventType.DataUpdatePending);
			EventHub.Register(HandleEvent, _relation.ToLayer_Impl, EventHub.EventType.ObjectsChanged);
		}

		private void DeregisterEvent()
		{
			EventHub.DeregisterAllForListener(this);
		}

		private void HandleReverted(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// IEventSource is disposed; it will be handled later by CheckCols
		}

		private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// A pending update carries no range, so it is passed on without choosing a side.
			if (type == EventHub.EventType.DataUpdatePending)
			{
				_relation.HandleUpdatePending(ta);
				return;
			}
			// The from layer or the from column is handled as a change on the from side; any
			// other sender, including the to column, as a change on the to side.
			if (sender == _relation.FromLayer_Impl || sender == _fromColumn)
			{
				EventHub.ObjectRange range;
				// Without a range argument the whole layer counts as changed: physical and logical
				// indices from 0 to count minus one and keys from 0 to the maximum key, so a layer
				// of 10 objects gives 0..9 for both index ranges.
				if (args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange))
					range = new EventHub.ObjectRange(0, _relation.FromLayer_Impl.PhysicalObjectCount_Impl - 1, 0, _relation.FromLayer_Impl.LogicalObjectCount_Impl - 1, 0, _relation.FromLayer_Impl.GetMaximumKey_Impl());
				else
					range = (EventHub.ObjectRange) args[0];
				_relation.HandleFromChanged(ta, postEvent, range);
			}
			else
			{
				EventHub.ObjectRange range;
				if (args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange))
					range = new EventHub.ObjectRange(0, _relation.ToLayer_Impl.PhysicalObjectCount_Impl - 1, 0, _relation.ToLayer_Impl.LogicalObjectCount_Impl - 1, 0, _relation.ToLayer_Impl.GetMaximumKey_Impl());
				else
					range = (EventHub.ObjectRange) args[0];
				_relation.HandleToChanged(ta, postEvent, range);
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			DeregisterEvent();
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Properties

		public Layer FromLayer
		{
			get
			{
				return _relation.FromLayer_Impl;
			}
		}

		public Layer ToLayer
		{
			get
			{
				return _relation.ToLayer_Impl;
			}
		}

		internal Column FromColumn
		{
			get { CheckCols(); return _fromColumn; }
		}

		internal Column ToColumn
		{
			get { CheckCols(); return _toColumn; }
		}

		public override bool IsValid
		{
			get
			{
				CheckCols();
				return _fromColumn != null && _toColumn != null;
			}
		}

		private void CheckCols()
		{
			// Re-resolving happens only when either cached column is missing or disposed, and then
			// both are looked up again; handlers are removed first so registering again does not
			// duplicate them. An ID that no longer resolves leaves its field null, which makes
			// IsValid false.
			if (_fromColumn == null || _fromColumn.IsDisposed || _toColumn == null || _toColumn.IsDisposed)
			{
				DeregisterEvent();
				_fromColumn = _relation.FromLayer_Impl.GetColumnByID(_fromColumnId) as Column;
				_toColumn = _relation.ToLayer_Impl.GetColumnByID(_toColumnId) as Column;
				RegisterEvent();
			}
		}
		#endregion

		public override IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey)
		{
			if (IsValid)
			{
				// The from key is turned into an unsorted object index to read the column's
				// formatted text, and matching to-column indices are turned back into keys.
				string value = _fromColumn.GetFormattedValue( FromLayer.GetUnsortedObjectIndex(fromKey) );
				IEnumerable<int> results;
				// With prefix matching the search is left to the to column's FindValue_Prefix;
				// otherwise a one-entry set feeds the exact search.
				if (_prefixAllowed)
					results = _toColumn.FindValue_Prefix(value);
				else
				{
					Dictionary<string, bool> values = new Dictionary<string, bool>();
					values[value] = true;
					results = _toColumn.FindValues_Exact(values);
				}
				foreach (int i in results)
					yield return ToLayer.UnsortedIndexToKey_Impl(i);
			}
		}

		public override IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey)
		{
			if (IsValid)
			{
				Dictionary<string, bool> values = new Dictionary<string, bool>();
				string value = _toColumn.GetFormattedValue( ToLayer.GetUnsortedObjectIndex(toKey) );
				values[value] = true;
				// In this direction the from value must be a prefix of the to value, so every
				// leading substring is added: for "abc" the set holds "abc", "a" and "ab", and one
				// exact search covers all of them.
				if (_prefixAllowed)
					for (int i = 1; i < value.Length; i++)
						values[value.Substring(0, i)] = true;
				int[] results = _fromColumn.FindValues_Exact(values);
				foreach (int i in results)
					yield return FromLayer.UnsortedIndexToKey_Impl(i);
			}
		}

		public override ILayer[] ReferencedLayers
		{
			get
			{
				return new ILayer[] { FromLayer, ToLayer };
			}
		}

		public override void CreateXml(Project project, XmlElement parent, bool saveBlocks)
		{
			// Only the IDs and the flag are saved; the XML constructor reads the same three
			// attribute names.
			parent.SetAttribute("fromColumn", XmlTools.Format(_fromColumnId));
			parent.SetAttribute("toColumn", XmlTools.Format(_toColumnId));
			parent.SetAttribute("prefixAllowed", XmlTools.Format(_prefixAllowed));
		}

		public override RelationType Type
		{
			get { return RelationType.ColumnValue; }
		}

		internal override bool CanCloneForNewLayers { get { return true; } }

		internal override RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation)
		{
			ILayer fromLayer = this.FromLayer;
			int oldFromColId = _fromColumnId;
			// Each side is looked up among the replaced layers; when found and a column-key map
			// exists for that position holding the ID, the mapped ID is used, so with 5 mapped to
			// 9 the clone refers to column 9. IDs without an entry are kept unchanged.
			int idx = Array.IndexOf<ILayer>(settings.OldLayers, fromLayer);
			if (idx >= 0)
			{
				fromLayer = settings.NewLayers[idx];
				if (settings.ColKeys != null && settings.ColKeys[idx].ContainsKey(_fromColumnId))
					oldFromColId = settings.ColKeys[idx][_fromColumnId];
			}

			ILayer toLayer = this.ToLayer;
			int oldToColId = _toColumnId;
			idx = Array.IndexOf<ILayer>(settings.OldLayers, toLayer);
			if (idx >= 0)
			{
				toLayer = settings.NewLayers[idx];
				if (settings.ColKeys != null && settings.ColKeys[idx].ContainsKey(_toColumnId))
					oldToColId = settings.ColKeys[idx][_toColumnId];
			}

			// The new relation supplies the layers, and the constructor's CheckCols resolves the
			// IDs against them.
			return new ColumnValueRelationImplementation(newRelation, oldFromColId, oldToColId, _prefixAllowed);
		}

		internal override void CollectColumns(Dictionary<Column, bool> cols)
		{
			// A column that does not resolve is skipped.
			CheckCols();
			// Each newly added column gets the value false; columns already present keep their
			// entry.
			if (_fromColumn != null && !cols.ContainsKey(_fromColumn))
				cols[_fromColumn] = false;
			if (_toColumn != null && !cols.ContainsKey(_toColumn))
				cols[_toColumn] = false;
		}
	}
}
