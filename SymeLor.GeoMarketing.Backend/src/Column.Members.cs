using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The index, statistics switch, owner layer and link members of a column.
	/// </summary>
	public partial class Column
	{
		#region Memento
		internal class Memento : IMemento
		{
			public ColumnType Type;
			public string Name;
			public int Decimals;
			public int Length;
			public bool Locked;
			public bool Visible;
			public bool UseSeparator;
			public bool Multiline;
			public ColumnAggregationMode AggregationMode;
			public int DisplayWidth;
			public ContentAlignment Alignment;
			public FontDescription Font;
			public ColumnDisplayMode DisplayMode;
			public Color PositiveBarColor;
			public Color NegativeBarColor;
			public decimal ColumnSum;
			public decimal Minimum;
			public decimal Maximum;
			public string FormulaString;
			public string Prefix;
			public string Suffix;
			public bool Indexed;
			public bool Nullable;
			public int NullObjectCount;
			public string LinkRelationKey;
			public int LinkSourceColumnId;
			public Layer LinkSourceLayer;
			public string LinkFilterFormulaString;
			public KeyValuePair<string, string>[] Metadata;
			public Column ThisColumnBelow;
			public Layer OwnerLayer;

			public int MemorySize
			{
				get
				{
					// Rough estimate: a fixed overhead plus 2 bytes for each character of the
					// strings kept.
					int result = 128;
					if (Name != null) result += 2 * Name.Length;
					if (FormulaString != null) result += 2 * FormulaString.Length;
					if (LinkFilterFormulaString != null) result += 2 * LinkFilterFormulaString.Length;
					if (Metadata != null) result += 16 * Metadata.Length;
					return result;
				}
			}
		}
		#endregion

		#region Equal count partition
		/// <summary>
		/// Memo key of EqualCount_FindOptimalCut: the sub-range of sorted values (start and end
		/// index) and the number of classes it is cut into.
		/// </summary>
		internal struct EqualCountMemoKey : IEquatable<EqualCountMemoKey>
		{
			private readonly int _from;
			private readonly int _to;
			private readonly int _classCount;

			public EqualCountMemoKey(int from, int to, int classCount)
			{
				_from = from;
				_to = to;
				_classCount = classCount;
			}

			public bool Equals(EqualCountMemoKey other)
			{
				return _from == other._from && _to == other._to && _classCount == other._classCount;
			}

			public override bool Equals(object obj)
			{
				return obj is EqualCountMemoKey && Equals((EqualCountMemoKey)obj);
			}

			public override int GetHashCode()
			{
				return (_from * 397 ^ _to) * 397 ^ _classCount;
			}
		}
		#endregion

		#region Index
		/// <summary>
		/// Whether a lookup index is kept for this column. Switching it on builds the index from
		/// every live object; switching it off frees the index block.
		/// </summary>
		public bool Indexed
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _indexed;
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction("TA_ChangeColumnIndexed");
				try
				{
					_layer.WriteLock(t);
					if (value == _indexed)
						return;

					t.SaveObjectMemento(this);
					Project project = (Project)_layer.Project;
					if (value)
					{
						_lookupIndexOffset = ColumnLookupIndex.Allocate(project, _layer.PhysicalObjectCount_Impl, _layer.Key);
						_lookupIndex = ColumnLookupIndex.Create(this, _lookupIndexOffset, t);
						_lookupIndexOffset = _lookupIndex.DataOffset;
					}
					else
					{
						if (_lookupIndexOffset >= 0)
							project.DeallocateBlock(_lookupIndexOffset);
						_lookupIndexOffset = -1;
						_lookupIndex = null;
					}
					_indexed = value;
				}
				catch
				{
					_layer.RollbackTransaction();
					throw;
				}
				finally
				{
					_layer.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Called by the lookup index when its block has moved.
		/// </summary>
		internal void IndexReallocated()
		{
			if (_lookupIndex != null)
				_lookupIndexOffset = _lookupIndex.DataOffset;
		}

		/// <summary>
		/// Returns the unsorted indices of the live objects, ordered by the column value as text.
		/// </summary>
		public int[] CreateStringIndex()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction t = _layer.StartAndGetTransaction(null);
			try
			{
				_layer.ReadLock(t);
				List<int> indices = new List<int>();
				List<string> texts = new List<string>();
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i))
						continue;
					indices.Add(i);
					texts.Add(GetFormattedValue(i) ?? "");
				}
				int[] result = indices.ToArray();
				Array.Sort(texts.ToArray(), result, StringComparer.CurrentCulture);
				return result;
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		}
		#endregion

		#region Statistics
		/// <summary>
		/// Whether the statistics follow each change. Switched off during bulk imports; switching
		/// it on again recalculates them.
		/// </summary>
		public bool StatCalculationActive
		{
			get { return !_statsFixed; }
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				_statsFixed = !value;
				if (value && _type != ColumnType.String && _type != ColumnType.DateTime)
					RecalcStats();
			}
		}

		/// <summary>
		/// Recounts the null objects and recomputes the statistics. save is set when anything
		/// changed; the result tells whether the count of non-empty objects changed.
		/// </summary>
		internal bool RepairColStats(Transaction ta, ref bool save)
		{
			bool countChanged = false;
			if (_nullable)
			{
				int nullCount = 0;
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i) && IsNull_Impl(i))
						nullCount++;
				}
				if (nullCount != _nullObjectCount)
				{
					ta.SaveObjectMemento(this);
					_nullObjectCount = nullCount;
					countChanged = true;
					save = true;
				}
			}
			if (_type != ColumnType.String && _type != ColumnType.DateTime)
			{
				decimal sum = _columnSum, min = _minimum, max = _maximum;
				RecalcStats();
				if (sum != _columnSum || min != _minimum || max != _maximum)
					save = true;
			}
			return countChanged;
		}

		/// <summary>
		/// Marks the column for a recalculation at the end of the transaction.
		/// </summary>
		private void MarkDirty()
		{
			_isDirty = true;
		}
		#endregion

		#region Owner layer
		/// <summary>
		/// The key of the column, the same as ColumnID.
		/// </summary>
		internal int Key
		{
			get { return _key; }
		}

		internal Layer RevertedOwnerLayer
		{
			get { return _revertedOwnerLayer; }
			set { _revertedOwnerLayer = value; }
		}

		/// <summary>
		/// Sets the layer the values of this owner column point into.
		/// </summary>
		internal void SetOwnerLayer(Layer ownerLayer, Transaction ta)
		{
			if (ta != null)
				ta.SaveObjectMemento(this);
			_ownerLayer = ownerLayer;
		}

		/// <summary>
		/// The columns with this column's key in the owner layers above this layer.
		/// </summary>
		internal IEnumerable<Column> ThisColumnAbove
		{
			get
			{
				List<Column> result = new List<Column>();
				Column main = ThisColumnAboveInMainOwnerLayer;
				if (main != null)
					result.Add(main);
				foreach (Layer l in _layer.AlternativeOwnerLayers)
				{
					Column c = ThisColumnAboveInLayer(l);
					if (c != null && !result.Contains(c))
						result.Add(c);
				}
				return result;
			}
		}

		/// <summary>
		/// A new object starts with the empty value of the column, which moves the statistics.
		/// </summary>
		internal void HandleInsert(int unsortedIndex, Transaction ta)
		{
			ClearAt(unsortedIndex, true, ta);
			UpdateStatsOnInsert(ta);
		}

		/// <summary>
		/// Deleting an object changes the aggregated values above it.
		/// </summary>
		internal void HandleDelete(int unsortedIndex, Transaction ta)
		{
			if (_nullable && IsNull_Impl(unsortedIndex))
			{
				ta.SaveObjectMemento(this);
				_nullObjectCount--;
			}
			else if (_type != ColumnType.String && _type != ColumnType.DateTime)
			{
				UpdateStatsOnDelete(GetValueAsDecimal(unsortedIndex), ta);
			}
		}
		#endregion

		#region Links
		/// <summary>
		/// Tells whether target is among the columns this column takes its values from, directly
		/// or through links, aggregation from below or formulas.
		/// </summary>
		internal bool CreatesCircularReference(Column target, Transaction t)
		{
			return DependsOn(target, new HashSet<Column>());
		}

		private bool DependsOn(Column target, HashSet<Column> visited)
		{
			if (this == target)
				return true;
			if (!visited.Add(this))
				return false;
			if (_linkSource != null && _linkSource.DependsOn(target, visited))
				return true;
			if (IsAggregatedFromBelow && _thisColumnBelow.DependsOn(target, visited))
				return true;
			if (_formula != null)
			{
				foreach (Column c in _layer.Columns)
				{
					if (c != this && ReferencesColumn(c.ColumnID) && c.DependsOn(target, visited))
						return true;
				}
			}
			return false;
		}

		public bool LinkCreatesCircularReference(IRelation relation, IColumn linkSourceColumn, string filterFormula)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Column source = linkSourceColumn as Column;
			if (source == null)
				return false;
			return source.CreatesCircularReference(this, null);
		}

		public void LinkToSourceColumn(IRelation relation, IColumn linkSource, ColumnAggregationMode aggregationMode)
		{
			LinkToSourceColumn(relation, linkSource, aggregationMode, null);
		}

		/// <summary>
		/// Makes this column take its values from linkSource over the relation, combined by the
		/// aggregation mode, and computes them at the end of the transaction.
		/// </summary>
		public void LinkToSourceColumn(IRelation relation, IColumn linkSource, ColumnAggregationMode aggregationMode, string filterFormula)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction t = _layer.StartAndGetTransaction("TA_LinkColumn");
			try
			{
				_layer.WriteLock(t);
				Relation rel = relation as Relation;
				Column source = linkSource as Column;
				if (rel == null || source == null)
					throw new ArgumentException();
				if (LinkCreatesCircularReference(relation, linkSource, filterFormula))
					throw new ArgumentException("Err_CircularReference");

				// The link recomputes every value, so the range spans all objects.
				var area = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
				EventHub.FireEvent(t, this, EventHub.EventType.DataChanged, false, area);
				t.SaveObjectMemento(this);
				_linkRelation = rel;
				_linkRelationKey = ((IProjectMember)rel).Key;
				_linkSourceLayer = (Layer)source.Layer;
				_linkSourceColumnId = source.ColumnID;
				_linkFilterFormulaString = string.IsNullOrEmpty(filterFormula) ? null : filterFormula;
				_aggregationMode = aggregationMode;
				RefreshLinkSources();
				_layer.ConnectByLink(_linkSourceLayer, t);
				t.UpdateCookie.MarkForUpdate(this, -1);
				EventHub.FireEvent(t, this, EventHub.EventType.DataChanged, true, area);
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		}

		/// <summary>
		/// Unlinks this column; it keeps the values last computed.
		/// </summary>
		public void Unlink()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction t = _layer.StartAndGetTransaction("TA_UnlinkColumn");
			try
			{
				_layer.WriteLock(t);
				if (_linkRelation == null && string.IsNullOrEmpty(_linkRelationKey))
					return;
				t.SaveObjectMemento(this);
				_linkRelation = null;
				_linkRelationKey = null;
				_linkSourceColumnId = -1;
				_linkSourceLayer = null;
				_linkFilterFormulaString = null;
				_aggregationMode = ColumnAggregationMode.NoAggregation;
				RefreshLinkSources();
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		}

		/// <summary>
		/// The link settings as an XML document, so the link can be restored after the layers are
		/// imported again; null when the column is not linked.
		/// </summary>
		internal XmlDocument GetLinkReminder()
		{
			if (_linkRelationKey == null || _linkSourceColumnId < 0)
				return null;
			XmlDocument doc = new XmlDocument();
			XmlElement el = doc.CreateElement("linkReminder");
			el.SetAttribute("layerKey", _layer.Key);
			el.SetAttribute("columnId", XmlTools.Format(_key));
			el.SetAttribute("relation", _linkRelationKey);
			el.SetAttribute("sourceColumn", XmlTools.Format(_linkSourceColumnId));
			el.SetAttribute("aggregationMode", _aggregationMode.ToString());
			if (_linkFilterFormulaString != null)
				el.SetAttribute("filterFormula", _linkFilterFormulaString);
			doc.AppendChild(el);
			return doc;
		}

		/// <summary>
		/// Computes the value of one object from the related objects of the link source that its
		/// filter formula holds for, combined by the aggregation mode.
		/// </summary>
		private void UpdateLink(int unsortedIndex, Transaction ta)
		{
			if (_linkSource == null || _linkRelation == null)
				return;
			int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
			IEnumerable<int> sourceKeys;
			if (_layer == _linkRelation.FromLayer_Impl)
				sourceKeys = _linkRelation.ConvertObjectKeys_FromTo_Impl(key);
			else
				sourceKeys = _linkRelation.ConvertObjectKeys_ToFrom_Impl(key);

			List<int> sourceIndices = new List<int>();
			foreach (int sk in sourceKeys)
			{
				int si = _linkSourceLayer.GetUnsortedObjectIndex(sk);
				// The link's filter formula (the link dialog's condition) leaves out the objects it
				// does not hold for.
				if (si >= 0 && !(_linkSource._nullable && _linkSource.IsNull_Impl(si))
					&& (_linkFilterFormula == null || true.Equals(_linkFilterFormula.Evaluate(si))))
					sourceIndices.Add(si);
			}

			if (_type == ColumnType.String)
			{
				SetValue(unsortedIndex, sourceIndices.Count > 0 ? _linkSource.GetFormattedValue(sourceIndices[0]) : (_nullable ? null : ""), ta);
				return;
			}
			if (sourceIndices.Count == 0)
			{
				SetValue(unsortedIndex, _nullable ? null : (object)0m, ta);
				return;
			}

			decimal result;
			switch (_aggregationMode)
			{
				case ColumnAggregationMode.Sum:
				case ColumnAggregationMode.Average:
					result = 0;
					foreach (int si in sourceIndices)
						result += _linkSource.GetValueAsDecimal(si);
					if (_aggregationMode == ColumnAggregationMode.Average)
						result /= sourceIndices.Count;
					break;
				case ColumnAggregationMode.Minimum:
					result = decimal.MaxValue;
					foreach (int si in sourceIndices)
						result = Math.Min(result, _linkSource.GetValueAsDecimal(si));
					break;
				case ColumnAggregationMode.Maximum:
					result = decimal.MinValue;
					foreach (int si in sourceIndices)
						result = Math.Max(result, _linkSource.GetValueAsDecimal(si));
					break;
				case ColumnAggregationMode.Count:
					result = sourceIndices.Count;
					break;
				default:
					result = _linkSource.GetValueAsDecimal(sourceIndices[0]);
					break;
			}
			SetValue(unsortedIndex, result, ta);
		}
		#endregion
	}
}
