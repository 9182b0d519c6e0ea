using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Building a new geocoder from street layers and the address records of their segments.
    /// </summary>
    public partial class Geocoder
    {
        /// <summary>
        /// Builds a geocoder over the street segments of layers. Each source item describes one
        /// segment; its Id is looked up in the ID column of the layers, and an item whose Id is found
        /// counts as a match, any other as a mismatch and is left out. Each side of a matched segment
        /// that names a city registers its street, city, district, postcode and house-number range;
        /// the segment's geometry gives the bounding boxes and centroids of the areas it lies in.
        /// </summary>
        /// <param name="cityLayer">The settlement layer; not read here, since nothing tells which of
        /// its columns hold a settlement's names, codes and nearest street.</param>
        public static Geocoder Create(string name, Layer[] layers, string countryCode, Layer cityLayer,
                                      IEnumerable<GeocoderSourceItem> dataSource, out int matches, out int mismatches)
        {
            Project project = layers[0].Project as Project;
            ICountryPlugin cp = project.Backend.GetCountryPlugin(countryCode);
            // As for the GoToIndex, a plugin that falls back to a different country is rejected.
            if (cp == null || !cp.CountryCode.ToUpperInvariant().Equals(countryCode.ToUpperInvariant()))
                throw new ArgumentException("Err_UnsupportedCountryCode");
            Geocoder geocoder = new Geocoder(project, project.CreateMemberKey(), name, null, -1, false);
            Transaction trans = geocoder.StartAndGetTransaction("TA_RebuildIndices");
            try
            {
                geocoder.WriteLock(trans);
                Dictionary<int, Layer> layerDict = new Dictionary<int, Layer>();
                foreach (Layer lyr in layers)
                {
                    lyr.ReadLock(trans);
                    layerDict[Tools.GetIntKey(lyr.Key)] = lyr;
                }
                geocoder._countryCode = countryCode.ToUpperInvariant();
                geocoder._countryPlugin = cp;

                // First pass: every name a city code goes by, since a city's names are all
                // registered when its code is seen first. Names in the country's own alphabet
                // go after the others, so name slot 1 holds them.
                Dictionary<string, List<string>> cityNameLists = new Dictionary<string, List<string>>();
                foreach (GeocoderSourceItem item in dataSource)
                {
                    AddCityName(cityNameLists, item.CityCodeLeft, item.CityNameLeft);
                    AddCityName(cityNameLists, item.CityCodeRight, item.CityNameRight);
                }
                foreach (List<string> names in cityNameLists.Values)
                {
                    List<string> countryAlphabet = names.FindAll(cp.UsesCountrySpecificAlphabet);
                    names.RemoveAll(cp.UsesCountrySpecificAlphabet);
                    names.AddRange(countryAlphabet);
                }

                int cityLength = 0, postcodeLength = 0, streetLength = 0, normalizedPostcodeLength = 0, normalizedStreetLength = 0, mainWordLength = 0;
                Dictionary<string, int> cityCodes = new Dictionary<string, int>();
                Dictionary<string, List<NameId>> cityNames = new Dictionary<string, List<NameId>>();
                Dictionary<string, int> postcodeNames = new Dictionary<string, int>();
                Dictionary<string, int> streetNames = new Dictionary<string, int>();
                Dictionary<string, List<NameId>> cityTrigrams = new Dictionary<string, List<NameId>>();
                Dictionary<PairOf<int>, bool> cityPostcodePairs = new Dictionary<PairOf<int>, bool>();
                SortedDictionary<StreetId, int> streetIds = new SortedDictionary<StreetId, int>();
                Dictionary<string, List<NameId>> mainWords = new Dictionary<string, List<NameId>>();
                Dictionary<int, int> cityDistrictCounts = new Dictionary<int, int>();
                Dictionary<PG, BoundingBox> areaBBoxes = new Dictionary<PG, BoundingBox>();
                Dictionary<PG, CentroidHelper> areaCentroids = new Dictionary<PG, CentroidHelper>();
                matches = 0;
                mismatches = 0;
                using (CachedBTree<int, SectionData> sections = new CachedBTree<int, SectionData>(Backend.CacheManager, true))
                {
                    // Second pass: the segments themselves.
                    foreach (GeocoderSourceItem item in dataSource)
                    {
                        long extendedObjectIndex = -1;
                        foreach (Layer lyr in layers)
                        {
                            int objIndex = ((Column)lyr.IDColumn).FindValue(item.Id);
                            if (objIndex >= 0)
                            {
                                // Layer class id in the upper 32 bits, object index in the lower,
                                // as GetGeoObject takes them apart.
                                extendedObjectIndex = ((long)Tools.GetIntKey(lyr.Key) << 32) | (uint)objIndex;
                                break;
                            }
                        }
                        if (extendedObjectIndex < 0)
                        {
                            mismatches++;
                            continue;
                        }
                        matches++;
                        Point[] geoObject = null;
                        PG leftPg = new PG(-1, -1, -1);
                        string cityCode = CityKey(item.CityCodeLeft, item.CityNameLeft);
                        if (cityCode != null)
                        {
                            leftPg = geocoder.ProcessSide(item.Name, cityCode, cityNameLists[cityCode], item.CityDistrictNameLeft,
                                item.PostcodeLeft, (HouseNumberOrder)item.HouseNumberStructLeft, item.FromHouseNumberLeft, item.ToHouseNumberLeft, false,
                                extendedObjectIndex, cityCodes, cityNames, postcodeNames, streetNames, cityTrigrams, cityPostcodePairs,
                                streetIds, sections, mainWords,
                                ref cityLength, ref postcodeLength, ref streetLength, ref normalizedPostcodeLength, ref normalizedStreetLength, ref mainWordLength,
                                cityDistrictCounts);
                            AddObjectGeometry(layerDict, extendedObjectIndex, leftPg, ref geoObject, areaBBoxes, areaCentroids);
                        }
                        cityCode = CityKey(item.CityCodeRight, item.CityNameRight);
                        if (cityCode != null)
                        {
                            PG rightPg = geocoder.ProcessSide(item.Name, cityCode, cityNameLists[cityCode], item.CityDistrictNameRight,
                                item.PostcodeRight, (HouseNumberOrder)item.HouseNumberStructRight, item.FromHouseNumberRight, item.ToHouseNumberRight, true,
                                extendedObjectIndex, cityCodes, cityNames, postcodeNames, streetNames, cityTrigrams, cityPostcodePairs,
                                streetIds, sections, mainWords,
                                ref cityLength, ref postcodeLength, ref streetLength, ref normalizedPostcodeLength, ref normalizedStreetLength, ref mainWordLength,
                                cityDistrictCounts);
                            // A segment with the same areas on both sides counts once for them.
                            if (!rightPg.Equals(leftPg))
                                AddObjectGeometry(layerDict, extendedObjectIndex, rightPg, ref geoObject, areaBBoxes, areaCentroids);
                        }
                    }

                    geocoder._localStreetIndexToSectionData = new IntToSectionDataIndex(geocoder, -1, BLOCKCODE_LOCALSTREETTOSECTION);
                    geocoder._localStreetIndexToSectionData.BuildNew(new CacheCollection<int, SectionData>(sections), trans);
                }

                geocoder._postcodeToIndex = new StringToIntIndex(geocoder, -1, BLOCKCODE_POSTCODETOINDEX, normalizedPostcodeLength);
                geocoder._postcodeToIndex.BuildNew(CreateFlatSortedList(postcodeNames, cp.NormalizePostcode), trans);
                geocoder._cityMainWordToIndex = new StringToNameIdIndex(geocoder, -1, BLOCKCODE_CITYMAINWORD, mainWordLength);
                geocoder._cityMainWordToIndex.BuildNew(new FlatCollection<string, NameId>(mainWords, null), trans);
                geocoder._cityTrigramToIndex = new TrigramToNameIdIndex(geocoder, -1, BLOCKCODE_CITYTRIGRAM);
                geocoder._cityTrigramToIndex.BuildNew(new FlatCollection<string, NameId>(cityTrigrams, new ComparerFromComparison<string>(TrigramCompare)), trans);
                geocoder._citypartToPostcodeIndex = new PartIdToIntIndex(geocoder, -1, BLOCKCODE_CITYTOPOSTCODE);
                geocoder._citypartToPostcodeIndex.BuildNew(BuildCityToPostcode(streetIds), trans);
                geocoder._streetIdToIndex = new StreetIdToIntUniqueIndex(geocoder, -1, BLOCKCODE_STREETIDTOINDEX);
                geocoder._streetIdToIndex.BuildNew(streetIds, trans);
                geocoder._cityNameIdToName = new NameIdToStringUniqueIndex(geocoder, -1, BLOCKCODE_CITYNAMES, cityLength);
                geocoder._cityNameIdToName.BuildNew(InvertIndex(cityNames), trans);

                // Postcodes and street names are fixed-length records, record i holding index i.
                geocoder._postCodeLength = postcodeLength;
                geocoder._postCodeOffset = geocoder.WriteNameRecords(InvertList(postcodeNames), postcodeLength);
                geocoder._streetNameLength = streetLength;
                geocoder._streetNameOffset = geocoder.WriteNameRecords(InvertList(streetNames), streetLength);

                Dictionary<PG, Point> centroids = new Dictionary<PG, Point>();
                foreach (KeyValuePair<PG, CentroidHelper> kvp in areaCentroids)
                    centroids[kvp.Key] = new Point((int)Math.Round(kvp.Value.PointSum.X / kvp.Value.Count), (int)Math.Round(kvp.Value.PointSum.Y / kvp.Value.Count));
                geocoder._pgToCentroid = new PGToPointUniqueIndex(geocoder, -1, BLOCKCODE_PGCENTROIDS);
                geocoder._pgToCentroid.BuildNew(CreateFlatSortedList(centroids), trans);
                geocoder._pgToBBox = new PGToBBoxUniqueIndex(geocoder, -1, BLOCKCODE_PGBBOXES);
                geocoder._pgToBBox.BuildNew(CreateFlatSortedList(areaBBoxes), trans);

                // The indexes are in memory now, so Save writes their offsets without loading.
                geocoder._extendedDataCached = true;
                return geocoder;
            }
            catch
            {
                geocoder.RollbackTransaction();
                throw;
            }
            finally
            {
                geocoder.CommitTransaction();
            }
        }

        /// <summary>
        /// The key a side's city is registered under: its city code, or its name when it has no
        /// code; null when the side names no city.
        /// </summary>
        private static string CityKey(string cityCode, string cityName)
        {
            if (string.IsNullOrEmpty(cityName))
                return null;
            return string.IsNullOrEmpty(cityCode) ? cityName : cityCode;
        }

        private static void AddCityName(Dictionary<string, List<string>> cityNameLists, string cityCode, string cityName)
        {
            string key = CityKey(cityCode, cityName);
            if (key == null)
                return;
            if (!cityNameLists.ContainsKey(key))
                cityNameLists[key] = new List<string>();
            if (!cityNameLists[key].Contains(cityName))
                cityNameLists[key].Add(cityName);
        }

        /// <summary>
        /// Writes the names as zero-padded UTF-8 records of recordLength bytes after the block
        /// header, as GetPostcode and GetStreetName read them.
        /// </summary>
        private unsafe long WriteNameRecords(string[] names, int recordLength)
        {
            long offset = _project.AllocateBlock(Tools.GetIntKey(_key), sizeof(RGX_BlockHeader) + names.Length * (long)recordLength);
            byte[] record = new byte[recordLength];
            fixed (byte* r = record)
            {
                for (int i = 0; recordLength > 0 && i < names.Length; i++)
                {
                    FixedKey.Write(names[i], r, recordLength);
                    _project.WriteFrom(offset, sizeof(RGX_BlockHeader) + i * (long)recordLength, r, recordLength, _key);
                }
            }
            _project.Save(offset, _key);
            return offset;
        }
    }
}
