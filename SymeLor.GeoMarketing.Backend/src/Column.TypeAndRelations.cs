/*
 * Part of the Column class that handles its data type and its ties to other columns. The Type
 * setter rewrites every stored row into the new type inside one write transaction. It grows
 * storage when needed, saves undo data, reports progress and then passes the change on to related
 * columns. The AggregationMode members decide how a column is filled from the column below it,
 * with a circular-reference check and a cascade to the columns above. Most public members follow
 * one pattern: throw if disposed, start a transaction, take a read or write lock, roll back and
 * rethrow on failure, and commit in finally. Further helpers cover link targets, ID checks,
 * member-key lookup, per-user change events, disposal and distinct-value listing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend {
	public partial class Column : IColumn, IUndoSubject, IMetadataOwner, IEventSource {
		#region type and relations to other columns

		#region Type

		/// <summary>
		/// Reading needs only a read lock. Setting rewrites the stored values in place, so a type
		/// change is both a schema change and a bulk data rewrite, made undoable by the memento and
		/// raw undo data saved before any row is written.
		/// </summary>
		public unsafe ColumnType Type {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					return _type;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					// CommitTransaction runs in finally even after RollbackTransaction in the
					// catch, and also after the return inside try, so every StartAndGetTransaction
					// is matched by a commit call on every path.
					_layer.CommitTransaction();
				}
			}
			set {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction("TA_ChangeColumnType");
				try {
					_layer.WriteLock(t);
					// Assigning the current type does nothing, but the return still passes through
					// finally, so the transaction is committed.
					if(value == _type) {
						return;
					}

					// ID, owner and alternative owner columns keep their type; the exception
					// messages are resource keys.
					if(IsIDColumn) {
						throw new InvalidOperationException("Err_CantChangeIdColumnType");
					}

					if(IsOwnerColumn || IsAlternativeOwnerColumn) {
						throw new InvalidOperationException("Err_CantChangeOwnerColumnType");
					}

					// The range covers every physical index, every logical index and keys up to
					// the maximum, so listeners treat all data as changed. The false flag marks
					// these as before-change notifications, and the same range is reused for the
					// after-change events once conversion is done.
					EventHub.ObjectRange rng = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1, 0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());
					EventHub.FireEvent(t, this, EventHub.EventType.TypeChanged, false);
					EventHub.FireEvent(t, this, EventHub.EventType.DataChanged, false, rng);

					ColumnType oldType = _type;
					// Save memento for undo
					t.SaveObjectMemento(this);
					// Indexing is switched off for the conversion and switched back on at the very
					// end, after every row holds its new type.
					bool reindex = false;
					if(_indexed) {
						reindex = true;
						Indexed = false;
					}

					// For text, the new length is the longest formatted value of any live row,
					// never shorter than the current length. For example, a current length of 10
					// and a longest formatted value of 13 characters gives 13.
					if(value == ColumnType.Text) {
						int maxLen = _length;
						for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
							if(! _layer.IsDeleted_Impl(i)) {
								string valS = GetFormattedValue(i);
								maxLen = Math.Max(valS.Length, maxLen);
							}
						}
						_length = maxLen;
					}

					// Bytes per record are 4 for integers, 8 for floats, and for text two bytes
					// per character plus one extra character. For example, a text length of 13
					// gives 2 * 14 = 28 bytes.
					int byteLen = 0;
					switch(value) {
						case ColumnType.Integer:
							byteLen = 4;
							break;
						case ColumnType.Float:
							byteLen = 8;
							break;
						case ColumnType.Text:
							byteLen = 2 * (_length + 1);
							break;
					}

					// The required size is the row count (the larger of the physical count and the
					// hint) times the record size, plus one block header. For example, 1000 rows
					// as float need 8000 bytes plus the header. AllocationHint is called only when
					// the current block is smaller than that, and any entries it puts into rel1
					// are passed to UpdateXmlOffsets for layers stored in XML.
					long newReqLen = (long)Math.Max(_layer.PhysicalObjectCount_Impl, _layer.ObjectCountHint) * byteLen + sizeof(RGX_BlockHeader);
					long maxNewLen = ((Project)_layer.Project).GetBlockSize(_dataOffset);
					if(newReqLen > maxNewLen) {
						Dictionary<string, long> rel1 = new Dictionary<string, long>();
						AllocationHint(Math.Max(_layer.PhysicalObjectCount_Impl, _layer.ObjectCountHint), byteLen, rel1);
						if(rel1.Count > 0 && _layer.StoredInXml) {
							((Project)_layer.Project).UpdateXmlOffsets(_layer.DataOffset, _layer.Key, rel1);
						}
					}

					// The raw undo data covers the header and every physical row at the larger of
					// the old record size and the new one, so the saved bytes span whichever
					// layout the conversion writes.
					t.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)_layer.PhysicalObjectCount_Impl * Math.Max(RecordSize, byteLen));

					// Progress counts from 0 to the physical count. Cancelling throws
					// TransactionCancelledException, which reaches the outer catch and rolls back.
					// FireReset in finally clears the progress whether the loop finishes or not.
					Progress prog = new Progress("Progress_ChangeColumnType", 0, _layer.PhysicalObjectCount_Impl, 0, true);
					EventProgressParam progress = ((IProgress)_layer.Project.Backend).CreateProgress(prog);
					progress.FireStart();
					try {
						switch(value) {
							case ColumnType.Text:
								// Enhance the length first if neccessary, then convert those objects that are not deleted
								if(RecordSize < (2 * (_length + 1))) {
									// When the text records get wider than the old ones, rows are
									// rewritten from the last down to the first. Each row's wider
									// write at a lower index then cannot reach bytes of rows not
									// yet read. The step passed to FireStep still counts rows done
									// upwards.
									for(int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; i--) {
										progress.FireStep(_layer.PhysicalObjectCount_Impl - 1 - i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											// Deleted rows get an empty string, so every physical
											// slot holds a valid string in the new layout.
											SetString(i, "", t, false, false);
										}
										else {
											string s2 = GetFormattedValue(i);
											SetString(i, s2, t, false, false);
										}
									}
								}
								else {
									// The records do not grow here, so a forward pass is enough.
									for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
										progress.FireStep(i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetString(i, "", t, false, false);
										}
										else {
											string s1 = GetFormattedValue(i);
											SetString(i, s1, t, false, false);
										}
									}
								}
								// Text columns are not nullable; deleted rows hold an empty string
								// instead of a null marker.
								_nullable = false;
								break;
							case ColumnType.Integer:
								// Integer columns are nullable, with int.MinValue as the null
								// marker. That marker is written for deleted rows, NaN, unparsable
								// text, and any failure while setting the rounded value.
								_nullable = true;

								// Going from float to integer shrinks 8-byte records to 4, so a
								// forward pass is enough. Math.Round rounds halves to even, so 2.5
								// becomes 2 and 3.5 becomes 4.
								if(oldType == ColumnType.Float) {
									for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
										progress.FireStep(i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetInteger(i, int.MinValue, t, false);
										}
										else {
											double fl = GetFloatingPoint(i);
											if(double.IsNaN(fl)) {
												SetInteger(i, int.MinValue, t, false);
											}
											else {
												try {
													SetInteger(i, (int)Math.Round(fl), t, false);
												}
												catch {
													SetInteger(i, int.MinValue, t, false);
												}
											}
										}
									}
								}
								else if(RecordSize < 4) {
									// Old records narrower than 4 bytes widen, so this pass runs
									// backwards. Values are read back as strings and parsed.
									for(int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; i--) {
										progress.FireStep(_layer.PhysicalObjectCount_Impl - 1 - i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetInteger(i, int.MinValue, t, false);
										}
										else {
											string val = GetString(i);
											double valD = 0;
											// Parsing uses NumberStyles.Any with the current UI
											// culture, so that culture's separators and currency
											// symbols are accepted. Under a comma-decimal culture,
											// "1,5" parses as 1.5 and rounds to 2.
											if(double.TryParse(val, NumberStyles.Any, CultureInfo.CurrentUICulture, out valD)) {
												try {
													SetInteger(i, (int)Math.Round(valD), t, false);
												}
												catch {
													SetInteger(i, int.MinValue, t, false);
												}
											}
											else {
												SetInteger(i, int.MinValue, t, false);
											}
										}
									}
								}
								else {
									// Records that already hold 4 bytes or more are converted
									// front to back with the same parsing rules.
									for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
										progress.FireStep(i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetInteger(i, int.MinValue, t, false);
										}
										else {
											string val = GetString(i);
											double valD = 0;
											if(double.TryParse(val, NumberStyles.Any, CultureInfo.CurrentUICulture, out valD)) {
												try {
													SetInteger(i, (int)Math.Round(valD), t, false);
												}
												catch {
													SetInteger(i, int.MinValue, t, false);
												}
											}
											else {
												SetInteger(i, int.MinValue, t, false);
											}
										}
									}
								}
								break;
							case ColumnType.Float:
								// Going from integer to float widens 4 bytes to 8, so this runs
								// backwards. An int.MinValue in a nullable column becomes NaN;
								// otherwise the integer is widened exactly. _nullable is not
								// changed in this branch.
								if(oldType == ColumnType.Integer) {
									for(int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; i--) {
										progress.FireStep(_layer.PhysicalObjectCount_Impl - 1 - i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetFloatingPoint(i, double.NaN, t, false);
										}
										else {
											int intt = GetInteger(i);
											if(_nullable && intt == int.MinValue) {
												SetFloatingPoint(i, double.NaN, t, false);
											}
											else {
												SetFloatingPoint(i, intt, t, false);
											}
										}
									}
								}
								else if(RecordSize < 8) {
									// NaN is the null marker for floats; deleted and unparsable
									// rows get it.
									_nullable = true;
									for(int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; i--) {
										progress.FireStep(_layer.PhysicalObjectCount_Impl - 1 - i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetFloatingPoint(i, double.NaN, t, false);
										}
										else {
											string val = GetString(i);
											double valD = 0;
											if(double.TryParse(val, NumberStyles.Any, CultureInfo.CurrentUICulture, out valD)) {
												SetFloatingPoint(i, valD, t, false);
											}
											else {
												SetFloatingPoint(i, double.NaN, t, false);
											}
										}
									}
								}
								else {
									// Old records of 8 bytes or more do not grow, so this pass
									// runs forwards.
									_nullable = true;
									for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
										progress.FireStep(i);
										if(progress.Cancelled) {
											throw new TransactionCancelledException();
										}

										if(_layer.IsDeleted_Impl(i)) {
											SetFloatingPoint(i, double.NaN, t, false);
										}
										else {
											string val = GetString(i);
											double valD = 0;
											if(double.TryParse(val, NumberStyles.Any, CultureInfo.CurrentUICulture, out valD)) {
												SetFloatingPoint(i, valD, t, false);
											}
											else {
												SetFloatingPoint(i, double.NaN, t, false);
											}
										}
									}
								}
								break;
						}
					}
					finally {
						progress.FireReset();
					}

					// The new type is stored only after every row has been converted, so the loops
					// above read values while _type still holds the old type.
					_type = value;
					RecalcStats();
					// After-change events fire in the reverse order of the before-change events:
					// data first, then type.
					EventHub.FireEvent(t, this, EventHub.EventType.DataChanged, true, rng);
					EventHub.FireEvent(t, this, EventHub.EventType.TypeChanged, true);

					// Save update cookie for incremental update
					t.UpdateCookie.MarkForUpdate(this, -1);

					// The existing comment covers why. prevCol comes from a scan from the last
					// column towards the first. It becomes the ID of the nearest non-text column
					// before this one, or -1. For example, with [A int, B text, this, D int], D is
					// passed before this is seen, B is text, so prevCol is A's ID.
					if(oldType == ColumnType.Text) {
						// If a string column is converted into another type, we need also
						// to update the columns that get aggregated in upward direction.
						bool seen = false;
						int prevCol = -1;
						for(int i = _layer.ColumnCount - 1; i >= 0; i--) {
							Column col = _layer.GetColumn(i) as Column;
							if(col == this) {
								seen = true;
							}
							else if(seen && col.Type != ColumnType.Text) {
								prevCol = col.ColumnID;
								break;
							}
						}

						// For each column of this layer that has an owner layer,
						// AddAggregatedColumn is called on that owner layer with this column and
						// prevCol; two such columns cause two calls.
						foreach(Column C in _layer.Columns) {
							if(C.OwnerLayer != null) {
								((Layer)C.OwnerLayer).AddAggregatedColumn(this, t, prevCol);
							}
						}
					}
					else if(value == ColumnType.Text) {
						// Convert those columns to text columns that refer to this column.
						foreach(Column C in _layer.Columns) {
							// Columns whose formula refers to this column's key and for which
							// TestFormula returns a non-null result stop using their formula.
							if(C.ReferencesColumn(_key) && C.TestFormula(C.FormulaString) != null) {
								C.UseFormula = false;
							}
						}

						// If a column gets converted to text, we need to delete those columns
						// that get aggregated from this column.
						foreach(Column C in _layer.Columns) {
							if(C.OwnerLayer != null) {
								((Layer)C.OwnerLayer).RemoveColumn_Impl(this._key, false, t);
							}
						}
					}
					else {
						// if that was an 'external' column with an Excel formula ...
						foreach(Column column in ThisColumnAbove) {
							// Each column above is set through this same setter, so it runs its
							// own transaction, conversion and cascade.
							column.Type = value;
						}
					}

					// Indexing comes back only if it was on before the change.
					if(reindex) {
						Indexed = true;
					}
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		#endregion

		/// <summary>
		/// True only when a column below exists, the stored mode is a real aggregation (not none,
		/// key, owner, formula or alternative owner), and no link relation is set.
		/// </summary>
		public bool IsAggregatedFromBelow {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					return _thisColumnBelow != null && _aggregationMode != ColumnAggregationMode.NoAggregation && _aggregationMode != ColumnAggregationMode.IDColumn && _aggregationMode != ColumnAggregationMode.OwnerColumn && _aggregationMode != ColumnAggregationMode.Formula && _aggregationMode != ColumnAggregationMode.AlternativeOwnerColumn && _linkRelation == null;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		public bool ExistsBelow {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					return _thisColumnBelow != null;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// A link relation alone is not enough; LinkIsValid must also hold.
		/// </summary>
		public bool IsLinkedIn {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					return _linkRelation != null && LinkIsValid;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Collects the layer at the far end of each valid active relation that touches this layer,
		/// from either side. It then returns those layers' linked-in columns whose LinkSource is
		/// this column. The dictionary keeps each layer once, so a layer joined by two relations is
		/// scanned once.
		/// </summary>
		public IColumn[] GetLinkTargets() {
			if(_disposed) {
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction t = _layer.StartAndGetTransaction(null);
			try {
				_layer.ReadLock(t);

				Dictionary<ILayer, bool> layersToExamine = new Dictionary<ILayer, bool>();
				foreach(IRelation IR in _layer.Project.Backend.ActiveRelations) {
					Relation r = (Relation)IR;

					if(r.IsValid) {
						if(r.FromLayer == _layer) {
							if(r.ToLayer != null) {
								layersToExamine[r.ToLayer] = true;
							}
						}
						else if(r.ToLayer == _layer) {
							if(r.FromLayer != null) {
								layersToExamine[r.FromLayer] = true;
							}
						}
					}
				}

				List<IColumn> columns = new List<IColumn>();
				foreach(Layer L in layersToExamine.Keys) {
					foreach(Column C in L.Columns) {
						if(C.IsLinkedIn && C.LinkSource == this) {
							columns.Add(C);
						}
					}
				}

				return columns.ToArray();
			}
			catch {
				_layer.RollbackTransaction();
				throw;
			}
			finally {
				_layer.CommitTransaction();
			}
		}

		public bool AggregationCreatesCircularReference() {
			if(_disposed) {
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction t = _layer.StartAndGetTransaction(null);
			try {
				_layer.ReadLock(t);

				// Without a column below there is nothing to aggregate from, so the answer is
				// false.
				if(_thisColumnBelow != null) {
					return _thisColumnBelow.CreatesCircularReference(this, t);
				}

				return false;
			}
			catch {
				_layer.RollbackTransaction();
				throw;
			}
			finally {
				_layer.CommitTransaction();
			}
		}

		#region AggregationMode

		/// <summary>
		/// The reported mode can differ from the stored one. ID, owner and alternative owner
		/// columns all report NoAggregation. So do columns with a non-empty link key whose link is
		/// invalid, and filter modes with no link key.
		/// </summary>
		public ColumnAggregationMode AggregationMode {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					if(IsIDColumn || IsOwnerColumn || IsAlternativeOwnerColumn) {
						return ColumnAggregationMode.NoAggregation;
					}

					if(_linkRelationKey != null && !_linkRelationKey.Equals("") && !LinkIsValid) {
						return ColumnAggregationMode.NoAggregation;
					}

					if((_aggregationMode == ColumnAggregationMode.MostRestrictiveFilter ||
						_aggregationMode == ColumnAggregationMode.AllFilters) && _linkRelationKey == null) {
						return ColumnAggregationMode.NoAggregation;
					}

					return _aggregationMode;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
			set {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction("TA_ChangeAggregationMode");
				try {
					_layer.WriteLock(t);
					// The comparison uses the stored field, not the adjusted value the getter
					// reports.
					if(value == _aggregationMode) {
						return;
					}

					// Key, owner, alternative owner and no-aggregation modes skip the
					// circular-reference test. Every other mode except MostRestrictiveFilter is
					// tested when the column is not linked and has a column below.
					switch(value) {
						case ColumnAggregationMode.NoAggregation:
						case ColumnAggregationMode.Key:
						case ColumnAggregationMode.Owner:
						case ColumnAggregationMode.AlternativeOwner:
							break;

						default:
							if(value != ColumnAggregationMode.MostRestrictiveFilter && _linkRelation == null && _thisColumnBelow != null && _thisColumnBelow.CreatesCircularReference(this, t)) {
								throw new ArgumentException("Err_CircularReference");
							}
							break;
					}

					// Formula returns before the events and memento of this setter, leaving them
					// to UseFormula.
					if(value == ColumnAggregationMode.Formula) {
						// In order to avoid a potential multiple saving of mementos, we
						// redirect this case to the UseFormula property.

						// Yes, UseFormula is another "view and backdoor" to AggregationMode!
						UseFormula = true;
						return;
					}

					// Fire event
					EventHub.FireEvent(t, this, EventHub.EventType.AggregationModeChanged, false);

					// Save memento for undo
					t.SaveObjectMemento(this);

					// Ensure that UseFormula is false before we change the value or we'll
					// leave AggregationMode in an incorrect state.

					// This actually IS the backdoor...
					if(_aggregationMode == ColumnAggregationMode.Formula) {
						UseFormula = false;
					}

					_aggregationMode = value;

					// Try to alloc memory for _mostRestrictiveFilterColumn
					Dictionary<string, long> rel = new Dictionary<string, long>();
					// Storage is sized at the larger of the object count hint and the physical
					// count. Any entries written to rel are passed to UpdateXmlOffsets for
					// XML-stored layers.
					AllocationHint(Math.Max(_layer.ObjectCountHint, _layer.PhysicalObjectCount_Impl), rel);
					if(rel.Count > 0 && _layer.StoredInXml) {
						((Project)_layer.Project).UpdateXmlOffsets(_layer.DataOffset, _layer.Key, rel);
					}

					// Save update cookie for incremental update
					if(value != ColumnAggregationMode.NoAggregation) {
						// NoAggregation is the only mode that is not marked for an incremental
						// update.
						t.UpdateCookie.MarkForUpdate(this, -1);
					}

					// Fire event
					EventHub.FireEvent(t, this, EventHub.EventType.AggregationModeChanged, true);

					// Modify columns that get aggregated upwards from this one ...
					foreach(Column c in ThisColumnAbove) {
						// Each assignment below goes through this setter again, so the cascade
						// goes on up the chain of columns above.
						switch(value) {
							// ... if this column is not anymore aggregated upwards,
							// these columns must no longer be formulas when formula
							// would be the only resulting aggregation mode ...
							case ColumnAggregationMode.NoAggregation:
								if(c.AggregationMode == ColumnAggregationMode.Formula) {
									c.AggregationMode = ColumnAggregationMode.Sum;
								}
								break;

							// ... if this column is a formula, the aggregating column needs
							// to be one, too.
							case ColumnAggregationMode.Formula:
								// Only columns above whose own formula string passes TestFormula,
								// that is returns null, become formulas.
								if(c._formulaString != null && c.TestFormula(c._formulaString) == null) {
									c.AggregationMode = ColumnAggregationMode.Formula;
								}
								break;

							// ... for most of all other cases, simply use this column's mode ...
							default:
								// If either side is linked in through a relation, the column above
								// keeps its own mode.
								if(!c.IsLinkedIn && !IsLinkedIn) {
									c.AggregationMode = value;
								}
								break;
						}
					}
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		#endregion

		/// <summary>
		/// Reads the field directly, with no transaction or lock.
		/// </summary>
		public bool IsIDColumn {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				return _aggregationMode == ColumnAggregationMode.Key;
			}
		}

		/// <summary>
		/// Changes only the field: no transaction, memento or event. Clearing resets the mode only
		/// if it is currently Key, so other modes stay as they are.
		/// </summary>
		internal void SetIDColumn(bool value) {
			if(_disposed) {
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			if(value) {
				_aggregationMode = ColumnAggregationMode.Key;
			}
			else {
				if(_aggregationMode == ColumnAggregationMode.Key) {
					_aggregationMode = ColumnAggregationMode.NoAggregation;
				}
			}
		}

		/// <summary>
		/// The column qualifies as an ID source only if it is text and every live, non-grouped row
		/// is non-null, non-empty and unique. The first failure returns false, and a layer with no
		/// such rows returns true.
		/// </summary>
		public bool ValuesOkayForID() {
			if(_disposed) {
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			// Type opens and commits its own transaction before this method starts the one below.
			if(Type != ColumnType.Text) {
				return false;
			}

			Transaction t = _layer.StartAndGetTransaction(null);
			try {
				_layer.ReadLock(t);

				Dictionary<string, object> values = new Dictionary<string, object>();
				for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
					if(!_layer.IsDeletedOrGrouped_Impl(i)) {
						if(_nullable && IsNull_Impl(i)) {
							return false;
						}

						string k = GetString(i);
						if(k.Equals("")) {
							return false;
						}

						if(values.ContainsKey(k)) {
							return false;
						}

						values.Add(k, null);
					}
				}

				return true;
			}
			catch {
				_layer.RollbackTransaction();
				throw;
			}
			finally {
				_layer.CommitTransaction();
			}
		}

		public bool IsOwnerColumn {
			get {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					return _aggregationMode == ColumnAggregationMode.Owner;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// When disposed, this returns the stored field directly instead of opening a transaction.
		/// </summary>
		public bool IsAlternativeOwnerColumn {
			get {
				if(_disposed) {
					return _aggregationMode == ColumnAggregationMode.AlternativeOwner;
				}

				Transaction t = _layer.StartAndGetTransaction(null);
				try {
					_layer.ReadLock(t);
					return _aggregationMode == ColumnAggregationMode.AlternativeOwner;
				}
				catch {
					_layer.RollbackTransaction();
					throw;
				}
				finally {
					_layer.CommitTransaction();
				}
			}
		}

		#endregion

		//internal methods:

		#region internal Methods

		internal int[] GetMemberKeys(int[] ownerKeys, bool onlyOne) {
			// ownerKeys must be sorted ascending for Array.BinarySearch. Keys of live, non-grouped
			// rows whose owner key is found are collected; with onlyOne the scan stops at the
			// first match. The result is sorted and no transaction or lock is opened here.
			List<int> keys = new List<int>();
			for(int i = 0; i < _layer.PhysicalObjectCount_Impl; i++) {
				if(!_layer.IsDeletedOrGrouped_Impl(i)) {
					int k = GetOwnerKey(i);
					if(Array.BinarySearch(ownerKeys, k) >= 0) {
						keys.Add(_layer.UnsortedIndexToKey_Impl(i));
						if(onlyOne) {
							break;
						}
					}
				}
			}
			keys.Sort();
			return keys.ToArray();
		}

		internal void DeleteData() {
			// A negative offset means no block. Resetting it to -1 makes a second call do nothing.
			if(_dataOffset >= 0) {
				((Project)_layer.Project).DeallocateBlock(_dataOffset);
				_dataOffset = -1;
			}
		}

		#endregion

		public event ChangeEventHandler Changed {
			add {
				if(_disposed) {
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				// Handlers are kept per user in a UserEventData stored under the project ID and
				// the key "layerKey\columnKey", which is created on first subscription.
				UserEventData userObject = (UserEventData)MultiUserManager.GetUserObject(((Project)_layer.Project).ID, _layer.Key + "\\" + _key);
				if(userObject == null) {
					userObject = new UserEventData();
					MultiUserManager.SetUserObject(((Project)_layer.Project).ID, _layer.Key + "\\" + _key, userObject);
				}

				if(userObject.ChangedDelegate == null) {
					userObject.ChangedDelegate = value;
				}
				else {
					userObject.ChangedDelegate += value;
				}
			}
			remove {
				if(_disposed) {
					// Removing a handler after disposal is ignored instead of throwing.
					return;
				}

				UserEventData userObject = (UserEventData)MultiUserManager.GetUserObject(((Project)_layer.Project).ID, _layer.Key + "\\" + _key);
				if(userObject == null || userObject.ChangedDelegate == null) {
					return;
				}

				userObject.ChangedDelegate -= value;
			}
		}

		/// <summary>
		/// Calls the handler of every user's entry for this column. The third argument tells each
		/// handler whether its entry is the current user's own.
		/// </summary>
		internal void FireChanged(ColumnChangeTypes changes, params object[] data) {
			UserEventData sender = (UserEventData)MultiUserManager.GetUserObject(((Project)_layer.Project).ID, _layer.Key + "\\" + _key);
			Dictionary<string, object> all = (Dictionary<string, object>)MultiUserManager.GetObjectForAllUsers(((Project)_layer.Project).ID, _layer.Key + "\\" + _key);
			foreach(UserEventData data2 in all.Values) {
				if(data2.ChangedDelegate != null) {
					data2.ChangedDelegate(this, (int)changes, data2 == sender, data);
				}
			}
		}

		#region Dispose

		/// <summary>
		/// Deregisters events, disposes both formulas, clears link sources, calls Revert and drops
		/// the per-user entry, then marks the column disposed. A second call returns at once.
		/// </summary>
		protected internal void Dispose() {
			if(_disposed) {
				return;
			}

			EventHub.DeregisterAllForListener(this);

			if(_linkFilterFormula != null) {
				_linkFilterFormula.Dispose();
			}
			if(_formula != null) {
				_formula.Dispose();
			}

			_linkSources.Clear();

			Revert();
			MultiUserManager.RemoveUserObject(((Project)_layer.Project).ID, _layer.Key + "\\" + _key);
			GC.SuppressFinalize(this);
			_disposed = true;
		}

		#endregion

		#region Utility

		/// <summary>
		/// Delegates with no limit on the number of objects scanned.
		/// </summary>
		public object[] GetDistinctValues(int maxCount, out bool incomplete, IMapLayer mapLayer, bool returnEmptyClass) {
			return GetDistinctValues(maxCount, int.MaxValue, out incomplete, mapLayer, returnEmptyClass);
		}

		/// <summary>
		/// Gathers the unique values of live, non-grouped rows, and only visible ones when mapLayer
		/// is given. Nulls of nullable columns are skipped, and so are empty strings unless
		/// returnEmptyClass is set.
		/// </summary>
		public object[] GetDistinctValues(int maxValueCount, int maxObjectCount, out bool incomplete, IMapLayer mapLayer, bool returnEmptyClass) {
			if(_disposed) {
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction t = _layer.StartAndGetTransaction(null);
			try {
				_layer.ReadLock(t);

				Hashtable htUsed = new Hashtable(maxValueCount);
				// A limit of zero returns an empty array flagged incomplete without scanning.
				if(maxValueCount == 0) {
					incomplete = true;
					return new object[0];
				}

				for(int i = 0; i < Math.Min(_layer.PhysicalObjectCount_Impl, maxObjectCount); i++) {
					if(!_layer.IsDeletedOrGrouped_Impl(i)) {
						if(mapLayer == null || ((MapLayer)mapLayer).IsObjectVisible_Impl(i)) {
							if(!_nullable || !IsNull_Impl(i)) {
								object key2 = this[i];
								if(!htUsed.ContainsKey(key2)) {
									if(returnEmptyClass || !key2.Equals("")) {
										htUsed.Add(key2, null);
										// Reaching maxValueCount stops the scan at once and
										// reports incomplete even if no other value exists. For
										// example, a limit of 3 over A, B, C, C returns A, B, C
										// flagged incomplete.
										if(htUsed.Count >= maxValueCount) {
											object[] _result = new object[htUsed.Count];
											htUsed.Keys.CopyTo(_result, 0);
											if(_type == ColumnType.Text) {
												// Text uses NaturalStringComparer; other types use
												// their default comparison.
												Array.Sort(_result, new NaturalStringComparer());
											}
											else {
												Array.Sort(_result);
											}
											incomplete = true;
											return _result;
										}
									}
								}
							}
						}
					}
				}

				object[] result = new object[htUsed.Count];
				htUsed.Keys.CopyTo(result, 0);
				if(_type == ColumnType.Text) {
					Array.Sort(result, new NaturalStringComparer());
				}
				else {
					Array.Sort(result);
				}

				// Otherwise the result is incomplete only when maxObjectCount cut off part of the
				// rows.
				incomplete = maxObjectCount < _layer.PhysicalObjectCount_Impl;
				return result;
			}
			catch {
				_layer.RollbackTransaction();
				throw;
			}
			finally {
				_layer.CommitTransaction();
			}
		}

		#endregion
	}

}
