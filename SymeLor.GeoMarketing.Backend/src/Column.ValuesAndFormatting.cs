using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	#region Column

	/// <summary>
	/// Describes a column of a layer.
	/// </summary>
	/// <remarks>
	/// Columns are either owner columns, member columns, or detail columns.
	/// <br/>
	/// Owner columns consist of unique IDs and are similar to (unique) primary keys in tables of SQL databases.
	/// <br/>
	/// Member columns contain IDs pointing to rows in the owner column. Each row corresponds to one or more rows in the owner column.
	/// They are similar to foreign keys of SQL databases.
	/// <br/>
	/// Detail columns are normal data columns. They may point to rows in a linked owner column (in the same layer) or to rows
	/// in a linked member column (in another layer).
	/// </remarks>
	public partial class Column : IColumn, IUndoSubject, IMetadataOwner, IEventSource
	{
		#region Formatting

		internal static string Format(object value, ColumnType type, int decimals, bool separator, IFormatProvider provider)
		{
			// NULL and empty strings both format as an empty string regardless of type.
			if (value == null || value.Equals("")) return "";

			switch (type)
			{
				case ColumnType.String:
					return value.ToString();
				case ColumnType.Integer:
				case ColumnType.LongInteger:
				case ColumnType.FloatingPoint:
				case ColumnType.DoubleFloatingPoint:
					// "n" adds group separators, "f" does not; both round to decimals places, e.g.
					// 1234.5 with 1 decimal gives "1,234.5" against "1234.5" under an
					// invariant-style provider.
					if (separator)
						return String.Format(provider, "{0:n" + decimals + "}", value);
					else
						return String.Format(provider, "{0:f" + decimals + "}", value);
				case ColumnType.DateTime:
					// DateTime.MinValue is shown as empty, treating it as "no date".
					if (value.Equals(DateTime.MinValue))
						return "";
					return ((DateTime)value).ToShortDateString();
				default:
					return value.ToString();
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets, formats, and turns a value in the column.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Displayed value</returns>
		public DisplayedValueAndBounds GetDisplayedValue(int index)
		{
			if (_disposed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _layer.StartAndGetTransaction();
			try
			{
				_layer.ReadLock(ta);

				DisplayedValueAndBounds ret = new DisplayedValueAndBounds();

				// NULL cells return value 0 with bounds 0..0 and IsNull set, so callers must test
				// IsNull instead of the value.
				if (_nullable && IsNull_Impl(index))
				{
					ret.Value = 0;
					ret.Minimum = ret.Maximum = 0;
					ret.IsNull = true;

					return ret;
				}
				else
					ret.IsNull = false;

				decimal val = GetValueAsDecimal(index);

				switch (_displayMode)
				{
					case ColumnDisplayMode.Absolute:
					case ColumnDisplayMode.LogAbsolute:
						ret.Value = val;
						// Bounds always include zero so bars drawn from zero fit; e.g. values
						// 5..20 give bounds 0..20.
						ret.Minimum = Math.Min(0, Minimum);
						ret.Maximum = Math.Max(0, Maximum);
						break;
					case ColumnDisplayMode.Quota:
						if (ColumnSum == 0)
							ret.Value = 0;
						else
							ret.Value = val / ColumnSum * 100;
						ret.Minimum = 0;
						ret.Maximum = 100;
						break;
					case ColumnDisplayMode.Index:
						// Index scales against the maximum, so the maximum becomes 100; with no
						// positive maximum all values show as 0.
						if (Maximum <= 0)
							ret.Value = 0;
						else
							ret.Value = val / Maximum * 100;
						ret.Minimum = 0;
						ret.Maximum = 100;
						break;
					case ColumnDisplayMode.RelDiff:
					case ColumnDisplayMode.BarDistanceFromAverage:
						{
							decimal avg = Average;
							ret.Value = val - avg;
							ret.Minimum = Minimum - avg;
							ret.Maximum = Maximum - avg;
						}
						break;
					case ColumnDisplayMode.PercRelDiff:
						{
							decimal avg = Average;
							// With a zero average no percentage exists, so the value is 0 and the
							// bounds are left fully open.
							if (avg == 0)
							{
								ret.Value = 0;
								ret.Minimum = Decimal.MinValue;
								ret.Maximum = Decimal.MaxValue;
							}
							else
							{
								// E.g. value 150 with average 100 gives +50 percent; minimum and
								// maximum go through the same formula so they bound the value.
								ret.Value   = (val     - avg) / Math.Abs(avg) * 100;
								ret.Minimum = (Minimum - avg) / Math.Abs(avg) * 100;
								ret.Maximum = (Maximum - avg) / Math.Abs(avg) * 100;
							}
						}
						break;
					case ColumnDisplayMode.SickleValue:
						// The value is log base Maximum of val times 100, so val = Maximum gives
						// 100; values up to 1 map to 0 because their logarithm would be zero or
						// negative.
						if (Maximum <= 0 || val <= 1)
							ret.Value = 0;
						else
							ret.Value = Tools.SafeDecimalCast(Math.Log((double)val, (double)Maximum) * 100);
						ret.Minimum = 0;
						ret.Maximum = 100;
						break;
				}

				return ret;
			}
			// VS2003: catch any exception from DB layer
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
		/// Gets the value in an integer, long, floating point or decimal column as a decimal value.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Decimal value</returns>
		public decimal GetValueAsDecimal(int index)
		{
			if (_nullable && IsNull_Impl(index))
				return 0;

			switch (Type)
			{
				case ColumnType.Integer: return GetInteger(index);
				case ColumnType.FloatingPoint: return Tools.SafeDecimalCast(GetFloatingPoint(index));
				case ColumnType.LongInteger: return GetLongInteger(index);
				case ColumnType.DoubleFloatingPoint: return GetDecimal(index);
				default: return 0;
			}
		}

		/// <summary>
		/// Gets the value in an integer, long, floating point or decimal column as a double value.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Double value</returns>
		public double GetValueAsDouble(int index)
		{
			if (_nullable && IsNull_Impl(index))
				return 0.0;

			switch (Type)
			{
				case ColumnType.Integer: return GetInteger(index);
				case ColumnType.FloatingPoint: return GetFloatingPoint(index);
				case ColumnType.LongInteger: return GetLongInteger(index);
				case ColumnType.DoubleFloatingPoint: return (double)GetDecimal(index);
				default: return 0;
			}
		}

		/// <summary>
		/// Gets the value of a cell, formats it, and returns it.
		/// </summary>
		/// <param name="index">Unsorted index of the cell</param>
		/// <returns>Formatted value</returns>
		public string GetFormattedValue(int index)
		{
			if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (index < 0) throw new IndexOutOfRangeException();

			Transaction ta = _layer.StartAndGetTransaction();
			try
			{
				_layer.ReadLock(ta);

				// Unlike the indexer, deleted or grouped rows are rejected here as well as
				// out-of-range indexes.
				if (index >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(index))
					throw new IndexOutOfRangeException();

				if (_nullable && IsNull_Impl(index))
					return "";

				return Format(this[index], Type, _decimals, _useSeparator);
			}
			// VS2003: catch any exception from DB layer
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
		/// Gets the value of a cell, formats it, and returns it.
		/// </summary>
		/// <param name="index">Unsorted index of the cell</param>
		/// <param name="format">Numeric format provider</param>
		/// <returns>Formatted value</returns>
		public string GetFormattedValue(int index, IFormatProvider format)
		{
			if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _layer.StartAndGetTransaction();
			try
			{
				_layer.ReadLock(ta);

				if (_nullable && IsNull_Impl(index))
					return "";

				return Format(this[index], Type, _decimals, _useSeparator, format);
			}
			// VS2003: catch any exception from DB layer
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
		/// Gets or sets a value in the column.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value</returns>
		public object this[int index]
		{
			get
			{
				if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _layer.StartAndGetTransaction();
				try
				{
					_layer.ReadLock(ta);

					if (index < 0 || index >= _layer.PhysicalObjectCount_Impl)
						throw new IndexOutOfRangeException();

					if (_layer.IsDeleted_Impl(index))
						throw new IndexOutOfRangeException();

					if (_nullable && IsNull(index))
						return DBNull.Value;

					// Aggregated columns store no own value; the result is the owner's ID found
					// through the owner key, or empty when any link in that chain is missing.
					if (_aggregationMode == ColumnAggregationMode.AggregateOwner || _aggregationMode == ColumnAggregationMode.AggregateMemberOwner)
					{
						// try to get owner key
						int ownerKey = GetOwnerKey(index);
						if (ownerKey < 0)
							return "";

						// try to get owner
						Layer ownerLayer = _ownerLayer;
						if (ownerLayer == null) // owner may be NULL when aggregated column has zero objects
							return "";

						// try to find tuple with owner key in owner layer
						int ownerIndex = ownerLayer.GetUnsortedObjectIndex(ownerKey);
						if (ownerIndex < 0)
							return "";

						// return primary key of owner
						return ((Column)ownerLayer.IDColumn)[ownerIndex];
					}

					// if we are here, we are running in normal mode (i.e. not in any aggregation mode)
					switch (_type)
					{
						case ColumnType.String: return GetString(index);
						case ColumnType.Integer: return GetInteger(index);
						case ColumnType.FloatingPoint: return GetFloatingPoint(index);
						case ColumnType.LongInteger: return GetLongInteger(index);
						case ColumnType.DoubleFloatingPoint: return GetDecimal(index);
						case ColumnType.DateTime: return GetDateTime(index);
						default: return null;
					}
				}
				// VS2003: catch any exception from DB layer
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
				if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _layer.StartAndGetTransaction("TA_SetValue");
				try
				{
					SetValue(index, value, ta);
				}
				// VS2003: catch any exception from DB layer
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

		public unsafe void SetValue(int index, object value, Transaction ta)
		{
			// Negative indexes are silently ignored; no lock or undo data is taken.
			if (index < 0) return;

			if (ta != null)
			{
				_layer.WriteLock(ta);
				ta.SaveObjectMemento(this);
			}

			// ID columns with a member layer act as unique keys: empty, NULL or an already present
			// value is refused before anything is written.
			if (IsIDColumn && _layer.MemberLayer != null) // check for null and empty strings and for duplicate values
			{
				if (value == null || Convert.IsDBNull(value) || value.Equals(""))
					throw new ArgumentException("Err_EmptyValueInIDColumn");

				if (FindValue(value) >= 0)
					throw new ArgumentException("Err_DuplicateValueInIDColumn");
			}

			// automatically aggregate instead of setting value if column is marked for aggregation
			if (_aggregationMode == ColumnAggregationMode.AggregateOwner || _aggregationMode == ColumnAggregationMode.AggregateMemberOwner)
			{
				// In aggregation mode the cell leaves the NULL count first; line 399 adds it back
				// if the joined value ends up empty.
				if (_nullable && IsNull(index))
					_nullObjectCount--; // element was empty but is not anymore

				if (value == null || Convert.IsDBNull(value))
					value = ""; // aggregation has to replace null by empty string (else we get instantaneous join failure during CTor time)
				else
					value = ConvertToColumnType(value);

				FireDataChanged(ta, index, false); // fire notify-to-change
				AggregateObjects(new int[] { _layer.UnsortedIndexToKey_Impl(index) }, (string)value, ta);

				if (_nullable && value.Equals(String.Empty)) // check for value empty string because it is not possible to set null by join in a string column
					_nullObjectCount++; // just empty

				FireDataChanged(ta, index, true); // fire data-changed event

				return;
			}

			// Old and new values are captured as nullable decimals so UpdateStatsOnUpdate can
			// adjust sum, minimum and maximum for NULL transitions too.
			decimal? oldValue;
			decimal? newValue;

			if (_nullable && IsNull(index))
				oldValue = null;
			else
				oldValue = GetValueAsDecimal(index);

			if (_nullable)
			{
				if (value == null || Convert.IsDBNull(value))
				{
					SetNull_Impl(index, ta);
					newValue = null;
					UpdateStatsOnUpdate(oldValue, newValue, ta);
					return;
				}
			}

			int recSize = this.RecordSize;

			// Raw bytes of the record are saved before conversion, so even if conversion throws
			// the undo data already covers the cell.
			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + (long)index * recSize, recSize);

			object conv = ConvertToColumnType(value);

			// Conversion may itself yield DBNull, e.g. for unparsable input, which is then stored
			// as NULL rather than rejected.
			if (Convert.IsDBNull(conv))
			{
				SetNull_Impl(index, ta);
				newValue = null;
			}
			else
			{
				// Leaving NULL: the count drops and the pre-event fires before the typed setter
				// writes, the post-event after, so listeners see a consistent before and after
				// state.
				if (oldValue == null) // mark as non-null before value is set
				{
					EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, false);
					_nullObjectCount--;
				}

				switch (_type)
				{
					case ColumnType.String: SetString(index, (string)conv, ta, false, true); break;
					case ColumnType.Integer: SetInteger(index, (int)conv, ta, true); break;
					case ColumnType.FloatingPoint: SetFloatingPoint(index, (double)conv, ta, true); break;
					case ColumnType.LongInteger: SetLongInteger(index, (long)conv, ta); break;
					case ColumnType.DoubleFloatingPoint: SetDecimal(index, (decimal)conv, ta); break;
					case ColumnType.DateTime: SetDateTime(index, (DateTime)conv, ta); break;
				}

				newValue = GetValueAsDecimal(index);

				if (oldValue == null) // mark as non-null after value is set
					EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, true);
			}

			UpdateStatsOnUpdate(oldValue, newValue, ta);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Overwrites a value with NULL.
		/// </summary>
		/// <param name="objectIndex">Unsorted index</param>
		private unsafe void SetNull_Impl(int objectIndex, Transaction ta)
		{
			if (!_nullable)
				throw new ArgumentNullException();

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + (long)objectIndex * this.RecordSize, this.RecordSize);

			if (IsOwnerColumn || IsAlternativeOwnerColumn)
			{
				// Owner and alternative owner columns express NULL as key -1, which GetOwnerKey
				// callers treat as "no owner" by testing for a negative key.
				SetInteger(objectIndex, -1, ta, true);
				return;
			}

			if (ta != null)
				ta.SaveObjectMemento(this);

			bool needClrNotNull = true; // after call of SetNull(), _nullObjectCount is incremented; false if object is already null

			// SetString/SetInteger etc. do not touch _nullObjectCount, and line 511 always
			// increments; decrementing first keeps the count unchanged when the cell was already
			// NULL.
			if (IsNull_Impl(objectIndex))
			{
				_nullObjectCount--; // for in-place operations like set null, _nullObjectCount must be decremented here, it is incremented in SetXYZ
				needClrNotNull = false;
			}

			// NonNullObjectCountChanged is fired as a pre/post pair around the write, and only
			// when the non-null count really changes.
			if (needClrNotNull) EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, false);

			switch (Type)
			{
				case ColumnType.String: SetString(objectIndex, null, ta, false, true); break;
				// The sentinels written here (int.MinValue, long.MinValue, NaN) must match what
				// the null check reads back; changing one side alone makes NULL cells look like
				// data.
				case ColumnType.Integer: SetInteger(objectIndex, int.MinValue, ta, true); break; //#SyncTag: CheckNull<>AssignNull
				case ColumnType.LongInteger: SetLongInteger(objectIndex, long.MinValue, ta); break; //#SyncTag: CheckNull<>AssignNull
				case ColumnType.FloatingPoint: SetFloatingPoint(objectIndex, double.NaN, ta, true); break; //#SyncTag: CheckNull<>AssignNull
				// Decimal NULL is stored as 0, so a NULL check cannot rely on the stored value
				// alone for this type.
				case ColumnType.DoubleFloatingPoint: SetDecimal(objectIndex, 0, ta); break;
				// DateTime has no sentinel here; today's date is only a filler and the cell counts
				// as NULL through other means, so never read it as a real date.
				case ColumnType.DateTime: SetDateTime(objectIndex, DateTime.Today, ta); break; // use todays date as non-null value
			}
			_nullObjectCount++;

			if (needClrNotNull) EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, true);
		}

		/// <summary>
		/// Gets a value (string columns). Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value from the cell</returns>
		internal unsafe string GetString(int index)
		{
			// A dirty column has pending recalculation: inside a transaction it is resolved before
			// reading; without one the flag is simply cleared and the stored data read as is.
			if(_isDirty)
			{
				Transaction ta = Backend.CurrentTransaction;
				if(ta == null)
					_isDirty = false;
				else
					ta.UpdateCookie.Resolve(this,ta);
			}

			int recSize = this.RecordSize;

			char* data = (char*)CacheManager.AllocateUnmanagedBuffer(recSize);
			try
			{
				((Project)this._layer.Project).ReadTo(_dataOffset,
					sizeof(RGX_BlockHeader) + (long)index * recSize, data, recSize, _layer.Key);

				// The String(char*) constructor reads up to the first zero char, which is why
				// SetString always leaves a terminator inside the record.
				return new String(data);
			}
			finally
			{
				CacheManager.DeallocateUnmanagedBuffer(data);
			}
		}

		/// <summary>
		/// Gets the string value in a string column of the owner layer.
		/// </summary>
		/// <param name="index">Unsorted index (for this column)</param>
		/// <returns>String value</returns>
		internal string GetOwnerString(int index)
		{
			int key = GetOwnerKey(index);
			if (key < 0)
				return "";

			Layer ownerLayer = _ownerLayer;
			if (ownerLayer == null)
				return "";

			Column ownerIDCol = (Column)ownerLayer.IDColumn;
			int ownerIndex = ownerLayer.GetUnsortedObjectIndex(key);
			if (ownerIndex < 0)
				return "";
			// The owner ID column is read directly, without taking locks or a transaction itself.
			return ownerIDCol.GetString(ownerIndex);
		}

		/// <summary>
		/// Sets a string value in a string column. Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <param name="value">New value</param>
		/// <param name="ta">Transaction or NULL</param>
		/// <param name="suppressMemberUpdate">If true, automatic updating of the member layer is suppressed</param>
		internal unsafe void SetString(int index, string value, Transaction ta, bool suppressMemberUpdate, bool fireEvent)
		{
			EventHub.ObjectRange memberRange = new EventHub.ObjectRange();

			if (fireEvent)
				FireDataChanged(ta, index, false);

			// clear membered objects when modifying IDs
			if (!suppressMemberUpdate && IsIDColumn && _layer.MemberLayer != null)
			{
				Column memberCol = (Column)_layer.MemberColumn;
				// Start with an empty range (min at MaxValue, max at MinValue) so the first Extend
				// sets real bounds; FromUnsorted <= ToUnsorted then means at least one member row
				// was found.
				memberRange = new EventHub.ObjectRange(Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue);
				Layer memberLayer = memberCol.Layer;
				memberCol.ForEachRowWithOwner(_layer.UnsortedIndexToKey_Impl(index),
					delegate(int unsortedIndex)
					{
						// Deleted or grouped member rows are left out of the range so no events
						// fire for rows nobody displays.
						if (memberLayer.IsDeletedOrGrouped_Impl(unsortedIndex))
							return;

						memberRange = memberRange.Extend(unsortedIndex, memberLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex), memberLayer.UnsortedIndexToKey_Impl(unsortedIndex));
					}
					);

				if (memberRange.FromUnsorted <= memberRange.ToUnsorted)
					memberCol.FireDataChanged(ta, memberRange, false);
			}

			// update index
			bool needIndexUpdate = false;
			// An indexed cell is taken out of the lookup index before its bytes change and put
			// back afterwards; otherwise the index would still file the row under its old value.
			if (_indexed)
				needIndexUpdate = _lookupIndex.Remove(index, ta);

			// Each string cell holds _length UTF-16 chars plus one terminator, two bytes each;
			// e.g. _length 32 gives 66 bytes per record and 33 chars.
			int recSize = 2 * (_length + 1);

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + (long)index * recSize, recSize);

			char* addr = (char*)CacheManager.AllocateUnmanagedBuffer(recSize);
			try
			{
				int nChars = recSize / 2;

				bool isNull = false;

				if (value == null || Convert.IsDBNull(value))
				{
					if (_nullable)
					{
						// write WChar.MaximumValue 0xFFFF to first word
						*addr = (char)65535;
						for (int i = 1; i < nChars; i++)
							addr[i] = '\0';

						isNull = true;
					}
					else
						value = "";
				}

				if (!isNull)
				{
					// Only nChars - 1 chars are copied, so at least one terminating zero always
					// remains; longer strings are cut to _length.
					for (int i = 0; i < Math.Min(value.Length, nChars - 1); i++)
						addr[i] = value[i];
					// if string is too short, have to terminate with zero chars
					// important since string length is calculated with strlen
					for (int i = Math.Min(value.Length, nChars - 1); i < nChars; i++)
						addr[i] = '\0';
				}

				((Project)this._layer.Project).WriteFrom(_dataOffset,
					sizeof(RGX_BlockHeader) + (long)index * recSize, addr, recSize, _layer.Key);
			}
			finally
			{
				CacheManager.DeallocateUnmanagedBuffer(addr);
			}

			// restore index
			if (needIndexUpdate)
				_lookupIndex.Add(index, ta);

			if (fireEvent)
				FireDataChanged(ta, index, true);

			// update membered objects when modifying IDs
			if (!suppressMemberUpdate && IsIDColumn && _layer.MemberLayer != null)
			{
				if (memberRange.FromUnsorted <= memberRange.ToUnsorted)
				{
					Column memberCol = (Column)_layer.MemberColumn;
					memberCol.FireDataChanged(ta, memberRange, true);
				}
			}
		}

		private void FireDataChanged(Transaction ta, int unsortedIndex, bool postEvent)
		{
			// No event for deleted or grouped rows, since they have no sorted position to report.
			if (_layer.IsDeletedOrGrouped_Impl(unsortedIndex))
				return;

			int sortedIndex = _layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex);
			int key = _layer.UnsortedIndexToKey_Impl(unsortedIndex);

			EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, new EventHub.ObjectRange(unsortedIndex, sortedIndex, key));
		}

		private void FireDataChanged(Transaction ta, EventHub.ObjectRange range, bool postEvent)
		{
			EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, range);
		}

		/// <summary>
		/// Gets a value (integer columns). Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value from the cell</returns>
		internal unsafe int GetInteger(int index)
		{
			if(_isDirty)
			{
				Transaction ta = Backend.CurrentTransaction;
				if(ta == null)
					_isDirty = false;
				else
					ta.UpdateCookie.Resolve(this,ta);
			}


			return ((Project)_layer.Project).ReadInt(_dataOffset
				, sizeof(RGX_BlockHeader) + index * 4L
				, _layer.Key);
		}

		/// <summary>
		/// Sets an integer value in an integer column. Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <param name="value">New value</param>
		/// <param name="fireEvent">If true data-changed is fired for notification listeners</param>
		private unsafe void SetInteger(int index, int value, Transaction ta, bool fireEvent)
		{
			if (fireEvent)
				FireDataChanged(ta, index, false);

			bool needIndexUpdate = false;
			if (_indexed)
				needIndexUpdate = _lookupIndex.Remove(index, ta);

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + index * 4L, 4);

			((Project)_layer.Project).WriteInt(_dataOffset,
				sizeof(RGX_BlockHeader) + index * 4L,
				value, _layer.Key);

			if (needIndexUpdate)
				_lookupIndex.Add(index, ta);

			if (fireEvent)
				FireDataChanged(ta, index, true);
		}

		/// <summary>
		/// Gets a value (floating point columns). Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value from the cell</returns>
		internal unsafe double GetFloatingPoint(int index)
		{
			if(_isDirty)
			{
				Transaction ta = Backend.CurrentTransaction;
				if(ta == null)
					_isDirty = false;
				else
					ta.UpdateCookie.Resolve(this,ta);
			}


			return ((Project)this._layer.Project).ReadDouble(_dataOffset
				, sizeof(RGX_BlockHeader) + index * 8L
				, _layer.Key);
		}

		/// <summary>
		/// Sets a floating point value in a floating point column. Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <param name="value">New value</param>
		/// <param name="fireEvent">If true data-changed is fired for notification listeners</param>
		private unsafe void SetFloatingPoint(int index, double value, Transaction ta, bool fireEvent)
		{
			if (fireEvent)
				FireDataChanged(ta, index, false);

			bool needIndexUpdate = false;
			if (_indexed)
				needIndexUpdate = _lookupIndex.Remove(index, ta);

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + index * 8L, 8);

			((Project)_layer.Project).WriteDouble(_dataOffset,
				sizeof(RGX_BlockHeader) + index * 8L,
				value, _layer.Key);

			if (needIndexUpdate)
				_lookupIndex.Add(index, ta);

			if (fireEvent)
				FireDataChanged(ta, index, true);
		}

		/// <summary>
		/// Gets a value (long integer columns). Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value from the cell</returns>
		internal unsafe long GetLongInteger(int index)
		{
			if(_isDirty)
			{
				Transaction ta = Backend.CurrentTransaction;
				if(ta == null)
					_isDirty = false;
				else
					ta.UpdateCookie.Resolve(this,ta);
			}
			
			return ((Project)this._layer.Project).ReadLong(_dataOffset
				, sizeof(RGX_BlockHeader) + index * 8L
				, _layer.Key);
		}

		/// <summary>
		/// Sets a long integer value in a long integer column. Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <param name="value">New value</param>
		private unsafe void SetLongInteger(int index, long value, Transaction ta)
		{
			FireDataChanged(ta, index, false);

			bool needIndexUpdate = false;
			if (_indexed)
				needIndexUpdate = _lookupIndex.Remove(index, ta);

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + index * 8L, 8);

			((Project)_layer.Project).WriteLong(_dataOffset,
				sizeof(RGX_BlockHeader) + index * 8L,
				value, _layer.Key);

			if (needIndexUpdate)
				_lookupIndex.Add(index, ta);

			FireDataChanged(ta, index, true);
		}

		/// <summary>
		/// Gets a value (double floating point columns). Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value from the cell</returns>
		internal unsafe decimal GetDecimal(int index)
		{
			if(_isDirty)
			{
				Transaction ta = Backend.CurrentTransaction;
				if(ta == null)
					_isDirty = false;
				else
					ta.UpdateCookie.Resolve(this,ta);
			}

			return ((Project)_layer.Project).ReadDecimal(_dataOffset
				, sizeof(RGX_BlockHeader) + index * 16L
				, _layer.Key);
		}

		/// <summary>
		/// Sets a double floating point value in a double floating point column. Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <param name="value">New value</param>
		private unsafe void SetDecimal(int index, decimal value, Transaction ta)
		{
			FireDataChanged(ta, index, false);

			bool needIndexUpdate = false;
			if (_indexed)
				needIndexUpdate = _lookupIndex.Remove(index, ta);

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + index * 16L, 16);

			((Project)_layer.Project).WriteDecimal(_dataOffset,
				sizeof(RGX_BlockHeader) + index * 16L,
				value, _layer.Key);

			if (needIndexUpdate)
				_lookupIndex.Add(index, ta);

			FireDataChanged(ta, index, true);
		}

		/// <summary>
		/// Gets a value (datetime columns). Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <returns>Value from the cell</returns>
		internal unsafe DateTime GetDateTime(int index)
		{
			if(_isDirty)
			{
				Transaction ta = Backend.CurrentTransaction;
				if(ta == null)
					_isDirty = false;
				else
					ta.UpdateCookie.Resolve(this,ta);
			}

			return new DateTime(((Project)_layer.Project).ReadLong(_dataOffset
				, sizeof(RGX_BlockHeader) + index * 8L
				, _layer.Key));
		}

		/// <summary>
		/// Sets a new datetime value in a datetime column. Should be called only by <see cref="Backend.Column"/> and <see cref="Backend.Layer"/>.
		/// </summary>
		/// <param name="index">Unsorted index</param>
		/// <param name="value">New value</param>
		private unsafe void SetDateTime(int index, DateTime value, Transaction ta)
		{
			FireDataChanged(ta, index, false);

			bool needIndexUpdate = false;
			if (_indexed)
				needIndexUpdate = _lookupIndex.Remove(index, ta);

			if (ta != null)
				ta.SaveRawUndoData(this, 0, _dataOffset,
					sizeof(RGX_BlockHeader) + index * 8L, 8);

			((Project)_layer.Project).WriteLong(_dataOffset,
				sizeof(RGX_BlockHeader) + index * 8L,
				value.Ticks, _layer.Key);

			if (needIndexUpdate)
				_lookupIndex.Add(index, ta);

			FireDataChanged(ta, index, true);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the length of string columns. This is fixed during one program session!
		/// </summary>
		/// <remarks>
		/// The value is only read when the project is loaded and written when the project is saved.
		/// Any changes do not trigger a modification of the project.<br/>
		/// For owner and alternative owner columns this property will try to get the information from
		/// the target column. If that fails it will return 32 or the length set using this property.
		/// For all other columns the only way to determine the value is by use of this property.
		/// </remarks>
		public int Length
		{
			get
			{
				if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _layer.StartAndGetTransaction();
				try
				{
					_layer.ReadLock(ta);

					if (_type != ColumnType.String)
						return 0;

					if (IsOwnerColumn || IsAlternativeOwnerColumn)
					{
						//# what the user wants: "length" must be taken from the one 
						//# column, say the OKZ column in a new blank layer, 
						//# the others, say OKZ-PLZ22, OKZ_PLZ76, must have the same length! 
						if (_ownerLayer != null)
						{
							return _ownerLayer.IDColumn.Length;
						}
						// Without an owner layer an unset length falls back to 32 chars.
						return (_length > 0 ? _length : 32);
					}

					return _length;
				}
				// VS2003: catch any exception from DB layer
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
				if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _layer.StartAndGetTransaction("TA_ChangeColumnLength");
				try
				{
					_layer.WriteLock(ta);

					if (value < 0)
						throw new ArgumentException("Err_ColumnLengthNegative");
					// Lengths are limited to 0..1024 chars, so a string record is at most 2050
					// bytes.
					if (value > 1024)
						throw new ArgumentException("Err_ColumnTooLong");

					if (_type != ColumnType.String)
						return;

					int oldLength = _length;

					if (oldLength == value)
						return;

					// Shortening truncates every ID, so truncated values are checked for
					// collisions first; e.g. "AB12" and "AB13" both become "AB1" at length 3 and
					// the change is refused.
					if (IsIDColumn && _layer.MemberLayer != null && value < oldLength)
					{
						// check for duplicated IDs!
						Dictionary<string, bool> dict = new Dictionary<string, bool>(); // won't allocate anything until we write something

						string s;
						for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;

							s = GetString(i);
							if (s.Length > value)
								s = s.Substring(0, value);
							if (dict.ContainsKey(s))
								throw new System.InvalidOperationException("Err_DuplicateValueInIDColumn");
							dict.Add(s, true);
						}
					}

					// fire events before physical change to save all objects for undo
					EventHub.ObjectRange range = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
						0, _layer.LogicalObjectCount_Impl, 0, _layer.GetMaximumKey_Impl());

					EventHub.FireEvent(ta, this, EventHub.EventType.LengthChanged, false);
					EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, false, range);

					if (IsIDColumn && _layer.MemberLayer != null)
					{
						Layer memberLayer = (Layer)_layer.MemberLayer;
						Column memberColumn = (Column)memberLayer.OwnerColumn;

						EventHub.FireEvent(ta, memberColumn, EventHub.EventType.LengthChanged, false);

						EventHub.ObjectRange memberRange = new EventHub.ObjectRange(0, memberLayer.PhysicalObjectCount_Impl - 1,
							0, memberLayer.LogicalObjectCount_Impl, 0, memberLayer.GetMaximumKey_Impl());
						EventHub.FireEvent(ta, memberColumn, EventHub.EventType.DataChanged, false, memberRange);
					}

					// The memento must be taken before _length changes so undo restores the old
					// length with the old data.
					ta.SaveObjectMemento(this);
					_length = value;

					if (IsOwnerColumn || IsAlternativeOwnerColumn)
					{
						// all strings must have the same length
						if (_ownerLayer != null) // for all but one column(!) in a layer OwnerLayer == null, as expected...
							_ownerLayer.IDColumn.Length = value;
					}
					else
					{
						bool formulaOrLinkedIn = false;
						if (UseFormula)
							formulaOrLinkedIn = true;
						else if (IsLinkedIn && LinkIsValid)
							formulaOrLinkedIn = true;

						// A growing formula or linked column is marked for full recalculation
						// because values cut at the old length cannot be restored from the stored
						// data.
						if (formulaOrLinkedIn && oldLength < value)
							ta.UpdateCookie.MarkForUpdate(this, -1); // recalculate linked column, overwrite all

						ReformatData(oldLength, value, ta); // done within one transaction, file ops are buffered!
					}

					EventHub.FireEvent(ta, this, EventHub.EventType.LengthChanged, true);
					EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, true, range);

					if (IsIDColumn && _layer.MemberLayer != null)
					{
						Layer memberLayer = (Layer)_layer.MemberLayer;
						Column memberColumn = (Column)memberLayer.OwnerColumn;

						EventHub.FireEvent(ta, memberColumn, EventHub.EventType.LengthChanged, true);

						EventHub.ObjectRange memberRange = new EventHub.ObjectRange(0, memberLayer.PhysicalObjectCount_Impl - 1,
							0, memberLayer.LogicalObjectCount_Impl, 0, memberLayer.GetMaximumKey_Impl());
						EventHub.FireEvent(ta, memberColumn, EventHub.EventType.DataChanged, true, memberRange);
					}
				}
				// VS2003: catch any exception from DB layer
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
		/// Gets whether this column is a valid detail column or not.
		/// </summary>
		internal bool LinkIsValid
		{
			get
			{
				RefreshLinkSources();

				if (_linkSourceLayer == null)
				{
					// column is being deleted, sources not yet set
					return false;
				}

				// Any aggregation mode other than DontJoin needs a second link source before the
				// link counts as valid.
				if (_linkSource == null && _aggregationMode != ColumnAggregationMode.DontJoin)
				{
					// second source not yet set, but required to suppress join
					return false;
				}

				foreach (Column col in _linkSources.Keys)
				{
					if (col.IsDeleted)
					{
						// one source is gone
						return false;
					}
				}

				return true;
			}
		}

		private bool IsDeleted
		{
			get
			{
				// A column counts as deleted once its layer no longer finds it by its key.
				return _layer.GetColumnByID(_key) == null;
			}
		}

		#endregion

	}

	#endregion

}
