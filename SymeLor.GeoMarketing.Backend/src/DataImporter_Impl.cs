using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	partial class DataImporter : IDataImporter
	{
		private partial class DataTableBackgroundStore : IDisposable
		{
			public void AddRow(object[] row, bool insertedRow)
			{
				ThreadSync.Enter(_dataSetStore);
				try
				{
					int newRowIndex = _backTable.Rows.Count;
					if (insertedRow && _autoIncrementColumn >= 0)
					{
						// Auto-increment values already used by existing keys are skipped, so a
						// new row never takes an existing key.
						while (_existingKeys.ContainsKey(_nextAutoIncrementValue))
						{
							_nextAutoIncrementValue++;
						}
						row[_autoIncrementColumn] = _nextAutoIncrementValue++;
					}
					for (int i = 0; i < row.Length; i++)
					{
						if (row[i] == null)
						{
							row[i] = DBNull.Value;
						}
					}
					_backTable.Rows.Add(row);
					// Changes go to the back table only and are marked by row index. Sync copies
					// them to the front table, adding new rows in index order.
					_changedRows[newRowIndex] = true;
					_dataSetStore.MarkForSync();
				}
				finally
				{
					ThreadSync.Exit(_dataSetStore);
				}
			}

			public void ChangeRow(int index, object[] row, bool insertedRow)
			{
				ThreadSync.Enter(_dataSetStore);
				try
				{
					if (_autoIncrementColumn >= 0)
					{
						if (insertedRow)
						{
							// For inserted rows the auto-increment value given when the row was
							// added is kept, and the incoming value is ignored.
							object origValue = _backTable.Rows[index].ItemArray[_autoIncrementColumn];
							row[_autoIncrementColumn] = origValue;
						}
					}
					for (int i = 0; i < row.Length; i++)
					{
						if (row[i] == null)
						{
							row[i] = DBNull.Value;
						}
					}

					_backTable.Rows[index].ItemArray = row;
					_changedRows[index] = true;
					_dataSetStore.MarkForSync();
				}
				finally
				{
					ThreadSync.Exit(_dataSetStore);
				}
			}

			public void SetValue(int rowIndex, int colIndex, object value)
			{
				ThreadSync.Enter(_dataSetStore);
				try
				{
					_backTable.Rows[rowIndex][colIndex] = value == null ? DBNull.Value : value;
					_changedRows[rowIndex] = true;
					_dataSetStore.MarkForSync();
				}
				finally
				{
					ThreadSync.Exit(_dataSetStore);
				}
			}

			public void RemoveRow(int index)
			{
				ThreadSync.Enter(_dataSetStore);
				try
				{
					// Pending changes are pushed before removing, so both tables line up row for
					// row. A pending change listed by index would point to the wrong row after the
					// shift.
					_dataSetStore.Sync();
					_backTable.Rows.RemoveAt(index);
					_frontTable.Rows.RemoveAt(index);
				}
				finally
				{
					ThreadSync.Exit(_dataSetStore);
				}
			}

			public void Clear()
			{
				ThreadSync.Enter(_dataSetStore);
				try
				{
					_backTable.Rows.Clear();
					_frontTable.Rows.Clear();
					_changedRows.Clear();
					// Auto-increment numbering starts at 1 again after clearing.
					_nextAutoIncrementValue = 1;
				}
				finally
				{
					ThreadSync.Exit(_dataSetStore);
				}
			}

			public System.Data.DataTable BackTable
			{
				get { return _backTable; }
			}

			public int RowCount
			{
				get { return _backTable.Rows.Count; }
			}

			internal void Sync()
			{
				ThreadSync.Enter(_dataSetStore);
				try
				{
					foreach (int i in _changedRows.Keys)
					{
						if (i < _frontTable.Rows.Count)
						{
							_frontTable.Rows[i].ItemArray = _backTable.Rows[i].ItemArray;
						}
						else
						{
							_frontTable.Rows.Add(_backTable.Rows[i].ItemArray);
						}
					}
					_changedRows.Clear();
				}
				finally
				{
					ThreadSync.Exit(_dataSetStore);
				}
			}
		}

		public interface IMatcher : IDisposable
		{
			void InitUpdateGC();

			MatchColumnConfiguration[] UpdatePreGCCheckConfig { get; }

			IEnumerable<KeyValuePair<int, bool>> GetTargetIndices(int srcIndex, object[] row, ImportMatchType? matchTypeOverride);

			Point? GetGeometry(object[] row, ref GeocodeResult? gcr, ref Geocoder.Geocoder gc, ImportMatchType? matchTypeOverride, ref bool autoCorrected);

			int FindBestMatch(object compareValue, ImportMatchType matchType);

			void StoreMatchError(int index, object[] row);

			/// <summary>
			/// A list of source columns (file columns) that are required
			/// for this matcher
			/// </summary>
			IEnumerable<int> SourceColumnIndices { get; }

		}

		public interface IReverseMatcher : IDisposable
		{
			/// <summary>
			/// Yield a list of source object indices (KVP.Key) that match the given target object
			/// </summary>
			IEnumerable<KeyValuePair<int, bool>> GetSourceIndices(int targetIndex);

			/// <summary>
			/// A list of source columns (file columns) that are required
			/// for this matcher
			/// </summary>
			IEnumerable<int> SourceColumnIndices { get; }
		}

		public interface IProportionateMatcher : IDisposable
		{
			IEnumerable<ProportionateMatch> GetTargetIndices(int srcIndex, Point[][] geometry);
		}

		private struct MatchDescription
		{
			public int SourceIndex;
			public int TargetIndex;
			public Point[] Geometry;
			public double SourceFraction;
			public double TargetValue;
		}

		enum MatchResult
		{
			Matched,
			Error,
			Skipped,
		}

		public struct ProportionateMatch
		{
			public int TargetIndex;
			public double SourceFraction;
			public double TargetAbsoluteValue;
		}

		private struct GcTargetColumnList
		{
			 public IColumn AddressQuality;
             public IColumn StreetQuality;
             public IColumn CityQuality;
             public IColumn PostcodeCorrected;
             public IColumn CityCorrected;
             public IColumn StreetCorrected;
		}
	}

	partial class ColumnLookupIndex : ProjectBTree
	{
		Column _column;

		public ColumnLookupIndex(Column column, long offset)
			: base(column.Layer, column, offset, 4, 0, 1)
		{
			_column = column;
		}

		public static ColumnLookupIndex Create(Column column, long offset, Transaction ta)
		{
			ColumnLookupIndex result = new ColumnLookupIndex(column, offset);
			result.SetRootPage(-1, ta);
			result.SetFirstEmptyPage(-1, ta);
			Progress progress = new Progress("Progress_CreatingLookupIndex", 0, column.Layer.PhysicalObjectCount_Impl);
			EventProgressParam epp = ((IProgress)column.Layer.Project.Backend).CreateProgress(progress);
			epp.FireStart();
			try
			{
				for (int i = 0; i < column.Layer.PhysicalObjectCount_Impl; ++i)
				{
					if (!column.Layer.IsDeletedOrGrouped_Impl(i))
					{
						epp.FireStep(i);
						result.Add(i, ta);
					}
				}
			}
			finally
			{
				epp.FireReset();
			}
			return result;
		}

		public static unsafe long Allocate(Project project, int objectCount, string ownerKey)
		{
			long blockSize = CalcBlockSize(objectCount);
			long offset = project.AllocateBlock(Tools.GetIntKey(ownerKey), blockSize, _blockSize, sizeof(TreeHeader) + sizeof(RGX_BlockHeader));
			return offset;
		}

		private static unsafe long CalcBlockSize(int objectCount)
		{
			// Six bytes per object are assumed per page, with at least 8 pages. The page count
			// uses objectCount, so Reallocate only grows the block when the object count grows.
			int pageCount = Math.Max(8, (int)Math.Ceiling(6.0 * objectCount / (_blockSize - sizeof(TreePageHeader))));
			long blockSize = (long)_blockSize * pageCount + sizeof(TreeHeader) + sizeof(RGX_BlockHeader);
			return blockSize;
		}

		public static unsafe long Reallocate(Project project, long oldOffset, int objectCount)
		{
			long newOffset = CalcBlockSize(objectCount);
			long curSize = project.GetBlockSize(oldOffset);
			if (curSize >= newOffset)
			{
				// no need to do anything. Geo-objects can only be deleted/added on the physical level.
				// Number of physical geo-objects stays the same until layer is flushed.
				return oldOffset;
			}
			long offset = project.ReallocateBlock(oldOffset, newOffset, _blockSize, sizeof(TreeHeader) + sizeof(RGX_BlockHeader), true);
			return offset;
		}

		protected override bool ReallocationAllowed
		{
			get
			{
				return true;
			}
		}

		protected override void FireReallocated()
		{
			_column.IndexReallocated();
		}

		public unsafe void Add(int objectIndex, Transaction ta)
		{
			int mKey = objectIndex;
			int mValue = 0;
			Insert(&mKey, &mValue, ta);
		}

		public unsafe bool Remove(int objectIndex, Transaction ta)
		{
			int mKey = objectIndex;
			return Remove(&mKey, ta);
		}

		/// <summary>
		/// Given some value ***in column type representation!***, lookup the first entry in the lookup index that is matching as defined by
		/// "matchType". Returns the object index, or -1
		/// </summary>
		public unsafe int FindValue(object value, ImportMatchType matchType, int startIndex)
		{
			int i;
			// Full match with a start index returns the smallest matching object index that is at
			// least startIndex, so repeated calls can walk all rows that share one value.
			if (matchType == ImportMatchType.Exact && startIndex > 0)
			{
				int[] indices = FindMatchingIndices(value);
				Array.Sort(indices);
				i = Array.BinarySearch(indices, startIndex);
				if (i >= 0)
				{
					return startIndex;
				}
				// BinarySearch returns the complement of the insertion point when nothing is
				// found; that point is the first index above startIndex.
				i = ~i;
				if (i == indices.Length)
				{
					return -1;
				}
				return indices[i];
			}

			object columnValue = _column.ConvertToColumnType(value);
			// A null or DBNull value can only be matched exactly, so near-matches are turned off.
			// It is looked up as no key, which the comparers take as equal to the null rows.
			bool isNull = columnValue == null || Convert.IsDBNull(columnValue);
			if (isNull)
			{
				matchType = ImportMatchType.Exact;
			}

			bool exactMatch = true;
			TreeEntryID currentEntry = new TreeEntryID(-1, -1);

			switch (_column.Type)
			{
				case ColumnType.STRING:
					currentEntry = FindMatch(columnValue as string, CompareExternal_String, out exactMatch);
					break;
				case ColumnType.INTEGER:
					int intValue = isNull ? 0 : (int)columnValue;
					currentEntry = FindMatch(isNull ? null : &intValue, CompareExternal, out exactMatch);
					break;
				case ColumnType.FLOATINGPOINT:
					double doubleValue = isNull ? 0 : (double)columnValue;
					currentEntry = FindMatch(isNull ? null : &doubleValue, CompareExternal, out exactMatch);
					break;
				case ColumnType.LONGINTEGER:
					long int64Value = isNull ? 0 : (long)columnValue;
					currentEntry = FindMatch(isNull ? null : &int64Value, CompareExternal, out exactMatch);
					break;
				case ColumnType.DECIMAL:
					decimal decimalValue = isNull ? 0 : (decimal)columnValue;
					currentEntry = FindMatch(isNull ? null : &decimalValue, CompareExternal, out exactMatch);
					break;
				case ColumnType.DATETIME:
					DateTime dateTimeValue = isNull ? DateTime.MinValue : (DateTime)columnValue;
					currentEntry = FindMatch(isNull ? null : &dateTimeValue, CompareExternal, out exactMatch);
					break;
				default:
					throw new Exception("Except_InvalidColumnTypeForOperation");
			}
			// When there is no exact match, currentEntry is the next larger entry (invalid when there
			// is none), and Previous() gives the next smaller one. Prev and Next take different
			// neighbours for this reason.
			if (exactMatch)
			{
				// exact match
				int rsultIndex = 0;
				GetValue(currentEntry, &rsultIndex, null);
				return rsultIndex;
			}
			else
			{
				int resultIndex;
				TreeEntryID lastEntry;
				decimal decValue1, decValue2;
				// An empty index has no entry to step back from; Previous() would read page -1.
				if (currentEntry.PageIndex < 0)
					return -1;
				switch (matchType)
				{
					case ImportMatchType.Exact:
						return -1;
					case ImportMatchType.ChoosePrev:
						currentEntry = Previous(currentEntry);
						if (IsValid(currentEntry))
						{
							// return previous object
							resultIndex = 0;
							GetValue(currentEntry, &resultIndex, null);
							return resultIndex;
						}
						else
							return -1;
					case ImportMatchType.ChooseNext:
						if (IsValid(currentEntry))
						{
							// return next object index
							resultIndex = 0;
							GetValue(currentEntry, &resultIndex, null);
							return resultIndex;
						}
						else
							return -1;
					case ImportMatchType.ChooseNearest:
						if (_column.Type == ColumnType.STRING)
						{
							throw new ArgumentException("Err_CantFindNearestOnStringColumn");
						}
						lastEntry = Previous(currentEntry);
						if (IsValid(currentEntry))
						{
							// -) @currentEntry is valid
							// -) p@lastEntry is valid
							// --> compare the values of p@currentEntry, p@lastEntry to 'value' and return the index to the closer value

							resultIndex = 0;
							GetValue(currentEntry, &resultIndex, null);
							if (IsValid(lastEntry))
							{
								int lastIndex = 0;
								GetValue(lastEntry, &lastIndex, null);
								decValue1 = (decimal)Column.ConvertToColumnType(value, ColumnType.Decimal, null, false);
								decValue2 = _column.GetValueAsDecimal(lastIndex);
								decimal diffNext = _column.GetValueAsDecimal(resultIndex) - decValue1;
								decimal diffLast = decValue1 - decValue2;
								// On a tie the entry found through lastEntry wins. Example:
								// looking up 5 between 4 and 6 returns the object holding 4.
								if (diffLast > diffNext)
								{
									return resultIndex;
								}
								else
								{
									return lastIndex;
								}
							}
							else
								return resultIndex;
						}
						else
						{
							// -) @currentEntry is *NOT* valid
							// -) p@lastEntry is valid
							// --> Last entry is the closest to "value"

							if (IsValid(lastEntry))
							{
								// return last object because there is no next object
								resultIndex = 0;
								GetValue(lastEntry, &resultIndex, null);
								return resultIndex;
							}
							return -1;
						}
					default:
						return -1;
				}
			}
		}

        public unsafe int[] FindMatchingIndices(object value)
		{
			List<TreeEntryID> matches = new List<TreeEntryID>();
			// A null or DBNull value is looked up as no key and collects the null rows.
			object columnValue = _column.ConvertToColumnType(value);
			bool isNull = columnValue == null || Convert.IsDBNull(columnValue);

			switch (_column.Type)
			{
				case ColumnType.STRING:
					CollectMatches(columnValue as string, matches, CompareExternal_String);
					break;
				case ColumnType.INTEGER:
					int intKey = isNull ? 0 : (int)columnValue;
					CollectMatches(isNull ? null : &intKey, matches, CompareExternal);
					break;
				case ColumnType.FLOATINGPOINT:
					double doubleKey = isNull ? 0 : (double)columnValue;
					CollectMatches(isNull ? null : &doubleKey, matches, CompareExternal);
					break;
				case ColumnType.LONGINTEGER:
					long longKey = isNull ? 0 : (long)columnValue;
					CollectMatches(isNull ? null : &longKey, matches, CompareExternal);
					break;
				case ColumnType.DECIMAL:
					decimal decimalKey = isNull ? 0 : (decimal)columnValue;
					CollectMatches(isNull ? null : &decimalKey, matches, CompareExternal);
					break;
				case ColumnType.DATETIME:
					DateTime dateTimeKey = isNull ? DateTime.MinValue : (DateTime)columnValue;
					CollectMatches(isNull ? null : &dateTimeKey, matches, CompareExternal);
					break;
				default:
					throw new Exception("Except_InvalidColumnTypeForOperation");
			}

			int[] resultIndices = new int[matches.Count];
			int ki = 0, objIndex = 0;
			for (int i = 0; i < matches.Count; ++i)
			{
				GetValue(matches[i], &objIndex, &ki);
				resultIndices[i] = objIndex;
			}
			return resultIndices;
		}

		public unsafe int[] FindMatchingIndices_Prefix(string prefix)
		{
			List<TreeEntryID> matches = new List<TreeEntryID>();

			CollectMatches(prefix, matches, CompareExternal_Prefix);

		    int[] resultIndices = new int[matches.Count];
			int ki = 0, objIndex = 0;
			for (int i = 0; i < matches.Count; ++i)
			{
				GetValue(matches[i], &objIndex, &ki);
				resultIndices[i] = objIndex;
			}
			return resultIndices;
		}

		protected override unsafe int CompareKeys(void* a, void* b)
		{
			int aInt32Value = *(int*)a;
			int bInt32Value = *(int*)b;

			// Null rows sort before every non-null row and are ordered among themselves by object
			// index.
			if (_column.IsNullable_Impl)
			{
				if (_column.IsNull(aInt32Value))
				{
					if (_column.IsNull(bInt32Value))
						return aInt32Value.CompareTo(bInt32Value);
					else
						return -1;
				}
				else
				{
					if (_column.IsNull(bInt32Value))
						return 1;
				}
			}

			int result = 0;
			if (_column.IsOwnerColumn || _column.IsAlternativeOwnerColumn)
				result = _column.GetOwnerString(aInt32Value).CompareTo(_column.GetOwnerString(bInt32Value));
			else
				switch (_column.Type)
				{
					case ColumnType.INTEGER:
						result = _column.GetInteger(aInt32Value).CompareTo(_column.GetInteger(bInt32Value));
						break;

					case ColumnType.FLOATINGPOINT:
						result = _column.GetFloatingPoint(aInt32Value).CompareTo(_column.GetFloatingPoint(bInt32Value));
						break;

					case ColumnType.STRING:
						result = _column.GetString(aInt32Value).CompareTo(_column.GetString(bInt32Value));
						break;

					case ColumnType.LONGINTEGER:
						result = _column.GetLongInteger(aInt32Value).CompareTo(_column.GetLongInteger(bInt32Value));
						break;

					case ColumnType.DECIMAL:
						result = _column.GetDecimal(aInt32Value).CompareTo(_column.GetDecimal(bInt32Value));
						break;

					case ColumnType.DATETIME:
						result = _column.GetDateTime(aInt32Value).CompareTo(_column.GetDateTime(bInt32Value));
						break;

					default:
						throw new Exception("Except_InvalidColumnTypeForOperation");
				}
			// Equal values are ordered by object index, so every key in the tree is unique and
			// Remove can find one exact object.
			if (result == 0)
				return aInt32Value.CompareTo(bInt32Value);
			else
				return result;
		}

		private unsafe int CompareExternal_String(string externalString, void* intIndexPtr)
		{
			int internalIndex = *(int*)intIndexPtr;
			if (_column.IsNullable_Impl && _column.IsNull(internalIndex))
			{
				if (externalString == null)
				{
					return 0;
				}
				return 1;
			}
			if (externalString == null)
			{
				return -1;
			}
			return string.Compare(externalString, _column.GetFormattedValue(internalIndex), StringComparison.InvariantCultureIgnoreCase);
		}

		private unsafe int CompareExternal_Prefix(string externalString, void* intIndexPtr)
		{
			int internalIndex = *(int*)intIndexPtr;
			if (_column.IsNullable_Impl && _column.IsNull(internalIndex))
			{
				if (externalString == null)
				{
					return 0;
				}
				return 1;
			}
			if (externalString == null)
			{
				return -1;
			}
			string data = _column.GetFormattedValue(internalIndex);
			// Any entry that starts with the prefix counts as equal, so CollectMatches can gather
			// the whole run. This check is case-sensitive, but the fallback order is
			// case-insensitive. An empty prefix matches nothing.
			if (externalString.Length > 0 && data.StartsWith(externalString))
			{
				return 0;
			}
			return string.Compare(externalString, data, StringComparison.InvariantCultureIgnoreCase);
		}

		internal unsafe ColumnLookupIndex DuplicateFor(Column targetColumn, CachedList<int> reverseObjectOrder)
		{
			ColumnLookupIndex result = new ColumnLookupIndex(targetColumn, -1);

			IndexIterator iterator = new IndexIterator(this, reverseObjectOrder);

			result.BuildNew(targetColumn.Layer.LogicalObjectCount_Impl, 0.95f, iterator.GetNext, null);
			return result;
		}

		internal unsafe void ExportTo(Stream targetStream, int count, CachedList<int> reverseObjectOrder)
		{
			float fillFactor = 0.95f;
			using (BinaryWriter writer = new BinaryWriter(new StreamCloseBlocker(targetStream)))
			{
				TreeHeader header = new TreeHeader();
				header.FirstEmptyPage = -1;
				header.RootPage = -1;

				long targetSize;

				// With no objects an empty tree is written: size prefix, header with no root page,
				// and one zeroed page.
				if (reverseObjectOrder.Count == 0)
				{
					// empty list
					targetSize = sizeof(RGX_BlockHeader) + sizeof(TreeHeader) + _blockSize;
					writer.Write(targetSize);
					header.WriteTo(writer);
					byte[] stub = new byte[_blockSize];
					writer.Write(stub);
					return;
				}

				// A 0.95 fill factor leaves about 5 percent of each page free for later inserts.
				int maxPerLeafPage = (int)(_recordsPerLeafPage * fillFactor);
				int maxPerInternalPage = (int)(_recordsPerInternalPage * fillFactor);

				// how many levels at least?
				int numLevels = 1;
				// Total page count: leaf pages from ceiling division, then each upper level from
				// the level below. Example: 1000 records with 90 per leaf and 90 per internal page
				// gives 12 leaves plus 1 root, so 13 pages and 2 levels.
				int pagesPerLevel = (count + maxPerLeafPage - 1) / maxPerLeafPage;
				int tempPages = pagesPerLevel;
				while (tempPages > 1)
				{
					tempPages = (tempPages + maxPerInternalPage - 1) / maxPerInternalPage;
					pagesPerLevel += tempPages;
					numLevels++;
				}

				CacheManager cacheMgr = Backend.CacheManager;

				int tempProject = cacheMgr.CreateTempProject();

				cacheMgr.SetLogName(tempProject, "Temp index data");

				try
				{
					targetSize = (long)pagesPerLevel * _blockSize + sizeof(TreeHeader) + sizeof(RGX_BlockHeader);
					writer.Write(targetSize);

					// step 1: create all new pages in a temporary project. Each level of the tree is built from left to right. Whenever a page
					// is finished, it is "torn out" at its beginning by setting (parentPage, nextPage, prevPage) right. 
					// Note, that parentPage cannot be set properly in all cases, because parent pages may not be finished at this time...

					// Leave the Count field unset for now
					// We can't keep pages in RAM, since index may be huge.
					// Instead, we keep the (last) entry in each "current" page. When a new entry comes in, we open the last page and append the entry.
					// If the last page was full, we build another page...
					// Algorithm: after building a page, check if the whole level is finished, and build new internal pages (recursively) if needed.
					TreeEntryID[] lastEntries = new TreeEntryID[numLevels];
					int[] recordCount = new int[numLevels];
					int i;
					for (i = 0; i < numLevels; ++i)
					{
						// RecordIndex starts at Int32.MaxValue so every level looks full on the
						// first record, which makes the loop below open one page per level before
						// any record is written.
						lastEntries[i] = new TreeEntryID(-1, Int32.MaxValue); // pretend we are on an infinite index
						recordCount[i] = maxPerInternalPage;
					}

					// the leaf pages are special!
					recordCount[0] = maxPerLeafPage;

					int nextPageIndex = 0;
					int pageOffset = sizeof(RGX_BlockHeader) + sizeof(TreeHeader);
					byte* keyBuffer = stackalloc byte[_keySize];
					byte* valueBuffer = stackalloc byte[_valueSize];

					IndexIterator reverseOrder = new IndexIterator(this, reverseObjectOrder);
					while (reverseOrder.GetNext(keyBuffer, valueBuffer))
					{
						// first of all, find out what levels are full
						int fullLevelCheck = 0;
						// Levels are full from the leaf upward; stop at the first level that still
						// has room. The top level is never checked, so it always gets at most one
						// page.
						while (fullLevelCheck < numLevels-1 && lastEntries[fullLevelCheck].RecordIndex >= recordCount[fullLevelCheck])
						{
							fullLevelCheck++;
						}

						TreePageHeader nextPageHeader;
						long pageOffsetInTempProject;

						// Pages are opened from the highest full level down to the leaf, so a new
						// child page can take its ParentPage from the page just opened one level
						// up.
						for (int i1 = fullLevelCheck; i1>=0; --i1)
						{
							if (lastEntries[i1].RecordIndex >= recordCount[i1])
							{
								// make sure we build an internal page right of the last page
								int targetPageIndex = nextPageIndex++;
								nextPageHeader = new TreePageHeader();
								if (lastEntries[i1].PageIndex >= 0)
								{
									// link target page to this one
									cacheMgr.ReadTo(tempProject, CalcPageOffset(lastEntries[i1].PageIndex) - pageOffset, &nextPageHeader, sizeof (TreePageHeader));
									nextPageHeader.NextPage = targetPageIndex;
									// The finished page's Count is only known when its successor
									// is opened; the last page on each level gets its Count in the
									// finishing loop below.
									nextPageHeader.Count = (short) lastEntries[i1].RecordIndex;
									cacheMgr.WriteFrom(tempProject, CalcPageOffset(lastEntries[i1].PageIndex) - pageOffset, &nextPageHeader, sizeof(TreePageHeader));
								}

								// ParentPage may point to a page that is later replaced on that
								// level, so it is only reliable while the parent is still the
								// current page.
								nextPageHeader.ParentPage = (i1 == numLevels - 1) ? -1 : lastEntries[i1 + 1].PageIndex;
								nextPageHeader.NextPage = -1;
								nextPageHeader.PrevPage = lastEntries[i1].PageIndex;
								nextPageHeader.PageType = (byte)((i1>0) ? 0 : 1);
								nextPageHeader.Count = 0;
								nextPageHeader.Reserved = 0;

								cacheMgr.WriteFrom(tempProject, CalcPageOffset(targetPageIndex) - pageOffset, &nextPageHeader, sizeof(TreePageHeader));

								lastEntries[i1].PageIndex = targetPageIndex;
								lastEntries[i1].RecordIndex = 0;
							}
						}

						// we have all the pages we need, and the last page on every level has also been unlinked, or at least reset (Count, PrevPage, NextPage).
						// --> store index leaf record
						long keyOffset = CalcLeafOffset(lastEntries[0]) - pageOffset;
						cacheMgr.WriteFrom(tempProject, keyOffset, keyBuffer, _keySize);
						cacheMgr.WriteFrom(tempProject, keyOffset + _keySize, valueBuffer, _valueSize);
						lastEntries[0].RecordIndex++;

						// internal records must have one reference going down a level
						for (int i1 = 1; i1 <= fullLevelCheck; ++i1)
						{
							pageOffsetInTempProject = CalcInnerOffset(lastEntries[i1]) - pageOffset;

							cacheMgr.WriteFrom(tempProject, pageOffsetInTempProject, keyBuffer, _keySize);
							cacheMgr.WriteInt(tempProject, pageOffsetInTempProject + _keySize, lastEntries[i1 - 1].PageIndex);

							lastEntries[i1].RecordIndex++;
						}
					}

					// finish off all pages
					for (int i1 = 0; i1 < lastEntries.Length; i1++)
					{
						TreePageHeader nextPageHeader = new TreePageHeader();
						if (lastEntries[i1].PageIndex >= 0)
						{
							cacheMgr.ReadTo(tempProject, CalcPageOffset(lastEntries[i1].PageIndex) - pageOffset, &nextPageHeader, sizeof (TreePageHeader));
							nextPageHeader.Count = (short) lastEntries[i1].RecordIndex;
							cacheMgr.WriteFrom(tempProject, CalcPageOffset(lastEntries[i1].PageIndex) - pageOffset, &nextPageHeader, sizeof(TreePageHeader));
						}
					}
					header.RootPage = 0;
					// The complement of the page count is stored, so a non-negative value can mean
					// an actual empty page while a negative value means no empty page;
					// nextPageIndex 12 gives -13.
					header.FirstEmptyPage = ~nextPageIndex;
					header.WriteTo(writer);

					cacheMgr.BlockExport(tempProject, 0, targetStream, targetSize - pageOffset);
				}
				finally
				{
					cacheMgr.CloseProject(tempProject);
				}
			}
		}

		private class IndexIterator
		{
			ColumnLookupIndex _index;
			CachedList<int> _reverseObjectOrder;
			TreeEntryID _currentPosition;

			public IndexIterator(ColumnLookupIndex index, CachedList<int> reverseObjectOrder)
			{
				_index = index;
				_reverseObjectOrder = reverseObjectOrder;
				_currentPosition = _index.First();
			}

			internal unsafe bool GetNext(void* keyBuffer, void* valueBuffer)
			{
				if (!_index.IsValid(_currentPosition))
				{
					return false;
				}

				_index.GetValue(_currentPosition, keyBuffer, valueBuffer);
				if (_reverseObjectOrder != null)
					*(int*)keyBuffer = _reverseObjectOrder[*(int*)keyBuffer];

				_currentPosition = _index.Next(_currentPosition);

				return true;
			}
		}
	}
}
