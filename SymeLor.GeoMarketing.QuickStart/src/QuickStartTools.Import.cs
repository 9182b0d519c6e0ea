using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;
using ImportTools = SymeLor.GeoMarketing.Api.Import.ImportTools;

namespace SymeLor.GeoMarketing.QuickStart {
    /// <summary>
    /// Helpers of the import tasks (visualize and update locations): data source checks, preview
    /// rows, finding source and imported columns, recording the import in the layer.
    /// </summary>
    internal static partial class QuickStartTools {
        /// <summary>Number of preview rows the address search looks at.</summary>
        private const int ADDRESS_TEST_ROWS = 3;

        public static bool IsDBaseFile(string filename) {
            return String.Equals(Path.GetExtension(filename), ".dbf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// dBase tables are opened by a driver that only takes 8.3 file names.
        /// </summary>
        public static bool CheckDBaseFilename(string filename) {
            if (Path.GetFileNameWithoutExtension(filename).Length <= 8)
                return true;
            ShowMessage(GetGuiString("ImportWzrd_Msg_ErrorOpenDB"));
            return false;
        }

        /// <summary>
        /// Shows the message that belongs to an error result of DataHandler.InitializeDataSource;
        /// false when the data source cannot be used.
        /// </summary>
        public static bool CheckInitializeDataSourceResult(string result) {
            switch (result) {
                case DataHandler.ERROR_ILLEGALFILENAME:
                case DataHandler.ERROR_FILENOTFOUND:
                    ShowMessage(GetGuiString("FileDoesNotExist"));
                    return false;
                case DataHandler.ERROR_OPENDB:
                    ShowMessage(GetGuiString("ImportWzrd_Msg_ErrorOpenDB"));
                    return false;
                case DataHandler.ERROR_NODATAPRESENT:
                    ShowMessage(GetGuiString("NoStringPresent"));
                    return false;
                case DataHandler.ERROR_NOTABLESPRESENT:
                    ShowMessage(GetGuiString("ImportWzrd_Msg_NoTables"));
                    return false;
                case DataHandler.ERROR_FILEALLREADYOPEN:
                    ShowMessage(GetGuiString("ImportWzrd_Msg_FileAlreadyOpen"));
                    return false;
                case DataHandler.ERROR_USERINTERRUPT:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The preview rows of the data source, split into fields (without the header line).
        /// </summary>
        public static string[][] GetPreviewLines(DataHandler dataHandler) {
            Collection<string[]> rows = new Collection<string[]>();
            if ((dataHandler.FileType == FileType.Text && dataHandler.DataSourceType == DataSourceType.File) || (dataHandler.DataSourceType == DataSourceType.Clipboard)) {
                string[] lines = dataHandler.PreviewLines;
                if (lines != null) {
                    for (int i = (dataHandler.FirstLineIsColumnHeader ? 1 : 0); i < lines.Length; i++) {
                        if (dataHandler.UseFixedWidth)
                            rows.Add(dataHandler.splitLineFixed(lines[i], dataHandler.TextMarker, dataHandler.ColumnIndices));
                        else
                            rows.Add(dataHandler.splitLine(lines[i], dataHandler.Separator, dataHandler.TextMarker));
                    }
                }
            } else {
                DataSet ds = dataHandler.GetPreviewData(dataHandler.SelectedTable);
                if (ds != null && ds.Tables.Count > 0) {
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        string[] fields = new string[row.ItemArray.Length];
                        for (int i = 0; i < fields.Length; i++)
                            fields[i] = Convert.ToString(row.ItemArray[i], CultureInfo.CurrentCulture);
                        rows.Add(fields);
                    }
                }
            }
            string[][] result = new string[rows.Count][];
            rows.CopyTo(result, 0);
            return result;
        }

        public static bool CanReadColumns(DataHandler dataHandler, string tableName) {
            try {
                SourceColumnWrapper[] columns = dataHandler.GetSourceColumns(tableName);
                return (columns != null) && (columns.Length > 0);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// A term ending in "*" matches any name that contains the term without the star; other
        /// terms must equal the whole name, ignoring case.
        /// </summary>
        public static bool TermFound(string searchTerm, string[] terms) {
            return searchTerm != null && terms != null && ImportTools.TermFound(searchTerm, terms);
        }

        /// <summary>The first source column whose name matches one of the terms, or null.</summary>
        public static SourceColumnWrapper FindSourceColumn(DataHandler dataHandler, string[] terms) {
            foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                if (TermFound(scw.SourceColumnName, terms))
                    return scw;
            }
            return null;
        }

        /// <summary>The source column of that name, or null.</summary>
        public static SourceColumnWrapper FindSourceColumn(DataHandler dataHandler, string sourceColumnName) {
            if (String.IsNullOrEmpty(sourceColumnName) || dataHandler.SourceColumns == null) return null;
            foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                if (scw.SourceColumnName == sourceColumnName)
                    return scw;
            }
            return null;
        }

        public static bool IsSourceColumnAvailable(DataHandler dataHandler, string sourceColumnName, out SourceColumnWrapper sourceColumn) {
            sourceColumn = FindSourceColumn(dataHandler, sourceColumnName);
            return sourceColumn != null;
        }

        /// <summary>
        /// Fills the combo with the countries of the background projects and selects the default
        /// country.
        /// </summary>
        public static void InitCountriesCombo(ComboBox comboBox) {
            comboBox.Items.Clear();
            foreach (CountryInfo countryInfo in QuickStartManager.CountryInfos)
                comboBox.Items.Add(countryInfo);
            CountryInfo defaultCountry = QuickStartManager.DefaultCountryInfo;
            if (defaultCountry != null)
                comboBox.SelectedItem = defaultCountry;
        }

        /// <summary>
        /// Source columns that may hold post codes: first those named like a post code column,
        /// then those whose preview values all have the post code format of the country.
        /// </summary>
        public static Collection<SourceColumnWrapper> FindPostCodeColumnCandidates(DataHandler dataHandler, CountryInfo countryInfo, string[][] previewData) {
            Collection<SourceColumnWrapper> result = new Collection<SourceColumnWrapper>();
            string[] terms = ImportTools.GetColumnTerms(ColumnContentType.PostCode);
            foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                if (TermFound(scw.SourceColumnName, terms))
                    result.Add(scw);
            }
            if (countryInfo == null || previewData == null || previewData.Length == 0 || !QuickStartManager.RegioApplication.IsGeocoderPresent)
                return result;
            foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                if (result.Contains(scw)) continue;
                bool allPostcodes = true;
                foreach (string[] row in previewData) {
                    if (scw.SourceColumnIndex >= row.Length || !Countries.HasPostcodeFormat(row[scw.SourceColumnIndex].Trim(), countryInfo.CountryCode)) {
                        allPostcodes = false;
                        break;
                    }
                }
                if (allPostcodes)
                    result.Add(scw);
            }
            return result;
        }

        /// <summary>
        /// Looks for the city and street columns that belong to the post code column: the city
        /// column is the one whose values the geocoder finds best at the post codes of the first
        /// rows, the street column the one named like a street, else the nearest other text column.
        /// </summary>
        public static bool IsAddressInPreviewData(DataHandler dataHandler, int postCodeColumnIndex, string[][] previewData, IAddressLocator geocoder, out int cityColumnIndex, out int streetColumnIndex) {
            cityColumnIndex = -1;
            streetColumnIndex = -1;
            if (geocoder == null || previewData == null || previewData.Length == 0) return false;
            int rowCount = Math.Min(previewData.Length, ADDRESS_TEST_ROWS);

            int bestQuality = 0;
            foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                int index = scw.SourceColumnIndex;
                if (index == postCodeColumnIndex) continue;
                int quality = 0;
                for (int row = 0; row < rowCount; row++) {
                    if (index >= previewData[row].Length || postCodeColumnIndex >= previewData[row].Length) continue;
                    PlzCityCombi[] combis = geocoder.GetBestPlzCityCombinations(previewData[row][postCodeColumnIndex], previewData[row][index]);
                    if (combis != null && combis.Length > 0)
                        quality += combis[0].Quality;
                }
                quality /= rowCount;
                if (quality >= 80 && quality > bestQuality) {
                    bestQuality = quality;
                    cityColumnIndex = index;
                }
            }
            if (cityColumnIndex < 0) return false;

            SourceColumnWrapper street = FindSourceColumn(dataHandler, ImportTools.GetColumnTerms(ColumnContentType.Street));
            if (street != null && street.SourceColumnIndex != cityColumnIndex && street.SourceColumnIndex != postCodeColumnIndex) {
                streetColumnIndex = street.SourceColumnIndex;
                return true;
            }
            int bestDistance = int.MaxValue;
            foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                int index = scw.SourceColumnIndex;
                if (index == postCodeColumnIndex || index == cityColumnIndex || scw.ColumnType != LayerColumnType.String) continue;
                int distance = Math.Abs(index - postCodeColumnIndex);
                if (distance < bestDistance) {
                    bestDistance = distance;
                    streetColumnIndex = index;
                }
            }
            return streetColumnIndex >= 0;
        }

        /// <summary>The column of the layer with that name, or null.</summary>
        public static Column FindColumnInLayer(Layer layer, string columnName) {
            return layer.Columns.GetFirstColumnWithName(columnName);
        }

        /// <summary>The layer column the source column was imported into, or null.</summary>
        public static Column FindImportedColumn(SourceColumnWrapper sourceColumn, MapLayer mapLayer) {
            if (sourceColumn == null) return null;
            return FindColumnInLayer(mapLayer.Layer, sourceColumn.SourceColumnName);
        }

        /// <summary>The layer columns the source columns were imported into.</summary>
        public static Column[] FindImportedColumns(SourceColumnWrapper[] sourceColumns, MapLayer mapLayer) {
            if (sourceColumns == null) return null;
            Collection<Column> result = new Collection<Column>();
            foreach (SourceColumnWrapper scw in sourceColumns) {
                Column column = FindImportedColumn(scw, mapLayer);
                if (column != null)
                    result.Add(column);
            }
            Column[] columns = new Column[result.Count];
            result.CopyTo(columns, 0);
            return columns;
        }

        /// <summary>
        /// Sets the display width of every column of the layer to fit its name and its values (of
        /// the first objects), measured in the font of the control.
        /// </summary>
        public static void AdjustColumnWidths(Layer layer, Control control) {
            int rowCount = Math.Min(layer.ObjectCount, 100);
            for (int col = 0; col < layer.Columns.Count; col++) {
                int width = TextRenderer.MeasureText(layer.Columns[col].Name, control.Font).Width;
                for (int row = 0; row < rowCount; row++) {
                    object value = layer.GetValue(row, col);
                    if (value != null)
                        width = Math.Max(width, TextRenderer.MeasureText(value.ToString(), control.Font).Width);
                }
                layer.Columns[col].DisplayWidth = width + 10;
            }
        }

        public static string CaseInsensitiveStringReplace(string original, string pattern, string replacement) {
            if (String.IsNullOrEmpty(original) || String.IsNullOrEmpty(pattern)) return original;
            StringBuilder result = new StringBuilder();
            int start = 0;
            int found;
            while ((found = original.IndexOf(pattern, start, StringComparison.CurrentCultureIgnoreCase)) >= 0) {
                result.Append(original, start, found - start);
                result.Append(replacement);
                start = found + pattern.Length;
            }
            result.Append(original, start, original.Length - start);
            return result.ToString();
        }

        /// <summary>
        /// Parses longitude and latitude in the current culture; false unless both are valid
        /// geographic degrees.
        /// </summary>
        public static bool ConvertStringsToFloatCoordinates(string strLongitude, string strLatitude, out float longitude, out float latitude) {
            double dblLongitude;
            double dblLatitude;
            longitude = 0;
            latitude = 0;
            if (!Double.TryParse(strLongitude, NumberStyles.Float, CultureInfo.CurrentCulture.NumberFormat, out dblLongitude) || dblLongitude < -180.0 || dblLongitude > 180.0)
                return false;
            if (!Double.TryParse(strLatitude, NumberStyles.Float, CultureInfo.CurrentCulture.NumberFormat, out dblLatitude) || dblLatitude < -90.0 || dblLatitude > 90.0)
                return false;
            longitude = (float)dblLongitude;
            latitude = (float)dblLatitude;
            return true;
        }

        /// <summary>
        /// Records the import just run in the layer's "LayerImportData" metadata: the recording the
        /// import wizard replays, with the source column names and the roles of the target columns
        /// that RecordedImportData reads back for an update of the layer.
        /// </summary>
        public static void SaveLastImportAsLayerMetadata(DataHandler dataHandler, Layer layer) {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
            dataHandler.recordImport(writer, false, true);
            writer.Close();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(ms.ToArray()));
            XmlElement root = doc.DocumentElement;
            root.SetAttribute("Date", DateTime.Now.ToString(CultureInfo.CurrentCulture));

            XmlElement action = (XmlElement)root.SelectSingleNode("ACTION");
            if (dataHandler.DoGeocode) {
                if (dataHandler.GeocodeType == GeocodeType.Match) {
                    action.SetAttribute("sourcecolname", columnName(dataHandler.SourceStartMatchColumn));
                } else if (dataHandler.GeocodeType == GeocodeType.Coordinates) {
                    action.SetAttribute("sourcecolnamex", columnName(dataHandler.SourceStartXColumn));
                    action.SetAttribute("sourcecolnamey", columnName(dataHandler.SourceStartYColumn));
                } else {
                    action.SetAttribute("sourcecolnamestartzip", columnName(dataHandler.SourceStartZip));
                    action.SetAttribute("sourcecolnamestartcity", columnName(dataHandler.SourceStartCity));
                    action.SetAttribute("sourcecolnamestartstreet", columnName(dataHandler.SourceStartStreet));
                }
            }

            XmlElement source = (XmlElement)root.SelectSingleNode("SOURCE");
            if (source != null && dataHandler.DataSourceType == DataSourceType.File)
                source.SetAttribute("sourcefilename", dataHandler.DataSourceFileName);

            Column idColumn = layer.IdColumn;
            Column ownerColumn = layer.OwnerColumn;
            foreach (XmlElement column in root.SelectNodes("COLUMN")) {
                int sourceIndex = Int32.Parse(column.GetAttribute("sourceindex"), CultureInfo.InvariantCulture);
                string targetName = column.GetAttribute("targetname");
                string sourceName = "";
                foreach (SourceColumnWrapper scw in dataHandler.SourceColumns) {
                    if (scw.SourceColumnIndex == sourceIndex)
                        sourceName = scw.SourceColumnName;
                }
                column.SetAttribute("sourcename", sourceName);
                column.SetAttribute("targetcolumn_is_idcolumn", (idColumn != null && idColumn.Name == targetName).ToString());
                column.SetAttribute("targetcolumn_is_ownercolumn", (ownerColumn != null && ownerColumn.Name == targetName).ToString());
            }

            if (layer.Metadata.ContainsKey("LayerImportData"))
                layer.Metadata["LayerImportData"] = doc.OuterXml;
            else
                layer.Metadata.Add("LayerImportData", doc.OuterXml);
        }

        private static string columnName(SourceColumnWrapper column) {
            return (column != null) ? column.SourceColumnName : "";
        }
    }
}
