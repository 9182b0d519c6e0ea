/*
 * Runs a single data transfer from a source layer into a target layer of a project, driven by a
 * wizard. The wizard first sets the layers and options through the properties; then Execute opens
 * a transaction on the target layer and builds an ImportAdapter. It creates or widens target
 * columns through checkConfiguration and dispatches on DataTransferMode to one Execute* method,
 * which pushes the data and ends the import. Rows that fail may be offered for correction in a
 * modal dialog by correctResults. Commit, Rollback or Abort then finish the transaction, closing
 * only the layers this handler opened itself, and GetResult turns the mode and error counts into a
 * summary text.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using SymeLor.GeoMarketing.Interfaces;
using System.Data;
using System.Linq;
using System.Globalization;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Contains Data and Methodes to handle DataTransfer (Target and Source Layer...)
    /// </summary>
    class DataTransferHandler
    {
        #region Member

        /// <summary>
        /// When true, Execute inserts an Int column named by _CounterColumnName and hands its key
        /// to the adapter as CountColumnKey; checkConfiguration then places newly created columns
        /// in front of that column.
        /// </summary>
        private Boolean _CreateCounterColumn = false;      
        private Project _Project;
        private GuiManager _GuiManager;
        private Layer _SourceLayer;
        private Layer _TargetLayer;
        /// <summary>
        /// Starts as the localized default from the string table; the wizard may replace it through
        /// CounterColumnName before Execute runs.
        /// </summary>
        private String _CounterColumnName = GuiManager.StringTable.Get("ImportWizardCounterColumnName");
        private TransferMode _DataTransferMode;
        /// <summary>
        /// Cleared whenever the source or target layer changes, because each matching refers to a
        /// source column index and a target column key of the previous layer pair.
        /// </summary>
        private ImportColumnMatching[] _ImportColumnConfigs = null;
        private LayerImportMatching _ImportMatchType;
        private ImportColumnMatching _MatchColumn;
        /// <summary>
        /// Read only by ExecuteNextLocation and only when _UseMaxDistance is true; the value is in
        /// the application's display distance unit and is converted to kilometres there.
        /// </summary>
        private float _MaxDistance = float.NegativeInfinity;
        /// <summary>
        /// Handed to PushData as its second argument in MatchCol mode only; the other modes ignore
        /// it.
        /// </summary>
        private int _CutCharCount;
        private bool _IgnoreFormatErrors = false;
        private Boolean _CompareAsText = true;	
        /// <summary>
        /// Filled by Execute and the Execute* methods; Execute shows it as a hint when a transfer
        /// fails, unless it holds the cancel text.
        /// </summary>
        private string _ExecutionMessage = "";
        private bool _IgnoreNoMatch = false;
        private bool _UseMaxDistance = false;
        private BaseWizard _DataTransferWizard = null;
        /// <summary>
        /// True only when the SourceLayer setter loaded the layer itself, which makes this handler
        /// responsible for closing it again.
        /// </summary>
        private bool _CloseSourceLayer = false;
        /// <summary>
        /// Same rule as _CloseSourceLayer for the target layer; Commit also saves the target before
        /// closing it when this flag is set.
        /// </summary>
        private bool _CloseTargetLayer = false;
        /// <summary>
        /// Taken from Execute's argument; when it is null, progress goes to a dialog owned by the
        /// wizard instead.
        /// </summary>
        private ProgressControl _ProgressControl = null;
        /// <summary>
        /// Read back from the correction dialog, and only in ContainingObjects and StreetPoints
        /// modes; GetResult prints it only when errors were counted.
        /// </summary>
        private int _ErrorsCorrected = 0;
        /// <summary>
        /// Number of results the push returned before filtering; reset to zero at the start of each
        /// Execute and reported by GetResult.
        /// </summary>
        private int _ErrorCount = 0;
        #endregion
        #region Public

        /// <summary>
        /// Counter column generating
        /// </summary>
        public Boolean CreateCounterColumn
        {
            get { return _CreateCounterColumn; }
            set { _CreateCounterColumn = value; }
        }
        /// <summary>
        /// Counter column name
        /// </summary>
        public String CounterColumnName
        {
            get { return _CounterColumnName; }
            set { _CounterColumnName = value; }
        }
        /// <summary>
        /// Result of the DataTransfer
        /// </summary>
        public string ExecutionMessage
        {
            get { return _ExecutionMessage; }
        }
        /// <summary>
        /// Ignores errors in source layer
        /// </summary>
        public bool IgnoreNoMatch
        {
            get { return _IgnoreNoMatch; }
            set { _IgnoreNoMatch = value; }
        }
        /// <summary>
        /// Uses max distance for next location
        /// </summary>
        public bool UseMaxDistance
        {
            get { return _UseMaxDistance; }
            set { _UseMaxDistance = value; }
        }
        /// <summary>
        /// Ignore type errors
        /// </summary>
        public bool IgnoreFormatErrors
        {
            get { return _IgnoreFormatErrors; }
            set { _IgnoreFormatErrors = value; }
        }
        /// <summary>
        /// Number of cut chars for matching
        /// </summary>
        public int CutCharCount
        {
            get
            {
                return _CutCharCount;
            }
            set
            {
                _CutCharCount = value;
            }
        }
        /// <summary>
        /// The matching column
        /// </summary>
        public ImportColumnMatching MatchColumn
        {
            get
            {
                return _MatchColumn;
            }
            set
            {
                _MatchColumn = value;
            }
        }
        /// <summary>
        /// Data compare as text or number
        /// </summary>
        public bool CompareAsText
        {
            get
            {
                return _CompareAsText;
            }
            set
            {
                _CompareAsText = value;
            }
        }
        /// <summary>
        /// Data matching type
        /// </summary>
        public LayerImportMatching ImportMatchType
        {
            get
            {
                return _ImportMatchType;
            }
            set
            {
                _ImportMatchType = value;
            }
        }
        /// <summary>
        /// Column match configuration for importing and transfering
        /// </summary>
        public ImportColumnMatching[] ImportColumnConfigs
        {
            get
            {
                return _ImportColumnConfigs;
            }
            set
            {
                _ImportColumnConfigs = value;
            }
        }
        /// <summary>
        /// Max distance for next location algorithms
        /// </summary>
        public float MaxDistance
        {
            get
            {
                return _MaxDistance;
            }
            set
            {
                _MaxDistance = value;
            }
        }
        /// <summary>
        /// Transfer algorithm
        /// </summary>
        public TransferMode DataTransferMode
        {
            get
            {
                return _DataTransferMode;
            }
            set
            {
                _DataTransferMode = value;
            }
        }
        /// <summary>
        /// Source Layer
        /// </summary>
        public Layer SourceLayer
        {
            get
            {
                return _SourceLayer;
            }
            set
            {
                // Setting the same layer again skips this block, so the matchings survive. A
                // different layer closes the previous source only if this handler opened it, and
                // then drops the matchings.
                if (_SourceLayer != value)
                {
                    if (_SourceLayer != null && _CloseSourceLayer)
                    {
                        _Project.CloseResource(_SourceLayer);
                    }
                    _CloseSourceLayer = false;
                    _ImportColumnConfigs = null;                    
                    _SourceLayer = value;                    
                }
                // The layer is dereferenced here, so the setter expects a non-null value. A layer
                // not yet open is loaded through the project; if loading fails the source becomes
                // null, and Execute then reports that no layer is selected.
                if (!_SourceLayer.IsLocalOpen)
                {
                    if (_Project.LoadResource(_SourceLayer))
                    {
                        _CloseSourceLayer = true;
                    }
                    else
                    {
                        _SourceLayer = null;
                        _CloseSourceLayer = false;
                    }
                }
            }
        }
        /// <summary>
        /// Target Layer
        /// </summary>
        public Layer TargetLayer
        {
            get
            {
                return _TargetLayer;
            }
            set
            {
                // A different target invalidates the matchings, because their target column keys
                // belong to the old layer.
                if (_TargetLayer != value)
                {
                    _ImportColumnConfigs = null;
                    _TargetLayer = value;
                }
                // Loads the target if needed and records whether this handler must close it. An
                // already open target resets the flag, so a layer the user had open stays open
                // after Commit or Abort.
                if (!_TargetLayer.IsLocalOpen)
                {
                    if (_Project.LoadResource(_TargetLayer))
                    {
                        _CloseTargetLayer = true;
                    }
                    else
                    {
                        _TargetLayer = null;
                        _CloseTargetLayer = false;
                    }
                }
                else
                    _CloseTargetLayer = false;
            }
        }
        /// <summary>
        /// If the layers have been loaded when this class have been called, 
        /// the layers are not be closed 
        /// </summary>
        public void CloseLayersIfNecessary()
        {
            // Closes only the layers the setters loaded; layers that were open before the handler
            // saw them are left as they are.
            if (_TargetLayer != null && _CloseTargetLayer)
            {
                _Project.CloseResource(_TargetLayer);
            }
            if (_SourceLayer != null && _CloseSourceLayer)
            {
                _Project.CloseResource(_SourceLayer);
            }
        }
        /// <summary>
        /// Layers from project
        /// </summary>
        public List<Layer> Layers
        {
            get
            {
                // Builds a fresh list on each read, so sorting with LayerComparer never changes
                // the order of the project's own collection.
                List<Layer> layers = new List<Layer>();

                for (int i = 0; i < _Project.Layers.Count; i++)
                {
                    layers.Add(_Project.Layers[i]);
                }

                layers.Sort(new LayerComparer());

                return layers;
            }
        }
        /// <summary>
        /// Contains GuiManager
        /// </summary>
        public GuiManager GuiManager
        {
            get
            {
                return _GuiManager;
            }
        }
        /// <summary>
        /// The columns from the transfer source layer
        /// </summary>
        public SourceColumnWrapper[] SourceColumnWrappers
        {
            get
            {
                // One wrapper per source column, carrying its name, type and index. It is rebuilt
                // on every read and requires a source layer to be set.
                SourceColumnWrapper[] array = new SourceColumnWrapper[_SourceLayer.Columns.Count];
                for (int i = 0; i < _SourceLayer.Columns.Count; i++)
                {
                    array[i] = new SourceColumnWrapper();
                    array[i].SourceColumnName = _SourceLayer.Columns[i].Name;
                    array[i].ColumnType = _SourceLayer.Columns[i].Type;
                    array[i].SourceColumnIndex = _SourceLayer.Columns[i].Index;
                }
                return array;
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project"></param>
        /// <param name="manager"></param>
        /// <param name="wizard"></param>
        public DataTransferHandler(Project project, GuiManager manager, BaseWizard wizard)
        {
            // Only stores the references; no layer is loaded here. The wizard is kept as owner for
            // message boxes, the progress dialog and the correction dialog.
            _Project = project;
            _GuiManager = manager;
            _DataTransferWizard = wizard;
            
        }
        /// <summary>
        /// Determines wether Execute is called with a progress dialog or by another progress bar
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        public Boolean Execute(ProgressControl pc)
        {
            //check for valid parameters
            if (this._SourceLayer != null && this._TargetLayer != null)
            {
                // The control is stored for Application_ProgressStart, which runs during the push
                // while the event is attached.
                _ProgressControl = pc;
                bool b = false;

                try
                {
                    // The transaction starts before any column is inserted, so the counter column,
                    // any created target columns and the imported values can all be rolled back
                    // together.
                    _TargetLayer.StartTransaction("TA_ImportWizard_Import");
                    // Subscribes before anything can report progress; the finally block below
                    // removes the handler on every exit path, including the early return after
                    // checkConfiguration.
                    attachToProgress();
                    ImportAdapter ia = _TargetLayer.CreateImportAdapter();

                    //user disables additionally settings of his project
                    ia.UseAdditionalMatchings = false;

                    // Source column keys are captured before Columns.Update, because indices may
                    // change after the update while keys stay stable; the loop after the update
                    // uses these keys to look the indices up again.
                    String[] originKeys = new String[ImportColumnConfigs.Length];
                    for (int i = 0; i < ImportColumnConfigs.Length; i++)
                    {                             
                        originKeys[i] = SourceLayer.Columns[ImportColumnConfigs[i].SourceColumnIndex].Key;
                    }

                    if (_CreateCounterColumn)
                    {
                        // Index -1 appends the counter column at the end of the target columns,
                        // which is what lets checkConfiguration insert new columns at Count - 1,
                        // just before it.
                        Column col = _TargetLayer.InsertColumn(
                            _CounterColumnName,
                            LayerColumnType.Int,
                            -1, 0);
                        if (col != null)
                        {
                            // The counter column's key is handed to the adapter as CountColumnKey.
                            ia.CountColumnKey = col.Key;
                        }
                        else
                        {
                            // A null column is treated as a cancellation. The exception carries no
                            // text, but the catch below sees CancelledByPluginException, keeps
                            // this message, rolls back and shows it.
                            _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                            throw new CancelledByPluginException();
                        }
                    }
                    else
                    {
                        // Int32.MinValue as a string marks the absence of a counter column;
                        // checkConfiguration uses the same string to mean that a new target column
                        // must be created.
                        ia.CountColumnKey = Int32.MinValue.ToString();
                    }

                    // checkConfiguration may already have inserted columns, or the user may have
                    // declined the type-conversion warning, so the whole transaction is rolled
                    // back. The message it set is not shown as a hint on this path.
                    if (!checkConfiguration(ImportColumnConfigs, _CreateCounterColumn))
                    {
                        _TargetLayer.RollbackTransaction();
                        return false;
                    }

                    // update column indices
                    _SourceLayer.Columns.Update();

                    for(int i = 0; i < ImportColumnConfigs.Length; i++)
                    {
                        // Writes the current index of each remembered key back into the same
                        // matching objects the adapter receives next. Example: a column that moved
                        // from index 4 to 3 during the update is now read from 3.
                        ImportColumnConfigs[i].SourceColumnIndex = SourceLayer.Columns[originKeys[i]].Index;
                    }

                    // always save import configuration
                    ia.ImportColumnMatchings = ImportColumnConfigs;
                    // Counts from an earlier run must not leak into GetResult for this one.
                    _ErrorCount = 0;
                    _ErrorsCorrected = 0;

                    // check which algorithm is selected
                    if (_DataTransferMode == TransferMode.DistributeData)
                    {
                        // Each Execute* method ends the import itself through EndImport and sets
                        // _ExecutionMessage. A mode not listed here leaves b false.
                        b = ExecuteDistributeData(ia);
                    }

                    else if (_DataTransferMode == TransferMode.Hierarchy)
                    {
                        b = ExecuteHierarchy(ia);
                    }
                    else if (_DataTransferMode == TransferMode.MatchCol)
                    {
                        b = ExecuteMatchCol(ia);
                    }
                    else if (_DataTransferMode == TransferMode.NextLocation)
                    {
                        b = ExecuteNextLocation(ia);
                    }
                    else if (_DataTransferMode == TransferMode.ContainingObjects)
                    {
                        b = ExecuteContainingObjects(ia);
                    }
                    else if (_DataTransferMode == TransferMode.ObjectsContained)
                    {
                        b = ExecuteObjectsContained(ia);
                    }
                    else if (_DataTransferMode == TransferMode.StreetPoints)
                    {
                        b = ExecuteStreetPoints(ia);
                    }

                }
                catch (Exception ex)
                {
                    // Any exception, including one from checkConfiguration's callers or the
                    // counter column, undoes the whole transaction. Only a plugin cancellation
                    // keeps its specific message; all others get the generic calculation error
                    // text.
                    _TargetLayer.RollbackTransaction();
                    if (!(ex is CancelledByPluginException))
                    {
                        _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                    }
                    GuiMessages.ShowHint(_ExecutionMessage);
                    return false;
                }
                finally
                {
                    // Runs for success, failure and the early return, so the progress handler
                    // never stays attached to the application after Execute.
                    detachFromProgress();
                }
                //return TRUE if all is well, in all other messages, show execution message
                if (!b && _ExecutionMessage != GuiManager.StringTable.Get("DataTransferProgressCanceled"))
                {
                    // Failures are reported here, except a user cancel, which carries the cancel
                    // text and needs no hint.
                    GuiMessages.ShowHint(_ExecutionMessage);
                }

                // On success the target transaction is still open: the caller must finish it with
                // Commit, Rollback or Abort.
                return b;
            }
            else
            {
                // Nothing was started, so there is no transaction to roll back and no progress
                // handler to remove.
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorLayerNotSelected");
                return false;
            }
        }

        /// <summary>
        /// Collects the distribution layers and their data columns from the background projects,
        /// then pushes the source through the weighted point distribution. A null result means the
        /// push was cancelled and the import is ended with EndImport(true); a non-empty result goes
        /// through correctResults before EndImport(false). An exception ends the import with
        /// EndImport(true) and returns false with the generic error text.
        /// </summary>
        private bool ExecuteStreetPoints(ImportAdapter ia)
        {
            try
            {
                Column[] columns;
                Layer[] transferLayers = GetTransferLayers(out columns);
                if (transferLayers == null || transferLayers.Length == 0)
                {
                    // Returns before anything is pushed or the import is ended; Execute then shows
                    // this message.
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferNoLayersFound");
                    return false;
                }

                LayerImportResult[] results = _SourceLayer.PushData_WeightedPointDistribution(ia, transferLayers, columns);

                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {
                    _ErrorCount = results.Length;
                    correctResults(results, ia);
                    ia.EndImport(false);
                    // The message text is the same with or without errors; the error and
                    // correction counts reach the user through GetResult instead.
                    _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                    return true;
                }
                else
                {
                    ia.EndImport(false);
                    _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                    return true;
                }
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }

        /// <summary>
        /// Same search as GetTransferLayers, narrowed to point layers, with the data column chosen
        /// by a ColumnDescription metadata value of "data" (compared case-insensitively). The
        /// arrays are parallel: columns[i] belongs to the i-th returned layer, holding the last
        /// matching column or null when there is none.
        /// </summary>
        private Layer[] GetPointTransferLayers(out Column[] columns)
        {
            List<Layer> layers = new List<Layer>();

            // Searches every background project known to the application, not the layers of
            // _Project.
            var pp = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;

            foreach (BackgroundProject bp in pp)
            {
                foreach (Layer l in bp.Layers)
                {
                    if (l.Type == LayerType.Point && l.Metadata.ContainsKey("LayerProvidesDataDistribution") && l.Metadata["LayerProvidesDataDistribution"].ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("true"))
                    {
                        layers.Add(l);
                    }
                }
            }

            columns = new Column[layers.Count];

            for (int i = 0; i < layers.Count; i++)
            {
                Layer l = layers[i];
                columns[i] = null;

                for (int j = 0; j < l.Columns.Count; j++)
                {
                    Column c = l.Columns[j];
                    if (c.Metadata.ContainsKey("ColumnDescription") && c.Metadata["ColumnDescription"].ToLower(CultureInfo.InvariantCulture).Equals("data"))
                    {
                        columns[i] = c;
                    }
                }
            }

            return layers.ToArray();
        }

        /// <summary>
        /// Returns every background-project layer of any type whose metadata flag
        /// LayerProvidesDataDistribution reads "true" in any letter case. Layers without metadata
        /// are skipped. The out array runs parallel to the result and holds, for each layer, the
        /// last column flagged ColumnProvidesDataDistribution, or null when no column is flagged.
        /// </summary>
        private Layer[] GetTransferLayers(out Column[] columns)
        {
            List<Layer> layers = new List<Layer>();

            var pp = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;

            foreach (BackgroundProject bp in pp)
            {
                foreach (Layer l in bp.Layers)
                {
                    if(l.Metadata != null)
                    if (l.Metadata.ContainsKey("LayerProvidesDataDistribution") && l.Metadata["LayerProvidesDataDistribution"].ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("true"))
                    {
                        layers.Add(l);
                    }
                }
            }

            columns = new Column[layers.Count];

            for (int i = 0; i < layers.Count; i++)
            {
                Layer l = layers[i];
                columns[i] = null;

                for (int j = 0; j < l.Columns.Count; j++)
                {
                    Column c = l.Columns[j];
                    // The column is not required to carry metadata as well; the flag is compared
                    // after lower-casing with the invariant culture, so "True" and "TRUE" both
                    // match.
                    if (c.Metadata.ContainsKey("ColumnProvidesDataDistribution") && c.Metadata["ColumnProvidesDataDistribution"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                    {
                        columns[i] = c;
                    }
                }
            }

            return layers.ToArray();
        }

        /// <summary>
        /// Pushes source values into the target with PushData_ContainedObjects. Null means
        /// cancelled, and the import is ended with EndImport(true). Any remaining results are
        /// offered for correction before the import is kept with EndImport(false). Unlike
        /// ExecuteDistributeData, failed rows do not stop the import; they only feed the correction
        /// dialog.
        /// </summary>
        private bool ExecuteObjectsContained(ImportAdapter ia)
        {
            try
            {
                LayerImportResult[] results = _SourceLayer.PushData_ContainedObjects(ia);
                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {
                    _ErrorCount = results.Length;
                    correctResults(results, ia);
                }
                ia.EndImport(false);
                _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                return true;
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }
        /// <summary>
        /// Executes ContainingObjects algorithm
        /// </summary>
        /// <param name="ia"></param>
        /// <returns></returns>
        private bool ExecuteContainingObjects(ImportAdapter ia)
        {
            try
            {
                // Same flow as ExecuteObjectsContained, using the containing-object push; only in
                // this mode and in StreetPoints is the number of corrected rows read back from the
                // dialog.
                LayerImportResult[] results = _SourceLayer.PushData_ContainingObject(ia);
                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {
                    _ErrorCount = results.Length;
                    correctResults(results, ia);
                }
                ia.EndImport(false);
                _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                return true;
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }
        /// <summary>
        /// Executes NextLocation algorithm
        /// </summary>
        /// <param name="ia"></param>
        /// <returns></returns>
        private bool ExecuteNextLocation(ImportAdapter ia)
        {
            // Positive infinity places no limit on the distance for the nearest-location search.
            float maxDistance = float.PositiveInfinity;
            if (_UseMaxDistance)
            {
                // Converts the user's value from the display unit into kilometres before the push;
                // for example, 2500 with metres as the display unit becomes 2.5.
                maxDistance = (float)ApiTools.ConvertDistanceUnits(_MaxDistance, GuiManager.RegioApplication.Settings.DistanceDisplayUnits, GeoLengthUnit.Kilometer);
            }

            try
            {
                LayerImportResult[] results = _SourceLayer.PushData_NearestLocation(ia, maxDistance);
                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {                    
                    _ErrorCount = results.Length;

                    // Errors in this mode are not sent to the correction dialog. The user either
                    // keeps the partial import (Yes, which ends it with EndImport(false)) or
                    // discards it and gets the cancel text, which Execute does not show as a hint.
                    if (MessageBox.Show(_DataTransferWizard,
                        GuiManager.StringTable.Get("LayerTransferXErrors", results.Length) + "\n"
                        + GuiManager.StringTable.Get("LayerTransferAskContinue"),
                        GuiManager.StringTable.Get("LayerTransferErrorCaption"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        ia.EndImport(false);
                        // _ExecutionMessage is not set on this path, but because true is returned
                        // Execute never displays it.
                        return true;
                    }
                    else
                    {
                        ia.EndImport(true);
                        _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                        return false;
                    }
                }
                else
                {
                    ia.EndImport(false);
                    _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                    return true;
                }
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }
        /// <summary>
        /// Executes MatchCol algorithm
        /// </summary>
        /// <param name="ia"></param>
        /// <returns></returns>
        private bool ExecuteMatchCol(ImportAdapter ia)
        {
            try
            {
                // The matching settings are copied onto the adapter before the push, because
                // PushData reads them from there; correctResults later reads LayerCompareColumn
                // back from the same adapter.
                ia.MatchType = _ImportMatchType;
                ia.CompareAsText = _CompareAsText;
                ia.LayerCompareColumn = _MatchColumn;

                // _CutCharCount is handed to the push together with the adapter. A null result is
                // a cancellation; any results go to correctResults before the import is kept.
                LayerImportResult[] results = _SourceLayer.PushData(ia, _CutCharCount);
                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {
                    _ErrorCount = results.Length;
                    correctResults(results, ia);
                    ia.EndImport(false);
                    _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                    return true;
                }
                else
                {
                    ia.EndImport(false);
                    _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                    return true;
                }
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }
        /// <summary>
        /// Executes Heirarchy algorithm
        /// </summary>
        /// <param name="ia"></param>
        /// <returns></returns>
        private bool ExecuteHierarchy(ImportAdapter ia)
        {
            try
            {
                // Same flow as ExecuteObjectsContained, using the hierarchy push; correctResults
                // builds its dialog rows from the plain matched columns for this mode.
                LayerImportResult[] results = _SourceLayer.PushData_Hierarchy(ia);
                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {
                    _ErrorCount = results.Length;
                    correctResults(results, ia);
                }
                ia.EndImport(false);
                _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                return true;
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }
        /// <summary>
        /// Executes DistributeData algorithm
        /// </summary>
        /// <param name="ia"></param>
        /// <returns></returns>
        private bool ExecuteDistributeData(ImportAdapter ia)
        {
            try
            {
                // Distributes source values over the target with the clipped push. As in
                // ExecuteNextLocation, failed rows are only counted, and the user decides whether
                // to keep the import or discard it.
                LayerImportResult[] results = _SourceLayer.PushData_Clipped(ia);
                if (results == null)
                {
                    ia.EndImport(true);
                    _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                    return false;
                }
                else if (results.Length > 0)
                {
                    
                    _ErrorCount = results.Length;

                    if (MessageBox.Show(_DataTransferWizard,
                        GuiManager.StringTable.Get("LayerTransferXErrors", results.Length) + "\n"
                        + GuiManager.StringTable.Get("LayerTransferAskContinue"),
                        GuiManager.StringTable.Get("LayerTransferErrorCaption"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        ia.EndImport(false);
                        _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                        return true;
                    }
                    else
                    {
                        ia.EndImport(true);
                        _ExecutionMessage = GuiManager.StringTable.Get("DataTransferProgressCanceled");
                        return false;
                    }
                }
                else
                {
                    ia.EndImport(false);
                    _ExecutionMessage = GuiManager.StringTable.Get("LayerTransferNoErrors");
                    return true;
                }
            }
            catch
            {
                ia.EndImport(true);
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCalculating");
                return false;
            }
        }
        /// <summary>
        /// Event for progress bar
        /// </summary>
        void attachToProgress()
        {
            // Has to be paired with detachFromProgress, which Execute calls in its finally block;
            // each attach adds another subscription.
            _Project.Application.ProgressStart += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Application_ProgressStart);
        }
        /// <summary>
        /// Shows progress in the progress control or a progress dialog
        /// </summary>
        /// <param name="p"></param>
        void Application_ProgressStart(Progress p)
        {
            // A caller-supplied control is initialised with the progress object. Otherwise a
            // progress dialog owned by the wizard is shown, which lets Execute run with or without
            // an embedded progress bar.
            if (_ProgressControl != null)
                _ProgressControl.Init(p, false);
            else
                _GuiManager.ShowProgressDialog(_DataTransferWizard, p);
        }
        /// <summary>
        /// Detaches progress bar
        /// </summary>
        void detachFromProgress()
        {
            // Removing through a new delegate works because C# delegates compare equal when their
            // target object and method are the same.
            _Project.Application.ProgressStart -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Application_ProgressStart);
        }
        /// <summary>
        /// Check configuartion
        /// </summary>
        /// <param name="ics"></param>
        /// <param name="countData"></param>
        /// <returns></returns>
        private bool checkConfiguration(ImportColumnMatching[] ics, bool countData)
        {
            // For each matching, works out a column length, then makes sure a usable target column
            // exists. It creates the column when the key is the Int32.MinValue sentinel or names a
            // column that no longer exists, and widens an existing string column that is too
            // short. Created columns copy decimal places (for Float), metadata, prefix and suffix
            // from the source, and their key and name are written back into the matching.
            try
            {
                for (int i = 0; i < ics.Length; i++)
                {
                    Column sourceCol = _SourceLayer.Columns[ics[i].SourceColumnIndex];
                    // Non-string sources fall back to 50 when GetLongestString returns null;
                    // otherwise the length is that of the longest value, e.g. "12345.67" gives 8.
                    int length = 50;
                    if (sourceCol.Type == LayerColumnType.String)
                    {
                        length = sourceCol.Length;
                    }
                    else
                    {
                        // find the longest data in the table to use as length for the new column
                        string longest = sourceCol.GetLongestString();
                        if (longest != null)
                        {
                            length = longest.Length;
                        }
                    }
                    //create new target column if requested
                    if (ics[i].TargetColumnKey == Int32.MinValue.ToString())
                    {
                        //insert at end of columns list or in front of the count column
                        int newIndex = -1;
                        // With a counter column it is the last column, so Count - 1 inserts the
                        // new column just in front of it; without one, -1 appends.
                        if (countData)
                        {
                            newIndex = _TargetLayer.Columns.Count - 1;
                        }
                        // The new column takes the source column's name and the type chosen in the
                        // matching, not necessarily the source type.
                        Column col = _TargetLayer.InsertColumn(
                            ics[i].SourceColumnName,
                            ics[i].TargetColumnType,
                            newIndex,
                           length);

                        if (col != null)
                        {
                            if (col.Type == LayerColumnType.Float)
                            {
                                col.DecimalPlaces = sourceCol.DecimalPlaces;
                            }
                            // Keys already present on the new column are overwritten with the
                            // source value; all other keys are added, so the target ends up with a
                            // superset of the source metadata.
                            foreach (string key in sourceCol.Metadata.Keys)
                            {
                                if (col.Metadata.ContainsKey(key))
                                {
                                    col.Metadata[key] = sourceCol.Metadata[key];
                                }
                                else
                                {
                                    col.Metadata.Add(key, sourceCol.Metadata[key]);
                                }
                            }
                            col.Prefix = sourceCol.Prefix;
                            col.Suffix = sourceCol.Suffix;

                            // The matching now points at the real column, and Execute hands this
                            // same array to the adapter after this method returns.
                            ics[i].TargetColumnKey = col.Key;
                            ics[i].TargetColumnName = col.Name;
                        }
                        else
                        {
                            // A null insert result stops the configuration; Execute rolls back the
                            // transaction and returns false.
                            _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                            return false;
                        }
                    }
                    else if (!_TargetLayer.Columns.Exist(ics[i].TargetColumnKey.ToString()))
                    {
                        // A stale key is recreated at the end of the columns (index -1), even when
                        // a counter column exists.
                        Column col = _TargetLayer.InsertColumn(
                            ics[i].SourceColumnName,
                            ics[i].TargetColumnType,
                           -1,
                            length);
                        if (col != null)
                        {
                            if (col.Type == LayerColumnType.Float)
                            {
                                col.DecimalPlaces = sourceCol.DecimalPlaces;
                            }
                            foreach (string key in sourceCol.Metadata.Keys)
                            {
                                if (col.Metadata.ContainsKey(key))
                                {
                                    col.Metadata[key] = sourceCol.Metadata[key];
                                }
                                else
                                {
                                    col.Metadata.Add(key, sourceCol.Metadata[key]);
                                }
                            }
                            col.Prefix = sourceCol.Prefix;
                            col.Suffix = sourceCol.Suffix;

                            ics[i].TargetColumnKey = col.Key;
                            ics[i].TargetColumnName = col.Name;
                        }
                        else
                        {
                            _ExecutionMessage = GuiManager.StringTable.Get("DataTransferCreatingColumnCancelled");
                            return false;
                        }
                    }
                    else if (_TargetLayer.Columns[ics[i].TargetColumnKey].Type == LayerColumnType.String && _TargetLayer.Columns[ics[i].TargetColumnKey].Length < length)
                    {
                        // Only string targets shorter than the computed length are widened; longer
                        // columns and non-string columns are left unchanged.
                        _TargetLayer.Columns[ics[i].TargetColumnKey].Length = length;
                    }
                }
            }
            catch
            {
                // An exception while creating or altering any column aborts the check; columns
                // created before it are undone by Execute's rollback.
                _ExecutionMessage = GuiManager.StringTable.Get("DataTransferErrorCreatingColumns");
                return false;
            }

            // Only these two modes check for string sources mapped onto non-string targets. The
            // user is warned once for all such columns and decides whether to continue; No makes
            // Execute roll back, including the columns created above.
            if ((_DataTransferMode == TransferMode.DistributeData) ||
                (_DataTransferMode == TransferMode.NextLocation))
            {
                List<ImportColumnMatching> typeErrors = new List<ImportColumnMatching>();

                for (int i = 0; i < ics.Length; i++)
                {
                    if ((_SourceLayer.Columns[ics[i].SourceColumnIndex].Type == LayerColumnType.String)
                        && (_TargetLayer.Columns[ics[i].TargetColumnKey.ToString()].Type != LayerColumnType.String))
                    {
                        typeErrors.Add(ics[i]);
                    }
                }
                if (typeErrors.Count > 0)
                {
                    if (MessageBox.Show(_DataTransferWizard,
                       GuiManager.StringTable.Get("LayerTransferTypeConversionError") + "\n"
                       + GuiManager.StringTable.Get("LayerTransferErrorWillBeZero") + "\n"
                       + GuiManager.StringTable.Get("LayerTransferAskContinue"),
                       GuiManager.StringTable.Get("LayerTransferErrorCaption"),
                       MessageBoxButtons.YesNo,
                       MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {                         
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Correct import results
        /// </summary>
        /// <param name="results"></param>
        /// <param name="ia"></param>
        private void correctResults(LayerImportResult[] results, ImportAdapter ia)
        {
            // Counts every returned result, before filtering. NotFound rows are kept unless
            // IgnoreNoMatch is set and FormatError rows unless IgnoreFormatErrors is set; any
            // other result type is dropped. When nothing remains, no dialog is shown.
            _ErrorCount = results.Length;
            List<LayerImportResult> selec = new List<LayerImportResult>();
            foreach (LayerImportResult lir in results)
            {
                if (lir.ResultType == LayerImportResultType.NotFound)
                {
                    if (!_IgnoreNoMatch)
                    {
                        selec.Add(lir);
                    }
                }
                else if (lir.ResultType == LayerImportResultType.FormatError)
                {
                    if (!_IgnoreFormatErrors)
                    {
                        selec.Add(lir);
                    }
                }
            }
            results = selec.ToArray();
            if (results.Length == 0)
            {
                return;
            }

            // These are the matchings Execute assigned to the adapter, so their source indices are
            // already the remapped ones.
            ImportColumnMatching[] cols = ia.ImportColumnMatchings;
            if (_DataTransferMode == TransferMode.Hierarchy)
            {
                // Each dialog row holds the source values of the failed row in matching order.
                // Example: with three matchings, a row is [v0, v1, v2].
                ArrayList array = new ArrayList();
                for (int i = 0; i < results.Length; i++)
                {
                    object[] arr1 = new object[cols.Length];
                    for (int j = 0; j < cols.Length; j++)
                    {
                        arr1[j] = _SourceLayer.GetValue(results[i].RowIndex, cols[j].SourceColumnIndex);
                    }
                    array.Add(arr1);
                }

                frmCorrectDataTransfer cor = new frmCorrectDataTransfer();
                cor.TargetLayer = _TargetLayer;
                cor.SourceLayer = _SourceLayer;
                cor.ImportAdapter = ia;
                cor.TransferType = TransferType.Hierarchy;
                cor.ErrorList = results;
                cor.Data = array;
                // The dialog is modal and owned by the wizard; the number of corrected rows is not
                // read back in this mode.
                cor.ShowDialog(_DataTransferWizard);
            }
            else if (_DataTransferMode == TransferMode.MatchCol)
            {
                ArrayList array = new ArrayList();
                for (int i = 0; i < results.Length; i++)
                {
                    // MatchCol rows are one entry longer: index 0 holds the failed row's value
                    // from the compare column, followed by the matched columns. Example: three
                    // matchings give [compare, v0, v1, v2].
                    object[] arr = new object[cols.Length + 1];
                    arr[0] = _SourceLayer.GetValue(results[i].RowIndex, ia.LayerCompareColumn.SourceColumnIndex);
                    for (int j = 1; j <= cols.Length; j++)
                    {
                        arr[j] = _SourceLayer.GetValue(results[i].RowIndex, cols[j - 1].SourceColumnIndex);
                    }
                    array.Add(arr);
                }
                frmCorrectDataTransfer cor = new frmCorrectDataTransfer();
                cor.TargetLayer = _TargetLayer;
                cor.SourceLayer = _SourceLayer;
                cor.ImportAdapter = ia;
                cor.TransferType = TransferType.MatchCol;
                cor.ErrorList = results;
                cor.Data = array;
                cor.ShowDialog(_DataTransferWizard);
            }
            else if (_DataTransferMode == TransferMode.ObjectsContained)
            {
                ArrayList array = new ArrayList();
                for (int i = 0; i < results.Length; i++)
                {
                    // Same row layout as Hierarchy, handed to the dialog as the PointsContained
                    // transfer type.
                    object[] arr = new object[cols.Length];
                    for (int j = 0; j < cols.Length; j++)
                    {
                        arr[j] = _SourceLayer.GetValue(results[i].RowIndex, cols[j].SourceColumnIndex);
                    }
                    array.Add(arr);
                }
                frmCorrectDataTransfer cor = new frmCorrectDataTransfer();
                cor.TargetLayer = _TargetLayer;
                cor.SourceLayer = _SourceLayer;
                cor.ImportAdapter = ia;
                cor.TransferType = TransferType.PointsContained;
                cor.ErrorList = results;
                cor.Data = array;
                cor.ShowDialog(_DataTransferWizard);
            }
            else if (_DataTransferMode == TransferMode.ContainingObjects)
            {
                ArrayList array = new ArrayList();
                for (int i = 0; i < results.Length; i++)
                {
                    object[] arr = new object[cols.Length];
                    for (int j = 0; j < cols.Length; j++)
                    {
                        arr[j] = _SourceLayer.GetValue(results[i].RowIndex, cols[j].SourceColumnIndex);
                    }
                    array.Add(arr);
                }
                frmCorrectDataTransfer cor = new frmCorrectDataTransfer();
                cor.TargetLayer = _TargetLayer;
                cor.SourceLayer = _SourceLayer;
                cor.ImportAdapter = ia;
                cor.TransferType = TransferType.ContainingObjects;
                cor.ErrorList = results;
                cor.Data = array;
                cor.ShowDialog(_DataTransferWizard);
                // The dialog's count of corrected rows feeds GetResult.
                _ErrorsCorrected = cor.Corrected;
            }
            else if (_DataTransferMode == TransferMode.StreetPoints)
            {
                ArrayList array = new ArrayList();
                for (int i = 0; i < results.Length; i++)
                {
                    object[] arr = new object[cols.Length];
                    for (int j = 0; j < cols.Length; j++)
                    {
                        arr[j] = _SourceLayer.GetValue(results[i].RowIndex, cols[j].SourceColumnIndex);
                    }
                    array.Add(arr);
                }
                frmCorrectDataTransfer cor = new frmCorrectDataTransfer();
                cor.TargetLayer = _TargetLayer;
                cor.SourceLayer = _SourceLayer;
                cor.ImportAdapter = ia;
                cor.TransferType = TransferType.StreetPoints;
                Column[] _Columns = null;
                // The dialog receives the same distribution layers and parallel data columns that
                // the street-point push used, searched again here.
                cor.TransferLayers = GetTransferLayers(out _Columns);
                cor.TransferColumns = _Columns;
                cor.ErrorList = results;
                cor.Data = array;
                cor.ShowDialog(_DataTransferWizard);
                _ErrorsCorrected = cor.Corrected;
            }
        }
        /// <summary>
        /// Transaction
        /// </summary>
        public void Commit()
        {
            // Commits first and only then saves and closes, so a target this handler opened is
            // written to storage with the committed data. A target the user already had open is
            // committed but stays open and unsaved.
            if (_TargetLayer != null)
            {
                _TargetLayer.CommitTransaction();
                if (_CloseTargetLayer)
                {
                    _TargetLayer.Save();
                    _Project.CloseResource(_TargetLayer);
                }
            }
            if (_SourceLayer != null && _CloseSourceLayer)
            {
                _Project.CloseResource(_SourceLayer);
            }
        }
        /// <summary>
        /// Transaction
        /// </summary>
        public void Rollback()
        {
            // Undoes only the target transaction; no layer is closed, so the handler can run
            // Execute again with the same layers.
            if (_TargetLayer != null)
            {
                _TargetLayer.RollbackTransaction();
            }
        }
        /// <summary>
        /// Transaction
        /// </summary>
        public void Abort()
        {
            // Rolls back and then closes whatever the setters loaded, leaving layers that were
            // already open untouched.
            Rollback();
            if (_TargetLayer != null && _CloseTargetLayer)
            {
                _Project.CloseResource(_TargetLayer);
            }
            if (_SourceLayer != null && _CloseSourceLayer)
            {
                _Project.CloseResource(_SourceLayer);
            }
        }
        /// <summary>
        /// Returns import configuration
        /// </summary>
        /// <returns></returns>
        public String GetResult()
        {
            // Builds a multi-line summary: a mode-specific headline with the source and target
            // names, the source object count, then either the error count (plus corrected rows
            // when there are any) or a no-errors line. Example: 12 errors with 5 corrected gives
            // both lines, while 0 errors gives the no-errors line. Both layers must still be set.
            StringBuilder sb = new StringBuilder();
            switch (_DataTransferMode)
            {
                case TransferMode.MatchCol:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_MatchColUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
                case TransferMode.Hierarchy:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_HierarchyUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
                case TransferMode.NextLocation:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_NextLocationUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
                case TransferMode.DistributeData:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_DistributeDataUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
                case TransferMode.ContainingObjects:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_ContainingObjectsUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
                case TransferMode.ObjectsContained:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_ObjectsContainedUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
                case TransferMode.StreetPoints:
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_StreetPointsUsed", _SourceLayer.Name, _TargetLayer.Name));
                    break;
            }
            // ObjectCount is the size of the whole source layer, not the number of rows actually
            // transferred.
            sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_SourceCount", _SourceLayer.ObjectCount));
            if (_ErrorCount > 0)
            {
                sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_Errors", _ErrorCount));
                if (_ErrorsCorrected > 0)
                {
                    sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_ErrorsCorrected", _ErrorsCorrected));
                }
            }
            else
            {
                sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_NoErrors"));
            }
            return sb.ToString();
        }
        #endregion
    }
}
