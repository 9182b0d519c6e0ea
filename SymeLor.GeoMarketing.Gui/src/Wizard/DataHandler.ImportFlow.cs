/*
 * Drives the data-transfer steps of an import wizard. InitializeDataSource opens a file, clipboard
 * or ODBC source, fills the table list and returns either an error code or the name of the next
 * wizard step. ValidateMatching checks the column assignments, and Execute then runs the import,
 * geocoding or recorded import chosen by _DataTransferMode inside a layer transaction. Commit,
 * Rollback or Abort finish or undo that transaction and close, save, delete or add layers
 * according to flags set earlier. State is shared through fields of the partial class
 * (_Connection, _Tables, _SelectedTable, _Matching, and the per-mode layer and transaction flags),
 * so InitializeDataSource must run before the preview, column or execute calls, and Execute must
 * run before Commit or Rollback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Data;
using SymeLor.GeoMarketing.Api;
using System.IO;
using System.Data.Odbc;
using System.Globalization;
using Infragistics.Win.UltraWinGrid;
using System.Diagnostics;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    public partial class DataHandler
    {
        #region Initialisation

        /// <summary>
        /// Initialisiert die Datenquelle (öffnet z.B. die DB).
        /// </summary>
        /// <param name="control">
        /// Das Control, das der Mittelpunkt der
        /// Anzeige der Fehlermeldungen wird
        /// </param>
        /// <returns>
        /// Fehlercode oder nächster Schritt:
        /// Steuerelemente lesen sich selbst aus
        /// _DataSourceType, _DataSourceFileName und _Connection
        /// </returns>
        public string InitializeDataSource(Control control)
        {
            // The table list starts empty on every call; the table counts tested below, after the
            // source is opened, are read from this list.
            _Tables = new ArrayList();

            // Existierende Verbindung ggf. schließen
            if (_Connection != null)
            {
                // A connection left over from an earlier call is closed if it is still open, and
                // the field is cleared in either case, so a new source never reuses the old
                // connection.
                if (_Connection.State == ConnectionState.Open)
                    _Connection.Close();
                _Connection = null;

            }
            if (_DataSourceType == DataSourceType.File)
            {
                // prüfen, ob Datei vorhanden und lesbar
                FileInfo fi = null;
                // The FileInfo constructor throws on malformed paths, and the bare catch maps
                // that, and any other exception here, to ERROR_ILLEGALFILENAME before any
                // existence check.
                try
                { fi = new FileInfo(_DataSourceFileName); }
                catch { return ERROR_ILLEGALFILENAME; }

                // CheckExclusive returns true in every case, so this branch never yields
                // ERROR_FILEALLREADYOPEN; the existence test after it is the first check that can
                // actually fail.
                if (CheckExclusive(fi) == false)
                    return ERROR_FILEALLREADYOPEN;
                if (fi.Exists == false)
                    return ERROR_FILENOTFOUND;

                // Providerstring aus Dateinamen bilden:
                try
                {
                    // The extension is uppercased with the invariant culture, so "data.Xlsx" and
                    // "DATA.XLSX" pick the same branch whatever the user's culture. Any exception
                    // from a connection builder or from reading preview lines is mapped to
                    // ERROR_OPENDB by the catch below.
                    switch (fi.Extension.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case ".MDB":
                            createAccessOleDBConnection(_DataSourceFileName);
                            _FileType = FileType.OleDb;
                            break;
                        case ".XLS":
                            createExcelOleDBConnection(_DataSourceFileName);
                            _FileType = FileType.OleDb;
                            break;
                        case ".ACCDB":
                            createAccess2007OleDBConnection(_DataSourceFileName);
                            _FileType = FileType.OleDb;
                            break;
                        case ".XLSX":
                            createExcel2007OleDBConnection(_DataSourceFileName);
                            _FileType = FileType.OleDb;
                            break;
                        // .XLSB and .XLSM use the same connection builder as .XLSX.
                        case ".XLSB":
                            createExcel2007OleDBConnection(_DataSourceFileName);
                            _FileType = FileType.OleDb;
                            break;
                        case ".XLSM":
                            createExcel2007OleDBConnection(_DataSourceFileName);
                            _FileType = FileType.OleDb;
                            break;
                        case ".DBF":
                            // Unlike the other OleDb types, the dBase builder is given the
                            // directory and the bare file name separately instead of the full
                            // path.
                            createDBaseOleDBConnection(fi.DirectoryName, fi.Name);
                            _FileType = FileType.OleDb;
                            break;
                        case ".TXT":
                        case ".TAB":
                        case ".ASC":
                        case ".CSV":
                        // Any extension not listed, including a file without an extension, falls
                        // through to the text path and is previewed with the current _Encoding.
                        default:
                            _FileType = FileType.Text;
                            readPreviewLines(_Encoding);
                            break;
                    }
                }
                catch
                { return ERROR_OPENDB; }

                // Prüfung, ob etwaige Tabellen in der DB gefunden wurden
                if (_FileType == FileType.OleDb)
                {
                    // An OleDb source that yields no tables ends here with ERROR_NOTABLESPRESENT,
                    // before any step name is returned.
                    if (_Tables.Count == 0)
                        return ERROR_NOTABLESPRESENT;

                    // Import and geocoding differ only in the step reached when there is a single
                    // table: MatchColumns for import, ConfigurateGeocode otherwise. With several
                    // tables the user picks one in ChooseTable first.
                    if (_DataTransferMode == DataTransferMode.Import)
                    {
                        if (_Tables.Count > 1)
                            return "ChooseTable";
                        else
                        {
                            // With exactly one table, that table is selected automatically and its
                            // columns are read now, so the next step finds _SourceColumns already
                            // filled.
                            _SelectedTable = (string)_Tables[0];
                            _SourceColumns = getColumnsFromDb(_SelectedTable, _DataSourceType);
                            return "MatchColumns";
                        }
                    }
                    else
                    {
                        if (_Tables.Count > 1)
                            return "ChooseTable";
                        else
                        {
                            _SelectedTable = (string)_Tables[0];
                            _SourceColumns = getColumnsFromDb(_SelectedTable, _DataSourceType);
                            return "ConfigurateGeocode";
                        }
                    }
                }
                else
                {
                    //der FileType ist Text
                    return "TextWizardDataDefinition";
                }
            }
            else if (_DataSourceType == DataSourceType.Clipboard)
            {
                // Prüfen, ob Zwischenablage verwendbar
                IDataObject iDataObject = Clipboard.GetDataObject();
                // The clipboard counts as usable only when it offers text; any other content gives
                // ERROR_NODATAPRESENT.
                if (iDataObject.GetDataPresent(DataFormats.Text))
                    return "TextWizardDataDefinition";
                else
                    return ERROR_NODATAPRESENT;
            }

            else if (_DataSourceType == DataSourceType.ODBC)
            {
                // A false result from InitOdbcImport becomes ERROR_USERINTERRUPT. A true result
                // leads into the same table-count and mode checks as the OleDb file path.
                if ((InitOdbcImport(control) == true))
                {
                    // Prüfung, ob etwaige Tabellen in der DB gefunden wurden
                    if (_Tables.Count == 0)
                        return ERROR_NOTABLESPRESENT;
                    if (_DataTransferMode == DataTransferMode.Import)
                    {
                        if (_Tables.Count > 1)
                            return "ChooseTable";
                        else
                        {
                            _SelectedTable = (string)_Tables[0];
                            _SourceColumns = getColumnsFromDb(_SelectedTable, _DataSourceType);
                            return "MatchColumns";
                        }
                    }
                    else
                    {
                        if (_Tables.Count > 1)
                            return "ChooseTable";
                        else
                        {
                            _SelectedTable = (string)_Tables[0];
                            _SourceColumns = getColumnsFromDb(_SelectedTable, _DataSourceType);
                            return "ConfigurateGeocode";
                        }
                    }
                }
                else
                    return ERROR_USERINTERRUPT;
            }
            // A data source type other than File, Clipboard or ODBC returns null rather than an
            // error code or a step name.
            return null;
        }

        /// <summary>
        /// Prüft, ob die Datei exklusiv geöffnet werden kann (derzeit immer true).
        /// </summary>
        /// <param name="fi"></param>
        /// <returns>true</returns>
        private bool CheckExclusive(FileInfo fi)
        {
            return true;
        }
        #endregion //Initialisation

        #region Matching

        /// <summary>
        /// Validiert die Spaltenzuordnungen,
        /// Rückgabewerte sind:
        /// <br>ERROR_NOCOLS - Keine Spalten werden importiert</br>
        /// <br>ERROR_NOMATCHCOL - Es wurde keine Matchspalte angegeben</br>
        /// <br>leerer String - keine Fehler aufgetreten (Validierung OK)</br>
        /// </summary>
        /// <returns></returns>
        public string ValidateMatching()
        {
            // Only Import mode is validated. Every other mode gets the empty string, which means
            // success.
            if (_DataTransferMode == DataTransferMode.Import)
            {

                // For a layer that is not a base layer, each matched target column is looked up by
                // key, and importing into an ID column is refused unless that column is the
                // compare column itself. For example, if the compare column targets key "7", a
                // matching onto ID column "7" passes, while a matching onto any other ID column
                // stops with ERROR_CANTIMPORTINCOLUMN.
                if (!_Importlayer.IsBaseLayer)
                {
                    // prüfen, ob in die Spalten der Zielkarte importiert wird
                    for (int i = 0; i < _Matching.Length; i++)
                    {
                        Api.Column c = _Importlayer.Columns[_Matching[i].TargetColumnKey.ToString()];

                        // The cast to object makes the null test a plain reference comparison, so
                        // any == operator defined on Api.Column is not used.
                        if ((object)c != null && _CompareColumn.TargetColumnKey.ToString() != c.Key && c.IsIdColumn)
                        {
                            // The offending column's name is kept in _MatchingErrorColName; the
                            // returned code alone does not carry it.
                            _MatchingErrorColName = c.Name;
                            return ERROR_CANTIMPORTINCOLUMN;
                        }
                    }
                }
                // This key, the text form of int.MinValue, is tested as meaning that no match
                // column is set. It is tested before the empty-matching check, so a missing match
                // column takes precedence over ERROR_NOCOLS.
                if (_CompareColumn.TargetColumnKey == "-2147483648")
                    return ERROR_NOMATCHCOL;
                else if (_Matching.Length == 0)
                {
                    return ERROR_NOCOLS;
                }

            }



            // The empty string is the success value callers test for.
            return "";
        }
        #endregion //Matching

        #region Import

        /// <summary>
        /// Führt einen Rollback der eventuell gestarteten Transaktion aus
        /// und räumt gegebenenfalls eine offene Ebene und die zugehörige
        /// Excelverbindung auf.
        /// </summary>
        /// 
        public void Abort()
        {
            // Each layer is rolled back only while its transaction flag is set and closed only
            // while its close flag is set. Every flag is cleared once handled, so a second Abort
            // does nothing more for that layer.
            if (_ImportTransactionRunning)
            {
                _Importlayer.RollbackTransaction();
                _ImportTransactionRunning = false;
            }
            if (_CloseImportLayer)
            {
                _Project.CloseResource(_Importlayer);
                _CloseImportLayer = false;
            }
            // The import layer reference is dropped even when it needed neither a rollback nor a
            // close.
            _Importlayer = null;


            if (_GeocodeTransactionRunning)
            {
                _GeocodeLayer.RollbackTransaction();
                _GeocodeTransactionRunning = false;
            }
            if (_CloseGeocodeLayer)
            {
                _Project.CloseResource(_GeocodeLayer);
                _CloseGeocodeLayer = false;
            }
            _GeocodeLayer = null;


            if (_SavedImportTransactionRunning)
            {
                _SavedImportLayer.RollbackTransaction();
                _SavedImportTransactionRunning = false;

            }
            if (_CloseSavedImportLayer)
            {
                _Project.CloseResource(_SavedImportLayer);
                _CloseSavedImportLayer = false;
            }
            // The saved-import layer is deleted only after the close step and only when
            // _DeleteSavedImportLayer is set. Commit clears that flag, so a committed recorded
            // import keeps its layer.
            if (_DeleteSavedImportLayer)
            {
                if (_SavedImportLayer!=null)
                {
                    _Project.DeleteResource(_SavedImportLayer);
                }
                _DeleteSavedImportLayer = false;
            }

            _SavedImportLayer = null;

            // Neue Layerstruktur wieder löschen
            if (_CreatedLayer!=null)
            {
                // The created layer's transaction is committed rather than rolled back. The layer
                // is then closed if it is locally open and deleted from the project. Commit in
                // geocode mode nulls _CreatedLayer, which keeps a successful geocoding result from
                // being removed here.
                _CreatedLayer.CommitTransaction();
                if (_CreatedLayer.IsLocalOpen)
                {
                    _CreatedLayer.Project.CloseResource(_CreatedLayer);
                }
                _Project.DeleteResource(_CreatedLayer);
                _CreatedLayer = null;
            }
        }

        /// <summary>
        /// liefert die QuellSpalten der angegeben Tabelle der angeschlossenen Datenquelle
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public SourceColumnWrapper[] GetSourceColumns(string tablename)
        {
            // Columns can only be obtained from OleDb files and ODBC sources. Text files,
            // clipboard data and unknown types return null, which callers must handle.
            switch (_DataSourceType)
            {
                case DataSourceType.File:
                    if (_FileType == FileType.OleDb)
                        return getColumnsFromDb(tablename, _DataSourceType);
                    else
                        return null;
                case DataSourceType.Clipboard:
                    //spalten nur von textdaten möglich!
                    return null;
                case DataSourceType.ODBC:
                    return getColumnsFromDb(tablename, _DataSourceType);
                default:
                    return null;
            }
        }


        /// <summary>
        /// liefert die ersten 10 Datensätze der angegeben Tabelle der angeschlossenen Datenquelle
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DataSet GetPreviewData(string tablename)
        {
            // The same rule holds for previews: only OleDb files and ODBC sources return data, and
            // every other case returns null.
            switch (_DataSourceType)
            {
                case DataSourceType.File:
                    if (_FileType == FileType.OleDb)
                        return getDBPreview(tablename, _DataSourceType);
                    else
                        return null;
                case DataSourceType.Clipboard:
                    //vorschau nur von textdaten möglich!
                    return null;
                case DataSourceType.ODBC:
                    return getDBPreview(tablename, _DataSourceType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a DataSet with one table named after the source table. Its columns come from the
        /// reader's schema, and it holds at most ten rows copied value by value from a "Select *"
        /// query.
        /// </summary>
        private DataSet getDBPreview(string tablename, DataSourceType dataSourceType)
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add(tablename);
            IDataReader dataReader = null;
            IDbCommand selectCommand = null;

            try
            {
                // The shared connection is opened if needed and left open afterwards; only the
                // reader and the command are released in the finally block.
                if (_Connection.State != ConnectionState.Open)
                {
                    _Connection.Open();
                }
                selectCommand = _Connection.CreateCommand();
                // The table name is delimited according to the source type by AddDelimiter before
                // it is put into the query text.
                selectCommand.CommandText = "Select * from " + AddDelimiter(tablename, dataSourceType);

                dataReader = selectCommand.ExecuteReader();

                DataTable schemaDataTable = dataReader.GetSchemaTable();

                int i;
                string colname;
                System.Type coltype;
                for (i = 0; i < schemaDataTable.Rows.Count; i++)
                {
                    // The schema table is read by position, taking the column name from field 0
                    // and the .NET type from field 5, so the code relies on the provider's schema
                    // column order.
                    colname = schemaDataTable.Rows[i][0].ToString();
                    coltype = ((System.Type)schemaDataTable.Rows[i][5]);
                    // Two source columns whose names differ only in case, or are identical, make
                    // DataTable.Columns.Add throw, and that exception propagates out of the
                    // preview.
                    dt.Columns.Add(colname, coltype);
                }
                schemaDataTable.Dispose();
                int counter = 0;
                // The counter is tested before Read, so an eleventh row is never fetched from the
                // reader.
                while (counter < 10 && dataReader.Read())
                {
                    counter++;
                    object[] colvalues = new object[dataReader.FieldCount];
                    for (int j = 0; j < colvalues.Length; j++)
                    {
                        colvalues[j] = dataReader.GetValue(j);
                    }
                    dt.Rows.Add(colvalues);
                }
                if (dt.Rows.Count == 0)
                {
                    object[] coldefaults = new object[dataReader.FieldCount];
                    for (int j1 = 0; j1 < coldefaults.Length; j1++)
                    {
                        coldefaults[j1] = new object();
                        
                    }
                }
            }
            finally
            {
                // An error while closing the reader is swallowed, so the inner finally still
                // disposes the command. An exception from the query itself still reaches the
                // caller after this cleanup.
                try
                {
                    if (dataReader != null)
                        dataReader.Close();
                }
                catch
                {
                }
                finally
                {
                    dataReader = null;
                    if (selectCommand != null)
                        selectCommand.Dispose();
                }
            }
            return ds;
        }

        private string AddDelimiter(string tablename, DataSourceType dataSourceType)
        {
            // ODBC table names are returned unchanged, with no quoting at all.
            if (dataSourceType == DataSourceType.ODBC)
                return tablename;

            // With _ForceSquareBrackets set, every name is bracketed and each closing bracket is
            // doubled, so "A]B" becomes "[A]]B]".
            if (_ForceSquareBrackets)
                return "[" + tablename.Replace("]", "]]") + "]";

            // Otherwise only names containing a space are quoted, with the single quote string on
            // both sides when one is set, or with the prefix/suffix pair when it is null. "Order
            // Items" could become "[Order Items]" with bracket prefix and suffix, while "Orders"
            // stays bare.
            if (tablename.Contains(" "))
            {
                if (_SQLIdentifierQuote == null)
                    return _SQLIdentifierPrefix + tablename + _SQLIdentifierSuffix;
                else
                    return _SQLIdentifierQuote + tablename + _SQLIdentifierQuote;
            }
            else
                return tablename;
        }

        /// <summary>
        /// Führt tatsächliche Daten-Transfer aus
        /// Die Daten werden in eine Tabelle geschrieben und gefüllt.
        /// </summary>
        /// <param name="wizard"></param>
        /// <returns>
        /// Fehlercodes:
        /// <br>ERROR_ACCESSDB - Zugriff auf Datenquelle nicht definiert</br>
        /// <br>ERROR_ACCESSFILE - Datei nicht vorhanden</br>
        /// <br>ERROR_CONCURRENCY - Ebene zum Schreiben gesperrt</br>
        /// <br>ERROR_INTERNAL - Interne Fehler der Datenübertragung</br>
        /// <br>ERROR_USERINTERRUPT - Benutzer-Abbruch von Eingabedaten</br>
        /// <br>ERROR_CANCEL - Import-Abbruch</br>
        /// </returns>
        internal string Execute(BaseWizard wizard)
        {
            // The wizard is stored for the progress control and the message boxes, and the per-run
            // correction and additional-match counters are reset before any mode runs.
            _Wizard = wizard;
            // The progress control is placed over the current step before the transfer starts,
            // because the import routines update it row by row.
            AddImportProgress();
            string retval = "";
            _ManuallyCorrectedCount = 0;
            _AdditionalMatchCount = 0;

            // start import
            try
            {
                // Only one of the three mode checks can match. Each mode handler returns an empty
                // string on success, and that empty string becomes "ImportFinished" below.
                if (_DataTransferMode == DataTransferMode.Import)
                {
                    retval = ExecuteImport();
                }
                if (_DataTransferMode == DataTransferMode.Geocode)
                {
                    // The geocoding result is converted to its string form, so it only reads as
                    // success here if that form is empty.
                    retval = ExecuteGeocode().ToString();
                }

                if (_DataTransferMode == DataTransferMode.Recorded)
                {
                    // A missing recorded-import file returns ERROR_SAVEDIMPORTDOESNOTEXIST without
                    // starting any layer work.
                    if (File.Exists(_SavedImportFilename))
                    {
                        retval = ExecuteSavedImport(_SavedImportFilename);
                    }
                    else
                        retval =
                            ERROR_SAVEDIMPORTDOESNOTEXIST;
                }
                
            }
            catch (Exception)
            {
                // Any exception that escapes the mode handlers is reported as ERROR_CANCEL.
                return ERROR_CANCEL;
            }
            RemoveImportProgress();
            // An empty result maps to the step name "ImportFinished"; every other value is passed
            // through as an error code.
            if (retval == "")
                return "ImportFinished";
            else
                return retval;
        }
        private void AddImportProgress()
        {
            // The progress control is created and brought to the front of the current step only
            // when a wizard is set; otherwise _ImportProgress keeps its previous value.
            if (_Wizard != null)
            {
                _ImportProgress = new ImportProgress();
                _ImportProgress.Control.Dock = DockStyle.Fill;
                _Wizard.CurrentStep.Controls.Add(_ImportProgress.Control);
                _ImportProgress.Control.BringToFront();
            }
        }
        private void RemoveImportProgress()
        {
            // Nothing is removed unless both the wizard and a progress control exist. The control
            // is disposed and the field cleared, so the next AddImportProgress starts fresh.
            if (_Wizard != null && _ImportProgress != null)
            {
                _Wizard.Controls.Remove(_ImportProgress.Control);
                _ImportProgress.Control.Dispose();
                _ImportProgress = null;
            }
        }
        #endregion //Import

        #region Commit

        /// <summary>
        /// Beendet die Importtransaktion positiv und speichert die Ebene
        /// gegebenenfalls.
        /// </summary>
        /// 
        public void Commit()
        {
            // Only file sources are added to the application's recent data files, and this happens
            // before the mode-specific commit.
            if (_DataSourceType == DataSourceType.File)
            {
                GuiComponentAccessor.Instance.RegioApplication.AddToRecentDataFiles(_DataSourceFileName);
            }
            if (_DataTransferMode == DataTransferMode.Import)
            {
                // The order is commit, then an optional save, then an optional close. The
                // transaction and close flags are cleared so that a later Abort neither rolls back
                // nor closes this layer again.
                _Importlayer.CommitTransaction();
                _ImportTransactionRunning = false;
                if (_SaveImportLayer)
                {
                    _Importlayer.Save();
                }
                if (_CloseImportLayer)
                {
                    _Importlayer.Project.CloseResource(_Importlayer);
                    _CloseImportLayer = false;
                }

            }
            else if (_DataTransferMode == DataTransferMode.Geocode)
            {
                _GeocodeLayer.CommitTransaction();
                _GeocodeTransactionRunning = false;
                if (_SaveGeocodeLayer)
                {
                    _GeocodeLayer.Save();
                }
                if (_CloseGeocodeLayer)
                {
                    _GeocodeLayer.Project.CloseResource(_GeocodeLayer);
                    _CloseGeocodeLayer = false;
                }
                // The geocoded layer is added to the active map only when a GUI manager exists and
                // _insertGeocodedLayerIntoActiveMap is set.
                if (_GuiManager != null && _insertGeocodedLayerIntoActiveMap)
                {
                    AddToMap(_GeocodeLayer);
                }
                // prevent layer removal in object desctruction
                this._CreatedLayer = null;

                // The city and street quality values from this run are handed to the dialog
                // manager once the geocode commit has finished.
                DialogManager.Instance.SetGeocoderQualitySettings(this._CityQuality, this._StreetQuality);
            }
            else if (_DataTransferMode == DataTransferMode.Recorded)
            {
                _SavedImportLayer.CommitTransaction();
                _SavedImportTransactionRunning = false;
                if (_SaveSavedImportLayer)
                {
                    _SavedImportLayer.Save();
                }
                if (_CloseSavedImportLayer)
                {
                    _SavedImportLayer.Project.CloseResource(_SavedImportLayer);
                    _CloseSavedImportLayer = false;
                }
                // Clearing the delete flag keeps a later Abort from deleting the saved-import
                // layer that was just committed.
                _DeleteSavedImportLayer = false;
                if (_InsertSavedImportLayer && _GuiManager != null)
                {
                    AddToMap(_SavedImportLayer);
                }

            }
        }

        /// <summary>
        /// inserts the provided layer into the semantically correct map
        /// </summary>
        /// <param name="layer"></param>
        private void AddToMap(Api.Layer layer)
        {
            // add layer to map if active map 
            // and not already present in the active map
            Map activeMap = _GuiManager.GetActiveMap();
            // Nothing happens when no map is active, the layer is null, or the map already holds a
            // layer with this key, so repeated calls never insert duplicates. InsertSorted decides
            // the layer's position in the map.
            if (activeMap != null &&
                layer != null &&
                activeMap.ContainsLayer(layer.Key) == false)
            {
                activeMap.InsertSorted(layer);
            }
        }

        /// <summary>
        /// Führt einen Rollback der Importtransaktion aus
        /// </summary>
        /// 
        public void Rollback()
        {
            // Only the current mode's transaction is rolled back; no layer is closed or deleted
            // here. In recorded mode the layer is also cleared through the SavedImportLayer
            // property rather than the field.
            if (_DataTransferMode == DataTransferMode.Import)
            {
                _Importlayer.RollbackTransaction();
                _ImportTransactionRunning = false;
            }
            else if (_DataTransferMode == DataTransferMode.Geocode)
            {
                _GeocodeLayer.RollbackTransaction();
                _GeocodeTransactionRunning = false;
            }
            else if (_DataTransferMode == DataTransferMode.Recorded)
            {
                _SavedImportLayer.RollbackTransaction();
                _SavedImportTransactionRunning = false;
                SavedImportLayer = null;
                
            }
        }

        #endregion //Commit

        public IAddressLocator[] GetAvailableGeocoders()
        {
            // When no geocoder is present the result is null rather than an empty array.
            if (GuiManager.RegioApplication.IsGeocoderPresent)
            {
                return GuiManager.RegioApplication.GeocoderApi.GetAvailableGeocoders();
            }
            return null;
        }
        #region Importer

        private string ExecuteImport()
        {

            // The transaction is started inside the try block, and _ImportTransactionRunning is
            // set so that Abort knows a rollback is pending. Each caught exception type rolls back
            // and is mapped to its own error code.
            try
            {
                //Import einsteigen
                _Importlayer.StartTransaction("TA_ImportWizard_Import");
                _ImportTransactionRunning = true;

                // The dispatch uses the DataSourceType property, while the calls below pass the
                // _DataSourceType field.
                switch (DataSourceType)
                {
                    case DataSourceType.File:

                        // OleDb files take the same database import as ODBC. Text files instead
                        // pass the separator, text marker, fixed-width column ends and encoding. A
                        // file of any other _FileType imports nothing but still returns success.
                        if (_FileType == FileType.OleDb)
                            executeDatabaseImport(_Connection, _SelectedTable, _CompareColumn, _Matching,
                                                  _Importlayer,
                                                  _MatchType, _CompareAsText, _SkipFormatError, _SkipUnmatched,
                                                  _CutDigits,
                                                  _CreateCounterColumn, _CounterColumnName, _ErrorFilePath,
                                                  _DataSourceType, _UseAdditionalMatchings);
                        else if (_FileType == FileType.Text)
                            executeTextImport(_Separator, _TextMarker, _FirstLineIsColumnHeader,
                                              _UseFixedWidth, _CompareColumn, _ColumnIndices, _DataSourceFileName,
                                              _Encoding,
                                              _Matching, _Importlayer, _MatchType, _CompareAsText,
                                              _SkipFormatError, _SkipUnmatched, _CutDigits,
                                              _CreateCounterColumn,
                                              _CounterColumnName, _ErrorFilePath, _UseAdditionalMatchings);
                        break;

                    case DataSourceType.ODBC:
                        executeDatabaseImport(_Connection, _SelectedTable, _CompareColumn, _Matching, _Importlayer,
                                              _MatchType, _CompareAsText,
                                              _SkipFormatError, _SkipUnmatched, _CutDigits, _CreateCounterColumn,
                                              _CounterColumnName,
                                              _ErrorFilePath, _DataSourceType, _UseAdditionalMatchings);
                        break;

                    case DataSourceType.Clipboard:
                        // Clipboard data is imported from the lines already held in
                        // _ClipboardLines rather than being read from the clipboard again.
                        executeClipboardImport(_ClipboardLines, _FirstLineIsColumnHeader, _UseFixedWidth,
                                               _Separator, _TextMarker, _CompareColumn,
                                               _ColumnIndices, _Matching, _Importlayer, _MatchType,
                                               _CompareAsText,
                                               _SkipFormatError, _SkipUnmatched, _CutDigits,
                                               _CreateCounterColumn, _CounterColumnName, _ErrorFilePath,
                                               _UseAdditionalMatchings);
                        break;
                }
            }
            catch (OleDbException)
            {
                // The specific exception types are caught before the general Exception, so each
                // maps to its own code; the order of these catch blocks matters.
                _Importlayer.RollbackTransaction();
                return ERROR_ACCESSDB;
            }
            catch (OdbcException)
            {
                _Importlayer.RollbackTransaction();
                return ERROR_ACCESSDB;
            }
            catch (IOException)
            {
                _Importlayer.RollbackTransaction();
                return ERROR_ACCESSFILE;
            }
            catch (RegioApplicationException)
            {
                _Importlayer.RollbackTransaction();
                return ERROR_INTERNAL;
            }
            catch (ConcurrencyException)
            {
                _Importlayer.RollbackTransaction();
                return ERROR_CONCURRENCY;
            }
            catch (CancelledByUserException)
            {
                _Importlayer.RollbackTransaction();
                return ERROR_USERINTERRUPT;
            }
            catch (CancelledByPluginException)
            {
                _Importlayer.RollbackTransaction();
                return ERROR_PLUGININTERRUPT;
            }
            catch (Exception exc)
            {
                // An unexpected exception is shown to the user with its message and stack trace
                // before the rollback, and is then reported as ERROR_CANCEL.
                GuiMessages.ShowHint(exc.Message + "\n" + exc.StackTrace);
                _Importlayer.RollbackTransaction();
                return ERROR_CANCEL;
            }
            // The empty string means success, and Execute turns it into "ImportFinished".
            return "";
        }

        /// <summary>
        /// Makes two passes over the clipboard lines. The first pass measures field lengths and
        /// widens target columns, the second imports each line through the adapter, and the results
        /// are then reported. Any exception closes the error file and removes the progress control,
        /// then is rethrown to ExecuteImport, which rolls back the transaction.
        /// </summary>
        private void executeClipboardImport(string[] clipboardLines, bool firstLineIsColumnHeader, bool useFixedWidth,
                                            char separator, char textmarker, ImportColumnMatching compareColumn,
                                            SortedList columnIndices, ImportColumnMatching[] importColumnConfigs,
                                            Layer selectedTargetLayer, LayerImportMatching matchType,
                                            bool compareAsText,
                                            bool skipFormatError, bool skipUnmatched, int cutDigits, bool countData,
                                            string countColName, string errorFilePath, bool useAdditionalMatchingsData)
        {
            // The geocoding column handed to the adapter has the no-column key, NoOperation action
            // and source index -1, because this path runs a match import (GeocodeType.Match)
            // without geocoding.
            ImportColumnMatching importColumn = new ImportColumnMatching("",
                                                                         "-2147483648",
                                                                         "",
                                                                         LayerColumnType.Object,
                                                                         ColumnImportAction.NoOperation, -1, false,
                                                                         NumberFormatInfo.CurrentInfo);

            // These strings exist only because getImportAdapter takes them by ref; their values
            // are not used afterwards in this method.
            string geocodingStreet = "";
            string geocodingPlace = "";

            // initalisiere normale Tabelle
            ImportAdapter ia = getImportAdapter(
                /* columns */ importColumnConfigs,
                /* layer */ selectedTargetLayer,
                /* matchType */ matchType,
                /* compareAsText */ compareAsText,
                /* importMapping */ false,
                /* geocodingType */ GeocodeType.Match,
                /* recordedImport */ false,
                /* geoMatchingParams */ null,
                /* geocodingColumn */ importColumn,
                /* matchingColumn */ compareColumn,
                /* createCounterColumn */ countData,
                /* countColName */ countColName,
                /* createOriginColumn */ false,
                /* createSelectedGeocoderNameColumn */ false,
                /* createGeocodingQualityColumn */ false,
                /* createGeocodingCoordinatesColumn */ false,
                /* addOriginalGeocodedSourceColumn */ new ImportColumnMatching(),
                /* createFailureReasonColumn */ false,
                /* geocodingStreet */ ref geocodingStreet,
                /* geocodingPlace */ ref geocodingPlace,
                /* filename */ "",
                /* tablename */ "",
                /* autoMatch */ false,
                /* beginEndTransactionCounts */ _beginEndTransactionCounts,
                /* useAdditionalMatchingsData */ useAdditionalMatchingsData);

            // The adapter from this run is kept in _PreviousExecutionImportAdapter for use after
            // the method returns.
            _PreviousExecutionImportAdapter = ia;

            // initalisiere Fehlertabelle
            DataSet errors = getErrorDataSet(false, GeocodeType.Match, LayerType.INVALID,
                /* first geocoding config */ null, null, null, null, null, null, null, null, null, null,
                null, null, compareColumn, importColumnConfigs);

            ArrayList errorMatchings = new ArrayList();
            ErrorWriter errorFileWriter = null;

            try
            {
                int realColumnCount = 0;
                //zu beschreibende Spalten zählen
                ArrayList sourceIndexList = new ArrayList();
                ArrayList targetKeyList = new ArrayList();
                // Only matchings whose target type is Object are measured. Their source indices
                // and target keys go into two parallel lists, so position j in both lists refers
                // to the same column.
                foreach (ImportColumnMatching c in ia.ImportColumnMatchings)
                {
                    if (c.TargetColumnType == LayerColumnType.Object)
                    {
                        sourceIndexList.Add(c.SourceColumnIndex);
                        targetKeyList.Add(c.TargetColumnKey);
                        realColumnCount++;
                    }
                }

                //Feld zur Bestimmung der maximalen Feldlängen
                int[] maxColumnLength = new int[sourceIndexList.Count];
                for (int i = 0; i < maxColumnLength.Length; i++) maxColumnLength[i] = 0;

                //maximale Längen der einzelnen Spalten auskundschaften
                _ImportProgress.Control.Refresh();
                // Repainting and DoEvents keep the window responsive while the lines are measured.
                // Inside the loop this, together with CheckCancelled, is done on every hundredth
                // line (0, 100, 200 and so on).
                Application.DoEvents();

                string[] lineParts;
                string line = "";
                for (int i = 0; i < clipboardLines.Length; i++)
                {
                    _ImportProgress.Action =
                        GuiManager.StringTable.Get("ImportActionTest", i);
                    if (i % 100 == 0)
                    {
                        _ImportProgress.Control.Refresh();
                        Application.DoEvents();
                        CheckCancelled();
                    }
                    line = clipboardLines[i];
                    // The header line is skipped. When no Object columns exist, the loop still
                    // runs for the progress text but measures nothing.
                    if (i == 0 && firstLineIsColumnHeader) continue;
                    if (realColumnCount <= 0) continue;
                    if (useFixedWidth)
                    {
                        // In fixed-width mode, columnIndices holds the end positions in order, and
                        // each field runs from the previous end to the current one. Ends 5 and 12
                        // give the fields at characters 0 to 4 and 5 to 11. A line shorter than an
                        // end position makes Substring throw, which ends the import through the
                        // catch below.
                        lineParts = new string[columnIndices.Count];
                        int columnStart = 0;
                        for (int j = 0; j < columnIndices.Count; j++)
                        {
                            lineParts[j] = line.Substring(columnStart,
                                                          ((int)columnIndices.GetByIndex(j)) - columnStart);
                            // Text marker characters are turned into spaces and the field is
                            // trimmed, so a marked value such as "'Bonn'" measures as "Bonn".
                            lineParts[j] = lineParts[j].Replace(textmarker.ToString(), " ");
                            lineParts[j] = lineParts[j].Trim();
                            columnStart = (int)columnIndices.GetByIndex(j);
                        }
                    }
                    else //delimited
                    {
                        // Delimited lines are split with the separator and text marker, and each
                        // field is trimmed before its length is measured.
                        lineParts = splitLine(line, separator, textmarker);
                        for (int j = 0; j < lineParts.Length; j++)
                        {
                            lineParts[j] = lineParts[j].Trim();
                        }
                    }
                    for (int j = 0; j < sourceIndexList.Count; j++)
                    {
                        // A line with fewer fields than a source index contributes nothing to that
                        // column's maximum.
                        if ((int)sourceIndexList[j] < lineParts.Length)
                        {
                            string part = lineParts[(int)sourceIndexList[j]];
                            if (part.Length > maxColumnLength[j])
                            {
                                maxColumnLength[j] = part.Length;
                            }
                        }
                    }
                }
                // A target column's length is only ever increased, up to at most 1024. A longest
                // value of 30 raises a length of 20 to 30, a longest value of 5000 raises it to
                // 1024, and a column already 50 long is left unchanged.
                for (int i = 0; i < sourceIndexList.Count; i++)
                {
                    if (selectedTargetLayer.Columns[targetKeyList[i].ToString()].Length <
                        Math.Min(maxColumnLength[i], 1024))
                    {
                        selectedTargetLayer.Columns[targetKeyList[i].ToString()].Length =
                            Math.Min(maxColumnLength[i], 1024);
                    }
                }

                _ImportProgress.RowCount = clipboardLines.Length;
                _ImportProgress.Action =
                    GuiManager.StringTable.Get("ImportActionImport");
                //wegen Performance nur alle ??? Zeilen die _Importprogress.Control aktualisieren
                int refreshCount = Math.Min(clipboardLines.Length / 100, 100);
                int refreshControl = refreshCount + 1;
                // BeginImport is called before the first row, and EndImport is called after the
                // results have been reported.
                ia.BeginImport();
                errorFileWriter = null;
                // An error file is written only when a path is set; otherwise errorFileWriter
                // stays null and the row importers receive null.
                if (errorFilePath != null)
                {
                    errorFileWriter = new ErrorWriter(errorFilePath, importColumnConfigs, DataTransferMode.Import,
                                                      GeocodeType.Match, LayerType.LAYER, _saveOnlySourceDataToErrorFile);
                }

                //Import
                string crtLine = "";
                // The counter is zero only before the first line, so the header test skips the
                // first line only. Empty lines also bump it, but they are skipped without being
                // counted in OverallRows, even though RowCount includes them.
                int firstLineCounter = 0;
                // One length accumulator per matching is filled by importFixed or importSplit, and
                // is later turned into decimal places for Decimal columns.
                double[] lengths = new double[ia.ImportColumnMatchings.Length];
                for (int i = 0; i < lengths.Length; i++)
                    lengths[i] = 0;
                for (int iadapterstep = 0; iadapterstep < clipboardLines.Length; iadapterstep++)
                {
                    if (firstLineIsColumnHeader && firstLineCounter == 0)
                    {
                        firstLineCounter++;
                        continue;
                    }

                    crtLine = clipboardLines[iadapterstep];
                    if (crtLine == "")
                    {
                        //leere Datensätze nicht zählen
                        firstLineCounter++;
                        continue;
                    }

                    LayerImportResult result;
                    if (useFixedWidth)
                    {
                        result = importFixed(crtLine, textmarker, ia, compareColumn, columnIndices, errors,
                                             errorMatchings, cutDigits, lengths, errorFileWriter);
                    }
                    else
                    {
                        result = importSplit(crtLine, separator, textmarker, ia, compareColumn, errors,
                                             errorMatchings, cutDigits, lengths,
                                             errorFileWriter);
                    }
                    // Every processed line raises OverallRows and exactly one other counter. Any
                    // result that is neither Ok nor NotFound is counted as a format error.
                    if (result.ResultType == LayerImportResultType.Ok)
                    {
                        _ImportProgress.ImportedRows++;
                        _ImportProgress.OverallRows++;
                    }
                    else if (result.ResultType == LayerImportResultType.NotFound)
                    {
                        _ImportProgress.NotFoundRows++;
                        _ImportProgress.OverallRows++;
                    }
                    else
                    {
                        _ImportProgress.FormatErrorRows++;
                        _ImportProgress.OverallRows++;
                    }

                    refreshControl++;
                    if (refreshControl > refreshCount)
                    {
                        _ImportProgress.Control.Refresh();
                        Application.DoEvents();
                        CheckCancelled();
                        refreshControl = 0;
                    }
                } // for

                if (errorFileWriter != null) { errorFileWriter.Close(); errorFileWriter = null; }

                // ein bissl beschönigen...
                MatchedRowCount = _ImportProgress.ImportedRows;
                NotFoundRowCount = _ImportProgress.NotFoundRows;
                FormatErrorCount = _ImportProgress.FormatErrorRows;

                // Errors are reported and kept only when at least one of the two skip options is
                // off and at least one row failed.
                if (!(SkipFormatError && SkipUnmatched))
                {
                    if (errors.Tables[0].Rows.Count > 0) // fehlgeschlagene
                    {
                        // When the too-many-errors flag is set, an information box quoting
                        // MAXERRORS is shown before the error list.
                        if (_TextImportTooManyErrors)
                        {
                            MessageBox.Show(_Wizard,
                                            GuiManager.StringTable.Get("TooManyErrorsText", MAXERRORS),
                                            GuiManager.StringTable.Get("TooManyErrorsCaption"),
                                             MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        // The error list dialog is modal, owned by _Control, and disposed right
                        // after it closes; it receives the failed rows, the error matchings, the
                        // target layer and the adapter.
                        if (_showErrorListAfterImport)
                        {
                            // Fehlerliste zeigen
                            frmShowDataset frm = new frmShowDataset(this);
                            frm.StartPosition = FormStartPosition.CenterParent;
                            frm.Data = errors;
                            frm.ErrorList = errorMatchings;                            
                            frm.TargetLayer = _Importlayer;
                            frm.ImportAdapter = ia;
                            frm.ShowDialog(_Control);
                            frm.Dispose();
                        }
                        // The failed rows and error matchings remain available in fields after the
                        // dialog, even when no list was shown.
                        _importFailures = errors;
                        _importErrors = errorMatchings;

                    } // if count > 0
                } // if feedbackdialog
                // AdditionalMatchCount is read from the adapter before EndImport, which is passed
                // false here.
                AdditionalMatchCount = ia.AdditionalMatchCount;
                ia.EndImport(/* success */false);

                //Umwandlung der decimalen Spalten vom Double- in den Layer-Type
                for (int i = 0; i < ia.ImportColumnMatchings.Length; i++)
                {
                    // Index i runs over ImportColumnMatchings, the same order used for the lengths
                    // array, so each Decimal target column gets decimal places computed from its
                    // own accumulated value.
                    if (ia.ImportColumnMatchings[i].TargetColumnType == LayerColumnType.Decimal)
                    {
                        selectedTargetLayer.Columns[ia.ImportColumnMatchings[i].TargetColumnKey.ToString()]
                            .DecimalPlaces = calcDecimalPlacesAfterImport(lengths[i]);
                    }
                }
            }
            catch
            {
                // Errors during cleanup are swallowed so that the bare throw below rethrows the
                // original exception with its stack trace intact.
                if (errorFileWriter != null)
                {
                    try
                    {
                        errorFileWriter.Close();
                    }
                    catch
                    {
                    }
                }
                if (_ImportProgress != null)
                {
                    try
                    {
                        RemoveImportProgress();
                    }
                    catch
                    {
                    }
                }
                throw;
            }
        }
        #endregion // Importer



    } //public class
} //namespace SymeLor.GeoMarketing.Gui.Wizard
