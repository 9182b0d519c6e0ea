using System;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Formulas;
using System.Reflection;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Column: IColumn, IUndoSubject, IMetadataOwner, IEventSource
	{
		/// <summary>
		/// Converts the given formula by replacing column keys by codes. Column keys that are not
		/// contained in the map are converted to '???'.
		/// </summary>
		/// <param name="columnKeys">Map of column keys from the source project to column
		/// keys of the corresponding columns in target project</param>
		/// <param name="newLayer">The target layer</param>
		public string TransferFormula(Dictionary<string, string> columnKeys, ILayer newLayer)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			
			// Even a pure read runs inside a transaction, so the read lock is released by the
			// commit in finally.
			_layer.StartAndGetTransaction(null);

			try
			{
				_layer.ReadLock();

				string s = _formulaString;
				int i = s.IndexOf('[');

				while (i >= 0)
				{
					// The search starts at i, so a ']' that comes before the first '[' is skipped.
					// A missing ']' ends the conversion and leaves the rest of the string untouched.
					int j = s.IndexOf(']', i);

					if (j < i)
					{
						break;
					}

					string key = s.Substring(i + 1, j - i - 1);

					try
					{
						if (columnKeys.ContainsKey(key))
						{
							// The map values must be integer column keys. A value that is not a
							// number throws FormatException and is turned into '???' below.
							int index = ((Layer)newLayer).GetColumnIndex(
								int.Parse(columnKeys[key]));
							if (index < 0)
							{
								// Replace rewrites every occurrence of this bracketed key, so the
								// loop goes round once per distinct key, not per occurrence.
								s = s.Replace("[" + key + "]", "???");
							}
							else
							{
								s = s.Replace("[" + key + "]", Tools.ColumnIndexToCode(index));
							}
						}
						else
						{
							s = s.Replace("[" + key + "]", "???");
						}
					}
					catch (FormatException)
					{
						s = s.Replace("[" + key + "]", "???");
					}

					// Scanning restarts from the front. This ends only because each replacement
					// removes every '[' belonging to that key.
					i = s.IndexOf('[');
				}

				return s;
			}
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				// The finally block also runs after the catch rolls back, so both are called on
				// failure.
				_layer.CommitTransaction();
			}
		}

		/// <summary>
		/// Setup the column content from a right-side expression.
		/// </summary>
		/// <param name="formulaString">An expression to evaluate for each layer object</param>
		public void FillFromFormula(string formulaString)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			
			Transaction ta = _layer.StartAndGetTransaction("TA_FillFromFormula");

			try
			{
				_layer.WriteLock();

				// The memento is saved before parsing. A parse error can then still roll back to
				// the prior state.
				ta.SaveObjectMemento(this);

				Scanner scanner = new Scanner(formulaString);
				Parser parser = new Parser(scanner);
				parser.Layer = _layer;
				parser.Parse();

				FormulaBrick formula = parser.Result;

				if (formula == null)
				{
					// A null parse result is treated as a syntax error at position 0.
					throw new ParseException("Err_InvalidExpression", 0);
				}

				using (FormulaBrick collapsedFormula = formula.CollapseConstants())
				{
					ta.SaveObjectMemento(this);

					// The whole data block is saved once, so the per-object SetValue calls below
					// can be undone together.
					StoreAllForUndo(ta);

					// Filling from a formula replaces linked content, so the link is dropped
					// first. Otherwise a later link update would overwrite the values.
					if (IsLinkedIn)
					{
						Unlink();
					}

					if (!IsOwnerColumn && !IsIDColumn && !IsAlternativeOwnerColumn)
					{
						AggregationMode = ColumnAggregationMode.NoAggregation;
					}

					Progress progress = new Progress(
						"Progress_EvaluateFormula",
						0, _layer.PhysicalObjectCount_Impl, 0, false);
					
					EventProgressParam progressParam = ((IProgress)_layer.Project.Backend).CreateProgress(progress);
					progressParam.FireStart();

					try
					{
						// Every object is evaluated before any is written, so a formula that reads
						// this column (its sum, say) sees the values from before the fill.
						object[] values = new object[_layer.PhysicalObjectCount_Impl];
						for (int i = 0; i < values.Length; i++)
						{
							progressParam.FireStep(i);
							// Deleted or grouped objects keep their stored values and are not
							// evaluated.
							if (!_layer.IsDeletedOrGrouped_Impl(i))
								values[i] = this.ConvertToColumnType(collapsedFormula.Evaluate(i));
						}
						for (int i = 0; i < values.Length; i++)
							if (!_layer.IsDeletedOrGrouped_Impl(i))
								SetValue(i, values[i], ta);
					}
					finally
					{
						// Reset runs even if an evaluation throws, so the progress display never
						// stays open.
						progressParam.FireReset();
					}
				}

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
		/// This property provides means to associate an alpha-numerical formula with the column. The
		/// application that uses the component must assign a formula to the column before applying
		/// this property because this property updates the column according to the formula.
		/// </summary>
		public string FormulaString
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				
				_layer.StartAndGetTransaction(null);

				try
				{
					_layer.ReadLock();

					return _layer.ResolveFormulaColumns(_formulaString);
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
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				
				Transaction ta = _layer.StartAndGetTransaction("TA_ChangeFormula");

				try
				{
					_layer.WriteLock();

					EventHub.FireEvent(ta, this, EventHub.EventType.FormulaChanged, false);
					ta.SaveObjectMemento(this);

					// Null is stored as an empty formula, so _formulaString is never null after
					// this setter.
					_formulaString = (value == null ? "" : value);

					if (UseFormula)
					{
						// Passing true makes CreateFormula reject DateTime columns and circular
						// references by throwing. The catch below then rolls the change back.
						CreateFormula(true);
						if (_formula != null)
						{
							EventHub.Register(new EventHub.Listener(FormulaUpdateHandler), _formula);
						}
						// Index -1 marks every object for recomputation when the cookie is
						// resolved.
						ta.UpdateCookie.MarkForUpdate(this, -1);
					}

					foreach (Column col in ThisColumnAbove)
					{
						string newFormula = _layer.NormalizeFormula(_formulaString);

						// A column above gets the formula only if it accepts it without error. A
						// failing one keeps its old formula instead of aborting the whole change.
						if (col.TestFormula(newFormula) == null)
						{
							col.FormulaString = newFormula;
						}
					}

					EventHub.FireEvent(ta, this, EventHub.EventType.FormulaChanged, true);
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
		/// Tests the given formula without setting the column's formula.
		/// </summary>
		/// <param name="formulaString"></param>
		/// <returns>A <see cref="ParseException"/> if the specified formula
		/// cannot be used as the formula of the column.</returns>
		public ParseException TestFormula(string formulaString)
		{
			if (formulaString == null)
			{
				formulaString = "";
			}

			Scanner scanner = new Scanner(formulaString);
			Parser parser = new Parser(scanner);
			parser.Layer = _layer;

			try
			{
				parser.Parse();
			}
			catch (ParseException e)
			{
				return e;
			}

			// The parse tree is needed only for validation. Its Position is still read below after
			// Dispose.
			parser.Result.Dispose();
			
			if (_type == ColumnType.DateTime)
			{
				return new ParseException("Err_ExpressionMustBeDateTime", parser.Result.Position);
			}

			Transaction ta = Backend.CurrentTransaction;

			foreach (KeyValuePair<int, int> item in parser.ReferencedColumns)
			{
				// A formula that references its own column is rejected directly, before the
				// indirect check.
				if (item.Key == _key)
				{
					return new ParseException("Err_CircularReference", item.Value);
				}

				Column col = (Column)_layer.GetColumnByID(item.Key);

				if (col != null && col.CreatesCircularReference(this, ta))
				{
					return new ParseException("Err_CircularReference", item.Value);
				}
			}

			return null;
		}

		private void CreateFormula(bool testIt)
		{
			Scanner scanner = new Scanner(_formulaString);
			Parser parser = new Parser(scanner);
			parser.Layer = _layer;
			parser.Parse();

			if (testIt)
			{
				if (_type == ColumnType.DateTime)
				{
					parser.Result.Dispose();
					throw new ParseException("Err_ExpressionMustBeDateTime", parser.Result.Position);
				}

				Transaction ta = Backend.CurrentTransaction;

				foreach (KeyValuePair<int, int> item in parser.ReferencedColumns)
				{
					Column col = (Column)_layer.GetColumnByID(item.Key);

					if (col != null && col.CreatesCircularReference(this, ta))
					{
						parser.Result.Dispose();
						throw new ParseException("Err_CircularReference", item.Value);
					}
				}
			}

			// The formula is stored in decoded form, which the getter resolves back through
			// ResolveFormulaColumns.
			_formulaString = parser.UncodeColumns(_formulaString);

			if (_formula != null)
			{
				_formula.Dispose();
				// The handler is deregistered right after disposing, while the old formula object
				// is still the registration key.
				EventHub.Deregister(new EventHub.Listener(FormulaUpdateHandler), _formula);
			}

			_formula = parser.Result;

			// Filter out columns for statistics
			_referencedColumns = new Dictionary<int, bool>();
			// References are collected before the cast wrappers below are added, so the wrappers
			// do not change what is recorded.
			_formula.GetReferencedColumns(_referencedColumns);

			// Convert formula to match the data type of the colum
			if ((int)Type == 0 && (int)_formula.Type() != 1) // numeric to be cast to string
			{
				_formula = new StringCastBrick(_formula);
			}
			else if ((int)Type != 0 && (int)_formula.Type() != 0) // string to be cast to numeric
			{
				List<FormulaBrick> operands = new List<FormulaBrick>();
				operands.Add(_formula);
				_formula = new ToNumberBrick(operands, 0, 0);
			}
			
			_formula = _formula.CollapseConstants();
		}

		internal IEnumerable<Column> ReferencedColumns
		{
			get
			{
				foreach (KeyValuePair<int, bool> item in _referencedColumns)
				{
					Column col = _layer.GetColumnByID(item.Key) as Column;

					if (col != null)
					{
						yield return col;
					}
				}
			}
		}

		internal void ResolveCookie(int[] indices, Transaction ta)
		{
			RefreshLinkSources();

			_isDirty = false;

			if (IsAggregatedFromBelow)
			{
				Column memberCol = _layer.MemberColumn as Column;

				UpdateAggregation(memberCol, indices, ta);
			}
			else if (IsLinkedIn)
			{
				_layer.ConnectByLink(_linkSourceLayer, ta);

				if (indices == null)
				{
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
					{
						if (!_layer.IsDeletedOrGrouped_Impl(i))
						{
							UpdateLink(i, ta);
						}
					}
				}
				else
				{
					foreach (int i in indices)
					{
						UpdateLink(i, ta);
					}
				}
			}
			else if (_formula != null)
			{
				if (indices == null)
				{
					// -1 means a full recompute of every live object.
					UpdateFormula(-1, ta);
				}
				else
				{
					foreach (int i in indices)
					{
						UpdateFormula(i, ta);
					}
				}
			}
		}

		internal bool ReferencesColumn(int columnID)
		{
			return _referencedColumns.ContainsKey(columnID);
		}

		internal bool ReferencesColumnStat(int columnID)
		{
			return _referencedColumns.ContainsKey(columnID) && _referencedColumns[columnID];
		}

		internal void UpdateFormula(int unsortedIndex, Transaction ta)
		{
			if (unsortedIndex >= 0)
			{
				object obj = _formula.Evaluate(unsortedIndex);
				SetValue(unsortedIndex, ConvertToColumnType(obj), ta);
			}
			else
			{
				// The full block is saved for undo through the current transaction, before the
				// loop overwrites values one by one.
				StoreAllForUndo(Backend.CurrentTransaction);

				Progress progress = new Progress(
					"Progress_EvaluateFormula",
					0, _layer.PhysicalObjectCount_Impl, 0, false);
				
				EventProgressParam progressParam = ((IProgress)_layer.Project.Backend).CreateProgress(progress);
				progressParam.FireStart();

				try
				{
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
					{
						progressParam.FireStep(i);
						if (!_layer.IsDeletedOrGrouped_Impl(i))
						{
							object obj = _formula.Evaluate(i);
							SetValue(i, ConvertToColumnType(obj), ta);
						}
					}
				}
				finally
				{
					progressParam.FireReset();
				}
			}
		}

		internal bool IsReferenced
		{
			get
			{
				return _isReferenced;
			}
			set
			{
				_isReferenced = value;
			}
		}

		internal unsafe void StoreAllForUndo(Transaction ta)
		{
			if (_dataOffset >= 0)
			{
				// The cast to long keeps record size times object count from overflowing int on
				// large layers.
				long sizeInBytes = RecordSize * (long)_layer.PhysicalObjectCount_Impl;

				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), sizeInBytes);
			}
		}

		internal unsafe void StoreAllReservedForUndo(Transaction ta)
		{
			if (_dataOffset >= 0)
			{
				// This covers the reserved capacity, ObjectCountHint, rather than just the objects
				// in use.
				long sizeInBytes = RecordSize * (long)_layer.ObjectCountHint;

				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), sizeInBytes);
			}
		}

		// export version, only valid during export
		internal void ExportData(
			List<ImportObjectDescription> objectOrder, ref CachedList<int> reverseObjectOrder, BinaryWriter bw)
		{
			if (_dataOffset < 0)
			{
				return;
			}
			
			// Owner, alternative owner and nullable columns fill gaps with 0xFF bytes, which read
			// back as null. Other columns are padded with zeros.
			if (IsOwnerColumn || IsAlternativeOwnerColumn || _nullable)
			{
				// Store 0xFF representation of null values for owner and alt-owner columns and nullable columns.
				((Project)_layer.Project).ExportBlock(
					bw.BaseStream, objectOrder, RecordSize, _dataOffset, true, 255, _layer.Key);
			}
			else
			{
				((Project)_layer.Project).ExportBlock(
					bw.BaseStream, objectOrder, RecordSize, _dataOffset, true, 0, _layer.Key);
			}
			
			if (_indexed)
			{
				// The reverse order is built lazily and returned through ref, so several indexed
				// columns in one export share a single list.
				if (reverseObjectOrder == null)
				{
					reverseObjectOrder = BuildReverseObjectOrder(objectOrder);
				}
				_lookupIndex.ExportTo(bw.BaseStream, objectOrder.Count, reverseObjectOrder);
			}
		}

		/// <summary>
		/// Populates the given array by everage number of values falling into each class. The size of the array determines
		/// the number of classes. The classes are evenly distributed over the data range. If the column data range is [n..m]
		/// and k=classes.Length, then classes[i] will contain the number of occurences of values in the ranges
		/// [n+i*(m-n)/k..n+(i+1)*(m-n)/k[, except the last class classes[k-1], which counts occurences in ]n+(k-1)*(m-n)/k..m].
		/// </summary>
		/// <param name="classes">An array to receive the histogram. The array must be initialized to an appropriate size.</param>
		/// <param name="mapLayer">If this is set, only map items visible to the identified map layer shall be counted</param>
		/// <param name="minValue">Receives the range minimum</param>
		/// <param name="maxValue">Receives the range maximum</param>
		public void CreateHistogram(uint[] classes, IMapLayer mapLayer, out decimal minValue, out decimal maxValue)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction ta = _layer.StartAndGetTransaction(null);

			try
			{
				_layer.ReadLock(ta);

				// Counts are accumulated with ++, so stale contents from a previous call must be
				// cleared first.
				Array.Clear(classes, 0, classes.Length);
				minValue = Minimum;
				maxValue = Maximum;
				
				int k = classes.Length;
				MapLayer ml = (MapLayer)mapLayer;

				// With a map layer, the range is recomputed from the visible objects only,
				// replacing the column-wide Minimum and Maximum read above.
				if (mapLayer != null)
				{
					minValue = decimal.MaxValue;
					maxValue = decimal.MinValue;

					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
					{
						if (_layer.IsDeletedOrGrouped_Impl(i) || (_nullable && IsNull_Impl(i)) || !ml.IsObjectVisible_Impl(i))
						{
							continue;
						}
						decimal val = GetValueAsDecimal(i);
						minValue = Math.Min(minValue, val);
						maxValue = Math.Max(maxValue, val);
					}

					// MinValue starts above maxValue and is only narrowed by visible non-null
					// values, so if it is still greater nothing qualified. The classes stay all
					// zero and the out values keep the sentinels.
					if (minValue > maxValue) // no visible values
					{
						return;
					}
				}

				// Bin width is range / class count, e.g. min 10, max 30 and 4 classes give step 5,
				// so the bins start at 10, 15, 20 and 25.
				decimal step = (maxValue - minValue) / k;

				// All values are equal (or the range is empty), which would make step zero and the
				// division below fail. The range is widened by 0.1 on each side so the single
				// value falls into a middle class.
				if (step == 0)
				{
					step = 0.2M / k;
					minValue -= 0.1M;
					maxValue += 0.1M;
				}

				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || (_nullable && IsNull_Impl(i)) || (ml != null && !ml.IsObjectVisible_Impl(i)))
					{
						continue;
					}
					decimal val = GetValueAsDecimal(i);
					// The cast truncates toward zero, so with min 10 and step 5 a value of 24.9
					// lands in class 2. The maximum itself computes to k, and the clamp below
					// folds it into the last class.
					int index = (int) ((val - minValue) / step);

					if (index < 0) index = 0;
					if (index >= classes.Length) index = classes.Length-1;
					classes[index]++;
				}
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
		///  Populates the given array by the everage number of values falling into each class. The size of the array determines
		///  the number of classes. The classes are evenly distributed over the data range. If the column data range is [n, m]
		///  and k= classes.Lenght, then classes will contain the number of occurrences of values in the ranges (except the last
		///  class which counts occurences in (n + (k - 1)(m - n) / k, m). Note that column values outside of range [n, m]
		///  will not be counted.
		/// </summary>
		/// <param name="width">Number of classes into which values are divided.</param>
		/// <param name="values">Values to be analyzed.</param>
		/// <param name="minValue">Minimum value of the column.</param>
		/// <param name="maxValue">Maximum value of the column.</param>
		/// <returns>An array containing the frequency counts (the histogram data).</returns>
		internal static uint[] CreateHistogram(int width, decimal[] values, decimal minValue, decimal maxValue)
		{
			uint[] counts = new uint[width];
			// Same binning as the instance overload, but the range is supplied by the caller.
			// Values outside [minValue, maxValue] are skipped rather than clamped.
			decimal step = (maxValue - minValue) / width;

			if (step == 0)
			{
				step = 0.2M / width;
				minValue -= 0.1M;
				maxValue += 0.1M;
			}

			for (int i = 0; i < values.Length; i++)
			{
				// After a zero step the bounds were widened by 0.1, so a value equal to the
				// original single value still passes this test.
				if (values[i] < minValue || values[i] > maxValue)
				{
					continue;
				}

				decimal val = values[i];
				int index = (int)((val - minValue) / step);

				if (index < 0) index = 0;
				if (index >= counts.Length) index = counts.Length - 1;
				counts[index]++;
			}

			return counts;
		}

		internal unsafe void DuplicateBlocks(IList<ImportObjectDescription> objectOrder, ref CachedList<int> reverseObjectOrder, Column targetColumn)
		{
			KeyValuePair<string, string>[] metadataSnapshot = _metadata.GetSnapshot();
			targetColumn._metadata.RestoreState(metadataSnapshot);

			int recordSize = RecordSize;
			Project project = (Project)targetColumn.Layer.Project;

			// Number of records needed to cover 8 bytes, rounded up, e.g. record size 2 gives 4
			// and 8 or more gives 1. The allocation is at least that many records, even when
			// objectOrder is empty or small.
			int lPiecesNeeded = (8+recordSize-1) / recordSize;
			long solidDataOffset = project.AllocateBlock(
				Tools.GetIntKey(targetColumn.Layer.Key),
				(Math.Max((long)lPiecesNeeded, (long)objectOrder.Count) * recordSize) + sizeof(RGX_BlockHeader));

			targetColumn._dataOffset = solidDataOffset;

			using (CacheBlockStream dataStream = new CacheBlockStream(
				project, solidDataOffset, targetColumn.Layer.Key, false, null))
			{
				// Cleanup dangling references when duplicating to a new layer
				if (IsOwnerColumn || IsAlternativeOwnerColumn)
				{
					// Caches per owner key whether the owner object still exists, so each key is
					// looked up in the owner layer only once.
					Dictionary<int, bool> ownerKeyCache = new Dictionary<int, bool>();
					bool modified = false;
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
					{
						int ownerKey = GetOwnerKey(i);
						if (ownerKey >= 0)
						{
							if (!ownerKeyCache.ContainsKey(ownerKey))
							{
								if (_ownerLayer == null)
								{
									ownerKeyCache[ownerKey] = false;
								}
								else if (_ownerLayer.GetUnsortedObjectIndex(ownerKey) < 0)
								{
									ownerKeyCache[ownerKey] = false;
								}
								else
								{
									ownerKeyCache[ownerKey] = true;
								}
							}
							if (!ownerKeyCache[ownerKey])
							{
								modified = true;
								// Owner keys that point to no existing owner object, or to no
								// owner layer at all, are cleared to -1 before the block is
								// copied. The copy then carries no dangling references.
								SetOwnerKey(i, -1, null, false);
							}
						}
					}
					// Write back cleaned column content if layer is closed.
					if (modified && !_layer.IsOpen)
					{
						// The cleared keys live in this source column. When the layer is not open
						// they are saved here, otherwise they would be lost.
						_layer.Save();
					}
					((Project)_layer.Project).ExportBlock(
						dataStream, objectOrder, recordSize, _dataOffset, false, 255, _layer.Key);
				}
				else
				{
					((Project)_layer.Project).ExportBlock(
						dataStream, objectOrder, recordSize, _dataOffset, false, 0, _layer.Key);
				}
			}

			// The lookup index is copied only if one has been stored. It is remapped through the
			// reverse order so entries point to the new object positions.
			if (_indexed && _lookupIndexOffset >= 0)
			{
				if (reverseObjectOrder == null)
				{
					reverseObjectOrder = BuildReverseObjectOrder(objectOrder);
				}
				ColumnLookupIndex index = _lookupIndex.DuplicateFor(targetColumn, reverseObjectOrder);
				targetColumn._lookupIndex = index;
				targetColumn._lookupIndexOffset = index.DataOffset;
			}

			// The target column's new data offset and index must be persisted after both blocks
			// are set up.
			targetColumn.WriteBack();
		}

		private CachedList<int> BuildReverseObjectOrder(IList<ImportObjectDescription> objectOrder)
		{
			CachedList<int> reverseObjectOrder = new CachedList<int>(Backend.CacheManager);
			reverseObjectOrder.MinimumResize(_layer.PhysicalObjectCount_Impl);
			for (int i = 0; i < objectOrder.Count; i++)
			{
				// Maps an object's position in the source layer to its position in the exported
				// order. The list is sized to the physical object count because ObjectIndex
				// addresses physical slots.
				reverseObjectOrder[objectOrder[i].ObjectIndex] = i;
			}
			return reverseObjectOrder;
		}

		/// <summary>
		/// Gets the change path of the column.
		/// </summary>
		public object[] ChangePath
		{
			get
			{
				return _changePath;
			}
		}
		
		public bool SaveForReplay(EventHub.EventType type)
		{
			// Pending-update events are not recorded for replay. Every other event type is.
			return (type != EventHub.EventType.DataUpdatePending);
		}

		#region IMetadataOwner Members

		public System.Collections.Generic.IDictionary<string, string> Metadata
		{
			get { return _metadata; }
		}

		public void BeginMetadataAccess(string key, bool writing)
		{
			Transaction ta;
			
			if (writing)
			{
				// The transaction opened here stays open until EndMetadataAccess commits it or
				// CancelMetadataAccess rolls it back. Calls must be paired.
				ta = _layer.StartAndGetTransaction("TA_ChangeMetadata");
				_layer.WriteLock(ta);

				ta.SaveObjectMemento(this);
				EventHub.FireEvent(ta, this, EventHub.EventType.MetadataChanged, false, key);
			}
			else
			{
				Transaction taRead = _layer.StartAndGetTransaction(null);
				_layer.ReadLock(taRead);
			}
		}

		public void EndMetadataAccess(string key, bool writing)
		{
			if (writing)
			{
				EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.MetadataChanged, true, key);
			}
			_layer.CommitTransaction();
		}

		public void CancelMetadataAccess(string key, bool writing)
		{
			_layer.RollbackTransaction();
		}

		#endregion

		internal bool IsNullable_Impl
		{
			get
			{
				return _nullable;
			}
		}

		/// <summary>
		/// Gets or sets the nullable flag.
		/// </summary>
		/// <value>The nullable flag. If true, individual null values on this column are supported.</value>
		public bool Nullable
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = _layer.StartAndGetTransaction(null);

				try
				{
					_layer.ReadLock(ta);

					return _nullable;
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
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = _layer.StartAndGetTransaction("TA_SetColumnNullable");

				try
				{
					_layer.WriteLock(ta);

					// Setting the current value returns before any event or memento. The finally
					// block still commits.
					if (_nullable == value)
					{
						return;
					}

					EventHub.FireEvent(ta, this, EventHub.EventType.NullableChanged, false);
					
					bool mustFireNNOCC = false;
					// The non-null count changes only when nulls actually exist and nullability is
					// being turned off.
					if (!value && _nullObjectCount != 0)
					{
						mustFireNNOCC = true;
					}

					if (mustFireNNOCC)
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, false);
					}

					ta.SaveObjectMemento(this);

					if (!value) // turn off nullables
					{
						// Make sure we have a valid undo stream before changing anything.
						StoreAllForUndo(ta);

						for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
						{
							// Only deleted objects are skipped here. Grouped objects are converted
							// too, unlike in formula evaluation.
							if (_layer.IsDeleted_Impl(i))
							{
								continue;
							}
							if (IsNull_Impl(i))
							{
								switch (Type)
								{
								case ColumnType.String:
									SetString(i, "", ta, false, true);
									break;

								case ColumnType.Integer:
									SetInteger(i, 0, ta, true);
									UpdateStatsOnUpdate(null, 0, ta);
									break;

								case ColumnType.LongInteger:
									SetLongInteger(i, 0, ta);
									UpdateStatsOnUpdate(null, 0, ta);
									break;

								case ColumnType.Float:
									SetFloatingPoint(i, 0.0, ta, true);
									UpdateStatsOnUpdate(null, 0, ta);
									break;
								
								case ColumnType.Decimal:
									SetDecimal(i, new decimal(0), ta);
									UpdateStatsOnUpdate(null, 0, ta);
									break;

								case ColumnType.DateTime:
									// Nulls in date columns become today's date, so the result
									// depends on when this runs.
									SetDateTime(i, DateTime.Today, ta);
									UpdateStatsOnUpdate(null, 0, ta);
									break;
								}
							}
						}
					}

					_nullable = value;

					// With nullability off there are no nulls. With it just turned on, none exist
					// yet.
					_nullObjectCount = 0;

					foreach (Column col in ColsAboveForFormats)
					{
						// Dependent columns above follow this column's nullability recursively,
						// each in its own nested transaction.
						col.Nullable = value;
					}

					// The MemberColumn may contain null references
					if (value && IsAggregatedFromBelow)
					{
						Column memberCol = _layer.MemberColumn as Column;
						UpdateAggregation(memberCol, null, ta);
					}

					// Fire only after all dependent columns have been updated
					if (mustFireNNOCC)
					{
						EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, true);
					}

					EventHub.FireEvent(ta, this, EventHub.EventType.NullableChanged, true);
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
		/// Returns a value indicating whether an individual value in the column is null.
		/// </summary>
		/// <remarks>
		/// The operation will always return false, if the column is
		/// not set to support null values.
		/// </remarks>
		public bool IsNull(int unsortedIndex)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			if (unsortedIndex < 0)
			{
				throw new IndexOutOfRangeException();
			}

			Transaction ta = _layer.StartAndGetTransaction(null);

			try
			{
				_layer.ReadLock(ta);
				if (!_nullable)
				{
					return false;
				}
				return IsNull_Impl(unsortedIndex);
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

		internal unsafe bool IsNull_Impl(int unsortedIndex)
		{
			if (_aggregationMode == ColumnAggregationMode.OwnerReference
				|| _aggregationMode == ColumnAggregationMode.AlternativeOwnerReference)
			{
				// Owner references use a negative key as null, whatever the column type.
				return (GetOwnerKey(unsortedIndex) < 0);
			}
			switch (_type)
			{
			case ColumnType.Integer:
				// Integer nulls are stored as int.MinValue, so that value cannot be held as real
				// data in a nullable column.
				return (GetInteger(unsortedIndex) == int.MinValue);
			case ColumnType.Float:
				return Double.IsNaN(GetFloatingPoint(unsortedIndex));
			case ColumnType.String:
				Project p = (Project)_layer.Project;
				// String records are 2 bytes per character. A first UTF-16 unit of 0xFFFF marks
				// null.
				long offset = sizeof(RGX_BlockHeader) + unsortedIndex * 2L * _length;
				ushort u = p.ReadUShort(this._dataOffset, offset, this._layer.Key);
				return (u == 0xFFFF);
			// Other types, such as Decimal and DateTime, have no null marker here and always read
			// as not null.
			default:
				return false;
			}
		}

		internal int NonNullObjectCount_Impl
		{
			get
			{
				if (_nullable)
				{
					return _layer.LogicalObjectCount_Impl - _nullObjectCount;
				}
				return _layer.LogicalObjectCount_Impl;
			}
		}

		internal ushort GetMinimumVersion(bool forExport, bool withOwners)
		{
			// The result is the highest format version any feature of this column needs, never
			// lower than 0x100.
			ushort minimumVersion = 0x100;
			
			if (this.Name.Length > 64)
			{
				minimumVersion = Math.Max(minimumVersion, (ushort)0xC00); // longer name support
			}
			if (_linkRelationKey != null)
			{
				if (forExport)
				{
					minimumVersion = Math.Max(minimumVersion, (ushort)0xC01); // link filter compatibility
				}
				else
				{
					minimumVersion = Math.Max(minimumVersion, (ushort)0xC00);
				}
			}
			if (_nullable)
			{
				// A nullable column needs 0xC00 only if it is type 0 or actually holds nulls.
				if ((int)this._type == 0 || _nullObjectCount > 0)
				{
					minimumVersion = Math.Max(minimumVersion, (ushort)0xC00);
				}
			}
			else
			{
				// A non-nullable column of any type other than 0 needs 0xC00.
				if ((int)_type != 0)
				{
					minimumVersion = Math.Max(minimumVersion, (ushort)0xC00);
				}
			}
			if (_indexed)
			{
				minimumVersion = Math.Max(minimumVersion, (ushort)0xC00);
			}
			if (_formula != null)
			{
				minimumVersion = Math.Max(minimumVersion, _formula.MinimumVersion);
			}
			if (_layer.Type == LayerType.Slave && _ownerLayer != null && _ownerLayer.Segmented)
			{
				minimumVersion = Math.Max(minimumVersion, (ushort)0xC00);
			}
			if (_aggregationMode == ColumnAggregationMode.AlternativeOwnerReference)
			{
				if (withOwners)
				{
					// The 0xD00 requirement applies only when owners are included.
					minimumVersion = Math.Max(minimumVersion, (ushort)0xD00); // mutable owner
				}
			}
			return minimumVersion;
		}

		public IColumn LinkSource
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = _layer.StartAndGetTransaction(null);

				try
				{
					_layer.ReadLock(ta);

					RefreshLinkSources();
					return _linkSource;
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

		public ILayer LinkSourceLayer
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = _layer.StartAndGetTransaction(null);

				try
				{
					_layer.ReadLock(ta);

					return _linkSourceLayer;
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

		public IRelation LinkRelation
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = _layer.StartAndGetTransaction(null);

				try
				{
					_layer.ReadLock(ta);

					return _linkRelation;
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
		/// The filter formula for this column.
		/// </summary>
		/// <remarks>
		/// The formula is expressed like a formula string used in ILayer.FilterObjects(formula) and IColumn.FormulaString.
		/// The formula returns a truth value to filter the layer objects in the source layer of the column. This property
		/// is used to set up the filter condition. It is preset with an empty string and the formula is evaluated on all
		/// objects in the source layer, so unless an explicit formula is set, all source layer objects qualify.
		/// </remarks>
		public string LinkFilterFormula
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				_layer.StartAndGetTransaction(null);

				try
				{
					_layer.ReadLock();
					if (_linkSourceLayer == null)
					{
						return _linkFilterFormulaString;
					}
					return _linkSourceLayer.ResolveFormulaColumns(_linkFilterFormulaString);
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
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = _layer.StartAndGetTransaction("TA_ChangeFormula");

				try
				{
					_layer.WriteLock();

					EventHub.FireEvent(ta, this, EventHub.EventType.ColumnLinkChanged, false);
					ta.SaveObjectMemento(this);

					// Deregister handler *before* disposing of the old formula.
					if (_linkFilterFormula != null)
					{
						// Deregistering comes before Dispose so the handler is removed while the
						// formula is still a valid key.
						EventHub.Deregister(new EventHub.Listener(RemoteLinkUpdateHandler), _linkFilterFormula);
						_linkFilterFormula.Dispose();
						_linkFilterFormula = null;
					}

					_linkFilterFormulaString = (value == null ? "":value);

					// Distinguish the case of setting the filter formula *before* the column is linked from
					// the case that the calling code is only changing the formula after linking.
					if (_linkRelation != null)
					{
						// Layer is linked to a remote layer already
						_linkFilterFormula = _linkFilterFormulaString.Equals("")
							? null
							: _linkSourceLayer.ParsePredicate(_linkFilterFormulaString);
						ta.UpdateCookie.MarkForUpdate(this, -1);
					}
					// A freshly parsed filter gets the handler. When not linked,
					// _linkFilterFormula was cleared above, so nothing is registered.
					if (_linkFilterFormula != null)
					{
						EventHub.Register(new EventHub.Listener(RemoteLinkUpdateHandler), _linkFilterFormula);
					}

					EventHub.FireEvent(ta, this, EventHub.EventType.ColumnLinkChanged, true);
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
	}
}
