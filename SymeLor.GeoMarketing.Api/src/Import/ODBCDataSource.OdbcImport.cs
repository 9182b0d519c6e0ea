using System;
using System.Data;
using System.Data.Odbc;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Api.Import
{
    public partial class ODBCDataSource
    {
        /// <summary>
        /// Opens the ODBC source of the stored connection string and reads its tables and views.
        /// When the string names a user but no password, the credentials delegate is asked for
        /// them. Returns false when there is no connection string, the user cancels or the source
        /// cannot be opened.
        /// </summary>
        public bool InitOdbcImport(Control control)
        {
            string connectionString = _InitialOdbcConnectionString;
            if (String.IsNullOrEmpty(connectionString))
                return false;
            if (CheckForPasswordNeeded(connectionString))
            {
                if (_credentialsDelegate == null)
                    return false;
                string[] credentials = _credentialsDelegate(GetUserName(connectionString), "");
                if (credentials == null || credentials.Length < 2)
                    return false;
                connectionString = InsertPassword(connectionString, credentials[0], credentials[1]);
            }
            try
            {
                _SQLIdentifierQuote = GetIdentifierQuote(connectionString, control) ?? "";
                _OdbcConnectionStringWithPassword = connectionString;
                SetConnection(new OdbcConnection(connectionString));
                Tables.Clear();
                OdbcConnection connection = (OdbcConnection)AcquireConnection();
                try
                {
                    using (DataTable tables = connection.GetSchema("Tables"))
                    {
                        foreach (DataRow row in tables.Rows)
                        {
                            string type = Convert.ToString(row["TABLE_TYPE"]);
                            if (type == "TABLE" || type == "VIEW")
                                Tables.Add(Convert.ToString(row["TABLE_NAME"]));
                        }
                    }
                }
                finally
                {
                    ReturnConnection();
                }
                return true;
            }
            catch (OdbcException)
            {
                return false;
            }
        }
    }
}
