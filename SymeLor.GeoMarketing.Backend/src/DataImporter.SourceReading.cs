/*
 * Reads import source records on a pool thread into a temporary cache project, hands them out by
 * row index, and uses them to geocode, compare and build target rows and to draw or fit a preview
 * of the import. InitSource starts ReadSource. ReadSource stores each converted record through
 * CacheRecord in a tagged byte layout and records its start offset in _sourceDataPositions.
 * GetRecord and GetRecordWithoutGeometry block on _sourceMatchSync until that index is written or
 * the source is complete. In this code, _sourceWritten, _sourceWritePosition and _sourceComplete
 * change while _sourceMatchSync is held. The preview methods walk _matchings under
 * _matchTargetSync and sort objects into new, changed and unmatched groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
namespace SymeLor.GeoMarketing.Backend
{
	internal partial class DataImporter : IDataImporter, IDisposable
	{
		/// <summary>
		/// Returns the geometry to store for one source record. In SourceGeometry mode that is the
		/// source's own geometry; otherwise it is one part holding one point per matcher, the first
		/// matcher's point and then, in Both mode, the second's. A failed geocode stores a match
		/// error and yields null, but the second matcher still runs, so both failures are recorded.
		/// For an existing target row (targetIndex &gt;= 0) whose pre-geocode check columns all
		/// match, that matcher is skipped and the point (int.MaxValue, int.MaxValue) is used
		/// instead.
		/// </summary>
		private Point[][] GetGcPosition(int srcIndex, int targetIndex, object[] record, Point[][] geometry, ref GeocodeResult? gcr1, ref Geocoder.Geocoder gc1, ref GeocodeResult? gcr2, ref Geocoder.Geocoder gc2, ImportMatchType? matchTypeOverride, ref bool autoCorrected)
		{
			Point[][] result;
			if (this._firstMatchConfig.MatchMode == ImportPositionMode.SourceGeometry)
			{
				result = geometry;
			}
			else
			{
				// Set when either matcher fails, and checked only after both have run.
				bool flag = false;
				Point? position = null;
				if (targetIndex >= 0)
				{
					MatchColumnConfiguration[] updatePreGCCheckConfig = this._firstMatcher.UpdatePreGCCheckConfig;
					if (this.Matches(updatePreGCCheckConfig, record, targetIndex))
					{
						position = new Point(2147483647, 2147483647);
					}
				}
				if (!position.HasValue)
				{
					// The geocode result, geocoder and autoCorrected are passed by ref, so values
					// the matcher sets reach the caller.
					position = this._firstMatcher.GetGeometry(record, ref gcr1, ref gc1, matchTypeOverride, ref autoCorrected);
					if (!position.HasValue)
					{
						this._firstMatcher.StoreMatchError(srcIndex, record);
						flag = true;
					}
				}
				// Both mode example: first point (10,20) and second point (30,40) give { {
				// (10,20), (30,40) } }. If either point is missing, the whole result is null.
				if (this._importMode == DataImportMode.Both)
				{
					Point? position2 = null;
					if (targetIndex >= 0)
					{
						MatchColumnConfiguration[] updatePreGCCheckConfig2 = this._secondMatcher.UpdatePreGCCheckConfig;
						if (this.Matches(updatePreGCCheckConfig2, record, targetIndex))
						{
							position2 = new Point(2147483647, 2147483647);
						}
					}
					if (!position2.HasValue)
					{
						position2 = this._secondMatcher.GetGeometry(record, ref gcr2, ref gc2, matchTypeOverride, ref autoCorrected);
						if (!position2.HasValue)
						{
							this._secondMatcher.StoreMatchError(srcIndex, record);
							flag = true;
						}
					}
					if (flag)
					{
						result = null;
					}
					else
					{
						result = new Point[][]
						{
							new Point[]
							{
								position.Value,
								position2.Value
							}
						};
					}
				}
				else
				{
					if (flag)
					{
						result = null;
					}
					else
					{
						result = new Point[][]
						{
							new Point[]
							{
								position.Value
							}
						};
					}
				}
			}
			return result;
		}
		/// <summary>
		/// True only when every configured column of the source record equals the target row's
		/// value. A null configuration gives false, while an empty array gives true because no
		/// column can differ. CompareAsText compares both sides as strings, formatting the source
		/// side with its column's number format. Otherwise both sides become doubles, so 5 and 5.0
		/// are equal, and a value that fails conversion makes the result false.
		/// </summary>
		private bool Matches(MatchColumnConfiguration[] matchConfig, object[] srcRecord, int targetIndex)
		{
			bool result;
			if (matchConfig == null)
			{
				result = false;
			}
			else
			{
				// targetIndex is in sorted order, but layer columns are indexed by unsorted row,
				// so it is mapped first.
				int unsortedTargetIndex = this._targetLayer.SortedIndexToUnsortedIndex_Impl(targetIndex);
				foreach (MatchColumnConfiguration matchColumnConfiguration in matchConfig)
				{
					object sourceValue = srcRecord[matchColumnConfiguration.SourceColumnIndex];
					object targetValue = matchColumnConfiguration.LayerColumn[unsortedTargetIndex];
					if (matchColumnConfiguration.CompareAsText)
					{
						sourceValue = Column.ConvertToColumnType_TypeSafe(sourceValue, ColumnType.String, this._sourceSchema[matchColumnConfiguration.SourceColumnIndex].NumberFormat, true);
						targetValue = Column.ConvertToColumnType_TypeSafe(targetValue, ColumnType.String, null, true);
					}
					else
					{
						bool conversionFailed;
						sourceValue = Column.ConvertToColumnType_TypeSafe(sourceValue, ColumnType.Double, this._sourceSchema[matchColumnConfiguration.SourceColumnIndex].NumberFormat, true, out conversionFailed);
						if (conversionFailed)
						{
							result = false;
							return result;
						}
						targetValue = Column.ConvertToColumnType_TypeSafe(targetValue, ColumnType.Double, null, true, out conversionFailed);
						if (conversionFailed)
						{
							result = false;
							return result;
						}
					}
					// The first column that differs ends the check.
					if (!sourceValue.Equals(targetValue))
					{
						result = false;
						return result;
					}
				}
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Starts the source read once. While _sourceDataProjectId is below zero, it takes the
		/// schema, creates the temporary cache project and position tree, resets the progress
		/// flags, then queues ReadSource. The check runs under _sourceMatchSync, so two callers
		/// can't both start a reader.
		/// </summary>
		private void InitSource()
		{
			ThreadSync.Enter(this._sourceMatchSync);
			try
			{
				if (this._sourceDataProjectId < 0)
				{
					this._sourceSchema = this._source.Schema;
					this._sourceDataProjectId = this._cacheManager.CreateTempProject();
					this._sourceDataPositions = new CachedBTree<int, long>(this._cacheManager, false);
					this._sourceWritePosition = 0L;
					this._sourceComplete = false;
					this._sourceError = null;
					this._sourceCancelled = false;
					// The schema is set before the reader is queued, because SourceConvert sizes
					// each record from it.
					this._sourceReadTask = PrioritizableThreadPool.QueueUserWorkItem(new WaitCallback(dummy => this.ReadSource()), null);
				}
			}
			finally
			{
				ThreadSync.Exit(this._sourceMatchSync);
			}
		}
		/// <summary>
		/// This runs on a pool thread. Each cached record wakes the waiters in GetRecord, and all
		/// exceptions are caught so that _sourceComplete is always set. Without that, readers
		/// would wait forever. The exception is kept in _sourceError for WriteResult to report.
		/// </summary>
		private void ReadSource()
		{
			try
			{
				if (this._source is IImportGeoDataSource)
				{
					// Geo sources supply geometry with each record. Plain sources are cached with
					// null geometry, which is stored as a part count of -1.
					foreach (KeyValuePair<object[], Point[][]> current in ((IImportGeoDataSource)this._source).GetGeoData())
					{
						// Checked once per record, so cancelling takes effect at the next record.
						if (this._sourceCancelled)
						{
							break;
						}
						ThreadSync.Enter(this._sourceMatchSync);
						try
						{
							// _sourceWritten is used as the row index, so records are numbered 0,
							// 1, 2 in read order. PulseAll wakes every GetRecord waiting for a
							// row.
							this.CacheRecord(this._sourceWritten, this.SourceConvert(current.Key), current.Value);
							ThreadSync.PulseAll(this._sourceMatchSync);
						}
						finally
						{
							ThreadSync.Exit(this._sourceMatchSync);
						}
					}
				}
				else
				{
					foreach (object[] current2 in this._source.GetData())
					{
						if (this._sourceCancelled)
						{
							break;
						}
						ThreadSync.Enter(this._sourceMatchSync);
						try
						{
							this.CacheRecord(this._sourceWritten, this.SourceConvert(current2), null);
							ThreadSync.PulseAll(this._sourceMatchSync);
						}
						finally
						{
							ThreadSync.Exit(this._sourceMatchSync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				this._sourceError = ex;
			}
			// Completion is signalled even after an error or cancellation, so waiters for rows
			// past the end return null instead of blocking.
			ThreadSync.Enter(this._sourceMatchSync);
			try
			{
				this._sourceComplete = true;
				ThreadSync.PulseAll(this._sourceMatchSync);
			}
			finally
			{
				ThreadSync.Exit(this._sourceMatchSync);
			}
		}
		/// <summary>
		/// Blocks until row index has been cached, then decodes it with its geometry. Wait releases
		/// _sourceMatchSync while blocked, so ReadSource can keep adding rows. If the source
		/// finishes with fewer rows, for example index 10 after 8 rows, the record and the geometry
		/// are both null.
		/// </summary>
		private object[] GetRecord(int index, out Point[][] geometry)
		{
			object[] result;
			ThreadSync.Enter(this._sourceMatchSync);
			try
			{
				while (index >= this._sourceWritten)
				{
					if (this._sourceComplete)
					{
						geometry = null;
						result = null;
						return result;
					}
					ThreadSync.Wait(this._sourceMatchSync);
				}
				// Runs with _sourceMatchSync held, and CacheRecord inserts into the position tree
				// only while holding it, so the lookup can't overlap an insert.
				result = this.GetCachedRecord(index, out geometry);
			}
			finally
			{
				ThreadSync.Exit(this._sourceMatchSync);
			}
			return result;
		}
		/// <summary>
		/// Same wait as GetRecord, but the decode stops before the geometry that follows the column
		/// values.
		/// </summary>
		private object[] GetRecordWithoutGeometry(int index)
		{
			object[] result;
			ThreadSync.Enter(this._sourceMatchSync);
			try
			{
				while (index >= this._sourceWritten)
				{
					if (this._sourceComplete)
					{
						result = null;
						return result;
					}
					ThreadSync.Wait(this._sourceMatchSync);
				}
				result = this.GetCachedRecord(index);
			}
			finally
			{
				ThreadSync.Exit(this._sourceMatchSync);
			}
			return result;
		}
		/// <summary>
		/// Fits a raw source row to the schema: extra values are dropped, and missing ones count as
		/// null. Null becomes "" for string columns and DBNull otherwise. DBNull stays DBNull
		/// except in string columns, where it becomes "". Other values are converted to the column
		/// type, and if the conversion gives DBNull the original value is kept instead.
		/// </summary>
		private object[] SourceConvert(object[] record)
		{
			object[] array = new object[this._sourceSchema.Length];
			if (record != null)
			{
				Array.Copy(record, array, Math.Min(record.Length, array.Length));
			}
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == null)
				{
					if (this._sourceSchema[i].Type == ColumnType.String)
					{
						array[i] = "";
					}
					else
					{
						array[i] = DBNull.Value;
					}
				}
				else
				{
					if (Convert.IsDBNull(array[i]))
					{
						if (this._sourceSchema[i].Type == ColumnType.String)
						{
							array[i] = "";
						}
					}
					else
					{
						object obj = Column.ConvertToColumnType_TypeSafe(array[i], this._sourceSchema[i].Type, this._sourceSchema[i].NumberFormat, true);
						if (!Convert.IsDBNull(obj))
						{
							array[i] = obj;
						}
					}
				}
			}
			return array;
		}
		/// <summary>
		/// Slot 0 holds the source row index, and the remaining slots follow columnOrder. Every
		/// value is written as text in its source column's number format, the format a corrected
		/// row is read back with (GetCorrectedTargetRecord, Target).
		/// </summary>
		private object[] GetErrorRecord(int index, int[] columnOrder)
		{
			// Example: index 7 with columnOrder {2, 0} gives {7, text of column 2, text of column
			// 0}.
			object[] array = new object[columnOrder.Length + 1];
			array[0] = index;
			object[] recordWithoutGeometry = this.GetRecordWithoutGeometry(index);
			for (int i = 0; i < columnOrder.Length; i++)
			{
				array[i + 1] = recordWithoutGeometry[columnOrder[i]];
			}
			for (int i = 0; i < columnOrder.Length; i++)
			{
				array[i + 1] = Column.ConvertToColumnType_TypeSafe(array[i + 1], ColumnType.String, this._sourceSchema[columnOrder[i]].NumberFormat, true);
			}
			return array;
		}
		/// <summary>
		/// Decodes only the column values of a cached row, leaving any geometry after them unread.
		/// Returns null if the row index was never cached. The position lookup is locked on the
		/// tree itself.
		/// </summary>
		private object[] GetCachedRecord(int index)
		{
			bool flag = false;
			ThreadSync.Enter(this._sourceDataPositions);
			long num;
			try
			{
				num = this._sourceDataPositions.Search(index, out flag);
			}
			finally
			{
				ThreadSync.Exit(this._sourceDataPositions);
			}
			object[] result;
			if (!flag)
			{
				result = null;
			}
			else
			{
				object[] array = new object[this._sourceSchema.Length];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = this.GetCachedValue(ref num, i);
				}
				result = array;
			}
			return result;
		}
		/// <summary>
		/// Reads the layout CacheRecord writes: every column value, then a part count (-1 for no
		/// geometry) and, per part, a point count followed by 8 bytes per Point. Example: one part
		/// of three points takes 4 + 4 + 24 = 32 bytes after the columns.
		/// </summary>
		private unsafe object[] GetCachedRecord(int index, out Point[][] geometry)
		{
			geometry = null;
			bool found = false;
			long position = this._sourceDataPositions.Search(index, out found);
			object[] result;
			if (!found)
			{
				result = null;
			}
			else
			{
				object[] record = new object[this._sourceSchema.Length];
				for (int i = 0; i < record.Length; i++)
				{
					record[i] = this.GetCachedValue(ref position, i);
				}
				// A partCount of -1 leaves geometry null, while 0 gives an empty array.
				int partCount = this._cacheManager.ReadInt(this._sourceDataProjectId, position);
				if (partCount < 0)
				{
					result = record;
				}
				else
				{
					position += 4L;
					geometry = new Point[partCount][];
					for (int j = 0; j < partCount; j++)
					{
						int pointCount = this._cacheManager.ReadInt(this._sourceDataProjectId, position);
						position += 4L;
						geometry[j] = new Point[pointCount];
						fixed (Point* ptr = geometry[j])
						{
							this._cacheManager.ReadTo(this._sourceDataProjectId, position, ptr, 8 * pointCount);
							position += (long)(8 * pointCount);
						}
					}
					result = record;
				}
			}
			return result;
		}
		/// <summary>
		/// Values have variable widths, so earlier columns are decoded only to move past them.
		/// Fetching column 3 reads columns 0 to 2 first.
		/// </summary>
		private object GetCachedValue(int sourceRowIdx, int colIdx)
		{
			bool flag = false;
			ThreadSync.Enter(this._sourceDataPositions);
			long num;
			try
			{
				num = this._sourceDataPositions.Search(sourceRowIdx, out flag);
			}
			finally
			{
				ThreadSync.Exit(this._sourceDataPositions);
			}
			object result;
			if (!flag)
			{
				result = null;
			}
			else
			{
				for (int i = 0; i < colIdx; i++)
				{
					this.GetCachedValue(ref num, i);
				}
				result = this.GetCachedValue(ref num, colIdx);
			}
			return result;
		}
		/// <summary>
		/// Reads one tagged value at position and moves position past it. Tags: 0 string, 1 int (4
		/// bytes), 2 long (8), 3 double (8), 4 decimal (16), 5 DateTime as 8 bytes of ticks. Any
		/// other tag, including the 255 written for null, returns DBNull and moves past only the
		/// tag byte.
		/// </summary>
		private object GetCachedValue(ref long position, int colIdx)
		{
			object result;
			switch (this._cacheManager.ReadByte(this._sourceDataProjectId, position++))
			{
			case 0:
				result = this.ReadStringFromCache(this._sourceDataProjectId, ref position);
				return result;
			case 1:
			{
				int num = this._cacheManager.ReadInt(this._sourceDataProjectId, position);
				position += 4L;
				result = num;
				return result;
			}
			case 2:
			{
				long longValue = this._cacheManager.ReadLong(this._sourceDataProjectId, position);
				position += 8L;
				result = longValue;
				return result;
			}
			case 3:
			{
				double doubleValue = this._cacheManager.ReadDouble(this._sourceDataProjectId, position);
				position += 8L;
				result = doubleValue;
				return result;
			}
			case 4:
			{
				decimal decimalValue = this._cacheManager.ReadDecimal(this._sourceDataProjectId, position);
				position += 16L;
				result = decimalValue;
				return result;
			}
			case 5:
			{
				long ticks = this._cacheManager.ReadLong(this._sourceDataProjectId, position);
				position += 8L;
				result = new DateTime(ticks);
				return result;
			}
			}
			result = DBNull.Value;
			return result;
		}
		/// <summary>
		/// A string is stored as a 4-byte byte count, then its UTF-8 bytes. "é" is 2 bytes, so it
		/// occupies 6 bytes and position moves by 6.
		/// </summary>
		private unsafe string ReadStringFromCache(int projectId, ref long position)
		{
			int num = this._cacheManager.ReadInt(projectId, position);
			byte[] array = new byte[num];
			fixed (byte* ptr = array)
			{
				this._cacheManager.ReadTo(projectId, position + 4L, ptr, num);
			}
			position += (long)(4 + num);
			return Encoding.UTF8.GetString(array);
		}
		/// <summary>
		/// Appends one record at _sourceWritePosition, records that start offset under srcIndex,
		/// then advances the write position and counters. Each value is a tag byte followed by the
		/// value, and null or DBNull is the lone byte 255. A float is widened and stored as a
		/// double. Types with no tag are stored as their ToString text, so they read back as
		/// strings. Example: {"ab", 5, null} without geometry takes 1+4+2 + 1+4 + 1 + 4 = 17 bytes.
		/// </summary>
		private unsafe void CacheRecord(int srcIndex, object[] record, Point[][] geometry)
		{
			ThreadSync.Enter(this._sourceMatchSync);
			try
			{
				if (this._sourceDataProjectId <= 0)
				{
					this.InitSource();
				}
				long num = this._sourceWritePosition;
				for (int i = 0; i < record.Length; i++)
				{
					if (record[i] == null || Convert.IsDBNull(record[i]))
					{
						this._cacheManager.WriteByte(this._sourceDataProjectId, num, 255);
						num += 1L;
					}
					else
					{
						if (record[i] is string)
						{
							this._cacheManager.WriteByte(this._sourceDataProjectId, num, 0);
							num += 1L;
							this.WriteStringToCache(this._sourceDataProjectId, (string)record[i], ref num);
						}
						else
						{
							if (record[i] is int)
							{
								this._cacheManager.WriteByte(this._sourceDataProjectId, num, 1);
								num += 1L;
								this._cacheManager.WriteInt(this._sourceDataProjectId, num, (int)record[i]);
								num += 4L;
							}
							else
							{
								if (record[i] is long)
								{
									this._cacheManager.WriteByte(this._sourceDataProjectId, num, 2);
									num += 1L;
									this._cacheManager.WriteLong(this._sourceDataProjectId, num, (long)record[i]);
									num += 8L;
								}
								else
								{
									if (record[i] is double)
									{
										this._cacheManager.WriteByte(this._sourceDataProjectId, num, 3);
										num += 1L;
										this._cacheManager.WriteDouble(this._sourceDataProjectId, num, (double)record[i]);
										num += 8L;
									}
									else
									{
										if (record[i] is float)
										{
											this._cacheManager.WriteByte(this._sourceDataProjectId, num, 3);
											num += 1L;
											this._cacheManager.WriteDouble(this._sourceDataProjectId, num, (double)((float)record[i]));
											num += 8L;
										}
										else
										{
											if (record[i] is decimal)
											{
												this._cacheManager.WriteByte(this._sourceDataProjectId, num, 4);
												num += 1L;
												this._cacheManager.WriteDecimal(this._sourceDataProjectId, num, (decimal)record[i]);
												num += 16L;
											}
											else
											{
												if (record[i] is DateTime)
												{
													this._cacheManager.WriteByte(this._sourceDataProjectId, num, 5);
													num += 1L;
													this._cacheManager.WriteLong(this._sourceDataProjectId, num, ((DateTime)record[i]).Ticks);
													num += 8L;
												}
												else
												{
													this._cacheManager.WriteByte(this._sourceDataProjectId, num, 0);
													num += 1L;
													this.WriteStringToCache(this._sourceDataProjectId, record[i].ToString(), ref num);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// A missing geometry writes part count -1, which GetCachedRecord reads back as
				// null. An empty array writes 0 instead.
				if (geometry == null)
				{
					this._cacheManager.WriteInt(this._sourceDataProjectId, num, -1);
					num += 4L;
				}
				else
				{
					this._cacheManager.WriteInt(this._sourceDataProjectId, num, geometry.Length);
					num += 4L;
					for (int j = 0; j < geometry.Length; j++)
					{
						this._cacheManager.WriteInt(this._sourceDataProjectId, num, geometry[j].Length);
						num += 4L;
						fixed (Point* ptr = geometry[j])
						{
							this._cacheManager.WriteFrom(this._sourceDataProjectId, num, ptr, 8 * geometry[j].Length);
							num += (long)(8 * geometry[j].Length);
						}
					}
				}
				// The offset goes into the tree only after all of the record's bytes are written.
				ThreadSync.Enter(this._sourceDataPositions);
				try
				{
					this._sourceDataPositions.Insert(srcIndex, this._sourceWritePosition);
				}
				finally
				{
					ThreadSync.Exit(this._sourceDataPositions);
				}
				this._sourceWritePosition = num;
				// _sourceWritten is raised last. GetRecord waits on it, so a woken reader finds
				// this row's offset already in the tree.
				this._sourceWritten++;
				Interlocked.Increment(ref this._counts.ReadFromSource);
			}
			finally
			{
				ThreadSync.Exit(this._sourceMatchSync);
			}
		}
		/// <summary>
		/// A null string is written as length 0, so it reads back as an empty string.
		/// </summary>
		private unsafe void WriteStringToCache(int projectId, string s, ref long position)
		{
			if (s == null)
			{
				this._cacheManager.WriteInt(projectId, position, 0);
				position += 4L;
			}
			else
			{
				byte[] bytes = Encoding.UTF8.GetBytes(s);
				this._cacheManager.WriteInt(projectId, position, bytes.Length);
				fixed (byte* ptr = bytes)
				{
					this._cacheManager.WriteFrom(projectId, position + 4L, ptr, bytes.Length);
				}
				position += (long)(bytes.Length + 4);
			}
		}
		/// <summary>
		/// Maps a column type to the CLR type of its values. Any type not listed falls back to
		/// string.
		/// </summary>
		private Type ToNetType(ColumnType columnType)
		{
			ColumnType typeColumns = columnType;
			Type result;
			switch (typeColumns)
			{
			case ColumnType.String:
				result = typeof(string);
				return result;
			case ColumnType.Integer:
				result = typeof(int);
				return result;
			case ColumnType.LongInteger:
				result = typeof(long);
				return result;
			case ColumnType.Double:
				result = typeof(double);
				return result;
			case ColumnType.Decimal:
				result = typeof(decimal);
				return result;
			case ColumnType.DateTime:
				result = typeof(DateTime);
				return result;
			}
			result = typeof(string);
			return result;
		}
		/// <summary>
		/// Builds a full output row for a target row, with slots for every layer column plus
		/// _newColumnCount added columns. Each value from GetTargetLine goes to the slot given by
		/// _sourceTargetTransfer[i][1]. Layer columns still unset afterwards come from the existing
		/// layer row. For a new row (targetIndex at or past LogicalObjectCount_Impl), they are
		/// filled with DBNull or a type default instead.
		/// </summary>
		private object[] GetFullTargetRow(int targetIndex)
		{
			object[] array = new object[this._targetLayer.ColumnCount + this._newColumnCount];
			object[] targetLine = this.GetTargetLine(targetIndex);
			for (int i = 0; i < this._sourceTargetTransfer.Length; i++)
			{
				array[this._sourceTargetTransfer[i][1]] = ((targetLine[i] != null) ? targetLine[i] : DBNull.Value);
				// Recalculated and added columns of Integer type are converted to Integer before
				// the null check below.
				if (this._targetColumns[i].Action == ImportAction.Recalculate || this._targetColumns[i].Action == ImportAction.Add)
				{
					if (this._targetSchema[i].Type == ColumnType.Integer)
					{
						array[this._sourceTargetTransfer[i][1]] = Column.ConvertToColumnType_TypeSafe(array[this._sourceTargetTransfer[i][1]], ColumnType.Integer, null, true);
					}
				}
				// A non-nullable target column can't hold DBNull, so String, Integer and Double
				// columns get "", 0 and 0.0. Other types keep DBNull.
				if (Convert.IsDBNull(array[this._sourceTargetTransfer[i][1]]))
				{
					if (this._targetColumns[i].TargetColumn != null && !this._targetColumns[i].TargetColumn.Nullable)
					{
						switch (this._targetSchema[i].Type)
						{
						case ColumnType.String:
							array[this._sourceTargetTransfer[i][1]] = "";
							break;
						case ColumnType.Integer:
							array[this._sourceTargetTransfer[i][1]] = 0;
							break;
						case ColumnType.Double:
							array[this._sourceTargetTransfer[i][1]] = 0.0;
							break;
						}
					}
				}
			}
			if (targetIndex >= this._targetLayer.LogicalObjectCount_Impl)
			{
				for (int j = 0; j < this._targetLayer.ColumnCount; j++)
				{
					if (array[j] == null)
					{
						if (this._targetLayer.GetColumn(j).Nullable)
						{
							array[j] = DBNull.Value;
						}
						else
						{
							switch (this._targetLayer.GetColumn(j).Type)
							{
							case ColumnType.String:
								array[j] = "";
								break;
							case ColumnType.Integer:
								array[j] = 0;
								break;
							case ColumnType.Double:
								array[j] = 0.0;
								break;
							}
						}
					}
				}
			}
			else
			{
				int index = this._targetLayer.SortedIndexToUnsortedIndex_Impl(targetIndex);
				for (int k = 0; k < this._targetLayer.ColumnCount; k++)
				{
					if (array[k] == null)
					{
						// Only slots that are still null are filled, so transferred values are
						// kept. Added columns past ColumnCount are not touched here.
						array[k] = this._targetLayer.GetColumn(k)[index];
					}
				}
			}
			return array;
		}
		/// <summary>
		/// The error list is shared across threads, so each addition is locked on the list itself.
		/// </summary>
		private void StoreError(DataImporter.ErrorDescription.ErrorType type, int srcRow, int srcCol, int matcherIndex)
		{
			ThreadSync.Enter(this._importErrors);
			try
			{
				this._importErrors.Add(new DataImporter.ErrorDescription(type, srcRow, srcCol, matcherIndex));
			}
			finally
			{
				ThreadSync.Exit(this._importErrors);
			}
		}
		/// <summary>
		/// Zooms the preview map to the objects the import would affect. These are new objects,
		/// existing objects whose geometry differs, and, when DeleteUnmatchedObjects applies,
		/// target objects that no match hits. The choices match those in PreviewDrawCallback, so
		/// the zoom covers what is drawn.
		/// </summary>
		public void FitInPreviewMap()
		{
			if (this._previewMap != null)
			{
				if (!this._previewMap.Disposed)
				{
					((IProjectMember)this._previewMap.Layout).StartTransaction(null);
					try
					{
						bool anythingToFit = false;
						// anythingToFit records whether any point was added, so this starting
						// rectangle is never applied on its own.
						RECTANGLE fitRect = new RECTANGLE(2147483647, -2147483648, -2147483648, 2147483647);
						bool drawExistingObjects = false;
						if (this._importMode != DataImportMode.SourceToTarget && !this._advancedGeocodeSettings.CreateOnMatch && this._advancedGeocodeSettings.UpdatePosition)
						{
							drawExistingObjects = true;
						}
						Dictionary<int, bool> hitObjects = null;
						if (this._advancedGeocodeSettings.DeleteUnmatchedObjects && !this._advancedGeocodeSettings.CreateOnMatch && this._importMode != DataImportMode.SourceToTarget)
						{
							hitObjects = new Dictionary<int, bool>();
						}
						ThreadSync.Enter(this._matchTargetSync);
						try
						{
							int objectCount = this._targetLayer.ObjectCount;
							if (this._matchings == null)
							{
								// Returning here still exits the lock and commits the transaction
								// through the finally blocks.
								return;
							}
							this._matchings.ForEach(delegate(int srcIndex, int matchIndex)
							{
								MatchDescription match = this.MatchAtIndex(matchIndex);
								// A target index outside 0..objectCount-1 counts as a new object.
								bool flag = match.TargetIndex >= objectCount || match.TargetIndex < 0;
								if (!flag)
								{
									if (hitObjects != null)
									{
										hitObjects[match.TargetIndex] = true;
									}
									if (!drawExistingObjects)
									{
										return;
									}
								}
								else
								{
									if (!this._advancedGeocodeSettings.CreateNewObjects)
									{
										return;
									}
								}
								Point[][] coords;
								if (this._firstMatchConfig.MatchMode == ImportPositionMode.SourceGeometry)
								{
									coords = this.GetSourceGeometry(match.SourceIndex);
								}
								else
								{
									coords = new Point[][]
									{
										match.Geometry
									};
									this.UpdateGeometryFromTarget(this._targetLayer.SortedIndexToUnsortedIndex_Impl(match.TargetIndex), coords, true);
								}
								if (flag)
								{
									anythingToFit |= this.AddToFitRect(coords, ref fitRect);
								}
								else
								{
									Point[][] coords2 = this._targetLayer.GetGeoObject(match.TargetIndex).GetCoords();
									if (!this.CoordsMatch(coords, coords2))
									{
										anythingToFit |= this.AddToFitRect(coords, ref fitRect);
									}
								}
							});
							if (hitObjects != null)
							{
								// Every target object whose index no match recorded is added to
								// the fit as an unmatched object.
								for (int i = 0; i < this._targetLayer.LogicalObjectCount_Impl; i++)
								{
									if (!hitObjects.ContainsKey(i))
									{
										Point[][] coords3 = this._targetLayer.GetGeoObject(i).GetCoords();
										anythingToFit |= this.AddToFitRect(coords3, ref fitRect);
									}
								}
							}
						}
						finally
						{
							ThreadSync.Exit(this._matchTargetSync);
						}
						if (anythingToFit)
						{
							this._previewMap.SetZoomRectangle(fitRect);
							// Zooms out 10% past the fitted rectangle, with a floor of 10000. A
							// scale of 5000 becomes 10000, and 20000 becomes 22000.
							this._previewMap.Scale = Math.Max(this._previewMap.Scale * 1.1f, 10000f);
						}
					}
					finally
					{
						((IProjectMember)this._previewMap.Layout).CommitTransaction();
					}
				}
			}
		}
		/// <summary>
		/// Widens fitRect by every point of geo after converting it to layout coordinates. Returns
		/// true if there was at least one point.
		/// </summary>
		private bool AddToFitRect(Point[][] geo, ref RECTANGLE fitRect)
		{
			bool result = false;
			Point[][] array = geo;
			for (int i = 0; i < array.Length; i++)
			{
				Point[] geoPart = array[i];
				Point[] layoutPart = this._previewMap.GeoToLayout(geoPart);
				for (int j = 0; j < layoutPart.Length; j++)
				{
					Point p = layoutPart[j];
					fitRect = fitRect.AddL(p);
					result = true;
				}
			}
			return result;
		}
		/// <summary>
		/// Draws the pending changes onto the preview. Blue (index 0) marks new objects, and yellow
		/// (1) marks existing objects whose geometry would change. Red (2) marks target objects no
		/// match hits when DeleteUnmatchedObjects applies. Nothing is drawn in SourceToTarget mode.
		/// </summary>
		private void PreviewDrawCallback(Map map, BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
		{
			if (this._importMode != DataImportMode.SourceToTarget)
			{
				if (this._targetLayer != null)
				{
					switch (this._targetLayer.Type)
					{
					case LayerType.Symbol:
					{
						SymbolDescription symbol = SymbolDescription.CreateDefault();
						dm.InitSymbols(3);
						symbol.Color = Color.Blue;
						dm.SetupSymbol(0, symbol, this._targetLayer.Project);
						symbol.Color = Color.Yellow;
						dm.SetupSymbol(1, symbol, this._targetLayer.Project);
						symbol.Color = Color.Red;
						dm.SetupSymbol(2, symbol, this._targetLayer.Project);
						break;
					}
					case LayerType.Line:
					case LayerType.Polygon:
					{
						PenDescription pen = PenDescription.CreateDefault();
						dm.InitPens(3);
						pen.Size = 2f;
						pen.Fixation = SizeFixationType.Pixel;
						pen.Parts[0].Foreground = Color.Blue;
						dm.SetupPen(0, pen);
						pen.Parts[0].Foreground = Color.Yellow;
						dm.SetupPen(1, pen);
						pen.Parts[0].Foreground = Color.Red;
						dm.SetupPen(2, pen);
						dm.LayerType = this._targetLayer.Type;
						break;
					}
					}
					ThreadSync.Enter(this._matchTargetSync);
					try
					{
						if (this._matchings != null)
						{
							int objectCount = this._targetLayer.ObjectCount;
							bool drawExistingObjects = false;
							if (!this._advancedGeocodeSettings.CreateOnMatch && this._advancedGeocodeSettings.UpdatePosition)
							{
								drawExistingObjects = true;
							}
							Dictionary<int, bool> hitObjects = null;
							if (this._advancedGeocodeSettings.DeleteUnmatchedObjects && !this._advancedGeocodeSettings.CreateOnMatch && this._importMode != DataImportMode.SourceToTarget)
							{
								hitObjects = new Dictionary<int, bool>();
							}
							this._matchings.ForEach(delegate(int srcIndex, int matchIndex)
							{
								DataImporter.MatchDescription match = this.MatchAtIndex(matchIndex);
								bool flag = match.TargetIndex >= objectCount || match.TargetIndex < 0;
								if (!flag)
								{
									if (hitObjects != null)
									{
										hitObjects[match.TargetIndex] = true;
									}
									if (!drawExistingObjects)
									{
										return;
									}
								}
								else
								{
									if (!this._advancedGeocodeSettings.CreateNewObjects)
									{
										return;
									}
								}
								Point[][] array;
								if (this._firstMatchConfig.MatchMode == ImportPositionMode.SourceGeometry)
								{
									array = this.GetSourceGeometry(match.SourceIndex);
								}
								else
								{
									array = new Point[][]
									{
										match.Geometry
									};
									this.UpdateGeometryFromTarget(this._targetLayer.SortedIndexToUnsortedIndex_Impl(match.TargetIndex), array, true);
								}
								if (flag)
								{
									this.DrawObject(dm, dmBuffer, array, 0);
								}
								else
								{
									Point[][] coords = this._targetLayer.GetGeoObject(match.TargetIndex).GetCoords();
									if (!this.CoordsMatch(array, coords))
									{
										this.DrawObject(dm, dmBuffer, array, 1);
									}
								}
							});
							if (hitObjects != null)
							{
								for (int i = 0; i < this._targetLayer.LogicalObjectCount_Impl; i++)
								{
									if (!hitObjects.ContainsKey(i))
									{
										this.DrawObject(dm, dmBuffer, this._targetLayer.GetGeoObject(i).GetCoords(), 2);
									}
								}
							}
						}
					}
					finally
					{
						ThreadSync.Exit(this._matchTargetSync);
					}
				}
			}
		}
		/// <summary>
		/// Compares two geometries part by part and point by point. Both null counts as equal and
		/// one null as different. A part that is null on both sides also counts as equal.
		/// </summary>
		private bool CoordsMatch(Point[][] a, Point[][] b)
		{
			bool result;
			if (a == null && b == null)
			{
				result = true;
			}
			else
			{
				if (a == null || b == null)
				{
					result = false;
				}
				else
				{
					if (a.Length != b.Length)
					{
						result = false;
					}
					else
					{
						for (int i = 0; i < a.Length; i++)
						{
							if (a[i] != null || b[i] != null)
							{
								if (a[i] == null || b[i] == null)
								{
									result = false;
									return result;
								}
								if (a[i].Length != b[i].Length)
								{
									result = false;
									return result;
								}
								for (int j = 0; j < a[i].Length; j++)
								{
									if (a[i][j].X != b[i][j].X || a[i][j].Y != b[i][j].Y)
									{
										result = false;
										return result;
									}
								}
							}
						}
						result = true;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// color is a symbol or pen index set up in PreviewDrawCallback. Symbol layers draw only
		/// the first point of the first part. Line and polygon layers add each part, closing it
		/// with EndPart, and then draw the whole object at once.
		/// </summary>
		private unsafe void DrawObject(DrawManager dm, DrawManagerBuffer dmBuffer, Point[][] geo, int color)
		{
			if (this._targetLayer.Type == LayerType.Symbol)
			{
				dm.DrawSymbol(geo[0][0], color);
			}
			else
			{
				dm.ClearObject(dmBuffer);
				Point[][] array = geo;
				for (int i = 0; i < array.Length; i++)
				{
					Point[] part = array[i];
					fixed (Point* points = part)
					{
						dm.AddGeoPoints(points, part.Length, dmBuffer);
					}
					dm.EndPart(dmBuffer);
				}
				dm.DrawObject(color, -1, -1, dmBuffer);
			}
		}
	}
}
