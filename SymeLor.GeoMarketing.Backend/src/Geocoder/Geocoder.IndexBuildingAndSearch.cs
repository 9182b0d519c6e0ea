/*
 * Builds the name indexes used for geocoding from street records, and scores free-text city and
 * street input against them. On the build side, ProcessSide is called once per street side. It
 * fills caller-owned dictionaries with sequential indexes for street names, city codes and
 * aliases, districts and postcodes, along with city trigrams and main words, and it widens the
 * running maximum byte-length counters. It then stores a house-number section under a sequential
 * local street index, while AddObjectGeometry accumulates bounding boxes and endpoint centroids
 * per postcode/city/part key. The InvertList and CreateFlatSortedList helpers turn those
 * dictionaries into id-ordered or key-ordered arrays and lists. On the search side, city
 * candidates come from trigram counts and main words, GetCityScore tries word rotations and
 * pairings under a deadline, and SearchStreet splits input into street and house-number readings
 * before scoring each street of one exact postcode/city/part.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public partial class Geocoder : ProjectMember, IGeocoder
    {
        /// <summary>
        /// Orders two strings by their first three characters only, as produced by GetTrigramBytes.
        /// For example, "ab" against "abc" compares bytes [a,b,0] with [a,b,c], and since 0 is less
        /// than 'c' the result is negative.
        /// </summary>
        internal static int TrigramCompare(string a, string b)
        {
            byte[] bytesA = GetTrigramBytes(a);
            byte[] bytesB = GetTrigramBytes(b);
            for (int i = 0; i < 3; i++)
            {
                if (bytesA[i] != bytesB[i])
                {
                    return bytesA[i].CompareTo(bytesB[i]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Strings shorter than three chars leave the remaining bytes at 0, so they sort before any
        /// longer string with the same prefix. The cast keeps only the low byte of each char.
        /// </summary>
        internal static byte[] GetTrigramBytes(string s)
        {
            byte[] a = new byte[3];
            if (s.Length > 0)
            {
                a[0] = (byte)s[0];
                if (s.Length > 1)
                {
                    a[1] = (byte)s[1];
                    if (s.Length > 2)
                    {
                        a[2] = (byte)s[2];
                    }
                }
            }
            return a;
        }

        /// <summary>
        /// Registers one object's geometry under each coarser key that its PG supports. With a
        /// postcode it adds the full key when a part is known, then postcode+city and postcode
        /// only. With a city it adds city+part when a part is known, then city only. geoObject is
        /// passed by ref, so the first Exact call loads the points and later calls reuse them.
        /// </summary>
        private static void AddObjectGeometry(Dictionary<int, Layer> layers, long extendedObjectId, PG pg, ref Point[] geoObject, Dictionary<PG, BoundingBox> areaBBoxes, Dictionary<PG, CentroidHelper> areaCentroids)
        {
            PG newPg;
            if (pg.PostcodeIndex >= 0)
            {
                if (pg.CityIndex >= 0)
                {
                    if (pg.PartIndex >= 0)
                    {
                        AddObjectGeometry_Exact(layers, extendedObjectId, pg, ref geoObject, areaBBoxes, areaCentroids);
                    }
                    // add postcode-city only query
                    newPg = pg;
                    newPg.PartIndex = -1;
                    AddObjectGeometry_Exact(layers, extendedObjectId, newPg, ref geoObject, areaBBoxes, areaCentroids);
                }
                // add postcode only query
                newPg = pg;
                newPg.CityIndex = -1;
                newPg.PartIndex = -1;
                AddObjectGeometry_Exact(layers, extendedObjectId, newPg, ref geoObject, areaBBoxes, areaCentroids);
            }
            if (pg.CityIndex >= 0)
            {
                // add city part-city query
                // add city query
                newPg = pg;
                newPg.PostcodeIndex = -1;
                if (pg.PartIndex >= 0)
                {
                    AddObjectGeometry_Exact(layers, extendedObjectId, newPg, ref geoObject, areaBBoxes, areaCentroids);
                }
                newPg.PartIndex = -1;
                AddObjectGeometry_Exact(layers, extendedObjectId, newPg, ref geoObject, areaBBoxes, areaCentroids);
            }
        }

        /// <summary>
        /// Adds one geometry to the box and centroid accumulators stored under a single PG key.
        /// </summary>
        private static void AddObjectGeometry_Exact(Dictionary<int, Layer> layers, long extendedObjectId, PG pg, ref Point[] geoObject, Dictionary<PG, BoundingBox> areaBBoxes, Dictionary<PG, CentroidHelper> areaCentroids)
        {
            try
            {
                int objClassId, objIndex;
                // A null geoObject means nothing has been loaded yet. The high 32 bits of the id
                // select the layer and the low 32 bits select the object, so (7L << 32) | 42 reads
                // object 42 from layer 7. Only the first coordinate array of the object is used.
                if (geoObject == null)
                {
                    objClassId = (int)(extendedObjectId >> 32);
                    objIndex = (int)extendedObjectId;
                    geoObject = layers[objClassId].GetGeoObject_Unsorted_Impl(objIndex).GetCoords()[0];
                }
                BoundingBox geoBBox = new BoundingBox(geoObject);
                if (areaBBoxes.ContainsKey(pg))
                {
                    geoBBox.Merge(areaBBoxes[pg]);
                }
                areaBBoxes[pg] = geoBBox;

                CentroidHelper helper = new CentroidHelper();
                if (areaCentroids.ContainsKey(pg))
                {
                    helper = areaCentroids[pg];
                }
                // Only the first and last points are summed and Count grows by 2, so the centroid
                // is the mean of all stored line endpoints rather than of every vertex.
                helper.PointSum = new PointD(helper.PointSum.X + geoObject[0].X + geoObject[geoObject.Length - 1].X, helper.PointSum.Y + geoObject[0].Y + geoObject[geoObject.Length - 1].Y);
                helper.Count += 2;
                // The updated helper is written back so the dictionary holds the new sums.
                areaCentroids[pg] = helper;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns name→index into an array ordered by index. When indexes are 0..n-1 as assigned by
        /// the Register methods, position equals index, so {"b":0,"a":1} gives ["b","a"].
        /// </summary>
        private static string[] InvertList(Dictionary<string, int> nameDict)
        {
            string[] names = new string[nameDict.Count];
            int[] nids = new int[nameDict.Count];
            nameDict.Keys.CopyTo(names, 0);
            nameDict.Values.CopyTo(nids, 0);
            Array.Sort(nids, names);
            return names;
        }

        /// <summary>
        /// Same inversion as above, but ordered by the NameId's own comparison instead of an int.
        /// </summary>
        private static string[] InvertList(Dictionary<string, NameId> nameDict)
        {
            string[] names = new string[nameDict.Count];
            NameId[] nids = new NameId[nameDict.Count];
            nameDict.Keys.CopyTo(names, 0);
            nameDict.Values.CopyTo(nids, 0);
            Array.Sort(nids, names);
            return names;
        }

        /// <summary>
        /// Flattens name→ids into one (id, name) pair per id, sorted by id and then by name. A name
        /// listed under several ids appears once for each.
        /// </summary>
        internal static List<KeyValuePair<NameId, string>> InvertIndex(Dictionary<string, List<NameId>> nameDict)
        {
            List<KeyValuePair<NameId, string>> result = new List<KeyValuePair<NameId, string>>();
            foreach (KeyValuePair<string, List<NameId>> kvp in nameDict)
            {
                foreach (NameId nid in kvp.Value)
                {
                    result.Add(new KeyValuePair<NameId, string>(nid, kvp.Key));
                }
            }
            result.Sort(new Comparison<KeyValuePair<NameId, string>>(CompareNidStringKvp));
            return result;
        }

        private static int CompareNidStringKvp(KeyValuePair<NameId, string> a, KeyValuePair<NameId, string> b)
        {
            int cmpNid = a.Key.CompareTo(b.Key);
            if (cmpNid != 0)
            {
                return cmpNid;
            }
            // string.CompareTo compares using the current culture, so ties on the id are broken
            // culture-sensitively.
            return a.Value.CompareTo(b.Value);
        }

        /// <summary>
        /// Repeats each name once per id in its list, then orders all names by id. Array.Sort is
        /// not stable, so names that share an id come out in no fixed order.
        /// </summary>
        private static string[] InvertList(Dictionary<string, List<int>> nameDict)
        {
            List<string> names = new List<string>();
            List<int> nids = new List<int>();
            foreach (KeyValuePair<string, List<int>> kvp in nameDict)
            {
                foreach (int nid in kvp.Value)
                {
                    names.Add(kvp.Key);
                    nids.Add(nid);
                }
            }
            string[] res = names.ToArray();
            int[] cmp = nids.ToArray();
            Array.Sort(cmp, res);
            return res;
        }

        /// <summary>
        /// Collects, for each (city, part) pair found in the street ids, the distinct postcode
        /// indexes it occurs with. The Contains check keeps each postcode once per pair.
        /// </summary>
        private static ICollection<KeyValuePair<PartId, int>> BuildCityToPostcode(SortedDictionary<StreetId, int> streetIds)
        {
            Dictionary<PartId, List<int>> duplicateMap = new Dictionary<PartId, List<int>>();
            foreach (StreetId sid in streetIds.Keys)
            {
                PartId pid = new PartId(sid.CityIndex, sid.PartIndex);
                if (!duplicateMap.ContainsKey(pid))
                {
                    duplicateMap[pid] = new List<int>();
                }
                List<int> duplicates = duplicateMap[pid];
                if (!duplicates.Contains(sid.PostcodeIndex))
                {
                    duplicates.Add(sid.PostcodeIndex);
                }
            }
            return new FlatCollection<PartId, int>(duplicateMap, null);
        }

        /// <summary>
        /// Sorts the entries by normalized key, and the output pairs carry the normalized key.
        /// Values are still fetched with the original key, so two keys that normalize to the same
        /// text both remain as separate entries.
        /// </summary>
        private static List<KeyValuePair<string, V>> CreateFlatSortedList<V>(Dictionary<string, V> input, NormalizeDelegate normalize)
        {
            List<KeyValuePair<string, V>> result = new List<KeyValuePair<string, V>>();

            string[] keys = new string[input.Count];
            string[] normalizedKeys = new string[keys.Length];
            input.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                normalizedKeys[i] = normalize(keys[i]);
            }
            Array.Sort(normalizedKeys, keys);
            for (int i = 0; i < keys.Length; i++)
            {
                string normalizedKey = normalizedKeys[i];
                V value = input[keys[i]];
                result.Add(new KeyValuePair<string, V>(normalizedKey, value));
            }
            return result;
        }
        /// <summary>
        /// Orders the entries by the default comparer of K, which must be comparable or Array.Sort
        /// throws.
        /// </summary>
        private static List<KeyValuePair<K, V>> CreateFlatSortedList<K, V>(IDictionary <K, V> input)
        {
            List<KeyValuePair<K, V>> result = new List<KeyValuePair<K, V>>();

            K[] keys = new K[input.Count];
            input.Keys.CopyTo(keys, 0);
            Array.Sort(keys);           
            for (int i = 0; i < keys.Length; i++)
            {
                K key = keys[i];
                V value = input[keys[i]];
                result.Add(new KeyValuePair<K, V>(key, value));
            }
            return result;
        }

        /// <summary>
        /// Indexes one side of a street record and returns the PG it belongs to. Every name is
        /// registered at most once, because the dictionaries are checked before registering. The
        /// ref counters only grow, tracking the widest UTF-8 byte lengths seen.
        /// </summary>
        private PG ProcessSide(string streetName,
                               string cityCode, List<string> cityNameList, string cityDistrictName,
                               string postcode, HouseNumberOrder houseNumStruct, string fromNum, string toNum, bool isRightSide,
                               long extendedObjectIndex,
                               Dictionary<string, int> cityCodes, Dictionary<string, List<NameId>> cityNames,
                               Dictionary<string, int> postcodeNames, Dictionary<string, int> streetNames,
                               Dictionary<string, List<NameId>> cityTrigrams, Dictionary<PairOf<int>, bool> cityPostcodePairs, 
                               SortedDictionary<StreetId, int> streetIds, CachedBTree<int, SectionData> sections,
                               Dictionary<string, List<NameId>> mainWords,
                               ref int cityLength, ref int postcodeLength, ref int streetLength, ref int normalizedPostcodeLength, ref int normalizedStreetLength, ref int mainWordLength,
                               Dictionary<int, int> cityDistrictCounts)
        {
            // The postcode is normalized before lookup, so variant spellings that normalize alike
            // share one postcode index.
            postcode = _countryPlugin.NormalizePostcode(postcode);
            if (!streetNames.ContainsKey(streetName))
            {
                RegisterStreetName(streetName, streetNames, ref streetLength, ref normalizedStreetLength);
            }

            int streetIndex = streetNames[streetName];
            // City aliases are registered only the first time a city code is seen. Alias i is
            // stored with NameId(city, -1, i), and later records with the same code do not add new
            // aliases.
            if (!cityCodes.ContainsKey(cityCode))
            {
                for (int i = 0; i < cityNameList.Count; i++)
                {
                    RegisterCityName(cityCode, cityCodes, cityNameList[i], i, cityNames, cityTrigrams, mainWords, ref cityLength, ref mainWordLength);
                }
            }
            int cityIndex = cityCodes[cityCode];
            int partIndex = -1;
            // A district is indexed only when it is non-empty and is not already one of the city's
            // own names. Otherwise partIndex stays -1 and the street belongs to the city as a
            // whole.
            if (cityDistrictName != null && !cityDistrictName.Equals(string.Empty) && !cityNameList.Contains(cityDistrictName))
            {
                partIndex = RegisterCityDistrictName(cityIndex, cityDistrictName, cityNames, cityTrigrams, mainWords, ref cityLength, ref mainWordLength, cityDistrictCounts);
            }

            if (!postcodeNames.ContainsKey(postcode))
            {
                RegisterPostcode(postcodeNames, postcode, ref postcodeLength, ref normalizedPostcodeLength);
            }
            int postcodeIndex = postcodeNames[postcode];
            // The key (postcode, city, part, street name) gets its own sequential local index,
            // which also keys the house-number sections.
            StreetId sid = new StreetId(postcodeIndex, cityIndex, partIndex, streetIndex);
            if (!streetIds.ContainsKey(sid))
            {
                RegisterStreetId(streetIds, sid);
            }
            int localStreetIndex = streetIds[sid];
            AddRecord(localStreetIndex, houseNumStruct, fromNum, toNum, isRightSide, extendedObjectIndex, sections);
            return new PG() { CityIndex = cityIndex, PostcodeIndex = postcodeIndex, PartIndex = partIndex };
        }

        /// <summary>
        /// Returns the part index of a district within one city, reusing an existing index when the
        /// same name is already registered for this city with a part index of 0 or more. New
        /// districts are numbered per city from cityDistrictCounts. For example, a city that
        /// already has 2 districts gives the new one index 2 and its count becomes 3.
        /// </summary>
        private int RegisterCityDistrictName(int cityIndex, string cityDistrictName,
                                             Dictionary<string, List<NameId>> cityNames,
                                             Dictionary<string, List<NameId>> cityTrigrams,
                                             Dictionary<string, List<NameId>> mainWords,
                                             ref int cityLength, ref int mainWordLength,
                                             Dictionary<int, int> cityDistrictCounts)
        {
            if (cityNames.ContainsKey(cityDistrictName))
            {
                foreach (NameId nid in cityNames[cityDistrictName])
                {
                    if (nid.ObjectIndex == cityIndex)
                    {
                        if (nid.PartIndex >= 0)
                        {
                            return nid.PartIndex;
                        }
                    }
                }
            }

            int districtIndex = 0;
            if (cityDistrictCounts.ContainsKey(cityIndex))
            {
                districtIndex = cityDistrictCounts[cityIndex];
            }

            // cityLength is widened only when the name is new to cityNames, since an existing
            // entry was already measured.
            if (!cityNames.ContainsKey(cityDistrictName))
            {
                cityLength = Math.Max(cityLength, Encoding.UTF8.GetByteCount(cityDistrictName));
                cityNames[cityDistrictName] = new List<NameId>();
            }
            // The district is stored under alias slot 0 in the name list, the trigrams and the
            // main-word index alike, so lookups can find it in the same way as a city name.
            cityNames[cityDistrictName].Add(new NameId(cityIndex, districtIndex, 0));
            string normalizedCityDistrictName = _countryPlugin.NormalizeCityName(cityDistrictName);
            AddTrigrams(cityTrigrams, normalizedCityDistrictName, new NameId(cityIndex, districtIndex, 0));
            string[] mWords = _countryPlugin.GetCityMainWords(cityDistrictName);
            for (int i = 0; i < mWords.Length; i++)
            {
                mainWordLength = Math.Max(mainWordLength, Encoding.UTF8.GetByteCount(mWords[i]));
                if (!mainWords.ContainsKey(mWords[i]))
                {
                    mainWords[mWords[i]] = new List<NameId>();
                }
                mainWords[mWords[i]].Add(new NameId(cityIndex, districtIndex, 0));
            }


            cityDistrictCounts[cityIndex] = districtIndex + 1;

            return districtIndex;
        }

        private void RegisterStreetName(string streetName,
                                        Dictionary<string, int> streetNames,
                                        ref int streetLength, ref int normalizedStreetLength)
        {
            // The next index equals the current count, so street names are numbered 0, 1, 2… in
            // first-seen order.
            int streetIndex = streetNames.Count;
            streetNames[streetName] = streetIndex;
            streetLength = Math.Max(streetLength, Encoding.UTF8.GetByteCount(streetName));
            string normalizedStreetName = _countryPlugin.NormalizeStreetName(streetName);
            normalizedStreetLength = Math.Max(normalizedStreetLength, Encoding.UTF8.GetByteCount(normalizedStreetName));
        }

        /// <summary>
        /// Adds one alias of a city. The first alias of a new code takes the next city index, and
        /// later aliases of that code reuse it. The name is also indexed by the trigrams of its
        /// normalized form and by the plugin's main words.
        /// </summary>
        private void RegisterCityName(string cityCode, Dictionary<string, int> cityCodes,
                                      string cityName, int index, 
                                      Dictionary<string, List<NameId>> cityNames,
                                      Dictionary<string, List<NameId>> cityTrigrams,
                                      Dictionary<string, List<NameId>> mainWords,
                                      ref int cityLength, ref int mainWordLength)
        {
            int cityIndex = cityCodes.Count;
            if (cityCodes.ContainsKey(cityCode))
            {
                cityIndex = cityCodes[cityCode];
            }
            else
            {
                cityCodes[cityCode] = cityIndex;
            }

            if (!cityNames.ContainsKey(cityName))
            {
                cityNames[cityName] = new List<NameId>();
            }
            cityNames[cityName].Add(new NameId(cityIndex, -1, index));
            cityLength = Math.Max(cityLength, Encoding.UTF8.GetByteCount(cityName));
            string normalizedCityName = _countryPlugin.NormalizeCityName(cityName);
            AddTrigrams(cityTrigrams, normalizedCityName, new NameId(cityIndex, -1, index));
            string[] mWords = _countryPlugin.GetCityMainWords(cityName);
            for (int i = 0; i < mWords.Length; i++)
            {
                mainWordLength = Math.Max(mainWordLength, Encoding.UTF8.GetByteCount(mWords[i]));
                if (!mainWords.ContainsKey(mWords[i]))
                {
                    mainWords[mWords[i]] = new List<NameId>();
                }
                mainWords[mWords[i]].Add(new NameId(cityIndex, -1, index));
            }
        }

        /// <summary>
        /// Indexes a name under each 3-char window of the name with a leading space, so " rom"
        /// yields " ro" and "rom". A name with fewer than 2 chars yields no trigram at all.
        /// </summary>
        private void AddTrigrams(Dictionary<string, List<NameId>> trigrams, string name, NameId nid)
        {
            string padName = " " + name;
            const int trigramLen = 3;
            for (int i = 0; i < padName.Length - trigramLen + 1; i++)
            {
                string trigram = padName.Substring(i, trigramLen);
                List<NameId> trigramList = null;
                if (!trigrams.ContainsKey(trigram))
                {
                    trigramList = new List<NameId>();
                    trigrams[trigram] = trigramList;
                }
                else
                {
                    trigramList = trigrams[trigram];
                }
                // A repeated trigram within one name appears consecutively for the same nid, so
                // checking only the last entry is enough to add it once. In " anana", the second
                // "ana" is skipped.
                if (trigramList.Count != 0 && trigramList[trigramList.Count - 1].Equals(nid))
                {
                    continue;
                }
                trigramList.Add(nid);
            }
        }

        /// <summary>
        /// The postcode is indexed in first-seen order. Its raw length is counted in UTF-8 bytes,
        /// while the normalized length is counted in chars.
        /// </summary>
        private void RegisterPostcode(Dictionary<string, int> postcodeNames, string postcode, ref int postcodeLength, ref int normalizedPostcodeLength)
        {
            int postcodeIndex = postcodeNames.Count;
            postcodeNames[postcode] = postcodeIndex;
            postcodeLength = Math.Max(postcodeLength, Encoding.UTF8.GetByteCount(postcode));
            normalizedPostcodeLength = Math.Max(normalizedPostcodeLength, _countryPlugin.NormalizePostcode(postcode).Length);
        }

        /// <summary>
        /// Local street indexes follow insertion order, not the sorted key order of the dictionary.
        /// </summary>
        private void RegisterStreetId(SortedDictionary<StreetId, int> streetIds, StreetId sid)
        {
            int localStreetIndex = streetIds.Count;
            streetIds[sid] = localStreetIndex;
        }

        /// <summary>
        /// Stores the house-number section of one street side under its local street index.
        /// </summary>
        private void AddRecord(int localStreetIndex, HouseNumberOrder houseNumStruct, string fromNum, string toNum, bool isRightSide, long extendedObjectIndex, CachedBTree<int, SectionData> sections)
        {
            // An order value of NoHouseNumbers or 0 means the record carries no numbers. It is
            // stored as a placeholder with -1 numbers and '\0' letters, and only when the street
            // has no section yet, so a numbered range already stored is kept.
            if (houseNumStruct == HouseNumberOrder.NoHouseNumbers || (byte)houseNumStruct == 0)
            {
                // do not overwrite full house number range
                if (!sections.ContainsKey(localStreetIndex))
                {
                    SectionData newSection = new SectionData();
                    newSection.IsRightSide = isRightSide;
                    newSection.ObjectId = extendedObjectIndex;
                    newSection.OrderInfo = houseNumStruct;
                    newSection.StartNumber = -1;
                    newSection.EndNumber = -1;
                    newSection.StartLetter = '\0';
                    newSection.EndLetter = '\0';
                    sections.Insert(localStreetIndex, newSection);
                }
            }
            else
            {
                SectionData section = new SectionData();
                section.IsRightSide = isRightSide;
                section.ObjectId = extendedObjectIndex;
                section.OrderInfo = houseNumStruct;
                // From and to numbers are lowercased before parsing. The last argument tells the
                // plugin whether the value is the end of the range (true) or the start (false).
                _countryPlugin.FormatTomTomHouseNumber(fromNum.ToLower(), out section.StartNumber, out section.StartLetter, false);
                _countryPlugin.FormatTomTomHouseNumber(toNum.ToLower(), out section.EndNumber, out section.EndLetter, true);
                bool ex;
                // An existing placeholder without numbers is replaced by this numbered section
                // before the insert.
                SectionData existing = sections.Search(localStreetIndex, out ex);
                if (ex)
                {
                    if ((existing.OrderInfo == HouseNumberOrder.NoHouseNumbers || (byte)(existing.OrderInfo) == 0))
                    {
                        //override section with no housenumbers on either side
                        sections.Replace(localStreetIndex, section);
                    }
                }
                sections.Insert(localStreetIndex, section);
            }
        }

        /// <summary>
        /// Copies the main-word matches into a new list, so the caller gets a collection it can
        /// change without touching the index.
        /// </summary>
        internal ICollection<NameId> GetMainWordCandidates(string word)
        {
            List<NameId> nameIds = new List<NameId>();
            foreach (NameId nid in _cityMainWordToIndex.GetValues(word))
            {
                nameIds.Add(nid);
            }
            return nameIds;
        }

        /// <summary>
        /// Ranks city names by how many trigrams of the word they share, using the same
        /// leading-space padding as AddTrigrams. For "rom", a name indexed under both " ro" and
        /// "rom" scores 2. An empty word yields no candidates.
        /// </summary>
        internal ICollection<NameId> GetTrigramCandidates(string word)
        {
            string padWord = " " + word;
            Dictionary<NameId, int> cityCandidates = new Dictionary<NameId, int>();
            for (int i = 2; i < padWord.Length; i++)
            {
                string trigram = padWord.Substring(i - 2, 3);
                foreach (NameId cityId in _cityTrigramToIndex.GetValues(trigram))
                {
                    if (cityCandidates.ContainsKey(cityId))
                    {
                        cityCandidates[cityId] = cityCandidates[cityId] + 1;
                    }
                    else
                    {
                        cityCandidates[cityId] = 1;
                    }
                }
            }
            NameId[] cities = new NameId[cityCandidates.Count];
            cityCandidates.Keys.CopyTo(cities, 0);
            int[] rating = new int[cityCandidates.Count];
            cityCandidates.Values.CopyTo(rating, 0);
            // Sorting by count ascending and then reversing puts the most hits first. The order
            // among equal counts is not fixed.
            Array.Sort(rating, cities);
            Array.Reverse(cities);
            return cities;
        }

        /// <summary>
        /// Yields each right rotation of the input. For [a,b,c], the rotation for i=1 is [c,a,b].
        /// All rotations after a single-word input reuse one array that is overwritten on each
        /// step, so each one must be used before the next is requested.
        /// </summary>
        private IEnumerable<string[]> Rotate(string[] input)
        {
            if (input != null && input.Length > 0)
            {
                if (input.Length == 1)
                {
                    yield return input;
                }
                else
                {
                    string[] output = new string[input.Length]; 
                    for (int i = 0; i < input.Length; i++)
                    {
                        Array.Copy(input, 0, output, i, output.Length - i);
                        Array.Copy(input, input.Length - i, output, 0, i);
                        yield return output;
                    }
                }
            }
        }

        /// <summary>
        /// Scores how well testValue matches a city name (origValue) from 0 to 100. Identical text
        /// gives 100 at once, and a name with more than MAX_GOTO_CITY_PARTS words gives 0.
        /// Otherwise it keeps the best score over every rotation of the test words and every
        /// pairing from Combine, stopping at 100 or once breakTime passes.
        /// </summary>
        internal int GetCityScore(string origValue, string testValue, string[] origMainWords, string[] testMainWords, int minQuality, DateTime breakTime)
        {
            if (origValue.Equals(testValue))
            {
                return 100;
            }
            string[] origParts = NONWORD_CHARS.Split(origValue);
            if (origParts.Length > MAX_GOTO_CITY_PARTS)
            {
                return 0;
            }
            string[] testParts = NONWORD_CHARS.Split(testValue);
            int minOrigIndex = 0;
            // Words before a '#' in origValue count as a prefix. A multi-word match is scored only
            // if an original main word sits at or after that word position, so a match on the
            // prefix alone does not count.
            int sepIndex = origValue.IndexOf("#");
            if (sepIndex >= 0)
            {
                minOrigIndex = NONWORD_CHARS.Split(origValue.Substring(0, sepIndex)).Length;
            }
            Dictionary<string, KeyValuePair<float, float>> matchTestCache = new Dictionary<string, KeyValuePair<float,float>>();
            // Starting at minQuality - 1 means only scores of minQuality or more are kept. For
            // example, with minQuality 60 the method returns 59 when nothing reaches 60.
            int bestQuality = minQuality - 1;
            foreach (string[] tpArangement in Rotate(testParts))
            {
                if (DateTime.UtcNow > breakTime)
                {
                    break;
                }
                foreach (KeyValuePair<string, string>[] toPoA in Combine(tpArangement, origParts))
                {
                    if (DateTime.UtcNow > breakTime)
                    {
                        break;
                    }
                    int testQuality = 0;
                    if (toPoA.Length == 1)
                    {
                        testQuality = DirectMatch(toPoA[0].Key, toPoA[0].Value, bestQuality);
                    }
                    else
                    {
                        float s1 = 0, s2 = 0;
                        bool dungeonPerfect = true;
                        int dungeonIndex = -1;
                        int opIndex = 0;
                        foreach (KeyValuePair<string, string> tpPair in toPoA)
                        {
                            // A test main word paired with nothing drives s2 to -1000, which
                            // rejects this pairing.
                            if (Array.IndexOf(testMainWords, tpPair.Key) >= 0 && tpPair.Value.Equals(string.Empty))
                            {
                                s2 = -1000;
                                break;
                            }
                            KeyValuePair<float, float> matchResult;
                            bool reverseCache;
                            string leftValue = tpPair.Key;
                            string rightValue = tpPair.Value;
                            // Match is always called with the shorter string first. reverseCache
                            // reports whether it answered for the swapped order.
                            if (leftValue.Length <= rightValue.Length)
                            {
                                matchResult = Match(tpPair, matchTestCache, out reverseCache);
                            }
                            else
                            {
                                matchResult = Match(new KeyValuePair<string, string>(rightValue, leftValue), matchTestCache, out reverseCache);
                            }
                            // Marks that a main word of the original name was matched, and records
                            // its position among the original words used so far.
                            if (!reverseCache && Array.IndexOf(origMainWords, tpPair.Value) >= 0)
                            {
                                dungeonPerfect = false;
                                dungeonIndex = opIndex;
                            }
                            s1 += matchResult.Key;
                            s2 += matchResult.Value;
                            if (s2 < 0)
                            {
                                break;
                            }
                            if (!tpPair.Value.Equals(string.Empty))
                            {
                                opIndex++;
                            }
                        }
                        // The score is the share s1/s2 as a percent. For example, s1 = 3 and s2 =
                        // 4 give 75, provided s2 is positive and a main word matched at or after
                        // the prefix.
                        if (s2 > 0 && dungeonPerfect == false && dungeonIndex >= minOrigIndex)
                        {
                            testQuality = (int)(100 * s1 / s2);
                        }
                    }
                    if (testQuality > bestQuality)
                    {
                        bestQuality = testQuality;
                        if (testQuality == 100)
                        {
                            return 100;
                        }
                    }
                }
            }
            return bestQuality;
        }

        /// <summary>
        /// Streets whose postcode, city and part indexes equal the PG's, including any -1 values.
        /// </summary>
        private IEnumerable<KeyValuePair<StreetId, int>> GetStreetsInExactPg(PG pg)
        {
            return _streetIdToIndex.GetValuesPCP_Exact(pg.PostcodeIndex, pg.CityIndex, pg.PartIndex);
        }

        /// <summary>
        /// Yields the best-scoring reading for each street within one exact PG, together with its
        /// street-name index. baseResult supplies the fields that stay unchanged, including
        /// CityQuality.
        /// </summary>
        internal IEnumerable<KeyValuePair<GeocodeResult, int>> SearchStreet(GeocodeResult baseResult, PG pg, string streetString, int minStreetQuality, DateTime breakTime)
        {
            string[] streetParts = streetString.Split(' ');
            List<StreetHN> sPair = new List<StreetHN>();
            // The first reading takes the whole input as a street name with no house number (-1).
            sPair.Add(new StreetHN(streetString, -1, '\0', false));
            // Input that is only a house number is read as that number on a street named after the
            // district, or after the city when the district is empty. Such a street must score
            // exactly 100.
            if (_countryPlugin.IsOnlyHouseNumber(streetString))
            {
                int houseNum;
                char houseLetter;
                _countryPlugin.ParseHouseNumber(streetString, out houseNum, out houseLetter);
                if (!baseResult.District.Equals(string.Empty))
                {
                    sPair.Add(new StreetHN(baseResult.District, houseNum, houseLetter, true));
                }
                else
                {
                    sPair.Add(new StreetHN(baseResult.City, houseNum, houseLetter, true));
                }
            }
            // build search combinations
            for (int i = 1; i < streetParts.Length; i++)
            {
                string s1 = string.Join(" ", streetParts, 0, i);
                string s2 = string.Join(" ", streetParts, i, streetParts.Length - i);
                int houseNumber; char houseLetter;
                if (_countryPlugin.IsOnlyHouseNumber(s1))
                {
                    _countryPlugin.ParseHouseNumber(s1, out houseNumber, out houseLetter);
                    if (houseNumber >= 0)
                    {
                        StreetHN varSp = new StreetHN(s2, houseNumber, houseLetter, false);
                        if (!sPair.Contains(varSp))
                        {
                            sPair.Add(varSp);
                        }
                    }
                }
                if (_countryPlugin.IsOnlyHouseNumber(s2))
                {
                    _countryPlugin.ParseHouseNumber(s2, out houseNumber, out houseLetter);
                    if (houseNumber >= 0)
                    {
                        StreetHN varSp = new StreetHN(s1, houseNumber, houseLetter, false);
                        if (!sPair.Contains(varSp))
                        {
                            sPair.Add(varSp);
                        }
                    }
                }
            }

            // Reversing puts the split and house-number readings before the plain whole-input
            // reading. Since a later reading replaces the best one only with a strictly higher
            // score, earlier readings win ties.
            sPair.Reverse();

            // One cache per reading maps a street-name index to its score, because the same name
            // recurs under many postcode/city/part combinations.
            Dictionary<int, int>[] streetNameQuality = new Dictionary<int, int>[sPair.Count];
            for (int i = 0; i < sPair.Count; i++)
            {
                streetNameQuality[i] = new Dictionary<int, int>();
            }
            foreach (KeyValuePair<StreetId, int> kvp in GetStreetsInExactPg(pg))
            {
                StreetId stid = kvp.Key;
                int localId = kvp.Value;
                string streetName = GetStreetName(stid.StreetNameIndex);
                int bestLocalQuality = -1;
                GeocodeResult bestGr = new GeocodeResult();
                for (int i = 0; i < sPair.Count; i++)
                {
                    int quality = 0;
                    if (bestLocalQuality == 100)
                    {
                        break;
                    }
                    if (DateTime.UtcNow > breakTime)
                    {
                        break;
                    }
                    if (streetNameQuality[i].ContainsKey(stid.StreetNameIndex))
                    {
                        quality = streetNameQuality[i][stid.StreetNameIndex];
                    }
                    else
                    {
                        streetName = GetStreetName(stid.StreetNameIndex);
                        if (sPair[i].MustMatchExactly)
                        {
                            quality = GetStreetScore(_countryPlugin.NormalizeStreetName(streetName), sPair[i].StreetName, 100, breakTime);
                        }
                        else
                        {
                            quality = GetStreetScore(_countryPlugin.NormalizeStreetName(streetName), sPair[i].StreetName, minStreetQuality, breakTime);
                        }
                        streetNameQuality[i][stid.StreetNameIndex] = quality;
                    }
                    if (sPair[i].MustMatchExactly && quality < 100)
                    {
                        continue;
                    }
                    // Readings below the minimum, or worse than the best so far for this street,
                    // are skipped before the costlier section lookup.
                    if (quality < minStreetQuality || quality < bestLocalQuality)
                    {
                        continue;
                    }
                    if (streetName == null)
                    {
                        streetName = GetStreetName(stid.StreetNameIndex);
                    }
                    GeocodeResult gr = baseResult;
                    gr.Street = streetName;
                    int hn = sPair[i].HouseNumber;
                    char hl = sPair[i].HouseLetter;
                    // GetStreetSection can change hn and hl to the nearest number on the street; a
                    // change costs 2% of the quality below. A reading without a number (-1) keeps
                    // none, as the result stands for the whole street.
                    SectionData section = GetStreetSection(localId, ref hn, ref hl);
                    if (hn < 0 || sPair[i].HouseNumber < 0)
                    {
                        gr.HouseNumber = "";
                    }
                    else
                    {
                        gr.HouseNumber = _countryPlugin.GetFormattedHouse(hn, hl);
                    }
                    gr.ObjectId = section.ObjectId;
                    gr.Postcode = GetPostcode(stid.PostcodeIndex);
                    gr.City = GetCityName(new NameId(stid.CityIndex, -1, 0)); ;
                    if (stid.PartIndex >= 0)
                    {
                        gr.District = GetCityName(new NameId(stid.CityIndex, stid.PartIndex, 0)); ;
                    }
                    else
                    {
                        gr.District = "";
                    }
                    gr.BoundingBox = GetStreetBoundingBox(localId);
                    gr.GeoPosition = new Point(0, 0);
                    gr.StreetQuality = quality;
                    if (sPair[i].HouseNumber >= 0)
                    {
                        if (hn != sPair[i].HouseNumber || hl != sPair[i].HouseLetter)
                        {
                            gr.StreetQuality = quality * 98 / 100;
                        }
                    }
                    // For example, a street quality of 90 that had its house number moved becomes
                    // 90 * 98 / 100 = 88. The address quality is the mean of the street and city
                    // qualities.
                    gr.AddressQuality = (gr.StreetQuality + gr.CityQuality) / 2;
                    if (gr.StreetQuality > bestLocalQuality)
                    {
                        bestLocalQuality = gr.StreetQuality;
                        bestGr = gr;
                    }
                }

                // A street yields a result only if some reading reached minStreetQuality, and
                // never with a negative quality.
                if (bestLocalQuality >= Math.Max(minStreetQuality, 0))
                {
                    yield return new KeyValuePair<GeocodeResult, int>(bestGr, stid.StreetNameIndex);
                }
            }
        }

        /// <summary>
        /// Yields every combination of the parts that keeps the original order, from the largest
        /// size down to single words.
        /// </summary>
        private static IEnumerable<string[]> CreateCombis(string[] parts)
        {
            for (int i = parts.Length;
                 i >= 1;
                 i--)
            {
                foreach (string[] combi in CreateCombis_ExactCount(parts, i))
                {
                    yield return combi;
                }
            }
        }

        /// <summary>
        /// Yields the in-order combinations from minCount words up to all of them, smallest first.
        /// </summary>
        private static IEnumerable<string[]> CreateCombis(string[] parts, int minCount)
        {
            for (int i = minCount; i <= parts.Length; i++)
            {
                foreach (string[] combi in CreateCombis_ExactCount(parts, i))
                {
                    yield return combi;
                }
            }
        }

        /// <summary>
        /// Walks index sets in lexicographic order, so ["a","b","c"] with count 2 gives [a,b],
        /// [a,c], [b,c]. A count of 0 yields one empty array.
        /// </summary>
        private static IEnumerable<string[]> CreateCombis_ExactCount(string[] parts, int count)
        {
            int n = parts.Length;
            int[] holder = new int[count];
            for (int a = 0; a < count; ++a)
            {
                holder[a] = a;
            }
            while (true)
            {
                string[] combi = new string[count];
                for (int a = 0; a < count; ++a)
                {
                    combi[a] = parts[holder[a]];
                }
                yield return combi;
                
                // Finds the rightmost index that can still move right. Index c may reach at most n
                // - (count - c), leaving room for the indexes after it.
                int c = count - 1;
                while (c >= 0 && holder[c] == n - (count - c))
                {
                    --c;
                }
                if (c < 0)
                {
                    break;
                }
                ++holder[c];
                // Resets the indexes after c to follow c consecutively, which gives the smallest
                // next set.
                for (int d = c + 1; d < count; ++d)
                {
                    holder[d] = holder[c] + d - c;
                }
            }
        }
        /// <summary>
        /// Produces the candidate pairings between test words (Key) and original words (Value) that
        /// GetCityScore scores. A single test word yields itself unpaired, then each prefix of b,
        /// longest first, with an empty Key. For a=["x"] and b=["p","q"], this gives [(x,"")],
        /// [("",p),("",q)] and [("",p)].
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>[]> Combine(string[] a, string[] b)
        {
            if (a.Length == 1)
            {
                yield return new KeyValuePair<string,string>[] { new KeyValuePair<string, string>(a[0], string.Empty) };
                foreach (string[] combi in BlowUp(b, a.Length))
                {
                    KeyValuePair<string, string>[] result = new KeyValuePair<string, string>[combi.Length];
                    for (int i = 0; i < combi.Length; i++)
                    {
                        result[i] = new KeyValuePair<string, string>(string.Empty, combi[i]);
                    }
                    yield return result;
                }
            }
            else
            {
                // When b has one word, single test words are not combined. When testCombi leaves
                // test words out, the original side must have at least as many words as were left
                // out.
                foreach (string[] testCombi in CreateCombis(a, (b.Length == 1) ? 2 : 1))
                {
                    foreach (string[] origCombi in CreateCombis(b, a.Length == testCombi.Length ? 1 : a.Length - testCombi.Length))
                    {
                        if (origCombi.Length == 1)
                        {
                            string origValue = string.Join(" ", origCombi);
                            string testValue = string.Join(" ", testCombi);
                            // Express transformation into tree structure (in correct order)
                            KeyValuePair<string, string>[] combination = new KeyValuePair<string, string>[2];
                            // now exactly test in both directions
                            if (GeneralLevenshteinDistance(origValue, testValue, 0) > GeneralLevenshteinDistance(testValue, origValue, 0))
                            {
                                combination[0] = new KeyValuePair<string, string>(testValue, string.Empty);
                                combination[1] = new KeyValuePair<string, string>(string.Empty, origValue);
                            }
                            else
                            {
                                combination[0] = new KeyValuePair<string, string>(string.Empty, origValue);
                                combination[1] = new KeyValuePair<string, string>(testValue, string.Empty);
                            }
                            yield return combination;
                        }
                        else
                        {
                            yield return BuildCombination(testCombi, origCombi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields prefixes of parts from the full length down to length words, so ["a","b","c"]
        /// with length 1 gives [a,b,c], [a,b] and [a].
        /// </summary>
        private static IEnumerable<string[]> BlowUp(string[] parts, int length)
        {
            for (int i = parts.Length; i >= length; i--)
            {
                string[] combination = new string[i];
                Array.Copy(parts, 0, combination, 0, i);
                yield return combination;
            }
        }

        /// <summary>
        /// Runs a single Match with a fresh cache, so no earlier results affect the outcome.
        /// </summary>
        private static KeyValuePair<float, float> Match_Debug(string a, string b)
        {
            KeyValuePair<string, string> search = new KeyValuePair<string, string>(a, b);
            Dictionary<string, KeyValuePair<float, float>> matchTestCache = new Dictionary<string, KeyValuePair<float, float>>();
            bool pch = false;
            return Match(search, matchTestCache, out pch);
        }
    }
}
