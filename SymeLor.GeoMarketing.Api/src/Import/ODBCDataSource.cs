/*
 * Imports data from an ODBC source and keeps its connection details as a small XML fragment
 * holding the selected table and the connection string. On restore, a connection string that names
 * a user but has no password goes to the credentials delegate, and the user and password it
 * returns are written back into the string before the ODBC import is opened with the given form.
 * Static helpers read and rewrite the user and password keys of connection strings. A native ODBC
 * call sequence asks the driver which quote character it uses for identifiers.
 */
using System;
using System.Data;
using System.Xml;
using System.Data.Odbc;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    public partial class ODBCDataSource : DBDataSource, ICredentialsDataSource
    {
        /// <summary>
        /// Identifier quote for table or column names; starts empty.
        /// </summary>
        private string _SQLIdentifierQuote = "";
        /// <summary>
        /// Connection string after credentials were inserted; GetSettings writes it instead of
        /// GetConnectionString when SaveCredentials is true. It is assigned only in the Form
        /// overload of InitializeFromSettings, when a password was needed and a delegate is set.
        /// </summary>
        private string _OdbcConnectionStringWithPassword;
        /// <summary>
        /// Connection string as restored from settings, including any inserted credentials;
        /// assigned before InitOdbcImport runs.
        /// </summary>
        private string _InitialOdbcConnectionString;
        private CredentialsDelegate _credentialsDelegate;
        private bool _SaveCredentials;

        /// <summary>
        /// Returns the selected table name as is, without adding identifier quotes.
        /// </summary>
        internal override string SQLTableName
        {
            get
            {
                return this.SelectedTable;
            }
        }

        /// <summary>
        /// Gets the undocumented driver feature of what kind of 
        /// quotes a specific ODBC driver needs for identifiers :
        /// ` or []. 
        /// </summary>
        private string GetIdentifierQuote(string connectionString, Control control)
        {
            // Handles are released in reverse order of allocation: statement, connection,
            // environment.
            IntPtr ptrEnv = IntPtr.Zero;
            IntPtr ptrConn = IntPtr.Zero;
            IntPtr ptrStmt = IntPtr.Zero;
            IntPtr ptrDesc = IntPtr.Zero;

            short cch = 0;

            // The driver API takes the connection string as bytes in the system default code page,
            // with an explicit length, so no terminator is added.
            byte[] cs = System.Text.Encoding.Default.GetBytes(connectionString);
            byte[] inf = new byte[1024];

            // Only a failure to get the environment handle yields null; the later failure branches
            // return a backtick.
            short res = Win.SQLAllocHandle(Win.SQL_HANDLE_ENV, IntPtr.Zero, out ptrEnv);
            if (res != Win.SQL_SUCCESS)
            {
                return null;
            }

            const int SQL_OV_ODBC3 = 3;
            // The ODBC version must be declared on the environment before a connection handle can
            // be allocated from it.
            res = Win.SQLSetEnvAttr(ptrEnv, Win.SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0);
            if (res != Win.SQL_SUCCESS)
            {
                Win.SQLFreeHandle(Win.SQL_HANDLE_ENV, ptrEnv);
                return "`";
            }

            res = Win.SQLAllocHandle(Win.SQL_HANDLE_DBC, ptrEnv, out ptrConn);
            if (res != Win.SQL_SUCCESS)
            {
                Win.SQLFreeHandle(Win.SQL_HANDLE_ENV, ptrEnv);
                return "`"; // Default ?
            }

            // Connects without prompting, with control.Handle as parent window; the completed
            // connection string goes into inf and its length into cch.
            res = Win.SQLDriverConnect(ptrConn, control.Handle, cs, (short)cs.Length, inf, (short)1024, ref cch, (short)Win.ODBC_EXIT.ODBC_NO_PROMPT);
            res = Win.SQLAllocHandle(Win.SQL_HANDLE_STMT, ptrConn, out ptrStmt);
            if (res != Win.SQL_SUCCESS)
            {
                Win.SQLDisconnect(ptrConn);
                Win.SQLFreeHandle(Win.SQL_HANDLE_DBC, ptrConn);
                Win.SQLFreeHandle(Win.SQL_HANDLE_ENV, ptrEnv);
                return "`"; // Default ?
            }

            byte[] res2 = new byte[4];
            short v = 4;
            int len = 0;
            // ODBC information type asking the driver for the character it uses to quote
            // identifiers.
            const short SQL_IDENTIFIER_QUOTE_CHAR = 29;
            unsafe
            {
                // fixed pins res2 so the garbage collector cannot move it while the driver writes
                // through the pointer; len receives the byte count of the answer, for example 1
                // for a single backtick.
                fixed (byte* ptr = res2)
                {
                    Win.SQLGetInfo(ptrConn, SQL_IDENTIFIER_QUOTE_CHAR, (IntPtr)ptr, v, (IntPtr)(&len));
                }
            }

            // Only the first len bytes are converted, so unused bytes of the four-byte buffer are
            // left out.
            string ret = Shared.Tools.ConvertAsciiBytesToString(res2, 0, len);

            Win.SQLCloseCursor(ptrStmt);
            Win.SQLFreeHandle(Win.SQL_HANDLE_STMT, ptrStmt);
            Win.SQLDisconnect(ptrConn);
            Win.SQLFreeHandle(Win.SQL_HANDLE_DBC, ptrConn);
            Win.SQLFreeHandle(Win.SQL_HANDLE_ENV, ptrEnv);

            return ret;
        }

        /// <summary>
        /// Case-sensitive test: true only when the string has "Uid=" without "Pwd=", or lacks
        /// "Uid=" but has "UID=" without "PWD=". Example: "DSN=Sales;Uid=bob" gives true,
        /// "DSN=Sales;Uid=bob;Pwd=x" gives false, and a string with neither spelling gives false.
        /// </summary>
        public static bool CheckForPasswordNeeded(string connectionString)
        {
            if (connectionString.Contains("Uid="))
            {
                if (connectionString.Contains("Pwd="))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (connectionString.Contains("UID="))
            {
                if (connectionString.Contains("PWD="))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the value of the first key equal to UID, USER or LOGONID ignoring case, or an
        /// empty string when none is present.
        /// </summary>
        public static string GetUserName(string connectionString)
        {
            OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(connectionString);

            foreach (string key in builder.Keys)
            {
                if (key.ToUpper().Equals("UID") || key.ToUpper().Equals("USER") || key.ToUpper().Equals("LOGONID"))
                {
                    return builder[key].ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Same search as GetUserName for PWD or PASSWORD; its result is handed to the credentials
        /// delegate as the current password.
        /// </summary>
        private string GetPassword(string connectionString)
        {
            OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(connectionString);

            foreach (string key in builder.Keys)
            {
                if (key.ToUpper().Equals("PWD") || key.ToUpper().Equals("PASSWORD"))
                {
                    return builder[key].ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// A null user name or password is treated as an empty string.
        /// </summary>
        public static string InsertPassword(string connectionString, string username, string password)
        {
            if (username == null)
            {
                username = "";
            }
            if (password == null)
            {
                password = "";
            }

            OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(connectionString);

            // Each recognised user key selects its matching password key; if several appear, the
            // last in the builder's key order wins, and with none the pair UID/PWD is used.
            // Example: "DSN=Sales;User=bob" gives User/Password, so User is overwritten and
            // Password is added.
            string uidKey = "UID";     // logically logonID
            string pwdKey = "PWD";     // logically password
            foreach (string key in builder.Keys)
            {
                switch (key)
                {
                    case "UID":
                        uidKey = "UID";
                        pwdKey = "PWD";
                        break;
                    case "Uid":
                        uidKey = "Uid";
                        pwdKey = "Pwd";
                        break;
                    case "uid":
                        uidKey = "uid";
                        pwdKey = "pwd";
                        break;
                    case "User":
                        uidKey = "User";
                        pwdKey = "Password";
                        break;
                    case "LogonID":
                        uidKey = "LogonID";
                        pwdKey = "Password";
                        break;
                }
            }

            // Replaces an existing user value or adds the key when it is absent.
            builder[uidKey] = username;

            bool keyPresent = false;
            // The password key is matched by exact spelling; when it is not found it is added, so
            // the result always carries a password entry.
            foreach (string key in builder.Keys)
            {
                if (key.Equals(pwdKey))
                {
                    builder[pwdKey] = password;
                    keyPresent = true;
                }
            }

            if (!keyPresent)
            {
                builder.Add(pwdKey, password);
            }

            return builder.ConnectionString;
        }

        /// <summary>
        /// Writes &lt;ODBCDataSource version="1.0"&gt;&lt;Source table="..."&gt;connection
        /// string&lt;/Source&gt;&lt;/ODBCDataSource&gt;; the connection string is text content, so
        /// XmlWriter escapes characters such as &amp; and &lt;.
        /// </summary>
        public override string GetSettings()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    xmlWriter.WriteStartElement("ODBCDataSource");
                    xmlWriter.WriteAttributeString("version", "1.0");

                    xmlWriter.WriteStartElement("Source");
                    xmlWriter.WriteAttributeString("table", this.SelectedTable);
                    // With SaveCredentials the written string includes the password, so a later
                    // restore finds it and does not call the delegate.
                    if (_SaveCredentials)
                    {
                        xmlWriter.WriteString(_OdbcConnectionStringWithPassword);
                    }
                    else
                    {
                        xmlWriter.WriteString(GetConnectionString());
                    }

                    xmlWriter.WriteEndElement();
                    // ODBCDataSource
                    xmlWriter.WriteEndElement();
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Builds the same fragment from the given values, so its output can be read back by
        /// InitializeFromSettings.
        /// </summary>
        public static string GetSettings(string selectedTable, string connectionstring)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    xmlWriter.WriteStartElement("ODBCDataSource");
                    xmlWriter.WriteAttributeString("version", "1.0");

                    xmlWriter.WriteStartElement("Source");
                    xmlWriter.WriteAttributeString("table", selectedTable);
                    xmlWriter.WriteString(connectionstring);
                    xmlWriter.WriteEndElement();
                    // ODBCDataSource
                    xmlWriter.WriteEndElement();
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Restoring needs a Form for InitOdbcImport, so this overload refuses and points callers
        /// to the other one.
        /// </summary>
        public override bool InitializeFromSettings(string settings, out string errorMessage)
        {
            throw new NotSupportedException("Use InitializeFromSettings(string settings, Form form, out string errorMessage)");
        }

        public bool InitializeFromSettings(string settings, Form form, out string errorMessage)
        {
            using (StringReader stringReader = new StringReader(settings))
            using (XmlTextReader xmlReader = new XmlTextReader(stringReader))
            {
                string table = "";
                string connectionString = "";

                // Scans every node; a Source start element supplies the table attribute and,
                // through ReadString, its text as the connection string. With several Source
                // elements the last one wins; without any, both stay empty.
                while (xmlReader.Read())
                {
                    switch (xmlReader.Name)
                    {
                        case "ODBCDataSource":
                            if (xmlReader.IsStartElement())
                            {
                                xmlReader.GetAttribute("version");
                            }
                            break;
                        case "Source":
                            if (xmlReader.IsStartElement())
                            {
                                table = xmlReader.GetAttribute("table");
                                connectionString = xmlReader.ReadString();
                            }
                            break;
                    }
                }

                // if the ConnectionString contains PWD is not need to call CredentionalsDelegate
                if (CheckForPasswordNeeded(connectionString) && _credentialsDelegate != null)
                {
                    // The delegate gets the user name and any password found and returns an array
                    // read as [0] user and [1] password; null leaves the connection string as
                    // read.
                    string[] credentionals = _credentialsDelegate(GetUserName(connectionString), this.GetPassword(connectionString));

                    if (credentionals != null)
                    {
                        connectionString = InsertPassword(connectionString, credentionals[0], credentionals[1]);
                        _OdbcConnectionStringWithPassword = connectionString;
                    }
                    else
                    {
                        _OdbcConnectionStringWithPassword = connectionString;
                    }
                }

                // Stored on every path, with or without inserted credentials, before
                // InitOdbcImport is called.
                _InitialOdbcConnectionString = connectionString;

                // SelectedTable is set only when the import opens; on failure errorMessage is
                // ERROR_OPENDB and the table from the settings is not applied.
                if (this.InitOdbcImport(form))
                {
                    this.SelectedTable = table;
                    errorMessage = "";
                    return true;
                }
                else
                {
                    errorMessage = ImportErrorMessages.ERROR_OPENDB;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the delegate called when the connection string contains a user name
        /// but no password. It receives the user name and password and returns both.
        /// </summary>
        public CredentialsDelegate CredentialsDelegate
        {
            get
            {
                return _credentialsDelegate;
            }
            set
            {
                // With null, restoring keeps a connection string that lacks a password.
                _credentialsDelegate = value;
            }
        }

        /// <summary>
        /// Gets or sets wether the credentials should be saved. 
        /// If enabled dialog wont show up again at next call of this projekt.
        /// </summary>
        public bool SaveCredentials
        {
            get
            {
                return _SaveCredentials;
            }
            set
            {
                // Affects only later GetSettings calls; what InitializeFromSettings stores does
                // not depend on it.
                _SaveCredentials = value;
            }
        }
    }
}
