/*
 * Runs one geocoding import into the wizard's target layer and turns its outcome into a status
 * string. ExecuteGeocode checks that a geocoder is present for address geocoding, starts a layer
 * transaction, loads the match layer if it is not open, and then hands the wizard's settings to
 * the routine for database, text or clipboard input. executeDatabaseGeocode scans the source table
 * once to widen string target columns, reads it again row by row, and geocodes each row by match
 * key, coordinates or address for point or line targets. It counts the results on _ImportProgress,
 * collects error rows for a dialog and an optional error file, and ends the import through the
 * adapter. Any exception rolls back the transaction and becomes one of the ERROR_ codes; success
 * returns an empty string.
 */
using System;
using System.Collections;
using System.Data;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Data.Odbc;
using System.Data.OleDb;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    public partial class DataHandler
    {
        /// <summary>
        /// Returns "" on success or one of the ERROR_ constants. It needs the wizard fields to be
        /// filled first; _GeocodeLayer must be set, because every catch clause rolls back on it. On
        /// success the transaction is neither committed nor rolled back here, and
        /// _GeocodeTransactionRunning stays true.
        /// </summary>
        internal string ExecuteGeocode()
        {
            //initializing is made from wizard
            _UpdatedRecords = 0;

            // Records whether this call loaded the match layer, so that the finally block closes
            // only a layer it opened itself and leaves one the user already had open untouched.
            bool matchLayerTemporaryOpened = false;
            
            // This check runs before the transaction starts, so a missing geocoder returns without
            // any rollback. Match and coordinate geocoding need no geocoder and pass through.
            if(_GeocodeType == GeocodeType.Address && !GuiManager.RegioApplication.IsGeocoderPresent)
                return ERROR_NOGEOCODER;

            try
            {
                // All layer writes made by the routines below happen inside this transaction,
                // which lets each catch clause discard a partial import with one rollback.
                _GeocodeLayer.StartTransaction("TA_ImportWizard_Geocode");
                _GeocodeTransactionRunning = true;
                // Matching needs the match layer's data loaded. A layer that is already open
                // locally is used as it is and is not closed afterwards.
                if(_MatchLayer != null && !_MatchLayer.IsLocalOpen)
                {
                    _MatchLayer.Project.LoadResource(_MatchLayer);
                    matchLayerTemporaryOpened = true;
                }

                // Every column matching starts the run with Initialize set to false, including
                // when the wizard runs the geocode again with the same matchings.
                for(int i=0; i<_Matching.Length; i++)
                {
                    _Matching[i].Initialize = false;
                }
                   
                // A data source type that no case lists, or a File source whose FileType is
                // neither OleDb nor Text, runs nothing and falls through to the empty success
                // string.
                switch(_DataSourceType)
                {
                    case DataSourceType.File:
                        // OleDb files share the database routine with ODBC sources because both
                        // are read through _Connection as an IDbConnection. Text files are parsed
                        // from _DataSourceFileName by executeTextGeocode instead.
                        if(_FileType == FileType.OleDb)
                            executeDatabaseGeocode(_Connection, _SelectedTable, _GeocodeType, _GeocodeLayer.Type, 
                                _SourceStartMatchColumn, _SourceEndMatchColumn, _SourceStartXColumn, _SourceStartYColumn, 
                                _SourceEndXColumn, _SourceEndYColumn, _SourceStartCity, _SourceStartZip, _SourceStartStreet,
                                _SourceEndCity, _SourceEndZip, _SourceEndStreet,
                                _CityQuality, _StreetQuality, _Geocoders, _SaveQualityInLayer, _CompareColumn, 
                                _Matching, _GeocodeLayer, _MatchType, _CompareAsText, _MatchLayer, _LayerMatchColumn, 
                                _SkipFormatError, _SkipUnmatched, _CutDigits, _ErrorFilePath,
                                _DataSourceType, _UpdateOnGeocode, _UpdateExistingData, _RemoveUnupdatedObjects, 
                                _RepositionUpdatedObjects, _ExtendedGcCompareColumn, 
                                _CreateTimestampColumns, ref _CreateTimestampColumnKey, ref _UpdateTimestampColumnKey, 
                                _CreateTimestampColumnName, _UpdateTimestampColumnName, _SaveGCAddressInLayer, 
                                _UseAdditionalMatchings);
                         else if(_FileType == FileType.Text)
                            executeTextGeocode(_Separator, _FirstLineIsColumnHeader, _UseFixedWidth, _TextMarker, 
                                _DataSourceFileName, _Encoding, _GeocodeType, _GeocodeLayer.Type,
                                _SourceStartMatchColumn, _SourceEndMatchColumn, _SourceStartXColumn, _SourceStartYColumn, 
                                _SourceEndXColumn, _SourceEndYColumn, _SourceStartCity, _SourceStartZip, _SourceStartStreet,
                                _SourceEndCity, _SourceEndZip, _SourceEndStreet,
                                _CityQuality, _StreetQuality, _SaveQualityInLayer, _Geocoders, _CompareColumn, 
                                _Matching, _GeocodeLayer, _MatchType, _CompareAsText, _MatchLayer, _LayerMatchColumn, 
                                _SkipFormatError, _SkipUnmatched, _ColumnIndices, _CutDigits, _ErrorFilePath,
                                _UpdateOnGeocode, _UpdateExistingData, _RemoveUnupdatedObjects, _RepositionUpdatedObjects, 
                                _ExtendedGcCompareColumn, _CreateTimestampColumns, ref _CreateTimestampColumnKey, 
                                ref _UpdateTimestampColumnKey, _CreateTimestampColumnName, _UpdateTimestampColumnName,
                                _SaveGCAddressInLayer, _UseAdditionalMatchings);
                        break;
                    // ODBC passes exactly the same arguments as the OleDb file case, including
                    // _DataSourceType, which executeDatabaseGeocode uses to delimit the table
                    // name.
                    case DataSourceType.ODBC:
                        executeDatabaseGeocode(_Connection, _SelectedTable, _GeocodeType, _GeocodeLayer.Type, 
                            _SourceStartMatchColumn, _SourceEndMatchColumn, _SourceStartXColumn, _SourceStartYColumn, 
                            _SourceEndXColumn, _SourceEndYColumn, _SourceStartCity, _SourceStartZip, _SourceStartStreet,
                            _SourceEndCity, _SourceEndZip, _SourceEndStreet,
                            _CityQuality, _StreetQuality, _Geocoders, _SaveQualityInLayer, _CompareColumn, 
                            _Matching, _GeocodeLayer, _MatchType, _CompareAsText, _MatchLayer, _LayerMatchColumn, 
                            _SkipFormatError, _SkipUnmatched, _CutDigits, _ErrorFilePath,
                            _DataSourceType, _UpdateOnGeocode, _UpdateExistingData, _RemoveUnupdatedObjects, 
                            _RepositionUpdatedObjects, _ExtendedGcCompareColumn, 
                            _CreateTimestampColumns, ref _CreateTimestampColumnKey, ref _UpdateTimestampColumnKey, 
                            _CreateTimestampColumnName, _UpdateTimestampColumnName, _SaveGCAddressInLayer, 
                            _UseAdditionalMatchings);
                        break;
                    // Clipboard input uses the already captured _ClipboardLines with the same text
                    // options as a text file (header line, fixed width, separator, text marker),
                    // but it has no file name or encoding.
                    case DataSourceType.Clipboard:
                        executeClipboardGeocode(_ClipboardLines, _FirstLineIsColumnHeader, _UseFixedWidth, _Separator, 
                            _TextMarker, _GeocodeType, _GeocodeLayer.Type, 
                            _SourceStartMatchColumn, _SourceEndMatchColumn, _SourceStartXColumn, _SourceStartYColumn, 
                            _SourceEndXColumn, _SourceEndYColumn, _SourceStartCity, _SourceStartZip, _SourceStartStreet,
                            _SourceEndCity, _SourceEndZip, _SourceEndStreet,
                            _CityQuality, _StreetQuality, _SaveQualityInLayer, _Geocoders, _CompareColumn, 
                            _Matching, _GeocodeLayer, _MatchType, _CompareAsText, _MatchLayer, _LayerMatchColumn, 
                            _SkipFormatError, _SkipUnmatched, _ColumnIndices, _CutDigits, _ErrorFilePath,
                            _UpdateOnGeocode, _UpdateExistingData, _RemoveUnupdatedObjects, _RepositionUpdatedObjects, 
                            _ExtendedGcCompareColumn, _CreateTimestampColumns, ref _CreateTimestampColumnKey, 
                            ref _UpdateTimestampColumnKey, _CreateTimestampColumnName, _UpdateTimestampColumnName,
                            _SaveGCAddressInLayer, _UseAdditionalMatchings);
                        break;
                }
            }
            catch(OleDbException)
            {
                // Every catch clause below first rolls back the transaction started above and then
                // returns a code. OleDb and ODBC errors both map to ERROR_ACCESSDB.
                _GeocodeLayer.RollbackTransaction();
                return ERROR_ACCESSDB;
            }
            catch(OdbcException)
            {
                _GeocodeLayer.RollbackTransaction();
                return ERROR_ACCESSDB;
            }
            catch(IOException)
            {
                // Any IOException raised during the run, whether from reading the source or from
                // file output, maps to ERROR_ACCESSFILE.
                _GeocodeLayer.RollbackTransaction();
                return ERROR_ACCESSFILE;
            }
            catch(RegioApplicationException) //primär Exceptions von Plugins
            {
                _GeocodeLayer.RollbackTransaction();
                return ERROR_INTERNAL;
            }
            catch(ConcurrencyException)
            {
                // A concurrency failure gets its own code so the caller can report it apart from
                // general access errors.
                _GeocodeLayer.RollbackTransaction();
                return ERROR_CONCURRENCY;
            }
            catch(CancelledByUserException)
            {
                //Canceln des Dialoges durch User/Plugin: nichts anzeigen
                _GeocodeLayer.RollbackTransaction();
                // User and plugin cancellation return different codes, so the caller can tell
                // which side stopped the import.
                return ERROR_USERINTERRUPT;
            }
            catch(CancelledByPluginException)
            {
                //Canceln des Dialoges durch User/Plugin: nichts anzeigen
                _GeocodeLayer.RollbackTransaction();
                return ERROR_PLUGININTERRUPT;
            }
            catch
            {
                // The bare catch takes every exception not named above and reports it as
                // ERROR_CANCEL.
                _GeocodeLayer.RollbackTransaction();
                return ERROR_CANCEL;
            }
            finally
            {
                // The finally block also runs on each early return from the catch clauses, so a
                // match layer loaded by this call is closed on both failure and success.
                if(_MatchLayer != null)
                {
                    if(matchLayerTemporaryOpened)
                    {
                        _MatchLayer.Project.CloseResource(_MatchLayer);
                        matchLayerTemporaryOpened = false;
                    }
                }
            }

            // An empty string is the only success value. Callers compare against it to tell
            // success from the ERROR_ codes.
            return "";
        }
        
        /// <summary>
        /// Imports and geocodes every row of tableName into selectedTargetLayer. geocodeType
        /// selects match keys, coordinates or the address path (any other value), and
        /// geocodeTargetLayerType selects point or line handling. For a layer type that is neither
        /// Point nor Line, the field values are read but the adapter is never called, the result
        /// stays Ok, and the row counts as imported. The ref timestamp keys are passed on to
        /// getImportAdapter, so keys set there reach the caller's fields. Exceptions are rethrown
        /// after cleanup, and the connection is always closed.
        /// </summary>
        private void executeDatabaseGeocode(IDbConnection connection, string tableName, GeocodeType geocodeType, LayerType geocodeTargetLayerType,
            SourceColumnWrapper geocodeSourceStartMatchColumn, SourceColumnWrapper geocodeSourceEndMatchColumn, 
            SourceColumnWrapper geocodeSourceStartXColumn, SourceColumnWrapper geocodeSourceStartYColumn, 
            SourceColumnWrapper geocodeSourceEndXColumn, SourceColumnWrapper geocodeSourceEndYColumn, 
            SourceColumnWrapper geocodeSourceStartCity, 
            SourceColumnWrapper geocodeSourceStartZip, SourceColumnWrapper geocodeSourceStartStreet,
            SourceColumnWrapper geocodeSourceEndCity, 
            SourceColumnWrapper geocodeSourceEndZip, SourceColumnWrapper geocodeSourceEndStreet,
            int minCityQuality, int minStreetQuality, IAddressLocator[] geocoders, 
            bool saveQualityInLayer, ImportColumnMatching compareColumn, 
            ImportColumnMatching[] importColumnConfigs, Layer selectedTargetLayer, 
            LayerImportMatching matchType, bool compareAsText, Layer geocodeMatchLayer, ImportColumnMatching geocodeMatchColumn,
            bool skipFormatError, bool skipUnmatched, int cutDigits, string errorFilePath, DataSourceType dataSourceType, 
            bool updateOnGeocode, bool updateExistingData, bool removeUnupdatedObjects, bool repositionUpdatedObjects,
            ImportColumnMatching extendedGcCompareColumn, 
            bool createTimestampColumns, ref string createTimestampColumnKey, ref string updateTimestampColumnKey, 
            string createTimestampColumnName, string updateTimestampColumnName, 
            bool addGcAdresses, bool useAdditionalMatchingsData)
        {
            //der ImportAdapter
            ImportAdapter importAdapter = getImportAdapter(importColumnConfigs, selectedTargetLayer, matchType, 
                compareAsText, true, geocodeType, saveQualityInLayer, geocodeMatchLayer, geocodeMatchColumn, 
                compareColumn, false, "", 
                updateOnGeocode, updateExistingData, removeUnupdatedObjects, repositionUpdatedObjects, extendedGcCompareColumn,
                createTimestampColumns, ref createTimestampColumnKey, ref updateTimestampColumnKey, 
                createTimestampColumnName, updateTimestampColumnName, addGcAdresses, _beginEndTransactionCounts,
                useAdditionalMatchingsData);
            // Keeps the adapter in a field so it is still reachable after this method returns,
            // including when a later step throws.
            _PreviousExecutionImportAdapter = importAdapter;

            //DataSet, in das die fehlerhaften Zeilen geschrieben werden    
            DataSet dataSet = getErrorDataSet(true, geocodeType, geocodeTargetLayerType, 
                geocodeSourceStartMatchColumn, geocodeSourceEndMatchColumn, 
                geocodeSourceStartXColumn, geocodeSourceStartYColumn, 
                geocodeSourceEndXColumn, geocodeSourceEndYColumn,
                geocodeSourceStartCity, geocodeSourceStartZip, geocodeSourceStartStreet,
                geocodeSourceEndCity, geocodeSourceEndZip, geocodeSourceEndStreet,
                compareColumn, importColumnConfigs);

            //da die Fehler-IDs nach Positionsnummer im DataSet gefüllt werden müssen, müssen diese gesamt
            //in einem Zwischenspeicher aufgefangen werden - für die Referenz in MainModule
            ArrayList errorArrayList = new ArrayList();
            // The command and the error writer are declared outside the try block so that the
            // catch and finally blocks can close and dispose them.
            IDbCommand command = null;
            ErrorWriter errorWriter = null;

            //IDataReader zum Auslesen der einzelnen Werte
            try
            {
                // Opens the connection only if needed. The finally block closes it in every case,
                // even when it arrived already open.
                if(connection.State != ConnectionState.Open)
                    connection.Open();

                // This one command object is reused for all three queries: the length scan, the
                // row count and the import read.
                command = connection.CreateCommand();
                // alMatchedColumns and alMatchedColumnsIDs are filled in step, so position i in
                // both refers to the same string-typed target column: its source index and its
                // target key.
                int iNumMatchedColumns = 0;
                ArrayList alMatchedColumns = new ArrayList(), alMatchedColumnsIDs = new ArrayList();
                ImportColumnMatching[] importColumnMatchings = importAdapter.ImportColumnMatchings;
                foreach(ImportColumnMatching matching in importColumnMatchings)
                {
                    if(matching.TargetColumnType == LayerColumnType.String)
                    {
                        alMatchedColumns.Add(matching.SourceColumnIndex);
                        alMatchedColumnsIDs.Add(matching.TargetColumnKey);
                        iNumMatchedColumns++;
                    }
                }
                // Repaints the progress window and pumps messages before the length scan, which
                // reads the whole table and can take a long time.
                _ImportProgress.Control.Refresh();
                Application.DoEvents();
                if(iNumMatchedColumns > 0)//wenn keine String-Felder importiert werden sollen, muss die Feldlänge nicht ermittelt werden 
                {
                    // One maximum text length per string column, aligned by index with
                    // alMatchedColumns and starting at 0.
                    int[] MaxColumnTextLen = new int[alMatchedColumns.Count];
                    for (int i = 0; i < MaxColumnTextLen.Length; i++ )
                        MaxColumnTextLen[i] = 0;
                    // AddDelimiter quotes the table name in the form the data source type needs.
                    // The scan reads every row but only looks at the string columns.
                    command.CommandText = "select * from " + AddDelimiter(tableName, dataSourceType);
                    IDataReader reader = command.ExecuteReader();
                    string sTemp1 = "";
                    // Counts the rows scanned so far, for the progress text.
                    int iParseetiemrVonDialodHelper = 0;
                    while(reader.Read())
                    {
                        iParseetiemrVonDialodHelper++;
                        _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionTest", iParseetiemrVonDialodHelper);
                        // Every 100 scanned rows the window is repainted, messages are pumped and
                        // CheckCancelled is called. Between those points the scan does not check
                        // for cancellation.
                        if(iParseetiemrVonDialodHelper % 100 == 0)
                        {
                            _ImportProgress.Control.Refresh();
                            Application.DoEvents();
                            CheckCancelled();
                        }
                        for (int MaxColumnTextLenI1 = 0; MaxColumnTextLenI1 < alMatchedColumns.Count; MaxColumnTextLenI1++ )
                        {
                            object objValue = reader.GetValue((int)(alMatchedColumns[MaxColumnTextLenI1]));
                            // DBNull counts as length 0. Any other value is measured by its
                            // ToString text, so the number 12345 counts as 5.
                            if (objValue is DBNull)
                                sTemp1 = "";
                            else
                                sTemp1 = objValue.ToString();
                            if (sTemp1.Length > MaxColumnTextLen[MaxColumnTextLenI1])
                                MaxColumnTextLen[MaxColumnTextLenI1] = sTemp1.Length;
                        }
                    }
                    // The scan reader is closed before the same command runs the count and opens
                    // the import reader.
                    reader.Close();
                    //die Feldlängen setzen
                    for (int i = 0; i < alMatchedColumns.Count; i++)
                    {
                        // A target column's length only grows and never exceeds 1024. A column of
                        // length 50 with a longest value of 2000 becomes 1024; a column of length
                        // 200 with a longest value of 80 stays 200.
                        if (selectedTargetLayer.Columns[alMatchedColumnsIDs[i].ToString()].Length < Math.Min(MaxColumnTextLen[i], 1024))
                            selectedTargetLayer.Columns[alMatchedColumnsIDs[i].ToString()].Length = Math.Min(MaxColumnTextLen[i], 1024);
                    }
                }


                //auslesen der Zeilenanzahl
                command.CommandText = "select count(*) from " + AddDelimiter(tableName, dataSourceType);
                // Convert.ToInt32 accepts whatever numeric type the provider returns for count(*).
                object countValue = command.ExecuteScalar();
                //setzen der Zeilenanzahl zur Prozentanzeige
                _ImportProgress.RowCount = Convert.ToInt32(countValue);
                // The interval below is RowCount/100, capped at 100. With 5000 rows it is 50, so
                // the window refreshes every 51 rows. With fewer than 100 rows it is 0, so the
                // window refreshes after every row.
                _ImportProgress.Action = GuiManager.StringTable.Get("ImportActionImport");
                //jedes 1% muss das Progressfenster in den Vordergrund kommen
                int showProgressAfterDataset = Math.Min(_ImportProgress.RowCount/100, 100), countShow = 0;

                //aktuelle Daten auslesen
                command.CommandText = "select * from " + AddDelimiter(tableName, dataSourceType);
                // A second full read of the table, this time to import. Because of it, rows added
                // or removed after the count can make the progress percentage differ from the
                // actual number of rows read.
                IDataReader dataReader = command.ExecuteReader();

                //alle Fehlerzeilen müssen gezählt werden (auch nach Erreichen von MAXERRORS Fehlerzeilen im
                //DataSet Dataset)
                int importErrorRows = 0;
                //flag, wird auf true gesetzt, wenn more than MAXERRORS errors
                bool bMoreErrorsThanMAXERRORS = false;
                //ein array vom Typ double, um die Zahl der Nachkommastellen zu speichern
                double[] arrAfterCommaMax = new double[importColumnMatchings.Length];
                // For each matching, arrAfterCommaMax holds the largest value seen in a Double
                // target column, starting from 0.0. A column with only negative values stays at
                // 0.0. After EndImport, calcDecimalPlacesAfterImport turns each entry into that
                // column's decimal places.
                for (int i = 0; i < arrAfterCommaMax.Length; i++)
                    arrAfterCommaMax[i] = 0.0;
                
                //indicate to ImportAdapter the expected number of objects
                importAdapter.SetObjectCountHint(_ImportProgress.RowCount);  

                //Geocoding starten
                switch(geocodeType)
                {
                    // One Begin call picks the adapter's mode before the row loop. The GeocodeData
                    // overload used for each row must match that mode.
                    case GeocodeType.Match:
                        importAdapter.BeginGeocodeMatch();
                        break;
                    case GeocodeType.Coordinates:
                        importAdapter.BeginGeocodeXY();
                        break;
                    // Any other type takes the address path. The
                    // adapter must implement IAddressImportAdapter here, and again for the row
                    // calls below.
                    default:
						((IAddressImportAdapter)importAdapter).BeginGeocodeAddress(minCityQuality, minStreetQuality, geocoders);
                        break;
                }

                // An error file is written only when a path is given. Otherwise errorWriter stays
                // null, and every Append call and close below checks for that.
                if(errorFilePath != null)
                    errorWriter = new ErrorWriter(errorFilePath, importColumnConfigs, DataTransferMode.Geocode,
                        geocodeType, geocodeTargetLayerType, _saveOnlySourceDataToErrorFile);

                // Each pass reads one source row, geocodes it, records any failure, updates the
                // counters and, at the progress interval, lets the UI and cancellation in.
                while(dataReader.Read())
                {
                    // fieldValues is aligned by index with importColumnMatchings and is read with
                    // each matching's SourceColumnIndex. It is built fresh for each row.
                    object[] fieldValues = new object[importColumnMatchings.Length];				
                    //Werte der fehlerhaften Zeile zum Schreiben in das DataSet
                    for(int i=0; i<importColumnMatchings.Length; i++)
                    {
                        fieldValues[i] = dataReader.GetValue(importColumnMatchings[i].SourceColumnIndex);
                        // Text that is no number is left out here; the adapter reports its row as a format error.
                        if(importColumnMatchings[i].TargetColumnType == LayerColumnType.Double && !(fieldValues[i] is DBNull)
                            && (!(fieldValues[i] is string) || Double.TryParse((string)fieldValues[i], out double number)))
                            arrAfterCommaMax[i] = Math.Max(arrAfterCommaMax[i], Convert.ToDouble(fieldValues[i])); 
                    }


                    //Ergebnis des Geocodings
                    LayerImportResult geocodeResult = new LayerImportResult(LayerImportResultType.Ok, 0, -1);

                    //für den Fehler-Dataset
                    object[] dataSetFieldValues = null;
                    //Geocode eventuell starten
                    if(geocodeType == GeocodeType.Match)
                    {
                        // geocodeResult starts as Ok. It keeps that value for layer types other
                        // than Point and Line, and in the coordinate branch it may already be a
                        // FormatError before the range checks.
                        if(geocodeTargetLayerType == LayerType.Point)
                        {
                            object match = dataReader.GetValue(geocodeSourceStartMatchColumn.SourceColumnIndex);
                            // cutDigits removes that many trailing characters from the key:
                            // "12345" with cutDigits 2 gives "123", and "12" with cutDigits 2
                            // gives "". In every case the key is passed on as a string, and DBNull
                            // becomes "".
                            if(match.ToString().Length - cutDigits > 0)
                                match = match.ToString().Substring(0, match.ToString().Length - cutDigits);
                            else
                                match = "";
							
                            //für den DataSet-Eintrag
                            dataSetFieldValues = new object[fieldValues.Length+1];
                            // Error rows put the geocode source values first and then every field
                            // value in matching order. The number of leading values is 1, 2, 3, 4
                            // or 6, depending on geocode type and layer type.
                            dataSetFieldValues[0] = match;
                            for(int i=0; i<fieldValues.Length; i++)
                                dataSetFieldValues[i+1] = fieldValues[i];
							
                            // The adapter returns the result type that the counting code after the
                            // branches acts on.
                            geocodeResult = importAdapter.GeocodeData(match, fieldValues);

                            //Geocode-Fehlermeldung
                            if((geocodeResult.ResultType == LayerImportResultType.FormatError || geocodeResult.ResultType == LayerImportResultType.NotFound)
                                && errorWriter != null)
                            {
                                // Only FormatError and NotFound results reach the error file. Any
                                // other result type is never written there.
                                errorWriter.AppendPointMatch(fieldValues, match, geocodeResult);
                            }               
                        }
                        else if(geocodeTargetLayerType == LayerType.Line)
                        {
                            // The start key and the end key are cut by the same cutDigits, each on
                            // its own, so one of them can become "" while the other keeps text.
                            object match1 = dataReader.GetValue(geocodeSourceStartMatchColumn.SourceColumnIndex);
                            if(match1.ToString().Length - cutDigits > 0)
                                match1 = match1.ToString().Substring(0, match1.ToString().Length - cutDigits);
                            else
                                match1 = "";

                            object match2 = dataReader.GetValue(geocodeSourceEndMatchColumn.SourceColumnIndex);
                            if(match2.ToString().Length - cutDigits > 0)
                                match2 = match2.ToString().Substring(0, match2.ToString().Length - cutDigits);
                            else
                                match2 = "";

                            //für den DataSet-Eintrag
                            dataSetFieldValues = new object[fieldValues.Length+2];
                            dataSetFieldValues[0] = match1;
                            dataSetFieldValues[1] = match2;
                            for(int i=0; i<fieldValues.Length; i++)
                                dataSetFieldValues[i+2] = fieldValues[i];

                            // Line matching passes both keys in one call, so the adapter returns
                            // one result for the whole line.
                            geocodeResult = importAdapter.GeocodeData(match1, match2, fieldValues);

                            //Geocode-Fehlermeldung
                            if((geocodeResult.ResultType == LayerImportResultType.FormatError || geocodeResult.ResultType == LayerImportResultType.NotFound)
                                && errorWriter != null)
                            {
                                errorWriter.AppendLineMatch(fieldValues, match1, match2, geocodeResult);
                            }               
                        }
                    }
                    else if(geocodeType == GeocodeType.Coordinates)
                    {
                        if(geocodeTargetLayerType == LayerType.Point)
                        {
                            // The raw x and y objects are kept for the error row and the error
                            // file. Only their parsed copies are scaled to integers.
                            object xValue = dataReader.GetValue(geocodeSourceStartXColumn.SourceColumnIndex);
                            object yValue = dataReader.GetValue(geocodeSourceStartYColumn.SourceColumnIndex);

                            // Int32.MinValue marks a coordinate that failed to parse. It always
                            // fails the range check below, so the final error index is that of the
                            // first bad coordinate. If both values fail to parse, parsing sets
                            // index 1 last, but the range check then resets it to 0.
                            int x = Int32.MinValue, y = Int32.MinValue;
                            double convResult;
                            // Parsed with NumberStyles.Float and the column's own NumberFormat,
                            // then scaled by 1,000,000 and truncated toward zero: 8.1234567
                            // becomes 8123456.
                            if(Double.TryParse(xValue.ToString(), System.Globalization.NumberStyles.Float, 
                                geocodeSourceStartXColumn.NumberFormat, out convResult))
                                x = (int)(convResult*1000000);
                            else
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);

                            if(Double.TryParse(yValue.ToString(), System.Globalization.NumberStyles.Float, 
                                geocodeSourceStartYColumn.NumberFormat, out convResult))
                                y = (int)(convResult*1000000);
                            else
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
							
                            //für den DataSet-Eintrag
                            dataSetFieldValues = new object[fieldValues.Length+2];
                            // The error row stores the values as read, not the parsed numbers, so
                            // the error list shows the source text.
                            dataSetFieldValues[0] = xValue;
                            dataSetFieldValues[1] = yValue;
                            for(int i=0; i<fieldValues.Length; i++)
                                dataSetFieldValues[i+2] = fieldValues[i];

                            // x must lie within ±360,000,000 and y within ±90,000,000 after
                            // scaling, that is ±360 and ±90 in source units. For example, x =
                            // 400.5 scales to 400500000 and fails with index 0.
                            if(x < -360000000 || x > 360000000)
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
                            else if(y < -90000000 || y > 90000000)
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
                            else
                            {
                                // System.Drawing.Point carries the scaled integers to the adapter.
                                Point coordinate = new Point(x,y);

                                geocodeResult = importAdapter.GeocodeData(coordinate, fieldValues);
                            }

                            //Geocode-Fehlermeldung
                            if((geocodeResult.ResultType == LayerImportResultType.FormatError || geocodeResult.ResultType == LayerImportResultType.NotFound)
                                && errorWriter != null)
                            {
                                errorWriter.AppendPointCoordinates(fieldValues, xValue, yValue, geocodeResult);
                            }               
                        }
                        else if(geocodeTargetLayerType == LayerType.Line)
                        {
                            // All four raw values are read before parsing, so the error row always
                            // holds the complete start and end pair.
                            object xValue1 = dataReader.GetValue(geocodeSourceStartXColumn.SourceColumnIndex);
                            object yValue1 = dataReader.GetValue(geocodeSourceStartYColumn.SourceColumnIndex);
                            object xValue2 = dataReader.GetValue(geocodeSourceEndXColumn.SourceColumnIndex);
                            object yValue2 = dataReader.GetValue(geocodeSourceEndYColumn.SourceColumnIndex);


                            //für den DataSet-Eintrag
                            dataSetFieldValues = new object[fieldValues.Length+4];
                            dataSetFieldValues[0] = xValue1;
                            dataSetFieldValues[1] = yValue1;
                            dataSetFieldValues[2] = xValue2;
                            dataSetFieldValues[3] = yValue2;
                            for(int i=0; i<fieldValues.Length; i++)
                                dataSetFieldValues[i+4] = fieldValues[i];

                            // Same MinValue marking as for points. The four parse failures use
                            // indices 0 to 3, in the order x1, y1, x2, y2.
                            int x1 = Int32.MinValue, y1 = Int32.MinValue, x2 = Int32.MinValue, y2 = Int32.MinValue;
                            double convResult;
                            if(Double.TryParse(xValue1.ToString(), System.Globalization.NumberStyles.Float, 
                                geocodeSourceStartXColumn.NumberFormat, out convResult))
                                x1 = (int)(convResult*1000000);
                            else
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);

                            if(Double.TryParse(yValue1.ToString(), System.Globalization.NumberStyles.Float, 
                                geocodeSourceStartYColumn.NumberFormat, out convResult))
                                y1 = (int)(convResult*1000000);
                            else
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);

                            if(Double.TryParse(xValue2.ToString(), System.Globalization.NumberStyles.Float, 
                                geocodeSourceEndXColumn.NumberFormat, out convResult))
                                x2 = (int)(convResult*1000000);
                            else
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);

                            if(Double.TryParse(yValue2.ToString(), System.Globalization.NumberStyles.Float, 
                                geocodeSourceEndYColumn.NumberFormat, out convResult))
                                y2 = (int)(convResult*1000000);
                            else
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);

                            // The checks run in the order x1, y1, x2, y2, and the first value out
                            // of range sets the error index. Only when all four pass is the
                            // adapter called.
                            if(x1 < -360000000 || x1 > 360000000)
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 0, -1);
                            else if(y1 < -90000000 || y1 > 90000000)
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 1, -1);
                            else if(x2 < -360000000 || x2 > 360000000)
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 2, -1);
                            else if(y2 < -90000000 || y2 > 90000000)
                                geocodeResult = new LayerImportResult(LayerImportResultType.FormatError, 3, -1);
                            else
                            {
                                Point startCoordinate = new Point(x1,y1);
                                Point endCoordinate = new Point(x2,y2);

                                // Start and end points go to the adapter together, so it returns
                                // one result for the line.
                                geocodeResult = importAdapter.GeocodeData(startCoordinate, endCoordinate, fieldValues);
                            }

                            //Geocode-Fehlermeldung
                            if((geocodeResult.ResultType == LayerImportResultType.FormatError || geocodeResult.ResultType == LayerImportResultType.NotFound)
                                && errorWriter != null)
                            {
                                // The file entry holds the raw source values, not the scaled
                                // integers.
                                errorWriter.AppendLineCoordinates(fieldValues, xValue1, yValue1, xValue2, yValue2, geocodeResult);
                            }               
                        }
                    }

                    else
                    {
                        // This branch handles every geocode type other than Match and Coordinates.
                        // It relies on the adapter cast described at the Begin switch.
                        if(geocodeTargetLayerType == LayerType.Point)
                        {
                            // The error row stores street, zip and city in that order, while
                            // GeocodeData takes zip, city and street. Each list has to keep its
                            // own order.
                            object cityValue = dataReader.GetValue(geocodeSourceStartCity.SourceColumnIndex);
                            object zipValue = dataReader.GetValue(geocodeSourceStartZip.SourceColumnIndex);
                            object streetValue = dataReader.GetValue(geocodeSourceStartStreet.SourceColumnIndex);

                            //für den DataSet-Eintrag
                            dataSetFieldValues = new object[fieldValues.Length+3];
                            dataSetFieldValues[0] = streetValue;
                            dataSetFieldValues[1] = zipValue;
                            dataSetFieldValues[2] = cityValue;
                            for(int i=0; i<fieldValues.Length; i++)
                                dataSetFieldValues[i+3] = fieldValues[i];

                            // ToString turns DBNull into "", so empty address parts reach the
                            // geocoder as empty strings rather than nulls.
                            geocodeResult = ((IAddressImportAdapter)importAdapter).GeocodeData(zipValue.ToString(), 
                                cityValue.ToString(), streetValue.ToString(), fieldValues);
                            //Geocode-Fehlermeldung
                            if((geocodeResult.ResultType == LayerImportResultType.FormatError || geocodeResult.ResultType == LayerImportResultType.NotFound)
                                && errorWriter != null)
                            {
                                errorWriter.AppendPointAddress(fieldValues, zipValue, cityValue, streetValue, geocodeResult);
                            }               
                        }
                        else if(geocodeTargetLayerType == LayerType.Line)
                        {
                            // Start and end addresses each take three columns. In the error row,
                            // street, zip and city of the start come first, then the same three
                            // for the end.
                            object cityValue1 = dataReader.GetValue(geocodeSourceStartCity.SourceColumnIndex);
                            object zipValue1 = dataReader.GetValue(geocodeSourceStartZip.SourceColumnIndex);
                            object streetValue1 = dataReader.GetValue(geocodeSourceStartStreet.SourceColumnIndex);
                            object cityValue2 = dataReader.GetValue(geocodeSourceEndCity.SourceColumnIndex);
                            object zipValue2 = dataReader.GetValue(geocodeSourceEndZip.SourceColumnIndex);
                            object streetValue2 = dataReader.GetValue(geocodeSourceEndStreet.SourceColumnIndex);

                            //für den DataSet-Eintrag
                            dataSetFieldValues = new object[fieldValues.Length+6];
                            dataSetFieldValues[0] = streetValue1;
                            dataSetFieldValues[1] = zipValue1;
                            dataSetFieldValues[2] = cityValue1;
                            dataSetFieldValues[3] = streetValue2;
                            dataSetFieldValues[4] = zipValue2;
                            dataSetFieldValues[5] = cityValue2;
                            for(int i=0; i<fieldValues.Length; i++)
                                dataSetFieldValues[i+6] = fieldValues[i];

                            // Both addresses go to the adapter in one call, so it returns one
                            // result for the line.
                            geocodeResult = ((IAddressImportAdapter)importAdapter).GeocodeData(zipValue1.ToString(), cityValue1.ToString(), streetValue1.ToString(),
                                zipValue2.ToString(), cityValue2.ToString(), streetValue2.ToString(), fieldValues);
                            //Geocode-Fehlermeldung
                            if(geocodeResult.ResultType == LayerImportResultType.FormatError || geocodeResult.ResultType == LayerImportResultType.NotFound)
                            {
                                // The error-writer check is nested here, which has the same effect
                                // as the combined conditions in the other branches.
                                if(errorWriter != null)
                                    errorWriter.AppendLineAddress(fieldValues, zipValue1, cityValue1, streetValue1, zipValue2, cityValue2, streetValue2, geocodeResult);
                            }               
                        }
                    }
                    // Format errors and not-found rows share one counter. Only the first MAXERRORS
                    // of them are added to errorArrayList and, unless their skip flag is set, to
                    // the dataset. Error MAXERRORS + 1 and all later ones only raise the counters
                    // and set the overflow flag.
                    if(geocodeResult.ResultType == LayerImportResultType.FormatError)
                    {
                        if(importErrorRows < MAXERRORS)
                        {
                            errorArrayList.Add(geocodeResult);
                            if(!skipFormatError)
                                dataSet.Tables[0].Rows.Add(dataSetFieldValues);
                        }
                        else
                            bMoreErrorsThanMAXERRORS = true;
                        importErrorRows++;
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.FormatErrorRows += 1;
                    }
                    else if(geocodeResult.ResultType == LayerImportResultType.NotFound)
                    {
                        if(importErrorRows < MAXERRORS)
                        {
                            errorArrayList.Add(geocodeResult);
                            if(!skipUnmatched)
                                dataSet.Tables[0].Rows.Add(dataSetFieldValues);
                        }
                        else
                            bMoreErrorsThanMAXERRORS = true;
                        importErrorRows++;
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.NotFoundRows += 1;
                    }
                    else if(geocodeResult.ResultType == LayerImportResultType.Updated)
                    {
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.ImportedRows += 1;
                        _UpdatedRecords++;
                    }
                    else
                    {
                        // Every other result type, Ok included, counts as a plain import.
                        _ImportProgress.OverallRows += 1;
                        _ImportProgress.ImportedRows += 1;
                    }

                    // The > comparison waits interval + 1 rows: with an interval of 50, the window
                    // refreshes and cancellation is checked every 51 rows.
                    countShow++;
                    if(countShow > showProgressAfterDataset)
                    {
                        _ImportProgress.Control.Refresh();
                        Application.DoEvents();
                        CheckCancelled();
                        countShow = 0;
                    }
                }
                // The error file, reader and connection are closed before any message box or
                // dialog, so no source resources stay open during modal UI.
                if (errorWriter != null)
                    errorWriter.Close();
                dataReader.Close();
                connection.Close();

                // The public counts come from _ImportProgress, whose counters this method only
                // ever adds to.
                MatchedRowCount = _ImportProgress.ImportedRows;
                NotFoundRowCount = _ImportProgress.NotFoundRows;
                FormatErrorCount = _ImportProgress.FormatErrorRows;

                // The message and the error list appear only when neither skip flag is set and at
                // least one error row was stored.
                if(!skipFormatError && !skipUnmatched && dataSet.Tables[0].Rows.Count > 0)
                {
                    // The message states the MAXERRORS limit, because only that many errors are
                    // listed while all of them are counted.
                    if(bMoreErrorsThanMAXERRORS)
                    {
                        MessageBox.Show(_Wizard, GuiManager.StringTable.Get("TooManyErrorsText", MAXERRORS), 
                            GuiManager.StringTable.Get("TooManyErrorsCaption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // The dialog receives the error rows, the results that go with them, the
                    // target layer, the adapter and the geocoders, and it is disposed after it
                    // closes.
                    if(_showErrorListAfterImport)
                    {
                        frmShowDataset frm = new frmShowDataset(this);
                        frm.Data = dataSet;
                        frm.ErrorList = errorArrayList;
                        frm.TargetLayer = _GeocodeLayer;
                        frm.ImportAdapter = importAdapter;
                        frm.StartPosition = FormStartPosition.CenterParent;
                        frm.Geocoders = geocoders;
                        frm.ShowDialog(_Control);
                        frm.Dispose();
                    }
                    // The failures are kept in fields even when the dialog is turned off, so they
                    // stay available after this method returns.
                    _importFailures = dataSet;
                    _importErrors = errorArrayList;
                }
                
                // AdditionalMatchCount is read from the adapter before EndImport is called.
                AdditionalMatchCount = importAdapter.AdditionalMatchCount;
                importAdapter.EndImport(false);
                //Kümmern um die Nachkomma-Stellen kommt NACH EndImport
                for(int i=0; i<importColumnMatchings.Length; i++)
                    if(importColumnMatchings[i].TargetColumnType == LayerColumnType.Double)
                        selectedTargetLayer.Columns[importColumnMatchings[i].TargetColumnKey.ToString()].DecimalPlaces = 
                            calcDecimalPlacesAfterImport(arrAfterCommaMax[i]);
            }
            catch
            {
                // Each cleanup step runs inside its own try block, so a failure while closing the
                // file or removing the progress window cannot replace the original exception.
                if(errorWriter != null)
                {
                    try
                    {
                        errorWriter.Close();
                    }
                    catch
                    {}
                }
                if(_ImportProgress != null)
                {
                    try 
                    {
                        RemoveImportProgress();
                    }
                    catch
                    {}
                }
                // A bare throw keeps the original exception type and stack, which ExecuteGeocode's
                // typed catch clauses depend on to choose the error code.
                throw;
            }
            finally
            {
                // Runs on every path. connection.Close is called here again even after the success
                // path has already closed the connection.
                if(command != null)
                    command.Dispose();
                connection.Close();
            }
        }

    }
}
