#region ***  using block  ***
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Security.Authentication;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
#endregion
namespace SymeLor.GeoMarketing.Backend
{
	// Represents a column of map metadata.
	public partial class Column : IColumn, IUndoSubject, IMetadataOwner, IEventSource
	{
		#region methods

		/// <summary>
		/// Count the occurrences of the categories of a partition definition
		/// among the selected objects.
		/// </summary>
		/// <param name="classBounds">
		/// The category ranges of the partition definition. The amount of
		/// entries must be the same as the length of objectCount.
		/// </param>
		/// <param name="objectCount">
		/// this array will be filled with the count of occurrences of each
		/// class of the partition definition. The length must be the same as
		/// the length of classBounds!
		/// </param>
		/// <param name="selectedKeys">
		/// The keys of the objects to be counted.
		/// </param>
		public void CountPartition(CategoryRange[] classBounds,
			int[] objectCount, int[] selectedKeys)
		{
			// Every public member checks disposal first, before any transaction is opened on the
			// layer.
			if (_disposed)
				throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// Check parameters
			if (objectCount == null || classBounds == null ||
				classBounds.Length != objectCount.Length)
				throw new ArgumentException();

			// With no classes there is nothing to fill, so no transaction is started.
			if (classBounds.Length == 0)
				return;

			Transaction t = _layer.StartAndGetTransaction();

			// Carry out transaction
			try
			{
				// The read lock keeps the values and the key-to-index mapping stable while the
				// keys are walked.
				_layer.ReadLock(t);

				int i;
				// Counts are reset here, so the caller may pass in a reused array without clearing
				// it.
				for (i = 0; i < classBounds.Length; i++)
					objectCount[i] = 0;

				foreach (int id in selectedKeys)
				{
					// A key the layer does not know gives a negative index and is skipped, not
					// counted.
					int sortedIndex = _layer.GetUnsortedObjectIndex(id);
					if (sortedIndex < 0)
						continue;
					// Null cells fall into no class; a non-nullable column never holds one, so the
					// null check is skipped for it.
					if (!_nullable || !IsNull_Impl(sortedIndex))
					{
						// Inc. counter for this interval
						decimal n = GetValueAsDecimal(sortedIndex);
						// A value outside every range gives a negative index and is dropped, so
						// the counts may add up to less than the number of keys.
						int intervalIndex = GetCategoryIndex(n, classBounds);
						if (intervalIndex < 0)
							continue;
						objectCount[intervalIndex]++;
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
				// The commit runs on every exit path, including the early return for an empty
				// class list.
				_layer.CommitTransaction();
			}
		}


		/// <summary>
		/// Count the occurrences of different values in a list of raw values.
		/// </summary>
		/// <param name="values">
		/// The values to be counted. May not be null, but may contain null
		/// entries which won't be counted but treated as an invalid value
		/// and ignored.
		/// Make sure that values does not contain any value more than once!
		/// If it does, the resulting counting numbers might be incorrect.
		/// </param>
		/// <param name="objectCount">
		/// this array will be filled with the count of occurrences of each
		/// of the entries of values. The length must be the same as
		/// the length of values!
		/// </param>
		/// <param name="mapLayer">
		/// If provided (to ensure consistent reading), each value is checked
		/// to hold true for IsObjectVisible against this maplayer.
		/// </param>
		public void CountValues(object[] values, int[] objectCount, IMapLayer mapLayer)
		{
			if (_disposed)
				throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// Check parameters
			if (objectCount == null || values == null ||
				values.Length != objectCount.Length)
				throw new ArgumentException();

			// With no values there is nothing to fill, so no transaction is started.
			if (objectCount.Length == 0)
				return;

			Transaction t = _layer.StartAndGetTransaction();

			// Carry out transaction
			try
			{
				_layer.ReadLock(t);
				// Visibility is decided by the map's layout as well as the layer, so the layout is
				// read-locked in the same transaction before any IsObjectVisible_Impl call.
				if (mapLayer != null)
					((Layout)((ILayoutElement)((IMapItem)mapLayer).Map).Layout).ReadLock(t);

				// Create dictionary of possible values
				Dictionary<object, int> valueCount = new Dictionary<object, int>();
				// Keys are compared with the values' default equality, so a boxed long 5 does not
				// match a boxed int 5 stored in an Int column. Convert the values with
				// ConvertToColumnType first. Duplicate entries share one key and each receives the
				// same total.
				foreach (object val in values)
					if (val != null)
						valueCount[val] = 0;

				// Count
				for (int sortedIndex = 0;
					sortedIndex < _layer.PhysicalObjectCount_Impl; sortedIndex++)
				{
					// Every physical slot is visited, so deleted and grouped slots have to be
					// skipped here.
					if (_layer.IsDeletedOrGrouped_Impl(sortedIndex))
						continue;
					if (_nullable && IsNull_Impl(sortedIndex))
						continue;
					// When a map layer is passed, objects hidden in it are left out, so the counts
					// match what the map shows.
					if (mapLayer != null && !(((MapLayer)mapLayer).IsObjectVisible_Impl(sortedIndex)))
						continue;
					object val = this[sortedIndex];

					// Inc. counter for this value
					if (valueCount.ContainsKey(val))
						valueCount[val] = ++valueCount[val];
				}

				// Copy values to result array
				for (int i = 0; i < objectCount.Length; i++)
					objectCount[i] = values[i] == null ? 0 : valueCount[values[i]];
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
		/// Count the occurrences of different values in a list of raw values. Use
		/// this method to speed up counting.
		/// </summary>
		/// <param name="values">
		/// The values to be counted. May not be null, but may contain null
		/// entries which won't be counted but treated as an invalid value
		/// and ignored.
		/// Make sure that values does not contain any value more than once!
		/// If it does, the resulting counting numbers might be incorrect.
		/// </param>
		/// <param name="objectCount">
		/// this array will be filled with the count of occurrences of each
		/// of the entries of values. The length must be the same as
		/// the length of values!
		/// </param>
		/// <param name="selectedKeys">
		/// The keys of the objects to be counted.
		/// </param>
		public void CountValues(object[] values, int[] objectCount,
			int[] selectedKeys)
		{
			if (_disposed)
				throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// Check parameters
			if (objectCount == null || values == null ||
				values.Length != objectCount.Length)
				throw new ArgumentException();

			// With no values there is nothing to fill, so no transaction is started.
			if (objectCount.Length == 0)
				return;

			Transaction t = _layer.StartAndGetTransaction();

			// Carry out transaction
			try
			{
				_layer.ReadLock(t);

				// Create dictionary of possible values
				Dictionary<object, int> valueCount = new Dictionary<object, int>();
				// Same matching rule as the other overload: keys use default equality, so the
				// values must already have the column's type.
				foreach (object val in values)
					if (val != null)
						valueCount[val] = 0;

				// Count
				foreach (int id in selectedKeys)
				{
					// Only the selected keys are visited, so deleted objects are excluded by the
					// caller's choice of keys.
					int sortedIndex = _layer.GetUnsortedObjectIndex(id);
					if (sortedIndex < 0)
						continue;
					if (_nullable && IsNull_Impl(sortedIndex))
						continue;
					object val = this[sortedIndex];

					// Inc. counter for this value
					if (valueCount.ContainsKey(val))
						valueCount[val] = ++valueCount[val];
				}

				// Copy values to result array
				for (int i = 0; i < objectCount.Length; i++)
					objectCount[i] = values[i] == null ? 0 : valueCount[values[i]];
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

		public object ConvertToColumnType(object obj)
		{
			// A null format provider means the current culture is used for parsing and formatting.
			return ConvertToColumnType(obj, this.Type, null, this._nullable);
		}

		public object ConvertToColumnType_TypeSafe(object obj)
		{
			return ConvertToColumnType_TypeSafe(obj, this.Type, null, this._nullable);
		}

		/// <summary>
		/// With the invariant culture, text such as "1.5" parses the same way whatever the
		/// machine's regional settings are.
		/// </summary>
		public object ConvertToColumnType_Invariant(object obj)
		{
			return ConvertToColumnType(obj, this.Type,
				System.Globalization.CultureInfo.InvariantCulture, this._nullable);
		}

		/// <summary>
		/// Converts a raw value to the CLR type stored for a column type. Null, DBNull and the
		/// empty string become DBNull for nullable columns and the type's default otherwise; for
		/// DateTime that default is today's date. Text that cannot be parsed throws, and unknown
		/// column types throw ArgumentException.
		/// </summary>
		public static object ConvertToColumnType(object obj, ColumnType type,
			IFormatProvider format, bool nullable)
		{
			switch (type)
			{
			case ColumnType.Int:
				if (obj == null)
					return (nullable ? DBNull.Value : (object)0);
				else if (obj is int)
					return obj;
				else if (obj is long)
					return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)obj));
				else if (obj is double)
				{
					// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Values out
					// of range are clamped, so 3e9 gives int.MaxValue instead of throwing.
					double value = Math.Round((double)obj);
					if (value > int.MaxValue)
						return int.MaxValue;
					else if (value < int.MinValue)
						return int.MinValue;
					else
						return (int)value;
				}
				else if (obj is decimal)
				{
					decimal value = Math.Round((decimal)obj);
					if (value > int.MaxValue)
						return int.MaxValue;
					else if ((decimal)value < int.MinValue)
						return int.MinValue;
					else
						return (int)value;
				}
				else if (obj is string)
				{
					// Text is parsed as decimal, rounded, and sent back through the decimal branch
					// so the same clamping applies: "12.5" gives 12 and "5000000000" gives
					// int.MaxValue.
					if (((string)obj).Equals(""))
						return (nullable ? DBNull.Value : (object)0);
					else
						if (format == null)
							return ConvertToColumnType(
								Math.Round(Decimal.Parse((string)obj)),
								type, format, nullable);
						else
							return ConvertToColumnType(
								Math.Round(Decimal.Parse((string)obj, format)),
								type, format, nullable);
				}
				else if (Convert.IsDBNull(obj))
					return nullable ? DBNull.Value : (object)0;
				else
					return Convert.ChangeType(obj, typeof(int), format);

			case ColumnType.LongInteger:
				if (obj == null)
					return (nullable ? DBNull.Value : (object)0L);
				else if (obj is long)
					return obj;
				else if (obj is int)
					return (long)(int)obj;
				else if (obj is double)
				{
					// Out-of-range doubles are clamped to the long limits rather than overflowing
					// the cast.
					double value = Math.Round((double)obj);
					if (value > long.MaxValue)
						return long.MaxValue;
					else if (value < long.MinValue)
						return long.MinValue;
					else
						return (long)value;
				}
				else if (obj is decimal)
				{
					decimal value = Math.Round((decimal)obj);
					if (value > long.MaxValue)
						return long.MaxValue;
					else if (value < long.MinValue)
						return long.MinValue;
					else
						return (long)value;
				}
				else if (obj is string)
				{
					// Text goes through decimal for the same reason as in the Int case, so
					// fractions are rounded and large values clamped.
					if (((string)obj).Equals(""))
						return nullable ? DBNull.Value : (object)0L;
					else
						if (format == null)
							return ConvertToColumnType(
								Math.Round(Decimal.Parse((string)obj)),
								type, format, nullable);
						else
							return ConvertToColumnType(
								Math.Round(Decimal.Parse((string)obj, format)),
								type, format, nullable);
				}
				else if (Convert.IsDBNull(obj))
					return nullable ? DBNull.Value : (object)0L;
				else
					return Convert.ChangeType(obj, typeof(long), format);

			case ColumnType.Double:
				if (obj == null)
					return (nullable ? DBNull.Value : (object)0.0);
				else if (obj is double)
					return obj;
				else if (obj is int)
					return (double)(int)obj;
				else if (obj is long)
					return (double)(long)obj;
				else if (obj is decimal)
					return (double)(decimal)obj;
				else if (obj is string)
				{
					// Parsing uses the current culture when no format is given, so "1,5" reads
					// differently on different machines.
					if (((string)obj).Equals(""))
						return nullable ? DBNull.Value : (object)0.0;
					else
						if (format == null)
							return Double.Parse((string)obj);
						else
							return Double.Parse((string)obj, format);
				}
				else if (Convert.IsDBNull(obj))
					return nullable ? DBNull.Value : (object)0.0;
				else
					return Convert.ChangeType(obj, typeof(double), format);

			case ColumnType.Decimal:
				if (obj == null)
					return (nullable ? DBNull.Value : (object)new decimal(0));
				else if (obj is decimal)
					return obj;
				else if (obj is int)
					return (decimal)(int)obj;
				else if (obj is long)
					return (decimal)(long)obj;
				else if (obj is double)
					return Tools.SafeDecimalCast((double)obj);
				else if (obj is string)
				{
					if (((string)obj).Equals(""))
						return nullable ? DBNull.Value : (object)new decimal(0);
					else
						if (format == null)
							return Decimal.Parse((string)obj);
						else
							return Decimal.Parse((string)obj, format);
				}
				else if (Convert.IsDBNull(obj))
					return nullable ? DBNull.Value : (object)new decimal(0);
				else
					return Convert.ChangeType(obj, typeof(decimal), format);

			case ColumnType.DateTime:
				if (obj == null)
					return (nullable ? DBNull.Value : (object)DateTime.Today);
				else if (obj is DateTime)
					return obj;
				else if (obj is string)
				{
					// The empty string counts as no value here, just as null does.
					if (obj.Equals(""))
						return nullable ? DBNull.Value : (object)DateTime.Today;
					else
						if (format == null)
							return DateTime.Parse((string)obj);
						else
							return DateTime.Parse((string)obj, format);
				}
				else if (Convert.IsDBNull(obj))
					return nullable ? DBNull.Value : (object)DateTime.Today;
				else
					return Convert.ChangeType(obj, typeof(DateTime), format);

			case ColumnType.String:
				if (obj == null)
					return (nullable ? DBNull.Value : (object)"");
				else if (obj is string)
					return ((string)obj).Trim();
				else
					if (format == null && !Convert.IsDBNull(obj))
						return obj.ToString().Trim();
					else if (obj is int)
						return ((int)obj).ToString(format).Trim();
					else if (obj is long)
						return ((long)obj).ToString(format).Trim();
					else if (obj is double)
						return ((double)obj).ToString(format).Trim();
					else if (obj is decimal)
						return ((decimal)obj).ToString(format).Trim();
					else if (obj is DateTime)
						return ((DateTime)obj).ToString(format).Trim();
					else if (Convert.IsDBNull(obj))
						return (nullable ? DBNull.Value : (object)"");
					else
						return Convert.ChangeType(obj, typeof(String), format);

			default:
				throw new ArgumentException();
			}

		}

		/// <summary>
		/// Convenience overload for callers that do not need to know whether the conversion failed.
		/// </summary>
		public static object ConvertToColumnType_TypeSafe(object obj, ColumnType type,
			IFormatProvider format, bool nullable)
		{
			bool error = false;
			return ConvertToColumnType_TypeSafe(obj, type, format, nullable,
				out error);
		}

		/// <summary>
		/// Same conversions as ConvertToColumnType, but failures never throw, except for an unknown
		/// column type. They set error, and for non-nullable columns the result is a fallback
		/// value: the type's minimum for Int and Long, zero for Double and Decimal, today for
		/// DateTime and "" for String. Clamped numbers also set error but still return the clamped
		/// value.
		/// </summary>
		public static object ConvertToColumnType_TypeSafe(object obj, ColumnType type,
			IFormatProvider format, bool nullable, out bool error)
		{
			error = false;
			switch (type)
			{
			case ColumnType.Int:
				{
					if (obj == null)
						return (nullable ? DBNull.Value : (object)0);
					else if (obj is int)
						return obj;
					else if (obj is long)
					{
						long value = (long)obj;
						if (value > int.MaxValue)
						{
							error = true;
							return int.MaxValue;
						}
						else if (value < int.MinValue)
						{
							error = true;
							return int.MinValue;
						}
						else
							return (int)value;
					}
					else if (obj is double)
					{
						double value = Math.Round((double)obj);
						if (value > int.MaxValue)
						{
							error = true;
							return int.MaxValue;
						}
						else if (value < int.MinValue)
						{
							error = true;
							return int.MinValue;
						}
						else
							return (int)value;
					}
					else if (obj is decimal)
					{
						decimal value = Math.Round((decimal)obj);
						if (value > int.MaxValue)
						{
							error = true;
							return int.MaxValue;
						}
						else if ((decimal)value < int.MinValue)
						{
							error = true;
							return int.MinValue;
						}
						else
							return (int)value;
					}
					else if (obj is string)
					{
						// The empty string is treated as no value, not as an error.
						if (((string)obj).Equals(""))
							return (nullable ? DBNull.Value : (object)0);
						else
							if (format == null)
							{
								decimal result = 0;
								// A successful parse is passed to the throwing converter, which
								// only rounds and clamps a decimal, so it cannot throw. The
								// clamping there does not set error, so "5000000000" returns
								// int.MaxValue with error still false.
								if (decimal.TryParse((string)obj, out result))
								{
									return ConvertToColumnType(
										Math.Round(result), type, format, nullable);
								}
								else
								{
									error = true;
									// int.MinValue is returned on failure, not 0, so that a failed
									// parse cannot be mistaken for a real zero.
									return nullable ? DBNull.Value : (object)(int.MinValue);
								}
							}
							else
							{
								decimal result = 0;
								// NumberStyles.Any also accepts thousands separators, currency
								// symbols, parentheses and exponents.
								if (decimal.TryParse((string)obj,
									System.Globalization.NumberStyles.Any, format, out result))
								{
									return ConvertToColumnType(
										Math.Round(result), type, format, nullable);
								}
								else
								{
									error = true;
									return nullable ? DBNull.Value : (object)(int.MinValue);
								}
							}
					}
					else if (Convert.IsDBNull(obj))
						return nullable ? DBNull.Value : (object)0;
					else
						try
						{
							return Convert.ChangeType(obj, typeof(int), format);
						}
						catch
						{
							error = true;
							return nullable ? DBNull.Value : (object)(int.MinValue);
						}
				}

			case ColumnType.LongInteger:
				{
					if (obj == null)
						return (nullable ? DBNull.Value : (object)0L);
					else if (obj is long)
						return obj;
					else if (obj is int)
						return (long)(int)obj;
					else if (obj is double)
					{
						double value = Math.Round((double)obj);
						if (value > long.MaxValue)
						{
							error = true;
							return long.MaxValue;
						}
						else if (value < long.MinValue)
						{
							error = true;
							return long.MinValue;
						}
						else
							return (long)value;
					}
					else if (obj is decimal)
					{
						decimal value = Math.Round((decimal)obj);
						if (value > long.MaxValue)
						{
							error = true;
							return long.MaxValue;
						}
						else if (value < long.MinValue)
						{
							error = true;
							return long.MinValue;
						}
						else
							return (long)value;
					}
					else if (obj is string)
					{
						if (((string)obj).Equals(""))
							return nullable ? DBNull.Value : (object)0L;
						else
							if (format == null)
							{
								decimal result = 0;
								if (decimal.TryParse((string)obj, out result))
								{
									return ConvertToColumnType(
										Math.Round(result), type, format, nullable);
								}
								else
								{
									error = true;
									// long.MinValue is the failure value, the same way
									// int.MinValue is for Int.
									return nullable ? DBNull.Value : (object)(long.MinValue);
								}
							}
							else
							{
								decimal result = 0;
								if (decimal.TryParse((string)obj,
									System.Globalization.NumberStyles.Any, format, out result))
								{
									return ConvertToColumnType(
										Math.Round(result), type, format, nullable);
								}
								else
								{
									error = true;
									return nullable ? DBNull.Value : (object)(long.MinValue);
								}
							}
					}
					else if (Convert.IsDBNull(obj))
						return nullable ? DBNull.Value : (object)0L;
					else
						try
						{
							return Convert.ChangeType(obj, typeof(long), format);
						}
						catch
						{
							error = true;
							return nullable ? DBNull.Value : (object)(long.MinValue);
						}
				}
			case ColumnType.Double:
				{
					if (obj == null)
						return (nullable ? DBNull.Value : (object)0.0);
					else if (obj is double)
						return obj;
					else if (obj is int)
						return (double)(int)obj;
					else if (obj is long)
						return (double)(long)obj;
					else if (obj is decimal)
						return (double)(decimal)obj;
					else if (obj is string)
					{
						if (((string)obj).Equals(""))
							return nullable ? DBNull.Value : (object)0.0;
						else
							if (format == null)
							{
								double result = 0;
								// Without a format, TryParse uses the current culture.
								if (Double.TryParse((string)obj, out result))
								{
									return result;
								}
								else
								{
									error = true;
									return nullable ? DBNull.Value : (object)0.0;
								}
							}
							else
							{
								double result = 0;
								if (Double.TryParse((string)obj,
									System.Globalization.NumberStyles.Any, format, out result))
								{
									return result;
								}
								else
								{
									error = true;
									return nullable ? DBNull.Value : (object)0.0;
								}
							}
					}
					else if (Convert.IsDBNull(obj))
						return nullable ? DBNull.Value : (object)0.0;
					else
						try
						{
							return Convert.ChangeType(obj, typeof(double), format);
						}
						catch
						{
							error = true;
							return nullable ? DBNull.Value : (object)0.0;
						}
				}
			case ColumnType.Decimal:
				{
					if (obj == null)
						return (nullable ? DBNull.Value : (object)new decimal(0));
					else if (obj is decimal)
						return obj;
					else if (obj is int)
						return (decimal)(int)obj;
					else if (obj is long)
						return (decimal)(long)obj;
					else if (obj is double)
						return Tools.SafeDecimalCast((double)obj);
					else if (obj is string)
					{
						if (((string)obj).Equals(""))
							return nullable ? DBNull.Value : (object)new decimal(0);
						else
							if (format == null)
							{
								decimal result = 0;
								if (decimal.TryParse((string)obj, out result))
								{
									return result;
								}
								else
								{
									error = true;
									return nullable ? DBNull.Value : (object)new decimal(0);
								}
							}
							else
							{
								decimal result = 0;
								if (decimal.TryParse((string)obj,
									System.Globalization.NumberStyles.Any, format, out result))
								{
									return result;
								}
								else
								{
									error = true;
									return nullable ? DBNull.Value : (object)new decimal(0);
								}
							}
					}
					else if (Convert.IsDBNull(obj))
						return nullable ? DBNull.Value : (object)new decimal(0);
					else
						try
						{
							return Convert.ChangeType(obj, typeof(decimal), format);
						}
						catch
						{
							error = true;
							return nullable ? DBNull.Value : (object)new decimal(0);
						}
				}
			case ColumnType.DateTime:
				{
					if (obj == null)
						return (nullable ? DBNull.Value : (object)DateTime.Today);
					else if (obj is DateTime)
						return obj;
					else if (obj is string)
					{
						// Unlike the other types there is no empty-string check, so "" reaches
						// TryParse, fails and sets error.
						if (format == null)
						{
							DateTime result = DateTime.Today;
							if (DateTime.TryParse((string)obj, out result))
							{
								return result;
							}
							else
							{
								error = true;
								return nullable ? DBNull.Value : (object)DateTime.Today;
							}
						}
						else
						{
							DateTime result = DateTime.Today;
							// Whitespace anywhere is allowed, and a string without a time zone is
							// taken as local time.
							if (DateTime.TryParse((string)obj,
								format,
								System.Globalization.DateTimeStyles.AllowLeadingWhite |
								System.Globalization.DateTimeStyles.AllowTrailingWhite |
								System.Globalization.DateTimeStyles.AllowInnerWhite |
								System.Globalization.DateTimeStyles.AssumeLocal,
								out result))
							{
								return result;
							}
							else
							{
								error = true;
								return nullable ? DBNull.Value : (object)DateTime.Today;
							}

						}
					}
					else if (Convert.IsDBNull(obj))
						return nullable ? DBNull.Value : (object)DateTime.Today;
					else
						try
						{
							return Convert.ChangeType(obj, typeof(DateTime), format);
						}
						catch
						{
							error = true;
							return nullable ? DBNull.Value : (object)DateTime.Today;
						}
				}
			case ColumnType.String:
				{
					if (obj == null)
						return (nullable ? DBNull.Value : (object)"");
					else if (obj is string)
						return ((string)obj).Trim();
					else
						if (format == null && !Convert.IsDBNull(obj))
							return obj.ToString().Trim();
						else if (obj is int)
							return ((int)obj).ToString(format).Trim();
						else if (obj is long)
							return ((long)obj).ToString(format).Trim();
						else if (obj is double)
							return ((double)obj).ToString(format).Trim();
						else if (obj is decimal)
							return ((decimal)obj).ToString(format).Trim();
						else if (obj is DateTime)
							return ((DateTime)obj).ToString(format).Trim();
						else if (Convert.IsDBNull(obj))
							return (nullable ? DBNull.Value : (object)"");
						else
							try
							{
								return Convert.ChangeType(obj, typeof(String), format);
							}
							catch
							{
								error = true;
								return nullable ? DBNull.Value : (object)"";
							}
				}

			default:
				throw new ArgumentException();
			}
		}

		public object ConvertToColumnType(object obj, IFormatProvider format)
		{
			if (_disposed)
				throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			return ConvertToColumnType(obj, this.Type, format, this._nullable);
		}

		#region property wrappers

		public bool IsVisible
		{
			get
			{
				if (_disposed)
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				// Even a plain read opens a transaction, so the value cannot be read while another
				// transaction holds the write lock.
				Transaction t = _layer.StartAndGetTransaction();

				try
				{
					_layer.ReadLock(t);
					return _visible;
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
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t;
				if (value)
					t = _layer.StartAndGetTransaction("TA_ShowColumn");
				else
					t = _layer.StartAndGetTransaction("TA_HideColumn");

				// Carry out transaction
				try
				{
					// The write lock is taken before the comparison, so the check and the change
					// see the same state.
					_layer.WriteLock(t);

					// Check if already what is required
					if (value == _visible)
						return;

					// Notify interested parties of change and give them the chance to
					// abort.
					EventHub.FireEvent(t, this, EventHub.EventType.VisibilityChanged, false);

					// Remember state in case we have to roll back
					t.SaveObjectMemento(this);

					// Finally make change
					_visible = value;

					// Notify interested parties that change has been made.
					EventHub.FireEvent(t, this, EventHub.EventType.VisibilityChanged, true);

					// Linked columns are updated through their own setters, each in its own
					// transaction. A column that already has the value returns at its equality
					// check, which ends the recursion.
					foreach (Column other in ColsAboveForFormats)
						other.IsVisible = value;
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

		public bool IsLocked
		{
			get
			{
				if (_disposed)
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction();

				try
				{
					_layer.ReadLock(t);
					return _locked;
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
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t;
				if (value)
					t = _layer.StartAndGetTransaction("TA_LockColumn");
				else
					t = _layer.StartAndGetTransaction("TA_UnlockColumn");

				// Carry out transaction
				try
				{
					// The write lock is taken before the comparison, so the check and the change
					// see the same state.
					_layer.WriteLock(t);

					// Check if already locked adequately
					if (value == _locked)
						return;

					// Notify interested parties of change and give them the chance to
					// abort.
					EventHub.FireEvent(t, this, EventHub.EventType.LockedChanged, false);

					// Remember state in case we have to roll back
					t.SaveObjectMemento(this);

					// Finally make change
					_locked = value;

					// Notify interested parties that change has been made.
					EventHub.FireEvent(t, this, EventHub.EventType.LockedChanged, true);

					// Linked columns are updated through their own setters; one that already has
					// the value stops at its equality check.
					foreach (Column other in ColsAboveForFormats)
						other.IsLocked = value;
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

		public ColumnDisplayMode DisplayMode
		{
			get
			{
				if (_disposed)
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction();

				try
				{
					_layer.ReadLock(t);
					// display mode only makes sense for doubles and ints
					if (_type == ColumnType.String || _type == ColumnType.DateTime)
						return ColumnDisplayMode.AsIs;
					return _displayMode;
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
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction("TA_ChangeDisplayMode");

				// Carry out transaction
				try
				{
					_layer.WriteLock(t);

					// display mode only makes sense for doubles and ints, others are
					// always AsIs
					if (_type == ColumnType.String || _type == ColumnType.DateTime)
						return;

					// Check if already what is required
					if (value == _displayMode)
						return;

					// Notify interested parties of change and give them the chance to
					// abort.
					EventHub.FireEvent(t, this, EventHub.EventType.DisplayModeChanged, false);

					// Remember state in case we have to roll back
					t.SaveObjectMemento(this);

					// Finally make change
					_displayMode = value;

					// Notify interested parties that change has been made.
					EventHub.FireEvent(t, this, EventHub.EventType.DisplayModeChanged, true);

					// Linked columns are updated through their own setters; a String or DateTime
					// column among them ignores the value.
					foreach (Column other in ColsAboveForFormats)
						other.DisplayMode = value;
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

		public ContentAlignment Alignment
		{
			get
			{
				if (_disposed)
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction();

				try
				{
					_layer.ReadLock(t);
					return _alignment;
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
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction("TA_ChangeColumnAlignment");

				// Carry out transaction
				try
				{
					_layer.WriteLock(t);

					// Check if already what is required
					if (value == Alignment)
						return;

					// Notify interested parties of change and give them the chance to
					// abort.
					EventHub.FireEvent(t, this, EventHub.EventType.AlignmentChanged, false);

					// Remember state in case we have to roll back
					t.SaveObjectMemento(this);

					// Finally make change
					_alignment = value;

					// Notify interested parties that change has been made.
					EventHub.FireEvent(t, this, EventHub.EventType.AlignmentChanged, true);

					// Linked columns are updated through their own setters; one that already has
					// the value stops at its equality check.
					foreach (Column other in ColsAboveForFormats)
						other.Alignment = value;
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

		public bool IsMultiline
		{
			get
			{
				if (_disposed)
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t = _layer.StartAndGetTransaction();

				try
				{
					_layer.ReadLock(t);
					return _multiline;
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
					throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				Transaction t;
				if (value)
					t = _layer.StartAndGetTransaction("TA_EnableMultiline");
				else
					t = _layer.StartAndGetTransaction("TA_DisableMultiline");

				// Carry out transaction
				try
				{
					_layer.WriteLock(t);

					// Check if already what is required
					if (value == _multiline)
						return;

					// Notify interested parties of change and give them the chance to
					// abort.
					EventHub.FireEvent(t, this, EventHub.EventType.MultilineChanged, false);

					// Remember state in case we have to roll back
					t.SaveObjectMemento(this);

					// Finally make change
					_multiline = value;

					// Notify interested parties that change has been made.
					EventHub.FireEvent(t, this, EventHub.EventType.MultilineChanged, true);

					// If multiline is no longer allowed, remove newlines from strings
					if (!value && Type == ColumnType.String)
					{
						// All cell values are stored for undo before any of them is rewritten, so
						// undo brings the original newlines back.
						StoreAllForUndo(t);
						for (int sortedIndex = 0; sortedIndex < _layer.PhysicalObjectCount_Impl;
							sortedIndex++)
						{
							// Deleted slots and null cells have no text to rewrite.
							if (_layer.IsDeleted_Impl(sortedIndex) || IsNull(sortedIndex))
								continue;
							string s = GetString(sortedIndex);
							// Only cells that contain a newline are written, so "a\nb" becomes "a
							// b" and other cells are left untouched. Only '\n' is replaced, so
							// "a\r\nb" becomes "a\r b".
							if (s.IndexOf('\n') >= 0)
								SetString(sortedIndex, s.Replace('\n', ' '), t, false, true);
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
		}

		#endregion
		#endregion

	}
}
