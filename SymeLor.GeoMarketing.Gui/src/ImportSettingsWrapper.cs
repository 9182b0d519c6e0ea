/*
 * Holds one import configuration as a value type and moves it between the dynamic import handler,
 * a settings XML file and the older recorded-import format. One constructor copies the handler's
 * current setup. The file and reader constructors first give every field a default and then call
 * Initialize, which finds the root element and either parses the current ImportSettings layout or
 * hands over to InitializeFromOldSettings for an ImportRecorderFile. Layers, columns and geocoders
 * named in a file are resolved against the open project, background projects and installed
 * geocoders through the Find helpers. SaveTo and WriteMatch write the layout that Initialize reads
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Api.Import;

namespace SymeLor.GeoMarketing.Gui
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;

    #region ImportSettingsWrapper

    /// <summary>
    /// As a struct, assigning a wrapper copies its fields, match configurations included, but the
    /// copy shares the same TargetColumns list, so adding or replacing columns through one copy is
    /// seen through the other.
    /// </summary>
    internal struct ImportSettingsWrapper
    {
        /// <summary>
        /// Shown by ToString. It is read from the name attribute, or for a recorded file taken from
        /// the file name.
        /// </summary>
        public string Name;
        /// <summary>
        /// Decides whether loaded target columns keep their stored actions: in every mode but
        /// ExportData they are reset to NoOperation after reading.
        /// </summary>
        public DataImportMode DataImportMode;
        public string TargetLayerName;
        /// <summary>
        /// Empty when a recorded file names a layer that the open project doesn't contain.
        /// </summary>
        public string TargetLayerKey;
        public MatchConfiguration FirstMatch;
        /// <summary>
        /// Only UpdateDataByPostCode conversions and files with a SecondMatch element give this a
        /// value.
        /// </summary>
        public MatchConfiguration? SecondMatch;
        /// <summary>
        /// Holds the source's full type name as given by Type.ToString, namespace included.
        /// SourceSettings is the settings text that this source produced and that belongs to that
        /// type.
        /// </summary>
        public string SourceType;
        public string SourceSettings;
        /// <summary>
        /// The entries are value types: changing one means reading it out, editing the copy and
        /// storing it back, as the reset loops do.
        /// </summary>
        public List<TargetColumnConfiguration> TargetColumns;
        public AdvancedGeocodeSettings AdvancedGeocodeSettings;

        /// <summary>
        /// Captures the handler's current setup under the given name. The match configurations are
        /// copied as values, and the target columns are copied one by one into a list of this
        /// wrapper's own.
        /// </summary>
        public ImportSettingsWrapper(DynamicImportHandler handler, string name)
        {
            Name = name;
            DataImportMode = handler.ImportMode;
            // TargetLayer and Source are used without a null check, so the handler must have both
            // set before a snapshot is taken.
            TargetLayerName = handler.TargetLayer.Name;
            TargetLayerKey = handler.TargetLayer.Key;
            FirstMatch = handler.FirstPointConfiguration;
            SecondMatch = handler.SecondPointConfiguration;
            // Uses the runtime type rather than the declared one, so the saved name is that of the
            // concrete source class.
            SourceType = handler.Source.GetType().ToString();
            SourceSettings = handler.Source.GetSettings();
            TargetColumns = new List<TargetColumnConfiguration>();
            AdvancedGeocodeSettings = handler.AdvancedGeocodeSettings;

            foreach (TargetColumnConfiguration config in handler.GetTargetColumns())
                TargetColumns.Add(config);
        }

        /// <summary>
        /// Read in ImportSettings from file
        /// </summary>
        /// <param name="path">path of the settings file</param>
        public ImportSettingsWrapper(string path)
        {
            // A struct constructor must assign every field before it calls an instance method such
            // as Initialize. These values also stand for any element the file lacks.
            Name = "";
            DataImportMode = DataImportMode.ExportData;
            TargetLayerName = "";
            TargetLayerKey = "";
            FirstMatch = new MatchConfiguration();
            SecondMatch = null;
            SourceType = "";
            SourceSettings = "";
            TargetColumns = new List<TargetColumnConfiguration>();
            AdvancedGeocodeSettings = AdvancedGeocodeSettings.CreateDefault();

            // XmlReader.Create opens the file, and the using block disposes the reader and the
            // file even when parsing throws. The path is passed on so a recorded file can be named
            // after it.
            using (XmlReader reader = XmlReader.Create(path))
                Initialize(reader, path);
        }

        /// <summary>
        /// Read in ImportSettings from a reader
        /// </summary>
        /// <param name="reader">reader positioned on or before the settings</param>
        public ImportSettingsWrapper(XmlReader reader)
        {
            // Same defaults as the file constructor, for the same reason.
            Name = "";
            DataImportMode = DataImportMode.ExportData;
            TargetLayerName = "";
            TargetLayerKey = "";
            FirstMatch = new MatchConfiguration();
            SecondMatch = null;
            SourceType = "";
            SourceSettings = "";
            TargetColumns = new List<TargetColumnConfiguration>();
            AdvancedGeocodeSettings = AdvancedGeocodeSettings.CreateDefault();

            // No path is passed, so a recorded file read this way gets a null Name, since
            // Path.GetFileNameWithoutExtension returns null for null.
            Initialize(reader, null);
        }

        /// <summary>
        /// handles both the old and the new settings, depending on the root element.
        /// </summary>
        private void Initialize(XmlReader reader, string path)
        {
            // Skips forward until the reader sits on either root name, so the same code accepts a
            // reader already on the root or one still before it. If neither name appears, the loop
            // stops at end of input and the fields keep their defaults.
            while (reader.Name != "ImportSettings" && reader.Name != "ImportRecorderFile")
                if (!reader.Read())
                    break;

            // The skip loop also stops on an end tag with either name, so the start-element test
            // is still needed. An end tag or a missing root leaves every default in place.
            if (reader.Name == "ImportSettings" && reader.IsStartElement())
            {
                // Name is null when the attribute is missing.
                Name = reader.GetAttribute("name");

                // config is the match being built; geocoders and matchColumns collect child
                // entries until their end tags move them into config.
                MatchConfiguration config = new MatchConfiguration();
                List<IAddressLocator> geocoders = new List<IAddressLocator>();
                List<MatchColumnConfiguration> matchColumns = new List<MatchColumnConfiguration>();

                // Reading stops at the root's end tag or at end of input. Element names no case
                // handles, such as TargetColumns, are read past without effect.
                bool exit = false;
                while (!exit && reader.Read())
                {
                    switch (reader.Name)
                    {
                        case "ImportSettings":
                            // Only the root's end tag ends the loop; the root start tag was
                            // already consumed before the loop began.
                            if (!reader.IsStartElement())
                                exit = true;
                            break;

                        case "DataImportMode":
                            // Inside this loop, continue and break both go on to the next Read,
                            // since nothing follows the switch.
                            if (!reader.IsStartElement())
                                continue;

                            // Enum.Parse here is case-sensitive and throws on a missing or unknown
                            // mode name, as does every Enum.Parse in this method.
                            DataImportMode = (DataImportMode)Enum.Parse(typeof(DataImportMode), reader.GetAttribute("mode"));
                            break;

                        case "TargetLayer":
                            if (!reader.IsStartElement())
                                continue;

                            // Name and key are kept as stored; the layer itself is not looked up
                            // here.
                            TargetLayerName = reader.GetAttribute("name");
                            TargetLayerKey = reader.GetAttribute("key");
                            break;

                        // The start tag parses the match attributes into a fresh config. Geocoders
                        // and MatchColumns are filled into that config as their end tags pass, and
                        // only the FirstMatch end tag publishes it. Keeping that order matters
                        // because MatchConfiguration is copied by value.
                        case "FirstMatch":
                            // SaveTo always writes a Geocoders child inside each match, so the
                            // match element always has an end tag on which config is published.
                            if (!reader.IsStartElement())
                                FirstMatch = config;
                            else
                                config = GetMatchConfiguration(reader);
                            break;

                        // Same pattern as FirstMatch. SecondMatch stays null unless the file has
                        // the element, and SaveTo writes it only when set.
                        case "SecondMatch":
                            if (!reader.IsStartElement())
                                SecondMatch = config;
                            else
                                config = GetMatchConfiguration(reader);
                            break;

                        // The list is flushed into the current config at the end tag and then
                        // cleared, so the second match does not inherit the first match's
                        // geocoders. An empty or self-closing element is reported only as a start
                        // element, so it is never flushed and the config keeps the Geocoders value
                        // it was created with.
                        case "Geocoders":
                            if (!reader.IsStartElement())
                            {
                                config.Geocoders = geocoders.ToArray();
                                geocoders.Clear();
                            }
                            break;

                        case "Geocoder":
                            // Geocoder is an empty element, so only its start tag is handled.
                            if (!reader.IsStartElement())
                                continue;

                            string name = reader.GetAttribute("name");
                            // The geocoder is identified by the code attribute.
                            string code = reader.GetAttribute("code");

                            // Geocoders are resolved by country code among those installed now.
                            // Codes with no installed geocoder are dropped without notice, so a
                            // loaded match can have fewer geocoders than were saved.
                            IAddressLocator locator = FindGeocoder(code);
                            if (locator != null)
                                geocoders.Add(locator);
                            break;

                        // Flushed at the end tag like Geocoders. WriteMatch omits this element
                        // when MatchColumns is null, so a config read back from such a file keeps
                        // the MatchColumns value it was created with.
                        case "MatchColumns":
                            if (!reader.IsStartElement())
                            {
                                config.MatchColumns = matchColumns.ToArray();
                                matchColumns.Clear();
                            }                                
                            break;

                        case "MatchColumn":
                            if (!reader.IsStartElement())
                                continue;

                            // One MatchColumn start tag gives one entry. Every attribute parsed
                            // below is required: a missing one makes bool.Parse, Enum.Parse or
                            // Int32.Parse throw.
                            MatchColumnConfiguration matchColumn = new MatchColumnConfiguration();
                            // bool.Parse accepts True or False in any case, which covers the text
                            // that bool.ToString writes in WriteMatch.
                            matchColumn.CompareAsText = bool.Parse(reader.GetAttribute("compareastext"));
                            string layerkey = reader.GetAttribute("layerkey");
                            string layername = reader.GetAttribute("layername");
                            string layerprojectpath = reader.GetAttribute("layerprojectpath");
                            // The layer is found by key and name, then by name alone. It may be
                            // null if nothing matches, and FindColumnKey then yields the sentinel
                            // key.
                            matchColumn.Layer = FindLayer(layerkey, layername, layerprojectpath);

                            string columnkey = reader.GetAttribute("layercolumnkey");
                            string columnname = reader.GetAttribute("layercolumnname");
                            // The key is resolved by stored key first and by column name second,
                            // so a column found by name gets the layer's current key.
                            matchColumn.LayerColumnKey = FindColumnKey(matchColumn.Layer, columnkey, columnname);

                            matchColumn.MatchType = (MatchType)Enum.Parse(typeof(MatchType), reader.GetAttribute("matchtype"));
                            // Parsed with the invariant culture to mirror WriteMatch.
                            matchColumn.SourceColumnIndex = Int32.Parse(reader.GetAttribute("sourcecolumnindex"), CultureInfo.InvariantCulture);
                            matchColumn.TrimmedCharacters = Int32.Parse(reader.GetAttribute("trimmedcharacters"), CultureInfo.InvariantCulture);
                            matchColumn.UseAdditionalMatchings = bool.Parse(reader.GetAttribute("useadditionalmatchings"));

                            // Added to the pending list, which reaches the current config only at
                            // the MatchColumns end tag.
                            matchColumns.Add(matchColumn);
                            break;

                        case "Source":
                            if (!reader.IsStartElement())
                                continue;

                            // The settings text is read from the node after the start tag, which
                            // SaveTo writes as CDATA. Read returns the whole CDATA section as one
                            // node's Value.
                            SourceType = reader.GetAttribute("type");
                            reader.Read();
                            // An empty Source element gives an empty string, since Value is empty
                            // for element and end-tag nodes.
                            SourceSettings = reader.Value;
                            break;

                        // This case has no IsStartElement guard because TargetColumn is always
                        // written as an empty element. The TargetColumns wrapper has its own name
                        // and is not matched here.
                        case "TargetColumn":
                            TargetColumnConfiguration targetColumn = new TargetColumnConfiguration();
                            // The action and clear flag are kept only for ExportData settings; the
                            // loop after reading resets them in every other mode.
                            targetColumn.Action = (ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), reader.GetAttribute("action"));
                            targetColumn.ClearBeforeImport = bool.Parse(reader.GetAttribute("clear"));
                            targetColumn.SourceColumnIndex = Int32.Parse(reader.GetAttribute("sourcecolumnindex"), CultureInfo.InvariantCulture);
                            // Key, name and layer key are stored as text and aren't checked
                            // against the target layer here.
                            targetColumn.TargetColumnKey = reader.GetAttribute("targetcolumnkey");
                            targetColumn.TargetColumnName = reader.GetAttribute("targetcolumnname");
                            targetColumn.TargetLayerKey = reader.GetAttribute("targetlayerkey");
                            targetColumn.UpdateGeocodeMatch = bool.Parse(reader.GetAttribute("updategeocodematch"));

                            // Columns are appended in file order, which is the order SaveTo wrote
                            // them in.
                            TargetColumns.Add(targetColumn);
                            break;

                        // A missing attribute passes null to bool.Parse and throws, except for
                        // backuplayer. When backuplayer is absent, BackupLayer keeps its
                        // CreateDefault value.
                        case "AdvancedGeocodeSettings":
                            AdvancedGeocodeSettings.CreateNewObjects = bool.Parse(reader.GetAttribute("createnewobjects"));
                            AdvancedGeocodeSettings.CreateOnMatch = bool.Parse(reader.GetAttribute("createonmatch"));
                            AdvancedGeocodeSettings.DeleteUnmatchedObjects = bool.Parse(reader.GetAttribute("deleteunmatchedobjects"));
                            AdvancedGeocodeSettings.UpdateData = bool.Parse(reader.GetAttribute("updatedata"));
                            AdvancedGeocodeSettings.UpdatePosition = bool.Parse(reader.GetAttribute("updateposition"));
                            string backuplayer = reader.GetAttribute("backuplayer");
                            if (backuplayer != null)
                                AdvancedGeocodeSettings.BackupLayer = bool.Parse(reader.GetAttribute("backuplayer"));
                            break;
                    }
                }

                // For any mode other than ExportData, every loaded target column is reset to
                // NoOperation with ClearBeforeImport false, whatever the file says. Only
                // ExportData settings keep their stored column actions.
                if (DataImportMode != DataImportMode.ExportData)
                {
                    for (int i = 0; i < TargetColumns.Count; i++)
                    {
                        // Each entry is a value copy: it is read out, edited and written back,
                        // since a list element of a struct type can't be changed in place.
                        TargetColumnConfiguration config1 = TargetColumns[i];
                        config1.ClearBeforeImport = false;
                        config1.Action = ColumnImportAction.NoOperation;
                        TargetColumns[i] = config1;
                    }
                }
            }

            else if (reader.Name == "ImportRecorderFile" && reader.IsStartElement())
                InitializeFromOldSettings(reader, path);
        }

        /// <summary>
        /// Converts a recorded import file (root ImportRecorderFile) into the current fields. The
        /// recorded values are parsed into locals first, and the fields are built only after the
        /// whole file has been read, because elements such as COLUMN and EXTENDEDCOMPARECOLUMN must
        /// be combined afterwards.
        /// </summary>
        private void InitializeFromOldSettings(XmlReader reader, string path)
        {
            // geocode separates geocoding actions from plain data imports and later selects the
            // DataImportMode.
            bool geocode = false;
            LayerType targetLayerType = (LayerType)(-1);
            String targetLayerName = "";
            // Match is the fallback geocode type whenever the recorded value can't be parsed.
            GeocodeType geocodeType = GeocodeType.Match;
            String matchLayerName = "";
            // Column indices start at -1 and keep that value for any column the recorded action
            // doesn't name. The value is then passed unchanged into the match configurations.
            int startCol = -1;
            int endCol = -1;
            String matchColumnName = "";
            int startXCol = -1;
            int startYCol = -1;
            int endXCol = -1;
            int endYCol = -1;
            int targetCol = -1;
            String targetName = "";
            bool useFirstLine = false;
            bool isFixedWidth = false;
            bool skipFormat = false;
            bool skipUnmatched = false;

            // Each fixed-width boundary is stored as both key and value, so the list stays sorted
            // by position for the source settings.
            SortedList fixedWidthIndices = new SortedList();
            string encoding = "";
            // Separator and marker default to a space when the SOURCE element doesn't set them.
            char fieldSeparator = ' ';
            char valueMarker = ' ';
            string fileName = "";
            // The recorded matching kind is converted to MatchType later by its numeric value.
            LayerImportMatching matchType = 0;
            bool compareAsText = false;

            //Source settings
            DataSourceType sourceType = DataSourceType.Undefined;
            // Parsed only for file sources, so every other source keeps Undefined.
            FileType fileType = FileType.Undefined;
            string connectionString = "";
            string tableName = "";

            //Target settings
            ArrayList columnMatchings = new ArrayList();
            // Starts with the sentinel target key "-2147483648", the same string used throughout
            // for a column with no key.
            ImportColumnMatching colMatching = new ImportColumnMatching("", "-2147483648", "", LayerColumnType.Standard, ColumnImportAction.NoOperation, -1, true, new NumberFormatInfo());

            //Geocoding settings
            int cutDigits = 0;
            // When true, a data import gets the special count column among its target columns.
            bool countData = false;

            //Refresh settings
            bool useMatchLayer = false;
            // Both thresholds and the city, postcode and street indices below are read only for
            // address geocoding; other recordings keep 90 and -1.
            int minCityQual = 90, minStreetQual = 90;
            int cityColIdx = -1, zipColIdx = -1, streetColIdx = -1;
            int endcityColIdx = -1, endzipColIdx = -1, endstreetColIdx = -1;
            // Stays null when the file names no geocoder or no installed one matches, and the
            // match configurations then get an empty Geocoders array.
            IAddressLocator geocoder = null;
            string geocoderName = "";
            // Both save flags start true and are read from the file only for address geocoding, so
            // Match and Coordinates recordings always get the quality and geocoded-address special
            // columns.
            bool saveQualityInLayer = true, saveGcAddressInLayer = true;
            // These defaults apply when the file has no REFRESH element.
            bool updateOnGeocode = false, updateExisting = true, removeUnupdated = false, repositionMovedObjects = true, createTSCol = false;
            string createTSColName = "", updateTSColName = "";

            // Replaced by the last EXTENDEDCOMPARECOLUMN element. Without one, this default object
            // is what the target-layer lookup searches for.
            ImportColumnMatching extended = new ImportColumnMatching();
            string createTSColKey = "-2147483648";
            string updateTSColKey = "-2147483648";
            string fileVersion = "1.3";

            // A recorded file without a version attribute leaves fileVersion null, so none of the
            // version-specific branches below match.
            fileVersion = reader.GetAttribute("version");
            // Both lists get one entry per committed COLUMN, in order, and are handed to the text
            // and clipboard source settings.
            List<LayerColumnType> targetColumnTypes = new List<LayerColumnType>();
            List<NumberFormatInfo> targetColumnFormats = new List<NumberFormatInfo>();

            // Reads to end of input rather than to the root's end tag, so every node after the
            // root start tag is examined.
            while (reader.Read())
            {
                // Element names are compared in upper invariant case, so recorded files match
                // regardless of the tag case used.
                switch (reader.Name.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "ACTION":
                        // Only the start tag carries the attributes; the end tag is ignored.
                        if (!reader.IsStartElement())
                            break;

                        // Any type other than the exact, case-sensitive string geocode counts as a
                        // data import. countdata is required, and bool.Parse throws without it.
                        geocode = (reader.GetAttribute("type") == "geocode");
                        countData = bool.Parse(reader.GetAttribute("countdata"));
                        string counterType = reader.GetAttribute("countercolumnname");

                        if (geocode)
                        {
                            // Parsed ignoring case. Only Map and Point targets read the column
                            // indices below; other types leave them at -1.
                            targetLayerType = (LayerType)Enum.Parse(typeof(LayerType), reader.GetAttribute("targetlayertype"), true);
                            // Versions 1.1 through 1.3 store the geocodeType attribute directly. A
                            // missing or invalid value is ignored and the default Match is kept.
                            if (fileVersion == "1.2" || fileVersion == "1.3")
                            {
                                try
                                {
                                    // Parsed case-sensitively; the alias Addresses yields Address,
                                    // so either spelling selects address geocoding.
                                    geocodeType = (GeocodeType)Enum.Parse(typeof(GeocodeType), reader.GetAttribute("geocodeType"));
                                }
                                catch { }
                            }

                            if (fileVersion == "1.1")
                            {
                                try
                                {
                                    geocodeType = (GeocodeType)Enum.Parse(typeof(GeocodeType), reader.GetAttribute("geocodeType"));
                                }
                                catch { }
                            }

                            // Version 1.0 has no geocodeType. usematchlayer="True" maps to Match
                            // and any other parsed value to Coordinates. A missing attribute keeps
                            // Match.
                            if (fileVersion == "1.0")
                            {
                                try
                                {
                                    bool b = bool.Parse(reader.GetAttribute("usematchlayer"));
                                    if (b)
                                        geocodeType = GeocodeType.Match;
                                    else
                                        geocodeType = GeocodeType.Coordinates;
                                }
                                catch { }
                            }

                            if (geocodeType == GeocodeType.Match)
                            {
                                // The match layer and column are recorded by name and resolved
                                // only after the loop.
                                matchLayerName = reader.GetAttribute("matchlayer");
                                matchColumnName = reader.GetAttribute("comparecolname");

                                // Parsed ignoring case, and converted to MatchType by value when
                                // the match column is built.
                                matchType = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), reader.GetAttribute("matchtype"), true);
                                skipFormat = bool.Parse(reader.GetAttribute("skipformat"));
                                skipUnmatched = bool.Parse(reader.GetAttribute("skipunmatched"));

                                // Map targets record a start and an end source column, while Point
                                // targets record one. The end columns feed only the SecondMatch
                                // built for UpdateDataByPostCode.
                                if (targetLayerType == LayerType.Map)
                                {
                                    startCol = int.Parse(reader.GetAttribute("sourcecolindexstart"));
                                    endCol = int.Parse(reader.GetAttribute("sourcecolindexend"));
                                }

                                else if (targetLayerType == LayerType.Point)
                                {
                                    startCol = int.Parse(reader.GetAttribute("sourcecolindex"));
                                }

                                // Shared by the first match column and, for map targets, by the
                                // second.
                                compareAsText = bool.Parse(reader.GetAttribute("compareastext"));

                                // Only 1.3 files carry useadditionalmatchingsdata. Without it the
                                // flag is false, and a value bool.Parse rejects leaves the flag at
                                // its starting false.
                                if (fileVersion == "1.3")
                                {
                                    try
                                    {
                                        string tempValue = reader.GetAttribute("useadditionalmatchingsdata");
                                        if (tempValue != null)
                                            useMatchLayer = bool.Parse(tempValue);
                                        else
                                            useMatchLayer = false;
                                    }
                                    catch { }
                                }
                            }

                            else if (geocodeType == GeocodeType.Coordinates)
                            {
                                if (targetLayerType == LayerType.Map)
                                {
                                    // Start and end coordinate pairs for map targets. X becomes
                                    // the longitude index and Y the latitude index, and the end
                                    // pair feeds only the second match.
                                    startXCol = int.Parse(reader.GetAttribute("sourcecolindexstartx"));
                                    startYCol = int.Parse(reader.GetAttribute("sourcecolindexstarty"));

                                    endXCol = int.Parse(reader.GetAttribute("sourcecolindexendx"));
                                    endYCol = int.Parse(reader.GetAttribute("sourcecolindexendy"));
                                }

                                else if (targetLayerType == LayerType.Point)
                                {
                                    string tempStartXCol = reader.GetAttribute("sourcecolindexx");
                                    string tempStartYCol = reader.GetAttribute("sourcecolindexy");
                                    // Int32.Parse throws when either attribute is missing.
                                    startXCol = Int32.Parse(tempStartXCol);
                                    startYCol = Int32.Parse(tempStartYCol);
                                }

                                // skipformat is required for coordinate recordings as well.
                                skipFormat = bool.Parse(reader.GetAttribute("skipformat"));
                            }

                            else
                            {
                                // With Match and Coordinates handled above, this branch covers
                                // Address, including its alias.
                                if (targetLayerType == LayerType.Map)
                                {
                                    cityColIdx = int.Parse(reader.GetAttribute("sourcecolindexstartcity"));
                                    zipColIdx = int.Parse(reader.GetAttribute("sourcecolindexstartzip"));
                                    streetColIdx = int.Parse(reader.GetAttribute("sourcecolindexstartstreet"));

                                    // End columns for the second match's city, postcode and
                                    // street.
                                    endcityColIdx = int.Parse(reader.GetAttribute("sourcecolindexendcity"));
                                    endzipColIdx = int.Parse(reader.GetAttribute("sourcecolindexendzip"));
                                    endstreetColIdx = int.Parse(reader.GetAttribute("sourcecolindexendstreet"));

                                }
                                else if (targetLayerType == LayerType.Point)
                                {
                                    cityColIdx = int.Parse(reader.GetAttribute("sourcecolindexstartcity"));
                                    zipColIdx = int.Parse(reader.GetAttribute("sourcecolindexstartzip"));
                                    streetColIdx = int.Parse(reader.GetAttribute("sourcecolindexstartstreet"));
                                }

                                // GetAttribute matches attribute names exactly, so these
                                // mixed-case names must appear in the file with the same spelling.
                                saveQualityInLayer = bool.Parse(reader.GetAttribute("saveQualityInLayer"));
                                saveGcAddressInLayer = bool.Parse(reader.GetAttribute("saveGcAddressInLayer"));

                                minCityQual = int.Parse(reader.GetAttribute("mincityquality"));
                                // Both thresholds pass straight into the match configurations'
                                // minimum qualities.
                                minStreetQual = int.Parse(reader.GetAttribute("minstreetquality"));
                                // Files of version 1.0 and 1.1 identify the geocoder by name,
                                // later ones by code. It is resolved among the installed geocoders
                                // and stays null when none matches.
                                if (fileVersion == "1.0" || fileVersion == "1.1")
                                    geocoderName = reader.GetAttribute("geocodername");
                                else
                                    geocoderName = reader.GetAttribute("geocodercode");
                                if (geocoderName != null)
                                    geocoder = (fileVersion == "1.0" || fileVersion == "1.1") ? FindGeocoderByName(geocoderName) : FindGeocoder(geocoderName);
                            }
                        }
                        else
                        {
                            // For a data import, targetCol becomes FirstMatch's source key column
                            // index, and targetName is looked up among the target layer's column
                            // names.
                            targetCol = int.Parse(reader.GetAttribute("sourcecolindex"));
                            targetName = reader.GetAttribute("targetcolname");

                            compareAsText = bool.Parse(reader.GetAttribute("compareastext"));
                            matchType = (LayerImportMatching)Enum.Parse(typeof(LayerImportMatching), reader.GetAttribute("matchtype"), true);
                            skipFormat = bool.Parse(reader.GetAttribute("skipformat"));
                            skipUnmatched = bool.Parse(reader.GetAttribute("skipunmatched"));
                            // Same optional flag as in the Match branch.
                            if (fileVersion == "1.3")
                            {
                                try
                                {
                                    string tempValue = reader.GetAttribute("useadditionalmatchingsdata");
                                    if (tempValue != null)
                                        useMatchLayer = bool.Parse(tempValue);
                                    else
                                        useMatchLayer = false;
                                }
                                catch { }
                            }
                        }
                        // Read for every ACTION element, so a missing cutdigits attribute throws
                        // even for non-geocoding actions.
                        cutDigits = Int32.Parse(reader.GetAttribute("cutdigits"));

                        break;

                    case "SOURCE":
                        // The SOURCE attributes sit on the start tag; its end tag is ignored.
                        if (!reader.IsStartElement())
                            break;

                        // Parsed ignoring case. A filetype of DB or Database also parses to OleDb
                        // through the enum's aliases.
                        sourceType = (DataSourceType)Enum.Parse(typeof(DataSourceType), reader.GetAttribute("sourcetype"), true);
                        if (sourceType == DataSourceType.File)
                            fileType = (FileType)Enum.Parse(typeof(FileType), reader.GetAttribute("filetype"), true);

                        // && binds tighter than ||: this reads (File and OleDb) or ODBC.
                        // ReadString advances the reader past the content, so the attributes below
                        // are read from wherever the reader then sits.
                        if (sourceType == DataSourceType.File && fileType == FileType.OleDb || sourceType == DataSourceType.ODBC)
                        {
                            // tablename is read before ReadString, which moves the reader away
                            // from the start tag.
                            tableName = reader.GetAttribute("tablename");
                            connectionString = reader.ReadString();
                        }

                        bool isExcelFile;
                        if (sourceType == DataSourceType.File && fileType == FileType.OleDb && connectionString.ToUpper(CultureInfo.InvariantCulture).Contains("EXCEL"))
                            isExcelFile = true;
                        else
                            isExcelFile = false;

                        // Only text file sources set the file name and the encoding.
                        if (sourceType == DataSourceType.File && fileType == FileType.Text)
                        {
                            fileName = reader.GetAttribute("sourcename");
                        }

                        if (sourceType == DataSourceType.File && fileType == FileType.Text)
                        {
                            encoding = reader.GetAttribute("encoding");
                        }

                        // Only clipboard and text-file sources carry the text-format attributes
                        // that follow; every other source stops here.
                        if (sourceType != DataSourceType.Clipboard && (sourceType != DataSourceType.File || fileType != FileType.Text))
                            break;

                        // firstlineisheader and fixedwidth are required for clipboard and text
                        // sources.
                        useFirstLine = bool.Parse(reader.GetAttribute("firstlineisheader"));

                        string textMarkerString = reader.GetAttribute("textmarker");
                        // Only a double quote, a space or a single quote is recognised as a text
                        // marker. Any other value leaves the marker at its space default.
                        if (textMarkerString == "\"")
                            valueMarker = '\"';
                        else if (textMarkerString == " ")
                            valueMarker = ' ';
                        else if (textMarkerString == "'")
                            valueMarker = '\'';

                        isFixedWidth = bool.Parse(reader.GetAttribute("fixedwidth"));

                        if (isFixedWidth)
                        {
                            // A missing indices attribute leaves indices null, and Split then
                            // throws.
                            string indices = reader.GetAttribute("indices");
                            string[] indexStrings = indices.Split(';');
                            // Cleared first, so a second SOURCE element replaces the earlier
                            // boundaries instead of adding to them.
                            fixedWidthIndices.Clear();
                            for (int i = 0; i < indexStrings.Length; i++)
                            {
                                // Fixed-width boundaries are stored as a ';'-separated list, for
                                // example "0;10;25", which gives the keys 0, 10 and 25. A repeated
                                // index makes SortedList.Add throw, and an empty string fails
                                // int.Parse.
                                fixedWidthIndices.Add(int.Parse(indexStrings[i]), int.Parse(indexStrings[i]));
                            }
                        }

                        else
                        {
                            // A missing separator leaves sep null, which is not equal to the empty
                            // string and then throws at sep[0].
                            string sep = reader.GetAttribute("separator");

                            // An empty separator falls back to a space, and for longer strings
                            // only the first character is kept.
                            if (sep == "")
                                fieldSeparator = ' ';
                            else
                                fieldSeparator = sep[0];
                        }

                        break;

                    case "TARGET":
                        if (!reader.IsStartElement())
                            break;

                        // Only the target layer's name is recorded; its key is found after the
                        // loop among the open project's layers.
                        targetLayerName = reader.GetAttribute("name");

                        break;

                    case "COLUMN":
                        if (reader.IsStartElement())
                        {
                            // Older recorded files have no targetkey, so the column gets the
                            // sentinel key.
                            string tempTargetColumnKey = reader.GetAttribute("targetkey");
                            if (tempTargetColumnKey == null)
                                tempTargetColumnKey = "-2147483648";

                            // targetname fills both name arguments. Each column gets a fresh
                            // NumberFormatInfo, which starts with invariant separators until
                            // DECIMALSEP or GROUPSEP overrides them.
                            colMatching = new ImportColumnMatching(
                                reader.GetAttribute("targetname"),
                                tempTargetColumnKey,
                                reader.GetAttribute("targetname"),
                                (LayerColumnType)Enum.Parse(typeof(LayerColumnType), reader.GetAttribute("coltype"), true),
                                (ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), reader.GetAttribute("action"), true),
                                int.Parse(reader.GetAttribute("sourceindex")),
                                bool.Parse(reader.GetAttribute("initialize")),
                                new NumberFormatInfo());
                        }
                        else
                        {
                            // A column is committed only at its end tag, so DECIMALSEP and
                            // GROUPSEP nested inside it can first write to its number format. The
                            // types and formats lists stay index-aligned with columnMatchings.
                            columnMatchings.Add(colMatching);

                            //Add target column type and format to the lists
                            targetColumnTypes.Add(colMatching.TargetColumnType);
                            // Stores the same format object the separators were written into.
                            targetColumnFormats.Add((NumberFormatInfo)colMatching.Format);
                        }

                        break;

                    case "DECIMALSEP":
                        // This writes into the format object of the most recent COLUMN. Outside a
                        // column it writes to the initial placeholder.
                        if (reader.IsStartElement())
                        {
                            ((NumberFormatInfo)colMatching.Format).NumberDecimalSeparator = reader.ReadString();
                        }
                        break;

                    // Works like DECIMALSEP, for the group separator.
                    case "GROUPSEP":
                        if (reader.IsStartElement())
                        {
                            ((NumberFormatInfo)colMatching.Format).NumberGroupSeparator = reader.ReadString();
                        }
                        break;

                    case "REFRESH":
                        if (!reader.IsStartElement())
                            break;

                        // All five flags are required once REFRESH is present; the timestamp keys
                        // and names come back null when missing.
                        updateOnGeocode = bool.Parse(reader.GetAttribute("updateongeocode"));
                        updateExisting = bool.Parse(reader.GetAttribute("updateexistingdata"));
                        removeUnupdated = bool.Parse(reader.GetAttribute("removeunupdatedobjects"));
                        repositionMovedObjects = bool.Parse(reader.GetAttribute("repositionupdatedobjects"));
                        createTSCol = bool.Parse(reader.GetAttribute("createtimestampcolumns"));
                        createTSColKey = reader.GetAttribute("createtimestampcolumnkey");
                        updateTSColKey = reader.GetAttribute("updatetimestampcolumnkey");
                        createTSColName = reader.GetAttribute("createtimestampcolumnname");
                        updateTSColName = reader.GetAttribute("updatetimestampcolumnname");
                        break;

                    case "EXTENDEDCOMPARECOLUMN":
                        // The extended compare column always gets the sentinel key. Its real key
                        // is looked up by name in the target layer further down.
                        if (reader.IsStartElement())
                        {
                            colMatching = new ImportColumnMatching(
                                reader.GetAttribute("targetname"),
                                "-2147483648",
                                reader.GetAttribute("targetname"),
                                (LayerColumnType)Enum.Parse(typeof(LayerColumnType), reader.GetAttribute("coltype"), true),
                                (ColumnImportAction)Enum.Parse(typeof(ColumnImportAction), reader.GetAttribute("action"), true),
                                int.Parse(reader.GetAttribute("sourceindex")),
                                bool.Parse(reader.GetAttribute("initialize")),
                                new NumberFormatInfo());
                        }
                        else
                        {
                            // Kept at its end tag; a later EXTENDEDCOMPARECOLUMN replaces an
                            // earlier one.
                            extended = colMatching;
                        }
                        break;
                }
            }

            //Start filling up Import Settings
            Name = Path.GetFileNameWithoutExtension(path);

            //Add Target Layer
            TargetLayerName = targetLayerName;
            // The key stays empty when no layer of the open project has the recorded name, and
            // every target column built below then carries an empty layer key.
            TargetLayerKey = "";

            Layer targetLayer = null;
            Layer matchLayer = null;
            // Layers are matched by exact name in the open project. When several layers share a
            // name, the last one wins.
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (layer.Name.Equals(TargetLayerName))
                {
                    targetLayer = layer;
                    TargetLayerKey = layer.Key;
                }

                if (layer.Name.Equals(matchLayerName))
                    matchLayer = layer;
            }

            //Add Data Import Mode
            if (geocode)
            {
                // Geocoding into a point layer only updates positions. Any other target type, such
                // as Map, updates data by postcode and gets a second match.
                if (targetLayerType == LayerType.Point)
                    DataImportMode = DataImportMode.UpdateOnlyPosition;
                else
                    DataImportMode = DataImportMode.UpdateDataByPostCode;
            }
            else
                DataImportMode = DataImportMode.ExportData;

            //Add First Match
            FirstMatch = new MatchConfiguration();
            if (DataImportMode == DataImportMode.ExportData)
            {
                // A data import compares one column of the target layer itself with source column
                // targetCol; the recorded cutdigits becomes the number of trimmed characters.
                FirstMatch.MatchColumns = new MatchColumnConfiguration[1];
                FirstMatch.MatchColumns[0] = new MatchColumnConfiguration();
                FirstMatch.MatchColumns[0].CompareAsText = compareAsText;
                FirstMatch.MatchColumns[0].Layer = targetLayer;
                FirstMatch.MatchColumns[0].LayerColumnKey = "-2147483648";
                FirstMatch.MatchColumns[0].MatchType = (MatchType)matchType;
                FirstMatch.MatchColumns[0].TrimmedCharacters = cutDigits;
                FirstMatch.MatchColumns[0].UseAdditionalMatchings = useMatchLayer;

                // The layer resource is loaded only to search its columns and is closed again
                // afterwards. If no column name matches, the key stays the sentinel.
                if (targetLayer != null)
                {
                    targetLayer.Project.LoadResource(targetLayer);
                    foreach (Column column in targetLayer.Columns)
                    {
                        if (column.Name.Equals(targetName))
                        {
                            FirstMatch.MatchColumns[0].LayerColumnKey = column.Key;
                            break;
                        }
                    }
                    targetLayer.Project.CloseResource(targetLayer);
                }

                FirstMatch.SourcePostcodeColumnIndex = targetCol;
            }

            // Runs only for geocoding modes, so it replaces nothing set by the ExportData branch
            // above.
            if (DataImportMode == DataImportMode.UpdateOnlyPosition || DataImportMode == DataImportMode.UpdateDataByPostCode)
            {
                // Only geocoding modes reach this switch, and each case fills the first match from
                // the start columns read for its geocode type.
                switch (geocodeType)
                {
                    case GeocodeType.Address:
                        FirstMatch.MatchMode = ImportPositionMode.Geocode;
                        // An empty array rather than null when the geocoder wasn't resolved.
                        FirstMatch.Geocoders = geocoder == null ? new IAddressLocator[0] : new IAddressLocator[] { geocoder };
                        FirstMatch.MinimumCityQuality = minCityQual;
                        FirstMatch.MinimumStreetQuality = minStreetQual;
                        FirstMatch.SourceCityColumnIndex = cityColIdx;
                        FirstMatch.SourcePostcodeColumnIndex = zipColIdx;
                        FirstMatch.SourceStreetColumnIndex = streetColIdx;
                        break;
                    case GeocodeType.Coordinates:
                        FirstMatch.MatchMode = ImportPositionMode.Coordinates;
                        // Y columns become latitude and X columns longitude.
                        FirstMatch.SourceLatitudeColumnIndex = startYCol;
                        FirstMatch.SourceLongitudeColumnIndex = startXCol;
                        break;
                    case GeocodeType.Match:
                        FirstMatch.MatchMode = ImportPositionMode.Match;
                        // A Match geocode with a map target matches by postcode rather than plain
                        // match.
                        if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                            FirstMatch.MatchMode = ImportPositionMode.PostCode;

                        FirstMatch.MatchColumns = new MatchColumnConfiguration[1];
                        FirstMatch.MatchColumns[0] = new MatchColumnConfiguration();
                        FirstMatch.MatchColumns[0].CompareAsText = compareAsText;
                        // The match layer is null when the recorded name isn't in the open
                        // project, and the column key then stays the sentinel.
                        FirstMatch.MatchColumns[0].Layer = matchLayer;
                        FirstMatch.MatchColumns[0].LayerColumnKey = "-2147483648";
                        FirstMatch.MatchColumns[0].MatchType = (MatchType)matchType;
                        FirstMatch.MatchColumns[0].TrimmedCharacters = cutDigits;
                        FirstMatch.MatchColumns[0].UseAdditionalMatchings = useMatchLayer;

                        if (matchLayer != null)
                        {
                            // Loaded just for the column search and closed again, like the target
                            // layer above.
                            matchLayer.Project.LoadResource(matchLayer);
                            foreach (Column column in matchLayer.Columns)
                            {
                                if (column.Name.Equals(matchColumnName))
                                {
                                    FirstMatch.MatchColumns[0].LayerColumnKey = column.Key;
                                    break;
                                }
                            }
                            matchLayer.Project.CloseResource(matchLayer);
                        }

                        // For Map targets this is the start column; Point targets record only this
                        // one.
                        FirstMatch.SourcePostcodeColumnIndex = startCol;
                        break;
                }
            }

            //Add Second Match
            if (DataImportMode == DataImportMode.UpdateDataByPostCode)
            {
                // The second match mirrors the first from the recorded end columns: a Map address
                // recording with city start 2 and end 5 gets SourceCityColumnIndex 2 in FirstMatch
                // and 5 here.
                MatchConfiguration second = new MatchConfiguration();
                switch (geocodeType)
                {
                    case GeocodeType.Address:
                        second.MatchMode = ImportPositionMode.Geocode;
                        second.Geocoders = geocoder == null ? new IAddressLocator[0] : new IAddressLocator[] { geocoder };
                        second.MinimumCityQuality = minCityQual;
                        second.MinimumStreetQuality = minStreetQual;
                        second.SourceCityColumnIndex = endcityColIdx;
                        second.SourcePostcodeColumnIndex = endzipColIdx;
                        second.SourceStreetColumnIndex = endstreetColIdx;
                        break;
                    case GeocodeType.Coordinates:
                        second.MatchMode = ImportPositionMode.Coordinates;
                        second.SourceLatitudeColumnIndex = endYCol;
                        second.SourceLongitudeColumnIndex = endXCol;
                        break;
                    case GeocodeType.Match:
                        // Map Match recordings therefore use PostCode mode in both matches.
                        second.MatchMode = ImportPositionMode.PostCode;

                        second.MatchColumns = new MatchColumnConfiguration[1];
                        second.MatchColumns[0] = new MatchColumnConfiguration();
                        second.MatchColumns[0].CompareAsText = compareAsText;
                        second.MatchColumns[0].Layer = matchLayer;
                        second.MatchColumns[0].LayerColumnKey = "-2147483648";
                        second.MatchColumns[0].MatchType = (MatchType)matchType;
                        second.MatchColumns[0].TrimmedCharacters = cutDigits;
                        second.MatchColumns[0].UseAdditionalMatchings = useMatchLayer;

                        if (matchLayer != null)
                        {
                            matchLayer.Project.LoadResource(matchLayer);
                            foreach (Column column in matchLayer.Columns)
                            {
                                if (column.Name.Equals(matchColumnName))
                                {
                                    second.MatchColumns[0].LayerColumnKey = column.Key;
                                    break;
                                }
                            }

                            matchLayer.Project.CloseResource(matchLayer);
                        }
                        second.SourcePostcodeColumnIndex = endCol;
                        break;

                }

                // Set whatever the geocode type, so every UpdateDataByPostCode conversion has a
                // second match.
                SecondMatch = second;
            }

            //Add Import Source
            switch (sourceType)
            {
                // An Undefined source matches no case and leaves SourceType and SourceSettings as
                // they were set at construction.
                case DataSourceType.Clipboard:
                    {
                        //Set Type
                        SourceType = typeof(ClipboardDataSource).ToString();

                        // The clipboard settings are always written with code page 1252, because
                        // no encoding is recorded for clipboard sources.
                        SourceSettings = ClipboardDataSource.GetSettings(System.Text.Encoding.GetEncoding(1252), isFixedWidth, valueMarker, fieldSeparator, useFirstLine, fixedWidthIndices, new string[0], targetColumnTypes.ToArray(), targetColumnFormats.ToArray());
                        break;
                    }
                case DataSourceType.File:
                    {
                        // Any file type other than OleDb goes to the text branch.
                        if (fileType == FileType.OleDb)
                        {
                            SourceType = typeof(OleDBDataSource).ToString();
                            string version = OleDBDataSource.GetDbaseVersion(connectionString);
                            SourceSettings = OleDBDataSource.GetSettings(fileName, tableName, version, connectionString);

                        }
                        else
                        {
                            SourceType = typeof(TextDataSource).ToString();
                            // An empty or missing encoding name makes Encoding.GetEncoding throw,
                            // so recorded text sources must name an encoding.
                            SourceSettings = TextDataSource.GetSettings(fileName, System.Text.Encoding.GetEncoding(encoding), isFixedWidth, valueMarker, fieldSeparator, useFirstLine, fixedWidthIndices, new string[0], targetColumnTypes.ToArray(), targetColumnFormats.ToArray());
                        }
                        break;
                    }
                // ODBC settings use only the table name and the connection string.
                case DataSourceType.ODBC:
                    {
                        //Set Type
                        SourceType = typeof(ODBCDataSource).ToString();

                        //Settings
                        SourceSettings = ODBCDataSource.GetSettings(tableName, connectionString);
                        break;
                    }
            }

            //Add TargetColumns
            TargetColumns = new List<TargetColumnConfiguration>();

            //Add TargetColumnMatchings & set geocodeMatch
            bool hasGeocodeColumn = false;

            // The extended compare column's key is resolved in the target layer. A recorded column
            // with that key or with its name is flagged as the geocode match column.
            string extendedKey = FindColumnKey(targetLayer, extended.TargetColumnKey, extended.TargetColumnName);
            foreach (ImportColumnMatching colm in columnMatchings)
            {
                // Each recorded column keeps its action, clear flag, index and names, and all of
                // them get the target layer's key.
                TargetColumnConfiguration config = new TargetColumnConfiguration();
                config.Action = colm.Action;
                config.ClearBeforeImport = colm.Initialize;
                config.SourceColumnIndex = colm.SourceColumnIndex;
                config.TargetColumnKey = colm.TargetColumnKey;
                config.TargetColumnName = colm.TargetColumnName;
                config.TargetLayerKey = TargetLayerKey;

                // With a real resolved key, a recorded column named Zip is flagged when the
                // extended column is also named Zip, even if its own key is the sentinel. Several
                // recorded columns can be flagged; none are when the resolved key is the sentinel.
                if (extendedKey != "-2147483648" && (extendedKey == colm.TargetColumnKey || extended.TargetColumnName == colm.TargetColumnName))
                {
                    config.UpdateGeocodeMatch = true;
                    hasGeocodeColumn = true;
                }

                TargetColumns.Add(config);
            }

            // If the extended column matched no recorded column and has a real key, it is appended
            // as its own geocode-match column.
            if (!hasGeocodeColumn && extendedKey != "-2147483648")
            {
                TargetColumnConfiguration config = new TargetColumnConfiguration();
                config.Action = extended.Action;
                config.ClearBeforeImport = extended.Initialize;
                config.SourceColumnIndex = extended.SourceColumnIndex;
                config.TargetColumnKey = extendedKey;
                config.TargetColumnName = extended.TargetColumnName;
                config.TargetLayerKey = TargetLayerKey;
                config.UpdateGeocodeMatch = true;
                TargetColumns.Add(config);
            }

            // A data import gets at most the count column; the quality, geocoded-address and match
            // columns are added only for geocoding.
            if (DataImportMode == DataImportMode.ExportData)
            {
                // The count column is a special column, index -1, named by the handler rather than
                // found in the layer.
                if (countData)
                {
                    // Unlike the geocoding columns, this one keeps its SetValues action and clear
                    // flag, since only geocoding conversions are reset at the end.
                    TargetColumnConfiguration countDataConfig = new TargetColumnConfiguration();
                    countDataConfig.Action = ColumnImportAction.SetValues;
                    countDataConfig.ClearBeforeImport = true;
                    countDataConfig.SourceColumnIndex = -1;
                    countDataConfig.TargetColumnKey = "-2147483648";
                    countDataConfig.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-1, false);
                    countDataConfig.TargetLayerKey = TargetLayerKey;
                    countDataConfig.UpdateGeocodeMatch = false;
                    TargetColumns.Add(countDataConfig);
                }
            }

            else
            {
                // Adds the special quality columns: -16 to -18 for both geocoding modes, plus -32
                // to -34 for the second match of UpdateDataByPostCode. The bool passed to
                // GetSpecialColumnName is true only in that mode.
                if (saveQualityInLayer)
                {
                    TargetColumnConfiguration qualityCol = new TargetColumnConfiguration();
                    qualityCol.Action = ColumnImportAction.NoOperation;
                    qualityCol.ClearBeforeImport = true;
                    qualityCol.SourceColumnIndex = -16;
                    qualityCol.TargetColumnKey = "-2147483648";
                    // This part runs only for the two geocoding modes, so one of the two name
                    // calls always applies.
                    if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-16, false);
                    else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-16, true);
                    qualityCol.TargetLayerKey = TargetLayerKey;
                    qualityCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(qualityCol);

                    qualityCol = new TargetColumnConfiguration();
                    qualityCol.Action = ColumnImportAction.NoOperation;
                    qualityCol.ClearBeforeImport = true;
                    qualityCol.SourceColumnIndex = -17;
                    qualityCol.TargetColumnKey = "-2147483648";
                    if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-17, false);
                    else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-17, true);
                    qualityCol.TargetLayerKey = TargetLayerKey;
                    qualityCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(qualityCol);

                    qualityCol = new TargetColumnConfiguration();
                    qualityCol.Action = ColumnImportAction.NoOperation;
                    qualityCol.ClearBeforeImport = true;
                    qualityCol.SourceColumnIndex = -18;
                    qualityCol.TargetColumnKey = "-2147483648";
                    if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-18, false);
                    else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-18, true);
                    qualityCol.TargetLayerKey = TargetLayerKey;
                    qualityCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(qualityCol);

                    if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                    {
                        // Only UpdateDataByPostCode has a second match, so only that mode gets
                        // these three columns.
                        qualityCol = new TargetColumnConfiguration();
                        qualityCol.Action = ColumnImportAction.NoOperation;
                        qualityCol.ClearBeforeImport = true;
                        qualityCol.SourceColumnIndex = -32;
                        qualityCol.TargetColumnKey = "-2147483648";
                        qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-32, true);
                        qualityCol.TargetLayerKey = TargetLayerKey;
                        qualityCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(qualityCol);

                        qualityCol = new TargetColumnConfiguration();
                        qualityCol.Action = ColumnImportAction.NoOperation;
                        qualityCol.ClearBeforeImport = true;
                        qualityCol.SourceColumnIndex = -33;
                        qualityCol.TargetColumnKey = "-2147483648";
                        if (qualityCol.TargetColumnKey == "-2147483648")
                            qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-33, true);
                        qualityCol.TargetLayerKey = TargetLayerKey;
                        qualityCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(qualityCol);

                        qualityCol = new TargetColumnConfiguration();
                        qualityCol.Action = ColumnImportAction.NoOperation;
                        qualityCol.ClearBeforeImport = true;
                        qualityCol.SourceColumnIndex = -34;
                        qualityCol.TargetColumnKey = "-2147483648";
                        if (qualityCol.TargetColumnKey == "-2147483648")
                            qualityCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-34, true);
                        qualityCol.TargetLayerKey = TargetLayerKey;
                        qualityCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(qualityCol);
                    }
                }

                // Adds the geocoded-address columns: -19 to -23 always, plus -35 to -39 for
                // UpdateDataByPostCode.
                if (saveGcAddressInLayer)
                {
                    // Built like the quality columns, one configuration per special index.
                    TargetColumnConfiguration GcAddressCol = new TargetColumnConfiguration();
                    GcAddressCol.Action = ColumnImportAction.NoOperation;
                    GcAddressCol.ClearBeforeImport = true;
                    GcAddressCol.SourceColumnIndex = -19;
                    GcAddressCol.TargetColumnKey = "-2147483648";
                    if (GcAddressCol.TargetColumnKey == "-2147483648")
                    {
                        if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-19, false);
                        else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-19, true);
                    }
                    GcAddressCol.TargetLayerKey = TargetLayerKey;
                    GcAddressCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(GcAddressCol);

                    GcAddressCol = new TargetColumnConfiguration();
                    GcAddressCol.Action = ColumnImportAction.NoOperation;
                    GcAddressCol.ClearBeforeImport = true;
                    GcAddressCol.SourceColumnIndex = -20;
                    GcAddressCol.TargetColumnKey = "-2147483648";
                    if (GcAddressCol.TargetColumnKey == "-2147483648")
                    {
                        if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-20, false);
                        else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-20, true);
                    }
                    GcAddressCol.TargetLayerKey = TargetLayerKey;
                    GcAddressCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(GcAddressCol);

                    GcAddressCol = new TargetColumnConfiguration();
                    GcAddressCol.Action = ColumnImportAction.NoOperation;
                    GcAddressCol.ClearBeforeImport = true;
                    GcAddressCol.SourceColumnIndex = -21;
                    GcAddressCol.TargetColumnKey = "-2147483648";
                    if (GcAddressCol.TargetColumnKey == "-2147483648")
                    {
                        if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-21, false);
                        else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-21, true);
                    }
                    GcAddressCol.TargetLayerKey = TargetLayerKey;
                    GcAddressCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(GcAddressCol);

                    GcAddressCol = new TargetColumnConfiguration();
                    GcAddressCol.Action = ColumnImportAction.NoOperation;
                    GcAddressCol.ClearBeforeImport = true;
                    GcAddressCol.SourceColumnIndex = -22;
                    GcAddressCol.TargetColumnKey = "-2147483648";
                    if (GcAddressCol.TargetColumnKey == "-2147483648")
                    {
                        if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-22, false);
                        else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-22, true);
                    }
                    GcAddressCol.TargetLayerKey = TargetLayerKey;
                    GcAddressCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(GcAddressCol);

                    GcAddressCol = new TargetColumnConfiguration();
                    GcAddressCol.Action = ColumnImportAction.NoOperation;
                    GcAddressCol.ClearBeforeImport = true;
                    GcAddressCol.SourceColumnIndex = -23;
                    GcAddressCol.TargetColumnKey = "-2147483648";
                    if (GcAddressCol.TargetColumnKey == "-2147483648")
                    {
                        if (DataImportMode == DataImportMode.UpdateOnlyPosition)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-23, false);
                        else if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-23, true);
                    }
                    GcAddressCol.TargetLayerKey = TargetLayerKey;
                    GcAddressCol.UpdateGeocodeMatch = false;
                    TargetColumns.Add(GcAddressCol);

                    if (DataImportMode == DataImportMode.UpdateDataByPostCode)
                    {
                        // Counterparts for the second match, added only in UpdateDataByPostCode.
                        GcAddressCol = new TargetColumnConfiguration();
                        GcAddressCol.Action = ColumnImportAction.NoOperation;
                        GcAddressCol.ClearBeforeImport = true;
                        GcAddressCol.SourceColumnIndex = -35;
                        GcAddressCol.TargetColumnKey = "-2147483648";
                        if (GcAddressCol.TargetColumnKey == "-2147483648")
                        {
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-35, true);
                        }
                        GcAddressCol.TargetLayerKey = TargetLayerKey;
                        GcAddressCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(GcAddressCol);

                        GcAddressCol = new TargetColumnConfiguration();
                        GcAddressCol.Action = ColumnImportAction.NoOperation;
                        GcAddressCol.ClearBeforeImport = true;
                        GcAddressCol.SourceColumnIndex = -36;
                        GcAddressCol.TargetColumnKey = "-2147483648";
                        if (GcAddressCol.TargetColumnKey == "-2147483648")
                        {
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-36, true);
                        }
                        GcAddressCol.TargetLayerKey = TargetLayerKey;
                        GcAddressCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(GcAddressCol);

                        GcAddressCol = new TargetColumnConfiguration();
                        GcAddressCol.Action = ColumnImportAction.NoOperation;
                        GcAddressCol.ClearBeforeImport = true;
                        GcAddressCol.SourceColumnIndex = -37;
                        GcAddressCol.TargetColumnKey = "-2147483648";
                        if (GcAddressCol.TargetColumnKey == "-2147483648")
                        {
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-37, true);
                        }
                        GcAddressCol.TargetLayerKey = TargetLayerKey;
                        GcAddressCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(GcAddressCol);

                        GcAddressCol = new TargetColumnConfiguration();
                        GcAddressCol.Action = ColumnImportAction.NoOperation;
                        GcAddressCol.ClearBeforeImport = true;
                        GcAddressCol.SourceColumnIndex = -38;
                        GcAddressCol.TargetColumnKey = "-2147483648";
                        if (GcAddressCol.TargetColumnKey == "-2147483648")
                        {
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-38, true);
                        }
                        GcAddressCol.TargetLayerKey = TargetLayerKey;
                        GcAddressCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(GcAddressCol);

                        GcAddressCol = new TargetColumnConfiguration();
                        GcAddressCol.Action = ColumnImportAction.NoOperation;
                        GcAddressCol.ClearBeforeImport = true;
                        GcAddressCol.SourceColumnIndex = -39;
                        GcAddressCol.TargetColumnKey = "-2147483648";
                        if (GcAddressCol.TargetColumnKey == "-2147483648")
                        {
                            GcAddressCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-39, true);
                        }
                        GcAddressCol.TargetLayerKey = TargetLayerKey;
                        GcAddressCol.UpdateGeocodeMatch = false;
                        TargetColumns.Add(GcAddressCol);
                    }
                }

                // The special columns -2 and -3 are added for every geocoding conversion, whatever
                // the save flags are.
                TargetColumnConfiguration gcMatchCol = new TargetColumnConfiguration();
                gcMatchCol.Action = ColumnImportAction.NoOperation;
                // Created uncleared, unlike the quality and geocoded-address columns.
                gcMatchCol.ClearBeforeImport = false;
                gcMatchCol.SourceColumnIndex = -2;
                gcMatchCol.TargetColumnKey = "-2147483648";
                if (gcMatchCol.TargetColumnKey == "-2147483648")
                {
                    gcMatchCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-2, false);
                }
                gcMatchCol.TargetLayerKey = TargetLayerKey;
                gcMatchCol.UpdateGeocodeMatch = false;
                TargetColumns.Add(gcMatchCol);

                gcMatchCol = new TargetColumnConfiguration();
                gcMatchCol.Action = ColumnImportAction.NoOperation;
                gcMatchCol.ClearBeforeImport = false;
                gcMatchCol.SourceColumnIndex = -3;
                gcMatchCol.TargetColumnKey = "-2147483648";
                if (gcMatchCol.TargetColumnKey == "-2147483648")
                {
                    gcMatchCol.TargetColumnName = DynamicImportHandler.GetSpecialColumnName(-3, false);
                }
                gcMatchCol.TargetLayerKey = TargetLayerKey;
                gcMatchCol.UpdateGeocodeMatch = false;
                TargetColumns.Add(gcMatchCol);
            }

            //Add AdvancedGeocodeSettings
            AdvancedGeocodeSettings = AdvancedGeocodeSettings.CreateDefault();
            // The recorded format stored the inverse flag UpdateOnGeocode, so CreateOnMatch is its
            // negation: updateongeocode="True" loads as CreateOnMatch = false.
            AdvancedGeocodeSettings.CreateOnMatch = !updateOnGeocode; //in the old target columns, there is the opposite to createOnMatch -> UpdateOnGeocode
            // Without REFRESH the defaults give CreateOnMatch true, DeleteUnmatchedObjects false
            // and both UpdateData and UpdatePosition true. CreateNewObjects and BackupLayer are
            // true for every conversion.
            AdvancedGeocodeSettings.CreateNewObjects = true;
            AdvancedGeocodeSettings.DeleteUnmatchedObjects = removeUnupdated;
            AdvancedGeocodeSettings.UpdateData = updateExisting;
            AdvancedGeocodeSettings.UpdatePosition = repositionMovedObjects;
            AdvancedGeocodeSettings.BackupLayer = true;

            // Converted geocoding imports end with every target column set to NoOperation and not
            // cleared, overriding the actions built above, including the Initialize flag copied
            // from each recorded column. ExportData conversions keep their recorded actions.
            if (DataImportMode != DataImportMode.ExportData)
            {
                for (int i = 0; i < TargetColumns.Count; i++)
                {
                    TargetColumnConfiguration config = TargetColumns[i];
                    config.ClearBeforeImport = false;
                    config.Action = ColumnImportAction.NoOperation;
                    TargetColumns[i] = config;
                }
            }
        }

        /// <summary>
        /// Returns the key of the column, matched first by key and then by name, or the sentinel
        /// "-2147483648" when the layer is null or nothing matches. The resource is closed
        /// afterwards only if this method opened it.
        /// </summary>
        private string FindColumnKey(Layer layer, string columnKey, string columnName)
        {
            bool close = false;
            // A null layer yields the sentinel without opening anything.
            if (layer == null)
                return "-2147483648";

            // A layer that isn't open locally is loaded for the search and closed by the finally
            // block, whether the method returns or throws. A layer that is already open stays
            // open.
            if (!layer.IsLocalOpen)
            {
                close = true;
                layer.Project.LoadResource(layer);
            }

            try
            {
                foreach (Column column in layer.Columns)
                {
                    // A null key or name matches nothing, because string.Equals(null) is false.
                    if (column.Key.Equals(columnKey))
                        return column.Key;
                }

                // Second pass by name, so a column whose key changed but whose name stayed the
                // same is still found.
                foreach (Column column in layer.Columns)
                {
                    if (column.Name.Equals(columnName))
                        return column.Key;
                }

                return "-2147483648";
            }
            finally
            {
                if (close)
                    layer.Project.CloseResource(layer);
            }

        }

        /// <summary>
        /// A non-empty project path means the layer was saved from a background project. The
        /// project is matched by file name without extension, compared in upper case. Within it,
        /// key plus name is preferred over name alone. An empty path searches the open project
        /// first and then every background project by name. A null path takes the first branch and
        /// fails in Path. The method returns null when nothing matches.
        /// </summary>
        private Layer FindLayer(string layerKey, string layerName, string layerProjectPath)
        {
            if (layerProjectPath != "")
            {
                // Both names are reduced to the upper-case file name without folder or extension,
                // so a stored Region.dat and a project file region.DAT match.
                string name = Path.GetFileNameWithoutExtension(layerProjectPath).ToUpper(CultureInfo.InvariantCulture);
                foreach (BackgroundProject project in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                {
                    string name2 = Path.GetFileNameWithoutExtension(project.FileName).ToUpper(CultureInfo.InvariantCulture);
                    // Projects sharing that name are tried in order, and the first one with a
                    // matching layer wins.
                    if (name.Equals(name2))
                    {
                        Layer[] layers = project.GetDefaultLayers();
                        foreach (Layer layer in layers)
                        {
                            if (layer.Key.Equals(layerKey) && layer.Name.Equals(layerName))
                                return layer;
                        }

                        foreach (Layer layer in layers)
                        {
                            if (layer.Name.Equals(layerName))
                                return layer;
                        }
                    }
                }
            }
            else
            {
                // A key alone never selects a layer: the first pass needs both key and name, and
                // the later passes use the name only.
                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                {
                    if (layer.Key.Equals(layerKey) && layer.Name.Equals(layerName))
                        return layer;
                }

                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                {
                    if (layer.Name.Equals(layerName))
                        return layer;
                }

                // Background projects are searched by name only, in their listed order.
                foreach (BackgroundProject project in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                {
                    Layer[] layers = project.GetDefaultLayers();
                    foreach (Layer layer in layers)
                    {
                        if (layer.Name.Equals(layerName))
                            return layer;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first installed geocoder whose country code matches, ignoring case, or null
        /// when no geocoder component is present. A null code throws on ToUpper.
        /// </summary>
        private IAddressLocator FindGeocoder(string code)
        {
            if (GuiComponentAccessor.Instance.RegioApplication.IsGeocoderPresent)
            {
                var api = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi;
                // The installed geocoders are fetched from the geocoder API on each call.
                IAddressLocator[] locators = api.GetAvailableGeocoders();
                for (int i = 0; i < locators.Length; i++)
                {
                    // A stored code of de matches a geocoder whose CountryCode is DE.
                    if (locators[i].CountryCode.ToUpper(CultureInfo.InvariantCulture) == code.ToUpper(CultureInfo.InvariantCulture))
                    {
                        return locators[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Used for 1.0 and 1.1 recordings, which store the geocoder's name. The comparison is
        /// exact and case-sensitive, and the first match wins. The result is null when no geocoder
        /// component is present or none has that name.
        /// </summary>
        private IAddressLocator FindGeocoderByName(string name)
        {
            if (GuiComponentAccessor.Instance.RegioApplication.IsGeocoderPresent)
            {
                foreach (IAddressLocator locator in GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableGeocoders())
                {
                    if (locator.Name == name)
                        return locator;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the current format that Initialize reads back. Each element name and attribute
        /// name here must stay in step with the reader above.
        /// </summary>
        internal void SaveTo(XmlWriter xmlWriter)
        {
            // Writes at the writer's current position without starting or ending a document, so
            // the caller owns the writer and may place the settings inside a larger document; the
            // reader constructor accepts a reader positioned before them.
            xmlWriter.WriteStartElement("ImportSettings");
            xmlWriter.WriteAttributeString("version", "1.0");
            xmlWriter.WriteAttributeString("name", Name);

            xmlWriter.WriteStartElement("DataImportMode");
            // Enum names come from ToString, matching the case-sensitive Enum.Parse used when
            // reading.
            xmlWriter.WriteAttributeString("mode", DataImportMode.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("TargetLayer");
            xmlWriter.WriteAttributeString("name", TargetLayerName);
            xmlWriter.WriteAttributeString("key", TargetLayerKey);
            xmlWriter.WriteEndElement();

            // FirstMatch is always written, with its values as attributes and its Geocoders and
            // MatchColumns as children.
            xmlWriter.WriteStartElement("FirstMatch");
            WriteMatch(xmlWriter, FirstMatch);
            xmlWriter.WriteEndElement();

            if (SecondMatch != null)
            {
                xmlWriter.WriteStartElement("SecondMatch");
                WriteMatch(xmlWriter, SecondMatch.Value);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteStartElement("Source");
            xmlWriter.WriteAttributeString("type", SourceType.ToString());
            // Source settings are stored as CDATA, so the reader takes them from the single node
            // after the Source start tag.
            xmlWriter.WriteCData(SourceSettings);
            xmlWriter.WriteEndElement();

            // Each TargetColumn is written as an empty element, with all its data in attributes.
            xmlWriter.WriteStartElement("TargetColumns");
            foreach (TargetColumnConfiguration config in TargetColumns)
            {
                xmlWriter.WriteStartElement("TargetColumn");
                xmlWriter.WriteAttributeString("action", config.Action.ToString());
                xmlWriter.WriteAttributeString("clear", config.ClearBeforeImport.ToString());
                // Indices use the invariant culture, as the reader does, and special columns keep
                // their negative indices such as -16.
                xmlWriter.WriteAttributeString("sourcecolumnindex", config.SourceColumnIndex.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("targetcolumnkey", config.TargetColumnKey);
                xmlWriter.WriteAttributeString("targetcolumnname", config.TargetColumnName);
                xmlWriter.WriteAttributeString("targetlayerkey", config.TargetLayerKey);
                // Booleans are written as True or False, which bool.Parse reads back.
                xmlWriter.WriteAttributeString("updategeocodematch", config.UpdateGeocodeMatch.ToString());
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("AdvancedGeocodeSettings");
            xmlWriter.WriteAttributeString("createnewobjects", AdvancedGeocodeSettings.CreateNewObjects.ToString());
            xmlWriter.WriteAttributeString("createonmatch", AdvancedGeocodeSettings.CreateOnMatch.ToString());
            xmlWriter.WriteAttributeString("deleteunmatchedobjects", AdvancedGeocodeSettings.DeleteUnmatchedObjects.ToString());
            xmlWriter.WriteAttributeString("updatedata", AdvancedGeocodeSettings.UpdateData.ToString());
            xmlWriter.WriteAttributeString("updateposition", AdvancedGeocodeSettings.UpdatePosition.ToString());
            // backuplayer is always written, so files from SaveTo restore BackupLayer instead of
            // keeping the default.
            xmlWriter.WriteAttributeString("backuplayer", AdvancedGeocodeSettings.BackupLayer.ToString());
            xmlWriter.WriteEndElement();

            // Closes ImportSettings; this end tag is what stops Initialize's reading loop.
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Each attribute is required; a missing one passes null to Int32.Parse or Enum.Parse and
        /// throws. Geocoders and MatchColumns are filled in later by the caller's loop.
        /// </summary>
        private MatchConfiguration GetMatchConfiguration(XmlReader reader)
        {
            // Geocoders and MatchColumns keep whatever a new MatchConfiguration holds until the
            // caller's loop replaces them.
            return new MatchConfiguration()
            {
                MatchMode = (ImportPositionMode)Enum.Parse(typeof(ImportPositionMode), reader.GetAttribute("mode")),
                MinimumCityQuality = Int32.Parse(reader.GetAttribute("mincityqual"), CultureInfo.InvariantCulture),
                MinimumStreetQuality = Int32.Parse(reader.GetAttribute("minstreetqual"), CultureInfo.InvariantCulture),
                SourceCityColumnIndex = Int32.Parse(reader.GetAttribute("sourcecitycolindex"), CultureInfo.InvariantCulture),
                SourceLatitudeColumnIndex = Int32.Parse(reader.GetAttribute("sourcelatitudecolumnindex"), CultureInfo.InvariantCulture),
                SourceLongitudeColumnIndex = Int32.Parse(reader.GetAttribute("sourcelongitudecolumnindex"), CultureInfo.InvariantCulture),
                SourcePostcodeColumnIndex = Int32.Parse(reader.GetAttribute("sourcepostcodecolumnindex"), CultureInfo.InvariantCulture),
                SourceStreetColumnIndex = Int32.Parse(reader.GetAttribute("sourcestreetcolumnindex"), CultureInfo.InvariantCulture),
                SourceIPColumnIndex = Int32.Parse(reader.GetAttribute("sourceipcolumnindex"), CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Writes the match attributes onto the element the caller has just started, so it must run
        /// before any child content. The attribute names mirror GetMatchConfiguration.
        /// </summary>
        private void WriteMatch(XmlWriter xmlWriter, MatchConfiguration match)
        {
            xmlWriter.WriteAttributeString("mode", match.MatchMode.ToString());
            xmlWriter.WriteAttributeString("mincityqual", match.MinimumCityQuality.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("minstreetqual", match.MinimumStreetQuality.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("sourcecitycolindex", match.SourceCityColumnIndex.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("sourcelatitudecolumnindex", match.SourceLatitudeColumnIndex.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("sourcelongitudecolumnindex", match.SourceLongitudeColumnIndex.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("sourcepostcodecolumnindex", match.SourcePostcodeColumnIndex.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("sourcestreetcolumnindex", match.SourceStreetColumnIndex.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("sourceipcolumnindex", match.SourceIPColumnIndex.ToString(CultureInfo.InvariantCulture));
                        
            // Geocoders is always written, even when empty, while MatchColumns is written only
            // when non-null.
            xmlWriter.WriteStartElement("Geocoders");
            // With null or no geocoders the element has no children and is written self-closing,
            // so reading it back leaves the config's Geocoders as first created.
            if (match.Geocoders != null)
            {
                foreach (IAddressLocator locator in match.Geocoders)
                {
                    xmlWriter.WriteStartElement("Geocoder");
                    xmlWriter.WriteAttributeString("name", locator.Name);
                    xmlWriter.WriteAttributeString("code", locator.CountryCode);
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            if (match.MatchColumns != null)
            {
                xmlWriter.WriteStartElement("MatchColumns");
                // Each match column records its layer by key, name and project path, so FindLayer
                // can locate it again.
                foreach (MatchColumnConfiguration columnmatch in match.MatchColumns)
                {
                    xmlWriter.WriteStartElement("MatchColumn");
                    xmlWriter.WriteAttributeString("compareastext", columnmatch.CompareAsText.ToString());
                    xmlWriter.WriteAttributeString("layercolumnkey", columnmatch.LayerColumnKey);
                    xmlWriter.WriteAttributeString("layercolumnname", columnmatch.LayerColumnName);
                    // A null layer is written with empty key, name and path, so reading it back
                    // searches the open project for an empty name.
                    xmlWriter.WriteAttributeString("layerkey", columnmatch.Layer == null ? "" : columnmatch.Layer.Key);
                    xmlWriter.WriteAttributeString("layername", columnmatch.Layer == null ? "" : columnmatch.Layer.Name);
                    // An empty path marks a layer of the open project, and FindLayer searches that
                    // project first when reading.
                    xmlWriter.WriteAttributeString("layerprojectpath", columnmatch.Layer == null || columnmatch.Layer.Project == GuiComponentAccessor.Instance.RegioApplication.Project ? "" : columnmatch.Layer.Project.FileName);

                    // MatchType is written by name and the counts with the invariant culture, as
                    // the MatchColumn case in Initialize parses them.
                    xmlWriter.WriteAttributeString("matchtype", columnmatch.MatchType.ToString());
                    xmlWriter.WriteAttributeString("sourcecolumnindex", columnmatch.SourceColumnIndex.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteAttributeString("trimmedcharacters", columnmatch.TrimmedCharacters.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteAttributeString("useadditionalmatchings", columnmatch.UseAdditionalMatchings.ToString());
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        public override string ToString()
        {
            // Name can be null when read from a file without a name attribute, so this may return
            // null.
            return Name;
        }
    }

    #endregion
}
