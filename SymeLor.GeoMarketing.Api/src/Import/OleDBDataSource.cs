/*
 * Opens a file-based OLE DB source chosen by its extension (Access, Excel or dBase), lists its
 * tables and quotes the selected table name for SQL. SetSourceFile checks that the file exists,
 * then InitializeConnection picks a builder. Each builder opens a connection, sets the quoting
 * flags, fills Tables, closes the connection and hands it to the base class's SetConnection.
 * Settings round-trip as XML: GetSettings writes the file, table, dBase version and connection
 * string. InitializeFromSettings reads the file, table and version back, reconnects through
 * SetSourceFile and then sets SelectedTable, which triggers the base schema read.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Data.OleDb;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    public class OleDBDataSource : DBDataSource
    {
        /// <summary>
        /// These strings are passed verbatim as the dBase connection's Extended Properties and are
        /// matched by substring in GetDbaseVersion.
        /// </summary>
        public const string DBASE_III = "dBase III";
        public const string DBASE_IV = "dBase IV";
        public const string DBASE_50 = "dBase 5.0";

        private string _DBaseVersion = DBASE_50;
        private string _SourceFile = "";
        /// <summary>
        /// Only the connection builders assign this, always from string literals; an empty value
        /// means a name containing spaces is returned unquoted.
        /// </summary>
        private string _SQLIdentifierQuote = "";

        private bool _ForceSquareBrackets = false;

        public string SourceFile
        {
            get { return _SourceFile; }
        }

        /// <summary>
        /// Examples: with brackets forced, a table named My Table becomes [My Table]; with backtick
        /// quoting it becomes `My Table`; a name without spaces, such as roads, is used as it is.
        /// </summary>
        internal override string SQLTableName
        {
            get
            {
                if (_ForceSquareBrackets)
                {
                    return "[" + SelectedTable + "]";
                }
                else if (SelectedTable.Contains(" "))
                {
                    if (_SQLIdentifierQuote == null)
                        return "\"" + SelectedTable + "\"";
                    else
                        return _SQLIdentifierQuote + SelectedTable + _SQLIdentifierQuote;
                }
                else
                {
                    return SelectedTable;
                }
            }
        }

        /// <summary>
        /// The file name and version are stored before validation, so SourceFile keeps the new
        /// value even when false is returned. The error strings are keys, not display text, and
        /// FileInfo throws for an illegal path.
        /// </summary>
        public bool SetSourceFile(string fileName, string dBaseVersion, out string error)
        {
            _SourceFile = fileName;
            _DBaseVersion = dBaseVersion;

            FileInfo inputFile = null;
            error = "";

            try
            {
                inputFile = new FileInfo(_SourceFile);
            }
            catch
            {
                error = "ErrorIllegalFileName";
                return false;
            }
            if (!inputFile.Exists)
            {
                error = "ErrorFileNotFound";
                return false;
            }

            return InitializeConnection(out error);
        }

        /// <summary>
        /// The connection is opened only to read its string and is closed straight after; this
        /// throws if no connection has been set.
        /// </summary>
        public override string GetSettings()
        {
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xw.WriteStartElement("OleDBDataSource");
                    xw.WriteAttributeString("version", "1.0");
                    xw.WriteStartElement("Source");
                    xw.WriteAttributeString("file", this.SourceFile);
                    xw.WriteAttributeString("table", this.SelectedTable);
                    xw.WriteAttributeString("dbase", _DBaseVersion);
                    xw.WriteString(AcquireConnection().ConnectionString);
                    ReturnConnection();
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Writes the same XML layout as the instance method, taking every value as an argument
        /// instead of reading an open connection.
        /// </summary>
        public static string GetSettings(string sourceFile, string selectedTable, string dbaseVersion, string connectionstring)
        {
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xw.WriteStartElement("OleDBDataSource");
                    xw.WriteAttributeString("version", "1.0");
                    xw.WriteStartElement("Source");
                    xw.WriteAttributeString("file", sourceFile);
                    xw.WriteAttributeString("table", selectedTable);
                    xw.WriteAttributeString("dbase", dbaseVersion);
                    xw.WriteString(connectionstring);
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// The version attribute is read and ignored, and the stored connection string is consumed
        /// but not used, because the connection is rebuilt from the file and dBase version. If
        /// several Source elements appear, the last one wins, and a missing attribute gives null.
        /// </summary>
        public override bool InitializeFromSettings(string settings, out string errorMessage)
        {
            using (StringReader reader = new StringReader(settings))
            {
                using (XmlTextReader xtr = new XmlTextReader(reader))
                {
                    // DTDs are refused and no resolver is set, so the settings text cannot pull in
                    // external entities.
                    xtr.DtdProcessing = DtdProcessing.Prohibit;
                    xtr.XmlResolver = null;
                    string sourceFile = "";
                    string selectedTable = "";
                    string dbaseVersion = "";
                    while (xtr.Read())
                    {
                        switch (xtr.Name)
                        {
                            case "OleDBDataSource":
                                if (xtr.IsStartElement())
                                {
                                    xtr.GetAttribute("version");
                                }
                                break;
                            case "Source":
                                if (xtr.IsStartElement())
                                {
                                    sourceFile = xtr.GetAttribute("file");
                                    selectedTable = xtr.GetAttribute("table");
                                    dbaseVersion = xtr.GetAttribute("dbase");
                                    xtr.ReadString();
                                }
                                break;
                        }
                    }
                    // The table is selected only after the connection succeeds; that setter runs
                    // ReadSchema, and any exception it throws propagates out of this method.
                    if (SetSourceFile(sourceFile, dbaseVersion, out errorMessage))
                    {
                        SelectedTable = selectedTable;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Tables is cleared first. If a builder throws, "ErrorOpenDB" is returned and the previous
        /// connection is kept. An unrecognised extension leaves the connection null, which still
        /// replaces and disposes the old one, and true is returned.
        /// </summary>
        private bool InitializeConnection(out string error)
        {
            error = "";
            Tables.Clear();
            IDbConnection connection = null;

            try
            {
                // The invariant upper-casing makes the match case-insensitive, so ".Xlsx" selects
                // the same builder as ".XLSX".
                switch (System.IO.Path.GetExtension(_SourceFile).ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case ".MDB":
                        connection = GetAccessOleDBConnection(_SourceFile);
                        break;
                    case ".XLS":
                        connection = GetExcelOleDBConnection(_SourceFile);
                        break;
                    case ".ACCDB":
                        connection = GetAccess2007OleDBConnection(_SourceFile);
                        break;
                    case ".XLSX":
                    case ".XLSB":
                    case ".XLSM":
                        connection = GetExcel2007OleDBConnection(_SourceFile);
                        break;
                    case ".DBF":
                        // For dBase the data source is the folder, and the table name is the file
                        // name without its extension.
                        connection = GetDBaseOleDBConnection(System.IO.Path.GetDirectoryName(_SourceFile), _DBaseVersion, System.IO.Path.GetFileNameWithoutExtension(_SourceFile));
                        break;
                }
            }
            catch
            {
                error = "ErrorOpenDB";
                return false;
            }
            SetConnection(connection);
            return true;
        }

        /// <summary>
        /// Every builder follows the same pattern: open, set the quoting flags, read the table
        /// names, close, and return the closed connection, which AcquireConnection reopens later.
        /// </summary>
        private IDbConnection GetAccessOleDBConnection(string filename)
        {
            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename;
            IDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            try
            {
                _SQLIdentifierQuote = "`";
                _ForceSquareBrackets = false;
                ReadOleDBTables(connection);
            }
            finally
            {
                connection.Close();
            }
            return connection;
        }

        /// <summary>
        /// HDR=YES treats the first sheet row as column names; brackets are forced for Excel table
        /// names.
        /// </summary>
        private IDbConnection GetExcelOleDBConnection(string filename)
        {
            string connectionString =
                "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename + ";" +
                "Extended Properties=\"Excel 8.0;HDR=YES;ReadOnly=TRUE\"";
            IDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            try
            {
                _SQLIdentifierQuote = "`";
                _ForceSquareBrackets = true;
                ReadOleDBTables(connection);
            }
            finally
            {
                connection.Close();
            }
            return connection;
        }

        private IDbConnection GetAccess2007OleDBConnection(string filename)
        {
            string connectionString =
                "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename + ";" +
                 "Persist Security Info=False;";
            IDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            try
            {
                _SQLIdentifierQuote = "`";
                _ForceSquareBrackets = false;
                ReadOleDBTables(connection);
            }
            finally
            {
                connection.Close();
            }
            return connection;
        }

        /// <summary>
        /// The quote is empty, but because brackets are forced, SQLTableName never uses it for this
        /// format.
        /// </summary>
        private IDbConnection GetExcel2007OleDBConnection(string filename)
        {
            string connectionString =
                "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename + ";" +
                "Extended Properties=\"Excel 12.0;HDR=YES;ReadOnly=TRUE\";";
            IDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            try
            {
                _SQLIdentifierQuote = "";
                _ForceSquareBrackets = true;
                ReadOleDBTables(connection);
            }
            finally
            {
                connection.Close();
            }
            return connection;
        }

        /// <summary>
        /// The connection is opened only to prove it can be opened; Tables receives just the single
        /// file name instead of a schema listing.
        /// </summary>
        private IDbConnection GetDBaseOleDBConnection(string path, string version, string name)
        {
            string connectionString =
                "Provider=Microsoft.Jet.OLEDB.4.0;" +
                "Data Source=" + path + ";" +
                "Extended Properties=" + version;
            IDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            _SQLIdentifierQuote = "";
            _ForceSquareBrackets = false;
            try
            {
                this.Tables.Clear();
                this.Tables.Add(name);
            }
            finally
            {
                connection.Close();
            }
            return connection;
        }

        /// <summary>
        /// Matched by substring: "dBase III" and "dBase IV" do not contain each other, and any
        /// string with neither falls back to dBase 5.0.
        /// </summary>
        public static string GetDbaseVersion(string connectionString)
        {
            if (connectionString.Contains(DBASE_III))
                return DBASE_III;
            else if (connectionString.Contains(DBASE_IV))
                return DBASE_IV;
            else
                return DBASE_50;
        }

        /// <summary>
        /// The restrictions select table type "TABLE", so views and system tables are left out, and
        /// column 2 of each row is the table name. The cast throws for a non-OLE DB connection.
        /// </summary>
        private void ReadOleDBTables(IDbConnection connection)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                connection.Open();
            System.Data.OleDb.OleDbConnection oleDbConnection = (System.Data.OleDb.OleDbConnection)connection;
            DataTable schema = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            Tables.Clear();
            for (int i = 0; i < schema.Rows.Count; i++)
            {
                Tables.Add(schema.Rows[i][2].ToString());
            }
        }


        /// <summary>
        /// Accepts the same extensions as InitializeConnection, ignoring case.
        /// </summary>
        public static bool IsOleDBFile(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToUpper(System.Globalization.CultureInfo.InvariantCulture))
            {
                case ".MDB":
                case ".XLS":
                case ".ACCDB":
                case ".XLSX":
                case ".XLSB":
                case ".XLSM":
                case ".DBF":
                    return true;
                default:
                    return false;
            }
        }
    }
}
