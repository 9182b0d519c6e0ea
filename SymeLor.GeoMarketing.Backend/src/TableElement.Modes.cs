using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Reflection;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    ///   Table in a section on a page.
    /// </summary>
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement, ILayoutElement
    {
        /// <summary>
        ///   Gets the flag whether multi-line text is supported or not.
        /// </summary>
        public bool SupportMultiLineText
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                // Reads open a transaction with no name. Every path ends it in finally, and an
                // exception also rolls it back first.
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return _supportsMultiLineText;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                // Setting the current value returns before any transaction is opened, so no events
                // fire.
                if (value == _supportsMultiLineText) return;
                var transaction = _owner.StartAndGetTransaction("TA_SetMultiLineTextSupport");
                try
                {
                    _owner.WriteLock(transaction);
                    // The change is wrapped in a before (false) and after (true) event pair inside
                    // the same transaction.
                    EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);
                    int mainKey = GetMainKey();
                    // The flag is applied to every table of the chain so all pages of a split
                    // table wrap alike.
                    foreach (TableElement table in GetTables(mainKey))
                    {
                        table.SetSupportsMultiLineText_Impl(transaction, value);
                    }

                    EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets the flag whether the table is set to auto-wrap or not.
        /// </summary>
        public bool AutoWrap
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return _autoWrap;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                if (value == _autoWrap) return;
                var transaction = _owner.StartAndGetTransaction("TA_ChangeTableAutoWrap");
                try
                {
                    _owner.WriteLock(transaction);
                    EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);
                    int mainKey = GetMainKey();
                    foreach (TableElement table in GetTables(mainKey))
                    {
                        table.SetAutoWrap_Impl(transaction, value);
                    }

                    EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets or sets the TOC-format
        /// </summary>
        public TOCFormat TOCFormat
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    // TOC format exists only in TOC mode and is read from the main table, so every
                    // part of a split table reports the same format.
                    if (_dataSourceMode != TableDataSourceMode.IsTOC) throw new NotSupportedException("Err_TableNotInTOCMode");
                    var mainTable = (TableElement)_page.Section.FindElement(GetMainKey());
                    // A clone is returned so callers cannot change the stored format without going
                    // through the setter and its events.
                    return mainTable._tocFormat.Clone();
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction("TA_ChangeTOCFormat");
                try
                {
                    _owner.WriteLock(transaction);
                    if (_dataSourceMode != TableDataSourceMode.IsTOC) throw new NotSupportedException("Err_TableNotInTOCMode");
                    EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);

                    var mainTable = (TableElement)_page.Section.FindElement(GetMainKey());
                    // The value is stored by reference, not cloned.
                    mainTable._tocFormat = value;

                    EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Changes the data source mode of the table to formula mode.
        /// </summary>
        /// <param name="formula">The new formulas of the table.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="formula" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public void ChangeToFormulaMode(string formula)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            if (string.IsNullOrEmpty(formula)) throw new ArgumentNullException();
            if (_layer == null || _layer.Disposed) throw new ObjectDisposedException("Err_LayerDisposed");

            int mainKey = GetMainKey();
            var tables = GetTables(mainKey);
            // Index 0 of GetTables is the main table of the chain, and every change of source is
            // applied through it.
            if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
            var mainTable = tables[0];
            
            // TOC and holds-data tables cannot be switched to formulas, because they have no layer
            // columns to evaluate against.
            if (mainTable.TableSourceMode == TableDataSourceMode.IsTOC || mainTable.TableSourceMode == TableDataSourceMode.OnlyHoldsData) throw new NotSupportedException();
            
            // Everything except the mode and formula is carried over from this element, so only
            // the data source changes.
            var data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsFormula, _layer, null, null, StatisticKeys, _layerColumnIDs, _columnWidths, formula, _showTitles);
            // The table is rebuilt by arranging the whole section, which can split it across pages
            // again. Passing true shifts the following elements.
            _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, true);
        }
        /// <summary>
        ///   Changes the data source mode of the table to formula mode and sets a new layout for the table using the specified layer.
        /// </summary>
        /// <param name="layer">The new layer for the table.</param>
        /// <param name="columnIDs">unids of the colums to show in the table </param>
        /// <param name="columnWidths">
        ///   The widths of the table columns or <see langword="null" /> to adapt the column widths automatically.
        /// </param>
        /// <param name="statisticKeys">Statistical data that should be shown above the table</param>
        /// <param name="formula">The new formulas of the table.</param>
        /// <param name="showTitles">The flag whether the titles should be shown or not.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="formula" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   <paramref name="statisticKeys" /> contains an invalide value.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layer <paramref name="layer" /> is disposed.
        /// </exception>
        /// <exception cref="NullReferenceException">
        /// </exception>
        public void ChangeToFormulaMode(ILayer layer, int[] columnIDs, float[] columnWidths, int[] statisticKeys, string formula, bool showTitles)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var transaction = _owner.StartAndGetTransaction("TA_ChangeTableSource");
            try
            {
                _owner.WriteLock(transaction);
                // The formula check runs after the write lock is taken, so a rejected call still
                // opens and then ends the transaction.
                if (string.IsNullOrEmpty(formula)) throw new ArgumentNullException();

                // Every statistic key is checked before anything is changed. A null array is
                // allowed and passes through unchanged.
                if (statisticKeys != null)
                {
                    for (int i = 0; i < statisticKeys.Length; i++)
                    {
                        if (!IsStatisticKey(statisticKeys[i])) throw new ArgumentOutOfRangeException();
                    }
                }

                int mainKey = GetMainKey();
                var tables = GetTables(mainKey);
                if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
                var mainTable = tables[0];

                // The layer is cast to the concrete Layer type, so a foreign ILayer implementation
                // fails here with an InvalidCastException.
                var data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsFormula, (Layer)layer, null, null, statisticKeys, columnIDs, columnWidths, formula, showTitles);
                _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, true);
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }
        }
        /// <summary>
        ///   Changes the data source mode of the table to objects mode.
        /// </summary>
        /// <param name="objectKeys">The new object keys of the table.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="objectKeys" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public void ChangeToObjectsMode(int[] objectKeys)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            if (objectKeys == null) throw new ArgumentNullException();
            if (_layer == null || _layer.Disposed) throw new ObjectDisposedException("Err_LayerDisposed");

            int mainKey = GetMainKey();
            var tables = GetTables(mainKey);
            if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
            var mainTable = tables[0];

            if (mainTable.TableSourceMode == TableDataSourceMode.IsTOC || mainTable.TableSourceMode == TableDataSourceMode.OnlyHoldsData) throw new NotSupportedException();

            TableChangeData data;
            // A one-element array holding -3 switches to data mode and -2 to selection mode
            // instead of listing objects.
            if (objectKeys.Length == 1 && objectKeys[0] == -3)
            {
                data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsData, _layer, null, null, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
            }
            else if (objectKeys.Length == 1 && objectKeys[0] == -2)
            {
                data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsSelection, _layer, null, null, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
                // Selection mode entered through -2 sets _updateSelection, while keeping selection
                // through -5 clears it.
                mainTable._updateSelection = true;
            }
            else if (objectKeys.Length == 1 && objectKeys[0] == -5)
            {
                if (mainTable.ObjectKeys != null && mainTable.ObjectKeys.Length == 1 && mainTable.ObjectKeys[0] == -3)
                {
                    data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsData, _layer, null, null, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
                }
                else if (mainTable.ObjectKeys != null && mainTable.ObjectKeys.Length == 1 && mainTable.ObjectKeys[0] == -2)
                {
                    data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsSelection, _layer, null, null, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
                    mainTable._updateSelection = false;
                }
                else
                {
                    data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsObjects, _layer, null, mainTable.ObjectKeys, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
                }
            }
            else
            {
                data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsObjects, _layer, null, objectKeys, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
            }

            _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, true);
        }
        /// <summary>
        ///   Changes the data source mode of the table to objects mode.
        /// </summary>
        /// <param name="layer">The new layer of the table.</param>
        /// <param name="columnIDs">unids of the colums to show in the table </param>
        /// <param name="columnWidths">
        ///   The widths of the table columns or <see langword="null" /> to adapt the column widths automatically.
        /// </param>
        /// <param name="objectKeys">The new object keys of the table.</param>
        /// <param name="statisticKeys">Statistical data that should be shown above the table</param>
        /// <param name="showTitles">The flag whether the titles should be shown or not.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="objectKeys" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   <paramref name="statisticKeys" /> contains an invalid value.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layer <paramref name="layer" /> is disposed.
        /// </exception>
        /// <exception cref="NullReferenceException">
        /// </exception>
        public void ChangeToObjectsMode(ILayer layer, int[] columnIDs, float[] columnWidths, int[] objectKeys, int[] statisticKeys, bool showTitles)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var transaction = _owner.StartAndGetTransaction("TA_ChangeTableSource");
            try
            {
                _owner.WriteLock(transaction);
                if (objectKeys == null) throw new ArgumentNullException();

                if (statisticKeys != null)
                {
                    for (int i = 0; i < statisticKeys.Length; i++)
                    {
                        if (!IsStatisticKey(statisticKeys[i])) throw new ArgumentOutOfRangeException();
                    }
                }

                int mainKey = GetMainKey();
                var tables = GetTables(mainKey);
                if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
                var mainTable = tables[0];

                TableChangeData data;
                if (objectKeys.Length == 1 && objectKeys[0] == -3)
                {
                    data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsData, (Layer)layer, null, null, statisticKeys, columnIDs, columnWidths, null, showTitles);
                }
                else if (objectKeys.Length == 1 && objectKeys[0] == -2)
                {
                    data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsSelection, (Layer)layer, null, null, statisticKeys, columnIDs, columnWidths, null, showTitles);
                    mainTable._updateSelection = true;
                }
                else if (objectKeys.Length == 1 && objectKeys[0] == -5)
                {
                    if (mainTable.ObjectKeys != null && mainTable.ObjectKeys.Length == 1 && mainTable.ObjectKeys[0] == -3)
                    {
                        data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsData, (Layer)layer, null, null, statisticKeys, columnIDs, columnWidths, null, showTitles);
                    }
                    else if (mainTable.ObjectKeys != null && mainTable.ObjectKeys.Length == 1 && mainTable.ObjectKeys[0] == -2)
                    {
                        data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsSelection, (Layer)layer, null, null, statisticKeys, columnIDs, columnWidths, null, showTitles);
                        mainTable._updateSelection = false;
                    }
                    else
                    {
                        data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsObjects, (Layer)layer, null, mainTable.ObjectKeys, statisticKeys, columnIDs, columnWidths, null, showTitles);
                    }
                }
                else
                {
                    data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsObjects, (Layer)layer, null, objectKeys, statisticKeys, columnIDs, columnWidths, null, showTitles);
                }
                _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, true);
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }
        }
        /// <summary>
        ///   Changes the data source mode of the table to visibility mode.
        /// </summary>
        /// <param name="mapLayer">The new map layer of the table.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="mapLayer" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public void ChangeToVisibilityMode(IMapLayer mapLayer)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            if (mapLayer == null) throw new ArgumentNullException();

            int mainKey = GetMainKey();
            var tables = GetTables(mainKey);
            if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
            var mainTable = tables[0];

            // The data layer is taken from the map layer, and both are passed so the table can
            // follow what the map shows.
            var data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsVisibility, (Layer)((MapLayer)mapLayer).Layer, (MapLayer)mapLayer, null, StatisticKeys, _layerColumnIDs, _columnWidths, null, _showTitles);
            _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, true);
        }
        /// <summary>
        ///   Changes the data source mode of the table to visibility mode.
        /// </summary>
        /// <param name="mapLayer">The new map layer of the table.</param>
        /// <param name="columnIDs">unids of the colums to show in the table </param>
        /// <param name="columnWidths">
        ///   The widths of the table columns or <see langword="null" /> to adapt the column widths automatically.
        /// </param>
        /// <param name="statisticKeys">Statistical data that should be shown above the table</param>
        /// <param name="showTitles">The flag whether the titles should be shown or not.</param>
        /// <param name="shiftFollowingElements">The flag whether following page elements will be shifted or not.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="mapLayer" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   <paramref name="statisticKeys" /> contains an invalid value (key that does not represent a statistic column).
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public void ChangeToVisibilityMode(IMapLayer mapLayer, int[] columnIDs, float[] columnWidths, int[] statisticKeys, bool showTitles, bool shiftFollowingElements)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var transaction = _owner.StartAndGetTransaction("TA_ChangeTableSource");
            try
            {
                _owner.WriteLock(transaction);
                if (mapLayer == null) throw new ArgumentNullException();

                if (statisticKeys != null)
                {
                    for (int i = 0; i < statisticKeys.Length; i++)
                    {
                        if (!IsStatisticKey(statisticKeys[i])) throw new ArgumentOutOfRangeException();
                    }
                }

                int mainKey = GetMainKey();
                var tables = GetTables(mainKey);
                if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
                var mainTable = tables[0];

                var data = new TableChangeData(mainTable.Key, TableDataSourceMode.IsVisibility, (Layer)((MapLayer)mapLayer).Layer, (MapLayer)mapLayer, null, statisticKeys, columnIDs, columnWidths, null, showTitles);
                // Unlike the short overloads, the caller decides whether elements after the table
                // move.
                _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, shiftFollowingElements);
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }
        }
        /// <summary>
        ///   Changes the data source mode of the table to holds data mode.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public void ChangeToHoldsDataMode()
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var transaction = _owner.StartAndGetTransaction("TA_ChangeTableSource");
            try
            {
                _owner.WriteLock(transaction);
                int mainKey = GetMainKey();
                var tables = GetTables(mainKey);
                if (tables == null || tables.Length < 1 || tables[0] == null) throw new NullReferenceException();
                var mainTable = tables[0];

                // Holds-data mode drops the layer, keys, columns and widths, and keeps only the
                // title flag.
                var data = new TableChangeData(mainTable.Key, TableDataSourceMode.OnlyHoldsData, null, null, null, null, null, null, null, _showTitles);
                _page.Section.ArrangeElementsInSectionOnPages(null, -1, data, true);
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }

        }
        /// <summary>
        ///   Gets the data source layer of the table or <see langword="null" /> if the table does not hold a data source layer.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public ILayer SourceLayer
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return _layer;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets the data source map layer of the table or <see langword="null" /> if the table does not hold a data source map layer.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public IMapLayer SourceMapLayer
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return MapLayer;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            } 
        }
        /// <summary>
        ///   Gets the data source mode of the table.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public TableDataSourceMode Mode
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    return _dataSourceMode;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets an array containing the keys of the objects forming the data of the table.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public int[] ObjectKeys
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    var section = _page.Section;
                    int mainKey = GetMainKey();
                    var mainTable = (TableElement)section.FindElement(mainKey);
                    if (mainTable == null) throw new NullReferenceException();
                    switch (mainTable._dataSourceMode)
                    {
                        // Data and selection modes are reported with the single marker keys -3 and
                        // -2. These are the same values that ChangeToObjectsMode accepts to switch
                        // into those modes.
                        case TableDataSourceMode.IsData: return new int[] { -3 };
                        case TableDataSourceMode.IsSelection: return new int[] { -2 };
                        case TableDataSourceMode.IsFormula:
                        case TableDataSourceMode.IsVisibility:
                        case TableDataSourceMode.IsObjects:
                            var keyList = new List<int>();
                            var tables = GetTables(mainKey);
                            for (int t = 0; t < tables.Length; t++)
                            {
                                if (t == 0)
                                {
                                    // The first table contributes every key, with statistic keys
                                    // filtered out, because statistics are reported by
                                    // StatisticKeys; objects hidden behind the statistics count too.
                                    if (tables[t]._hiddenObjectKeys != null) keyList.AddRange(tables[t]._hiddenObjectKeys);
                                    for (int i = 0; i < tables[t]._objectKeys.Count; i++)
                                    {
                                        int val = tables[t]._objectKeys[i];
                                        if (!IsStatisticKey(val)) keyList.Add(val);
                                    }
                                }
                                else
                                {
                                    // A continuation table that repeats the title stores the title
                                    // at position 0, so that entry is skipped to avoid listing it
                                    // once per table.
                                    if (RepeatsTitle)
                                    {
                                        for (int i = 1; i < tables[t]._objectKeys.Count; i++)
                                        {
                                            int val = tables[t]._objectKeys[i];
                                            if (!IsStatisticKey(val)) keyList.Add(val);
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < tables[t]._objectKeys.Count; i++)
                                        {
                                            int val = tables[t]._objectKeys[i];
                                            if (!IsStatisticKey(val)) keyList.Add(val);
                                        }
                                    }
                                }
                            }
                            return keyList.ToArray();
                        // TOC and holds-data tables have no object keys.
                        default: throw new NotSupportedException("Err_TableNotConnectedToLayer");
                    }
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets an array containing the keys of the statistical data in the table.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public int[] StatisticKeys
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    var section = _page.Section;
                    int mainKey = GetMainKey();
                    var tables = GetTables(mainKey);
                    var keyList = new List<int>();

                    // A transposed table is read from the first table only. Otherwise statistic
                    // keys are gathered across the whole chain, and only these four key values are
                    // taken.
                    if (tables[0]._isTransposed)
                    {
                        var table = tables[0];
                        if (table._objectKeys != null)
                        {
                            for (int i = 0; i < table._objectKeys.Count; i++)
                            {
                                if (IsStatisticKey(table._objectKeys[i])) keyList.Add(table._objectKeys[i]);
                            }
                        }
                    }
                    else
                    {
                        for (int t = 0; t < tables.Length; t++)
                        {
                            var table = tables[t];
                            if (table._objectKeys != null)
                            {
                                for (int i = 0; i < table._objectKeys.Count; i++)
                                {
                                    if (table._objectKeys[i] == -10005 || table._objectKeys[i] == -10004
                                        || table._objectKeys[i] == -10003 || table._objectKeys[i] == -10002)
                                    {
                                        keyList.Add(table._objectKeys[i]);
                                    }
                                }
                            }
                        }
                    }
                    return keyList.ToArray();
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets the formula of the table or <see langword="null" /> if the table does not hold a formula or a data source layer.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public string Formula
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                var transaction = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(transaction);
                    // A missing or disposed layer gives null instead of an exception. Column
                    // references are resolved through the layer on every read.
                    if (_layer == null || _layer.Disposed || _formulaString == null) return null;
                    return _layer.ResolveFormulaColumns(_formulaString);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }
        /// <summary>
        ///   Gets the flag whether any cell is selected in the table or not.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public bool IsAnySelected()
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            var transaction = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(transaction);
                int mainKey = GetMainKey();
                var section = _page.Section;
                var tables = GetTables(mainKey);
                // Scans every table of the chain, because the selection may sit on a continuation
                // page.
                foreach (TableElement table in tables)
                {
                    var selected = table.SelectedCellKeys_Impl;
                    if (selected.Count > 0) return true;
                }
                return false;
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }
        }
        /// <summary>
        ///   Resizes the column specified by <paramref name="index" /> and its right neighbour so that their separator lies at <paramref name="layoutPosition" />.
        /// </summary>
        /// <param name="index">The index of the column.</param>
        /// <param name="layoutPosition">The x-position of the column separator in layout coordinates.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   The value of <paramref name="index" /> is invalid.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public void ChangeColumnWidth(int index, int layoutPosition)
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            var transaction = _owner.StartAndGetTransaction("TA_ChangeColumnWidth");
            try
            {
                _owner.WriteLock(transaction);
                if (index < 0 || index >= _columnWidths.Length - 1) throw new ArgumentOutOfRangeException();

                // Space left for column content after padding. Every column has padding on both
                // sides, which gives 2 * _cellPadding * (n + 1) for n columns. Example: width 500,
                // padding 5 and 4 columns leaves 500 - 50 = 450. When the padding alone is wider
                // than the table, nothing is changed.
                float width = _rect.AbsWidth - 2 * _cellPadding * (_columnWidths.Length + 1);
                if (width < 0) return;
                // Stored widths are relative weights, not layout units. Each column gets its
                // weight divided by this sum, times the available width.
                float sum = 0;
                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    sum += _columnWidths[i];
                }
                // Finds the layout x of the left edge of the column at index by summing the padded
                // widths of all columns before it. Example: weights {1,1,2}, width 400, padding 5:
                // column 1 starts at Left + 5 + (10 + 100) = Left + 115.
                int left = _rect.Left + (int)_cellPadding;
                for (int i = 0; i < index; i++)
                {
                    left += (int)(2 * _cellPadding + ((_columnWidths[i]) / sum) * width);
                }
                int leftWidth = layoutPosition - left;
                // Moves left to the right edge of the column pair (index, index + 1). The distance
                // from layoutPosition to that edge is the new width of the right column.
                left += (int)(4 * _cellPadding + ((_columnWidths[index]) / sum) * width + ((_columnWidths[index + 1]) / sum) * width);
                int rightWidth = left - layoutPosition;
                // Refuses a separator position that would leave either column no wider than its
                // padding.
                if (leftWidth <= 2 * _cellPadding || rightWidth <= 2 * _cellPadding) return;
                // Splits the pair's combined weight in proportion to the new pixel widths, so the
                // total weight and every other column stay unchanged. Example: weights 2 and 2,
                // pixel widths 60 and 140 give 0.8 and 3.2.
                int partsum = leftWidth + rightWidth;
                float mysum = _columnWidths[index] + _columnWidths[index + 1];
                _columnWidths[index] = mysum * leftWidth / partsum;
                _columnWidths[index + 1] = mysum * rightWidth / partsum;

                int mainKey = GetMainKey();
                var mainTable = (TableElement)_page.Section.FindElement(mainKey);
                EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, false);
                // The widths are stored on the main table, and a copy is passed so later edits to
                // this element's array do not alias it.
                mainTable.SetColumnWidths((float[])_columnWidths.Clone());
                EventHub.FireEvent(transaction, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }
        }
        /// <summary>
        ///   Gets the areas belonging to the selected cells.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        ///   The layout element is disposed.
        /// </exception>
        public TableArea[] GetSelectedTableAreas()
        {
            if (_disposed) throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            var transaction = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(transaction);
                int mainKey = GetMainKey();
                var section = _page.Section;
                // Each cell key packs the row into the upper 32 bits and the column into the lower
                // 32 bits. The sorted dictionary keeps keys in row-major order, so the first key
                // is always the top-left remaining cell.
                var keysDictionary = new SortedDictionary<long, bool>();

                var tables = GetTables(mainKey);
                // Running count of rows already taken by earlier tables in the chain. Continuation
                // tables add it to their row part, so all keys share one grid with unique
                // positions.
                int rowNumber = 0;
                for (int t = 0; t < tables.Length; t++)
                {
                    if (t == 0)
                    {
                        foreach (long key in tables[0].SelectedCellKeys_Impl)
                        {
                            keysDictionary.Add(key, true);
                        }
                        rowNumber = tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        foreach (long key in tables[t].SelectedCellKeys_Impl)
                        {
                            if (tables[t].RepeatsTitle)
                            {
                                if ((int)(key >> 32) > 0)
                                {
                                    // A continuation table that repeats the title has its own
                                    // title row at row 0, which is dropped above; its data rows
                                    // start at 1, so they are shifted by rowNumber - 1 rather than
                                    // rowNumber. Example: the main table has 10 rows, so the key
                                    // (row 1, column 2) here becomes row 10, column 2 in the
                                    // merged grid.
                                    long mynewKey = key + ((long)(rowNumber - 1) << 32);
                                    keysDictionary.Add(mynewKey, true);
                                }
                            }
                            else
                            {
                                // Without a repeated title, every row of this table is new and is
                                // shifted by the full row count so far. Example: after 10 rows,
                                // (row 0, column 1) becomes (row 10, column 1).
                                keysDictionary.Add(key + ((long)rowNumber << 32), true);
                            }
                        }
                        // A repeated title row is not counted again, so the offset grows only by
                        // this table's data rows.
                        if (tables[t].RepeatsTitle) rowNumber += tables[t].RowNumber_Impl - 1;
                        else rowNumber += tables[t].RowNumber_Impl;
                    }
                }

                // Selected cells are grouped greedily into rectangles. Take the top-left remaining
                // cell, extend it right while cells follow, then extend it down while the next row
                // holds every column of that span. Each cell lands in exactly one area, and an
                // empty selection gives an empty array.
                var areaList = new List<TableArea>();
                while (keysDictionary.Count > 0)
                {
                    long key = 0;
                    // Reads only the first, and so smallest, key from the sorted dictionary.
                    foreach (long val in keysDictionary.Keys)
                    {
                        key = val;
                        break;
                    }
                    // Shifting right by 32 gives the row; casting to int keeps the lower 32 bits
                    // as the column.
                    int firstRow = (int)(key >> 32);
                    int firstColumn = (int)key;
                    int lastRow = firstRow;
                    int lastColumn = firstColumn;
                    keysDictionary.Remove(key);

                    // Search row components
                    for (long k = key + 1; keysDictionary.ContainsKey(k); k++)
                    {
                        lastColumn++;
                        keysDictionary.Remove(k);
                    }

                    bool doContinue = true;
                    while (doContinue)
                    {
                        // The key of column 0 in the next row; adding a column index gives that
                        // cell's key.
                        long nextKey = ((long)(lastRow + 1) << 32);
                        // Check if there is a complete line in the next row
                        for (int c = firstColumn; c <= lastColumn; c++)
                        {
                            // A single gap in the next row stops downward growth, so an L-shaped
                            // selection is split into more than one area.
                            if (!keysDictionary.ContainsKey(nextKey + c))
                            {
                                doContinue = false;
                                break;
                            }
                        }
                        // Remove the complete line from the remaining keys
                        if (doContinue)
                        {
                            for (int c = firstColumn; c <= lastColumn; c++)
                            {
                                keysDictionary.Remove(nextKey + c);
                            }
                            lastRow++;
                        }
                    }

                    var area = new TableArea(firstColumn, lastColumn, firstRow, lastRow);
                    areaList.Add(area);
                }
                return areaList.ToArray();
            }
            catch { _owner.RollbackTransaction(); throw; }
            finally { _owner.CommitTransaction(); }
        }
    }
}
