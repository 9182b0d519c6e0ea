/*
 * Supplies Brunei-specific address handling for the geocoder by overriding hooks of
 * GenericCountryPlugin: postcode checks and normalization for two letters followed by four digits,
 * street-name normalization, splitting of city names into main words, city formatting, postbox
 * detection and house-number parsing. All instances share static state, namely the character
 * filter, the word dictionaries and the street-word tables, which the static constructor builds
 * once before any member runs. Street names typed by a user first go through NormalizeStreetName
 * and then lose a standalone "no " or "number " word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{

    public class BruneiCountryPlugin : GenericCountryPlugin
    {

        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Lookup sets built from the lists below; the bool value is never read, only key presence
        /// counts.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static Dictionary<string, bool> _StopWords = null;
        /// <summary>
        /// Both source lists are empty, so GetCityMainWords neither stops early nor drops any word
        /// until entries are added here.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] { };
        private static string[] _StopWordsList = new string[] { };

        /// <summary>
        /// Parallel arrays matched by index: each full street word, its abbreviation and its title
        /// flag share a position, so all three must keep the same length and order. Every entry is
        /// a single word, which suits the NoMulti replacement used below.
        /// </summary>
        private static string[] _OriginalWords = { "jalan", "lorong", "simpang", "drive" };
        private static string[] _Abbreviations = { "jln", "lrg", "spg", "dr" };
        private static bool[] _TitleWord = { true, true, true, true };

        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// With IgnoreCase this matches runs of anything other than ASCII letters, so Replace with
        /// "" keeps only A-Z and a-z.
        /// </summary>
        private static Regex NO_LETTER = new Regex("[^a-z]+", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Static field initializers run before this body, so the word lists are already filled
        /// when the loops read them.
        /// </summary>
        static BruneiCountryPlugin()
        {
            // unspecific and stopwords
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                // Dictionary.Add throws on a repeated key, so a duplicate added to either list
                // would make the type fail to initialize.
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }

            // special characters
            var filterCharMap = new Dictionary<char, string>();
            // The only mapping drops apostrophes; Normalize and NormalizeStreetName both go
            // through this filter.
            filterCharMap.Add('\'', "");
            _specialCharFilter = new SpecialCharacterFilter(filterCharMap);
        }

        /// <summary>
        /// Splits the normalized city name on spaces and hyphens, stops at the first stop word and
        /// skips unspecific words. Empty strings from adjacent separators match neither dictionary
        /// and are kept. A null name yields an empty array.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                cityName = NormalizeCityName(cityName);
                var res = cityName.Split(new char[] { ' ', '-' });

                //take out words after stopwords
                List<string> cim = new List<string>();
                for (int i = 0; i < res.Length; i++)
                {
                    if (_StopWords.ContainsKey(res[i]))
                    {
                        break;
                    }
                    else if (!_UnspecificWords.ContainsKey(res[i]))
                    {
                        cim.Add(res[i]);
                    }
                }

                return cim.ToArray();
            }

            return new string[] { };
        }

        /// <summary>
        /// Keeps only the first two ASCII letters of the whole string, uppercased, plus four dots,
        /// e.g. "ba1234" becomes "BA....". Fewer than two letters gives an empty string.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            // TXXX...
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            // remove all non alphabetic characters
            postcode = NO_LETTER.Replace(postcode, "");
            if (postcode.Length < 2)
            {
                return string.Empty;
            }
            return postcode.Substring(0, 2).ToUpper(CultureInfo.InvariantCulture) + "....";
        }

        /// <summary>
        /// Needs two letters followed by four digits at the start; extra trailing characters are
        /// accepted, so both "BA1234" and "BA12345" return true.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return false;
            }

            // TXXXXX
            if (postcode.Length >= 6 && IsLetter(postcode[0]) && IsLetter(postcode[1]) && IsNumber(postcode[2]) && IsNumber(postcode[3]) && IsNumber(postcode[4]) && IsNumber(postcode[5]))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Only inputs of exactly 2 or 6 characters are handled; any other length, such as "BA
        /// 1234" with its space, returns an empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            // TXXXXX TXXXX....
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }

            if (postcode.Length == 2)
            {
                // remove all non alphabetic characters
                postcode = NO_LETTER.Replace(postcode, "");
                if (postcode.Length != 2)
                {
                    return string.Empty;
                }

                return postcode.ToUpper(CultureInfo.InvariantCulture) + "....";
            }
            else if (postcode.Length == 6)
            {
                // The two leading characters must both be letters; if either is not, stripping
                // shortens the string and the whole postcode is rejected.
                string numberingStr1 = postcode.Substring(0, 2);
                // remove all non alphabetic characters
                numberingStr1 = NO_LETTER.Replace(numberingStr1, "");
                if (numberingStr1.Length != 2)
                {
                    return string.Empty;
                }
                // eliminate case sensitivity
                numberingStr1 = numberingStr1.ToUpper(CultureInfo.InvariantCulture);

                string numberingStr2 = postcode.Substring(2, 4);
                // remove all non numeric characters
                numberingStr2 = NO_NUMBER.Replace(numberingStr2, "");
                // A bad numeric part keeps the area letters as a short form, e.g. "ba12x4" becomes
                // "BA....", while "ba1234" becomes "BA1234".
                if (numberingStr2.Length != 4)
                {
                    return numberingStr1 + "....";
                }

                return numberingStr1 + numberingStr2;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies the filter output character by character; a null input throws when its length is
        /// read.
        /// </summary>
        public override string Normalize(string s)
        {
            var sb = new StringBuilder(2 * s.Length);

            var doc = _specialCharFilter.ApplyTo(s);

            foreach (char c in doc)
            {
                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks the filtered text keeping word letters in sb and counting the current word's
        /// length in origLength; at each space, hyphen or digit the just-finished word is handed to
        /// the inherited replacement with the street tables.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            var sb = new StringBuilder(2 * street.Length);

            int origLength = 0;

            var doc = _specialCharFilter.ApplyTo(street);

            foreach (char c in doc)
            {
                if (c == '-' || c == ' ' || IsNumber(c))
                {
                    CheckStreetReplace_NoMulti(sb, origLength, _OriginalWords, _Abbreviations, _TitleWord);

                    origLength = 0;

                    // Separators are dropped while sb is still empty, which strips leading spaces
                    // and hyphens; digits are always kept. Digits also end a word, so letters
                    // around a digit are checked separately.
                    if (sb.Length > 0 || IsNumber(c))
                    {
                        sb.Append(c);
                    }

                }
                else
                {
                    origLength++;
                    sb.Append(c);
                }
            }

            // The last word has no separator after it, so without this call it would never be
            // checked for abbreviation.
            CheckStreetReplace_NoMulti(sb, origLength, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            // Removes the first standalone "no " anywhere in the string, not only at the start,
            // e.g. "lrg no 5" becomes "lrg 5".
            street = NormalizeStreetName(street);

            // remove a leading "no " or "number " word
            int idx = street.IndexOf("no ");
            // When the first match sits inside a word, such as "kano ", the search resumes for "
            // no " after it, and idx is moved past the space onto the "n".
            if (idx > 0 && !street[idx - 1].Equals(' '))
            {
                idx = street.IndexOf(" no ", idx);
                if (idx > -1)
                    idx++;
            }
            if (idx > -1)
            {
                // If "no " ends the string nothing follows it, so only the prefix is kept.
                if (idx + 3 < street.Length)
                {
                    street = street.Substring(0, idx) + street.Substring(idx + 3);
                }
                else
                {
                    street = street.Substring(0, idx);
                }
            }
            else
            {
                // "number " is looked for only when no standalone "no " is found.
                idx = street.IndexOf("number ");
                if (idx > -1)
                {
                    // Only the first occurrence of "number " is checked; if it sits inside a
                    // longer word, none is removed.
                    if (idx == 0 || street[idx - 1].Equals(' '))
                    {
                        if (idx + 7 < street.Length)
                        {
                            street = street.Substring(0, idx) + street.Substring(idx + 7);
                        }
                        else
                        {
                            street = street.Substring(0, idx);
                        }
                    }
                }
            }

            return street.Trim();
        }


        /// <summary>
        /// Produces "district, city postcode", skipping empty parts along with their separators,
        /// e.g. "Brunei-Muara", "Gadong", "BE1318" gives "Brunei-Muara, Gadong BE1318".
        /// </summary>
        public override string FormatCity(string postcode, string cityName, string districtName)
        {
            var sb = new StringBuilder();

            string place = FormatCity(cityName, districtName);
            if (!string.IsNullOrEmpty(place))
            {
                sb.Append(place);
            }
            if (!string.IsNullOrEmpty(postcode))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(postcode);
            }

            return sb.ToString();
        }

        public override string FormatCity(string city, string district)
        {
            var sb = new StringBuilder();

            if (!string.IsNullOrEmpty(district))
            {
                sb.Append(district);
            }
            if (!string.IsNullOrEmpty(city))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(city);
            }

            return sb.ToString();
        }

        /// <summary>
        /// String.Contains compares ordinally and case-sensitively, so only the lowercase spellings
        /// listed here match.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return (streetName.Contains("peti mel") || streetName.Contains("peti surat") ||
                streetName.Contains("p o box") || streetName.Contains("post office box") ||
                streetName.Contains("postbox"));
        }

        /// <summary>
        /// ISO 3166-1 alpha-2 code for Brunei.
        /// </summary>
        public override string CountryCode
        {
            get
            {
                return ("BN");
            }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the last digit run as the number and the first letter after it as the letter; a
        /// preceding "-" with another digit run marks a range. E.g. "10-14b": 14 and 'b' are read,
        /// "10-" remains, the '-' is cut, 10 is read and combined through MiddleHouseNumber(14,
        /// 10), and the letter is cleared. With no digits the outputs stay -1 and '\0'; a null
        /// house throws.
        /// </summary>
        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';

            // search last digit in house number
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // search first digit in house number
                    int sd = i;
                    for (; sd - 1 >= 0; sd--)
                    {
                        if (!IsNumber(house[sd - 1]))
                            break;
                    }
                    houseNumber = -1;
                    // int.TryParse sets houseNumber to 0 when the digit run overflows an int.
                    int.TryParse(house.Substring(sd, i - sd + 1), out houseNumber);
                    // search first letter after the last digit
                    while (i + 1 < house.Length)
                    {
                        i++;
                        // Non-letters between the digits and the letter are skipped, so "12 a"
                        // yields 'a'.
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    // remove last house number and forward
                    house = house.Remove(sd);

                    // if first house number is given as range then check if second house number has been set
                    if (house != "" && house.Contains("-"))
                    {
                        // remove to last '-'
                        house = house.Remove(house.LastIndexOf('-'));

                        // search last digit in house number
                        i = house.Length - 1;
                        for (; i >= 0; i--)
                        {
                            if (IsNumber(house[i]))
                            {
                                // search first digit in house number
                                sd = i;
                                for (; sd - 1 >= 0 && IsNumber(house[sd - 1]); sd--) { } ;
                                int nd = -1;
                                int.TryParse(house.Substring(sd, i - sd + 1), out nd);
                                if (nd > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, nd);
                                }
                                // A range has no single letter, so any letter read from the upper
                                // end is discarded.
                                houseLetter = '\0';
                                // remove last house number and forward
                                house = house.Remove(sd);
                                break;
                            }
                        }
                    }
                    break;
                }
            }
        }
    }

}
