using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Represents a column. Column objects should only be created or destroyed by their owning layer.
	/// </summary>
	public partial class Column : IColumn
	{
		#region Implementation details

		/// <summary>
		/// Creates a structure describing this column. This can be used directly in a call to
		/// RGX_GetColumnDescription or be marshalled to a byte array and used in calls to
		/// other raw functions.
		/// </summary>
		/// <returns>Description of this colunm.</returns>
		private unsafe RGX_ColumnDescription CreateDescription()
		{
			var desc = new RGX_ColumnDescription();
			desc.DataOffset = _dataOffset;
			desc.Key = _key;
			desc.Type = (byte)_type;
			string name = Name;
			// Names longer than 64 characters are cut off at 64 in the description; shorter names
			// leave the remaining slots untouched.
			for (int i = 0; i < Math.Min(name.Length, 64); i++)
			{
				(&desc._NameStart)[i] = name[i];
			}
			// String columns store a length and other types store a decimal count, so only one of
			// the two fields is filled.
			if (_type == ColumnType.String)
			{
				desc.Length = (short)_length;
			}
			else
			{
				desc.Decimals = (byte)_decimals;
			}
			// Flag bits: 1 locked, 2 visible, 4 thousand separator, 8 multiline. For example, a
			// visible multiline column gives 2 | 8 = 10.
			desc.Flags = 0;
			if (_locked)
			{
				desc.Flags |= 1;
			}
			if (_visible)
			{
				desc.Flags |= 2;
			}
			if (_useSeparator)
			{
				desc.Flags |= 4;
			}
			if (_multiline)
			{
				desc.Flags |= 8;
			}
			desc.AggregationMode = (byte)_aggregationMode;
			desc.DisplayWidth = _displayWidth;
			desc.Alignment = (byte)_alignment;
			desc.Font = new RGX_FontDescription(_font);
			desc.DisplayMode = (byte)_displayMode;
			desc.PositiveBarColor = _positiveBarColor.ToArgb();
			desc.NegativeBarColor = _negativeBarColor.ToArgb();
			desc.ColumnSum = ColumnSum;
			desc.ColumnMinimum = Minimum;
			desc.ColumnMaximum = Maximum;
			// Prefix and suffix lengths are UTF-8 byte counts, not character counts. For example,
			// "€" counts as 3.
			desc.PrefixLength = (short)Encoding.UTF8.GetByteCount(_prefix);
			desc.SuffixLength = (short)Encoding.UTF8.GetByteCount(_suffix);
			return desc;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// The offset to the data of this column.
		/// </summary>
		internal long DataOffset
		{
			get { return _dataOffset; }
		}

		#endregion

		#region Exported methods

		/// <summary>
		/// Retrieve the layer of this column.
		/// </summary>
		/// <returns>The layer to which this column belongs.</returns>
		public Layer Layer
		{
			get { return _layer; }
		}

		/// <summary>
		/// Explicit interface member, so IColumn callers get the ILayer view of the same layer.
		/// </summary>
		Interfaces.ILayer Interfaces.IColumn.Layer
		{
			get { return Layer; }
		}

		/// <summary>
		/// Set all objects in this column to default values.
		/// </summary>
		public void Clear()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			// Everything below runs in one undoable transaction. The finally block commits it on
			// every exit path, including the early return.
			var ta = _layer.StartAndGetTransaction("TA_ClearColumn");
			try
			{
				_layer.WriteLock(ta);
				// A column with no data block has nothing to clear.
				if (_dataOffset < 0)
				{
					return;
				}
				// The ID column cannot be cleared while the layer has a member layer.
				if (IsIDColumn && _layer.MemberLayer != null)
				{
					throw new InvalidOperationException("Err_CantClearIDColumn");
				}
				// The changed range spans every physical index, every logical index and every key
				// from 0 to the maximum key.
				var area = new EventHub.ObjectRange(0, _layer.PhysicalObjectCount_Impl - 1,
					0, _layer.LogicalObjectCount_Impl - 1, 0, _layer.GetMaximumKey_Impl());


				// The "before" notices (false) go out and the undo copy is taken before any byte
				// is overwritten. The matching "after" notices (true) follow once the statistics
				// are recalculated.
				EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, false, area);
				EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, false);
				StoreAllForUndo(ta);

				var project = (Project)_layer.Project;
				long size = project.GetBlockSize(_dataOffset);
				// The block size includes its header. Subtracting it leaves only the record bytes
				// to overwrite.
				size -= System.Runtime.InteropServices.Marshal.SizeOf(typeof(RGX_BlockHeader));

				// Collects the keys of live objects. Deleted and grouped slots are skipped.
				var allIndices = new List<int>();
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i))
					{
						allIndices.Add(_layer.UnsortedIndexToKey_Impl(i));
					}
				}

				// Owner columns drop all objects of the owner layer and then set every 4-byte slot
				// to -1.
				if (IsOwnerColumn || IsAlternativeOwnerColumn)
				{
					if (_ownerLayer != null)
					{
						_ownerLayer.DeleteAllObjects(ta);
					}
					// After a nullable clear every logical object is null. The memento is saved
					// first so that undo restores the previous count.
					if (_nullable)
					{
						ta.SaveObjectMemento(this);
						_nullObjectCount = _layer.LogicalObjectCount_Impl;
					}

					var stream = new CacheBlockStream((Project)_layer.Project, _dataOffset, _layer.Key);
					try
					{
						// StreamCloseBlocker keeps the writer's disposal from closing the block
						// stream. The finally block closes it without saving.
						using (var writer = new BinaryWriter(new StreamCloseBlocker(stream)))
						{
							// Data bytes become a slot count. For example, 1000 bytes give 250
							// writes of -1.
							size /= 4;
							for (int i = 0; i < size; i++)
							{
								writer.Write(-1);
							}
						}
					}
					finally
					{
						stream.CloseWithoutSaving();
					}
				}
				else
				{
					var stream = new CacheBlockStream((Project)_layer.Project, _dataOffset, _layer.Key);
					try
					{
						// A 64 KiB buffer is a multiple of 4 and 8, so the fill pattern stays
						// aligned to records across chunks.
						var buf = new byte[64 * 1024];
						// A non-nullable column keeps the buffer at all zero bytes.
						if (_nullable)
						{
							ta.SaveObjectMemento(this);
							_nullObjectCount = _layer.LogicalObjectCount_Impl;
							if (_type == ColumnType.Integer)
							{
								// Sets the top byte of each little-endian 4-byte integer. Bytes 00
								// 00 00 80 read as 0x80000000, which is Int32.MinValue, the same
								// null marker ClearAt writes.
								for (int i = 3; i < buf.Length; i += 4)
								{
									buf[i] = 0x80;
								}
							}
							else if (_type == ColumnType.LongInteger)
							{
								// Sets the top byte of each little-endian 8-byte integer, giving
								// Int64.MinValue, the same null marker ClearAt writes.
								for (int i = 7; i < buf.Length; i += 8)
								{
									buf[i] = 0x80;
								}
							}
							else
							{
								// Other nullable types get every byte set to 0xFF.
								for (int i = 0; i < buf.Length; i++)
								{
									buf[i] = 0xFF;
								}
							}
						}
						// Writes full chunks and then a partial one. For example, 150000 bytes are
						// written as 65536, 65536 and 18928. The size then drops below zero and
						// the loop ends.
						while (size > 0)
						{
							stream.Write(buf, 0, (int)Math.Min(buf.Length, size));
							size -= buf.Length;
						}
					}
					finally
					{
						stream.CloseWithoutSaving();
					}
				}
				RecalcStats();
				EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, true, area);
				EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, true);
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
		/// Is this Column Disposed?
		/// </summary>
		/// <returns>True when the layer is disposed, False otherwise.</returns>
		public bool IsDisposed
		{
			get { return _disposed; }
		}

		/// <summary>
		/// Clear an individual cell.
		/// </summary>
		/// <param name="index">The index of the cell to be cleared.</param>
		/// <param name="onCreate">True, if cell is cleared due to object creation</param>
		/// <param name="ta">The currently active transaction.</param>
		internal void ClearAt(int index, bool onCreate, Transaction ta)
		{
			// Makes sure storage reaches at least this index. Layers kept in XML must learn about
			// any block offsets that moved.
			var dict = new Dictionary<string, long>();
			AllocationHint(Math.Max(index + 1, _layer.ObjectCountHint), dict);
			if (dict.Count > 0 && _layer.StoredInXml)
			{
				((Project)_layer.Project).UpdateXmlOffsets(_layer.DataOffset, _layer.Key, dict);
			}

			// Saves the one record being overwritten, at header + index * RecordSize. For example,
			// index 10 with 8-byte records starts 80 bytes past the header.
			ta.SaveRawUndoData(this, 0, _dataOffset, System.Runtime.InteropServices.Marshal.SizeOf(typeof(RGX_BlockHeader)) + (long)index * RecordSize, RecordSize);

			if (_nullable)
			{
				ta.SaveObjectMemento(this);
			}

			bool changeNullObjectCount = true;
			// The cell is already null, so the increment further down is cancelled in advance. The
			// net count stays the same, and no count notice is fired.
			if (!onCreate && index < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(index) && _nullable)
			{
				if (IsNull_Impl(index))
				{
					_nullObjectCount--;
					changeNullObjectCount = false;
				}
			}

			bool fireEvent = true;
			// Newly created objects send no data notices. Numeric columns also skip the count
			// notices.
			if (onCreate)
			{
				fireEvent = false;
				if (_type != ColumnType.String)
				{
					// numeric type columns are indexed anyway
					changeNullObjectCount = false;
				}
			}

			// Bitmap aggregation columns are cleared to -1 instead of null or zero. This returns
			// before any null-count bookkeeping.
			if (_aggregationMode == ColumnAggregationMode.BitmapOr || _aggregationMode == ColumnAggregationMode.BitmapAnd)
			{
				SetInteger(index, -1, ta, fireEvent);
				return;
			}
			// Owner columns hold a 4-byte owner key whatever their type; -1 means no owner.
			if (_aggregationMode == ColumnAggregationMode.OwnerColumn || _aggregationMode == ColumnAggregationMode.AlternativeOwnerColumn)
			{
				SetOwnerKey(index, -1, ta, fireEvent);
				if (_nullable && index < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(index))
					_nullObjectCount++;
				return;
			}


			// SaveObjectMementoAndIndex is not necessary for the values assigned below since this method is either called during
			// object creation or the index has been requested to be saved just before the call to this method
			if (changeNullObjectCount)
			{
				EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, false);
			}
			switch (_type)
			{
				case ColumnType.String:
					if (_nullable)
					{
						SetString(index, null, ta, onCreate, fireEvent);
						// Only live objects count toward the null count.
						if (index < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(index))
						{
							_nullObjectCount++;
						}
					}
					else
					{
						SetString(index, "", ta, onCreate, fireEvent);
					}
					break;

				case ColumnType.Integer:
					if (_nullable)
					{
						SetInteger(index, Int32.MinValue, ta, fireEvent);
						if (index < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(index))
						{
							_nullObjectCount++;
						}
					}
					else
					{
						SetInteger(index, 0, ta, fireEvent);
					}
					break;

				case ColumnType.LongInteger:
					if (_nullable)
					{
						SetLongInteger(index, Int64.MinValue, ta);
						if (index < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(index))
						{
							_nullObjectCount++;
						}
					}
					else
					{
						SetLongInteger(index, 0, ta);
					}
					break;

				case ColumnType.Float:
					if (_nullable)
					{
						SetFloatingPoint(index, Double.NaN, ta, fireEvent);
						if (index < _layer.PhysicalObjectCount_Impl && !_layer.IsDeletedOrGrouped_Impl(index))
						{
							_nullObjectCount++;
						}
					}
					else
					{
						SetFloatingPoint(index, 0.0, ta, fireEvent);
					}
					break;

				// Decimal and Date columns get zero and today's date even when nullable, and the
				// null count is left alone.
				case ColumnType.Decimal:
					SetDecimal(index, new decimal(0), ta);
					break;

				case ColumnType.Date:
					SetDateTime(index, DateTime.Today, ta);
					break;
			}

			if (changeNullObjectCount)
			{
				EventHub.FireEvent(ta, this, EventHub.EventType.NonNullObjectCountChanged, true);
			}
		}

		/// <summary>
		/// Args: String value.
		/// </summary>
		/// <param name="value">The value to search for.</param>
		/// <returns>The index of the value found or -1 if it the value was not found.</returns>
		public int FindValue(object value)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			var ta = _layer.StartAndGetTransaction(null);
			try
			{
				_layer.ReadLock(ta);
				return FindValue(this.ConvertToColumnType(value), ImportMatchType.Exact, 0);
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

		// input must be result of call to ConvertToColumnType
		/// <summary>
		/// Find the index of a value in this column.
		/// </summary>
		/// <param name="value">The value to search for.</param>
		/// <param name="matchType">How the procedure should react if the exact value is not found, yet the nearest value exists.</param>
		/// <param name="startIndex">Where the procedure should start the search from.</param>
		/// <returns>The index of the value found or -1 if it the value was not found. Must not be null or DBNull!</returns>
		/// <exception cref="ArgumentException">If the matchtype is invalid.</exception>
		public int FindValue(object value, ImportMatchType matchType, int startIndex)
		{
			// Null and DBNull never match, so -1 is returned.
			if (value == null || Convert.IsDBNull(value))
			{
				return -1;
			}

			if (_indexed)
			{
				return _lookupIndex.FindValue(value, matchType, startIndex);
			}

			// The linear scans below skip deleted, grouped and null rows. An exact hit returns at
			// once, whatever the match type.
			int count = _layer.PhysicalObjectCount_Impl;
			if (IsOwnerColumn || IsAlternativeOwnerColumn)
			{
				var cmp = (string)value;
				string best = null;
				int bestIndex = -1;
				for (int i = startIndex; i < count; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i))
						continue;
					if (_nullable && IsNull_Impl(i))
						continue;

					string str = GetOwnerString(i);
					// For strings, GreaterThan keeps the smallest value above the search value,
					// and LessThan keeps the largest value below it.
					if (str.Equals(cmp))
					{
						return i;
					}
					switch (matchType)
					{
						case ImportMatchType.Exact:
							break;
						case ImportMatchType.ChooseNext:
							if (str.CompareTo(cmp) > 0 && (best == null || str.CompareTo(best) < 0))
							{
								best = str;
								bestIndex = i;
							}
							break;
						case ImportMatchType.ChoosePrev:
							if (str.CompareTo(cmp) < 0 && (best == null || str.CompareTo(best) > 0))
							{
								best = str;
								bestIndex = i;
							}
							break;
						case ImportMatchType.ChooseNearest:
							// Nearest is rejected only once a live, non-equal row is reached. An
							// empty scan returns -1 instead of throwing.
							throw new ArgumentException("Err_CantFindNearestOnStringColumn");
					}
				}
				return bestIndex;
			}
			else
			{
				switch (Type)
				{
					case ColumnType.Integer:
					{
						int value_int = (int)value;
						long best_int = 0;
						int bestIndex = -1;
						// Numeric search: for live values 3, 7, 9 and a search for 5, GreaterThan
						// gives 7 and LessThan gives 3. Nearest also gives 3, because the strict <
						// keeps the earlier row on a tie in distance.
						switch (matchType)
						{
							case ImportMatchType.ChooseNext:
								best_int = Int32.MaxValue;
								break;
							case ImportMatchType.ChoosePrev:
								best_int = Int32.MinValue;
								break;
							case ImportMatchType.ChooseNearest:
								best_int = Int32.MaxValue;
								break;
						}
						for (int i = startIndex; i < count; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;
							if (_nullable && IsNull_Impl(i))
								continue;

							int current = GetInteger(i);
							if (current == value_int)
							{
								return i;
							}
							switch (matchType)
							{
								case ImportMatchType.Exact:
									break;
								case ImportMatchType.ChooseNext:
									if (current > value_int && current < best_int)
									{
										best_int = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChoosePrev:
									if (current < value_int && current > best_int)
									{
										best_int = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChooseNearest:
									if (Math.Abs(current - value_int) < best_int)
									{
										best_int = Math.Abs(current - value_int);
										bestIndex = i;
									}
									break;
							}
						}
						return bestIndex;
					}

					case ColumnType.LongInteger:
					{
						var value_long = (long)value;
						long best_long = 0;
						int bestIndex = -1;
						switch (matchType)
						{
							case ImportMatchType.ChooseNext:
								best_long = Int64.MaxValue;
								break;
							case ImportMatchType.ChoosePrev:
								best_long = Int64.MinValue;
								break;
							case ImportMatchType.ChooseNearest:
								best_long = Int64.MaxValue;
								break;
						}
						for (int i = startIndex; i < count; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;
							if (_nullable && IsNull_Impl(i))
								continue;

							long current = GetLongInteger(i);
							if (current == value_long)
							{
								return i;
							}
							switch (matchType)
							{
								case ImportMatchType.Exact:
									break;
								case ImportMatchType.ChooseNext:
									if (current > value_long && current < best_long)
									{
										best_long = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChoosePrev:
									if (current < value_long && current > best_long)
									{
										best_long = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChooseNearest:
									if (Math.Abs(current - value_long) < best_long)
									{
										best_long = Math.Abs(current - value_long);
										bestIndex = i;
									}
									break;
							}
						}
						return bestIndex;
					}
					case ColumnType.Float:
					{
						double value_float = (double)value;
						double best_float = 0.0;
						int bestIndex = -1;
						switch (matchType)
						{
							case ImportMatchType.ChooseNext:
								best_float = Double.PositiveInfinity;
								break;
							case ImportMatchType.ChoosePrev:
								best_float = Double.NegativeInfinity;
								break;
							case ImportMatchType.ChooseNearest:
								best_float = Double.PositiveInfinity;
								break;
						}
						for (int i = startIndex; i < count; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;
							if (_nullable && IsNull_Impl(i))
								continue;

							double current = GetFloatingPoint(i);
							if (current == value_float)
							{
								return i;
							}
							switch (matchType)
							{
								case ImportMatchType.Exact:
									break;
								case ImportMatchType.ChooseNext:
									if (current > value_float && current < best_float)
									{
										best_float = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChoosePrev:
									if (current < value_float && current > best_float)
									{
										best_float = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChooseNearest:
									if (Math.Abs(current - value_float) < best_float)
									{
										best_float = Math.Abs(current - value_float);
										bestIndex = i;
									}
									break;
							}
						}
						return bestIndex;
					}

					case ColumnType.Decimal:
					{
						var value_dec = (decimal)value;
						decimal best_dec = 0;
						int bestIndex = -1;
						switch (matchType)
						{
							case ImportMatchType.ChooseNext:
								// These constructor arguments build decimal.MaxValue (false) and
								// decimal.MinValue (true), the starting bounds.
								best_dec = new decimal(-1, -1, -1, false, 0);
								break;
							case ImportMatchType.ChoosePrev:
								best_dec = new decimal(-1, -1, -1, true, 0);
								break;
							case ImportMatchType.ChooseNearest:
								best_dec = new decimal(-1, -1, -1, false, 0);
								break;
						}
						for (int i = startIndex; i < count; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;
							if (_nullable && IsNull_Impl(i))
								continue;

							decimal current = GetDecimal(i);
							if (current == value_dec)
							{
								return i;
							}
							switch (matchType)
							{
								case ImportMatchType.Exact:
									break;
								case ImportMatchType.ChooseNext:
									if (current > value_dec && current < best_dec)
									{
										best_dec = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChoosePrev:
									if (current < value_dec && current > best_dec)
									{
										best_dec = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChooseNearest:
									if (Math.Abs(current - value_dec) < best_dec)
									{
										best_dec = Math.Abs(current - value_dec);
										bestIndex = i;
									}
									break;
							}
						}
						return bestIndex;
					}

					case ColumnType.Date:
					{
						long value_date_time = ((DateTime)value).Ticks;
						long best_date_time = 0;
						int bestIndex = -1;
						switch (matchType)
						{
							case ImportMatchType.ChooseNext:
								best_date_time = (long)DateTime.MaxValue.Ticks;
								break;
							case ImportMatchType.ChoosePrev:
								best_date_time = (long)DateTime.MinValue.Ticks;
								break;
							case ImportMatchType.ChooseNearest:
								best_date_time = (long)DateTime.MaxValue.Ticks;
								break;
						}
						for (int i = startIndex; i < count; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;
							if (_nullable && IsNull_Impl(i))
								continue;

							// Dates are compared as tick counts read through the long-integer
							// accessor.
							long current = GetLongInteger(i);
							if (current == value_date_time)
							{
								return i;
							}
							switch (matchType)
							{
								case ImportMatchType.Exact:
									break;
								case ImportMatchType.ChooseNext:
									if (current > value_date_time && current < best_date_time)
									{
										best_date_time = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChoosePrev:
									if (current < value_date_time && current > best_date_time)
									{
										best_date_time = current;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChooseNearest:
									if (Math.Abs(current - value_date_time) < best_date_time)
									{
										best_date_time = Math.Abs(current - value_date_time);
										bestIndex = i;
									}
									break;
							}
						}
						return bestIndex;
					}
					case ColumnType.String:
					{
						var value_str = (string)value;
						string best_str = null;
						int bestIndex = -1;
						for (int i = startIndex; i < count; i++)
						{
							if (_layer.IsDeletedOrGrouped_Impl(i))
								continue;
							if (_nullable && IsNull_Impl(i))
								continue;

							string str = GetString(i);
							if (str.Equals(value_str))
							{
								return i;
							}
							switch (matchType)
							{
								case ImportMatchType.Exact:
									break;
								case ImportMatchType.ChooseNext:
									if (str.CompareTo(value_str) > 0 && (best_str == null || str.CompareTo(best_str) < 0))
									{
										best_str = str;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChoosePrev:
									if (str.CompareTo(value_str) < 0 && (best_str == null || str.CompareTo(best_str) > 0))
									{
										best_str = str;
										bestIndex = i;
									}
									break;
								case ImportMatchType.ChooseNearest:
									throw new ArgumentException("Err_CantFindNearestOnStringColumn");
							}
						}
						return bestIndex;
					}
				}
			}
			// Column types not handled above never match.
			return -1;
		}

		/// <summary>
		/// Find some string values. These values must be exact matches.
		/// </summary>
		/// <param name="values">The values to search for. String containing the wanted value as key. True if the object has been found.</param>
		/// <returns>An array with the occurrences of the values as index sorted in ascending order. If no values have been found the returned array will be empty.</returns>
		public int[] FindValues_Exact(Dictionary<string, bool> values)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			var ta = _layer.StartAndGetTransaction(null);
			try
			{
				_layer.ReadLock(ta);

				// Only keys of the dictionary are consulted; its bool values are not read.
				if (_indexed && _type == ColumnType.String)
				{
					// Use the index
					var set = new Dictionary<int, bool>();
					foreach (string key in values.Keys)
					{
						int[] indices = _lookupIndex.FindMatchingIndices(key);
						foreach (int index in indices)
						{
							set[index] = true;
						}
					}

					var _hits = new int[set.Count];
					int count = 0;
					foreach (int i in set.Keys)
					{
						_hits[count++] = i;
					}
					Array.Sort(_hits);

					return _hits;
				}
				else
				{
					// The linear scan compares formatted text and yields ascending rows by
					// construction.
					var row_list = new List<int>();

					// Do a simple linear scan
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
					{
						if (_layer.IsDeletedOrGrouped_Impl(i))
							continue;

						string text = GetFormattedValue(i);
						if (values.ContainsKey(text))
						{
							row_list.Add(i);
						}
					}

					return row_list.ToArray();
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
		} // end FindValues_Exact

		/// <summary>
		/// Find all occurances of #value as prefix.
		/// </summary>
		/// <remarks>This is used for auto-completion of object id's in the flat-file editor.</remarks>
		/// <param name="value">Value to search for as prefix.</param>
		/// <returns>All found occurences</returns>
		public IEnumerable<int> FindValue_Prefix(string value)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			var ta = _layer.StartAndGetTransaction(null);
			try
			{
				_layer.ReadLock(ta);

				// Indexed string columns answer from the lookup index. Other columns compare
				// formatted text in a linear scan.
				if (_indexed && _type == ColumnType.String)
				{
					// Use the index
					return _lookupIndex.FindMatchingIndices_Prefix(value);
				}
				var row_list = new List<int>();

				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i))
						continue;

					string text = GetFormattedValue(i);
					if (text.StartsWith(value))
					{
						row_list.Add(i);
					}
				}
				return row_list;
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
		} // end FindValue_Prefix(value)

		/// <summary>
		/// Find a value in the #index array.
		/// </summary>
		/// <remarks>This method is used in the context of importing, it basically does a predictable lookup of a value in an array.</remarks>
		/// <param name="value">The value to look for.</param>
		/// <param name="matchType">How to match the value to the array elements, esp. how to behave if matches are not exact.</param>
		/// <param name="index">Sorted array with indices to values.</param>
		/// <param name="format">Format provider to use when converting #value to a string.</param>
		/// <returns>The index of the value found or -1 if it the value was not found. If #value is null or DBNull the empty string is searched for.</returns>
		public int FindValueAsText(object value, ImportMatchType matchType, int[] index, IFormatProvider format)
		{
			// Binary search over index. The array must be sorted by the same ordinal CompareTo
			// ordering of the formatted text, or the result is unpredictable.
			int low = 0, high = index.Length;
			if (high == 0)
				return -1;

			string cmp;
			if (value != null && !Convert.IsDBNull(value))
			{
				cmp = (string)ConvertToColumnType(value, ColumnType.String, format, false);
			}
			else
			{
				// Null or DBNull searches for the empty string.
				cmp = "";
			}

			if (IsOwnerColumn || IsAlternativeOwnerColumn)
			{
				while (low < high)
				{
					int mid = (low + high) / 2;
					int objectIndex = index[mid];
					string str = GetOwnerString(objectIndex);
					if (str.Equals(cmp))
					{
						return objectIndex;
					}
					if (str.CompareTo(cmp) > 0)
					{
						high = mid;
					}
					else
					{
						low = mid + 1;
					}
				}
			}
			else
			{
				while (low < high)
				{
					int mid = (low + high) / 2;
					int objectIndex = index[mid];
					string str = GetFormattedValue(objectIndex, format);
					if (str.Equals(cmp))
					{
						return objectIndex;
					}
					if (str.CompareTo(cmp) > 0)
					{
						high = mid;
					}
					else
					{
						low = mid + 1;
					}
				}
			}

			// Here low is the insertion point. For texts "a", "c", "e" and a search for "d", low
			// is 2: GreaterThan returns the row for "e", LessThan the row for "c", and Nearest
			// returns -1.
			switch (matchType)
			{
				case ImportMatchType.Exact:
					return -1;
				case ImportMatchType.ChooseNext:
					if (low == index.Length)
					{
						return -1;
					}
					return index[low];
				case ImportMatchType.ChoosePrev:
					if (low == 0)
					{
						return -1;
					}
					return (index[low - 1]);
			}
			return -1;
		} // end FindValueAsText

		/// <summary>
		/// Determines if values from a column are formatted with a
		/// thousand separator.
		/// </summary>
		/// <remarks>Get the flag for all formats of the column family or Sets flags for all formats in the column family.</remarks>
		/// <returns>True or False (get). The flag.</returns>
		public bool ShowThousandSeparator
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				}
				var ta = _layer.StartAndGetTransaction(null);
				try
				{
					_layer.ReadLock(ta);
					return _useSeparator;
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
					throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				}
				var ta = value
					? _layer.StartAndGetTransaction("TA_ShowSeparator")
					: _layer.StartAndGetTransaction("TA_HideSeparator");
				try
				{
					_layer.WriteLock(ta);
					// Setting the current value fires no notice and stores no memento.
					if (value == _useSeparator)
						return;
					EventHub.FireEvent(ta, this, EventHub.EventType.SeparatorChanged, false);
					ta.SaveObjectMemento(this);
					_useSeparator = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.SeparatorChanged, true);
					// Pushes the flag to every column in the family. Members that already hold the
					// value return early, so the nested setter calls end there.
					foreach (var aboveCol in ColsAboveForFormats)
					{
						aboveCol.ShowThousandSeparator = value;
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
		}

		/// <summary>
		/// Convenience method providing access to all columns similar to the current column family
		/// </summary>
		/// <remarks>The locality is not ensured, because the family members are assumed to be close by
		/// virtue of family relationship anyway.</remarks>
		/// <returns></returns>
		private IEnumerable<Column> ColsAboveForFormats
		{
			get
			{
				// The family is the columns with this column's key in the owner layers above.
				return ThisColumnAbove;
			}
		}

		/// <summary>
		/// Format a value using the column's type and settings.
		/// </summary>
		/// <remarks>Format the object as a string using the format settings of this column.</remarks>
		/// <returns>Formatted text.</returns>
		public string Format(object value)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}
			var ta = _layer.StartAndGetTransaction(null);
			try
			{
				_layer.ReadLock(ta);
				return Format(value, _type, _decimals, _useSeparator);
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

		internal static string Format(object value, ColumnType type, int decimals, bool separator)
		{
			// An empty string formats as empty, whatever the column type.
			if (value == null || value.Equals(""))
			{
				return "";
			}
			switch (type)
			{
				case ColumnType.String:
					return value.ToString();
				case ColumnType.Integer:
				case ColumnType.LongInteger:
				case ColumnType.Float:
				case ColumnType.Decimal:
					if (separator)
					{
						// "n" adds group separators and "f" does not, both using the current
						// culture. For example, 1234.5 with 2 decimals gives "1,234.50" or
						// "1234.50" under an English culture.
						return String.Format("{0:n" + decimals + "}", value);
					}
					return String.Format("{0:f" + decimals + "}", value);
				case ColumnType.Date:
					// DateTime.MinValue is shown as empty.
					if (value.Equals(DateTime.MinValue))
					{
						return "";
					}
					return ((DateTime)value).ToShortDateString();
			}
			return value.ToString();
		}

		#endregion
	}
}
