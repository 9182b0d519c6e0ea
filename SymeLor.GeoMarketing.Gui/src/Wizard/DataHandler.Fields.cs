using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// The state DataHandler keeps between the wizard steps (or the QuickStart tasks) and the run:
    /// the source, its text layout, the geocode settings and the results of the last run; the
    /// constructors and the helpers that open a source and read its columns.
    /// </summary>
    public partial class DataHandler
    {
        /// <summary>Lines of a text source shown in a preview and used to guess its layout.</summary>
        private const int PREVIEWLINECOUNT = 10;

        // source
        private string _DataSourceFileName;
        private FileType _FileType;
        private ArrayList _Tables = new ArrayList();
        private string _SelectedTable;
        private int _DBaseVersion;
        private string _SQLIdentifierQuote;
        private string _SQLIdentifierPrefix = "[";
        private string _SQLIdentifierSuffix = "]";
        private string _MatchingErrorColName;

        // text layout
        private string[] _PreviewLines;
        private System.Text.Encoding _Encoding = System.Text.Encoding.Default;
        private char _TextMarker = '"';
        private char _Separator = ';';
        private bool _FirstLineIsColumnHeader = true;

        // state of the steps
        private bool _MatchingInvalid = true;
        private bool _GeocodeInvalid = true;
        private bool _CompareAsText;

        // geocoding
        private int _CityQuality;
        private int _StreetQuality;
        private bool _SaveQualityInLayer;
        private bool _SaveGCAddressInLayer;
        private bool _UpdateExistingData;
        private bool _RepositionUpdatedObjects;
        private ImportColumnMatching _ExtendedGcCompareColumn;
        private string _CreateTimestampColumnKey;
        private string _UpdateTimestampColumnKey;
        private string _CreateTimestampColumnName;
        private string _UpdateTimestampColumnName;
        private string _CounterColumnName;
        private string _SavedImportFilename;
        // nested Begin/End pairs of the import adapter that end its transaction (its own default: 1)
        private int _beginEndTransactionCounts = 1;

        // run and result
        private bool _showErrorListAfterImport = true;
        private bool _insertGeocodedLayerIntoActiveMap = true;
        private List<RenamedColumnsListEntry> _renamedColumns = new List<RenamedColumnsListEntry>();

        /// <summary>
        /// A handler that inserts a geocoded layer into the active map of the main window.
        /// </summary>
        internal DataHandler(Project project, Control control)
            : this(project, GuiManager.Instance, control)
        {
        }

        /// <param name="guiManager">null: a geocoded or recorded layer is not put into a map.</param>
        /// <param name="control">Owner of the dialogs the run shows.</param>
        internal DataHandler(Project project, GuiManager guiManager, Control control)
        {
            _Project = project;
            _GuiManager = guiManager;
            _Control = control;
            if (DialogManager.Instance != null)
                DialogManager.Instance.GetGeocoderQualitySettings(out _CityQuality, out _StreetQuality);
        }

        /// <summary>A column of the error table that got another name because its name was taken.</summary>
        public class RenamedColumnsListEntry
        {
            private string _OldName;
            private string _NewName;

            public RenamedColumnsListEntry(string oldName, string newName)
            {
                _OldName = oldName;
                _NewName = newName;
            }

            public string OldName
            {
                get { return _OldName; }
            }

            public string NewName
            {
                get { return _NewName; }
            }
        }

        /// <summary>Columns of the error table of the last run that were renamed.</summary>
        public List<RenamedColumnsListEntry> RenamedColumns
        {
            get { return _renamedColumns; }
        }

        /// <summary>The rows of the last run that failed (null when none failed).</summary>
        public DataSet ImportFailures
        {
            get { return _importFailures; }
        }

        /// <summary>The import adapter of the last run; failed rows are corrected through it.</summary>
        public ImportAdapter PreviousExecutionImportAdapter
        {
            get { return _PreviousExecutionImportAdapter; }
        }

        /// <summary>Show the failed rows in a dialog after the run.</summary>
        public bool ShowErrorListAfterImport
        {
            get { return _showErrorListAfterImport; }
            set { _showErrorListAfterImport = value; }
        }

        /// <summary>The error file gets only the source values of the failed rows.</summary>
        public bool SaveOnlySourceDataToErrorFile
        {
            get { return _saveOnlySourceDataToErrorFile; }
            set { _saveOnlySourceDataToErrorFile = value; }
        }

        public bool InsertGeocodedLayerIntoActiveMap
        {
            get { return _insertGeocodedLayerIntoActiveMap; }
            set { _insertGeocodedLayerIntoActiveMap = value; }
        }

        /// <summary>The ODBC source an ODBC import opens (InitializeDataSource).</summary>
        public string InitialOdbcConnectionString
        {
            get { return _initialOdbcConnectionString; }
            set { _initialOdbcConnectionString = value; }
        }

        /// <summary>Runs the import or geocoding without a wizard; the progress goes to the one
        /// handed over with AddExternalImportProgress.</summary>
        internal string Execute()
        {
            return Execute(null);
        }

        public void AddExternalImportProgress(IImportProgress importProgress)
        {
            _ImportProgress = importProgress;
        }

        public void RemoveExternalImportProgress()
        {
            _ImportProgress = null;
        }

        /// <summary>Ends the run with CancelledByUserException once Cancelled is set.</summary>
        private void CheckCancelled()
        {
            if (_Cancelled)
            {
                _Cancelled = false;
                throw new CancelledByUserException();
            }
        }

        /// <summary>
        /// Decimal places of a floating point column from the largest value imported into it:
        /// they grow until that value reaches 10, at least 2 and at most 15 (0.004 gives 4, 123.5
        /// gives 2).
        /// </summary>
        private int calcDecimalPlacesAfterImport(double maxValue)
        {
            int decimals = 0;
            if (maxValue > 0)
            {
                while (maxValue < 10 && decimals < 15)
                {
                    maxValue *= 10;
                    decimals++;
                }
            }
            return Math.Max(decimals, 2);
        }

        #region text sources

        /// <summary>Reads the first lines of the text file into PreviewLines.</summary>
        private void readPreviewLines(System.Text.Encoding encoding)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = getReader(_DataSourceFileName, encoding))
            {
                string line;
                while (lines.Count < PREVIEWLINECOUNT && (line = reader.ReadLine()) != null)
                    lines.Add(line);
            }
            _PreviewLines = lines.ToArray();
        }

        /// <summary>Reads the text of the clipboard into ClipboardLines (empty lines dropped) and
        /// its first lines into PreviewLines.</summary>
        private void getClipboardData()
        {
            IDataObject data = Clipboard.GetDataObject();
            if (data == null || !data.GetDataPresent(DataFormats.Text))
            {
                _ClipboardLines = new string[0];
            }
            else
            {
                string text = (string)data.GetData(DataFormats.Text, true);
                _ClipboardLines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
            _PreviewLines = new string[Math.Min(_ClipboardLines.Length, PREVIEWLINECOUNT)];
            Array.Copy(_ClipboardLines, _PreviewLines, _PreviewLines.Length);
        }

        /// <summary>
        /// Delimited text with the separator that splits every preview line into the most fields
        /// (tab, semicolon, comma or bar; more than one field), else the one set before.
        /// </summary>
        internal void QuickTextFileImport_SetDefaultSeparator()
        {
            _UseFixedWidth = false;
            if (_PreviewLines == null || _PreviewLines.Length == 0)
                return;
            int best = 1;
            foreach (char candidate in new char[] { '\t', ';', ',', '|' })
            {
                int min = int.MaxValue;
                foreach (string line in _PreviewLines)
                    min = Math.Min(min, splitLine(line, candidate, _TextMarker).Length);
                if (min > best)
                {
                    best = min;
                    _Separator = candidate;
                }
            }
            MatchingInvalid = true;
            GeocodeInvalid = true;
        }

        /// <summary>The first line holds the column names.</summary>
        internal void QuickTextFileImport_SetDefaultColumnHeaders()
        {
            _FirstLineIsColumnHeader = true;
            QuickTextFileImport_UpdateColumnHeaders();
        }

        /// <summary>Takes the column names from the first preview line again (after the encoding
        /// changed); names of the source columns follow.</summary>
        internal void QuickTextFileImport_UpdateColumnHeaders()
        {
            if (_PreviewLines == null || _PreviewLines.Length == 0 || !_FirstLineIsColumnHeader)
                return;
            string[] names = splitLine(_PreviewLines[0], _Separator, _TextMarker);
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = names[i].Trim();
                if (names[i].Length == 0)
                    names[i] = "Column " + (i + 1);
            }
            _ColumnHeaders = names;
            if (_SourceColumns != null)
            {
                foreach (SourceColumnWrapper column in _SourceColumns)
                {
                    if (column.SourceColumnIndex >= 0 && column.SourceColumnIndex < names.Length)
                        column.SourceColumnName = names[column.SourceColumnIndex];
                }
            }
        }

        /// <summary>
        /// One source column per field of the preview: named by ColumnHeaders, typed by the values
        /// of the data lines (integer, floating point in the current culture, else text).
        /// </summary>
        internal void QuickTextFileImport_SetDefaultSourceColumns()
        {
            if (_PreviewLines == null)
                return;
            List<string[]> rows = new List<string[]>();
            int count = 0;
            for (int i = 0; i < _PreviewLines.Length; i++)
            {
                string[] fields = splitLine(_PreviewLines[i], _Separator, _TextMarker);
                count = Math.Max(count, fields.Length);
                if (i > 0 || !_FirstLineIsColumnHeader)
                    rows.Add(fields);
            }
            SourceColumnWrapper[] columns = new SourceColumnWrapper[count];
            for (int i = 0; i < count; i++)
            {
                SourceColumnWrapper column = new SourceColumnWrapper();
                column.SourceColumnIndex = i;
                column.SourceColumnName = (_ColumnHeaders != null && i < _ColumnHeaders.Length) ? _ColumnHeaders[i] : "Column " + (i + 1);
                column.ColumnType = guessColumnType(rows, i);
                columns[i] = column;
            }
            SourceColumns = columns;
        }

        private static LayerColumnType guessColumnType(List<string[]> rows, int index)
        {
            bool any = false;
            bool integer = true;
            foreach (string[] row in rows)
            {
                if (index >= row.Length || row[index].Trim().Length == 0)
                    continue;
                string value = row[index].Trim();
                long l;
                double d;
                if (long.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out l))
                {
                    any = true;
                }
                else if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d))
                {
                    any = true;
                    integer = false;
                }
                else
                {
                    return LayerColumnType.String;
                }
            }
            if (!any)
                return LayerColumnType.String;
            return integer ? LayerColumnType.Integer : LayerColumnType.FloatingPoint;
        }

        #endregion

        #region database sources

        private void createAccessOleDBConnection(string fileName)
        {
            openOleDBConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName, "`", false);
        }

        private void createExcelOleDBConnection(string fileName)
        {
            openOleDBConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";" +
                                "Extended Properties=\"Excel 8.0;HDR=YES;ReadOnly=TRUE\"", "`", true);
        }

        private void createAccess2007OleDBConnection(string fileName)
        {
            openOleDBConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" +
                                "Persist Security Info=False;", "`", false);
        }

        private void createExcel2007OleDBConnection(string fileName)
        {
            openOleDBConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" +
                                "Extended Properties=\"Excel 12.0;HDR=YES;ReadOnly=TRUE\";", "", true);
        }

        /// <summary>A dBase file: the folder is the database, the file its only table.</summary>
        private void createDBaseOleDBConnection(string path, string name)
        {
            string version = _DBaseVersion == 3 ? OleDBDataSource.DBASE_III : _DBaseVersion == 4 ? OleDBDataSource.DBASE_IV : OleDBDataSource.DBASE_50;
            _Connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties=" + version);
            _Connection.Open();
            _SQLIdentifierQuote = "";
            _ForceSquareBrackets = false;
            _Tables.Clear();
            _Tables.Add(name);
            _Connection.Close();
        }

        /// <summary>Opens the OleDb source once to list its tables into Tables.</summary>
        private void openOleDBConnection(string connectionString, string identifierQuote, bool forceSquareBrackets)
        {
            OleDbConnection connection = new OleDbConnection(connectionString);
            _Connection = connection;
            connection.Open();
            _SQLIdentifierQuote = identifierQuote;
            _ForceSquareBrackets = forceSquareBrackets;
            _Tables.Clear();
            using (DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }))
            {
                foreach (DataRow row in tables.Rows)
                    _Tables.Add(row[2].ToString());
            }
            connection.Close();
        }

        /// <summary>
        /// Opens the ODBC source of InitialOdbcConnectionString (asking for a missing password) and
        /// lists its tables and views; false when there is none, the user cancels or it can't be
        /// opened.
        /// </summary>
        private bool InitOdbcImport(Control control)
        {
            if (String.IsNullOrEmpty(_initialOdbcConnectionString))
                return false;
            string connectionString = CheckForPassword(_initialOdbcConnectionString);
            if (ODBCDataSource.CheckForPasswordNeeded(connectionString))
                return false;
            try
            {
                _SQLIdentifierQuote = GetIdentifierQuote(connectionString, control);
                _OdbcConnectionStringWithPassword = connectionString;
                OdbcConnection connection = new OdbcConnection(connectionString);
                _Connection = connection;
                connection.Open();
                _Tables.Clear();
                using (DataTable tables = connection.GetSchema("Tables"))
                {
                    foreach (DataRow row in tables.Rows)
                    {
                        string type = Convert.ToString(row["TABLE_TYPE"]);
                        if (type == "TABLE" || type == "VIEW")
                            _Tables.Add(Convert.ToString(row["TABLE_NAME"]));
                    }
                }
                connection.Close();
                return true;
            }
            catch (OdbcException)
            {
                return false;
            }
        }

        /// <summary>
        /// A connection string that names a user but no password gets the password the user
        /// types; unchanged when none is needed or the user cancels.
        /// </summary>
        private string CheckForPassword(string connectionString)
        {
            if (!ODBCDataSource.CheckForPasswordNeeded(connectionString))
                return connectionString;
            using (frmOdbcPassword frm = new frmOdbcPassword(ODBCDataSource.GetUserName(connectionString), ""))
            {
                if (frm.ShowDialog(_Control) != DialogResult.OK)
                    return connectionString;
                return ODBCDataSource.InsertPassword(connectionString, frm.User, frm.Password);
            }
        }

        /// <summary>The character the source quotes identifiers with (` or " or empty).</summary>
        internal static string GetIdentifierQuote(string connectionString, Control control)
        {
            if (connectionString.ToUpper(CultureInfo.InvariantCulture).Contains("OLEDB"))
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    connection.Open();
                    return quoteOf(new OleDbCommandBuilder().QuoteIdentifier("x", connection));
                }
            }
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                connection.Open();
                return quoteOf(new OdbcCommandBuilder().QuoteIdentifier("x", connection));
            }
        }

        private static string quoteOf(string quotedX)
        {
            return quotedX.Substring(0, quotedX.IndexOf('x'));
        }

        /// <summary>The columns of a table of the open database source, typed by their .NET type.</summary>
        private SourceColumnWrapper[] getColumnsFromDb(string tablename, DataSourceType dataSourceType)
        {
            if (_Connection.State != ConnectionState.Open)
                _Connection.Open();
            IDbCommand command = null;
            try
            {
                command = _Connection.CreateCommand();
                command.CommandText = "Select * from " + AddDelimiter(tablename, dataSourceType);
                using (IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                using (DataTable schema = reader.GetSchemaTable())
                {
                    SourceColumnWrapper[] columns = new SourceColumnWrapper[schema.Rows.Count];
                    for (int i = 0; i < columns.Length; i++)
                    {
                        SourceColumnWrapper column = new SourceColumnWrapper();
                        column.SourceColumnIndex = i;
                        column.SourceColumnName = schema.Rows[i]["ColumnName"].ToString();
                        Type type = (Type)schema.Rows[i]["DataType"];
                        if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long))
                            column.ColumnType = LayerColumnType.Integer;
                        else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                            column.ColumnType = LayerColumnType.FloatingPoint;
                        else
                            column.ColumnType = LayerColumnType.String;
                        columns[i] = column;
                    }
                    return columns;
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
                _Connection.Close();
            }
        }

        #endregion
    }
}
