/*
 * Holds the state of a data-transfer wizard that reads rows from the clipboard, a file or an ODBC
 * source and either imports them into an existing layer or geocodes them into a point or line
 * layer. Source settings such as file name, table, encoding and DB version invalidate the matching
 * and geocode results when they change. The MatchingInvalid setter can reread the source columns
 * for the selected table. The layer properties load each assigned layer into the project and
 * remember whether they must close it on replacement. The two layer-creation methods route a new
 * layer through GeocodeLayer and record it, so choosing another target deletes it again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using System.Drawing;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui.Wizard {
    public partial class DataHandler {
        /// <summary>
        /// Error identifiers are plain string keys whose values spell the constant names in Pascal
        /// case; comparing two of them compares text, so each value must stay distinct.
        /// </summary>
        public const string ERROR_FILENOTFOUND = "ErrorFileNotFound";
        public const string ERROR_ILLEGALFILENAME = "ErrorIllegalFileName";
        public const string ERROR_OPENDB = "ErrorOpenDB";
        public const string ERROR_ACCESSDB = "ErrorAccessDB";
        public const string ERROR_NOTABLESPRESENT = "ErrorNoTablePresent";
        public const string ERROR_NODATAPRESENT = "ErrorNoDataPresent";
        public const string ERROR_CANTIMPORTINCOLUMN = "ErrorCantImportInColumn";
        public const string ERROR_NOMATCHCOL = "ErrorNoMatchCol";
        public const string ERROR_NOCOLS = "ErrorNoCols";
        public const string ERROR_CANCEL = "ErrorCancel";
        public const string ERROR_SAVEDIMPORTDOESNOTEXIST = "ErrorSavedImportDoesNotExist";
        public const string ERROR_ACCESSFILE = "ErrorAccessFile";
        public const string ERROR_INTERNAL = "ErrorInternal";
        public const string ERROR_CONCURRENCY = "ErrorConcurrency";
        public const string ERROR_XML = "ErrorXml";
        public const string ERROR_LAYERNOTFOUND = "ErrorLayerNotFound";
        public const string ERROR_COLUMNNOTFOUND = "ErrorColumnNotFound";
        public const string ERROR_INVALIDCONFIGURATION = "ErrorInvalidConfiguration";
        public const string ERROR_USERINTERRUPT = "ErrorUserInterrupt";
        public const string ERROR_PLUGININTERRUPT = "ErrorPluginInterrupt";
        public const string ERROR_FILEALLREADYOPEN = "ErrorFileAllreadyOpen";
        public const string ERROR_NOGEOCODER = "ErrorNoGeocoder";

        /// <summary>
        /// Being a const, the value 5000 is copied into every assembly that reads it, so changing
        /// it requires rebuilding those callers as well.
        /// </summary>
        public const int MAXERRORS = 5000;

        /// Getter returns true if Geocoding Layer supports additional Matchings for code recording
        /// False is returned if configured for an address geocoder.
        private bool _UseAdditionalMatchings;
        /// <summary>
        /// Decides by transfer mode. Import mode defers to the import layer, which must already be
        /// set or the call throws. Geocode mode can answer true only for a Match geocode with a
        /// match layer set. Recorded and any other mode always yield false.
        /// </summary>
        public bool SupportsAdditionalMatchings {
            get {
                if (_DataTransferMode == DataTransferMode.Import) {
                    return _Importlayer.SupportsAdditionalMatchings;
                } else if (_DataTransferMode == DataTransferMode.Geocode) {
                    if (_GeocodeType == GeocodeType.Match) {
                        if (_MatchLayer == null) {
                            return false;
                        } else {
                            return _MatchLayer.SupportsAdditionalMatchings;
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            }
        }

        public int BeginEndTransactionsCounts {
            get {
                return _beginEndTransactionCounts;
            }
            set {
                _beginEndTransactionCounts = value;
            }
        }

        private bool _CreateCounterColumn;
        public bool CreateCounterColumn {
            get { return _CreateCounterColumn; }
            set { _CreateCounterColumn = value; }
        }

        public string CounterColumnName {
            get { return _CounterColumnName; }
            set { _CounterColumnName = value; }
        }

        public string SavedImportFilename {
            get { return _SavedImportFilename; }
            set { _SavedImportFilename = value; }
        }

        /// <summary>
        /// Project that every layer setter loads into, closes in and deletes from; it must be set
        /// before any of those setters run, or they fail on null.
        /// </summary>
        private Project _Project;
        private Layer _SavedImportLayer;
        /// <summary>
        /// True when the saved-import layer was not open locally at the time it was assigned.
        /// </summary>
        private bool _SaveSavedImportLayer;
        /// <summary>
        /// True only when this handler loaded the saved-import layer itself; tells the setter to
        /// close it when the property is replaced or cleared.
        /// </summary>
        private bool _CloseSavedImportLayer;
        /// <summary>
        /// When true, clearing SavedImportLayer to null also removes the layer from the project.
        /// </summary>
        private bool _DeleteSavedImportLayer;
        private bool _InsertSavedImportLayer;
        private Layer SavedImportLayer {
            get {
                return _SavedImportLayer;
            }
            // Setting this property to a different layer first closes the layer it held, but only
            // when this handler loaded it itself. A layer that was already open locally is never closed here.
            set {
                // close old savedimportlayer if not used near
                if (_SavedImportLayer != null && _SavedImportLayer != value) {
                    if (_CloseSavedImportLayer) {
                        _Project.CloseResource(_SavedImportLayer);
                        _CloseSavedImportLayer = false;
                    }
                }
                // A layer that is not open locally gets loaded into the project, and it is closed
                // again when the property is next set to another layer. If loading fails, an InternalError
                // exception is thrown. In that case the new layer is already stored, while the old
                // one has already been closed.
                if (_SavedImportLayer != value) {
                    // Storing happens only for a non-null value; assigning null falls through to
                    // the clearing block below.
                    if (value != null) {
                        _SavedImportLayer = value;
                        if (_SavedImportLayer != null) {
                            // A layer that is already open locally is used as it is: it is neither
                            // loaded nor marked for closing.
                            if (_SavedImportLayer.IsLocalOpen) {
                                _SaveSavedImportLayer = false;
                            } else {
                                _SaveSavedImportLayer = true;
                                if (_Project.LoadResource(_SavedImportLayer)) {
                                    _CloseSavedImportLayer = true;
                                } else {
                                    throw new RegioApplicationException(ExceptionReason.InternalError, "Unable to load Layer " + _SavedImportLayer.Name);
                                }
                            }
                        }
                    }
                }
                // Assigning null has already run the close step at the top, so a self-loaded layer
                // is closed before it is deleted here.
                if (value == null) {
                    if (_DeleteSavedImportLayer) {
                        _Project.DeleteResource(_SavedImportLayer);
                    }
                    _SavedImportLayer = null;
                }
            }
        }
#pragma warning disable 0169
        private bool _SavedImportTransactionRunning;
#pragma warning restore 0169

        /// <summary>Import or Geocode</summary>
        public DataTransferMode TransferMode {
            // Only a real change invalidates the results; assigning the current mode again leaves
            // matching and geocoding untouched. Setting MatchingInvalid may also reread the source
            // columns, as its setter describes.
            set {
                if (_DataTransferMode != value) {
                    _DataTransferMode = value;
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
            }
            get {
                return _DataTransferMode;
            }
        }

        public bool UseAdditionalMatchings {
            get { return _UseAdditionalMatchings; }
            set { _UseAdditionalMatchings = value; }
        }

        /// <summary>
        /// Import never geocodes and Geocode always does; any other mode, such as Recorded, falls
        /// back to the _RecordedGeocode flag.
        /// </summary>
        public bool DoGeocode {
            get {
                if (_DataTransferMode == DataTransferMode.Import) {
                    return false;
                } else if (_DataTransferMode == DataTransferMode.Geocode) {
                    return true;
                } else {
                    return _RecordedGeocode;
                }
            }
        }

        /// <summary>
        /// Written through TransferMode so that every change of mode also invalidates matching and
        /// geocode results.
        /// </summary>
        private DataTransferMode _DataTransferMode;

        private Layer _Importlayer;
        /// <summary>
        /// True when the import layer was not open locally at the time it was assigned.
        /// </summary>
        private bool _SaveImportLayer;
        /// <summary>
        /// Marks that the handler must close the current import layer when it is replaced.
        /// </summary>
        private bool _CloseImportLayer;
        /// <summary>Layer to Import into</summary>
        public Layer ImportLayer {
            // Unlike SavedImportLayer, this setter calls LoadResource for every non-null layer,
            // including one already open locally, so the close flag is set whenever loading
            // succeeds. The old layer is closed before the new one is stored. If loading fails,
            // the exception leaves the new layer stored.
            set {
                if (_Importlayer != value) {
                    if (_Importlayer != null) {
                        if (_CloseImportLayer) {
                            _Project.CloseResource(_Importlayer);
                            _CloseImportLayer = false;
                        }
                    }
                    _Importlayer = value;
                    if (_Importlayer != null) {
                        if (_Importlayer.IsLocalOpen) {
                            _SaveImportLayer = false;
                        } else {
                            _SaveImportLayer = true;
                        }
                        if (_Project.LoadResource(_Importlayer)) {
                            _CloseImportLayer = true;
                        } else {
                            throw new RegioApplicationException(ExceptionReason.InternalError, "Unable to load Layer " + _Importlayer.Name);
                        }
                    }
                    // Only the matching is flagged invalid here; GeocodeInvalid keeps its current
                    // value.
                    MatchingInvalid = true;
                }
            }
            get {
                return _Importlayer;
            }
        }

        private Layer _GeocodeLayer;
        private bool _SaveGeocodeLayer;
        private bool _CloseGeocodeLayer;
        /// <summary>Layer to Geocode into</summary>
        public Layer GeocodeLayer {
            // The order is: close the old target if this handler loaded it, store the new one,
            // drop a previously created layer, then load the new target. As with ImportLayer, even
            // a locally open layer is loaded and flagged for closing. A failed load throws after
            // the new layer is already stored.
            set {
                if (_GeocodeLayer != value) {
                    // close old geocode layer if not used near
                    if (_GeocodeLayer != null) {
                        if (_CloseGeocodeLayer) {
                            _Project.CloseResource(_GeocodeLayer);
                            _CloseGeocodeLayer = false;
                        }
                    }
                    _GeocodeLayer = value;
                    // A layer made by SetNewPointLayer or SetNewLineLayer lives only while it
                    // stays the target. For example, after creating layer A, choosing existing
                    // layer B first closes A and then deletes A from the project. Assigning null
                    // deletes it the same way.
                    if (
                        _GeocodeLayer != _CreatedLayer
                        && _CreatedLayer != null
                    ) {
                        _Project.DeleteResource(_CreatedLayer);
                        _CreatedLayer = null;
                    }
                    if (_GeocodeLayer != null) {
                        if (_GeocodeLayer.IsLocalOpen) {
                            _SaveGeocodeLayer = false;
                        } else {
                            _SaveGeocodeLayer = true;
                        }
                        if (_Project.LoadResource(_GeocodeLayer)) {
                            _CloseGeocodeLayer = true;
                        } else {
                            throw new RegioApplicationException(ExceptionReason.InternalError, "Unable to load Layer " + _GeocodeLayer.Name);
                        }
                    }
                    // Both flags are raised because the target layer affects the column matching
                    // as well as the geocoding.
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
            }
            get {
                return _GeocodeLayer;
            }
        }

        /// <summary>
        /// True when the target is the layer this handler created. It is also true when both are
        /// null, as before any target is chosen.
        /// </summary>
        public bool GeocodeLayerIsNewLayer {
            get {
                if (_GeocodeLayer == _CreatedLayer) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Per-run tallies of row outcomes, exposed by the counter properties below; their
        /// accessors apply no bounds and no reset logic.
        /// </summary>
        private int _MatchedRowCount;
        private int _NotFoundRowCount;
        private int _FormatErrorCount;
        private int _ManuallyCorrectedCount;
        private int _AdditionalMatchCount;
        private bool _TextImportTooManyErrors;

        private bool _Cancelled;
        /// <summary>
        /// Layer created by SetNewPointLayer or SetNewLineLayer. The GeocodeLayer setter deletes it
        /// once it is no longer the target, and GeocodeLayerIsNewLayer compares against it.
        /// </summary>
        private Layer _CreatedLayer;

        internal Project Project {
            get {
                return _Project;
            }
        }

        private GuiManager _GuiManager;
        private bool _ImportTransactionRunning;
        private bool _GeocodeTransactionRunning;
        private Control _Control;
        private bool _ForceSquareBrackets;

        public int MatchedRowCount {
            get {
                return _MatchedRowCount;
            }
            set {
                _MatchedRowCount = value;
            }
        }

        public int NotFoundRowCount {
            get {
                return _NotFoundRowCount;
            }
            set {
                _NotFoundRowCount = value;
            }
        }

        public int FormatErrorCount {
            get {
                return _FormatErrorCount;
            }
            set {
                _FormatErrorCount = value;
            }
        }

        internal int ManuallyCorrectedCount {
            get {
                return _ManuallyCorrectedCount;
            }
            set {
                _ManuallyCorrectedCount = value;
            }
        }

        internal int AdditionalMatchCount {
            get {
                return _AdditionalMatchCount;
            }
            set {
                _AdditionalMatchCount = value;
            }
        }

        /// <summary>
        /// Read-only view of _UpdatedRecords; without a setter, the tally cannot be changed through
        /// this property.
        /// </summary>
        internal int UpdateOnGeocodeCount {
            get {
                return _UpdatedRecords;
            }
        }

        /// <summary>Cancelled flag</summary>
        public bool Cancelled {
            set {
                _Cancelled = value;
            }
            get {
                return _Cancelled;
            }
        }

        string _ErrorFilePath;

        /// <summary>Path macht aus no match objects to file</summary>
        public string ErrorFilePath {
            set {
                _ErrorFilePath = value;
            }
            get {
                return _ErrorFilePath;
            }
        }

        /// <summary>
        /// Display name of the current source. The clipboard gets a localized label. ODBC and OleDb
        /// files give the selected table, other files give the file name, and any other source type
        /// gives a single space rather than an empty string.
        /// </summary>
        public string SourceName {
            get {
                switch (_DataSourceType) {
                    case DataSourceType.Clipboard:
                        return GuiManager.StringTable.Get("Clipboard");
                    case DataSourceType.ODBC:
                        return _SelectedTable;
                    case DataSourceType.File:
                        if (_FileType == FileType.OleDb) {
                            return _SelectedTable;
                        } else {
                            return _DataSourceFileName;
                        }
                    default:
                        return " ";
                }
            }
        }

        DataSourceType _DataSourceType;
        public DataSourceType DataSourceType {
            // The type is stored before the flags are raised, so the MatchingInvalid setter sees
            // the new type. For Clipboard it then skips the column reload.
            set {
                if (_DataSourceType != value) {
                    _DataSourceType = value;
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
                // Clipboard data is fetched on every assignment of Clipboard, even when the type
                // was already Clipboard, so assigning it again reads the clipboard again.
                if (_DataSourceType == DataSourceType.Clipboard) {
                    getClipboardData();
                }
            }
            get {
                return _DataSourceType;
            }
        }

        public FileType FileType {
            get {
                return _FileType;
            }
        }

        public int DBaseVersion {
            set {
                // A different dBase version invalidates both results; the same version again does
                // nothing.
                if (_DBaseVersion != value) {
                    _DBaseVersion = value;
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
            }
            get {
                return _DBaseVersion;
            }
        }

        public string DataSourceFileName {
            set {
                // Compared by string value. A new file name does not reread the preview lines;
                // within these accessors only the Encoding setter does that.
                if (_DataSourceFileName != value) {
                    _DataSourceFileName = value;
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
            }
            get {
                return _DataSourceFileName;
            }
        }

        /// <summary>
        /// Connection shared by the source readers; CloseConnection closes it if open and drops the
        /// reference.
        /// </summary>
        private IDbConnection _Connection;

        /// <summary>Avaliable Sheets (from Excel) or Tables (from Access)</summary>
        public string[] Tables {
            // Each call copies the _Tables list into a new string array, so changing the returned
            // array leaves the list alone. The cast throws if the list holds a non-string element.
            get {
                return
                    (string[])_Tables.ToArray(typeof(string));
            }
        }

        /// <summary>Selected Table</summary>
        public string SelectedTable {
            // The new table name is stored before MatchingInvalid is raised, so a column reload
            // triggered there reads the columns of the newly selected table.
            set {
                if (_SelectedTable != value) {
                    _SelectedTable = value;
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
            }
            get {
                return _SelectedTable;
            }
        }

        SourceColumnWrapper[] _SourceColumns;
        /// <summary>Available columns in table to import</summary>
        public SourceColumnWrapper[] SourceColumns {
            // Every column in the new array is reset to unmatched before invalidation; a null
            // array throws in the loop, after the field has already been assigned. If
            // MatchingInvalid was false and the source is neither a DB file nor the clipboard,
            // raising it replaces the just-assigned array with columns reread from the selected
            // table.
            set {
                if (_SourceColumns != value) {
                    _SourceColumns = value;
                    foreach (SourceColumnWrapper col in _SourceColumns) {
                        col.Matched = false;
                    }
                    MatchingInvalid = true;
                    GeocodeInvalid = true;
                }
            }
            get {
                return _SourceColumns;
            }
        }

        internal IDbConnection Connection {
            get {
                return _Connection;
            }
        }

        private string _initialOdbcConnectionString;
        private string _OdbcConnectionStringWithPassword;
        internal string OdbcConnectionStringWithPassword {
            get {
                return _OdbcConnectionStringWithPassword;
            }
        }

        public string[] PreviewLines {
            set {
                _PreviewLines = value;
            }
            get {
                return _PreviewLines;
            }
        }

        /// <summary>Character encoding (files only)</summary>
        public System.Text.Encoding Encoding {
            // Ignored entirely for clipboard sources. For other sources a different encoding
            // rereads the preview lines with it before the results are invalidated.
            set {
                if (_DataSourceType != DataSourceType.Clipboard) {
                    if (_Encoding != value) {
                        _Encoding = value;
                        readPreviewLines(_Encoding);
                        MatchingInvalid = true;
                        GeocodeInvalid = true;
                    }
                }
            }
            get {
                return _Encoding;
            }
        }

        string[] _ClipboardLines;
        public string[] ClipboardLines {
            get {
                return _ClipboardLines;
            }
        }

        bool _UseFixedWidth;
        /// <summary>Specifies if text is fixed width or separated</summary>
        public bool UseFixedWidth {
            // These text-format setters write _MatchingInvalid and _GeocodeInvalid directly
            // instead of going through the MatchingInvalid setter. A change here therefore never
            // triggers the source-column reload that the other setters can cause.
            set {
                if (_UseFixedWidth != value) {
                    _UseFixedWidth = value;
                    _MatchingInvalid = true;
                    _GeocodeInvalid = true;
                }
            }
            get {
                return _UseFixedWidth;
            }
        }

        /// <summary>Markers around Text</summary>
        public char TextMarker {
            // Same direct flag write as UseFixedWidth, so changing the text marker rereads no
            // columns.
            set {
                if (_TextMarker != value) {
                    _TextMarker = value;
                    _MatchingInvalid = true;
                    _GeocodeInvalid = true;
                }
            }
            get {
                return _TextMarker;
            }
        }

        /// <summary>Separator token</summary>
        public char Separator {
            // Same direct flag write as UseFixedWidth, so changing the separator rereads no
            // columns.
            set {
                if (_Separator != value) {
                    _Separator = value;
                    _MatchingInvalid = true;
                    _GeocodeInvalid = true;
                }
            }
            get {
                return _Separator;
            }
        }

        /// <summary>If first line is column header or data</summary>
        public bool FirstLineIsColumnHeader {
            // Same direct flag write as UseFixedWidth, so switching header handling rereads no
            // columns.
            set {
                if (_FirstLineIsColumnHeader != value) {
                    _FirstLineIsColumnHeader = value;
                    _MatchingInvalid = true;
                    _GeocodeInvalid = true;
                }
            }
            get {
                return _FirstLineIsColumnHeader;
            }
        }

        SortedList _ColumnIndices;
        /// <summary>Column Positions of fixed width columns</summary>
        public SortedList ColumnIndices {
            // Compared by reference, so editing the same SortedList in place leaves the results
            // valid; only assigning a different instance raises the flags.
            set {
                if (_ColumnIndices != value) {
                    _ColumnIndices = value;
                    _MatchingInvalid = true;
                    _GeocodeInvalid = true;
                }
            }
            get {
                return _ColumnIndices;
            }
        }

        /// <summary>
        /// Twenty-six default headers, NumberA through NumberZ, fetched from the string table when
        /// each instance is created.
        /// </summary>
        string[] _ColumnHeaders = { 
            GuiManager.StringTable.Get("NumberA"),
            GuiManager.StringTable.Get("NumberB"),
            GuiManager.StringTable.Get("NumberC"),
            GuiManager.StringTable.Get("NumberD"),
            GuiManager.StringTable.Get("NumberE"),
            GuiManager.StringTable.Get("NumberF"),
            GuiManager.StringTable.Get("NumberG"),
            GuiManager.StringTable.Get("NumberH"),
            GuiManager.StringTable.Get("NumberI"),
            GuiManager.StringTable.Get("NumberJ"),
            GuiManager.StringTable.Get("NumberK"),
            GuiManager.StringTable.Get("NumberL"),
            GuiManager.StringTable.Get("NumberM"),
            GuiManager.StringTable.Get("NumberN"),
            GuiManager.StringTable.Get("NumberO"),
            GuiManager.StringTable.Get("NumberP"),
            GuiManager.StringTable.Get("NumberQ"),
            GuiManager.StringTable.Get("NumberR"),
            GuiManager.StringTable.Get("NumberS"),
            GuiManager.StringTable.Get("NumberT"),
            GuiManager.StringTable.Get("NumberU"),
            GuiManager.StringTable.Get("NumberV"),
            GuiManager.StringTable.Get("NumberW"),
            GuiManager.StringTable.Get("NumberX"),
            GuiManager.StringTable.Get("NumberY"),
            GuiManager.StringTable.Get("NumberZ"),
        };
        /// <summary>
        /// Replacing the headers stores the array as given and raises no invalidation flag.
        /// </summary>
        public string[] ColumnHeaders {
            set {
                _ColumnHeaders = value;
            }
            get {
                return _ColumnHeaders;
            }
        }

        /// <summary>List of matchings of <see cref="ImportColumnMatching"/></summary>
        private ImportColumnMatching[] _Matching;
        /// <summary>
        /// Stored as given, with no copy and no invalidation of results.
        /// </summary>
        public ImportColumnMatching[] Matching {
            set {
                _Matching = value;
            }
            get {
                return _Matching;
            }
        }

        /// <summary>Column in said layer for geocoding</summary>
        ImportColumnMatching _CompareColumn;
        /// <summary>Column in said layer for importing</summary>
        public ImportColumnMatching CompareColumn {
            // An index of -1 means no source column: the value is stored and CompareAsText keeps
            // its previous value. Otherwise text comparison is chosen only when both the source
            // column and the target column are String. For example, a String source against any
            // non-String target gives false. A null value or an unset column array throws.
            set {
                _CompareColumn = value;
                if (_CompareColumn.SourceColumnIndex == -1) {
                    return;
                }
                if (
                    _SourceColumns[_CompareColumn.SourceColumnIndex].ColumnType != LayerColumnType.String
                    || _CompareColumn.TargetColumnType != LayerColumnType.String
                ) {
                    _CompareAsText = false;
                } else {
                    _CompareAsText = true;
                }
            }
            get {
                return _CompareColumn;
            }
        }

        public string MatchingErrorColName {
            get {
                return _MatchingErrorColName;
            }
        }

        /// <summary>
        /// Acts only when the value actually changes. DB files and the clipboard keep their
        /// columns. For other sources, a false-to-true change rereads the columns of the selected
        /// table, but only if columns were already loaded. Once the flag is true, further
        /// invalidating setters reread nothing until something sets it back to false.
        /// </summary>
        public bool MatchingInvalid {
            get {
                return _MatchingInvalid;
            }
            set {
                if (_MatchingInvalid != value) {
                    _MatchingInvalid = value;
                    if (_DataSourceType == DataSourceType.File) {
                        if (_FileType == FileType.DB) {
                            return;
                        }
                    }
                    if (_DataSourceType == DataSourceType.Clipboard) {
                        return;
                    }
                    // reset columns if changed
                    if (_SourceColumns != null) {
                        if (value) {
                            _SourceColumns = GetSourceColumns(_SelectedTable);
                        }
                    }
                }
            }
        }

        SymeLor.GeoMarketing.Api.LayerImportMatching _MatchType;
        public SymeLor.GeoMarketing.Api.LayerImportMatching MatchType {
            set {
                _MatchType = value;
            }
            get {
                return _MatchType;
            }
        }

        bool _SkipUnmatched;
        public bool SkipUnmatched {
            set {
                _SkipUnmatched = value;
            }
            get {
                return _SkipUnmatched;
            }
        }

        bool _SkipFormatError;
        public bool SkipFormatError {
            set {
                _SkipFormatError = value;
            }
            get {
                return _SkipFormatError;
            }
        }

        /// <summary>
        /// Also overwritten by the CompareColumn, SourceStartMatchColumn and SourceEndMatchColumn
        /// setters; whichever of these is assigned last decides the value.
        /// </summary>
        public bool CompareAsText {
            set {
                _CompareAsText = value;
            }
            get {
                return _CompareAsText;
            }
        }

        int _CutDigits;
        public int CutDigits {
            set {
                _CutDigits = value;
            }
            get {
                return _CutDigits;
            }
        }

        /// <summary>
        /// Read by SupportsAdditionalMatchings and by the layer-creation methods for the
        /// projection; setting it invalidates nothing.
        /// </summary>
        SymeLor.GeoMarketing.Api.Layer _MatchLayer;
        public SymeLor.GeoMarketing.Api.Layer MatchLayer {
            set {
                _MatchLayer = value;
            }
            get {
                return _MatchLayer;
            }
        }

        SymeLor.GeoMarketing.Api.ImportColumnMatching _LayerMatchColumn;
        public SymeLor.GeoMarketing.Api.ImportColumnMatching LayerMatchColumn {
            set {
                _LayerMatchColumn = value;
            }
            get {
                return _LayerMatchColumn;
            }
        }

        SourceColumnWrapper _SourceStartMatchColumn;
        /// <summary>
        /// Null clears the column without touching CompareAsText. Otherwise the wrapper's index
        /// looks up the entry in the current _SourceColumns rather than using the wrapper's own
        /// type, so the index must fit the current array. Unlike CompareColumn, only the source
        /// type is checked: a String column gives true.
        /// </summary>
        public SourceColumnWrapper SourceStartMatchColumn {
            set {
                _SourceStartMatchColumn = value;
                if (_SourceStartMatchColumn == null) {
                    return;
                }
                _CompareAsText = (_SourceColumns[_SourceStartMatchColumn.SourceColumnIndex].ColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.String);
            }
            get {
                return _SourceStartMatchColumn;
            }
        }

        SourceColumnWrapper _SourceEndMatchColumn;
        /// <summary>
        /// Same rule as the start column. Assigning the end column after the start column lets the
        /// end column's type decide CompareAsText.
        /// </summary>
        public SourceColumnWrapper SourceEndMatchColumn {
            set {
                _SourceEndMatchColumn = value;
                if (_SourceEndMatchColumn == null) {
                    return;
                }
                _CompareAsText = (_SourceColumns[_SourceEndMatchColumn.SourceColumnIndex].ColumnType == SymeLor.GeoMarketing.Api.LayerColumnType.String);
            }
            get {
                return _SourceEndMatchColumn;
            }
        }

        /// <summary>
        /// The coordinate and address column holders from here on are plain stores with no
        /// validation and no invalidation of results.
        /// </summary>
        SourceColumnWrapper _SourceStartXColumn;
        public SourceColumnWrapper SourceStartXColumn {
            set {
                _SourceStartXColumn = value;
            }
            get {
                return _SourceStartXColumn;
            }
        }

        SourceColumnWrapper _SourceStartYColumn;
        public SourceColumnWrapper SourceStartYColumn {
            set {
                _SourceStartYColumn = value;
            }
            get {
                return _SourceStartYColumn;
            }
        }

        SourceColumnWrapper _SourceEndXColumn;
        public SourceColumnWrapper SourceEndXColumn {
            set {
                _SourceEndXColumn = value;
            }
            get {
                return _SourceEndXColumn;
            }
        }

        SourceColumnWrapper _SourceEndYColumn;
        public SourceColumnWrapper SourceEndYColumn {
            set {
                _SourceEndYColumn = value;
            }
            get {
                return _SourceEndYColumn;
            }
        }

        SourceColumnWrapper _SourceStartStreet;
        public SourceColumnWrapper SourceStartStreet {
            set {
                _SourceStartStreet = value;
            }
            get {
                return _SourceStartStreet;
            }
        }
        SourceColumnWrapper _SourceStartZip;
        public SourceColumnWrapper SourceStartZip {
            set {
                _SourceStartZip = value;
            }
            get {
                return _SourceStartZip;
            }
        }
        SourceColumnWrapper _SourceStartCity;
        public SourceColumnWrapper SourceStartCity {
            set {
                _SourceStartCity = value;
            }
            get {
                return _SourceStartCity;
            }
        }
        SourceColumnWrapper _SourceEndStreet;
        public SourceColumnWrapper SourceEndStreet {
            set {
                _SourceEndStreet = value;
            }
            get {
                return _SourceEndStreet;
            }
        }
        SourceColumnWrapper _SourceEndZip;
        public SourceColumnWrapper SourceEndZip {
            set {
                _SourceEndZip = value;
            }
            get {
                return _SourceEndZip;
            }
        }
        SourceColumnWrapper _SourceEndCity;
        public SourceColumnWrapper SourceEndCity {
            set {
                _SourceEndCity = value;
            }
            get {
                return _SourceEndCity;
            }
        }

        public int CityQuality {
            set {
                _CityQuality = value;
            }
            get {
                return _CityQuality;
            }
        }

        public int StreetQuality {
            set {
                _StreetQuality = value;
            }
            get {
                return _StreetQuality;
            }
        }

        public bool SaveQualityInLayer {
            set {
                _SaveQualityInLayer = value;
            }
            get {
                return _SaveQualityInLayer;
            }
        }

        public bool SaveGCAddressInLayer {
            set {
                _SaveGCAddressInLayer = value;
            }
            get {
                return _SaveGCAddressInLayer;
            }
        }

        SymeLor.GeoMarketing.Api.Geocoding.IAddressLocator[] _Geocoders;
        public SymeLor.GeoMarketing.Api.Geocoding.IAddressLocator[] Geocoders {
            get {
                return _Geocoders;
            }
            set {
                _Geocoders = value;
            }
        }

        /// <summary>
        /// The setter writes only _GeocodeType, mapping false to Coordinates. In Recorded mode the
        /// getter reads _RecordedGeocodeType instead, so a value set here does not show up when
        /// read back in that mode.
        /// </summary>
        [Obsolete("Supporting address geocoder now, use GeocodeType instead")]
        public bool UseMatchLayer {
            set {
                if (value) {
                    _GeocodeType = GeocodeType.Match;
                } else {
                    _GeocodeType = GeocodeType.Coordinates;
                }
            }
            get {
                if (_DataTransferMode == DataTransferMode.Recorded) {
                    return (_RecordedGeocodeType == GeocodeType.Match);
                } else {
                    return (_GeocodeType == GeocodeType.Match);
                }
            }
        }

        GeocodeType _GeocodeType;
        // RecordedGeocode added for handling recorded values which use FromMatchLayer
        private bool _RecordedGeocode;
        private GeocodeType _RecordedGeocodeType;
        /// <summary>
        /// The setter always writes the live type, but the getter returns the recorded type in
        /// Recorded mode, so setting and reading back can differ there.
        /// </summary>
        public GeocodeType GeocodeType {
            set {
                _GeocodeType = value;
            }
            get {
                if (_DataTransferMode == DataTransferMode.Recorded) {
                    return _RecordedGeocodeType;
                } else {
                    return _GeocodeType;
                }
            }
        }

        string _GeocoderProjectKey;
        public string GeocoderProjectKey {
            get {
                return _GeocoderProjectKey;
            }
            set {
                _GeocoderProjectKey = value;
            }
        }
        /// <summary>
        /// Starts from the file-name part of the geocoder's project name; for example,
        /// Path.GetFileName turns "data\\areas\\north.prj" into "north.prj". A ProjectKey metadata
        /// entry replaces that fallback when present. The locator, its internal geocoder and its
        /// project must all be non-null.
        /// </summary>
        public void SetGeocoderProjectKey(IAddressLocator ial) {
            string key = System.IO.Path.GetFileName(ial.InternalGeocoder.Project.Name); // fallback, old form
            if (ial.InternalGeocoder.Project.Metadata.ContainsKey("ProjectKey")) { // projectkey in some cases not set
                key = ial.InternalGeocoder.Project.Metadata["ProjectKey"];
            }
            _GeocoderProjectKey = key;
        }
        int _UpdatedRecords;

        /// <summary>
        /// Plain flag with no side effects, unlike MatchingInvalid, whose setter can reread source
        /// columns.
        /// </summary>
        public bool GeocodeInvalid {
            get {
                return _GeocodeInvalid;
            }
            set {
                _GeocodeInvalid = value;
            }
        }
        bool _UpdateOnGeocode;

        public bool UpdateOnGeocode {
            set {
                _UpdateOnGeocode = value;
            }
            get {
                return _UpdateOnGeocode;
            }
        }

        public bool UpdateExistingData {
            set {
                _UpdateExistingData = value;
            }
            get {
                return _UpdateExistingData;
            }
        }

        bool _RemoveUnupdatedObjects;

        public bool RemoveUnupdatedObjects {
            set {
                _RemoveUnupdatedObjects = value;
            }
            get {
                return _RemoveUnupdatedObjects;
            }
        }

        public bool RepositionUpdatedObjects {
            set {
                _RepositionUpdatedObjects = value;
            }
            get {
                return _RepositionUpdatedObjects;
            }
        }

        public ImportColumnMatching ExtendedGcCompareColumn {
            get {
                return _ExtendedGcCompareColumn;
            }
            set {
                _ExtendedGcCompareColumn = value;
            }
        }


        bool _CreateTimestampColumns;
        public bool CreateTimestampColumns {
            get {
                return _CreateTimestampColumns;
            }
            set {
                _CreateTimestampColumns = value;
            }
        }

        public string CreateTimestampColumnKey {
            get {
                return _CreateTimestampColumnKey;
            }
            set {
                _CreateTimestampColumnKey = value;
            }
        }


        public string UpdateTimestampColumnKey {
            get {
                return _UpdateTimestampColumnKey;
            }
            set {
                _UpdateTimestampColumnKey = value;
            }
        }


        public string CreateTimestampColumnName {
            get {
                return _CreateTimestampColumnName;

            }
            set {
                _CreateTimestampColumnName = value;
            }
        }

        public string UpdateTimestampColumnName {
            get {
                return _UpdateTimestampColumnName;
            }
            set {
                _UpdateTimestampColumnName = value;
            }
        }

        BaseWizard _Wizard;
        IImportProgress _ImportProgress;

        bool _saveOnlySourceDataToErrorFile = false;

        DataSet _importFailures;
        ArrayList _importErrors;

        ImportAdapter _PreviousExecutionImportAdapter;

        /// <summary>Close the connection to Access or DB file</summary>
        public void CloseConnection() {
            if (_Connection != null) {
                if (_Connection.State == ConnectionState.Open) {
                    _Connection.Close();
                }
                _Connection = null;
            }
        }

        /// <summary>Get all Layers of the Project</summary>
        /// <returns></returns>
        public Layer[] GetAllLayers() {
            // Copies the project's layers into a new array and sorts only that copy with
            // LayerComparer; the project's own list keeps its order.
            Layer[] ret = new Layer[_Project.Layers.Count];
            for (int i = 0; i < _Project.Layers.Count; i++) {
                ret[i] = _Project.Layers[i];
            }
            Array.Sort(ret, new LayerComparer());
            return ret;
        }

        /// <summary>Get all Point- and Line Layers of the Project</summary>
        /// <returns></returns>
        public object[] GetPointAndLineLayers() {
            // Returns a mixed object array: two localized entries for a new point layer and a new
            // line layer sit at indices 0 and 1, followed by the sorted existing point and line
            // layers. For example, one point layer plus one layer of another type yields three
            // entries. Callers must tell strings from layers by type or index.
            List<Layer> temp = new List<Layer>();
            foreach (Layer layer in _Project.Layers) {
                if (layer.Type == LayerType.Point ||
                    layer.Type == LayerType.Line
                ) {
                    temp.Add(layer);
                }
            }
            temp.Sort(new LayerComparer());
            ArrayList ret = new ArrayList();
            ret.Add(GuiManager.StringTable.Get("NewPoint"));
            ret.Add(GuiManager.StringTable.Get("NewLine"));
            ret.AddRange(temp.ToArray());
            return (object[])ret.ToArray(typeof(object));
        }
        /// <summary>Create a new Point layer</summary>
        /// <param name="layername">Name of Layer</param>
        public void SetNewPointLayer(string layername) {
            // Any layer created earlier is closed and deleted here, and the fields are cleared
            // directly, so the GeocodeLayer setter below neither closes nor deletes it a second
            // time.
            if (_CreatedLayer != null) {
                _CreatedLayer.Project.CloseResource(_CreatedLayer);
                _CreatedLayer.Project.DeleteResource(_CreatedLayer);
                _CreatedLayer = null;
                _GeocodeLayer = null;
                _CloseGeocodeLayer = false;
            }
            layername = _Project.GetUniqueResourceName(layername, ProjectResourceType.Layer);
            // Going through the property loads the new layer, flags it for closing and invalidates
            // results. Because _CreatedLayer is null at this point, the setter's delete step is
            // skipped. If loading throws, _CreatedLayer stays null.
            GeocodeLayer = _Project.NewLayer(layername, LayerType.Point, null);
            // The projection comes from the match layer when match geocoding is active, otherwise
            // from the activated map; when neither applies, it is left as NewLayer produced it.
            if (MatchLayer != null && GeocodeType == GeocodeType.Match) {
                GeocodeLayer.DefaultProjection = MatchLayer.DefaultProjection;
            } else if (GuiComponentAccessor.Instance.ActivatedMap != null) {
                GeocodeLayer.DefaultProjection = GuiComponentAccessor.Instance.ActivatedMap.Projection;
            }
            // Recorded last; from now on, choosing another geocode layer closes and deletes this
            // one.
            _CreatedLayer = _GeocodeLayer;
        }
        /// <summary>Create a new Line layer</summary>
        /// <param name="layername">Name of Layer</param>
        public void SetNewLineLayer(string layername) {
            // Unlike SetNewPointLayer, this method neither makes the name unique nor clears a
            // previously created layer first. That layer is still deleted by the GeocodeLayer
            // setter, because it differs from the new target. The projection is copied from any
            // set match layer, whatever the geocode type.
            GeocodeLayer = _Project.NewLayer(layername, LayerType.Line, null);
            if (MatchLayer != null) {
                GeocodeLayer.DefaultProjection = MatchLayer.DefaultProjection;
            }
            _CreatedLayer = _GeocodeLayer;
        }
    }
}
