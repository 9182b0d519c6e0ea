/*
 * Provides read-only collection views, a fixed 30-byte string key, fuzzy street-name scoring and
 * city-level result building for the geocoder. FlatCollection turns a dictionary of lists into
 * sorted key/value pairs, and CacheCollection walks a CachedBTree by position. GetStreetScore
 * splits both names into words and scores each pairing of word groups produced by CreateCombis and
 * Combine. It scores a single pair with DirectMatch and sums several pairs through Match, and both
 * rely on LongestCommonSubsequence. BuildCityResult fills a GeocodeResult from a record's PG
 * indices, recovering a missing city or district from the streets under the postcode and using
 * GetPostcodePrefix when no postcode index is set.
 */
namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Text.RegularExpressions;
    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.Interfaces;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Geocoder
    /// </summary>
    public partial class Geocoder : ProjectMember, IGeocoder
    {
        #region CollectionClasses

        #region FlatCollections

        /// <summary>
        /// Read-only view that flattens a dictionary of lists into one key/value pair per list
        /// element; every mutating member and CopyTo throw NotSupportedException.
        /// </summary>
        internal class FlatCollection<K, V> : ICollection<KeyValuePair<K, V>>
        {
            /// <summary>
            /// Held by reference, not copied, so later changes to the dictionary show in Count,
            /// Contains and enumeration.
            /// </summary>
            private IDictionary<K, List<V>> _dictionary;
            /// <summary>
            /// Key order used only by the generic enumerator.
            /// </summary>
            private IComparer<K> _compare;

            public FlatCollection(IDictionary<K, List<V>> dict, IComparer<K> compare)
            {
                _dictionary = dict;
                _compare = compare;
            }

            public void Add(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Checks the key first so the indexer never throws on a missing key; the list lookup
            /// is linear in that key's list length.
            /// </summary>
            public bool Contains(KeyValuePair<K, V> item)
            {
                if (!_dictionary.ContainsKey(item.Key))
                {
                    return false;
                }
                return _dictionary[item.Key].Contains(item.Value);
            }

            public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Recomputed on every call by summing all list lengths, so it costs one pass over the
            /// keys; for example {a:[1,2], b:[3]} gives 3.
            /// </summary>
            public int Count
            {
                get {
                    int count = 0;
                    foreach (KeyValuePair<K, List<V>> kvp in _dictionary) {
                        count += kvp.Value.Count;
                    }
                    return count;
                }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Copies the keys into an array to sort them with _compare, then yields each key's
            /// values in ascending order; for example {b:[3,1], a:[2]} yields (a,2), (b,1), (b,3).
            /// </summary>
            public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
            {
                K[] keys = new K[_dictionary.Count];
                _dictionary.Keys.CopyTo(keys, 0);
                Array.Sort(keys, _compare);

                foreach (K k1 in keys) {
                    var v1 = _dictionary[k1];
                    // Sorts the stored list in place, so enumerating also leaves the dictionary's
                    // lists sorted.
                    v1.Sort();

                    foreach (V v2 in v1) {
                        yield return new KeyValuePair<K, V>(k1, v2);
                    }
                }
            }

            /// <summary>
            /// Sorts keys with K's default ordering rather than _compare, so its order matches the
            /// generic enumerator only when both orderings agree.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                K[] keys = new K[_dictionary.Count];
                _dictionary.Keys.CopyTo(keys, 0);
                Array.Sort(keys);

                foreach (K k1 in keys) {
                    var v1 = _dictionary[k1];
                    v1.Sort();

                    foreach (V v2 in v1) {
                        yield return new KeyValuePair<K, V>(k1, v2);
                    }
                }
            }
        }

        #endregion FlatCollections

        /// <summary>
        /// Read-only view over a CachedBTree that supports only Count and enumeration; every other
        /// ICollection member throws NotSupportedException.
        /// </summary>
        internal class CacheCollection<K, V> : ICollection<KeyValuePair<K, V>>
            where K : struct, IComparable<K>, IEquatable<K>
            where V : struct, IComparable<V>, IEquatable<V>
        {
            /// <summary>
            /// Backing tree, read through the First, Get and Next position pairs.
            /// </summary>
            private CachedBTree<K, V> _bTree;

            public CacheCollection(CachedBTree<K, V> bTree)
            {
                _bTree = bTree;
            }

            public void Add(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get { return _bTree.Count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(KeyValuePair<K, V> item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Starts at the tree's first position and follows Next until the first component of
            /// the position turns negative, so an empty result from First yields nothing.
            /// </summary>
            public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
            {
                PairOf<int> position = _bTree.First();
                while (position[0] >= 0) {
                    yield return _bTree.Get(position);
                    position = _bTree.Next(position);
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                PairOf<int> position = _bTree.First();
                while (position[0] >= 0) {
                    yield return _bTree.Get(position);
                    position = _bTree.Next(position);
                }
            }
        }

        #endregion CollectionClasses

        #region PartIds

        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private partial struct String30 : IComparable<String30>, IEquatable<String30>
        {
            /// <summary>
            /// FirstByte at offset 0 and LastByte at offset 29 give the explicit, packed layout a
            /// size of 30 bytes, which the constructor fills through a pointer to FirstByte.
            /// </summary>
            [FieldOffset(0)]
            private byte FirstByte;
            [FieldOffset(29)]
            private byte LastByte;

            /// <summary>
            /// Both fields are assigned before FirstByte's address is taken. The string is UTF-8
            /// encoded, its first 30 bytes are copied and the rest are zero-filled, so "Main"
            /// becomes 4 bytes and 26 zeros. Longer strings are cut at 30 bytes, possibly inside a
            /// multi-byte character, and strings that share their first 30 bytes become equal.
            /// </summary>
            public unsafe String30(string s)
            {
                FirstByte = 0;
                LastByte = 0;
                byte[] bytes = Encoding.UTF8.GetBytes(s);
                fixed (byte* source = bytes) {
                    fixed (byte* target = &FirstByte) {
                        for (int i = 0; i < Math.Min(30, bytes.Length); i++) {
                            target[i] = source[i];
                        }
                        for (int i = Math.Min(30, bytes.Length); i < 30; i++) {
                            target[i] = 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Equality is defined by CompareTo returning zero, so it stays consistent with the
            /// ordering.
            /// </summary>
            public bool Equals(String30 other)
            {
                return this.CompareTo(other) == 0;
            }
        }

        #endregion PartIds

        #region StringToIntIndices

        /// <summary>
        /// Matches one or more ASCII digits and nothing else; an empty string does not match.
        /// </summary>
        private static Regex ONLY_NUMBERS = new Regex("^[0-9]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        #endregion StringToIntIndices

        #region CleartextLayout
        /// <summary>
        /// Distinct integer codes, one per block kind named after it; each must stay unique.
        /// </summary>
        private static int BLOCKCODE_POSTCODETOINDEX = 1;
        private static int BLOCKCODE_CITYMAINWORD = 2;
        private static int BLOCKCODE_CITYTRIGRAM = 3;
        private static int BLOCKCODE_CITYTOPOSTCODE = 4;
        private static int BLOCKCODE_STREETIDTOINDEX = 5;
        private static int BLOCKCODE_LOCALSTREETTOSECTION = 6;
        private static int BLOCKCODE_CITYNAMES = 8;
        private static int BLOCKCODE_PGCENTROIDS = 10;
        private static int BLOCKCODE_PGBBOXES = 11;
        #endregion CleartextLayout

        #region Matching

        /// <summary>
        /// Splits on runs of non-word characters, so "Main-Street" gives ["Main","Street"], while a
        /// leading separator adds an empty first element.
        /// </summary>
        private static Regex NONWORD_CHARS = new Regex(@"\W+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns (matched characters, length basis) for one word pair, which GetStreetScore sums
        /// over all pairs and divides. Pairs where both sides contain spaces return (0,-1000) so
        /// the caller's basis turns negative and the pairing is dropped.
        /// </summary>
        private static KeyValuePair<float, float> Match(KeyValuePair<String, String> candidates, Dictionary<String, KeyValuePair<float, float>> costTable, out bool prefixMatched)
        {
            prefixMatched = false;
            if (candidates.Key.Contains(" ") && candidates.Value.Contains(" ")) {
                return new KeyValuePair<float, float>(0, -1000);
            }
            String searchString = candidates.Key.Replace(" ", "");
            String textString = candidates.Value.Replace(" ", "");
            // Prefix case, only when neither side had spaces. "Haupt" against "Hauptstrasse" (12
            // >= 2*5) flags a prefix match and returns (5,5.2); against "Hauptst" it returns
            // (5,7).
            if (searchString.Length == candidates.Key.Length && textString.Length == candidates.Value.Length && textString.StartsWith(searchString)) {
                if (textString.Length >= 2 * searchString.Length) {
                    prefixMatched = true;
                    return new KeyValuePair<float, float>(searchString.Length, searchString.Length + 0.2f);
                }
                return new KeyValuePair<float, float>(searchString.Length, textString.Length);
            }
            // Otherwise the LCS cost is memoized under "search/text" for this scoring call;
            // "abc"/"axc" gives LCS 2 and basis 3, so (2,3).
            String key = searchString + "/" + textString;
            if (costTable.ContainsKey(key)) {
                return costTable[key];

            } else {
                int m = LongestCommonSubsequence(searchString, textString, 0);
                KeyValuePair<float, float> res = new KeyValuePair<float, float>(m, 0.5f * (searchString.Length + textString.Length));
                costTable[key] = res;
                return res;
            }
        }

        /// <summary>
        /// Dynamic-programming LCS with the shorter string as rows; "abc" and "axc" give 2. With
        /// minMatch 0 it never exits early.
        /// </summary>
        private static int LongestCommonSubsequence(String a, String b, int minMatch)
        {
            if (a.Length > b.Length) {
                return LongestCommonSubsequence(b, a, minMatch);
            }
            int[,] l = new int[a.Length + 1, b.Length + 1];
            for (int i = 0; i < a.Length; i++) {
                for (int j = 0; j < b.Length; j++) {
                    if (a[i] == b[j]) {
                        l[i + 1, j + 1] = l[i, j] + 1;
                    } else {
                        l[i + 1, j + 1] = Math.Max(l[i, j + 1], l[i + 1, j]);
                    }
                }
                // Upper bound on what the remaining rows can still reach; once it falls below
                // minMatch the method returns minMatch - 1 as a below-threshold marker instead of
                // the exact length.
                if (l[i + 1, b.Length] + a.Length - i < minMatch) {
                    return minMatch - 1;
                }
            }
            return l[a.Length, b.Length];
        }

        /// <summary>
        /// Returns the percentage similarity of two strings with spaces removed, computed as LCS *
        /// 100 / average length. For "main" and "mian", the LCS is 3 and the average length is 4,
        /// which gives 75.
        /// </summary>
        private static int DirectMatch(String a, String b, int minQuality)
        {
            a = a.Replace(" ", "");
            b = b.Replace(" ", "");
            float avgLen = 0.5f * (a.Length + b.Length);
            int maxLen = Math.Min(a.Length, b.Length);
            // Shortest LCS that still reaches minQuality: with minQuality 80 and average 4, minLen
            // is ceil(3.2) = 4; if the shorter string cannot reach it, minQuality - 1 is returned
            // without running the LCS.
            int minLen = (int)(Math.Ceiling(minQuality / 100.0 * avgLen));
            if (minLen > maxLen) {
                return minQuality - 1;
            }
            int lcs = LongestCommonSubsequence(a, b, minLen);
            // Truncates toward zero, so an LCS of 2 over an average of 3 yields 66.
            return (int)(lcs * 100 / avgLen);
        }

        /// <summary>
        /// Returns 100 for identical strings and 0 when the input splits into more than
        /// MAX_GOTO_STREET_PARTS parts. Otherwise it returns the best score over all word pairings,
        /// stopping early at 100 or once the UTC clock passes breakTime. A result below minQuality
        /// means no pairing reached it.
        /// </summary>
        private static int GetStreetScore(String orig, String input, int minQuality, DateTime breakTime)
        {
            if (input.Equals(orig)) {
                return 100;
            }
            String[] searchParts = NONWORD_CHARS.Split(input);
            if (searchParts.Length > MAX_GOTO_STREET_PARTS) {
                return 0;
            }
            String[] textParts = NONWORD_CHARS.Split(orig);
            // Shared by all pairings of this call so repeated word pairs are matched only once.
            Dictionary<String, KeyValuePair<float, float>> costTable = new Dictionary<string, KeyValuePair<float, float>>();
            // Starts just below the threshold and rises with each better score; passing it to
            // DirectMatch lets weaker pairs bail out early.
            int res = minQuality - 1;
            foreach (String[] part1 in CreateCombis(searchParts)) {
                if (DateTime.UtcNow > breakTime) {
                    break;
                }
                // Text groupings are requested with part1's length as argument, so each search
                // grouping is paired against text groupings built for that length.
                foreach (String[] part2 in CreateCombis(textParts, part1.Length)) {
                    if (DateTime.UtcNow > breakTime) {
                        break;
                    }
                    foreach (KeyValuePair<String, String>[] pairs in Combine(part1, part2)) {
                        int value = 0;
                        if (pairs.Length == 1) {
                            value = DirectMatch(pairs[0].Key, pairs[0].Value, res);
                        } else {
                            float a = 0, b = 0;
                            bool prefixes = true;
                            foreach (var pair in pairs) {
                                bool prefixMatched;
                                KeyValuePair<float, float> cost = Match(pair, costTable, out prefixMatched);
                                prefixes &= prefixMatched;
                                a += cost.Key;
                                b += cost.Value;
                                // A negative basis comes only from the (0,-1000) result, so the
                                // rest of this pairing is skipped.
                                if (b < 0) {
                                    break;
                                }
                            }
                            // A pairing in which every pair was a prefix match keeps the value 0,
                            // as does one with a non-positive basis.
                            if (b > 0 && !prefixes) {
                                value = (int)(100f * a / b);
                            }
                        }
                        if (value > res) {
                            res = value;
                            if (value == 100) {
                                return 100;
                            }
                        }
                    }
                }
            }
            return res;
        }

        #endregion Matching

        #region CommonInterface

        /// <summary>
        /// Builds a city-level result with empty street and house number, taking the quality and
        /// the city and district names from the record's PG indices.
        /// </summary>
        internal GeocodeResult BuildCityResult(CityEnumerator.Record rec, bool withPosition)
        {
            GeocodeResult res = new GeocodeResult();
            res.AddressQuality = rec.Quality;
            if (rec.Pg.CityIndex >= 0) {
                res.City = this.GetCityName(new NameId(rec.Pg.CityIndex, -1));
            } else {
                res.City = "";
            }
            if (rec.Pg.PartIndex >= 0) {
                res.District = this.GetCityName(new NameId(rec.Pg.CityIndex, rec.Pg.PartIndex));
            } else {
                res.District = "";
            }

            // With a postcode but a missing city or part, scans the postcode's street entries: a
            // second city clears both indices and stops, and a second part clears only the part.
            // Entries (3,1),(3,2) leave (3,-1), so the city is filled and the district is not.
            if (rec.Pg.PostcodeIndex >= 0) {
                if (rec.Pg.CityIndex < 0 || rec.Pg.PartIndex < 0) {
                    PartId pi = new PartId(-1, -1);
                    bool first = true;
                    foreach (var kvp in _streetIdToIndex.GetValuesP(rec.Pg.PostcodeIndex)) {
                        if (first) {
                            pi = new PartId(kvp.Key.CityIndex, kvp.Key.PartIndex);
                            first = false;
                        } else {
                            if (kvp.Key.CityIndex != pi.CityIndex) {
                                pi = new PartId(-1, -1);
                                break;
                            } else {
                                if (kvp.Key.PartIndex != pi.PartIndex) {
                                    pi.PartIndex = -1;
                                }
                            }
                        }
                    }
                    if (rec.Pg.CityIndex < 0 && pi.CityIndex >= 0) {
                        res.City = this.GetCityName(new NameId(pi.CityIndex, -1));
                    }
                    if (rec.Pg.PartIndex < 0 && pi.PartIndex >= 0) {
                        // A recovered district is used only when the record has no city or names
                        // the same city, so the city and district cannot disagree.
                        if (rec.Pg.CityIndex < 0 || rec.Pg.CityIndex == pi.CityIndex) {
                            res.District = this.GetCityName(new NameId(pi.CityIndex, pi.PartIndex));
                        }
                    }
                }
            }

            res.Country = this.CountryCode;
            res.CityQuality = rec.Quality;
            res.HouseNumber = "";
            res.Street = "";
            res.ObjectId = -1;
            res.StreetQuality = 0;
            // Uses the exact postcode when it is known, otherwise the city or part's common prefix
            // pattern.
            if (rec.Pg.PostcodeIndex >= 0) {
                res.Postcode = this.GetPostcode(rec.Pg.PostcodeIndex);
            } else {
                res.Postcode = this.GetPostcodePrefix(rec.Pg.CityIndex, rec.Pg.PartIndex);
            }
            // Position source by what is known: PG when postcode and city are set, the postcode
            // when only it is set, the city or part without a postcode, and an empty box with
            // Point.Empty otherwise. When withPosition is false, neither field is assigned here.
            if (withPosition) {
                if (rec.Pg.PostcodeIndex >= 0) {
                    if (rec.Pg.CityIndex >= 0) {
                        res.BoundingBox = this.GetPGBoundingBox(rec.Pg);
                        res.GeoPosition = this.GetPGCentroid(rec.Pg);
                    } else {
                        res.BoundingBox = this.GetPostcodeBoundingBox(rec.Pg.PostcodeIndex);
                        res.GeoPosition = this.GetPostcodeCentroid(rec.Pg.PostcodeIndex);
                    }
                } else {
                    if (rec.Pg.CityIndex >= 0) {
                        PartId part = new PartId(rec.Pg.CityIndex, rec.Pg.PartIndex);
                        res.BoundingBox = this.GetCityBoundingBox(part);
                        res.GeoPosition = this.GetCityCentroid(part);
                    } else {
                        res.BoundingBox = BoundingBox.CreateEmptyBoundingBox();
                        res.GeoPosition = Point.Empty;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the longest common prefix of all postcodes of the city, or of one part when
        /// partIndex &gt;= 0, padded with '.' to the longest postcode. "12345" and "12399" give
        /// "123..", and a difference at the first character gives "".
        /// </summary>
        private String GetPostcodePrefix(int cityIndex, int partIndex)
        {
            if (cityIndex < 0) {
                return "";
            }
            IEnumerable<int> postcodes = null;
            int maxlen = 0;
            if (partIndex >= 0) {
                postcodes = this._citypartToPostcodeIndex.GetValues(new PartId(cityIndex, partIndex));
            } else {
                postcodes = this._citypartToPostcodeIndex.GetValues(cityIndex);
            }
            String res = null;
            foreach (int pcidx in postcodes) {
                // Negative indices and null or empty postcodes are skipped and do not count toward
                // maxlen.
                if (pcidx >= 0) {
                    String pc = this.GetPostcode(pcidx);
                    if (pc != null && !pc.Equals(String.Empty)) {
                        maxlen = Math.Max(pc.Length, maxlen);
                        if (res == null) {
                            res = pc;
                        } else {
                            int numbreak = -1;
                            for (int i = 0; i < Math.Min(res.Length, pc.Length); i++) {
                                if (res[i] != pc[i]) {
                                    numbreak = i;
                                    break;
                                }
                            }
                            if (numbreak == 0) {
                                return "";
                            } else if (numbreak >= 0) {
                                res = res.Substring(0, numbreak);
                            } else if (pc.Length < res.Length) {
                                res = pc;
                            }
                        }
                    }
                }
            }
            // Returns "" when no usable postcode was found; a single postcode comes back
            // unchanged, with no padding.
            if (res == null) {
                return "";
            } else if (res.Equals(String.Empty)) {
                return "";
            } else {
                StringBuilder sb = new StringBuilder(res);
                while (sb.Length < maxlen) {
                    sb.Append(".");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Lazily forwards part indices; the lookup runs only when enumeration starts.
        /// </summary>
        internal IEnumerable<int> GetCityParts(int cityIndex)
        {
            foreach (var partIdx in _citypartToPostcodeIndex.GetCityParts(cityIndex)) {
                yield return partIdx;
            }
        }

        /// <summary>
        /// Lazily yields every key of the city-name table.
        /// </summary>
        internal IEnumerable<NameId> GetAllNids()
        {
            foreach (var nid in _cityNameIdToName.GetKeys()) {
                yield return nid;
            }
        }

        /// <summary>
        /// Lazily yields PG centroids as returned by GetAll_SkipOverview.
        /// </summary>
        internal IEnumerable<KeyValuePair<PG, Point>> GetLocalCentroids()
        {
            foreach (var kvp in _pgToCentroid.GetAll_SkipOverview()) {
                yield return kvp;
            }
        }

        #endregion

        #region BackendIterator

        #region Part

        /// <summary>
        /// Drops only consecutive repeats, so a part appears once per run in GetValuesP's order and
        /// may appear again if its entries are not adjacent.
        /// </summary>
        internal IEnumerable<PartId> GetCityPartsWithPostcode(int postcodeIndex)
        {
            PartId prevPart = new PartId(-1, -1);
            foreach(var kvp in _streetIdToIndex.GetValuesP(postcodeIndex)) {
                PartId currentPart = new PartId(kvp.Key.CityIndex, kvp.Key.PartIndex);
                if (!currentPart.Equals(prevPart)) {
                    yield return currentPart;
                }
                prevPart = currentPart;
            }
        }

        #endregion Part

        #region City

        /// <summary>
        /// Collapses consecutive equal city indices; because prevCity starts at -1, a leading entry
        /// with city index -1 is not yielded.
        /// </summary>
        internal IEnumerable<int> GetCitiesWithPostcode(int postcodeIndex)
        {
            int prevCity = -1;
            foreach(var kvp in _streetIdToIndex.GetValuesP(postcodeIndex)) {
                if (kvp.Key.CityIndex != prevCity) {
                    yield return kvp.Key.CityIndex;
                }
                prevCity = kvp.Key.CityIndex;
            }
        }

        #endregion City

        #endregion BackendIterator

        /// <summary>
        /// Value key combining a street name, house number, house letter and an exact-match flag.
        /// </summary>
        private struct StreetHN : IEquatable<StreetHN>
        {
            public string StreetName;
            public int HouseNumber;
            public char HouseLetter;
            public bool MustMatchExactly;

            public StreetHN(string name, int number, char letter, bool exact)
            {
                StreetName = name;
                HouseNumber = number;
                HouseLetter = letter;
                MustMatchExactly = exact;
            }

            /// <summary>
            /// All four fields must be equal; integers and the letter are compared before the
            /// string, and a null StreetName throws.
            /// </summary>
            public bool Equals(StreetHN other)
            {
                return HouseNumber.Equals(other.HouseNumber)
                    && HouseLetter.Equals(other.HouseLetter)
                    && StreetName.Equals(other.StreetName)
                    && MustMatchExactly.Equals(other.MustMatchExactly);
            }
        }

        /// <summary>
        /// Caps the number of split input parts in GetStreetScore; seven or more parts score 0
        /// before any grouping is tried.
        /// </summary>
        private static int MAX_GOTO_STREET_PARTS = 6;
        private static int MAX_GOTO_CITY_PARTS = 5;
    }
}
