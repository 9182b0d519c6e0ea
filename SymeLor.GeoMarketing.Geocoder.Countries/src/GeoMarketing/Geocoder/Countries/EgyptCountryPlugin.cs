/*
 * Normalizes and parses Egyptian address parts for the geocoder. A static constructor builds word
 * lookups and an apostrophe-removing filter, and every instance method shares them. City names
 * lose one bracketed part and everything after a slash, then are normalized, split into words and
 * filtered. Street names go through the same filter, and each word is passed to a base helper with
 * the street/road to st/rd tables. House numbers come from the last digit run, and a preceding
 * "a-b" range is combined through MiddleHouseNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Egypt specific geocoding module.
    /// </summary>
    public class EgyptCountryPlugin : GenericCountryPlugin
    {
        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Built from _UnspecificWordsList in the static constructor; GetCityMainWords drops any
        /// city word found here.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        /// <summary>
        /// Built from _StopWordsList; a city word found here ends the word scan, but the list is
        /// empty, so every word is examined.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        private static string[] _UnspecificWordsList = new string[] { "al" };
        private static string[] _StopWordsList = new string[0];

        /// <summary>
        /// Parallel arrays: index k of _OriginalWords, _Abbreviations and _TitleWord describe one
        /// street word, so all three must keep the same length and order.
        /// </summary>
        private static string[] _OriginalWords = new string[] { "street", "road" };
        private static string[] _Abbreviations = new string[] { "st", "rd" };
        private static bool[] _TitleWord = new bool[] { true, true };

        static EgyptCountryPlugin()
        {
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                // Dictionary.Add throws on a repeated key, so each list must hold distinct words.
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }

            Dictionary<char, string> specialChars = new Dictionary<char, string>();
            // Mapping the apostrophe to an empty string removes it from every normalized name and
            // street.
            specialChars['\''] = "";
            _specialCharFilter = new SpecialCharacterFilter(specialChars);
        }

        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
                sb.Append(c);

            return sb.ToString();
        }

        public override string NormalizeCityName(string cityName)
        {
            return Normalize(cityName);
        }

        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName == null)
                return new string[0];

            // Removes from the first "(" through the first ")" inclusive, only when they appear in
            // that order, e.g. "Nasr City (Cairo)" becomes "Nasr City ".
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int start = cityName.IndexOf("(");
                int stop = cityName.IndexOf(")");
                if (start < stop)
                {
                    cityName = cityName.Remove(start, stop - start + 1);
                }
            }

            if (cityName.Contains("/"))
            {
                // Keeps only the text before the first slash, e.g. "Heliopolis/Masr" becomes
                // "Heliopolis".
                cityName = cityName.Remove(cityName.IndexOf("/"));
            }

            cityName = NormalizeCityName(cityName);
            // Dictionary lookups below use the default case-sensitive comparer, so only an exact
            // "al" is dropped.
            string[] a = cityName.Split(' ', '-');
            List<string> result = new List<string>();
            for (int i = 0; i < a.Length; i++)
            {
                if (_StopWords.ContainsKey(a[i]))
                    break;

                if (!_UnspecificWords.ContainsKey(a[i]))
                    result.Add(a[i]);
            }

            return result.ToArray();
        }

        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);
            // Counts the characters of the word currently being appended, so the helper knows how
            // long the last word in sb is.
            int i = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c == ' ' || c == '-')
                {
                    GenericCountryPlugin.CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
                    i = 0;
                    // A separator is appended only after some text exists, so leading spaces or
                    // hyphens are dropped.
                    if (sb.Length > 0)
                    {
                        sb.Append(c);
                    }
                }
                else
                {
                    i++;
                    sb.Append(c);
                }
            }

            // The last word has no trailing separator, so it is checked once more after the loop.
            GenericCountryPlugin.CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }


        public override string NormalizeInputStreetName(string street)
        {
            if (street.Contains("(") && street.Contains(")"))
            {
                int start = street.IndexOf("(");
                int stop = street.IndexOf(")");
                if (stop > start)
                {
                    street = street.Remove(start, stop - start + 1);
                }
            }
            street = NormalizeStreetName(street);
            // Trim removes spaces left where a bracketed part was cut out, e.g. "Tahrir
            // (Downtown)" leaves a trailing space.
            return street.Trim();
        }

        public override bool IsPostbox(string streetName)
        {
            // Plain case-sensitive substring tests; input must already be lowercase with spaced
            // letters, and "p o b" also matches any "p o box".
            return (streetName.Contains("p o box") || streetName.Contains("p o b") || streetName.Contains("post office box") || streetName.Contains("pigeon hole"));
        }

        public override string CountryCode
        {
            get { return "EG"; }
        }

        /// <summary>
        /// Returns true if the plugin's language expects house numbers to be written before street names.
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These defaults are returned unchanged when the string holds no character that passes
            // IsNumber.
            houseNumber = -1;
            houseLetter = '\0';

            //search for last number
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int endNumber = i;
                    // Walks left from the last digit to the first digit of that run.
                    int startNumber = endNumber;

                    //go to the start of the number
                    while (startNumber - 1 >= 0)
                    {
                        if (!IsNumber(house[startNumber - 1]))
                            break;

                        startNumber--;
                    }

                    houseNumber = -1;
                    // int.TryParse writes 0 on failure, for example on a run too long for int, so
                    // the result is then 0 rather than -1.
                    int.TryParse(house.Substring(startNumber, endNumber - startNumber + 1), out houseNumber);


                    // Takes the first character after the number that passes IsLetter, even past
                    // other characters, e.g. "12 b" gives 'b'.
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // look for a second number
                    house = house.Remove(startNumber);
                    if (house != "")
                    {
                        if (house.Contains("-"))
                        {
                            // Cuts at the last hyphen, e.g. "10-20a" leaves "10" after the earlier
                            // truncation to "10-".
                            house = house.Remove(house.LastIndexOf('-'));

                            //search for last number
                            for (i = house.Length - 1; i >= 0; i--)
                            {
                                if (IsNumber(house[i]))
                                {
                                    endNumber = i;
                                    startNumber = endNumber;

                                    //go to the start of the number
                                    while (startNumber - 1 >= 0)
                                    {
                                        if (!IsNumber(house[startNumber - 1]))
                                            break;

                                        startNumber--;
                                    }

                                    int endHouseNumber = -1;
                                    int.TryParse(house.Substring(startNumber, endNumber - startNumber + 1), out endHouseNumber);
                                    if (endHouseNumber > -1)
                                    {
                                        // For "10-20a" this calls MiddleHouseNumber(20, 10), with
                                        // the later number first.
                                        houseNumber = this.MiddleHouseNumber(houseNumber, endHouseNumber);
                                    }


                                    // A range result never keeps a house letter, so "10-20a"
                                    // reports '\0'.
                                    houseLetter = '\0';
                                    house = house.Remove(startNumber);

                                    break;
                                }
                            }
                        }
                    }
                    // Only the last number, and at most one range partner before it, is ever
                    // parsed.
                    break;
                }
            }

        }
    }
}
