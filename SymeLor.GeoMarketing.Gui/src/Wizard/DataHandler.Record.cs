/*
 * Serializes the wizard's current settings as an XML recording. recordImport writes the root
 * element and an ACTION element whose attributes depend on the mode (geocoding or import) and, for
 * a geocoding, on the geocode type and on whether the target layer is an Object layer. It then
 * calls writeSource for the data source and writeColumn for each column matching and for the
 * optional extended compare column. It ends with the TARGET layer and, for a geocoding only, the
 * REFRESH settings. Every helper writes into whatever element is open at that moment, so the order
 * of the calls fixes the element order in the file.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    public partial class DataHandler
    {
        /// <summary>
        /// Writes the import or geocoding just run as a recording in the format ExecuteSavedImport
        /// reads (version 1.3): the action, the source, the columns, the target layer and, for a
        /// geocoding, its update settings.
        /// </summary>
        /// <param name="savePassword">false: the password is taken out of an ODBC connection string;
        /// the replay asks for it.</param>
        /// <param name="absolutePath">false: a text source is recorded by its file name only.</param>
        internal void recordImport(XmlWriter writer, bool savePassword, bool absolutePath)
        {
            // Only Geocode counts as a geocoding; every other mode is recorded as an import. The
            // mode decides both which layer becomes TARGET and which attributes ACTION carries.
            bool geocode = _DataTransferMode == DataTransferMode.Geocode;
            Layer target = geocode ? _GeocodeLayer : _Importlayer;

            writer.WriteStartDocument();
            writer.WriteStartElement("IMPORTRECORDERFILE");
            writer.WriteAttributeString("version", "1.3");

            writer.WriteStartElement("ACTION");
            writer.WriteAttributeString("type", geocode ? "geocode" : "import");
            writer.WriteAttributeString("countdata", _CreateCounterColumn.ToString());
            // A null name is written as an empty value, so the countercolumnname attribute is
            // present in every recording.
            writer.WriteAttributeString("countercolumnname", _CounterColumnName ?? "");
            if (geocode)
            {
                // For an Object target layer, the match, coordinate and address columns are each
                // recorded as a start and an end column. Other layer types record only the start
                // column.
                bool isObject = target.Type == LayerType.Object;
                writer.WriteAttributeString("targetlayertype", target.Type.ToString());
                writer.WriteAttributeString("geocodeType", _GeocodeType.ToString());
                // Match records the layer, column and rules to compare against, and Coordinates
                // records X/Y columns. Any other geocode type falls to the address branch with
                // city, zip and street columns.
                if (_GeocodeType == GeocodeType.Match)
                {
                    writer.WriteAttributeString("matchlayer", _MatchLayer.Name);
                    writer.WriteAttributeString("comparecolname", _LayerMatchColumn.TargetColumnName);
                    writer.WriteAttributeString("matchtype", _MatchType.ToString());
                    writer.WriteAttributeString("skipformat", _SkipFormatError.ToString());
                    writer.WriteAttributeString("skipunmatched", _SkipUnmatched.ToString());
                    if (isObject)
                    {
                        writer.WriteAttributeString("sourcecolindexstart", indexOf(_SourceStartMatchColumn));
                        writer.WriteAttributeString("sourcecolindexend", indexOf(_SourceEndMatchColumn));
                    }
                    else
                    {
                        // A non-object layer still reads _SourceStartMatchColumn, but writes it
                        // under the plain name sourcecolindex.
                        writer.WriteAttributeString("sourcecolindex", indexOf(_SourceStartMatchColumn));
                    }
                    writer.WriteAttributeString("compareastext", _CompareAsText.ToString());
                }
                else if (_GeocodeType == GeocodeType.Coordinates)
                {
                    if (isObject)
                    {
                        writer.WriteAttributeString("sourcecolindexstartx", indexOf(_SourceStartXColumn));
                        writer.WriteAttributeString("sourcecolindexstarty", indexOf(_SourceStartYColumn));
                        writer.WriteAttributeString("sourcecolindexendx", indexOf(_SourceEndXColumn));
                        writer.WriteAttributeString("sourcecolindexendy", indexOf(_SourceEndYColumn));
                    }
                    else
                    {
                        writer.WriteAttributeString("sourcecolindexx", indexOf(_SourceStartXColumn));
                        writer.WriteAttributeString("sourcecolindexy", indexOf(_SourceStartYColumn));
                    }
                    // Coordinates records skipformat but not skipunmatched, which only the Match
                    // branch and the import branch write.
                    writer.WriteAttributeString("skipformat", _SkipFormatError.ToString());
                }
                else
                {
                    // Unlike the Match and Coordinates branches, the address columns keep their
                    // start-suffixed names for every layer type; only the end columns depend on
                    // isObject.
                    writer.WriteAttributeString("sourcecolindexstartcity", indexOf(_SourceStartCity));
                    writer.WriteAttributeString("sourcecolindexstartzip", indexOf(_SourceStartZip));
                    writer.WriteAttributeString("sourcecolindexstartstreet", indexOf(_SourceStartStreet));
                    if (isObject)
                    {
                        writer.WriteAttributeString("sourcecolindexendcity", indexOf(_SourceEndCity));
                        writer.WriteAttributeString("sourcecolindexendzip", indexOf(_SourceEndZip));
                        writer.WriteAttributeString("sourcecolindexendstreet", indexOf(_SourceEndStreet));
                    }
                    writer.WriteAttributeString("saveQualityInLayer", _SaveQualityInLayer.ToString());
                    writer.WriteAttributeString("saveGcAddressInLayer", _SaveGCAddressInLayer.ToString());
                    // The invariant culture keeps the written number independent of the current
                    // culture's formatting.
                    writer.WriteAttributeString("mincityquality", _CityQuality.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("minstreetquality", _StreetQuality.ToString(CultureInfo.InvariantCulture));
                    // Only the first geocoder's country code is stored. A null or empty geocoder
                    // array gives an empty attribute.
                    writer.WriteAttributeString("geocodercode", _Geocoders != null && _Geocoders.Length > 0 ? _Geocoders[0].CountryCode : "");
                }
            }
            else
            {
                // In import mode the compare column's index is written directly rather than
                // through indexOf, so no -1 substitution happens here.
                writer.WriteAttributeString("sourcecolindex", _CompareColumn.SourceColumnIndex.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("targetcolname", _CompareColumn.TargetColumnName);
                writer.WriteAttributeString("compareastext", _CompareAsText.ToString());
                writer.WriteAttributeString("matchtype", _MatchType.ToString());
                writer.WriteAttributeString("skipformat", _SkipFormatError.ToString());
                writer.WriteAttributeString("skipunmatched", _SkipUnmatched.ToString());
            }
            // These two attributes are written in both modes, after the mode-specific ones.
            writer.WriteAttributeString("useadditionalmatchingsdata", _UseAdditionalMatchings.ToString());
            writer.WriteAttributeString("cutdigits", _CutDigits.ToString(CultureInfo.InvariantCulture));
            // ACTION must be closed here: writeSource opens SOURCE, which has to be a sibling, and
            // attributes can only be added while the start tag is still open.
            writer.WriteEndElement();

            writeSource(writer, savePassword, absolutePath);

            // With _Matching null no COLUMN elements are written at all, and the recording goes
            // straight on to TARGET.
            if (_Matching != null)
            {
                foreach (ImportColumnMatching matching in _Matching)
                    writeColumn(writer, "COLUMN", matching);
            }
            // The extended compare column is written only for a geocoding and only when it names a
            // target column.
            if (geocode && _ExtendedGcCompareColumn.TargetColumnName != null)
                writeColumn(writer, "EXTENDEDCOMPARECOLUMN", _ExtendedGcCompareColumn);

            writer.WriteStartElement("TARGET");
            writer.WriteAttributeString("name", target.Name);
            writer.WriteEndElement();

            if (geocode)
            {
                // REFRESH exists only for a geocoding and follows TARGET as a sibling.
                writer.WriteStartElement("REFRESH");
                writer.WriteAttributeString("removeunupdatedobjects", _RemoveUnupdatedObjects.ToString());
                writer.WriteAttributeString("repositionupdatedobjects", _RepositionUpdatedObjects.ToString());
                writer.WriteAttributeString("updateongeocode", _UpdateOnGeocode.ToString());
                writer.WriteAttributeString("updateexistingdata", _UpdateExistingData.ToString());
                writer.WriteAttributeString("createtimestampcolumns", _CreateTimestampColumns.ToString());
                // An unset key is written as the text of Int32.MinValue, -2147483648, rather than
                // left empty.
                writer.WriteAttributeString("createtimestampcolumnkey", _CreateTimestampColumnKey ?? Int32.MinValue.ToString());
                writer.WriteAttributeString("updatetimestampcolumnkey", _UpdateTimestampColumnKey ?? Int32.MinValue.ToString());
                writer.WriteAttributeString("createtimestampcolumnname", _CreateTimestampColumnName ?? "");
                writer.WriteAttributeString("updatetimestampcolumnname", _UpdateTimestampColumnName ?? "");
                writer.WriteEndElement();
            }

            // This closes IMPORTRECORDERFILE. Flush pushes buffered output through without closing
            // the writer.
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
        }

        private void writeSource(XmlWriter writer, bool savePassword, bool absolutePath)
        {
            writer.WriteStartElement("SOURCE");
            writer.WriteAttributeString("sourcetype", _DataSourceType.ToString());
            if (_DataSourceType == DataSourceType.File)
                writer.WriteAttributeString("filetype", _FileType.ToString());
            // text covers the clipboard and text files. Every other source, including files of a
            // non-text type, takes the database branch below and is recorded by table and
            // connection.
            bool text = _DataSourceType == DataSourceType.Clipboard || (_DataSourceType == DataSourceType.File && _FileType == FileType.Text);
            if (_DataSourceType == DataSourceType.File && _FileType == FileType.Text)
            {
                // GetFullPath resolves a relative name against the current directory. GetFileName
                // drops the folder, so a path such as in\shops.csv becomes shops.csv.
                writer.WriteAttributeString("sourcename", absolutePath ? Path.GetFullPath(_DataSourceFileName) : Path.GetFileName(_DataSourceFileName));
                // The encoding is stored by its WebName, e.g. utf-8. A clipboard source gets no
                // sourcename or encoding.
                writer.WriteAttributeString("encoding", _Encoding.WebName);
            }
            if (text)
            {
                writer.WriteAttributeString("firstlineisheader", _FirstLineIsColumnHeader.ToString());
                writer.WriteAttributeString("textmarker", _TextMarker.ToString());
                writer.WriteAttributeString("fixedwidth", _UseFixedWidth.ToString());
                if (_UseFixedWidth)
                {
                    // Fixed-width column boundaries are the keys of _ColumnIndices, taken in its
                    // index order and joined with semicolons. For example, keys 5, 12 and 20 are
                    // written as 5;12;20.
                    string[] ends = new string[_ColumnIndices.Count];
                    for (int i = 0; i < ends.Length; i++)
                        ends[i] = Convert.ToInt32(_ColumnIndices.GetKey(i)).ToString(CultureInfo.InvariantCulture);
                    writer.WriteAttributeString("indices", string.Join(";", ends));
                }
                else
                {
                    writer.WriteAttributeString("separator", _Separator.ToString());
                }
            }
            else
            {
                // a database: the table, then the connection as the element's text
                writer.WriteAttributeString("tablename", _SelectedTable);
                string connectionString = _Connection.ConnectionString;
                if (!savePassword)
                {
                    // The connection string is parsed into key/value pairs so that any key named
                    // PWD or PASSWORD, in any letter case, can be dropped. For example,
                    // DSN=Shops;PWD=x keeps only the DSN pair.
                    DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                    builder.ConnectionString = connectionString;
                    // The keys are copied into an ArrayList first, because removing entries while
                    // enumerating the builder's live Keys collection would break the enumeration.
                    foreach (string key in new ArrayList(builder.Keys))
                    {
                        if (key.ToUpperInvariant() == "PWD" || key.ToUpperInvariant() == "PASSWORD")
                            builder.Remove(key);
                    }
                    connectionString = builder.ConnectionString;
                }
                // The connection string goes in as escaped element text, after all attributes,
                // since no attribute can be added once content has been written.
                writer.WriteString(connectionString);
            }
            writer.WriteEndElement();
        }

        private static void writeColumn(XmlWriter writer, string element, ImportColumnMatching matching)
        {
            writer.WriteStartElement(element);
            writer.WriteAttributeString("targetname", matching.TargetColumnName);
            writer.WriteAttributeString("coltype", matching.TargetColumnType.ToString());
            writer.WriteAttributeString("action", matching.Action.ToString());
            writer.WriteAttributeString("sourceindex", matching.SourceColumnIndex.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("initialize", matching.Initialize.ToString());
            // Separators are stored only when Format is a NumberFormatInfo. Any other format, or
            // none, gives a column element with no children.
            NumberFormatInfo format = matching.Format as NumberFormatInfo;
            if (format != null)
            {
                writer.WriteElementString("DECIMALSEP", format.NumberDecimalSeparator);
                writer.WriteElementString("GROUPSEP", format.NumberGroupSeparator);
            }
            // the replay takes a column at its end tag: never write it as an empty element
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// A null column becomes "-1"; for example, a missing end city column gives
        /// sourcecolindexendcity="-1". Otherwise the column's index is written with the invariant
        /// culture.
        /// </summary>
        private static string indexOf(SourceColumnWrapper column)
        {
            return (column != null ? column.SourceColumnIndex : -1).ToString(CultureInfo.InvariantCulture);
        }
    }
}
