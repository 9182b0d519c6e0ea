using System;
using System.Collections.Generic;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class TableElement
    {
        /// <summary>
        /// The layer columns the rows are ordered by; null keeps the layer order. Held by the main
        /// table of a split table.
        /// </summary>
        private SortColumn[] _sortColumns;

        /// <summary>
        /// False leaves only the statistic rows in the table. Held by the main table.
        /// </summary>
        private bool _showObjects = true;

        /// <summary>
        /// The object keys of the rows left out while only statistics are shown, in row order; the
        /// statistic rows are computed over them. Null while the objects are shown.
        /// </summary>
        private List<int> _hiddenObjectKeys;

        /// <summary>
        ///   Gets or sets the columns the rows are ordered by, first column first. Null or an empty
        ///   array keeps the order of the layer.
        /// </summary>
        public SortColumn[] SortColumns
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return CopySortColumns(GetTables(GetMainKey())[0]._sortColumns);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction("TA_ChangeTableSortColumns");
                try
                {
                    _owner.WriteLock(transaction);
                    TableElement mainTable = GetTables(GetMainKey())[0];
                    // A table holding its own texts has its rows reordered once, under the title row;
                    // the order is not kept as a setting.
                    if (mainTable._dataSourceMode == TableDataSourceMode.HoldsData)
                    {
                        SortTextRows_Impl(value);
                        return;
                    }
                    transaction.SaveObjectMemento(mainTable);
                    mainTable._sortColumns = CopySortColumns(value);
                    // The rows are rebuilt in the new order, which can split the table anew.
                    _page.Section.ArrangeElementsInSectionOnPages(null, -1, null, true);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }

        /// <summary>
        ///   Gets or sets whether the object rows are shown; false shows only the statistic rows.
        /// </summary>
        public bool ShowObjects
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return GetTables(GetMainKey())[0]._showObjects;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction("TA_ChangeTableShowObjects");
                try
                {
                    _owner.WriteLock(transaction);
                    TableElement mainTable = GetTables(GetMainKey())[0];
                    if (mainTable._showObjects == value) return;
                    transaction.SaveObjectMemento(mainTable);
                    mainTable._showObjects = value;
                    _page.Section.ArrangeElementsInSectionOnPages(null, -1, null, true);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }

        private static SortColumn[] CopySortColumns(SortColumn[] columns)
        {
            if (columns == null || columns.Length == 0) return null;
            SortColumn[] result = new SortColumn[columns.Length];
            for (int i = 0; i < columns.Length; i++)
                result[i] = new SortColumn(columns[i].ColumnID, columns[i].SortOrder);
            return result;
        }

        /// <summary>
        /// Orders the object keys by the sort columns, keeping the statistic keys at the end in
        /// their order. Columns no longer in the layer are passed over, and equal rows keep the
        /// order they came in.
        /// </summary>
        private int[] OrderObjectKeys_Impl(int[] keys)
        {
            List<int> objects = new List<int>();
            List<int> statistics = new List<int>();
            foreach (int key in keys)
            {
                if (IsStatisticKey(key)) statistics.Add(key);
                else objects.Add(key);
            }

            if (objects.Count > 1 && _sortColumns != null && _layer != null)
            {
                List<Column> columns = new List<Column>();
                List<bool> descending = new List<bool>();
                foreach (SortColumn sortColumn in _sortColumns)
                {
                    Column column = (Column)_layer.GetColumnByID(sortColumn.ColumnID);
                    if (column == null) continue;
                    columns.Add(column);
                    descending.Add(sortColumn.SortOrder == ColumnSortOrder.Descending);
                }

                if (columns.Count > 0)
                {
                    int[] unsortedIndices = new int[objects.Count];
                    int[] positions = new int[objects.Count];
                    for (int i = 0; i < objects.Count; i++)
                    {
                        unsortedIndices[i] = _layer.GetUnsortedObjectIndex(objects[i]);
                        positions[i] = i;
                    }
                    Array.Sort(positions, delegate(int x, int y)
                    {
                        for (int c = 0; c < columns.Count; c++)
                        {
                            int result = CompareSortValues(
                                unsortedIndices[x] < 0 ? null : columns[c][unsortedIndices[x]],
                                unsortedIndices[y] < 0 ? null : columns[c][unsortedIndices[y]]);
                            if (result != 0) return descending[c] ? -result : result;
                        }
                        return x.CompareTo(y);
                    });
                    List<int> ordered = new List<int>(objects.Count);
                    foreach (int position in positions) ordered.Add(objects[position]);
                    objects = ordered;
                }
            }

            objects.AddRange(statistics);
            return objects.ToArray();
        }

        /// <summary>
        /// Reorders the text rows after the title row by the given column indices; numbers compare
        /// by value and come first, other texts compare without case. Equal rows keep their order.
        /// </summary>
        private void SortTextRows_Impl(SortColumn[] columns)
        {
            int rowCount = GetRowCount();
            int columnCount = ColumnCount;
            if (columns == null || columns.Length == 0 || rowCount < 3) return;
            List<string[]> rows = new List<string[]>();
            for (int row = 1; row < rowCount; row++)
            {
                string[] texts = new string[columnCount];
                for (int column = 0; column < columnCount; column++)
                    texts[column] = GetText(row, column);
                rows.Add(texts);
            }
            int[] positions = new int[rows.Count];
            for (int i = 0; i < positions.Length; i++) positions[i] = i;
            Array.Sort(positions, delegate(int x, int y)
            {
                foreach (SortColumn sortColumn in columns)
                {
                    if (sortColumn.ColumnID < 0 || sortColumn.ColumnID >= columnCount) continue;
                    object a = TextSortValue(rows[x][sortColumn.ColumnID]);
                    object b = TextSortValue(rows[y][sortColumn.ColumnID]);
                    // Numbers come before other texts.
                    int result = (a is string && b is decimal) ? 1 : (a is decimal && b is string) ? -1 : CompareSortValues(a, b);
                    if (result != 0) return sortColumn.SortOrder == ColumnSortOrder.Descending ? -result : result;
                }
                return x.CompareTo(y);
            });
            for (int i = 0; i < positions.Length; i++)
            {
                if (positions[i] != i) ReplaceRowText(i + 1, rows[positions[i]]);
            }
        }

        private static object TextSortValue(string text)
        {
            decimal number;
            if (string.IsNullOrEmpty(text)) return null;
            if (decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out number)) return number;
            return text;
        }

        /// <summary>
        /// While only statistics are shown, keeps the object keys aside and returns the statistic
        /// keys alone; otherwise returns the keys as they are.
        /// </summary>
        private int[] HideObjectRows_Impl(int[] keys)
        {
            if (_showObjects)
            {
                _hiddenObjectKeys = null;
                return keys;
            }
            _hiddenObjectKeys = new List<int>();
            List<int> statistics = new List<int>();
            foreach (int key in keys)
            {
                if (IsStatisticKey(key)) statistics.Add(key);
                else _hiddenObjectKeys.Add(key);
            }
            return statistics.ToArray();
        }

        /// <summary>
        /// The keys the statistic rows are computed over: the hidden objects while only
        /// statistics are shown, else the rows of the table.
        /// </summary>
        private List<int> ObjectKeysForStatistics
        {
            get { return _hiddenObjectKeys ?? _objectKeys; }
        }

        /// <summary>
        /// The keys of the table's rows with the hidden object keys in front.
        /// </summary>
        private List<int> KeysIncludingHidden_Impl()
        {
            if (_hiddenObjectKeys == null) return _objectKeys;
            List<int> keys = new List<int>(_hiddenObjectKeys);
            if (_objectKeys != null) keys.AddRange(_objectKeys);
            return keys;
        }

        /// <summary>
        /// Empty values come first; text compares without case, other values by their own order.
        /// </summary>
        private static int CompareSortValues(object a, object b)
        {
            bool aEmpty = a == null || Convert.IsDBNull(a);
            bool bEmpty = b == null || Convert.IsDBNull(b);
            if (aEmpty || bEmpty)
                return aEmpty == bEmpty ? 0 : (aEmpty ? -1 : 1);
            string sa = a as string;
            if (sa != null)
                return string.Compare(sa, (string)b, StringComparison.CurrentCultureIgnoreCase);
            return ((IComparable)a).CompareTo(b);
        }
    }
}
