/*
 * Draws one or more sub-charts of numeric column values from a data layer into a layout page, and
 * can tie itself to a map layer whose visible objects feed a sub-chart. Parallel per-sub-chart
 * arrays hold each sub-chart's description, data source mode, formula and object keys. Every
 * public setter follows one pattern inside an owner transaction: it saves a memento, deregisters
 * listeners, changes the arrays, refreshes object keys through UpdateDataFromLayer and then
 * registers the listeners again. Layer, column, map and map layer events only mark the chart dirty
 * and queue a redraw, and CacheValues rebuilds the values lazily when Draw or DrawPdf runs. Layer
 * reference counts follow the layout's open instances, and undo goes through the nested Memento
 * type.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Xml;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Infragistics.Documents.Reports.Graphics;
    using Point = System.Drawing.Point;
    using Color = System.Drawing.Color;
    using Infragistics.Documents.Reports.Utils;

    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Backend.Renderers;
    using SymeLor.GeoMarketing.Backend.Formulas;

    /// <summary>
    /// Index i of _partialCharts, _dataSourceMode, _formulaStrings, _objectKeys and
    /// _updateSelection always describes the same sub-chart. The constructors, the
    /// ChartDescriptions setter and ChangeModeSettings size these arrays together, and the other
    /// setters only write into the indices they already have.
    /// </summary>
    internal class ChartElement : FilledLayoutElement, IChartElement
    {
        #region private data

        /// <summary>
        /// Sub-chart descriptions (type, columns, brushes, symbols, labels), stored through
        /// DeepClone so their inner arrays are separate copies.
        /// </summary>
        private ChartDescription[] _partialCharts;
        /// <summary>
        /// Per sub-chart formula in the layer's normalized form. Formula mode uses it to filter
        /// objects, and RegisterEvents parses it to find the columns it references. Entries for
        /// other modes may be null or empty.
        /// </summary>
        private string[] _formulaStrings;
        /// <summary>
        /// Source data layer. It is null when none was read from XML or after Handle_LayerRemoved
        /// saw it leave the project; drawing then shows the missing-chart icon and data refreshes
        /// are skipped.
        /// </summary>
        private Layer _layer;
        /// <summary>
        /// Key of the map layer whose visible objects feed MapSelection sub-charts, or -1 when the
        /// chart has no map layer.
        /// </summary>
        private int _mapLayerKey;
        /// <summary>
        /// Key of the map element that holds the map layer, or -1 when there is none.
        /// CollectReferencingElements and the map event handlers match against it.
        /// </summary>
        private int _mapKey;
        /// <summary>
        /// Lazily resolved map layer for _mapKey and _mapLayerKey. Map events and RestoreState
        /// reset it to null, so the MapLayer property looks it up again.
        /// </summary>
        private MapLayer _mapLayer;
        /// <summary>
        /// How each sub-chart chooses its objects: all objects, a fixed key list, a formula filter,
        /// the user selection, or the objects visible in the map layer.
        /// </summary>
        private ChartDataSourceMode[] _dataSourceMode;
        /// <summary>
        /// Per sub-chart key list: the fixed list in Objects mode and the last selection snapshot
        /// in Selection mode. UpdateDataFromLayer also overwrites it for All, Formula and
        /// MapSelection, but CacheValues reads it only for Objects and Selection.
        /// </summary>
        private int[][] _objectKeys;

        /// <summary>
        /// Keys of the objects each sub-chart charts, as resolved by the last CacheValues run, with
        /// deleted or grouped objects left out.
        /// </summary>
        private int[][] _cachedKeys;
        /// <summary>
        /// Per sub-chart value matrix from CacheValues. The first index is the column; the second
        /// is the object when SingleObjects is set, otherwise a single slot holding the sum over
        /// all objects.
        /// </summary>
        private decimal[][,] _cachedValues;
        /// <summary>
        /// Columns resolved from each sub-chart's ColumnIDs at cache time. An entry is null when
        /// the id no longer exists, and such a column then yields zero values.
        /// </summary>
        private Column[][] _cachedColumns;
        /// <summary>
        /// Per sub-chart object labels for SingleObjects charts, taken from the name column or
        /// numbered from 1. These stay null for summed charts.
        /// </summary>
        private string[][] _cachedObjectNames;
        /// <summary>
        /// When the flag for a Selection slot is set, the next UpdateDataFromLayer copies the
        /// current user selection into that slot and clears the flag. Later refreshes then keep the
        /// old snapshot until UpdateSelection, Modes or ChangeModeSettings sets the flag again.
        /// </summary>
        internal bool[] _updateSelection;
        /// <summary>
        /// Set whenever the source data, columns, map visibility, references or restored state
        /// change. Draw and DrawPdf call CacheValues only while it is set, and CacheValues clears
        /// it when it finishes.
        /// </summary>
        private bool _chartDirty;

        /// <summary>
        /// Number of OpenOnce calls this element currently holds on _layer. UpdateReferences and
        /// UpdateRefsOnLayerChange move it up or down to match the layout's open instance count.
        /// </summary>
        private int _lastRefCount;

        #endregion private data

        #region construction
        /// <summary>
        /// Builds a chart from parallel arrays, which must be non-null and of equal length. Formula
        /// slots need a non-empty formula, MapSelection slots need a map layer, and Objects slots
        /// need a non-empty key list. A layer must come from mapLayer or layer; when both are given
        /// they must refer to the same layer key. All arrays are copied, so later changes by the
        /// caller do not reach the element.
        /// </summary>
        public ChartElement(ProjectMember owner, Page page, GroupElement group, int key,
            RECTANGLE rect, int unsortedIndex, ChartDescription[] partialCharts,
            ChartDataSourceMode[] dataSourceMode, int[][] objectKeys, string[] formula,
            IMapLayer mapLayer, ILayer layer)
            : base(owner, page, group, LayoutElementType.Chart, rect, key, unsortedIndex)
        {
            if (partialCharts == null || dataSourceMode == null || formula == null)
                throw new ArgumentNullException();
            if (partialCharts.Length != dataSourceMode.Length ||
                partialCharts.Length != formula.Length)
                throw new ArgumentException("Err_WrongArrayLength");

            // The chart box starts with an invisible outline pen, so Draw paints no visible border
            // until the pen is changed.
            _pen = PenDescription.CreateInvisible();

            // The layer checks below do not depend on i, so they run once for each sub-chart
            // inside this loop.
            for (int i = 0; i < partialCharts.Length; i++)
            {
                if (dataSourceMode[i] == ChartDataSourceMode.Formula)
                {
                    if (formula[i] == null || formula[i] == string.Empty)
                        throw new ArgumentException("Err_FormulaRequired");
                }
                if (dataSourceMode[i] == ChartDataSourceMode.MapSelection)
                {
                    if (mapLayer == null)
                        throw new ArgumentException("Err_MapLayerRequired");
                }
                // Either source is enough. When both are given, the map layer must display this
                // very layer, compared by key.
                if (mapLayer == null && layer == null)
                    throw new ArgumentException("Err_LayerRequired");
                if (mapLayer != null && layer != null)
                    if (mapLayer.Layer.Key != layer.Key)
                        throw new ArgumentException("Err_WrongLayer");

                if (dataSourceMode[i] == ChartDataSourceMode.Objects)
                {
                    if (objectKeys == null || objectKeys[i] == null || objectKeys[i].Length == 0)
                        throw new ArgumentNullException("Err_ObjectKeysRequired");
                }
            }

            // Copies are stored here so that the element never shares the caller's arrays.
            _partialCharts = DeepClone(partialCharts);
            _dataSourceMode = (ChartDataSourceMode[])dataSourceMode.Clone();
            // The explicit layer wins; otherwise the map layer's own data layer is used. The check
            // above ensures both point to the same key when both exist.
            if (layer != null)
                _layer = (Layer)layer;
            else
                _layer = (Layer)mapLayer.Layer;
            _objectKeys = new int[_partialCharts.Length][];
            _formulaStrings = new string[_partialCharts.Length];
            _updateSelection = new bool[_partialCharts.Length];
            // -1 marks "no map". A map layer, when given, replaces both keys with its own key and
            // its map's key.
            _mapLayerKey = -1;
            _mapKey = -1;
            if (mapLayer != null)
            {
                _mapLayerKey = mapLayer.Key;
                _mapKey = mapLayer.Map.Key;
            }

            // Per-mode setup. All and MapSelection keep an empty key list because their keys are
            // computed later. Objects copies the given keys. Formula validates and normalizes the
            // formula. Selection sets its flag so the first refresh copies the user selection.
            for (int i = 0; i < _partialCharts.Length; i++)
            {
                _objectKeys[i] = new int[0];
                switch (dataSourceMode[i])
                {
                    case ChartDataSourceMode.All:
                        break;
                    case ChartDataSourceMode.Objects:
                        _objectKeys[i] = (int[])objectKeys[i].Clone();
                        break;
                    case ChartDataSourceMode.Formula:
                        // TestFormula returns a parse error rather than throwing it. The error is
                        // thrown here, so an invalid numeric formula stops construction before any
                        // event registration.
                        ParseException test = _layer.TestFormula(formula[i], FormulaDataType.Numeric);
                        if (test != null)
                            throw test;
                        // The normalized form is stored; the Formulas getter turns it back into
                        // readable text through ResolveFormulaColumns.
                        _formulaStrings[i] = _layer.NormalizeFormula(formula[i]);
                        break;
                    case ChartDataSourceMode.Selection:
                        _updateSelection[i] = true;
                        break;
                }
            }

            // Forces CacheValues on the first Draw or DrawPdf. This constructor does not call
            // UpdateDataFromLayer, so Selection slots stay empty until a transaction-backed
            // refresh runs.
            _chartDirty = true;

            // Subscribes to the layer, map, map layer and column events that later set
            // _chartDirty.
            RegisterEvents();
        }

        /// <summary>
        /// Rebuilds a chart from the XML that CreateXml writes. Each "subChart" child becomes one
        /// sub-chart, with its columnRef and object children. Every missing attribute falls back to
        /// the default given in its parse call. Unlike the other constructor this one does no
        /// validation and registers no events.
        /// </summary>
        public ChartElement(XmlElement element, ProjectMember owner, Page page, GroupElement group, Dictionary<int, int> keyRewriteTable)
            : base(element, owner, page, group, LayoutElementType.Chart)
        {
            #region read parameters

            List<ChartDescription> partialCharts = new List<ChartDescription>();
            List<string> formulaStrings = new List<string>();
            List<ChartDataSourceMode> dataSourceModes = new List<ChartDataSourceMode>();
            List<int[]> objKeyLists = new List<int[]>();

            // Each subChart element adds exactly one entry to each of the four lists, so the
            // parallel arrays stay aligned by index.
            foreach (XmlElement subChartElement in element.SelectNodes("subChart"))
            {
                ChartDescription description = new ChartDescription();
                description.Type = (ChartType)XmlTools.ParseEnumAttribute(subChartElement, "type", ChartType.Bars2D);
                description.CompareType = (ChartCompareType)XmlTools.ParseEnumAttribute(subChartElement, "compareType", ChartCompareType.InColumn);
                description.SizeFixation = (SizeFixationType)XmlTools.ParseEnumAttribute(subChartElement, "fixation", SizeFixationType.Layout);
                description.MaximumChartSize = XmlTools.ParseFloatAttribute(subChartElement, "size", 0);
                description.UnitsPerCube = XmlTools.ParseFloatAttribute(subChartElement, "unitsPerCube", 1);
                description.Alignment = (ContentAlignment)XmlTools.ParseEnumAttribute(subChartElement, "alignment", ContentAlignment.MiddleCenter);
                description.FaceDirection = (ChartFaceDirection)XmlTools.ParseEnumAttribute(subChartElement, "orientation", ChartFaceDirection.Up);
                description.LabelType = (ChartLabelType)XmlTools.ParseEnumAttribute(subChartElement, "labelType", ChartLabelType.None);
                description.LabelPosition = (ChartLabelPosition)XmlTools.ParseEnumAttribute(subChartElement, "labelPosition", ChartLabelPosition.Top);
                description.XAxisLabelType = (ChartLabelType)XmlTools.ParseEnumAttribute(subChartElement, "xAxisLabelType", ChartLabelType.None);
                description.DrawBase = XmlTools.ParseBooleanAttribute(subChartElement, "drawBase", false);
                description.ExplosionFactor = XmlTools.ParseFloatAttribute(subChartElement, "explosionFactor", 0);
                description.DrawYAxis = XmlTools.ParseBooleanAttribute(subChartElement, "drawYAxis", false);
                description.LabelFont = XmlTools.ParseFontElement((XmlElement)subChartElement.SelectSingleNode("font"));
                List<int> columnIDs = new List<int>();
                List<string> info = new List<string>();
                List<BrushDescription> brushes = new List<BrushDescription>();
                List<SymbolDescription> symbols = new List<SymbolDescription>();
                // Each columnRef supplies the column id, caption, brush and symbol of one series,
                // so these four lists grow together and keep equal lengths.
                foreach (XmlElement columnRef in subChartElement.SelectNodes("columnRef"))
                {
                    columnIDs.Add(XmlTools.ParseIntAttribute(columnRef, "columnId", -1));
                    info.Add(XmlTools.GetStringAttribute(columnRef, "description", ""));
                    brushes.Add(XmlTools.ParseBrushElement((XmlElement)columnRef.SelectSingleNode("brush")));
                    symbols.Add(XmlTools.ParseSymbolElement((XmlElement)columnRef.SelectSingleNode("symbol")));
                }
                description.ColumnIDs = columnIDs.ToArray();
                description.ColumnCaptions = info.ToArray();
                description.Brushes = brushes.ToArray();
                description.Symbols = symbols.ToArray();
                description.SingleObjects = XmlTools.ParseBooleanAttribute(subChartElement, "singleObjects", false);
                description.ObjectNameColumnID = XmlTools.ParseIntAttribute(subChartElement, "objectNameColumnId", -1);
                partialCharts.Add(description);
                dataSourceModes.Add((ChartDataSourceMode)XmlTools.ParseEnumAttribute(subChartElement, "dataSourceMode", ChartDataSourceMode.All));
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                // non-formula slots get "" rather than null.
                formulaStrings.Add(subChartElement.GetAttribute("formula"));
                List<int> objKeyList = new List<int>();
                // Object keys are kept for every mode, not only Objects. A missing key attribute
                // gives -1.
                foreach (XmlElement objElement in subChartElement.SelectNodes("object"))
                    objKeyList.Add(XmlTools.ParseIntAttribute(objElement, "key", -1));
                objKeyLists.Add(objKeyList.ToArray());
            }

            _partialCharts = partialCharts.ToArray();
            _objectKeys = objKeyLists.ToArray();
            _dataSourceMode = dataSourceModes.ToArray();
            _formulaStrings = formulaStrings.ToArray();
            // All flags start false, so a Selection slot shows the saved keys until
            // UpdateSelection or a mode change asks for a fresh selection.
            _updateSelection = new bool[_partialCharts.Length];

            // When an import changed layer keys, the rewrite table maps the old numeric key to the
            // new one, and a new resource key is built from it. For example, with the table {12 →
            // 40}, a saved layer with numeric key 12 resolves to layer 40. Without the attribute,
            // _layer stays null.
            string layerKey = element.GetAttribute("layerKey");
            if (!string.IsNullOrEmpty(layerKey))
            {
                int layerKeyInt = Tools.GetIntKey(layerKey);
                if (keyRewriteTable != null && keyRewriteTable.ContainsKey(layerKeyInt))
                    layerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, keyRewriteTable[layerKeyInt]);
                _layer = (Layer)_owner.Project.Layers[layerKey];
            }
            // Both keys default to -1, meaning no map link.
            _mapKey = XmlTools.ParseIntAttribute(element, "map", -1);
            _mapLayerKey = XmlTools.ParseIntAttribute(element, "mapLayer", -1);

            #endregion read parameters

            _chartDirty = true;
        }

        #endregion construction

        /// <summary>The minimal version number for an .xml or .usr file that is capable
        /// of storing the information of this element.</summary>
        public override ushort GetMinimumVersion(bool branchIntoLayers, bool branchIntoMapLayers, bool forExport)
        {
            // Returns the same constant whatever the branch and export flags are.
            return 0x0d00;
        }

        /// <summary>
        /// Asks every Selection-mode sub-chart to take the current user selection again. It sets
        /// each Selection flag and refreshes the data. When no slot is in Selection mode, it
        /// returns inside the try, and the finally still commits the transaction.
        /// </summary>
        public void UpdateSelection()
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _owner.StartAndGetTransaction("TA_UpdateSelectionChart");
            // The inner catch rolls back and rethrows; the outer finally commits in every case,
            // also after a rollback, so the transaction started above is always closed. The other
            // members use the same pattern.
            try
            {
                try
                {
                    _owner.WriteLock(ta);
                    bool foundUserSelection = false;
                    for (int i = 0; i < _partialCharts.Length; i++)
                    {
                        if (_dataSourceMode[i] == ChartDataSourceMode.Selection)
                        {
                            _updateSelection[i] = true;
                            foundUserSelection = true;
                        }
                    }
                    if (!foundUserSelection)
                        return;
                    UpdateDataFromLayer(ta);
                }
                catch { _owner.RollbackTransaction(); throw; }
            }
            finally { _owner.CommitTransaction(); }
        }

        #region IChartElement Members

        /// <summary>
        /// Sub-chart descriptions. The getter returns a deep copy. The setter replaces the
        /// descriptions and resizes the other per-sub-chart arrays to the new count.
        /// </summary>
        public ChartDescription[] ChartDescriptions
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                // Getters start an unnamed transaction only to hold the read lock while they copy
                // the data.
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    if (_partialCharts == null)
                        return null;
                    // A deep copy, so changes the caller makes to the returned descriptions or
                    // their arrays do not reach the element.
                    return DeepClone(_partialCharts);
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                // Each write path runs in this order: write lock, memento, ContentChanged
                // pre-event, deregistering, the change itself, a data refresh, registering again,
                // and the ContentChanged post-event. Listeners are removed first because
                // RegisterEvents subscribes to each column named in the new descriptions.
                Transaction ta = _owner.StartAndGetTransaction("TA_FormatChart");
                try
                {
                    try
                    {
                        _owner.WriteLock(ta);
                        // The memento is saved before any field changes, so undo returns to the
                        // state from before this call.
                        ta.SaveObjectMemento(this);
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, false);
                        DeregisterEvents();

                        // DeepClone turns a null value into an empty array, so null is rejected by
                        // the length check below with ArgumentOutOfRangeException.
                        _partialCharts = DeepClone(value);

                        #region update lengths of other arrays

                        if (_partialCharts == null || _partialCharts.Length == 0)
                            throw new ArgumentOutOfRangeException();
                        // Grows or truncates the formula array to the new sub-chart count; new
                        // slots are null. For example, going from 2 to 4 sub-charts keeps formulas
                        // 0 and 1 and adds two null entries.
                        if (_partialCharts.Length > _formulaStrings.Length)
                        {
                            string[] newStrings = new string[_partialCharts.Length];
                            Array.Copy(_formulaStrings, newStrings, _formulaStrings.Length);
                            _formulaStrings = newStrings;
                        }
                        else if (_partialCharts.Length < _formulaStrings.Length)
                        {
                            string[] newStrings = new string[_partialCharts.Length];
                            Array.Copy(_formulaStrings, newStrings, _partialCharts.Length);
                            _formulaStrings = newStrings;
                        }
                        // Added slots get mode All. The loop fills the tail first, and Array.Copy
                        // then overwrites only the old range.
                        if (_partialCharts.Length > _dataSourceMode.Length)
                        {
                            ChartDataSourceMode[] newModes = new ChartDataSourceMode[_partialCharts.Length];
                            for (int i = _dataSourceMode.Length; i < _partialCharts.Length; i++)
                                newModes[i] = ChartDataSourceMode.All;
                            Array.Copy(_dataSourceMode, newModes, _dataSourceMode.Length);
                            _dataSourceMode = newModes;
                        }
                        else if (_partialCharts.Length < _dataSourceMode.Length)
                        {
                            ChartDataSourceMode[] newModes = new ChartDataSourceMode[_partialCharts.Length];
                            Array.Copy(_dataSourceMode, newModes, _partialCharts.Length);
                            _dataSourceMode = newModes;
                        }
                        // Added slots get empty key lists, so CacheValues and CreateXml never see
                        // a null inner array there.
                        if (_partialCharts.Length > _objectKeys.Length)
                        {
                            int[][] newKeys = new int[_partialCharts.Length][];
                            for (int i = _objectKeys.Length; i < _partialCharts.Length; i++)
                                newKeys[i] = new int[0];
                            Array.Copy(_objectKeys, newKeys, _objectKeys.Length);
                            _objectKeys = newKeys;
                        }
                        else if (_partialCharts.Length < _objectKeys.Length)
                        {
                            int[][] newKeys = new int[_partialCharts.Length][];
                            Array.Copy(_objectKeys, newKeys, _partialCharts.Length);
                            _objectKeys = newKeys;
                        }
                        // Array.Resize pads with false, so added sub-charts never start with a
                        // pending selection refresh.
                        Array.Resize(ref _updateSelection, _partialCharts.Length);

                        #endregion update lengths of other arrays

                        #region update brushes and symbols if necessary
                        // Each sub-chart needs one brush and one symbol per column. With 3
                        // ColumnIDs and 1 brush, the existing brush is kept and 2 default brushes
                        // are added. With 1 ColumnID and 3 brushes, only the first brush is kept.
                        // Symbols follow the same rule.
                        for (int i = 0; i < _partialCharts.Length; i++)
                        {
                            if (_partialCharts[i].Brushes.Length != _partialCharts[i].ColumnIDs.Length)
                            {
                                BrushDescription[] newBrushes = new BrushDescription[_partialCharts[i].ColumnIDs.Length];
                                Array.Copy(_partialCharts[i].Brushes, newBrushes, Math.Min(_partialCharts[i].Brushes.Length, newBrushes.Length));
                                for (int j = _partialCharts[i].Brushes.Length; j < newBrushes.Length; j++)
                                    newBrushes[j] = BrushDescription.CreateDefault();
                                _partialCharts[i].Brushes = newBrushes;
                            }
                            if (_partialCharts[i].Symbols.Length != _partialCharts[i].ColumnIDs.Length)
                            {
                                SymbolDescription[] newSymbols = new SymbolDescription[_partialCharts[i].ColumnIDs.Length];
                                Array.Copy(_partialCharts[i].Symbols, newSymbols, Math.Min(_partialCharts[i].Symbols.Length, newSymbols.Length));
                                for (int j = _partialCharts[i].Symbols.Length; j < newSymbols.Length; j++)
                                    newSymbols[j] = SymbolDescription.CreateDefault();
                                _partialCharts[i].Symbols = newSymbols;
                            }
                        }
                        #endregion update brushes and symbols if necessary

                        // The data is refreshed only after every array has the new length, because
                        // UpdateDataFromLayer indexes all of them by sub-chart.
                        UpdateDataFromLayer(ta);
                        RegisterEvents();
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, true);
                    }
                    catch { _owner.RollbackTransaction(); throw; }
                }
                finally { _owner.CommitTransaction(); }
            }
        }

        /// <summary>
        /// Per sub-chart formulas. The getter returns readable text. The setter validates and
        /// normalizes each given entry against the current layer.
        /// </summary>
        public string[] Formulas
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    // Returns null while no live layer exists, because the stored normalized text
                    // cannot be resolved without one.
                    if (_layer == null || _layer.Disposed || _formulaStrings == null)
                        return null;
                    string[] formulaStrings = (string[])_formulaStrings.Clone();
                    for (int i = 0; i < formulaStrings.Length; i++)
                        if (!string.IsNullOrEmpty(formulaStrings[i]))
                            formulaStrings[i] = _layer.ResolveFormulaColumns(formulaStrings[i]);
                    return formulaStrings;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                // A live layer is required, since every new formula is tested and normalized
                // against it.
                if (_layer == null || _layer.Disposed)
                    throw new ObjectDisposedException("Err_LayerDisposed");

                Transaction ta = _owner.StartAndGetTransaction("TA_FormatChart");
                try
                {
                    try
                    {
                        _owner.WriteLock(ta);
                        ta.SaveObjectMemento(this);
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, false);
                        DeregisterEvents();

                        string[] newFormulae = value;
                        // Null and empty arrays are rejected with ArgumentOutOfRangeException
                        // before anything changes.
                        if (newFormulae == null || newFormulae.Length == 0)
                            throw new ArgumentOutOfRangeException();

                        // Only indices present in both arrays are touched. A null entry keeps the
                        // old formula, and extra entries in value are ignored. For example, with 3
                        // stored formulas and value ["a", null], slot 0 becomes "a" while slots 1
                        // and 2 keep their formulas.
                        for (int i = 0; i < Math.Min(_formulaStrings.Length, newFormulae.Length); i++)
                        {
                            if (newFormulae[i] != null)
                            {
                                // A formula that fails the numeric test throws, and the outer
                                // catch rolls the whole transaction back, including formulas
                                // already replaced in this loop.
                                ParseException test = _layer.TestFormula(newFormulae[i], FormulaDataType.Numeric);
                                if (test != null)
                                    throw test;
                                _formulaStrings[i] = _layer.NormalizeFormula(newFormulae[i]);
                            }
                        }
                        // The refresh applies the new formulas to the Formula-mode key lists right
                        // away.
                        UpdateDataFromLayer(ta);

                        RegisterEvents();
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, true);
                    }
                    catch { _owner.RollbackTransaction(); throw; }
                }
                finally { _owner.CommitTransaction(); }
            }
        }

        /// <summary>
        /// Per sub-chart object keys. The setter requires a non-empty array with no null entries
        /// and copies each list into the matching stored slot.
        /// </summary>
        public int[][] ObjectKeys
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    if (_objectKeys == null)
                        return null;
                    return (int[][])_objectKeys.Clone();
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction("TA_FormatChart");
                try
                {
                    try
                    {
                        _owner.WriteLock(ta);
                        ta.SaveObjectMemento(this);
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, false);
                        DeregisterEvents();

                        int[][] newKeys = value;
                        if (newKeys == null || newKeys.Length == 0)
                            throw new ArgumentOutOfRangeException("Err_InvalidObjectKeysArray");
                        // Every inner array must be non-null, including entries past the stored
                        // sub-chart count that the copy below ignores.
                        for (int i = 0; i < newKeys.Length; i++)
                            if (newKeys[i] == null)
                                throw new ArgumentOutOfRangeException("Err_InvalidObjectKeysArray");

                        // Only overlapping indices are copied. The new keys take effect for
                        // Objects slots and act as the snapshot for Selection slots whose flag is
                        // clear. UpdateDataFromLayer replaces the keys for All, Formula and
                        // MapSelection right afterwards.
                        for (int i = 0; i < Math.Min(_objectKeys.Length, newKeys.Length); i++)
                            _objectKeys[i] = (int[])newKeys[i].Clone();

                        UpdateDataFromLayer(ta);
                        RegisterEvents();
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, true);
                    }
                    catch { _owner.RollbackTransaction(); throw; }
                }
                finally { _owner.CommitTransaction(); }
            }
        }

        /// <summary>
        /// Per sub-chart data source modes. The setter overwrites the overlapping indices and flags
        /// Selection slots so that they take a fresh selection.
        /// </summary>
        public ChartDataSourceMode[] Modes
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    if (_dataSourceMode == null)
                        return null;
                    return (ChartDataSourceMode[])_dataSourceMode.Clone();
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction("TA_FormatChart");
                try
                {
                    try
                    {
                        _owner.WriteLock(ta);
                        ta.SaveObjectMemento(this);
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, false);
                        DeregisterEvents();
                        ChartDataSourceMode[] newModes = value;
                        if (newModes == null || newModes.Length == 0)
                            throw new ArgumentOutOfRangeException();

                        // Extra entries in either array are ignored. For example, a value of
                        // length 3 against 2 stored slots only sets slots 0 and 1.
                        Array.Copy(newModes, _dataSourceMode, Math.Min(newModes.Length, _dataSourceMode.Length));
                        // Any slot now in Selection mode gets its flag set, so the refresh below
                        // copies the current user selection for it.
                        for (int i = 0; i < Math.Min(newModes.Length, _dataSourceMode.Length); i++)
                            if (_dataSourceMode[i] == ChartDataSourceMode.Selection)
                                _updateSelection[i] = true;
                        UpdateDataFromLayer(ta);

                        RegisterEvents();
                        EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, true);
                    }
                    catch { _owner.RollbackTransaction(); throw; }
                }
                finally { _owner.CommitTransaction(); }
            }
        }

        /// <summary>
        /// Replaces the source layer or map layer together with all per-sub-chart arrays in one
        /// undoable step. Every argument is checked before the write lock and the memento, so a bad
        /// call throws before any field changes; the catch then rolls back the still-empty
        /// transaction. The ContentDataChanged events carry the old and new source keys.
        /// </summary>
        public void ChangeModeSettings(IMapLayer mapLayer, ILayer layer,
            ChartDescription[] chartDescriptions,
            ChartDataSourceMode[] sourceModes,
            int[][] objectKeys,
            string[] formulas)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _owner.StartAndGetTransaction("TA_FormatChart");
            try
            {
                try
                {
                    // The rules match the first constructor: equal-length arrays, a formula for
                    // each Formula slot, a map layer for MapSelection, non-empty keys for Objects,
                    // and a layer that agrees with the map layer.
                    if (chartDescriptions == null || chartDescriptions.Length == 0)
                        throw new ArgumentOutOfRangeException();
                    if (sourceModes == null || formulas == null)
                        throw new ArgumentNullException();
                    if (chartDescriptions.Length != sourceModes.Length ||
                        sourceModes.Length != formulas.Length)
                        throw new ArgumentException("Err_WrongArrayLength");

                    for (int i = 0; i < chartDescriptions.Length; i++)
                    {
                        if (sourceModes[i] == ChartDataSourceMode.Formula)
                        {
                            if (formulas[i] == null || formulas[i] == string.Empty)
                                throw new ArgumentException("Err_FormulaRequired");
                        }
                        if (sourceModes[i] == ChartDataSourceMode.MapSelection)
                        {
                            if (mapLayer == null)
                                throw new ArgumentException("Err_MapLayerRequired");
                        }
                        if (mapLayer == null && layer == null)
                            throw new ArgumentException("Err_LayerRequired");
                        if (mapLayer != null && layer != null)
                            if (mapLayer.Layer.Key != layer.Key)
                                throw new ArgumentException("Err_WrongLayer");

                        if (sourceModes[i] == ChartDataSourceMode.Objects)
                        {
                            if (objectKeys == null || objectKeys[i] == null || objectKeys[i].Length == 0)
                                throw new ArgumentNullException("Err_ObjectKeysRequired");
                        }
                    }

                    // The two arrays were already checked for non-null values and equal length
                    // above, so this check passes for any call that reaches it.
                    ChartDataSourceMode[] newModes = sourceModes;
                    if (newModes == null || newModes.Length != chartDescriptions.Length)
                        throw new ArgumentOutOfRangeException();
                    // Without an Objects slot the keys may be null; every slot then gets an empty list.
                    int[][] newKeys = objectKeys;
                    if (newKeys == null)
                    {
                        newKeys = new int[chartDescriptions.Length][];
                        for (int i = 0; i < newKeys.Length; i++)
                            newKeys[i] = new int[0];
                    }
                    // After any empty defaults are filled in, the key array must still have one
                    // entry per sub-chart, with no null inner list.
                    if (newKeys.Length != chartDescriptions.Length)
                        throw new ArgumentOutOfRangeException("Err_InvalidObjectKeysArray");
                    for (int i = 0; i < newKeys.Length; i++)
                        if (newKeys[i] == null)
                            throw new ArgumentOutOfRangeException("Err_InvalidObjectKeysArray");
                    #region check map layer/layer parameter
                    if (mapLayer == null && layer == null)
                        throw new ArgumentNullException("Err_LayerRequired");
                    #endregion check map layer/layer parameter
                    // Locking and saving the memento come only after validation, so a rejected
                    // call leaves neither a lock change nor an undo entry.
                    _owner.WriteLock(ta);
                    ta.SaveObjectMemento(this);

                    #region fire events and deregister event listeners
                    // The old source (layer key and map keys) travels with the ContentDataChanged
                    // pre-event; a matching ElementSource with the new keys is sent after the
                    // change.
                    ElementSource oldSource = new ElementSource();
                    oldSource.LayerKey = _layer == null ? null : _layer.Key;
                    oldSource.MapLayerKey = this._mapLayerKey;
                    oldSource.MapKey = this._mapKey;
                    EventHub.FireEvent(ta, this, EventHub.EventType.ContentDataChanged, false, oldSource);
                    EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, false);
                    DeregisterEvents();
                    #endregion fire events and deregister event listeners

                    #region update layer/map layer/reference count
                    // Reference counts move before _layer is replaced, because
                    // UpdateRefsOnLayerChange closes the layer currently held in _layer and opens
                    // the new one. Without a map layer, both map keys fall back to -1 and the
                    // cached map layer is dropped.
                    if (mapLayer != null)
                    {
                        UpdateRefsOnLayerChange((Layer)mapLayer.Layer);
                        this._mapKey = ((MapLayer)mapLayer).Map.Key;
                        this._mapLayerKey = ((MapLayer)mapLayer).Key;
                        this._mapLayer = (MapLayer)mapLayer;
                        this._layer = (Layer)mapLayer.Layer;
                    }
                    else
                    {
                        UpdateRefsOnLayerChange((Layer)layer);
                        this._layer = (Layer)layer;
                        this._mapKey = -1;
                        this._mapLayerKey = -1;
                        this._mapLayer = null;
                    }
                    #endregion update layer/map layer/reference count

                    #region update arrays
                    // The formulas were already checked to be non-null and of the same length as
                    // the descriptions.
                    if (formulas == null || formulas.Length != chartDescriptions.Length)
                        throw new ArgumentOutOfRangeException();

                    #region update lengths of other arrays

                    // The descriptions are copied, and the loop below pads or trims brushes and
                    // symbols to the column count, using the same rule as the ChartDescriptions
                    // setter.
                    this._partialCharts = DeepClone(chartDescriptions);

                    #region update brushes and symbols if necessary
                    for (int i = 0; i < _partialCharts.Length; i++)
                    {
                        if (_partialCharts[i].Brushes.Length != _partialCharts[i].ColumnIDs.Length)
                        {
                            BrushDescription[] newBrushes = new BrushDescription[_partialCharts[i].ColumnIDs.Length];
                            Array.Copy(_partialCharts[i].Brushes, newBrushes, Math.Min(_partialCharts[i].Brushes.Length, newBrushes.Length));
                            for (int j = _partialCharts[i].Brushes.Length; j < newBrushes.Length; j++)
                                newBrushes[j] = BrushDescription.CreateDefault();
                            _partialCharts[i].Brushes = newBrushes;
                        }
                        if (_partialCharts[i].Symbols.Length != _partialCharts[i].ColumnIDs.Length)
                        {
                            SymbolDescription[] newSymbols = new SymbolDescription[_partialCharts[i].ColumnIDs.Length];
                            Array.Copy(_partialCharts[i].Symbols, newSymbols, Math.Min(_partialCharts[i].Symbols.Length, newSymbols.Length));
                            for (int j = _partialCharts[i].Symbols.Length; j < newSymbols.Length; j++)
                                newSymbols[j] = SymbolDescription.CreateDefault();
                            _partialCharts[i].Symbols = newSymbols;
                        }
                    }
                    #endregion update brushes and symbols if necessary

                    // The selection flags are rebuilt from the new modes: true exactly for
                    // Selection slots, so UpdateDataFromLayer below copies the user selection for
                    // each of them.
                    this._dataSourceMode = (ChartDataSourceMode[])newModes.Clone();
                    this._updateSelection = new bool[newModes.Length];
                    for (int i = 0; i < this._dataSourceMode.Length; i++)
                    {
                        if (this._dataSourceMode[i] == ChartDataSourceMode.Selection)
                            this._updateSelection[i] = true;
                        else
                            this._updateSelection[i] = false;
                    }

                    this._objectKeys = new int[newKeys.Length][];
                    for (int i = 0; i < newKeys.Length; i++)
                        this._objectKeys[i] = (int[])newKeys[i].Clone();

                    // Blank or whitespace-only formulas are stored as "". Others are tested and
                    // normalized against the new _layer, which was already switched above.
                    this._formulaStrings = new string[formulas.Length];
                    for (int i = 0; i < formulas.Length; i++)
                    {
                        if (formulas[i] != null && formulas[i].Trim() != "")
                        {
                            ParseException test = this._layer.TestFormula(formulas[i], FormulaDataType.Numeric);
                            if (test != null)
                                throw test;
                            this._formulaStrings[i] = this._layer.NormalizeFormula(formulas[i]);
                        }
                        else
                            this._formulaStrings[i] = "";
                    }
                    #endregion update lengths of other arrays
                    #endregion update arrays

                    // Key lists for All, Formula, Selection and MapSelection are rebuilt against
                    // the new source before listeners are registered again.
                    UpdateDataFromLayer(ta);

                    #region register events and fire new events
                    RegisterEvents();
                    ElementSource newSource = new ElementSource();
                    newSource.LayerKey = _layer == null ? null : _layer.Key;
                    newSource.MapLayerKey = this._mapLayerKey;
                    newSource.MapKey = this._mapKey;
                    EventHub.FireEvent(ta, this, EventHub.EventType.ContentDataChanged, true, newSource);
                    EventHub.FireEvent(ta, this, EventHub.EventType.ContentChanged, true);
                    #endregion register events and fire new events
                }
                catch { _owner.RollbackTransaction(); throw; }
            }
            finally { _owner.CommitTransaction(); }
        }

        /// <summary>
        /// Returns the source layer, or null when it was removed or disposed.
        /// </summary>
        public ILayer SourceLayer
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    if (_layer == null || _layer.Disposed)
                        return null;
                    return _layer;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }

        /// <summary>
        /// Returns the map layer, resolving it through the layout on first use. It is null when the
        /// chart has no map link or the map layer can no longer be found.
        /// </summary>
        public IMapLayer SourceMapLayer
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    return this.MapLayer;
                }
                catch { _owner.RollbackTransaction(); throw; }
                finally { _owner.CommitTransaction(); }
            }
        }

        #endregion IChartElement Members

        #region IUndoableObject Members

        /// <summary>
        /// Reports how restoring this memento would shift reference counts on base layers. When the
        /// memento's layer differs from the current one, the memento's base layer gains the
        /// layout's open instances and the current base layer loses them. For example, with memento
        /// layer A, current layer B and 2 open instances, the result is A +2 and B -2.
        /// </summary>
        public override void GetUndoReferenceCountChanges(IMemento memento,
            Dictionary<string, int> changes)
        {
            Memento m = (Memento)memento;
            string layerKey = null;
            if (_layer != null)
                layerKey = _layer.Key;

            if (m.LayerKey != layerKey)
            {
                if (m.LayerKey != null)
                {
                    // The old layer may no longer exist in the project; in that case no references
                    // are added for it.
                    Layer oldLayer = _owner.Project[m.LayerKey] as Layer;
                    if (oldLayer != null)
                        Transaction.AddReferences(changes,
                            oldLayer.BaseLayer.Key,
                            _owner.OpenInstances);
                }
                if (layerKey != null)
                {
                    Transaction.AddReferences(changes,
                        _layer.BaseLayer.Key,
                        -_owner.OpenInstances);
                }
            }
        }

        /// <summary>
        /// Adds count references to the base layer of the current layer; when there is no layer,
        /// nothing is added.
        /// </summary>
        public override void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count)
        {
            if (_layer != null)
                Transaction.AddReferences(changes, _layer.BaseLayer.Key, count);
        }

        #endregion

        #region events

        #region global events

        /// <summary>
        /// Reacts only to events that this element fires itself, while the owner is open and the
        /// element is not deleted. ContentDataChanged only queues a redraw of the element's
        /// rectangle and is not passed on; every other event type goes to the base handler.
        /// </summary>
        protected override void HandleMyEvents(Transaction ta,
            object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (sender as ChartElement != this)
                return;
            if (!_owner.IsOpen)
                return;
            if (Deleted)
                return;
            if (type == EventHub.EventType.ContentDataChanged)
            {
                _page.AddRedrawRectangle(FormattedRectangle, true);
                return;
            }
            base.HandleMyEvents(ta, sender, type, postEvent, args);
        }

        #endregion global events
        #region layer events
        /// <summary>
        /// Watches the project's MembersChanged pre-event, whose arguments are the keys of removed
        /// members. When the chart's layer key is among them, it drops the layer and marks the
        /// chart dirty. Draw then shows the missing-chart icon instead of stale data.
        /// </summary>
        private void Handle_LayerRemoved(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!_owner.IsOpen)
                return;
            if (postEvent)
                return;
            if (_layer == null || _layer.Disposed)
                return;
            // Only the project that owns the current layer counts; events from other projects are
            // ignored.
            if (sender != _layer.Project)
                return;
            if (type == EventHub.EventType.MembersChanged)
            {
                foreach (object obj in args)
                {
                    if (_layer.Key.Equals((string)obj))
                    {
                        _layer = null;
                        _chartDirty = true;
                        if (Deleted)
                            return;
                        _page.AddRedrawRectangle(FormattedRectangle, true);
                    }
                }
            }
        }

        /// <summary>
        /// Handles events fired by the chart's own layer. Object and sort changes mark the chart
        /// dirty after they happen. Column removal is handled before it happens, so the deleted
        /// column ids can still be taken out of the descriptions.
        /// </summary>
        private void Handle_LayerChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!_owner.IsOpen)
                return;
            if (_layer == null || _layer.Disposed)
                return;
            if (sender as Layer != _layer)
                return;
            switch (type)
            {
                // These changes can add or remove objects or change values, so on the post-event
                // the cached values are marked stale and a redraw is queued.
                case EventHub.EventType.ObjectsChanged:
                case EventHub.EventType.SortOrderChanged:
                case EventHub.EventType.MemberObjectsChanged:
                    if (!postEvent)
                        return;
                    _chartDirty = true;
                    if (Deleted)
                        return;
                    _page.AddRedrawRectangle(FormattedRectangle, true);
                    break;
                // ColumnsChanged is handled on the pre-event, and its arguments are taken as the
                // ids of the columns being removed. For example, ColumnIDs [5, 7, 9] with args [7]
                // become [5, 9]. The memento is saved only for sub-charts that actually lose a
                // column.
                case EventHub.EventType.ColumnsChanged:
                    if (postEvent)
                        return;
                    for (int i = 0; i < _partialCharts.Length; i++)
                    {
                        List<int> newColumnIDs = new List<int>();
                        for (int j = 0; j < _partialCharts[i].ColumnIDs.Length; j++)
                            newColumnIDs.Add(_partialCharts[i].ColumnIDs[j]);
                        for (int j = 0; j < args.Length; j++)
                            if (newColumnIDs.Contains((int)args[j]))
                                newColumnIDs.Remove((int)args[j]);
                        if (newColumnIDs.Count < _partialCharts[i].ColumnIDs.Length)
                        {
                            ta.SaveObjectMemento(this);
                            _partialCharts[i].ColumnIDs = newColumnIDs.ToArray();
                        }
                    }
                    _chartDirty = true;
                    if (Deleted)
                        return;
                    _page.AddRedrawRectangle(FormattedRectangle, true);
                    break;
                // Column order and segmentation do not affect the charted values, so they are
                // ignored.
                case EventHub.EventType.ColumnOrderChanged:
                case EventHub.EventType.SegmentationChanged:
                    break;
            }
        }
        #endregion layer events

        /// <summary>
        /// Handles post-events from a column of the current layer, and only when some sub-chart
        /// lists that column id in its ColumnIDs.
        /// </summary>
        private void Handle_ColumnChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!postEvent)
                return;
            if (!Owner.IsOpen)
                return;
            Column col = (Column)sender;
            if (_layer == null || _layer.Disposed)
                return;
            if (col.Layer != _layer)
                return;
            bool hasColumn = false;
            for (int i = 0; i < _partialCharts.Length; i++)
            {
                for (int j = 0; j < _partialCharts[i].ColumnIDs.Length; j++)
                {
                    if (_partialCharts[i].ColumnIDs[j] == col.ColumnID)
                    {
                        hasColumn = true;
                        break;
                    }
                }
                if (hasColumn)
                    break;
            }
            if (!hasColumn)
                return;
            // Name, type, data, formula and link changes can change values or captions, so the
            // chart is marked dirty. Decimals, prefix and suffix changes only affect formatting,
            // so they just queue a redraw and keep the cache. Nullable and indexed changes are
            // ignored.
            switch (type)
            {
                case EventHub.EventType.NameChanged:
                case EventHub.EventType.LengthChanged:
                case EventHub.EventType.TypeChanged:
                case EventHub.EventType.DataChanged:
                case EventHub.EventType.FormulaChanged:
                case EventHub.EventType.ColumnLinkChanged:
                    _chartDirty = true;
                    if (Deleted)
                        return;
                    _page.AddRedrawRectangle(FormattedRectangle, true);
                    break;
                case EventHub.EventType.DecimalsChanged:
                case EventHub.EventType.PrefixChanged:
                case EventHub.EventType.SuffixChanged:
                    if (Deleted)
                        return;
                    _page.AddRedrawRectangle(FormattedRectangle, true);
                    break;
                case EventHub.EventType.NullableChanged:
                case EventHub.EventType.IndexedChanged:
                    break;
            }
        }

        /// <summary>
        /// Handles post-events from the chart's map layer, identified by both the map key and the
        /// map layer key. When the chart's layer is live, the map layer must also display that
        /// layer. Visibility changes alter which objects a MapSelection sub-chart includes, so they
        /// mark the chart dirty.
        /// </summary>
        private void Handle_MapLayerChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!postEvent)
                return;
            if (!Owner.IsOpen)
                return;
            MapLayer ml = (MapLayer)sender;
            if (_layer != null && !_layer.Disposed && ml.Layer != _layer)
                return;
            if (ml.Map.Key != _mapKey || ml.Key != _mapLayerKey)
                return;
            switch (type)
            {
                case EventHub.EventType.VisibilityChanged:
                case EventHub.EventType.ObjectVisibilityChanged:
                case EventHub.EventType.VisibilityBoundsChanged:
                    _chartDirty = true;
                    if (Deleted)
                        return;
                    _page.AddRedrawRectangle(FormattedRectangle, true);
                    break;
            }
        }

        /// <summary>
        /// Handles MapLayersChanged on the chart's map, whose arguments are map layer keys. A match
        /// drops the cached map layer so it is looked up again, marks the chart dirty and returns
        /// after the first match. A null sender passes the map key filter.
        /// </summary>
        private void Handle_MapChanged(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!postEvent)
                return;
            if (!Owner.IsOpen)
                return;
            Map map = (Map)sender;
            if (map != null && map.Key != _mapKey)
                return;
            if (type == EventHub.EventType.MapLayersChanged)
            {
                foreach (object mapLayerKey in args)
                {
                    int key = (int)mapLayerKey;
                    if (_mapLayerKey != -1 && _mapLayerKey == key)
                    {
                        _mapLayer = null;
                        _chartDirty = true;
                        if (Deleted)
                            return;
                        _page.AddRedrawRectangle(FormattedRectangle, true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// RegisterEvents subscribes this handler by event type rather than by sender, so it checks
        /// every ChildrenChanged event against _mapKey through its integer arguments, skipping
        /// nulls. A match drops the cached map layer and marks the chart dirty.
        /// </summary>
        private void Handle_MapRemoved(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (_disposed)
                return;
            if (!postEvent)
                return;
            if (!Owner.IsOpen)
                return;
            if (type == EventHub.EventType.ChildrenChanged)
            {
                foreach (object arg in args)
                {
                    if (arg != null)
                    {
                        int key = (int)arg;
                        if (_mapKey != -1 && _mapKey == key)
                        {
                            _mapLayer = null;
                            _chartDirty = true;
                            if (Deleted)
                                return;
                            _page.AddRedrawRectangle(FormattedRectangle, true);
                            return;
                        }
                    }
                }
            }
        }

        #endregion events

        /// <summary>
        /// Listeners are removed first so that no handler runs while the references go away;
        /// UpdateReferences(0) then releases every OpenOnce call this element holds on its layer.
        /// </summary>
        internal protected override void Dispose()
        {
            if (_disposed)
                return;
            DeregisterEvents();
            UpdateReferences(0);
            base.Dispose();
        }

        #region export/save

        /// <summary>
        /// Writes the element in the form the XML constructor reads back: one subChart child per
        /// sub-chart with its columnRef and object children, followed by the layer key and the map
        /// keys on the element itself.
        /// </summary>
        internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
        {
            XmlElement result = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);

            for (int partialChartIdx = 0; partialChartIdx < _partialCharts.Length; partialChartIdx++)
            {
                ChartDescription description = _partialCharts[partialChartIdx];

                XmlElement chartElement = xmlDoc.CreateElement("subChart");
                result.AppendChild(chartElement);
                // Enum values are written as their names here, while dataSourceMode further down
                // is written as an integer.
                chartElement.SetAttribute("type", ((ChartType)description.Type).ToString());
                chartElement.SetAttribute("compareType", ((ChartCompareType)description.CompareType).ToString());
                chartElement.SetAttribute("fixation", ((SizeFixationType)description.SizeFixation).ToString());
                chartElement.SetAttribute("size", XmlTools.Format(description.MaximumChartSize));
                chartElement.SetAttribute("unitsPerCube", XmlTools.Format(description.UnitsPerCube));
                chartElement.SetAttribute("alignment", ((ContentAlignment)description.Alignment).ToString());
                chartElement.SetAttribute("orientation", ((ChartFaceDirection)description.FaceDirection).ToString());
                chartElement.SetAttribute("labelType", ((ChartLabelType)description.LabelType).ToString());
                chartElement.SetAttribute("labelPosition", ((ChartLabelPosition)description.LabelPosition).ToString());
                chartElement.SetAttribute("xAxisLabelType", ((ChartLabelType)description.XAxisLabelType).ToString());
                chartElement.SetAttribute("drawBase", XmlTools.Format(description.DrawBase));
                chartElement.SetAttribute("drawYAxis", XmlTools.Format(description.DrawYAxis));
                chartElement.SetAttribute("explosionFactor", XmlTools.Format(description.ExplosionFactor));
                chartElement.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", description.LabelFont));

                for (int i = 0; i < description.ColumnIDs.Length; i++)
                {
                    XmlElement columnRef = xmlDoc.CreateElement("columnRef");
                    chartElement.AppendChild(columnRef);
                    columnRef.SetAttribute("columnId", XmlTools.Format(description.ColumnIDs[i]));
                    // Expects ColumnCaptions to have at least as many entries as ColumnIDs.
                    // CacheValues rebuilds the captions to match the column count.
                    columnRef.SetAttribute("description", description.ColumnCaptions[i]);
                    // A brush or symbol element is written only when an entry exists for that
                    // column, so on reading a missing one reaches ParseBrushElement or
                    // ParseSymbolElement as null.
                    if (description.Brushes != null && description.Brushes.Length > i)
                        columnRef.AppendChild(XmlTools.CreateBrushElement(xmlDoc, "brush", description.Brushes[i]));
                    if (description.Symbols != null && description.Symbols.Length > i)
                        columnRef.AppendChild(XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref description.Symbols[i], (Project)_owner.Project));
                }
                chartElement.SetAttribute("dataSourceMode", XmlTools.Format((int)_dataSourceMode[partialChartIdx]));
                chartElement.SetAttribute("formula", _formulaStrings[partialChartIdx]);

                // Keys are written for every mode, matching the reader, which collects object
                // children whatever the mode is.
                for (int i = 0; i < _objectKeys[partialChartIdx].Length; i++)
                {
                    XmlElement objRef = xmlDoc.CreateElement("object");
                    objRef.SetAttribute("key", XmlTools.Format(_objectKeys[partialChartIdx][i]));
                    chartElement.AppendChild(objRef);
                }
                chartElement.SetAttribute("singleObjects", XmlTools.Format(description.SingleObjects));
                chartElement.SetAttribute("objectNameColumnId", XmlTools.Format(description.ObjectNameColumnID));
            }

            // The layer key is written only when a layer exists, while the map keys are always
            // written, -1 included.
            if (_layer != null)
                result.SetAttribute("layerKey", _layer.Key);
            result.SetAttribute("map", XmlTools.Format(_mapKey));
            result.SetAttribute("mapLayer", XmlTools.Format(_mapLayerKey));

            return result;
        }

        /// <summary>
        /// Writes the resources this chart depends on to the export stream ahead of the layout: the
        /// base layer for complete exports and every symbol resource. The key table prevents
        /// writing the same resource twice. It always returns 0.
        /// </summary>
        internal override int PrepareExport(System.IO.Stream stream,
            ObjectOrderDictionary exportedKeyTable,
            LayoutExportCoverage coverage,
            Dictionary<IBackendRenderer, object> rendererList,
            ObjectRenderer objRenderer,
            List<IProjectMember> exportedMembers, ref bool projectDependent)
        {
            // Without layers, the export only works inside the same project, so the caller is told
            // it depends on the project.
            if (coverage == LayoutExportCoverage.WithoutLayers)
                projectDependent = true;

            if (exportedKeyTable != null)
            {
                // For complete exports, the base layer of the chart's layer is written once per
                // key table.
                if (coverage == LayoutExportCoverage.Complete && _layer != null && !_layer.Disposed)
                {
                    Layer baselayer = _layer.BaseLayer;
                    if (!exportedKeyTable.ContainsKey(baselayer.Key))
                        baselayer.Internal_ExportTo(stream, exportedKeyTable, null, true, null, exportedMembers);
                }
                for (int i = 0; i < _partialCharts.Length; i++)
                {
                    for (int j = 0; j < _partialCharts[i].Symbols.Length; j++)
                    {
                        SymbolDescription description = _partialCharts[i].Symbols[j];
                        // An unbound symbol is bound to the project first, so it has a usable
                        // SymbolKey. The bound description is also written back into the element.
                        if (!description.IsBound)
                        {
                            _owner.Project.BindSymbol(ref description);
                            _partialCharts[i].Symbols[j] = description;
                        }
                        // Each symbol resource is exported once. Its key is recorded with a null
                        // value, and the resource is added to exportedMembers when that list is
                        // given.
                        if (!exportedKeyTable.ContainsKey(description.SymbolKey))
                        {
                            ((Project)_owner.Project).ExportResource(description.SymbolKey, stream);
                            exportedKeyTable[description.SymbolKey] = null;
                            if (exportedMembers != null)
                            {
                                IEmbeddedResource exportedResource = ((Project)_owner.Project).GetResource(description.SymbolKey);
                                if (exportedResource != null)
                                    exportedMembers.Add((IProjectMember)exportedResource);
                            }
                        }
                    }
                }
            }
            return 0;
        }

        #endregion export/save

        #region rendering

        /// <summary>
        /// Paints in three passes: first the box with its shadow and fill, then the chart content
        /// clipped to the element rectangle, then the outline pen, so the border lies on top of the
        /// chart.
        /// </summary>
        internal protected override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc, bool directDraw, bool drawInteractiveExtras, Page activePage)
        {
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.LayoutElement;

            drawManager.InitShadows(1);
            drawManager.SetupShadow(0, _shadow);
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, _brush);
            RECTANGLE rect = _rect;

            #region Draw object box & shadow
            drawManager.AddLayoutBox(rect, dmBuffer);
            drawManager.EndPart(dmBuffer);

            drawManager.DrawObjectShadow(0, -1, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);
            #endregion Draw object box & shadow

            // Clips chart drawing to the element rectangle so bars and labels cannot spill over
            // neighbouring elements.
            drawManager.SetInternalLayoutClip(_rect);

            if (_layer != null && !_layer.Disposed)
            {
                _layer.ReadLock();

                #region cache all necessary values
                // Values are rebuilt only while the chart is dirty; otherwise the cached matrices
                // from the last build are reused.
                if (_chartDirty)
                    CacheValues();

                // subValue holds the second dimension of each sub-chart's value matrix, which is
                // the object count for SingleObjects charts and 1 for summed charts.
                int[] subValue = new int[_partialCharts.Length];
                for (int i = 0; i < subValue.Length; i++)
                    subValue[i] = _cachedValues[i].GetLength(1);
                ChartDrawHelper helper = new ChartDrawHelper(drawManager, (Project)_owner.Project, _partialCharts, subValue);
                RECTANGLE chartRect = _rect;
                // Moves each edge by 500 layout units: left and right inward, top down and bottom
                // up in layout values. The chart area thus differs from the box by a fixed margin.
                chartRect.Left += 500; chartRect.Right -= 500; chartRect.Top -= 500; chartRect.Bottom += 500;

                helper.DrawChart(chartRect, _cachedValues, _cachedColumns, _cachedObjectNames);

                #endregion
            }
            else if (drawInteractiveExtras && !directDraw)
            {
                // When there is no usable layer and the view is interactive, a placeholder icon is
                // placed near the centre of the element in pixel coordinates, shifted 24 pixels
                // left and up.
                RECTANGLE dcRect = dc.FromLayoutToClipBoxPixel(_rect);
                Point p = new Point((dcRect.Left + dcRect.Right) / 2, (dcRect.Top + dcRect.Bottom) / 2);
                p.X -= 24; p.Y -= 24;

                using (Stream icon = new MemoryStream(Tools.GetMissingChartIcon(), false))
                    drawManager.DrawPixelImage(icon, p, (byte)255, Color.Transparent, Color.Red, Color.Red);
            }

            drawManager.ClearInternalLayoutClip();

            // The outline uses _pen, which the first constructor sets to an invisible pen.
            drawManager.InitPens(1);
            drawManager.SetupPen(0, _pen);
            drawManager.ClearObject(dmBuffer);
            drawManager.AddLayoutBox(rect, dmBuffer);
            drawManager.EndPart(dmBuffer);

            drawManager.DrawObject(0, -1, -1, dmBuffer);
        }

        /// <summary>
        /// Renders the chart for PDF as bitmap tiles at mapDpi and places each tile at its spot on
        /// the page. Progress is stepped once per element and once per tile, and cancellation is
        /// checked at each step.
        /// </summary>
        internal protected override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi,
            FileBuffer fileBuffer, EventProgressParam epp)
        {
            epp.FireStep();
            if (epp.Cancelled)
                return;

            // Colors and Pens/Brushes
            RectangleF boxRectPt = DrawPdf_Before(igraphics, fileBuffer, mapDpi);

            igraphics.SaveState();

            if (_layer != null && !_layer.Disposed)
            {
                _layer.ReadLock();

                #region cache all necessary values
                if (_chartDirty)
                    CacheValues();

                int[] subValue = new int[_partialCharts.Length];
                for (int i = 0; i < subValue.Length; i++)
                    subValue[i] = _cachedValues[i].GetLength(1);
                #endregion

                // PDF points are 1/72 inch, so the pixel size is points / 72 × dpi. For example, a
                // box 200 pt wide at 300 dpi gives 833.33, which rounds to 833 pixels.
                int layoutWidthPixels = (int)Math.Round(boxRectPt.Width / 72f * (float)mapDpi);
                int layoutHeightPixels = (int)Math.Round(boxRectPt.Height / 72f * (float)mapDpi);
                // No tile edge exceeds 2048 pixels. A 5000-pixel width gives tiles at x = 0, 2048
                // and 4096, with widths 2048, 2048 and 904.
                int limit = 2048;

                LayoutDisplayContext fullChartDC = new LayoutDisplayContext();
                // Maps the whole element rectangle onto the full pixel grid. Each tile's pixel
                // rectangle is converted back to layout coordinates through it.
                fullChartDC.Init(_rect, new RECTANGLE(0, 0, layoutWidthPixels, layoutHeightPixels), 1.0f);

                #region iterate over pdf tiles
                // y goes from top to bottom
                for (int y = 0; y < layoutHeightPixels; y += limit)
                {
                    // x goes from left to right
                    for (int x = 0; x < layoutWidthPixels; x += limit)
                    {
                        epp.FireStep();
                        if (epp.Cancelled)
                            return;

                        // image size is limit x limit, except for the right and bottom side of the map
                        int tileWidthPixels = Math.Min(layoutWidthPixels - x, limit);
                        int tileHeightPixels = Math.Min(layoutHeightPixels - y, limit);

                        // calculate the point position of this tile
                        RECTANGLE tileRect = fullChartDC.ToLayout(new RECTANGLE(x, y, x + tileWidthPixels, y + tileHeightPixels));
                        // The tile's layout rectangle in PDF coordinates decides where its bitmap
                        // is placed on the page.
                        RectangleF tileBoundsPdfPt = PdfHelper.ToPdfCoords(tileRect, _page);

                        // generate a DC for the data window for each tile
                        LayoutDisplayContext tileDC = new LayoutDisplayContext();
                        // The tile context maps only this tile's layout area onto its own pixel
                        // grid, starting at 0,0.
                        tileDC.Init(tileRect, new RECTANGLE(0, 0, tileWidthPixels, tileHeightPixels), 1.0f);

                        using (DrawManager dm2 = new DrawManager(tileDC, tileWidthPixels, tileHeightPixels, mapDpi, Backend.CacheManager, true))
                        {
                            dm2.SetMainPixelClip(new RECTANGLE(0, 0, tileWidthPixels, tileHeightPixels));

                            // The whole chart is drawn in every tile; the tile's display context
                            // and pixel clip keep only the part that falls inside this tile.
                            ChartDrawHelper helper = new ChartDrawHelper(dm2, (Project)_owner.Project, _partialCharts, subValue);
                            RECTANGLE chartRect = _rect;
                            chartRect.Left += 500; chartRect.Right -= 500; chartRect.Top -= 500; chartRect.Bottom += 500;

                            helper.DrawChart(chartRect, _cachedValues, _cachedColumns, _cachedObjectNames);

                            #region create bitmap and insert bitmap in pdf
                            // The bitmap is disposed right after it is written into the PDF, so
                            // only one tile bitmap exists at a time.
                            using (Bitmap bitmap1 = dm2.Result)
                                PdfHelper.DrawImage(bitmap1, igraphics, tileBoundsPdfPt, Color.Transparent,
                                    1.0f, mapDpi, fileBuffer, true);
                            #endregion
                        }
                    }
                }
                #endregion
            }
            igraphics.RestoreState();
            DrawPdf_After(boxRectPt, igraphics, activePage, mapDpi, fileBuffer);
            epp.Progress.Value += 1;
        }

        /// <summary>
        /// Charts do not take part in object-layer drawing; each of these overrides throws
        /// NotSupportedException.
        /// </summary>
        protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            throw new System.NotSupportedException();
        }

        protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
        {
            throw new System.NotSupportedException();
        }

        protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            throw new System.NotSupportedException();
        }

        #endregion rendering

        #region runtime helpers

        /// <summary>
        /// Recomputes each sub-chart's object key list from the layer and marks the chart dirty. It
        /// does nothing without a live layer or without a transaction. The memento and the
        /// ContentDataChanged pre- and post-events frame the change.
        /// </summary>
        internal void UpdateDataFromLayer(Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layer == null || _layer.Disposed)
                return;
            if (ta != null)
            {
                ta.SaveObjectMemento(this);
                _layer.ReadLock(ta);
                EventHub.FireEvent(ta, this, EventHub.EventType.ContentDataChanged, false, null);

                for (int partialChartIndex = 0; partialChartIndex < _objectKeys.Length; partialChartIndex++)
                {
                    // Each sub-chart starts from an empty list, which is stored for modes whose
                    // case leaves it unchanged.
                    int[] objectKeys = new int[0];
                    switch (_dataSourceMode[partialChartIndex])
                    {
                        case ChartDataSourceMode.All:
                            objectKeys = _layer.GetAllObjectKeys();
                            break;
                        // Objects mode keeps its fixed key list, and the element keeps it
                        // unchanged.
                        case ChartDataSourceMode.Objects:
                            // do not do anything
                            continue;
                        case ChartDataSourceMode.Formula:
                            // The stored formula is tested again, because it may no longer parse
                            // after layer columns change; a failure throws and the caller's
                            // transaction rolls back.
                            ParseException test = _layer.TestFormula(_formulaStrings[partialChartIndex], FormulaDataType.Numeric);
                            if (test != null)
                                throw test;
                            objectKeys = _layer.FilterKeys(_formulaStrings[partialChartIndex], _layer.GetAllObjectKeys());
                            break;
                        case ChartDataSourceMode.Selection:
                            // A Selection slot copies the user's current selection only while its
                            // flag is set. The flag is cleared here, so later refreshes keep the
                            // snapshot.
                            if (!_updateSelection[partialChartIndex])
                                continue;
                            _updateSelection[partialChartIndex] = false;
                            UserLayerView view = (UserLayerView)_layer.CurrentUserView;
                            objectKeys = view.SelectedKeys;
                            break;
                        case ChartDataSourceMode.MapSelection:
                            // Scans every physical object by unsorted index and keeps the ones
                            // that are neither deleted nor grouped and are visible in the map
                            // layer, converting each index to its key. Without a map layer the
                            // list stays empty.
                            MapLayer ml = MapLayer;
                            List<int> keys = new List<int>();
                            if (ml != null)
                                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                                    if (!_layer.IsDeletedOrGrouped_Impl(i) && ml.IsObjectVisible_Impl(i))
                                        keys.Add(_layer.UnsortedIndexToKey_Impl(i));
                            objectKeys = keys.ToArray();
                            break;
                        // An unrecognized mode leaves the method at once, with later sub-charts
                        // untouched, the dirty flag unchanged and no post-event fired.
                        default:
                            return;
                    }
                    _objectKeys[partialChartIndex] = objectKeys;
                }

                _chartDirty = true;

                EventHub.FireEvent(ta, this, EventHub.EventType.ContentDataChanged, true, null);
            }
        }

        /// <summary>
        /// Subscribes to everything that can invalidate the chart: the project for layer removal,
        /// the layer itself, the map layer, its map, ChildrenChanged events of any sender, and each
        /// column used by a description or a formula. HandleMyEvents is always registered, even
        /// without a layer.
        /// </summary>
        internal void RegisterEvents()
        {
            if (_layer != null && !_layer.Disposed)
            {
                EventHub.Register(Handle_LayerRemoved, (Project)_layer.Project);
                EventHub.Register(Handle_LayerChanged, _layer);
                MapLayer mlr = MapLayer;
                if (mlr != null)
                {
                    EventHub.Register(Handle_MapLayerChanged, mlr);
                    Map map = (Map)mlr.Map;
                    if (map != null)
                    {
                        EventHub.Register(Handle_MapChanged, map);
                        // This registration is by event type, not by sender, which is why
                        // Handle_MapRemoved filters on the map key itself.
                        EventHub.Register(Handle_MapRemoved, EventHub.EventType.ChildrenChanged);
                    }
                }
                // Tracks column ids already subscribed, so a column shared by several sub-charts
                // or formulas is registered only once.
                Dictionary<int, bool> registeredColumns = new Dictionary<int, bool>();
                for (int i = 0; i < _partialCharts.Length; i++)
                {
                    for (int j = 0; j < _partialCharts[i].ColumnIDs.Length; j++)
                    {
                        Column col = (Column)_layer.GetColumnByID(_partialCharts[i].ColumnIDs[j]);
                        if (col != null && !registeredColumns.ContainsKey(col.ColumnID))
                        {
                            registeredColumns[col.ColumnID] = true;
                            EventHub.Register(Handle_ColumnChanged, col);
                        }
                    }
                }
                for (int i = 0; i < _formulaStrings.Length; i++)
                {
                    if (!String.IsNullOrEmpty(_formulaStrings[i]))
                    {
                        // Each formula is parsed against the layer to learn which column ids it
                        // references, so changes to those columns also reach the chart.
                        Scanner scn = new Scanner(_formulaStrings[i]);
                        Parser ps = new Parser(scn);
                        ps.Layer = _layer;
                        ps.Parse();
                        foreach (KeyValuePair<int, int> rdm in ps.ReferencedColumns)
                        {
                            Column col = (Column)_layer.GetColumnByID(rdm.Key);
                            if (col != null && !registeredColumns.ContainsKey(col.ColumnID))
                            {
                                registeredColumns[col.ColumnID] = true;
                                EventHub.Register(Handle_ColumnChanged, col);
                            }
                        }
                    }
                }
            }
            EventHub.Register(HandleMyEvents, this);
        }

        /// <summary>
        /// Removes every registration this element made, HandleMyEvents included, so RegisterEvents
        /// must follow before the element reacts to events again.
        /// </summary>
        internal void DeregisterEvents()
        {
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// Moves this element's share of references from the current layer to toLayer: one OpenOnce
        /// on the new layer and one CloseOnce on the old layer per open layout instance. For
        /// example, with 2 open instances, toLayer is opened twice and the old layer closed twice,
        /// and the stored count becomes 2.
        /// </summary>
        internal void UpdateRefsOnLayerChange(Layer toLayer)
        {
            // to be safe against wrong usage
            if (_layer != null && _layer.Disposed)
            {
                // A disposed layer object is replaced by the project's current layer with the same
                // global key. The count restarts at 0 because the opens belonged to the disposed
                // instance.
                _layer = (Layer)_page.Layout.Project.GetLayer(_layer.GetGlobalKey(_page.Layout.Project));
                _lastRefCount = 0;
            }
            // Switching to the same layer needs no change in references.
            if (toLayer == _layer)
                return;

            for (int count = 0; count < _page.Layout.OpenInstances; count++)
            {
                toLayer.OpenOnce();
                if (_layer != null)
                    _layer.CloseOnce();
            }
            // both sides do the same, so this is consistent
            _lastRefCount = _page.Layout.OpenInstances;
        }

        /// <summary>
        /// Brings the number of opens held on _layer to count. For example, from 2 to 0 it calls
        /// CloseOnce twice, and from 0 to 3 it calls OpenOnce three times. Any move to or from zero
        /// marks the chart dirty.
        /// </summary>
        internal override void UpdateReferences(int count)
        {
            // to be safe against wrong usage
            if (_layer != null && _layer.Disposed)
            {
                _layer = (Layer)_page.Layout.Project.GetLayer(_layer.GetGlobalKey(_page.Layout.Project));
                _lastRefCount = 0;
            }

            if (_layer == null)
            {
                _lastRefCount = 0;
                return;
            }

            // The old count is kept to detect a change to or from zero after the loops.
            int lastRefCount = _lastRefCount;
            while (_lastRefCount > count)
            {
                _layer.CloseOnce();
                _lastRefCount--;
            }
            while (_lastRefCount < count)
            {
                _layer.OpenOnce();
                _lastRefCount++;
            }
            if (lastRefCount == 0 || _lastRefCount == 0)
                _chartDirty = true; // because a session must be either active or inactive and the currently opened objects change
        }

        /// <summary>
        /// Remaps the map key through the dictionary after map keys change, saving a memento first
        /// when a transaction is given. The map layer key is left as it is.
        /// </summary>
        internal override void UpdateMapKey(Dictionary<int, int> mapKeyDict, Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (ta != null)
                ta.SaveObjectMemento(this);

            if (_mapKey > -1 && mapKeyDict.ContainsKey(_mapKey))
                _mapKey = mapKeyDict[_mapKey];
        }

        /// <summary>
        /// Adds the key of this element's top-level group when the chart's map key is in refKeys.
        /// Array.BinarySearch requires refKeys to be sorted in ascending order. For example, a
        /// chart inside group G inside group H adds H's key.
        /// </summary>
        internal override void CollectReferencingElements(int[] refKeys, List<int> result)
        {
            if (_mapKey >= 0 && Array.BinarySearch(refKeys, _mapKey) >= 0)
            {
                // found
                LayoutElement root = this;
                while (root.Group != null)
                {
                    root = root.Group as LayoutElement;
                }
                result.Add(root.Key);
            }
        }

        /// <summary>
        /// Matches only when the map key equals mapKey and the map layer key is in mapLayerKeys,
        /// which must be sorted in ascending order. It then adds the key of the outermost group, or
        /// of the chart itself when it has no group.
        /// </summary>
        internal override void CollectReferencingElements(int mapKey, int[] mapLayerKeys, List<int> result)
        {
            if (_mapKey >= 0 && mapKey == _mapKey && Array.BinarySearch(mapLayerKeys, _mapLayerKey) >= 0)
            {
                // found
                LayoutElement root = this;
                while (root.Group != null)
                {
                    root = root.Group as LayoutElement;
                }
                result.Add(root.Key);
            }
        }

        /// <summary>
        /// Marks the key of every symbol in every sub-chart as used, so the symbol resources are
        /// kept.
        /// </summary>
        internal override void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
        {
            if (_partialCharts == null)
                return;
            for (int i = 0; i < _partialCharts.Length; i++)
                if (_partialCharts[i].Symbols != null)
                    for (int j = 0; j < _partialCharts[i].Symbols.Length; j++)
                        usedResourceKeys[_partialCharts[i].Symbols[j].SymbolKey] = true;
        }

        /// <summary>
        /// Copies the outer array and gives every entry its own clone of Brushes, ColumnCaptions,
        /// ColumnIDs and Symbols, turning null inner arrays into empty ones. A null input yields an
        /// empty array, never null.
        /// </summary>
        private ChartDescription[] DeepClone(ChartDescription[] descriptions)
        {
            ChartDescription[] result;
            if (descriptions == null)
                result = new ChartDescription[0];
            else
            {
                result = (ChartDescription[])descriptions.Clone();
                for (int i = 0; i < descriptions.Length; i++)
                {
                    if (result[i].Brushes == null)
                        result[i].Brushes = new BrushDescription[0];
                    else
                        result[i].Brushes = (BrushDescription[])result[i].Brushes.Clone();
                    if (result[i].ColumnCaptions == null)
                        result[i].ColumnCaptions = new string[0];
                    else
                        result[i].ColumnCaptions = (string[])result[i].ColumnCaptions.Clone();
                    if (result[i].ColumnIDs == null)
                        result[i].ColumnIDs = new int[0];
                    else
                        result[i].ColumnIDs = (int[])result[i].ColumnIDs.Clone();
                    if (result[i].Symbols == null)
                        result[i].Symbols = new SymbolDescription[0];
                    else
                        result[i].Symbols = (SymbolDescription[])result[i].Symbols.Clone();
                }
            }
            return result;
        }

        #region visible object helpers

        /// <summary>
        /// Flattens all layout elements, groups included, finds the Map whose key equals _mapKey
        /// and searches its items for the map layer with _mapLayerKey. It returns null when either
        /// one is missing. _owner is cast to Layout here.
        /// </summary>
        private MapLayer GetMapLayer()
        {
            Collection<LayoutElement> allElements = new Collection<LayoutElement>();
            foreach (ILayoutElement element in ((Layout)_owner).AllElements)
            {
                LayoutElement le = (LayoutElement)element;
                GroupElement.AddFlatLayoutElements(le, allElements);
            }
            foreach (LayoutElement le in allElements)
            {
                if (le.Key == _mapKey && le is Map)
                {
                    Map m = (Map)le;
                    foreach (MapItem mItem in m.MapItems)
                    {
                        MapLayer mapLayer = GetMapLayer(mItem, _mapLayerKey);
                        if (mapLayer != null)
                            return mapLayer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lazy accessor. The first read after a reset performs the layout search, and later reads
        /// return the cached map layer.
        /// </summary>
        private MapLayer MapLayer
        {
            get
            {
                if (_mapLayer == null)
                    _mapLayer = GetMapLayer();
                return _mapLayer;
            }
        }

        /// <summary>
        /// Depth-first search through nested map item groups; the first map layer whose key matches
        /// is returned.
        /// </summary>
        private MapLayer GetMapLayer(MapItem mapItem, int mapLayerKey)
        {
            if (mapItem is MapItemGroup)
            {
                MapItemGroup mig = (MapItemGroup)mapItem;
                IList<IMapItem> items = mig.Items;
                foreach (IMapItem item in items)
                {
                    MapLayer mapLayer = GetMapLayer((MapItem)item, mapLayerKey);
                    if (mapLayer != null)
                        return mapLayer;
                }
                return null;
            }
            else if (mapItem is MapLayer)
            {
                if (mapItem.Key != mapLayerKey)
                    return null;
                return (MapLayer)mapItem;
            }
            else
                return null;
        }

        #endregion visible object helpers

        #region caching

        /// <summary>
        /// Returns a column value as decimal for an object key, first converting the key to the
        /// object's unsorted index. A missing column, a missing layer or a null cell yields 0, so
        /// sums and bars count nulls as zero.
        /// </summary>
        private decimal GetColumnValue(Column col, int objKey)
        {
            if (col == null || _layer == null || _layer.Disposed)
                return 0;
            int sorted = _layer.GetUnsortedObjectIndex(objKey);
            if (col.IsNullable_Impl && col.IsNull_Impl(sorted))
                return 0;
            else
                return col.GetValueAsDecimal(sorted);
        }


        /// <summary>
        /// Resolves each sub-chart's object keys, reads the column values into matrices and
        /// refreshes the column captions. It runs under read locks on the layer and the owner and
        /// inside ThreadSync for this element. The caller must ensure that _layer is live.
        /// </summary>
        private void CacheValues()
        {
            _layer.ReadLock();
            _owner.ReadLock();
            ThreadSync.Enter(this);
            try
            {
                // A dropped or disposed map layer is looked up again, so MapSelection sees the
                // current map state.
                if (_mapLayer == null || _mapLayer.Disposed)
                    _mapLayer = GetMapLayer();

                _cachedKeys = new int[_partialCharts.Length][];
                for (int part = 0; part < _partialCharts.Length; part++)
                {
                    switch (_dataSourceMode[part])
                    {
                        // All and Formula keys are computed fresh from the layer here, not from
                        // _objectKeys.
                        case ChartDataSourceMode.All:
                            _cachedKeys[part] = _layer.GetAllObjectKeys();
                            break;
                        case ChartDataSourceMode.Formula:
                            ParseException test = _layer.TestFormula(_formulaStrings[part], FormulaDataType.Numeric);
                            if (test != null)
                                throw test;
                            _cachedKeys[part] = _layer.FilterKeys(_formulaStrings[part], _layer.GetAllObjectKeys());
                            break;
                        // Selection and Objects use the stored key lists but skip objects that
                        // were deleted or grouped since the keys were saved.
                        case ChartDataSourceMode.Selection:
                        case ChartDataSourceMode.Objects:
                            List<int> keys = new List<int>();
                            if (_objectKeys != null && _objectKeys[part] != null)
                                for (int i = 0; i < _objectKeys[part].Length; i++)
                                {
                                    int objIndex = _layer.GetUnsortedObjectIndex(_objectKeys[part][i]);
                                    if (!_layer.IsDeletedOrGrouped_Impl(objIndex))
                                        keys.Add(_objectKeys[part][i]);
                                }
                            _cachedKeys[part] = keys.ToArray();
                            break;
                        case ChartDataSourceMode.MapSelection:
                            keys = new List<int>();
                            if (_mapLayer != null)
                                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                                    if (!_layer.IsDeletedOrGrouped_Impl(i) && _mapLayer.IsObjectVisible_Impl(i))
                                        keys.Add(_layer.UnsortedIndexToKey_Impl(i));
                            _cachedKeys[part] = keys.ToArray();
                            break;
                    }
                }
                _cachedValues = new decimal[_partialCharts.Length][,];
                _cachedColumns = new Column[_partialCharts.Length][];
                _cachedObjectNames = new string[_partialCharts.Length][];

                for (int part = 0; part < _partialCharts.Length; part++)
                {
                    _cachedColumns[part] = new Column[_partialCharts[part].ColumnIDs.Length];
                    if (_partialCharts[part].SingleObjects)
                    {
                        // GetValueCount decides the matrix size from the chart type, the column
                        // count and the object count. counts[0] rows come from the columns and
                        // counts[1] entries come from the cached keys.
                        PairOf<int> counts = ChartDrawHelper.GetValueCount(_partialCharts[part].Type, _cachedColumns[part].Length, _cachedKeys[part].Length, true);
                        _cachedObjectNames[part] = new string[counts[1]];
                        Column nameColumn = (Column)_layer.GetColumnByID(_partialCharts[part].ObjectNameColumnID);
                        for (int i = 0; i < counts[1]; i++)
                        {
                            // Object labels come from the configured name column when it exists;
                            // otherwise they are numbered from 1, so three objects become "1", "2"
                            // and "3".
                            if (nameColumn != null)
                                _cachedObjectNames[part][i] =
                                    nameColumn.GetFormattedValue(_layer.GetUnsortedObjectIndex(_cachedKeys[part][i]));
                            else
                                _cachedObjectNames[part][i] = (i + 1).ToString();
                        }
                        _cachedValues[part] = new decimal[counts[0], counts[1]];
                        for (int i = 0; i < counts[0]; i++)
                        {
                            Column col = (Column)_layer.GetColumnByID(_partialCharts[part].ColumnIDs[i]);
                            _cachedColumns[part][i] = col;
                            for (int j = 0; j < counts[1]; j++)
                                _cachedValues[part][i, j] = GetColumnValue(_cachedColumns[part][i], _cachedKeys[part][j]);
                        }
                    }
                    else
                    {
                        // Summed mode: one value per column, the total over all cached objects.
                        // For example, values 10, null and 5 give 15, since a null counts as 0.
                        PairOf<int> counts = ChartDrawHelper.GetValueCount(_partialCharts[part].Type, _cachedColumns[part].Length, 1, false);
                        _cachedValues[part] = new decimal[counts[0], 1];
                        for (int i = 0; i < _partialCharts[part].ColumnIDs.Length; i++)
                        {
                            Column col = (Column)_layer.GetColumnByID(_partialCharts[part].ColumnIDs[i]);
                            _cachedColumns[part][i] = col;
                            decimal sum = 0;
                            for (int j = 0; j < _cachedKeys[part].Length; j++)
                                sum += GetColumnValue(col, _cachedKeys[part][j]);
                            _cachedValues[part][i, 0] = sum;
                        }
                    }
                }

                #region copy column captions
                // Captions are rebuilt from the current column names, and line breaks become
                // spaces, so "Sales\nTotal" is shown as "Sales Total". A missing column gives an
                // empty caption.
                for (int i = 0; i < _partialCharts.Length; i++)
                {
                    string[] descriptions = new string[_partialCharts[i].ColumnIDs.Length];
                    for (int j = 0; j < descriptions.Length; j++)
                    {
                        Column col = (Column)_layer.GetColumnByID(_partialCharts[i].ColumnIDs[j]);
                        string description = string.Empty;
                        if (col != null)
                            description = col.Name;
                        if (description.IndexOf('\n') >= 0)
                            description = description.Replace('\n', ' ');
                        descriptions[j] = description;
                    }
                    _partialCharts[i].ColumnCaptions = descriptions;
                }
                #endregion copy column captions

                // The dirty flag is cleared only after a full build. An exception leaves it set,
                // so the next draw tries again.
                _chartDirty = false;
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }
        #endregion caching
        #endregion runtime helpers

        #region memento helpers

        /// <summary>
        /// Undo snapshot of the chart's arrays and source keys together with the base element's
        /// pen, brush, shadow, hyperlink, position and group.
        /// </summary>
        private class Memento : IMemento
        {
            public ChartDescription[] PartialCharts;
            public int[][] ObjectKeys;
            public ChartDataSourceMode[] DataSourceMode;
            public string[] FormulaString;
            public string LayerKey;
            public int MapKey;
            public int MapLayerKey;
            public PenDescription Pen;
            public BrushDescription Brush;
            public ShadowDescription Shadow;
            public string Hyperlink;
            public RECTANGLE Position;
            public GroupElement Group;

            /// <summary>
            /// Approximate size from fixed amounts per chart, column, brush, symbol, caption, key,
            /// mode and formula, plus a fixed total. One chart with 2 columns, 2 brushes, 2 symbols
            /// and 2 captions, no keys, 1 mode and 1 formula gives 410 + 8 + 40 + 352 + 128 + 4 +
            /// 64 + 252 = 1258. DataSourceMode and FormulaString must be non-null here.
            /// </summary>
            public int MemorySize
            {
                get
                {
                    int result = 0;

                    if (PartialCharts != null)
                    {
                        result += PartialCharts.Length * 410;
                        foreach (ChartDescription info in PartialCharts)
                        {
                            if (info.ColumnIDs != null)
                                result += 4 * info.ColumnIDs.Length;
                            if (info.Brushes != null)
                                result += info.Brushes.Length * 20;
                            if (info.Symbols != null)
                                result += info.Symbols.Length * 176;
                            if (info.ColumnCaptions != null)
                                result += info.ColumnCaptions.Length * 4 * 16;
                        }
                    }
                    if (ObjectKeys != null)
                        for (int i = 0; i < ObjectKeys.Length; i++)
                            result += ObjectKeys[i].Length * 4;
                    result += 8;
                    result += DataSourceMode.Length * 4;
                    result += FormulaString.Length * 64;
                    result += 16;
                    result += 96;
                    result += 20;
                    result += 24;
                    result += 4 * 16;
                    result += 20;

                    return result;
                }
            }
        }

        /// <summary>
        /// Captures the current state for undo. The descriptions and key lists are deep-copied and
        /// the pen is cloned, while brush, shadow, rectangle, group and hyperlink are assigned
        /// directly.
        /// </summary>
        public override IMemento CreateMemento()
        {
            Memento result = new Memento();

            result.PartialCharts = DeepClone(_partialCharts);

            if (_objectKeys != null)
            {
                result.ObjectKeys = new int[_objectKeys.Length][];
                for (int i = 0; i < _objectKeys.Length; i++)
                    result.ObjectKeys[i] = (int[])_objectKeys[i].Clone();
            }
            result.DataSourceMode = (ChartDataSourceMode[])_dataSourceMode.Clone();
            result.FormulaString = (string[])_formulaStrings.Clone();
            if (_layer != null)
                result.LayerKey = _layer.Key;
            result.MapKey = _mapKey;
            result.MapLayerKey = _mapLayerKey;
            result.Pen = _pen.Clone();
            result.Brush = _brush;
            result.Shadow = _shadow;
            result.Position = _rect;
            result.Group = _group;
            result.Hyperlink = _hyperlink;
            return result;
        }

        /// <summary>
        /// Applies a memento: listeners are removed first, the layer and its references are
        /// switched, and the arrays are copied back. The map layer cache is dropped and the chart
        /// marked dirty, and listeners are registered again for the restored columns and source.
        /// </summary>
        public override void RestoreState(IMemento memento)
        {
            DeregisterEvents();

            Memento info = (Memento)memento;
            _partialCharts = info.PartialCharts;
            // The memento had no layer, so every reference held on the current layer is released
            // before the layer is dropped.
            if (info.LayerKey == null && _layer != null)
            {
                UpdateReferences(0);
                _layer = null;
            }
            else if (info.LayerKey != null)
            {
                // A different layer in the memento moves the references over through
                // UpdateRefsOnLayerChange before _layer is replaced.
                Layer toLayer = (Layer)_owner.Project.Layers[info.LayerKey];
                if (toLayer != _layer)
                {
                    UpdateRefsOnLayerChange(toLayer);
                    _layer = toLayer;
                }
            }
            _mapKey = info.MapKey;
            _mapLayerKey = info.MapLayerKey;
            _mapLayer = null;
            _formulaStrings = (string[])info.FormulaString.Clone();
            // When the memento holds no key lists, the current _objectKeys stay in place.
            if (info.ObjectKeys != null)
            {
                _objectKeys = new int[info.ObjectKeys.Length][];
                for (int i = 0; i < info.ObjectKeys.Length; i++)
                    _objectKeys[i] = (int[])info.ObjectKeys[i].Clone();
            }
            _dataSourceMode = (ChartDataSourceMode[])info.DataSourceMode.Clone();
            _pen = info.Pen;
            _brush = info.Brush;
            _shadow = info.Shadow;
            _rect = info.Position;
            _group = info.Group;
            _hyperlink = info.Hyperlink;
            _chartDirty = true;
            RegisterEvents();
        }

        #endregion memento helpers
    }
}
