/*
 * Builds and configures the import adapter for the wizard's target layer, and turns raw text lines
 * into values it can import. getImportAdapter picks the adapter by geocode type, copies the wizard
 * settings onto it and creates any missing target columns through insertMissingColumns and
 * InsertGeocodeRefreshColumns, then merges quick infos. For each source line, importFixed or
 * importSplit cuts the line with splitLineFixed or splitLine and passes the values to ImportData.
 * Lines that fail are added, up to MAXERRORS, to the single table of the DataSet built by
 * getErrorDataSet. addColumnToDataTable records each duplicate column name it has to change in
 * _renamedColumns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Data;

using SymeLor.GeoMarketing.Api;
using System.IO;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// the datahandler provides helper methods for the import wizard
    /// it splits lines according to settings, import lines, create DataTables and reports
    /// </summary>
    public partial class DataHandler
    {

        #region global methods

        /// <summary>
        /// creates a customized import adapter for the Layer which is the currently selected backend Layer
        /// </summary>
        /// <param name="importColumnConfigs"></param>
        /// <param name="selectedTargetLayer"></param>
        /// <param name="matchType"></param>
        /// <param name="compareAsText"></param>
        /// <param name="doGeocode"></param>
        /// <param name="saveQualityInLayer"></param>
        /// <param name="geocodeMatchLayer">source Layer of geocode importer</param>
        /// <param name="geocodeMatchColumn">sourceLayer's column where pointIDs are given as a starting point </param>
        /// <returns></returns>
        private ImportAdapter getImportAdapter(ImportColumnMatching[] importColumnConfigs,
            Layer selectedTargetLayer, LayerImportMatching matchType
                                               , bool compareAsText, bool doGeocode, GeocodeType geocodeType
                                               , bool saveQualityInLayer, Layer geocodeMatchLayer
                                               , ImportColumnMatching geocodeMatchColumn, ImportColumnMatching compareColumn
                                               , bool countData, string countColName, bool updateOnGeocode, bool updateExistingData, bool removeUnupdatedObjects, bool repositionUpdatedObjects, ImportColumnMatching extendedGcCompareColumn, bool createTimestampColumns, ref string createTimestampColumnKey, ref string updateTimestampColumnKey, string createTimestampColumnName, string updateTimestampColumnName, bool addGcAdresses, int beginEndTransactionsCounts, bool useAdditionalMatchingsData)
        {
            ImportAdapter selectedTargetLayerImporter=null;

            // Address geocoding takes its adapter from the geocoder API; every other geocode type
            // uses the layer's own adapter. The choice depends only on geocodeType, so the Address
            // adapter is also created when doGeocode is false.
            if (geocodeType != GeocodeType.Address)
            {
                selectedTargetLayerImporter = selectedTargetLayer.CreateImportAdapter();
            }
            else
            {
                selectedTargetLayerImporter = (ImportAdapter)GuiManager.RegioApplication.GeocoderApi.CreateAddressImportAdapter(selectedTargetLayer); 
            }
            // These four settings are applied in every mode. The settings below depend on whether
            // geocoding is on.
            selectedTargetLayerImporter.MatchType = matchType;
            selectedTargetLayerImporter.CompareAsText = compareAsText;
            selectedTargetLayerImporter.BackendAdapter.BeginEndTransactionsCounts = beginEndTransactionsCounts;
            selectedTargetLayerImporter.UseAdditionalMatchings = useAdditionalMatchingsData;

            // Geocode branch: sets the refresh, reposition and removal options and the timestamp
            // column keys, then adds the settings for the Match or Address type. No other geocode
            // type gets settings here.
            if (doGeocode)
            {
                // The temporary keys start as the caller's keys, so they are passed back unchanged
                // when updateOnGeocode is false even though createTimestampColumns is true.
                string tempCreateColKey = createTimestampColumnKey;
                string tempUpdateColKey = updateTimestampColumnKey;
                if (updateOnGeocode)
                {
                    // Timestamp columns are created only when updateOnGeocode and
                    // createTimestampColumns are both set. The helper inserts a column only for a
                    // key that equals the marker string "-2147483648".
                    if(createTimestampColumns)
                        InsertGeocodeRefreshColumns(createTimestampColumnKey, createTimestampColumnName, updateTimestampColumnKey, updateTimestampColumnName, selectedTargetLayer, out tempCreateColKey, out tempUpdateColKey);
                }

                selectedTargetLayerImporter.UpdateOnGeocode = updateOnGeocode;
                selectedTargetLayerImporter.UpdateExistingData = updateExistingData;
                selectedTargetLayerImporter.RepositionUpdatedObjects = repositionUpdatedObjects;
                selectedTargetLayerImporter.RemoveUnupdatedObjects = removeUnupdatedObjects;
                selectedTargetLayerImporter.ExtendedGcCompareColumn = extendedGcCompareColumn;

                // The ref parameters carry the final keys back to the caller. With
                // createTimestampColumns they hold the inserted or existing keys; without it both
                // become the marker string "-2147483648". When doGeocode is false they are left as
                // passed in.
                if (createTimestampColumns)
                {
                    createTimestampColumnKey = tempCreateColKey;
                    updateTimestampColumnKey = tempUpdateColKey;
                }
                else
                {
                    createTimestampColumnKey = "-2147483648";
                    updateTimestampColumnKey = "-2147483648";
                }

                selectedTargetLayerImporter.CreateTimestampColumnKey = createTimestampColumnKey;
                selectedTargetLayerImporter.UpdateTimestampColumnKey = updateTimestampColumnKey;

                // Match geocoding reads positions from another layer. geocodeMatchColumn becomes
                // the compare column, and compareColumn is not used on this path.
                if (geocodeType == GeocodeType.Match)
                {
                    selectedTargetLayerImporter.GeocodeMatchLayer = geocodeMatchLayer;
                    selectedTargetLayerImporter.LayerCompareColumn = geocodeMatchColumn;
                }
                else if (geocodeType == GeocodeType.Address)
                {
                    // Quality columns are set up only for point and line target layers. For any
                    // other layer type QualityColumnKeys is not assigned here.
                    if (saveQualityInLayer)
                    {
                        // Point layers need two integer quality columns, in the order city then
                        // street. The indexes in qualColKeys set that order for the adapter.
                        if (selectedTargetLayer.Type == LayerType.Point)
                        {
                            string[] qualColKeys = new string[2];
                            // if the user saves the quality in the target layer, the columns for quality-saving also have to be created
                            Column cityQualityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("CityQualityColumnName"));
                            // Each column is looked up by its localized name from the string table
                            // and inserted only if that name is not yet present, so a repeated
                            // import reuses the same columns.
                            if (cityQualityColumn == null)
                                cityQualityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("CityQualityColumnName"), LayerColumnType.Integer, -1);
							// A null result from InsertColumn throws CancelledByPluginException,
							// which ends the whole adapter setup.
							if (cityQualityColumn != null)
                                qualColKeys[0] = cityQualityColumn.Key;
                            else
                                throw new CancelledByPluginException();
                            
                            Column streetQualityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("StreetQualityColumnName"));
                            if (streetQualityColumn == null)
                                streetQualityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("StreetQualityColumnName"), LayerColumnType.Integer, -1);
                            if (streetQualityColumn != null)
                                qualColKeys[1] = streetQualityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            selectedTargetLayerImporter.QualityColumnKeys = qualColKeys;
                        }
                        else if (selectedTargetLayer.Type == LayerType.Line)
                        {
                            // Line layers get four quality columns, one pair for each end, in the
                            // order start city, start street, end city, end street.
                            string[] qualColKeys = new string[4];
                            // if the user saves the quality in the target layer, the columns for quality-saving also have to be created
                            Column startCityQualityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("StartCityQualityColumnName"));
                            if (startCityQualityColumn == null)
                                startCityQualityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("StartCityQualityColumnName"), LayerColumnType.Integer, -1);
							if (startCityQualityColumn != null)
                                qualColKeys[0] = startCityQualityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column startStreetQualityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("StartStreetQualityColumnName"));
                            if (startStreetQualityColumn == null)
                                startStreetQualityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("StartStreetQualityColumnName"), LayerColumnType.Integer, -1);
							if (startStreetQualityColumn != null)
                                qualColKeys[1] = startStreetQualityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column endCityQualityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("EndCityQualityColumnName"));
                            if (endCityQualityColumn == null)
                                endCityQualityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("EndCityQualityColumnName"), LayerColumnType.Integer, -1);
							if (endCityQualityColumn != null)
                                qualColKeys[2] = endCityQualityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column endStreetQualityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("EndStreetQualityColumnName"));
                            if (endStreetQualityColumn == null)
                                endStreetQualityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("EndStreetQualityColumnName"), LayerColumnType.Integer, -1);
							if (endStreetQualityColumn != null)
                                qualColKeys[3] = endStreetQualityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            selectedTargetLayerImporter.QualityColumnKeys = qualColKeys;
                        }
                    }

                    // Corrected-address columns are string columns. The last InsertColumn argument
                    // is 15 for postal codes and 60 for city and street. As with the quality
                    // columns, only point and line layers are handled.
                    if (addGcAdresses)
                    {
                        if (selectedTargetLayer.Type == LayerType.Point)
                        {
                            // Point order in adrColKeys: postal code, city, street.
                            string[] adrColKeys = new string[3];
                            // the columns for address-saving also have to be created
                            Column pcColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("CorrectedAddressPCColumnName"));
                            if (pcColumn == null)
                                pcColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("CorrectedAddressPCColumnName"), LayerColumnType.String, -1, 15);
							if (pcColumn != null)
                                adrColKeys[0] = pcColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column cityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("CorrectedAddressCityColumnName"));
                            if (cityColumn == null)
                                cityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("CorrectedAddressCityColumnName"), LayerColumnType.String, -1, 60);
							if (cityColumn != null)
                                adrColKeys[1] = cityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column streetColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("CorrectedAddressStreetColumnName"));
                            if (streetColumn == null)
                                streetColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("CorrectedAddressStreetColumnName"), LayerColumnType.String, -1, 60);
							if (streetColumn != null)
                                adrColKeys[2] = streetColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            selectedTargetLayerImporter.AddressColumnKeys = adrColKeys;
                        }
                        else if (selectedTargetLayer.Type == LayerType.Line)
                        {
                            // Line order: start postal code, city, street, then end postal code,
                            // city, street.
                            string[] adrColKeys = new string[6];
                            
                            Column pcColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("StartCorrectedAddressPCColumnName"));
                            if (pcColumn == null)
                                pcColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("StartCorrectedAddressPCColumnName"), LayerColumnType.String, -1, 15);
							if (pcColumn != null)
                                adrColKeys[0] = pcColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column cityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("StartCorrectedAddressCityColumnName"));
                            if (cityColumn == null)
                                cityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("StartCorrectedAddressCityColumnName"), LayerColumnType.String, -1, 60);
							if (cityColumn != null)
                                adrColKeys[1] = cityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            Column streetColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("StartCorrectedAddressStreetColumnName"));
                            if (streetColumn == null)
                                streetColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("StartCorrectedAddressStreetColumnName"), LayerColumnType.String, -1, 60);
							if (streetColumn != null)
                                adrColKeys[2] = streetColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            // The start-side variables are reused for the end-side columns. Each
                            // key has already been copied into adrColKeys, so overwriting the
                            // variables loses nothing.
                            pcColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("EndCorrectedAddressPCColumnName"));
                            if (pcColumn == null)
                                pcColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("EndCorrectedAddressPCColumnName"), LayerColumnType.String, -1, 15);
							if (pcColumn != null)
                                adrColKeys[3] = pcColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            cityColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("EndCorrectedAddressCityColumnName"));
                            if (cityColumn == null)
                                cityColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("EndCorrectedAddressCityColumnName"), LayerColumnType.String, -1, 60);
							if (cityColumn != null)
                                adrColKeys[4] = cityColumn.Key;
                            else
                                throw new CancelledByPluginException();

                            streetColumn = selectedTargetLayer.Columns.GetFirstColumnWithName(RegioApplication.StringTable.Get("EndCorrectedAddressStreetColumnName"));
                            if (streetColumn == null)
                                streetColumn = (Column)selectedTargetLayer.InsertColumn(RegioApplication.StringTable.Get("EndCorrectedAddressStreetColumnName"), LayerColumnType.String, -1, 60);
							if (streetColumn != null)
                                adrColKeys[5] = streetColumn.Key;
							else
                                throw new CancelledByPluginException();

                            selectedTargetLayerImporter.AddressColumnKeys = adrColKeys;
                        }
                    }
                }
            }
            else
            {
                // Plain import (no geocoding): objects are matched through compareColumn. A count
                // column is used only when countData is set.
                selectedTargetLayerImporter.LayerCompareColumn = compareColumn;
                if (countData)
                {
                    // The count column is always inserted as a new column under countColName. It
                    // is not looked up by name first, so each import with counting adds another
                    // column.
                    Column countColumn = (Column)selectedTargetLayer.InsertColumn(countColName, LayerColumnType.Integer, -1);
					if (countColumn != null)
                        selectedTargetLayerImporter.CountColumnKey = countColumn.Key;
					else
                        throw new CancelledByPluginException();
                }
                else
                {
                    // The marker string "-2147483648" is the CountColumnKey whenever counting is
                    // off.
                    selectedTargetLayerImporter.CountColumnKey = "-2147483648";
                }
            }
            // This call must run after the count column is inserted, because insertMissingColumns
            // places generated columns relative to the current column count when countData is set.
            // It updates the importColumnConfigs array in place.
            selectedTargetLayerImporter.ImportColumnMatchings = insertMissingColumns(importColumnConfigs, selectedTargetLayer, countData);

            // Runs after insertMissingColumns so the quick infos use the keys and names of newly
            // created columns. It receives the same array that was just updated.
            SetDefaultQuickInfos(selectedTargetLayer, importColumnConfigs);

            return selectedTargetLayerImporter;
        }

        /// <summary>
        /// Keeps the layer's current default quick infos in their order and appends one entry for
        /// each import column whose target key is not yet listed. Each appended entry is labelled
        /// "TargetColumnName: ".
        /// </summary>
        private void SetDefaultQuickInfos(Layer selectedTargetLayer, ImportColumnMatching[] importColumnConfigs)
        {
            QuickInfoDescription[] infosFromLayerSource = new QuickInfoDescription[importColumnConfigs.Length];
            for(int colCounter = 0; colCounter < importColumnConfigs.Length; colCounter++)
                infosFromLayerSource[colCounter] = new QuickInfoDescription(importColumnConfigs[colCounter].TargetColumnKey, importColumnConfigs[colCounter].TargetColumnName + ": ", "");
            
            // The layer's existing entries come first, so the new columns appear after them.
            QuickInfoDescription[] targetInfos = selectedTargetLayer.GetDefaultQuickInfos();

            // add all new columns which are not already in the list
            List<QuickInfoDescription> quickInfosToSet = new List<QuickInfoDescription>();
            List<string> keysInList = new List<string>();
            for (int infoCounter = 0; infoCounter < targetInfos.Length; infoCounter++)
            {
                quickInfosToSet.Add(targetInfos[infoCounter]);
                keysInList.Add(targetInfos[infoCounter].ColumnKey);
            }

            // keysInList only holds the layer's existing keys and is not updated in this loop. Two
            // import configs with the same target key are therefore both appended.
            for (int infoCounter = 0; infoCounter < infosFromLayerSource.Length; infoCounter++)
                if (!keysInList.Contains(infosFromLayerSource[infoCounter].ColumnKey))
                    quickInfosToSet.Add(infosFromLayerSource[infoCounter]);

            selectedTargetLayer.SetDefaultQuickInfos(quickInfosToSet.ToArray());
        }
        /// <summary>
        /// inserts user defined columnKeys for those columns where key = "..."
        /// or inserts automatic generated columns when user specifies to insert new columns
        /// </summary>
        private ImportColumnMatching[] insertMissingColumns(ImportColumnMatching[] importColumnConfigs
            , Layer selectedTargetLayer, bool countData)
        {
            // importColumnConfigsX refers to the same array as the parameter, so its entries are
            // updated in place and the returned array is the caller's array.
            ImportColumnMatching[] importColumnConfigsX = importColumnConfigs;
            for (int i = 0; i < importColumnConfigsX.Length; i++)
            {
                // A target key equal to "-2147483648" asks for a new column. The column is named
                // after the source column and uses the configured target type and the length
                // argument 32.
                if (importColumnConfigsX[i].TargetColumnKey == "-2147483648")
                {
                    int pos = -1;
                    // With counting on, the position passed is one less than the current column
                    // count. Without counting it is -1.
                    if (countData)
                    {
                        pos = selectedTargetLayer.Columns.Count - 1;
                    }
                    Column newCol = (Column)selectedTargetLayer.InsertColumn(importColumnConfigsX[i].SourceColumnName, importColumnConfigsX[i].TargetColumnType, pos, 32);
					// A null column aborts the import setup with CancelledByPluginException. On
					// success both key and name are taken from the column the layer created,
					// because the layer may set a name different from the source name.
					if (newCol != null)
                    {
                        importColumnConfigsX[i].TargetColumnKey = newCol.Key;
                        importColumnConfigsX[i].TargetColumnName = newCol.Name;
                    }
					else
                        throw new CancelledByPluginException();
                }
                else
                {
                    // if the column is not existing, e.g. because of unknown disabled attributes
                    if (!selectedTargetLayer.Columns.Exist(importColumnConfigsX[i].TargetColumnKey.ToString()))
                    {
                        // If the configured key does not exist in the layer, a new column is
                        // created from the source name at position -1. Its key and name then
                        // replace the configured ones.
                        Column newCol = (Column)selectedTargetLayer.InsertColumn(importColumnConfigsX[i].SourceColumnName, importColumnConfigsX[i].TargetColumnType, -1, 32);
						if (newCol != null)
                        {
                            importColumnConfigsX[i].TargetColumnKey = newCol.Key;
                            importColumnConfigsX[i].TargetColumnName = newCol.Name;
                        }
						else
                            throw new CancelledByPluginException();
                    }
                }
            }
            return importColumnConfigsX;
        }

        /// <summary>
        /// Inserts a 20-length string column only for a key equal to "-2147483648". Any other key
        /// is passed back unchanged through the out parameters. A failed insert throws
        /// CancelledByPluginException.
        /// </summary>
        private void InsertGeocodeRefreshColumns(string createKey, string createName, string updateKey, string updateName, Layer selectedTargetLayer, out string newCreateKey, out string newUpdateKey)
        {
            newCreateKey = createKey;
            newUpdateKey = updateKey;

            // Both out values are assigned before this check, so each key is handled on its own:
            // one can be created while the other is kept.
            if (createKey == "-2147483648")
            {
                Column createCol = (Column)selectedTargetLayer.InsertColumn(createName, LayerColumnType.String, -1, 20);
                if (createCol == null)
                    throw new CancelledByPluginException();
                newCreateKey = createCol.Key;
            }

            if (updateKey == "-2147483648")
            {
                Column updateCol = (Column)selectedTargetLayer.InsertColumn(updateName, LayerColumnType.String, -1, 20);
                if (updateCol == null)
                    throw new CancelledByPluginException();
                newUpdateKey = updateCol.Key;
            }

        }


        /// <summary>
        /// converts the error reporting datatable to a dataset
        /// </summary>
        /// <returns></returns>
        private DataSet getErrorDataSet(bool doGeoCode, GeocodeType geocodeType, LayerType geocodeTargetLayerType, SourceColumnWrapper geocodeSourceStartMatchColumn, SourceColumnWrapper geocodeSourceEndMatchColumn, 
                                        SourceColumnWrapper geocodeSourceStartXColumn, SourceColumnWrapper geocodeSourceStartYColumn, SourceColumnWrapper geocodeSourceEndXColumn, SourceColumnWrapper geocodeSourceEndYColumn,
                                        SourceColumnWrapper geocodeSourceStartCity, SourceColumnWrapper geocodeSourceStartZip, SourceColumnWrapper geocodeSourceStartStreet,
                                        SourceColumnWrapper geocodeSourceEndCity, SourceColumnWrapper geocodeSourceEndZip, SourceColumnWrapper geocodeSourceEndStreet,
                                        ImportColumnMatching compareColumn, ImportColumnMatching[] importColumnConfigs)
        {
            // Builds one table of string columns for rows that failed to import. The leading
            // columns come from the geocode source columns or the compare column; then comes one
            // column per import config, in the same order as the values importFixed and
            // importSplit put after the compare value.
            DataSet d = new DataSet();
            DataTable dt = d.Tables.Add();

            // With geocoding, the leading columns are the source fields the geocoder used. Only
            // point and line layers add any, so another layer type adds none.
            if (doGeoCode)
            {
                // Match: one match column for a point, or the start and end match columns for a
                // line.
                if (geocodeType == GeocodeType.Match)
                {
                    if (geocodeTargetLayerType == LayerType.Point)
                    {
                        addColumnToDataTable(geocodeSourceStartMatchColumn.SourceColumnName, dt);
                        
                    }
                    else if (geocodeTargetLayerType == LayerType.Line)
                    {
                        addColumnToDataTable(geocodeSourceStartMatchColumn.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceEndMatchColumn.SourceColumnName, dt);
                    }
                }
                else if (geocodeType == GeocodeType.Coordinates)
                {
                    // Coordinates: X and Y for a point, or start X, start Y, end X, end Y for a
                    // line.
                    if (geocodeTargetLayerType == LayerType.Point)
                    {
                        addColumnToDataTable(geocodeSourceStartXColumn.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceStartYColumn.SourceColumnName, dt);
                    }
                    else if (geocodeTargetLayerType == LayerType.Line)
                    {
                        addColumnToDataTable(geocodeSourceStartXColumn.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceStartYColumn.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceEndXColumn.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceEndYColumn.SourceColumnName, dt);
                    }
                }
                else
                {
                    // Every other geocode type uses address fields in the order street, zip, city,
                    // and a line repeats that order for the end point.
                    if (geocodeTargetLayerType == LayerType.Point)
                    {
                        addColumnToDataTable(geocodeSourceStartStreet.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceStartZip.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceStartCity.SourceColumnName, dt);
                    }
                    else if (geocodeTargetLayerType == LayerType.Line)
                    {
                        addColumnToDataTable(geocodeSourceStartStreet.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceStartZip.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceStartCity.SourceColumnName, dt);

                        addColumnToDataTable(geocodeSourceEndStreet.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceEndZip.SourceColumnName, dt);
                        addColumnToDataTable(geocodeSourceEndCity.SourceColumnName, dt);
                    }
                }
            }
            else
            {
                // Without geocoding, the single leading column is named after the compare column's
                // target name, not its source name.
                addColumnToDataTable(compareColumn.TargetColumnName, dt);
                
            }

            // Source column names may repeat earlier names; addColumnToDataTable makes them
            // unique.
            for (int i = 0; i < importColumnConfigs.Length; i++)
                addColumnToDataTable(importColumnConfigs[i].SourceColumnName, dt);

            return d;
        }

        /// <summary>
        /// Adds a string column to dt, making its name unique with a numeric suffix. Each renaming
        /// is recorded in _renamedColumns as a pair of the name passed in and the name used.
        /// </summary>
        private void addColumnToDataTable(string colname, DataTable dt)
        {
            string newColName = colname;
            int newColCounter = 2;
            // The trimmed name is tried first, but the suffixed names are built from the untrimmed
            // colname.
            newColName = colname.Trim();
            bool renamed = false;
            // For example, if "City" exists and "City (2)" exists too, the loop tries "City (2)"
            // and then "City (3)", and adds "City (3)". The counter starts at 2 for each call.
            while (dt.Columns.Contains(newColName))
            {
                newColName = colname + " (" + newColCounter + ")";
                newColCounter++;
                renamed = true;
            }
            DataColumn newCol = dt.Columns.Add(newColName);
            newCol.DataType = typeof(string);

            // Only names that had to change are recorded, and the entry keeps the name as passed
            // in.
            if (renamed)
                _renamedColumns.Add(new RenamedColumnsListEntry(colname, newColName));
        }

        /// <summary>
        /// The reader always uses the given encoding, with byte-order-mark detection turned off.
        /// The caller owns the reader and must dispose it.
        /// </summary>
        private StreamReader getReader(string sourceName, System.Text.Encoding currentEncoding)
        {
            return new StreamReader(sourceName, currentEncoding, false);
        }

        /// <summary>
        /// Imports one fixed-width line. It cuts the line into fields, builds the value array in
        /// ImportColumnMatchings order, shortens the compare value, calls ImportData and handles
        /// failures through ErrorWriter and the error table.
        /// </summary>
        private LayerImportResult importFixed(string line, char textmarker, ImportAdapter ia, 
                                              ImportColumnMatching compareColumn, SortedList columnIndices, 
                                              DataSet ds, ArrayList importErrors, int cutDigits, double[] columnMaxValues, ErrorWriter ew)
        {
            // splitLineFixed returns one value per entry in columnIndices, and the compare and
            // import source indexes refer to that array.
            string[] columnValues = splitLineFixed(line, textmarker, columnIndices);
            ImportColumnMatching[] importColumnConfigsX = ia.ImportColumnMatchings;
            object[] columnValueObjects = new object[importColumnConfigsX.Length];
            int compareColumnIndex = compareColumn.SourceColumnIndex;
            string compareValue = columnValues[compareColumnIndex];
            // The last cutDigits characters are removed from the compare value. For example,
            // "12345" with cutDigits 2 becomes "123". "12" with cutDigits 2, or any value no
            // longer than cutDigits, becomes "".
            if (compareValue.Length - cutDigits > 0)
                compareValue = compareValue.Substring(0, compareValue.Length - cutDigits);
            else
                compareValue = "";
            for (int i = 0; i < importColumnConfigsX.Length; i++)
            {
                // Values stay strings here, and ImportData receives them as objects in
                // ImportColumnMatchings order.
                columnValueObjects[i] = columnValues[importColumnConfigsX[i].SourceColumnIndex];

                // Save max value in numeric columns for automatic DecNrOfPlaces determination
                if (importColumnConfigsX[i].TargetColumnType == LayerColumnType.Double)
                {
                    // columnMaxValues is indexed like ImportColumnMatchings. Only Double target
                    // columns whose text parses with the current culture raise the stored maximum,
                    // and the comparison starts from whatever value the caller put there.
                    double v = 0;
                    if (double.TryParse((string)columnValueObjects[i], out v))
                    columnMaxValues[i] = Math.Max(columnMaxValues[i], v);
                }
            }
            LayerImportResult resultItem = ia.ImportData(compareValue, columnValueObjects);
            // The ErrorWriter, when given, receives every NotFound or FormatError line, whatever
            // the skip settings are.
            if (resultItem.ResultType == LayerImportResultType.NotFound || resultItem.ResultType == LayerImportResultType.FormatError)
            {
                if (ew != null)
                    // writes detailed geocode PDF-Info
                    ew.AppendPointMatch(columnValueObjects, compareValue, resultItem);
            }

            // The error table only gets rows for failure types not set to be skipped. After
            // MAXERRORS results have been collected, later failures set _TextImportTooManyErrors
            // instead of being stored.
            if ((resultItem.ResultType == LayerImportResultType.NotFound && !SkipUnmatched) || (resultItem.ResultType == LayerImportResultType.FormatError && !SkipFormatError))
                if (importErrors.Count < MAXERRORS)
                {
                    importErrors.Add(resultItem);
                    // Row layout: the shortened compare value first, then each import value in
                    // ImportColumnMatchings order.
                    object[] row = new object[columnValueObjects.Length + 1];
                    row[0] = compareValue;
                    for (int i = 0; i < columnValueObjects.Length; i++)
                        row[i + 1] = columnValueObjects[i];
                    ds.Tables[0].Rows.Add(row);
                    // Stays false while rows can still be added. Once the list is full it cannot
                    // shrink here, so every later failing line sets it to true.
                    _TextImportTooManyErrors = false;
                }
                else
                    _TextImportTooManyErrors = true;
            return resultItem;
        }

        /// <summary>
        /// Imports one separated line. It tokenizes with splitLine and then follows the same
        /// compare, value, import and error steps as importFixed, with extra bounds checks for
        /// short lines.
        /// </summary>
        private LayerImportResult importSplit(string line, char separator, char textmarker, ImportAdapter ia, 
                                              ImportColumnMatching compareColumn, DataSet ds, ArrayList importErrors, int cutDigits, double[] columnMaxValues, ErrorWriter ew)
        {
            ImportColumnMatching[] importColumnConfigsX = ia.ImportColumnMatchings;
            object[] columnValueObjects = new object[importColumnConfigsX.Length];

            // A line can give fewer tokens than expected, for example when the trailing fields are
            // empty, so every index below is checked against tokens.Length.
            string[] tokens = splitLine(line, separator, textmarker);
            int compareColumnIndex = compareColumn.SourceColumnIndex;
            string compareValue;
            // A compare index past the last token gives an empty compare value, which ImportData
            // still receives.
            if (compareColumnIndex > tokens.Length - 1)
            {
                compareValue = "";
            }
            else
            {
                compareValue = tokens[compareColumnIndex];
                // Any text marker still in the token becomes a space before trimming. When the
                // marker is the space character this replacement changes nothing, and the trim
                // does the cleanup.
                compareValue = compareValue.Replace(textmarker.ToString(), " ");
                compareValue = compareValue.Trim();
            }
            // Same cutting rule as in importFixed: "ABCDE" with cutDigits 1 becomes "ABCD", and a
            // value no longer than cutDigits becomes empty.
            if (compareValue.Length - cutDigits > 0)
                compareValue = compareValue.Substring(0, compareValue.Length - cutDigits);
            else
                compareValue = "";
            for (int i = 0; i < importColumnConfigsX.Length; i++)
            {
                // Missing trailing fields become empty strings, so the value array always has one
                // entry per import column.
                if (importColumnConfigsX[i].SourceColumnIndex > tokens.Length - 1)
                {
                    columnValueObjects[i] = "";
                }
                else
                {
                    string value;
                    value = tokens[importColumnConfigsX[i].SourceColumnIndex];
                    value = value.Replace(textmarker.ToString(), " ");
                    value = value.Trim();
                    columnValueObjects[i] = value;
                }

                // Save max value in numeric columns for automatic DecNrOfPlaces determination
                if (importColumnConfigsX[i].TargetColumnType == LayerColumnType.Double)
                {
                    double v = 0;
                    if (double.TryParse((string)columnValueObjects[i], out v))
                        columnMaxValues[i] = Math.Max(columnMaxValues[i], v);
                }
            }
            // The result of ImportData is returned for every line, so the caller sees failures
            // even when they were skipped or the error list was full.
            LayerImportResult resultItem = ia.ImportData(compareValue, columnValueObjects);
            if (resultItem.ResultType == LayerImportResultType.NotFound || resultItem.ResultType == LayerImportResultType.FormatError)
                if (ew != null)
                {
                    // writes detailed geocode PDF-Info
                    ew.AppendPointMatch(columnValueObjects, compareValue, resultItem);
                }

            // Filtering and the MAXERRORS cap work exactly as in importFixed.
            if ((resultItem.ResultType == LayerImportResultType.NotFound && !SkipUnmatched) || (resultItem.ResultType == LayerImportResultType.FormatError && !SkipFormatError))
                if (importErrors.Count < MAXERRORS)
                {
                    importErrors.Add(resultItem);
                    object[] row = new object[columnValueObjects.Length + 1];
                    row[0] = compareValue;
                    for (int i = 0; i < columnValueObjects.Length; i++)
                        row[i + 1] = columnValueObjects[i];
                    ds.Tables[0].Rows.Add(row);
                    _TextImportTooManyErrors = false;
                }
                else
                    _TextImportTooManyErrors = true;
            return resultItem;
        }

        /// <summary>
        /// splits lines according to sizes specified in columnIndices,
        /// not quite trivial...join
        /// </summary>
        /// <param name="line"></param>
        /// <param name="textmarker"></param>
        /// <param name="columnIndices"></param>
        /// <returns></returns>

        public string[] splitLineFixed(string line, char textmarker, SortedList columnIndices)
        {
            // The value at the last index of columnIndices is the line length required. Values are
            // read in the list's key order, and each is the exclusive end offset of a field.
            int lastPos = (int)columnIndices.GetByIndex(columnIndices.Count - 1);
            // Short lines are padded with spaces so that every Substring stays inside the line.
            // For example, a 10-character line with a final offset of 12 is padded to 12.
            if (line.Length < lastPos)
            {
                line = line.PadRight(lastPos);
            }

            string[] values = new string[columnIndices.Count];
            int lastIndex = 0;
            for (int i = 0; i < columnIndices.Count; i++)
            {
                // Each field runs from the previous offset up to its own. With offsets 5 and 12,
                // the fields are characters 0 to 4 and 5 to 11, and the first field always starts
                // at 0.
                values[i] = line.Substring(lastIndex, (int)columnIndices.GetByIndex(i) - lastIndex);
                // Text markers become spaces and the field is trimmed, so padding and quoting do
                // not reach the values.
                values[i] = values[i].Replace(textmarker.ToString(), " ");
                values[i] = values[i].Trim();
                lastIndex = (int)columnIndices.GetByIndex(i);
            }
            return values;
        }

        /// <summary>
        /// splits lines according to separator, with textmarker avoiding, that the comma in between the marker indicates a new column
        /// </summary>
        /// <param name="line"></param>
        /// <param name="separator"></param>
        /// <param name="textmarker"></param>
        /// <returns></returns>
        public string[] splitLine(String line, char separator, char textmarker)
        {
            string[] values = null;

            // A space as the text marker means no quoting, and the line is split on every
            // separator, keeping empty fields, including a trailing one.
            if (textmarker == ' ')
            {
                values = line.Split(separator);
            }
            else
            {
                // Otherwise the line is scanned character by character. twqd collects the current
                // field, and innerQuote records whether the scan is inside a marked text.
                ArrayList tmp = new ArrayList();
                string twqd = "";
                bool innerQuote = false;
                // A separator inside marked text is kept as data, while marker characters only
                // toggle innerQuote and are dropped. For example, a,"b,c",d with separator ',' and
                // marker '"' gives a, b,c and d.
                for (int i = 0; i < line.Length; i++)
                {
                    if (line[i] == separator)
                    {
                        if (innerQuote == false)
                        {
                            tmp.Add(twqd);
                            twqd = "";
                        }
                        else
                            twqd += line[i];
                    }
                    else
                        if (line[i] == textmarker)
                            innerQuote = !innerQuote;
                        else
                            twqd += line[i];

                }
                // The last field is added only if it is not empty. So "a,b," gives two fields and
                // an empty line gives an empty array, whereas ",," gives two empty fields.
                if (twqd != "")
                    tmp.Add(twqd);
                // The ArrayList is copied into a string array in field order.
                values = new string[tmp.Count];
                for (int i = 0; i < tmp.Count; i++)
                    values[i] = (string)tmp[i];
            }
            return values;
        }

        #endregion






    }
}
