/*
 * Exposes one table of a database connection as rows for import, along with the table's column
 * schema and a short preview. Setting SelectedTable raises BeforeChange, re-reads the schema and
 * up to five preview rows, then raises AfterChange. A subclass supplies the connection through
 * SetConnection. AcquireConnection opens it only when it is closed, and ReturnConnection closes it
 * again after each read. GetData streams every row of the selected table, and Initialize passes
 * the stored preview and schema to ImportTools. SetConnection must run before a table is selected
 * or data is read, because AcquireConnection dereferences the connection field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api.Import
{
    public class DBDataSource : IDisposable, IImportDataSource, IInitializableDataSource
    {
        /// <summary>
        /// Up to five rows of the selected table as strings, filled by ReadSchema and consumed by
        /// Initialize; null until a table has been selected.
        /// </summary>
        private string[][] _PreviewLines;
        /// <summary>
        /// Owned by this object: SetConnection disposes it when it is replaced and Dispose disposes
        /// it at the end.
        /// </summary>
        private IDbConnection _Connection;
        private string _SelectedTable;
        /// <summary>
        /// The list itself is returned, not a copy, so subclasses and callers fill and clear it in
        /// place.
        /// </summary>
        private List<string> _Tables = new List<string>();
        private SourceColumnDescription[] _Schema;

        public List<string> Tables
        {
            get { return _Tables; }
        }

        public String SelectedTable
        {
            get { return _SelectedTable; }
            set
            {
                // The name is stored before ReadSchema runs, so if ReadSchema throws, the new name
                // stays but AfterChange is not raised.
                FireBeforeChange();
                _SelectedTable = value;
                ReadSchema();
                FireAfterChange();
            }
        }

        private void FireBeforeChange()
        {
            if (BeforeChange != null)
            {
                BeforeChange(this, EventArgs.Empty);
            }
        }

        private void FireAfterChange()
        {
            if (AfterChange != null)
            {
                AfterChange(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only a Closed connection is opened; any other state is returned as it is. Throws
        /// NullReferenceException if no connection has been set.
        /// </summary>
        internal IDbConnection AcquireConnection()
        {
            if (_Connection.State == ConnectionState.Closed)
                _Connection.Open();
            return _Connection;
        }

        /// <summary>
        /// Returns an empty string both when no connection is set and when reading the string
        /// throws.
        /// </summary>
        internal string GetConnectionString()
        {
            try
            {
                if (_Connection != null)
                {
                    return _Connection.ConnectionString;
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// Calls are not counted: a single call closes the connection even if another caller
        /// acquired it earlier and is still reading.
        /// </summary>
        internal void ReturnConnection()
        {
            if (_Connection.State != ConnectionState.Closed)
                _Connection.Close();
        }

        /// <summary>
        /// The previous connection is closed and disposed before the new one is stored, followed by
        /// a forced full collection that blocks until pending finalizers have run; null is accepted
        /// and leaves no connection.
        /// </summary>
        internal void SetConnection(IDbConnection connection)
        {
            if (_Connection != null)
            {
                if (_Connection.State != ConnectionState.Closed)
                    _Connection.Close();
                _Connection.Dispose();
                _Connection = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            _Connection = connection;
        }

        /// <summary>
        /// The name exactly as it is placed into SQL text; the base class uses it unquoted and
        /// subclasses override it to add quoting.
        /// </summary>
        internal virtual string SQLTableName
        {
            get { return _SelectedTable; }
        }

        /// <summary>
        /// Can be called repeatedly, because the field is set to null after the first call.
        /// </summary>
        public void Dispose()
        {
            if (_Connection != null)
            {
                if (_Connection.State != ConnectionState.Closed)
                    _Connection.Close();
                _Connection.Dispose();
                _Connection = null;
            }
        }

        public virtual String Name
        {
            get { return SelectedTable; }
        }

        /// <summary>
        /// Runs lazily as an iterator: the connection opens on the first MoveNext, not at the call.
        /// It is closed when enumeration ends, fails or the enumerator is disposed early.
        /// </summary>
        public IEnumerable<Object[]> GetData()
        {
            // Each row is a new array sized to FieldCount, so callers may keep rows after the next
            // one is produced.
            IDbConnection connection = AcquireConnection();
            try
            {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // The table name is concatenated into the query, so any quoting it needs must come
                // from SQLTableName.
                cmd.CommandText = "select * from " + SQLTableName;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    int count = reader.FieldCount;
                    while (reader.Read())
                    {
                        object[] values = new object[count];
                        reader.GetValues(values);
                        yield return values;
                    }
                    reader.Close();
                }
            }
            }
            finally
            {
                ReturnConnection();
            }
        }

        public SourceColumnDescription[] Schema
        {
            get { return _Schema; }
        }

        /// <summary>
        /// Looks up the primary key column when the connection is OLE DB, runs a select on the
        /// table, builds one SourceColumnDescription per column from the reader's schema table,
        /// then reads at most five rows as preview text.
        /// </summary>
        private void ReadSchema()
        {
            SourceColumnDescription[] schema = null;
            List<string[]> previewLines = new List<string[]>();
            string keyColumn = null;

            // Opened once for both the key lookup and the select, and closed in the finally block
            // below.
            IDbConnection cnn = AcquireConnection();
            try
            {
                if (cnn is System.Data.OleDb.OleDbConnection)
                {
                    System.Data.OleDb.OleDbConnection oledb = (System.Data.OleDb.OleDbConnection)cnn;
                    // The restrictions are catalog, schema and table name, with the unquoted
                    // SelectedTable as the name. Item 3 of a key row is the column name, and only
                    // the first row is used, so a composite key marks just one column. Any failure
                    // is swallowed and leaves no key column.
                    DataTable keyInfo = oledb.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new Object[] { null, null, SelectedTable });
                    if ((keyInfo.Rows.Count > 0) && (keyInfo.Rows[0].ItemArray.Length > 3))
                        keyColumn = keyInfo.Rows[0].ItemArray[3].ToString();
                }
            }
            catch
            {
            }

            // Created outside the try block so that the finally block can dispose it.
            IDbCommand cmd = cnn.CreateCommand();
            try
            {
                cmd.CommandText = "Select * from " + SQLTableName;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    using (DataTable schemaTable = reader.GetSchemaTable())
                    {
                        schema = new SourceColumnDescription[schemaTable.Rows.Count];
                        for (int i = 0; i < schema.Length; i++)
                        {
                            schema[i] = new SourceColumnDescription();
                            // The schema table is read by position: column 0 is taken as the
                            // column name and column 5 is cast to Type, and that cast throws if
                            // the value is not a Type.
                            schema[i].Name = schemaTable.Rows[i][0].ToString();
                            // An ordinal, case-sensitive match; when no key was found, keyColumn
                            // is null and no column is marked.
                            if (schema[i].Name == keyColumn)
                                schema[i].IsPrimaryKey = true;
                            else
                                schema[i].IsPrimaryKey = false;
                            schema[i].Index = i;
                            // Boolean, Byte, Char, DateTime, String and TimeSpan map to Character;
                            // Decimal, Double and Single map to NumericDecimal; the other integer
                            // types, including SByte, map to NumericInteger. Any other type gets
                            // no Type assignment here.
                            Type dataType = (Type)schemaTable.Rows[i][5];
                            if (dataType == Type.GetType("System.Boolean"))
                            {
                                schema[i].Type = ColumnType.Character;
                            }
                            else if (dataType == Type.GetType("System.Byte"))
                            {
                                schema[i].Type = ColumnType.Character;
                            }
                            else if (dataType == Type.GetType("System.Char"))
                            {
                                schema[i].Type = ColumnType.Character;
                            }
                            else if (dataType == Type.GetType("System.DateTime"))
                            {
                                schema[i].Type = ColumnType.Character;
                            }
                            else if (dataType == Type.GetType("System.Decimal"))
                            {
                                schema[i].Type = ColumnType.NumericDecimal;
                            }
                            else if (dataType == Type.GetType("System.Double"))
                            {
                                schema[i].Type = ColumnType.NumericDecimal;
                            }
                            else if (dataType == Type.GetType("System.Int16"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            else if (dataType == Type.GetType("System.Int32"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            else if (dataType == Type.GetType("System.Int64"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            else if (dataType == Type.GetType("System.SByte"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            else if (dataType == Type.GetType("System.Single"))
                            {
                                schema[i].Type = ColumnType.NumericDecimal;
                            }
                            else if (dataType == Type.GetType("System.String"))
                            {
                                schema[i].Type = ColumnType.Character;
                            }
                            else if (dataType == Type.GetType("System.TimeSpan"))
                            {
                                schema[i].Type = ColumnType.Character;
                            }
                            else if (dataType == Type.GetType("System.UInt16"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            else if (dataType == Type.GetType("System.UInt32"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            else if (dataType == Type.GetType("System.UInt64"))
                            {
                                schema[i].Type = ColumnType.NumericInteger;
                            }
                            // Every column gets the current culture's number format and the same
                            // Decimals value, whatever its type.
                            schema[i].NumberFormat = System.Globalization.NumberFormatInfo.CurrentInfo;
                            schema[i].Decimals = -1;
                        }

                        // The counter is tested before Read, so no sixth row is fetched. A table
                        // of 3 rows gives 3 preview lines, and a table of 100 rows gives 5.
                        int max = 5;
                        while ((max > 0) && reader.Read())
                        {
                            max--;
                            string[] line = new string[schema.Length];
                            for (int i = 0; i < schema.Length; i++)
                            {
                                // A database null becomes an empty string here, since DBNull's
                                // ToString returns an empty string.
                                line[i] = reader.GetValue(i).ToString();
                            }
                            previewLines.Add(line);
                        }

                        reader.Close();
                    }
                }
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                ReturnConnection();
            }
            // Schema and preview are replaced together, only after both reads succeed. If the
            // query throws, the previous values stay.
            _Schema = schema;
            _PreviewLines = previewLines.ToArray();
        }

        /// <summary>
        /// This source offers no raw text preview, so RawDataPreview is always null.
        /// </summary>
        public bool SupportsRawDataPreview
        {
            get { return false; }
        }

        public string[] RawDataPreview
        {
            get { return null; }
        }

        public event EventHandler BeforeChange;

        public event EventHandler AfterChange;

        /// <summary>
        /// The base class stores no settings, and InitializeFromSettings reports success without
        /// doing anything; OleDBDataSource overrides both.
        /// </summary>
        public virtual string GetSettings()
        {
            return "";
        }

        public virtual bool InitializeFromSettings(string settings, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Both arrays are null until a table has been selected, so SelectedTable should be set
        /// before this is called.
        /// </summary>
        public void Initialize(DataImporter importer, Layer activeLayer)
        {
            ImportTools.SetSpecialColumns(importer, _PreviewLines, _Schema, activeLayer);
        }
    }
}
