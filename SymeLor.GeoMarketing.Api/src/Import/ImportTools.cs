/*
 * Inspects a data file's header schema and a few preview rows to decide how an import places its
 * records, then writes that decision into a DataImporter as its ImportMode, its first match
 * configuration and, for postcode lists, its target layer. SetSpecialColumns runs the detection in
 * a fixed order: an IP address column, then a latitude and longitude pair found by header name,
 * then postcode columns checked against each geocoder's country postcode format, and last city and
 * street columns tested through geocoder lookups near the postcode column. Postcode layers come
 * from background projects, chosen by LayerDomain and LayerSubtype metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Api.Import;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api.Import
{
    public class ImportTools
    {

        
        /// <summary>
        /// Prüft die aktuellen Background Projects, ermittelt die jeweiligen Default Layer und gibt diese zurück.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static Layer[] GetDefaultLayers(RegioApplication application)
        {
            BackgroundProject[] backgroundProjects = application.BackgroundProjectTree.AvailableBackgroundProjects;
            List<Layer> result = new List<Layer>();
            // Default layers are appended in the order of the available background projects, so
            // each project's layers stay together; a project without default layers adds nothing.
            foreach (BackgroundProject proj in backgroundProjects)
            {
                Layer[] defLayers = proj.GetDefaultLayers();
                result.AddRange(defLayers);
            }

            return result.ToArray();
        }

        /// <summary>
        /// A "*" in a term makes TermFound accept any header that contains the rest of the term,
        /// ignoring case, so "plz*" accepts "Kunden-PLZ"; terms without "*" must equal the whole
        /// header, ignoring case.
        /// </summary>
        private static readonly string[] POSTCODE_COLUMN_TERMS = new string[] { "plz*", "plz5", "postleitzahl", "postcode", "postal code", "zip*", "zip code" };

        private static readonly string[] STREET_COLUMN_TERMS = new string[] { "strasse", "str", "straße", "street", "street name" };

        private static readonly string[] CITY_COLUMNS_TERMS = new string[] { "ort", "stadt", "ortsname", "city", "town", "place name", "place" };

        /// <summary>
        /// Single-letter terms such as "x" here and "y" below only match a header that is exactly
        /// that letter, since they carry no "*".
        /// </summary>
        private static readonly string[] LONGITUDE_COLUMN_TERMS = new string[] { "länge", "längengrad", "longitude", "lon", "long", "x" };

        private static readonly string[] LATITUDE_COLUMN_TERMS = new string[] { "breite", "breitengrad", "latitude", "lat", "y" };

        /// <summary>
        /// GetColumnTerms has no case for customer numbers; Countries.GetColumnTerms hands these
        /// terms on for ColumnContentType.Id.
        /// </summary>
        internal static readonly string[] COSTUMER_COLUMN_TERMS = new string[] { "kundennummer", "kdnr", "kundenr", "kundennr", "customer number", "customer no" };

        /// <summary>
        /// Prüft die aktuellen Background Projects, ermittelt die jeweiligen Postleitzahlen- Layer und gibt diese zurück.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public static Layer[] GetDefaultPostcodeLayers(RegioApplication application)
        {
            BackgroundProject[] backgroundProjects = application.BackgroundProjectTree.AvailableBackgroundProjects;
            List<Layer> result = new List<Layer>();

            // Each background project adds exactly one entry, and that entry is null when none of
            // its default layers carries a LayerDomain metadata key.
            foreach (BackgroundProject proj in backgroundProjects)
            {
                Layer[] defLayers = proj.GetDefaultLayers();
                Layer postcodeLayer = GetPostcodeLayer(defLayers);
                result.Add(postcodeLayer);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Identifiziert unter den übergebenen Layern den Postleitzahlenlayer mit der höchsten Subtype- Nummer.
        /// </summary>
        /// <param name="layers"></param>
        /// <returns></returns>
        public static Layer GetPostcodeLayer(Layer[] layers)
        {
            Layer result = null;
            Layer defaultLayer = null;
            // subType starts at -1, so any postcode layer whose LayerSubtype parses to 0 or more
            // beats the initial state.
            int subType = -1;
            foreach (Layer l in layers)
            {
                if (l.Metadata.ContainsKey("LayerDomain"))
                {
                    // The fallback is the first layer that has any LayerDomain key at all,
                    // whatever its domain; layers without that key are never returned.
                    if (defaultLayer == null)
                    {
                        defaultLayer = l;
                    }
                    if (l.Metadata["LayerDomain"] == "Postcode")
                    {
                        #region Layerwahl
                        // A postcode layer with a numeric subtype greater than the best so far
                        // replaces the current pick, while one without a subtype is only taken
                        // while nothing is picked yet. Example: Postcode layers with subtypes 2,
                        // none and 5 in that order yield the subtype 5 layer. A non-numeric
                        // LayerSubtype makes int.Parse throw a FormatException.
                        if (l.Metadata.ContainsKey("LayerSubtype") && int.Parse(l.Metadata["LayerSubtype"]) > subType)
                        {
                            result = l;
                            subType = int.Parse(l.Metadata["LayerSubtype"]);
                        }
                        else if (result == null)
                        {
                            result = l;
                        }
                        #endregion
                    }  
                }
            }

            // With no Postcode layer the fallback from above is used, and with no layer carrying
            // LayerDomain the result is null, which callers store as it is.
            if (result == null)
            {
                result = defaultLayer;
            }

            return result;
        }

        /// <summary>
        /// Gibt die zulässigen Überschriften von Spalten vom übergebenen Typen zurück.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string[] GetColumnTerms(ColumnContentType type)
        {
            // The arrays returned are the static fields themselves, so callers must treat them as
            // read-only. Any type without its own case, such as Id, yields a new empty array, and
            // an empty list makes TermFound return false for every header.
            switch (type)
            {
                case ColumnContentType.PostCode:
                    return POSTCODE_COLUMN_TERMS;
                case ColumnContentType.City:
                    return CITY_COLUMNS_TERMS;
                case ColumnContentType.Street:
                    return STREET_COLUMN_TERMS;
                case ColumnContentType.Latitude:
                    return LATITUDE_COLUMN_TERMS;
                case ColumnContentType.Longtitude:
                    return LONGITUDE_COLUMN_TERMS;
                default: return new string[0];
            }
        }

        /// <summary>
        /// Pruft die dateispalten und setzt die folgenden Match-Konfigurationen anhand des Spaltennamens:
        /// 1. Breitengrad und Längengrad
        /// 2. IP-Adresse
        /// 3. Postleitzahl, Stadt, Straße (Die Spalten dürfen dabei nicht vertauscht sein)
        /// </summary>
        /// <param name="importer"></param>
        public static void SetSpecialColumns(DataImporter importer, string[][] previewLines, SourceColumnDescription[] schema, Layer activeLayer)
        {
            // -1 marks a column that was not detected; the configuration switch below only reads
            // the indices that belong to the chosen position mode.
            int postCodeColumn = -1;
            int cityColumn = -1;
            int streetColumn = -1;
            int latitudeColumn = -1;
            int longitudeColumn = -1;
            int ipAdressColumn = -1;
            Layer postcodeLayer = null;

            // The maximum of 5 matches the Value increments below: the IP search, latitude,
            // longitude, postcode and address steps each add 1, and the address step is only
            // reached without an IP column. The extra steps raised inside IsAddressInPreviewData
            // do not change Value.
            Progress p = new Progress("Progress_SetSpecialColumns", 0, 5);
            p.Text = RegioApplication.StringTable.Get("Progress_SetSpecialColumns");
            p.CanCancel = false;

            // This check runs before Raise_ProgressStart, so throwing here needs no progress
            // reset.
            if (previewLines.Length == 0)
            {
                throw new ArgumentException("No data present for analysis");
            }

            try
            {
                importer.Application.Raise_ProgressStart(p);

                // These defaults describe a plain postcode point list and stay in force unless an
                // IP column, a coordinate pair or a full address is detected.
                DataImportMode mode = DataImportMode.PointList;
                ImportPositionMode position = ImportPositionMode.PCode;

                #region Ipadresse
                IAddressLocator[] geocoders = null;
                // geocoders stays null without a geocoder; FindPostcodeColumns then finds no
                // format-based postcode columns, and the address check below is skipped.
                if (importer.Application.IsGeocoderPresent)
                {
                    geocoders = importer.Application.GeocoderApi.GetAvailableGeocoders();
                }
                IAddressLocator matchingGeocoder = null;
                if (importer.Application.IsIPGeocoderPresent)
                {
                    p.Value += 1;
                    p.Text = RegioApplication.StringTable.Get("Progress_SearchIP");
                    importer.Application.Raise_ProgressStep(p);
                    /*  Ipadress prüfen  */
                    ipAdressColumn = FindIPAddress(previewLines);
                    // FindIPAddress returns the lowest column index with any IP-like cell; a hit
                    // switches to a street map import positioned by IP and skips every further
                    // column search.
                    if (ipAdressColumn >= 0)
                    {
                        mode = DataImportMode.StreetMap;
                        position = ImportPositionMode.IP;
                    }
                }
                #endregion
                // Coordinates are only looked for by header name through FindColumn, which returns
                // the first matching column, and only when no IP column was found.
                if (ipAdressColumn < 0)
                {
                    #region Längen und Breitengrad
                    p.Value += 1;
                    p.Text = RegioApplication.StringTable.Get("Progress_SearchLatitude");
                    importer.Application.Raise_ProgressStep(p);
                    latitudeColumn = FindColumn(schema, ColumnContentType.Latitude);
                    p.Value += 1;
                    p.Text = RegioApplication.StringTable.Get("Progress_SearchLongitude");
                    importer.Application.Raise_ProgressStep(p);
                    longitudeColumn = FindColumn(schema, ColumnContentType.Longtitude);
                    /*  Längen- und Breitengrad prüfen  */
                    if (latitudeColumn >= 0 && longitudeColumn >= 0)
                    {
                        // Reached only when both headers were found; a lone latitude or longitude
                        // header leads to the postcode search in the else branch instead.
                        mode = DataImportMode.StreetMap;
                        position = ImportPositionMode.LonLat;
                    }
                    #endregion
                    else
                    {
                        #region Postleitzahl, Stadt, Straße
                        string[] potCountries = null;
                        Layer[] matchLayers = null;
                        p.Value += 1;
                        p.Text = RegioApplication.StringTable.Get("Progress_SearchPLZ");
                        importer.Application.Raise_ProgressStep(p);
                        // possibleCodeColumns always has at least one entry, falling back to
                        // column 0, so the [0] accesses below stay in range. potCountries is
                        // either null or holds one country code per entry, and matchLayers feeds
                        // GetMatchLayer.
                        int[] possibleCodeColumns = FindPostcodeColumns(importer.Application, schema, geocoders, previewLines, out potCountries, out matchLayers);

                        // The detected postcode layer is swapped for the project layer with the
                        // same LayerKey when the project has one; the result is used later for a
                        // PCode configuration.
                        postcodeLayer = GetMatchLayer(importer.Application.Project, matchLayers);

                        /*  Ist die Adresse vorhanden? bereits überprüft durch Postleitzahlen übereinstimmung?  */
                        if (importer.Application.IsGeocoderPresent && geocoders != null && geocoders.Length > 0)
                        {
                            p.Value += 1;
                            p.Text = RegioApplication.StringTable.Get("Progress_SearchAddress");
                            importer.Application.Raise_ProgressStep(p);
                            // Candidates are tried in order, and the loop stops at the first one
                            // whose neighbouring columns hold a matching city and street. Each
                            // failure resets to the first candidate as a postcode list, so if all
                            // fail the result is a PointList on possibleCodeColumns[0].
                            for (int i = 0; i < possibleCodeColumns.Length; i++)
                            {
                                int currCity;
                                int currStreet;

                                // With a country known for this candidate, only the first geocoder
                                // with that country code is used; if none has it, or no countries
                                // were found, every geocoder is passed on.
                                IAddressLocator[] concreteGeocoders = geocoders;
                                if (potCountries != null)
                                {
                                    foreach (IAddressLocator geo in geocoders)
                                    {
                                        if (geo.CountryCode == potCountries[i])
                                        {
                                            concreteGeocoders = new IAddressLocator[] { geo };
                                            break;
                                        }
                                    }
                                }
                                // On success IsAddressInPreviewData also returns the geocoder that
                                // produced the match, which later becomes the only geocoder in the
                                // full address configuration.
                                if (IsAddressInPreviewData(schema, possibleCodeColumns[i], previewLines, concreteGeocoders, importer.Application, p, out currCity, out currStreet, out matchingGeocoder))
                                {
                                    postCodeColumn = possibleCodeColumns[i];
                                    cityColumn = currCity;
                                    streetColumn = currStreet;
                                    mode = DataImportMode.StreetMap;
                                    position = ImportPositionMode.FullAddress;
                                    break;
                                }
                                else
                                {
                                    postCodeColumn = possibleCodeColumns[0];
                                    mode = DataImportMode.PointList;
                                    position = ImportPositionMode.PCode;
                                }
                            }
                        }
                        else
                        {
                            // Without any geocoder the first postcode candidate is imported as a
                            // postcode point list with no address test.
                            postCodeColumn = possibleCodeColumns[0];
                            mode = DataImportMode.PointList;
                            position = ImportPositionMode.PCode;
                        }
                        #endregion
                    }
                }
                    #region Config setzen
                    switch (mode)
                    {
                        case DataImportMode.StreetMap:
                            // A street map import gets a configuration built from
                            // MatchConfiguration.CreateDefault, with only the columns of the
                            // detected position mode filled in.
                            importer.ImportMode = DataImportMode.StreetMap;
                            switch (position)
                            {
                                case ImportPositionMode.FullAddress:
                                    /*  Matchkonfiguration erzeugen  */
                                    MatchConfiguration config = MatchConfiguration.CreateDefault();
                                    config.MatchMode = ImportPositionMode.FullAddress;
                                    config.SourcePostcodeColumnIndex = postCodeColumn;
                                    config.SourceCityColumnIndex = cityColumn;
                                    config.SourceStreetColumnIndex = streetColumn;
                                    // Without a matching geocoder, whatever geocoders
                                    // CreateDefault put into the configuration are left as they
                                    // are.
                                    if (matchingGeocoder != null)
                                        config.Geocoders = new IAddressLocator[1] { matchingGeocoder };
                                    importer.FirstPointConfiguration = config;
                                    break;
                                case ImportPositionMode.LonLat:
                                    /*  Matchkonfiguration erzeugen  */
                                    MatchConfiguration config1 = MatchConfiguration.CreateDefault();
                                    config1.MatchMode = ImportPositionMode.LonLat;
                                    config1.SourceLatitudeColumnIndex = latitudeColumn;
                                    config1.SourceLongitudeColumnIndex = longitudeColumn;
                                    importer.FirstPointConfiguration = config1;
                                    break;
                                case ImportPositionMode.PCode:
                                    /*  Matchkonfiguration erzeugen  */
                                    MatchConfiguration config2 = MatchConfiguration.CreateDefault();
                                    config2.MatchMode = ImportPositionMode.PCode;
                                    MatchColumnConfiguration colConfig = new MatchColumnConfiguration();
                                    colConfig.Layer = postcodeLayer;
                                    bool wasClosed = false;
                                    // A layer that is not open locally is loaded just long enough
                                    // to read its id column and matching support, and the finally
                                    // block closes it again, so its open state is the same
                                    // afterwards.
                                    if (postcodeLayer != null && postcodeLayer.IsLocalOpen == false)
                                    {
                                        wasClosed = true;
                                        postcodeLayer.Project.LoadResource(postcodeLayer);
                                    }
                                    try
                                    {
                                        if (postcodeLayer != null)
                                        {
                                            colConfig.LayerColumnKey = postcodeLayer.IdColumn.Key;
                                            colConfig.LayerColumnName = postcodeLayer.IdColumn.Name;
                                            colConfig.UseAdditionalMatchings = postcodeLayer.SupportsAdditionalMatchings;
                                        }
                                        else
                                        {
                                            // With no layer the key becomes int.MinValue as text,
                                            // "-2147483648", with an empty name and additional
                                            // matchings turned off.
                                            colConfig.LayerColumnKey = (int.MinValue).ToString();
                                            colConfig.LayerColumnName = "";
                                            colConfig.UseAdditionalMatchings = false;
                                        }
                                    }
                                    finally
                                    {
                                        if (wasClosed && postcodeLayer != null)
                                            postcodeLayer.Project.CloseResource(postcodeLayer);
                                    }
                                    // Matching is exact on the whole value with no trimmed
                                    // characters; CompareAsText follows the source column type and
                                    // is true only for a Text column.
                                    colConfig.MatchType = MatchType.Exact;
                                    colConfig.SourceColumnIndex = postCodeColumn;
                                    colConfig.TrimmedCharacters = 0;
                                    if (schema[postCodeColumn].Type != ColumnType.Text)
                                        colConfig.CompareAsText = false;
                                    else
                                        colConfig.CompareAsText = true;
                                    config2.MatchColumns = new Import.MatchColumnConfiguration[] { colConfig };
                                    importer.FirstPointConfiguration = config2;
                                    break;
                            case ImportPositionMode.IP:
                                    /* Matchkonfiguration erzeugen */
                                    MatchConfiguration config3 = MatchConfiguration.CreateDefault();
                                    config3.MatchMode = ImportPositionMode.IP;
                                    config3.SourceIPColumnIndex = ipAdressColumn;
                                    // The IP configuration takes every IP geocoder the API
                                    // reports, not a single detected one.
                                    config3.IPGeocoders = importer.Application.GeocoderApi.GetAvailableIPGeocoders();
                                    importer.FirstPointConfiguration = config3;
                                    break;
                            }
                            break;
                        case DataImportMode.PointList:
                            importer.ImportMode = DataImportMode.PointList;
                            /*  Matchkonfiguration erzeugen  */
                            MatchConfiguration config4 = new MatchConfiguration();
                            MatchColumnConfiguration colConfig1 = new MatchColumnConfiguration();
                            colConfig1.CompareAsText = false;

                            // A non-null active layer overrides the detected postcode layer, both
                            // for matching and as the import's target layer.
                            if (activeLayer != null)
                                postcodeLayer = activeLayer;
                            if (postcodeLayer != null)
                            {
                                // As above, a closed layer is opened only to read its id column
                                // and is closed again in finally, even if reading throws.
                                bool wasClosed = false;
                                try
                                {
                                    if (postcodeLayer.IsLocalOpen == false)
                                    {
                                        wasClosed = true;
                                        postcodeLayer.Project.LoadResource(postcodeLayer);
                                    }
                                    colConfig1.LayerColumnKey = postcodeLayer.IdColumn.Key;
                                    colConfig1.LayerColumnName = postcodeLayer.IdColumn.Name;
                                    colConfig1.UseAdditionalMatchings = postcodeLayer.SupportsAdditionalMatchings;
                                    colConfig1.Layer = postcodeLayer;
                                }
                                finally
                                {
                                    if (wasClosed)
                                        postcodeLayer.Project.CloseResource(postcodeLayer);
                                }
                            }
                            else
                            {
                                colConfig1.LayerColumnKey = (int.MinValue).ToString();
                                colConfig1.LayerColumnName = "";
                                colConfig1.UseAdditionalMatchings = false;
                                colConfig1.Layer = null;
                            }
                            colConfig1.MatchType = MatchType.Exact;
                            // postCodeColumn is never -1 here, because every path that leaves mode
                            // at PointList assigns it from possibleCodeColumns.
                            colConfig1.SourceColumnIndex = postCodeColumn;
                            colConfig1.TrimmedCharacters = 0;
                            if (schema[postCodeColumn].Type != ColumnType.Text)
                                colConfig1.CompareAsText = false;
                            else
                                colConfig1.CompareAsText = true;
                            config4.MatchColumns = new Import.MatchColumnConfiguration[] { colConfig1 };
                            config4.MatchMode = ImportPositionMode.PCode;
                            importer.FirstPointConfiguration = config4;
                            // TargetLayer is only assigned when a layer exists, so without one the
                            // importer's target layer is left untouched.
                            if (postcodeLayer != null)
                            {
                                importer.TargetLayer = postcodeLayer;
                            }

                            break;
                    }
                    #endregion
            }
            finally
            {
                // Runs on every exit after the progress was started, including exceptions from
                // geocoder calls, so the progress display is always reset.
                importer.Application.Raise_ProgressReset(p);
            }
        }

        /// <summary>
        /// Looks up the project's own layer for the detected match layers: match layers are tried
        /// in order, and the first project layer whose LayerKey metadata equals the current match
        /// layer's key is returned.
        /// </summary>
        private static Layer GetMatchLayer(Project project, Layer[] matchLayers)
        {
            // Null or empty input yields null, which leaves the PCode configurations without a
            // layer.
            if (matchLayers == null || matchLayers.Length == 0)
            {
                return null;
            }

            foreach (Layer matchLayer in matchLayers)
            {
                if (matchLayer != null && matchLayer.Metadata != null && matchLayer.Metadata.ContainsKey("LayerKey"))
                {
                    string symelorLayerKey = matchLayer.Metadata["LayerKey"];
                    foreach (Layer currentProjectLayer in project.Layers)
                    {
                        if (currentProjectLayer.Metadata != null && currentProjectLayer.Metadata.ContainsKey("LayerKey"))
                        {
                            string currProjectLayerKey = currentProjectLayer.Metadata["LayerKey"];
                            if (currProjectLayerKey == symelorLayerKey)
                            {
                                return currentProjectLayer;
                            }
                        }
                    }
                }
            }

            // Always return first layer, every layer used in geocoders should be in the project, but somehow this is not the case.
            // We return the first layer to disable auto-colouring for later ethnic calculations.
            return matchLayers[0];
        }
        
        /// <summary>
        /// prüft ob eine Spalte eine IP-Adresse enthält
        /// </summary>
        /// <param name="previewLines"></param>
        /// <returns></returns>
        private static int FindIPAddress(string[][] previewLines)
        {
            // candidates maps a column index to the number of preview cells in that column that
            // look like an IPv4 or IPv6 address.
            Dictionary<int, int> candidates = new Dictionary<int, int>();

            for (int i = 0; i < previewLines.Length; i++)
            {
                for (int j = 0; j < previewLines[i].Length; j++)
                {
                    Match m = Regex.Match(previewLines[i][j], @"((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)");

                    if (m.Success || IsIPV6(previewLines[i][j].Trim()))
                    {
                        if (candidates.Keys.Contains(j))
                        {
                            candidates[j]++;
                        }
                        else
                        {
                            candidates.Add(j, 1);
                        }
                    }
                }
            }

            if (candidates.Keys.Count > 0)
            {
                int[] keys = candidates.Keys.ToArray();
                int[] values = candidates.Values.ToArray();
                // Array.Sort orders by the keys and carries the counts along, so keys[0] is the
                // lowest column index with at least one hit, and the counts do not influence the
                // choice. Example: hits in column 5 three times and in column 2 once return 2.
                Array.Sort(keys, values);
                return keys[0];
            }

            return -1;
        }

        /// <summary>
        /// Prüft, ob zur Postleitzahlspalte passende Stadt- und Straßenspalten in den Vorschaudaten gefunden werden.
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="postCodeColumnIndex"></param>
        /// <param name="previewData"></param>
        /// <param name="geocoders"></param>
        /// <param name="application"></param>
        /// <param name="p"></param>
        /// <param name="cityColumnIndex"></param>
        /// <param name="streetColumnIndex"></param>
        /// <returns></returns>
        private static bool IsAddressInPreviewData(SourceColumnDescription[] schema, int postCodeColumnIndex, string[][] previewData, IAddressLocator[] geocoders, RegioApplication application, Progress p, out int cityColumnIndex, out int streetColumnIndex, out IAddressLocator foundGeocoder)
        {
            // All out values are set first, so every return path, including the early false for
            // missing preview data, leaves them defined.
            cityColumnIndex = -1;
            streetColumnIndex = -1;
            foundGeocoder = null;
            if (previewData == null || previewData.Length == 0) return false;
            bool result = true;
            // Each path through the loop body ends in break, so only the first geocoder in the
            // array is evaluated; SetSpecialColumns only passes non-empty arrays.
            foreach (IAddressLocator geocoder in geocoders)
            {
                application.Raise_ProgressStep(p);
                // foundGeocoder is set before the test and cleared again on each failure path, so
                // on a true result it is the geocoder that was tested.
                foundGeocoder = geocoder;
                /* teste die ersten drei Zeilen  */
                int numPreviewRows = (previewData.Length < 3) ? previewData.Length : 3;

                /* Wie viele Counattempts werden auch bei größeren Dateien verwendet? */
                int attempts = 6; //Muss gerade sein

                // At most the first three preview rows are tested, and attempts / 2 = 3 columns
                // are searched on each side of the postcode column; prevIndex is the lowest index
                // searched, clamped at 0. Example: postcode column 4 gives prevIndex 1 and an
                // upper bound of 7, or less in short rows.
                int prevIndex = System.Math.Max(0, postCodeColumnIndex - attempts / 2);

                /* erzeuge ein jagged array in der gleichen größe wie das previewData */
                PlzCityCombi[][] allPcc = new PlzCityCombi[previewData.Length][];
                // allPcc[row][column] holds the best postcode and city combination found for that
                // cell, and stays null where none was tested or found; it is sized to every
                // preview row, although only the tested rows are filled.
                for (int wid = 0; wid < previewData.Length; wid++)
                {
                    allPcc[wid] = new PlzCityCombi[previewData[wid].Length];
                }

                // colLength is the width of the widest tested row and bounds the column scans for
                // the best city and street below.
                int colLength = 0;
                for (int i = 0; i < numPreviewRows; i++)
                {
                    colLength = System.Math.Max(colLength, previewData[i].Length);
                }

                /* prüfe auf Spaltenkopf */
                int cityColCand = FindColumn(schema, ColumnContentType.City);


                // A header that names a city column is taken as it is, without a quality check;
                // its cells are still looked up so that the street search has a combination for
                // each row.
                if (cityColCand >= 0)
                {
                    cityColumnIndex = cityColCand;
                    /* prüfe die ersten drei Zeilen, ob es sich um eine Stadt handelt  */
                    for (int i = 0; i < numPreviewRows; i++)
                    {
                        application.Raise_ProgressStep(p);
                        // Rows too short to hold both columns are skipped and leave their entry
                        // null.
                        if (postCodeColumnIndex < previewData[i].Length && cityColumnIndex < previewData[i].Length)
                        {
                            // The postcode cell goes first and the city cell second into
                            // GetBestPlzCityCombinations, and only the best combination, element
                            // 0, is kept.
                            string city = previewData[i][postCodeColumnIndex];
                            PlzCityCombi[] bestPccs = geocoder.GetBestPlzCityCombinations(city, previewData[i][cityColumnIndex]);
                            if (bestPccs!=null && bestPccs.Length > 0)
                            {
                                allPcc[i][cityColumnIndex] = bestPccs[0];
                            }
                        }
                    }
                }
                else
                {
                    // checkedIndices starts with the postcode column, so the search never pairs
                    // the postcode with itself.
                    Collection<int> checkedIndices = new Collection<int>();
                    checkedIndices.Add(postCodeColumnIndex);
                    /* suche Stadt  */
                    for (int pcc = 0; pcc < numPreviewRows; pcc++)
                    {
                        application.Raise_ProgressStep(p);
                        // The search visits the columns right of the postcode column up to
                        // lastIndex, then turns and walks left down to prevIndex. Example:
                        // postcode column 4 in a row of 10 cells visits 5, 6 and 7, then 3, 2 and
                        // 1, and stops.
                        int lastIndex = System.Math.Min(previewData[pcc].Length - 1, postCodeColumnIndex + attempts / 2);
                        string PCode = previewData[pcc][postCodeColumnIndex];

                        bool cityFound = false;
                        int cityIndex = postCodeColumnIndex;
                        bool isAfter = true;
                        while (!cityFound)
                        {
                            cityIndex = isAfter ? cityIndex + 1 : cityIndex - 1;
                            if (isAfter && cityIndex > lastIndex)
                            {
                                cityIndex = postCodeColumnIndex - 1;
                                isAfter = false;
                            }
                            // Setting cityFound here only ends the while loop; whether a city
                            // column was found is signalled by cityColumnIndex alone.
                            if (!isAfter && cityIndex < prevIndex)
                            {
                                cityFound = true;
                                break;
                            }
                            if (checkedIndices.Contains(cityIndex))
                            {
                                allPcc[pcc][cityIndex] = null;
                                continue;
                            }

                            if (pcc > 2)    // Den letzen Record überspringen, wenn er nichts beigtträgt
                            {

                                int qs = getQualitySum(allPcc, 0, 2, cityIndex) / 3;
                                if (qs <= 50) // Zuordnung sichtbar schlecht, muss nicht getestet werden.
                                {
                                    checkedIndices.Add(cityIndex);
                                    continue;
                                }
                                if (qs >= 80) // Zuordnung sichtbar gut, wird angenommen
                                {
                                    /* Index anpassen  */
                                    cityColumnIndex = cityIndex;
                                    for (int pcc1 = pcc; pcc1 < numPreviewRows; pcc1++)
                                    {
                                        PlzCityCombi[] bestPccs = geocoder.GetBestPlzCityCombinations(previewData[pcc1][postCodeColumnIndex], previewData[pcc1][cityColumnIndex]);
                                        if (bestPccs != null && bestPccs.Length > 0)
                                        {
                                            allPcc[pcc1][cityIndex] = bestPccs[0];
                                        }
                                    }
                                    cityFound = true;
                                    continue;
                                }
                            }
                            PlzCityCombi[] bestPccs2 = geocoder.GetBestPlzCityCombinations(previewData[pcc][postCodeColumnIndex], previewData[pcc][cityIndex]);
                            if (bestPccs2 == null || bestPccs2.Length == 0)
                            {
                                allPcc[pcc][cityIndex] = null;
                            }
                            else
                            {
                                allPcc[pcc][cityIndex] = bestPccs2[0];
                                // A perfect quality of 100 settles the city column at once and
                                // fills the combinations of the remaining tested rows for the
                                // street search; lower qualities only stay in allPcc for the
                                // scoring below.
                                if (bestPccs2[0].Quality == 100)
                                {
                                    /* Index anpassen  */
                                    cityColumnIndex = cityIndex;
                                    for (int pco = pcc + 1; pco < numPreviewRows; pco++)
                                    {
                                        PlzCityCombi[] bestPccs = geocoder.GetBestPlzCityCombinations(previewData[pco][postCodeColumnIndex], previewData[pco][cityColumnIndex]);
                                        if (bestPccs != null && bestPccs.Length > 0)
                                        {
                                            allPcc[pco][cityIndex] = bestPccs[0];
                                        }
                                    }
                                    cityFound = true;
                                }
                            }
                        }
                        // Once a city column is settled, no further rows are searched.
                        if (cityColumnIndex != -1) break;
                    }
                }
                // Without a settled column, each column's qualities are summed over the tested
                // rows and the highest sum wins, the lowest index on ties; an average of 50 or
                // less rejects the address. Example: qualities 60, 40 and 50 give 150, an average
                // of 50, and the method returns false.
                if (cityColumnIndex == -1)
                {
                    float max = 0;
                    int bestIndex = -1;
                    /*  Stadt aus dem array raussubtrahieren  */
                    for (int i = 0; i < colLength; i++)
                    {
                        int val = 0;
                        for (int j = 0; j < numPreviewRows; j++)
                        {
                            if (i < allPcc[j].Length && allPcc[j][i] != null)
                            {
                                val = val + allPcc[j][i].Quality;
                            }
                        }
                        if (val > max)
                        {
                            max = val;
                            bestIndex = i;
                        }
                    }

                    if (bestIndex == -1 || ((max / numPreviewRows) <= 50))
                    {
                        result = false;
                        foundGeocoder = null;
                        break;
                    }
                    cityColumnIndex = bestIndex;
                }
                /* prüfe auf Spaltenkopf für Straße*/
                int streetColCand = FindColumn(schema, ColumnContentType.Street);
                application.Raise_ProgressStep(p);
                // A street header found by name ends the test with success right away, again
                // without checking its contents.
                if (streetColCand >= 0)
                {
                    streetColumnIndex = streetColCand;
                    break;
                }
                // streetQualitySum collects, for each column, the street qualities below 100
                // returned for the tested rows.
                int[] streetQualitySum = new int[colLength];

                for (int i = 0; i < colLength; i++)
                {
                    streetQualitySum[i] = 0;
                }

                Collection<int> checkedColumns = new Collection<int>();

                checkedColumns.Add(postCodeColumnIndex);
                // The postcode and city columns are never tested as street columns.
                checkedColumns.Add(cityColumnIndex);

                /*  Teste mit Stadt und PCode, welche die beste Straßenqualität hat. Nur wenn Straße in einer Zelle vollständig enthalten ist */
                for (int row = 0; row < numPreviewRows; row++)
                {
                    application.Raise_ProgressStep(p);
                    // A row too short to hold the city column adds nothing to the street scores.
                    if (cityColumnIndex >= allPcc[row].Length) continue;
                    // The window bounds still come from the postcode column, while the walk starts
                    // next to the city column: right of it up to lastIndex, then left of it down
                    // to prevIndex.
                    int lastIndex = System.Math.Min(previewData[row].Length - 1, postCodeColumnIndex + attempts / 2);
                    // pcc is the combination stored for this row's city cell and is null when no
                    // combination was found there.
                    PlzCityCombi pcc = allPcc[row][cityColumnIndex];

                    bool streetFound = false;
                    int streetIndex = cityColumnIndex;
                    bool isAfter = true;
                    while (!streetFound)
                    {
                        streetIndex = isAfter ? streetIndex + 1 : streetIndex - 1;

                        if (isAfter && streetIndex > lastIndex)
                        {
                            streetIndex = cityColumnIndex - 1;
                            isAfter = false;
                        }
                        if (!isAfter && streetIndex < prevIndex)
                        {
                            streetFound = true;
                            break;
                        }
                        if (checkedColumns.Contains(streetIndex))
                        {
                            continue;
                        }
                        if (row > 2)    // Den letzen Record überspringen, wenn er nichts beigtträgt
                        {
                            if (streetQualitySum[streetIndex] < 100)
                            {
                                checkedColumns.Add(streetIndex);
                                continue;
                            }
                            if (streetQualitySum[streetIndex] >= 250)  // Zuordnung sichtbar gut, wird angenommen
                            {
                                streetColumnIndex = streetIndex;
                                streetFound = true;
                                continue;
                            }
                        }
                        application.Raise_ProgressStep(p);
                        AddressGeocodeResult[] stDef = geocoder.GetBestStreets(pcc, previewData[row][streetIndex]);
                        if (stDef != null && stDef.Length > 0)
                        {
                            // A perfect street quality settles the column; otherwise the quality
                            // is added to the column's sum and the walk goes on.
                            if (stDef[0].StreetQuality == 100)
                            {
                                streetColumnIndex = streetIndex;
                                streetFound = true;
                            }
                            else
                            {
                                streetQualitySum[streetIndex] += stDef[0].StreetQuality;
                            }
                        }
                    }
                    if (streetColumnIndex != -1) break;
                }
                // Without a perfect hit, the column with the highest sum wins, the lowest index on
                // ties, and its integer average must reach 80. Example: over three rows a sum of
                // 240 gives 80 and is accepted, while 239 gives 79 and rejects the address.
                if (streetColumnIndex == -1)
                {
                    int bestStreetIndex = 0;
                    int currStreetQual = streetQualitySum[0];
                    for (int i = 0; i < colLength; i++)
                    {
                        if (streetQualitySum[i] > currStreetQual)
                        {
                            currStreetQual = streetQualitySum[i];
                            bestStreetIndex = i;
                        }
                    }
                    if (currStreetQual / numPreviewRows < 80)
                    {
                        result = false;
                        foundGeocoder = null;
                        break;
                    }
                    streetColumnIndex = bestStreetIndex;
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Adds up the qualities of rows firstRow to lastRow inclusive in one column, counting null
        /// entries as 0; every row in that range must exist and be long enough to index the column.
        /// </summary>
        private static int getQualitySum(PlzCityCombi[][] allPcc, int firstRow, int lastRow, int columnIndex)
        {
            int colQuality = 0;
            for (int rIndex = firstRow; rIndex <= lastRow; rIndex++)
            {
                if (allPcc[rIndex][columnIndex] != null) colQuality += allPcc[rIndex][columnIndex].Quality;
            }
            return colQuality;
        
        }

        /// <summary>
        /// prüft ob die Spalte eine Postleitzahl enthält oder das Land der Postleitzahl bestimmt werden kann. Es wird der erste Geocoder benutzt, dem das Land der Postleitzahl zugewiesen werden kann.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="schema"></param>
        /// <param name="geocoders"></param>
        /// <param name="previewLines"></param>
        /// <param name="postcodeCountries"></param>
        /// <returns></returns>
        private static int[] FindPostcodeColumns(RegioApplication application, SourceColumnDescription[] schema, IAddressLocator[] geocoders, string[][] previewLines, out string[] postcodeCountries, out Layer[] matchLayers)
        {
            matchLayers = null;
            postcodeCountries = null;
            // Header candidates come first; the geocoders' country postcode formats then decide
            // which of them, or of all columns when no header matched, really hold postcodes.
            int[] codeColumns = FindColumnCandidates(schema, ColumnContentType.PostCode);
            List<int> result = new List<int>();
            List<string> countries = new List<string>();
            List<Layer> matchLayerList = new List<Layer>();
            if (codeColumns.Length == 0)
            {
                // Dateispalten auf PostCode testen
                for (int column = 0; column < schema.Length; column++)
                {
                    bool containsPostcode = false;
                    // Without geocoders no column can qualify, and the method falls through to the
                    // column 0 fallback at the end.
                    if (geocoders != null)
                    {
                        foreach (IAddressLocator locator in geocoders)
                        {
                            /* Probiere den PostCodeFormatfilter der an die Geocoder dranngehängt ist, gehe dabei die Probezeilen durch */
                            for (int col = 0; col < previewLines.Length; col++)
                            {
                                // A column qualifies for a geocoder when at least one preview cell
                                // has that country's postcode format, but any preview row too
                                // short to hold the column disqualifies it at once.
                                if (previewLines[col].Length <= column) { containsPostcode = false; break; }
                                if (Countries.HasPostcodeFormat(previewLines[col][column], locator.CountryCode))
                                    containsPostcode = true;
                            }
                            if (containsPostcode)
                            {
                                // Only the first qualifying geocoder is recorded for a column, so
                                // result and countries grow together and countries[i] is the
                                // country of result[i].
                                result.Add(column);
                                countries.Add(locator.CountryCode);

                                bool assigned = false;
                                // matchLayerList gets the postcode layer of each background
                                // project whose internal project is the geocoder's project, or a
                                // single null when none is, before the search moves to the next
                                // column.
                                foreach (BackgroundProject backgroundProjects in application.BackgroundProjectTree.AvailableBackgroundProjects)
                                {
                                    if (backgroundProjects.InternalProject == ((IProjectMember)locator.InternalGeocoder).Project)
                                    {
                                        Layer[] defLayers = backgroundProjects.GetDefaultLayers();
                                        Layer pcLayer = GetPostcodeLayer(defLayers);
                                        matchLayerList.Add(pcLayer);
                                        assigned = true;
                                    }
                                }
                                if (assigned) break;
                                matchLayerList.Add(null);

                                break;
                            }
                        }
                    }
                }
                codeColumns = result.ToArray();
                postcodeCountries = countries.ToArray();
                matchLayers = matchLayerList.ToArray();
            }
            else
            {
                // Testen ob Spalte für Importvorbelegung Postleitzahlen enthält
                for (int column = 0; column < codeColumns.Length; column++)
                {
                    bool containsPostcode = false;
                    // Here geocoders may be null; the empty array then qualifies no column, which
                    // keeps the header candidates below.
                    foreach (IAddressLocator locator in geocoders ?? new IAddressLocator[0])
                    {
                        /* Probiere den PostCodeFormatfilter der an die Geocoder dranngehängt ist, gehe dabei die Probezeilen durch */
                        for (int col = 0; col < previewLines.Length; col++)
                        {
                            if (codeColumns[column] >= previewLines[col].Length) { containsPostcode = false; break; }
                            if (Countries.HasPostcodeFormat(previewLines[col][codeColumns[column]], locator.CountryCode))
                                containsPostcode = true;
                        }
                        if (containsPostcode)
                        {
                            result.Add(codeColumns[column]);
                            countries.Add(locator.CountryCode);
                            bool assigned = false;
                            foreach (BackgroundProject backgroundProjects in application.BackgroundProjectTree.AvailableBackgroundProjects)
                            {
                                if (backgroundProjects.InternalProject == ((IProjectMember)locator.InternalGeocoder).Project)
                                {
                                    Layer[] defLayers = backgroundProjects.GetDefaultLayers();
                                    Layer pcLayer = GetPostcodeLayer(defLayers);
                                    matchLayerList.Add(pcLayer);
                                    assigned = true;
                                }
                            }
                            if (assigned) break;
                            matchLayerList.Add(null);

                            break;
                        }
                    }
                }
                // When no header candidate passes the format check, the candidates themselves are
                // returned with no countries and one null match layer, so SetSpecialColumns tests
                // them against all geocoders.
                if (result.Count == 0)
                {
                    postcodeCountries = null;
                    matchLayers = new Layer[]{null};
                }
                else
                {
                    codeColumns = result.ToArray();
                    postcodeCountries = countries.ToArray();
                    matchLayers = matchLayerList.ToArray();
                }
            }
            // With no column at all, column 0 is returned, so callers always get a non-empty
            // array.
            if (codeColumns.Length == 0)
            {
                codeColumns = new int[] {0};
                postcodeCountries = null;
                matchLayers = new Layer[] { null };
            }
            return codeColumns;
        }

        /// <summary>
        /// Returns the indices of all columns whose header matches a term of the given type, in
        /// schema order; FindColumn returns only the first of these.
        /// </summary>
        private static int[] FindColumnCandidates(SourceColumnDescription[] schema, ColumnContentType columnContentType)
        {
            List<int> matches = new List<int>();
            string[] terms = GetColumnTerms(columnContentType);
            for (int i = 0; i < schema.Length; i++)
            {
                if (TermFound(schema[i].Name, terms))
                {
                    matches.Add(i);
                }
            }

            return matches.ToArray();
        }

        /// <summary>
        /// Sucht in einem Dateiheader nach der passenden Headerinformation und gibt die Spaltennummer zurück. 
        /// Dabei ist bei Straße, Stadt, PCode die Ähnlichkeit der Headerformulierung entscheidend.
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="columnContentType"></param>
        /// <returns></returns>
        private static int FindColumn(SourceColumnDescription[] schema, ColumnContentType columnContentType)
        {
            // Returns -1 when no header matches, which includes every type whose term list is
            // empty.
            string[] terms = GetColumnTerms(columnContentType);
            for (int i=0; i<schema.Length;i++)
            {
                if (TermFound(schema[i].Name, terms))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Überprüft ob ein Sting in einem Array enthalten ist.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="terms"></param>
        /// <returns></returns>
        public static bool TermFound(string searchTerm, string[] terms)
        {
            foreach (string term in terms)
            {
                // Case is ignored by comparing upper-cased strings, and every "*" is removed from
                // the term before the contains test.
                if (term.Contains("*"))
                {
                    if (searchTerm.ToUpper().Contains(term.ToUpper().Replace("*", "")))
                        return true;
                }
                else
                {
                    // Terms without "*" need the whole header to be equal, so "str" matches "STR"
                    // but not "Str.".
                    if (term.ToUpper().Equals(searchTerm.ToUpper())) return true;
                }
            }
            
            return false;
        }



        /// <summary>
        /// Appends the upper-cased form of each code unless that form is already in the list, so a
        /// list that held only upper-case entries ends with one entry per distinct code.
        /// </summary>
        private static void AddToResult(List<string> result, string[] codes)
        {
            foreach (string code in codes)
            {
                if (!result.Contains(code.ToUpper()))
                {
                    result.Add(code.ToUpper());
                }
            }
        }

        #region Helper

        private static bool IsIPV6(string address)
        {
            // Each colon-separated group may have at most four hex digits, and fewer than eight
            // groups are only allowed when the text contains "::". Example: "fe80::1" splits into
            // "fe80", "" and "1", has one empty group and is accepted, while "abcd" has one group
            // and no "::" and is rejected.
            string[] bytes = address.Split(':');
            if (bytes.Length > 8)
                return false;
            if (bytes.Length < 8 && !address.Contains("::"))
                return false;

            bool doubleColon = false;

            foreach (string byt in bytes)
            {
                if (byt.Length > 4)
                    return false;

                // Only one empty group is allowed, which is what a single "::" between two groups
                // produces.
                if (byt.Length == 0)
                {
                    if (doubleColon)
                        return false;
                    doubleColon = true;
                }
                else
                {
                    int test;
                    // A group is rejected when it does not parse as a hexadecimal number; four hex
                    // digits are at most FFFF, which fits in an int.
                    if (!int.TryParse(byt, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out test))
                        return false;
                }

            }

            return true;
        }

        #endregion
    }
}
