/*
 * Resolves postcode and city input into ranked postcode/city combinations and formats addresses
 * through a country plugin, using indexes that are loaded lazily from either an XML block or a
 * binary block of the project. LoadExtendedData fills every index field once, under ThreadSync,
 * and sets _extendedDataCached last. The public members share one pattern: a disposed check, a
 * transaction, a read lock, a lazy load, and then work on the loaded state.
 * GetBestPlzCityCombinations normalizes its input and passes it to one of OnlyPLZ, OnlyCityName,
 * CityAndWrongPLZ or PostcodeAndCityname. Each of these collects candidates, scores them with
 * GetCombiAlignment and sorts them by descending Quality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Class to represent all the data that makes up a loaded geocoder instance
    /// </summary>
    public partial class Geocoder : ProjectMember, IGeocoder
    {
        private const double HOUSE_OFFSET = 5.0;
        /// <summary>
        /// Set by whichever loader runs. The binary path reads two ASCII bytes for it; the XML path
        /// falls back to "DE" when the countryCode attribute is missing.
        /// </summary>
        private string _countryCode = null;
        /// <summary>
        /// Resolved from the country code through the backend. Supported tests it for null, but the
        /// formatting and matching members call it directly.
        /// </summary>
        private ICountryPlugin _countryPlugin;
        /// <summary>
        /// Each index below is built from this geocoder, a block offset and a block code. All of
        /// them stay null until LoadExtendedData runs, and in the XML path an index whose dataBlock
        /// is absent stays null after loading as well.
        /// </summary>
        private StringToIntIndex _postcodeToIndex = null;
        private StringToNameIdIndex _cityMainWordToIndex = null;
        private TrigramToNameIdIndex _cityTrigramToIndex = null;
        private PartIdToIntIndex _citypartToPostcodeIndex = null;
        private StreetIdToIntUniqueIndex _streetIdToIndex = null;
        private IntToSectionDataIndex _localStreetIndexToSectionData = null;
        private PGToPointUniqueIndex _pgToCentroid = null;
        private PGToBBoxUniqueIndex _pgToBBox = null;
        private NameIdToStringUniqueIndex _cityNameIdToName = null;
        /// <summary>
        /// The postcode and street name string blocks are kept only as a raw offset plus a string
        /// length, not wrapped in an index object like the other blocks.
        /// </summary>
        private long _postCodeOffset = 0;
        private int _postCodeLength = 0;
        private long _streetNameOffset = 0;
        private int _streetNameLength = 0;
        public Geocoder(Project project, int key, string name, ProjectFolder folder, long offset, bool asXml)
            : base(project, Tools.CreateResourceKey(ProjectResourceType.Geocoder, key), name, folder, offset, asXml)
        {
            // Starting uncached means the first member that needs data triggers LoadExtendedData.
            this._extendedDataCached = false;
            this._disposed = false;
        }
        public override ProjectResourceType MemberType { get { return ProjectResourceType.Geocoder; } }
        #region Overrides of ProjectMember
        /// <summary>
        /// Direct access to data body (used for lazy loading metadata and index contents)
        /// </summary>
        public override void LoadNow()
        {
            // This check is unsynchronized; LoadExtendedData repeats it under the lock, so two
            // threads racing here still load only once.
            if (!this._extendedDataCached)
                LoadExtendedData();
        }
        #endregion
        #region Extended data management
        /// <summary>
        /// Initializes structures from XML or binary data streams
        /// </summary>
        private void LoadExtendedData()
        {
            ThreadSync.Enter(this);
            try
            {
                // Second check inside the lock: a thread that waited while another finished
                // loading returns here instead of rebuilding every index.
                if (_extendedDataCached) return;
                // StoredInXml selects the format; both branches must set the same fields, because
                // later code does not care which path filled them.
                if (StoredInXml)
                {
                    XmlDocument xmlDoc = _project.LoadXmlBlock(_dataOffset, _key);
                    InitFromXml(xmlDoc);
                }
                else
                {
                    // The using block disposes the reader and the CacheBlockStream it wraps once
                    // the header has been read; the index objects get only offsets, not this
                    // stream.
                    using (BinaryReader reader = new BinaryReader(new CacheBlockStream(_project, _dataOffset, _key, true, null)))
                    {
                        // The header layout is fixed and must match the writer exactly: eleven
                        // Int64 offsets, then five Int32 string lengths, then two country code
                        // bytes. That is 11×8 + 5×4 + 2 = 110 bytes. Reading one field out of
                        // order shifts every value after it.
                        long postcodeToIndex = reader.ReadInt64();
                        long cityMainWordToIndex = reader.ReadInt64();
                        long cityTrigramToIndex = reader.ReadInt64();
                        long citypartToPostcodeIndex = reader.ReadInt64();
                        long streetIdToIndex = reader.ReadInt64();
                        long localStreetIndexToSectionData = reader.ReadInt64();
                        this._postCodeOffset = reader.ReadInt64();
                        long cityNameIdToName = reader.ReadInt64();
                        this._streetNameOffset = reader.ReadInt64();
                        long pgToCentroid = reader.ReadInt64();
                        long pgToBBox = reader.ReadInt64();
                        int postcodeToIndexStringLength = reader.ReadInt32();
                        int cityMainWordToIndexStringLength = reader.ReadInt32();
                        this._postCodeLength = reader.ReadInt32();
                        int cityNameIdToNameStringLength = reader.ReadInt32();
                        this._streetNameLength = reader.ReadInt32();
                        // Two raw bytes are decoded as ASCII, so a two-letter code is expected;
                        // the plugin lookup on the next line uses this exact string.
                        byte[] countryCodeBytes = reader.ReadBytes(2);
                        this._countryCode = Encoding.ASCII.GetString(countryCodeBytes);
                        this._countryPlugin = this._project.Backend.GetCountryPlugin(_countryCode);
                        // All offsets were read first, so the order in which the indexes are built
                        // here does not need to follow the header order.
                        this._cityTrigramToIndex = new TrigramToNameIdIndex(this, cityTrigramToIndex, BLOCKCODE_CITYTRIGRAM);
                        this._citypartToPostcodeIndex = new PartIdToIntIndex(this, citypartToPostcodeIndex, BLOCKCODE_CITYTOPOSTCODE);
                        this._streetIdToIndex = new StreetIdToIntUniqueIndex(this, streetIdToIndex, BLOCKCODE_STREETIDTOINDEX);
                        this._localStreetIndexToSectionData = new IntToSectionDataIndex(this, localStreetIndexToSectionData, BLOCKCODE_LOCALSTREETTOSECTION);
                        this._pgToCentroid = new PGToPointUniqueIndex(this, pgToCentroid, BLOCKCODE_PGCENTROIDS);
                        this._pgToBBox = new PGToBBoxUniqueIndex(this, pgToBBox, BLOCKCODE_PGBBOXES);
                        // Only the string-keyed indexes receive a string length; the indexes with
                        // structured keys take just offset and block code.
                        this._postcodeToIndex = new StringToIntIndex(this, postcodeToIndex, BLOCKCODE_POSTCODETOINDEX, postcodeToIndexStringLength);
                        this._cityMainWordToIndex = new StringToNameIdIndex(this, cityMainWordToIndex, BLOCKCODE_CITYMAINWORD, cityMainWordToIndexStringLength);
                        this._cityNameIdToName = new NameIdToStringUniqueIndex(this, cityNameIdToName, BLOCKCODE_CITYNAMES, cityNameIdToNameStringLength);
                    }
                }
                // LoadMetadata runs after both the XML and the binary path, and it runs before the
                // cached flag is set.
                LoadMetadata();
                // The flag is set only after everything succeeded. If any read throws, it stays
                // false and the next call attempts the whole load again.
                this._extendedDataCached = true;
            }
            finally
            {
                // Released in finally so that a failed load does not leave the geocoder locked.
                ThreadSync.Exit(this);
            }
        }
        /// <summary>
        /// Initializes data blocks from resource stored in XML
        /// </summary>
        /// <param name="xmlDoc">Xml resource</param>
        private void InitFromXml(XmlDocument xmlDoc)
        {
            //fill the data structures of the instance using datablocks on offsets
            XmlElement geoCoderData = (XmlElement)xmlDoc.SelectSingleNode("/geocoder");
            // As in the binary path, the plugin is resolved from the country code read here.
            this._countryCode = XmlTools.GetStringAttribute(geoCoderData, "countryCode", "DE");
            this._countryPlugin = this._project.Backend.GetCountryPlugin(_countryCode);
            // Only dataBlock children are read. A type that matches no case is skipped silently,
            // and a repeated type overwrites the earlier block.
            XmlNodeList dataBlocks = geoCoderData.SelectNodes("dataBlock");
            foreach (XmlElement entryBlock in dataBlocks)
            {
                switch (XmlTools.GetStringAttribute(entryBlock, "type", ""))
                {
                    case "postcodeIndex":
                        // Offsets are stored as hex strings and converted by HexToOffset. A
                        // missing stringLength attribute becomes 0.
                        this._postcodeToIndex = new StringToIntIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_POSTCODETOINDEX, XmlTools.ParseIntAttribute(entryBlock, "stringLength", 0));
                        break;
                    case "cityMainWordIndex":
                        this._cityMainWordToIndex = new StringToNameIdIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_CITYMAINWORD, XmlTools.ParseIntAttribute(entryBlock, "stringLength", 0));
                        break;
                    case "cityTrigramIndex":
                        this._cityTrigramToIndex = new TrigramToNameIdIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_CITYTRIGRAM);
                        break;
                    case "cityPartPostcodeIndex":
                        this._citypartToPostcodeIndex = new PartIdToIntIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_CITYTOPOSTCODE);
                        break;
                    case "streetIdIndex":
                        this._streetIdToIndex = new StreetIdToIntUniqueIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_STREETIDTOINDEX);
                        break;
                    case "sectionIndex":
                        this._localStreetIndexToSectionData = new IntToSectionDataIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_LOCALSTREETTOSECTION);
                        break;
                    case "postcodes":
                        // Like the binary path, the postcode and street name blocks only record
                        // offset and length, with no index object.
                        this._postCodeOffset = XmlTools.HexToOffset(entryBlock.GetAttribute("offset"));
                        this._postCodeLength = XmlTools.ParseIntAttribute(entryBlock, "stringLength", 0);
                        break;
                    case "cityNameIndex":
                        this._cityNameIdToName = new NameIdToStringUniqueIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_CITYNAMES, XmlTools.ParseIntAttribute(entryBlock, "stringLength", 0));
                        break;
                    case "streetNames":
                        this._streetNameOffset = XmlTools.HexToOffset(entryBlock.GetAttribute("offset"));
                        this._streetNameLength = XmlTools.ParseIntAttribute(entryBlock, "stringLength", 0);
                        break;
                    case "pgCentroidIndex":
                        this._pgToCentroid = new PGToPointUniqueIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_PGCENTROIDS);
                        break;
                    case "pgBBoxIndex":
                        this._pgToBBox = new PGToBBoxUniqueIndex(this, XmlTools.HexToOffset(entryBlock.GetAttribute("offset")), BLOCKCODE_PGBBOXES);
                        break;
                }
            }
        }
        #endregion
        /// <summary>
        /// Country code of geocoder (ISO 3166-1 Alpha 2)
        /// </summary>
        public string CountryCode
        {
            get
            {
                // Each public member repeats this sequence: disposed check, transaction, read
                // lock, lazy load. The exception message names the declaring type.
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction transaction = StartAndGetTransaction(null);
                try
                {
                    // The read lock is taken before the lazy load, so loading happens inside the
                    // transaction.
                    ReadLock(transaction);
                    if (!this._extendedDataCached) LoadExtendedData();
                    return this._countryCode;
                }
                catch
                {
                    // On any exception the transaction is rolled back and the exception rethrown;
                    // CommitTransaction in the finally block still runs on both paths.
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    CommitTransaction();
                }
            }
        }
        /// <summary>
        /// Returns the field as it is without triggering a load, so it is null when read before
        /// LoadExtendedData.
        /// </summary>
        internal ICountryPlugin CountryPlugin { get { return this._countryPlugin; } }
        public bool HasPostcodeFormat(string postCode)
        {
            // Unlike the neighbouring members, this does the lazy load without a disposed check,
            // transaction or read lock.
            if (!this._extendedDataCached) LoadExtendedData();
            return this._countryPlugin.HasPostcodeFormat(postCode);
        }
        /// <summary>
        /// Is the country code of this geocoder supported by the backend the loaded maps were prepared for?
        /// </summary>
        public bool Supported
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                Transaction transaction = StartAndGetTransaction(null);
                try
                {
                    ReadLock(transaction);
                    if (!this._extendedDataCached) LoadExtendedData();
                    // A backend may return a plugin for a different country. Support requires a
                    // plugin and a case-insensitive match, so "de" against "DE" counts as
                    // supported.
                    return this._countryPlugin != null && this._countryPlugin.CountryCode.ToUpperInvariant().Equals(this._countryCode.ToUpperInvariant());
                }
                catch
                {
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    CommitTransaction();
                }
            }
        }
        /// <summary>
        /// Formats an address in country-specific format.
        /// </summary>
        /// <param name="result">Geocoding result holding the address parts</param>
        /// <returns>Address as string</returns>
        public string FormatAddress(GeocodeResult result)
        {
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                if (!this._extendedDataCached) LoadExtendedData();
                // The plugin decides the layout; the result fields are passed in the order
                // postcode, city, district, street, house number.
                return this._countryPlugin.BuildAddress(result.Postcode, result.City, result.District, result.Street, result.HouseNumber);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }
        public string FormatStreetAddress(string streetName, string houseNumber)
        {
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                if (!this._extendedDataCached) LoadExtendedData();
                // Only street and house number are handed to the plugin; city parts are handled by
                // FormatCityAddress.
                return this._countryPlugin.FormatStreet(streetName, houseNumber);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }
        public string FormatCityAddress(string postcode, string cityName, string districtName)
        {
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                if (!this._extendedDataCached) LoadExtendedData();
                // The counterpart of FormatStreetAddress for the postcode, city and district part
                // of an address.
                return this._countryPlugin.FormatCity(postcode, cityName, districtName);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }
        public PlzCityCombi[] GetBestPlzCityCombinations(string postcode, string city)
        {
            if (_disposed) throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                if (!this._extendedDataCached) LoadExtendedData();
                // Normalization happens before the emptiness checks, so input that the plugin
                // normalizes to an empty string counts as missing.
                postcode = this._countryPlugin.NormalizePostcode(postcode);
                city = this._countryPlugin.NormalizeCityName(city);
                // With neither value present there is nothing to match, and the caller gets null,
                // not an empty array.
                if (city.Equals(String.Empty) && postcode.Equals(String.Empty)) return null;
                if (city.Equals(String.Empty))
                {
                    return OnlyPLZ(postcode);
                }
                else if (postcode.Equals(String.Empty))
                {
                    return OnlyCityName(city);
                }
                else if (this._postcodeToIndex.ContainsKey(postcode) == false)
                {
                    return this.CityAndWrongPLZ(postcode, city);
                }
                else
                {
                    return this.PostcodeAndCityname(postcode, city);
                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }
        private PlzCityCombi[] OnlyPLZ(string postcode)
        {
            bool matchGood;
            // An exact postcode key takes this branch; anything else falls through to scoring
            // every known postcode.
            if (_postcodeToIndex.ContainsKey(postcode))
            {
                List<PlzCityCombi> lResA = new List<PlzCityCombi>();
                int pcIndex = _postcodeToIndex.GetValue(postcode);
                // A non-negative city index means the postcode maps directly to a city entry in
                // the name index.
                int cityIndex = this.GetCityIndex(pcIndex);
                if (cityIndex > -1)
                {
                    //Is this a city from the city name index?
                    List<int> parts = _citypartToPostcodeIndex.GetValueList(new PartId(cityIndex, -1));
                    for (int i = 0; i < parts.Count; i++)
                    {
                        lResA.Add(new PlzCityCombi(cityIndex, -1, parts[i], this.GetCityName(new NameId(cityIndex, -1, 0)), GetPostcode(parts[i])));
                    }
                }
                else
                {
                    //find all city indices out of street names
                    List<int> usedCityIndices = new List<int>();
                    // Without a direct city, the cities are collected from streets filed under
                    // this postcode index, keeping each city index once.
                    foreach (KeyValuePair<StreetId, int> kvp in this._streetIdToIndex.GetValuesP(pcIndex))
                    {
                        if (!usedCityIndices.Contains(kvp.Key.CityIndex)) usedCityIndices.Add(kvp.Key.CityIndex);
                    }
                    for (int i = 0; i < usedCityIndices.Count; i++)
                    {
                        lResA.Add(new PlzCityCombi(usedCityIndices[i], -1, pcIndex, this.GetCityName(new NameId(usedCityIndices[i], -1, 0)), postcode));
                    }
                }
                for (int i = 0; i < lResA.Count; i++)
                {
                    // The city text is empty, so only the postcode alignment affects Quality;
                    // matchGood is not used in this method.
                    lResA[i].Quality = GetCombiAlignment("", new NameId(lResA[i].CityIndex, lResA[i].PartIndex, 0), postcode, lResA[i].PostCode, out matchGood);
                }
                if (cityIndex < 0)
                {
                    // A postcode-only entry with city -1 and Quality 100 is added when no direct
                    // city exists, so the postcode itself stays a valid choice.
                    lResA.Add(new PlzCityCombi(-1, -1, pcIndex, "", postcode));
                    lResA[lResA.Count - 1].Quality = 100;
                }
                // Sorts by descending Quality; List.Sort is not stable, so the order among equal
                // qualities is not fixed.
                lResA.Sort((a, b) => { return b.Quality.CompareTo(a.Quality); });
                return lResA.ToArray();
            }
            else
            {
                List<string> values = new List<string>();
                List<int> scores = new List<int>();
                foreach (string val in this._postcodeToIndex.GetKeys())
                {
                    values.Add(val);
                    // GetPostcodeScore is scaled by 100 and truncated, so for example 0.876
                    // becomes 87 and close scores can tie.
                    scores.Add((int)(100 * GetPostcodeScore(val, postcode)));
                }
                string[] valuesArr = values.ToArray();
                int[] scoresArr = scores.ToArray();
                // Sorts the scores ascending and moves the postcodes with them, which is why the
                // loop below walks from the end to take the best postcodes first.
                Array.Sort(scoresArr, valuesArr);
                List<PlzCityCombi> lRes = new List<PlzCityCombi>();
                // The limit of 100 is checked per postcode, not per entry: at 98 entries a
                // postcode with five cities still adds all five, giving 103.
                for (int val = valuesArr.Length - 1; val >= 0 && lRes.Count < 100; val--)
                {
                    int pcIndex = _postcodeToIndex.GetValue(valuesArr[val]);
                    Dictionary<int, bool> usedCityIndices = new Dictionary<int, bool>();
                    foreach (KeyValuePair<StreetId, int> kvp in this._streetIdToIndex.GetValuesP(pcIndex))
                    {
                        if (!usedCityIndices.ContainsKey(kvp.Key.CityIndex)) usedCityIndices.Add(kvp.Key.CityIndex, true);
                    }
                    foreach (int cityIndex in usedCityIndices.Keys)
                    {
                        lRes.Add(new PlzCityCombi(cityIndex, -1, pcIndex, this.GetCityName(new NameId(cityIndex, -1, 0)), valuesArr[val]));
                    }
                }
                // Walks backwards so that RemoveAt does not skip the entry after a removed one;
                // entries with an alignment of 0 or less are dropped.
                for (int val = lRes.Count - 1; val >= 0; val--)
                {
                    int qual = this.GetCombiAlignment("", new NameId(lRes[val].CityIndex, lRes[val].PartIndex, 0), postcode, lRes[val].PostCode, out matchGood);
                    if (qual <= 0) lRes.RemoveAt(val);
                    else lRes[val].Quality = qual;
                }
                lRes.Sort((a, b) => { return b.Quality.CompareTo(a.Quality); });
                return lRes.ToArray();
            }
        }
        private PlzCityCombi[] OnlyCityName(string city)
        {
            // The third NameId component selects the name variant used for display; 1 is chosen
            // when the plugin reports that the input uses the country-specific alphabet, otherwise
            // 0.
            int langNameIndex = this._countryPlugin.UsesCountrySpecificAlphabet(city) ? 1 : 0;
            List<PlzCityCombi> lRes = new List<PlzCityCombi>();
            // Main-word lookups give the strongest candidates. Duplicates across words are removed
            // with a linear Contains check on the list.
            string[] mainWords = this._countryPlugin.GetCityMainWords(city);
            List<NameId> nameIds = new List<NameId>();
            for (int i = 0; i < mainWords.Length; i++)
            {
                foreach (NameId nameId in this._cityMainWordToIndex.GetValues(mainWords[i]))
                {
                    if (!nameIds.Contains(nameId)) nameIds.Add(nameId);
                }
            }
            for (int ni = 0; ni < nameIds.Count; ni++)
            {
                List<int> poCombis = _citypartToPostcodeIndex.GetValueList(new PartId(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex));
                PlzCityCombi pct;
                // A name with exactly one postcode gets it filled in. With zero or several
                // postcodes the entry carries postcode index -1 and a null postcode.
                if (poCombis.Count == 1) pct = new PlzCityCombi(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex, poCombis[0], GetCityAndDistrictName(new NameId(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex, langNameIndex)), this.GetPostcode(poCombis[0]));
                else pct = new PlzCityCombi(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex, -1, GetCityAndDistrictName(new NameId(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex, langNameIndex)), null);
                if (!lRes.Contains(pct)) lRes.Add(pct);
            }
            {
                // The entries up to this count came from main words and receive a bonus when
                // scored; the trigram hits appended later do not.
                int startHigh = lRes.Count;
                Dictionary<NameId, int> lHits = new Dictionary<NameId, int>();
                // A sliding three-character window: "berlin" gives "ber", "erl", "rli", "lin",
                // four lookups. Input shorter than three characters gives none, so only main-word
                // hits remain.
                for (int i = 0; i + 2 < city.Length; i++)
                {
                    string part = city.Substring(i, 3);
                    foreach (NameId nameId in this._cityTrigramToIndex.GetValues(part))
                    {
                        if (lHits.ContainsKey(nameId)) lHits[nameId]++;
                        else lHits.Add(nameId, 1);
                    }
                }
                NameId[] keys = new NameId[lHits.Count];
                int[] vals = new int[lHits.Count];
                {
                    int n = 0;
                    foreach (KeyValuePair<NameId, int> kvp in lHits)
                    {
                        keys[n] = kvp.Key;
                        vals[n] = kvp.Value;
                        n++;
                    }
                }
                // Sorts ascending by hit count and then reverses only the keys, so keys runs from
                // most to fewest hits; vals is not read afterwards.
                Array.Sort(vals, keys);
                Array.Reverse(keys);
                // At most 100 trigram candidates are considered. Entries equal to an existing
                // main-word entry are not added a second time.
                for (int i = 0; i < keys.Length && i < 100; i++)
                {
                    List<int> poCombis = _citypartToPostcodeIndex.GetValueList(new PartId(keys[i].ObjectIndex, keys[i].PartIndex));
                    PlzCityCombi pct;
                    if (poCombis.Count == 1) pct = new PlzCityCombi(keys[i].ObjectIndex, keys[i].PartIndex, poCombis[0], GetCityAndDistrictName(new NameId(keys[i].ObjectIndex, keys[i].PartIndex, langNameIndex)), this.GetPostcode(poCombis[0]));
                    else pct = new PlzCityCombi(keys[i].ObjectIndex, keys[i].PartIndex, -1, GetCityAndDistrictName(new NameId(keys[i].ObjectIndex, keys[i].PartIndex, langNameIndex)), null);
                    if (!lRes.Contains(pct)) lRes.Add(pct);
                }
                // With no candidate from either source the method returns null, not an empty
                // array.
                if (lRes.Count > 0)
                {
                    bool matchGood;
                    for (int i = lRes.Count - 1; i >= 0; i--)
                    {
                        // Main-word hits score 25 above plain alignment, or 30 when the input
                        // equals one of the city's normalized names. This keeps them above
                        // trigram-only hits of equal alignment.
                        if (i < startHigh)
                        {
                            //Is there an exact match in one of the names? Then that name is much better
                            bool exactGood = false;
                            if (lRes[i].PartIndex == -1)
                            {
                                // Tries name variants 0, 1, 2 and so on until the name index has
                                // no entry for the next one; this is only done for whole-city
                                // entries (part -1).
                                for (int k = 0; this._cityNameIdToName.ContainsKey(new NameId(lRes[i].CityIndex, -1, k)); k++)
                                {
                                    if (GetNormalizedCityName(new NameId(lRes[i].CityIndex, -1, k)).Equals(city))
                                    {
                                        exactGood = true;
                                        break;
                                    }
                                }
                            }
                            if (exactGood) lRes[i].Quality = 30 + this.GetCombiAlignment(city, new NameId(lRes[i].CityIndex, lRes[i].PartIndex, 0), "", lRes[i].PostCode, out matchGood);
                            else lRes[i].Quality = 25 + this.GetCombiAlignment(city, new NameId(lRes[i].CityIndex, lRes[i].PartIndex, 0), "", lRes[i].PostCode, out matchGood);
                        }
                        else lRes[i].Quality = this.GetCombiAlignment(city, new NameId(lRes[i].CityIndex, lRes[i].PartIndex, 0), "", lRes[i].PostCode, out matchGood);
                        // When the alignment reports no good match, the entry is widened to the
                        // whole city (part -1) with the same postcode and keeps its Quality.
                        if (!matchGood)
                        {
                            PlzCityCombi pct = new PlzCityCombi(lRes[i].CityIndex, -1, lRes[i].PostcodeIndex, GetCityName(new NameId(lRes[i].CityIndex, -1, langNameIndex)), lRes[i].PostCode);
                            pct.Quality = lRes[i].Quality;
                            // If that whole-city entry is already in the list, this one is removed
                            // instead of creating a duplicate. Walking backwards makes the removal
                            // safe.
                            if (!lRes.Contains(pct)) lRes[i] = pct; else lRes.RemoveAt(i);
                        }
                    }
                    lRes.Sort((a, b) => { return b.Quality.CompareTo(a.Quality); });
                    return lRes.ToArray();
                }
                else return null;
            }
        }
        private PlzCityCombi[] CityAndWrongPLZ(string postcode, string city)
        {
            // The same display-name choice as in OnlyCityName; the input postcode is known not to
            // be an index key here.
            int langNameIndex = this._countryPlugin.UsesCountrySpecificAlphabet(city) ? 1 : 0;
            List<PlzCityCombi> lRes = new List<PlzCityCombi>();
            string[] mainWords = this._countryPlugin.GetCityMainWords(city);
            List<NameId> nameIds = new List<NameId>();
            for (int i = 0; i < mainWords.Length; i++)
            {
                foreach (NameId nameId in this._cityMainWordToIndex.GetValues(mainWords[i]))
                {
                    if (!nameIds.Contains(nameId)) nameIds.Add(nameId);
                }
            }
            for (int ni = 0; ni < nameIds.Count; ni++)
            {
                // Unlike OnlyCityName, every postcode of each main-word match becomes its own
                // entry, so the wrong postcode can be compared against each of them.
                List<int> poCombis = this._citypartToPostcodeIndex.GetValueList(new PartId(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex));
                for (int poi = 0; poi < poCombis.Count; poi++)
                {
                    PlzCityCombi pct = new PlzCityCombi(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex, poCombis[poi], GetCityAndDistrictName(new NameId(nameIds[ni].ObjectIndex, nameIds[ni].PartIndex, langNameIndex)), this.GetPostcode(poCombis[poi]));
                    if (!lRes.Contains(pct)) lRes.Add(pct);
                }
            }
            {
                Dictionary<NameId, int> lHits = new Dictionary<NameId, int>();
                // Builds the same three-character hit counts as OnlyCityName; input of fewer than
                // three characters adds no trigram candidates.
                for (int i = 0; i + 2 < city.Length; i++)
                {
                    string part = city.Substring(i, 3);
                    foreach (NameId nameId in this._cityTrigramToIndex.GetValues(part))
                    {
                        if (lHits.ContainsKey(nameId)) lHits[nameId]++;
                        else lHits.Add(nameId, 1);
                    }
                }
                PartId[] keys = new PartId[lHits.Count];
                int[] vals = new int[lHits.Count];
                {
                    int n = 0;
                    foreach (NameId key in lHits.Keys)
                    {
                        // The candidate is reduced to city and part, because the postcode lookup
                        // below uses a PartId.
                        keys[n] = new PartId(key.ObjectIndex, key.PartIndex);
                        int newScore = lHits[key];
                        // GetCityTrigramScore may change the raw hit count through the ref
                        // parameter; the value after the call is the one used for ranking.
                        this.GetCityTrigramScore(keys[n], city, ref newScore);
                        vals[n] = newScore;
                        n++;
                    }
                }
                // Ascending sort, so the loop below takes candidates from the end and keeps at
                // most the 100 best scores.
                Array.Sort(vals, keys);
                List<PartId> bestKeys = new List<PartId>();
                List<int> bestVals = new List<int>();
                bestKeys.Capacity = Math.Min(vals.Length, 100);
                bestVals.Capacity = Math.Min(vals.Length, 100);
                for (int i = vals.Length - 1; i >= 0 && bestKeys.Count < 100; i--)
                {
                    bestKeys.Add(keys[i]);
                    bestVals.Add(vals[i]);
                }
                for (int i = 0; i < bestKeys.Count; i++)
                {
                    // Every postcode of each of these candidates is added, so a few candidates can
                    // add many entries.
                    List<int> poCombis = _citypartToPostcodeIndex.GetValueList(bestKeys[i]);
                    for (int poi = 0; poi < poCombis.Count; poi++)
                    {
                        PlzCityCombi pct = new PlzCityCombi(bestKeys[i].CityIndex, bestKeys[i].PartIndex, poCombis[poi], GetCityAndDistrictName(new NameId(bestKeys[i].CityIndex, bestKeys[i].PartIndex, langNameIndex)), this.GetPostcode(poCombis[poi]));
                        if (!lRes.Contains(pct)) lRes.Add(pct);
                    }
                }
                if (lRes.Count > 0)
                {
                    bool matchGood;
                    for (int i = lRes.Count - 1; i >= 0; i--)
                    {
                        // Here both the city and the entered postcode go into the alignment, so a
                        // candidate postcode close to the wrong input scores higher. No main-word
                        // bonus is added.
                        lRes[i].Quality = GetCombiAlignment(city, new NameId(lRes[i].CityIndex, lRes[i].PartIndex, 0), postcode, lRes[i].PostCode, out matchGood);
                        if (!matchGood)
                        {
                            PlzCityCombi pct = new PlzCityCombi(lRes[i].CityIndex, -1, lRes[i].PostcodeIndex, GetCityName(new NameId(lRes[i].CityIndex, -1, langNameIndex)), lRes[i].PostCode);
                            pct.Quality = lRes[i].Quality;
                            // As in OnlyCityName, a weak match falls back to the whole city with
                            // the same postcode, or is removed when that entry already exists.
                            if (!lRes.Contains(pct)) lRes[i] = pct; else lRes.RemoveAt(i);
                        }
                    }
                    lRes.Sort((a, b) => { return b.Quality.CompareTo(a.Quality); });
                    return lRes.ToArray();
                }
                else return null;
            }
        }
    }
}
