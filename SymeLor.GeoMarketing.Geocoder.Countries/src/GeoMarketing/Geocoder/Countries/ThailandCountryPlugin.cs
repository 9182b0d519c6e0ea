using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;
 

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Thai address rules for the generic geocoder: postcodes are five digits or a two-digit
    /// prefix, and the house number comes before the street.
    /// </summary>
    public class ThailandCountryPlugin : GenericCountryPlugin
    {
        static private ThaiSpecialCharacterFilter _specialCharFilter;


        #region Language processor

        

        // StopWords are words that usually cut the city name, if not at first position (e.g. "La" in "Los Angeles" is no StopWord)
        private static string[] _StopWordsList = new string[0];
        static Dictionary<string, bool> _StopWords = null;


        // unspecific words are words that do not give that much information in the search for a city name (e.g. "City of New York")
        private static string[] _UnspecificWordsList = new string[] { "bang", "amphoe", "ban" };
        static Dictionary<string, bool> _UnspecificWords = null;


        /// <summary>
        /// Entries in these three arrays are matched by index, so "road" pairs with "rd" and a true
        /// title flag. Keep them the same length and order.
        /// </summary>
        private static string[] _OriginalWords = new string[] { "road", "street", "motorway", "building" };
        private static string[] _Abbreviations = new string[] { "rd", "st", "mtwy", "bldg"};
        private static bool[] _TitleWord = new bool[] { true, true, true, true };

        /// <summary>
        /// The dictionaries are filled from the arrays once. A duplicate word in either list would
        /// make Add throw and fail type initialisation.
        /// </summary>
        static ThailandCountryPlugin() 
        {
            // add all city stopwords to dictionary
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }

            // add all unspecific words to dictionary
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++) 
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            Dictionary<char, string> dict = new Dictionary<char, string>();
            // Apostrophes map to nothing, so "o'neil" becomes "oneil" rather than "o neil".
            dict['\''] = "";

            _specialCharFilter = new ThaiSpecialCharacterFilter(dict);
        }


        /// <summary>
        /// Thai digits (3664-3673) are not letters here, although the filter keeps them.
        /// </summary>
        public override bool IsLetter(char c)
        {
            if (c >= ('a') && c <= 'z' ||
                c >= ('A') && c <= 'Z' ||
                c >= 3585 && c <= 3630 || 
                c >= 3632 && c <= 3642 || 
                c >= 3648 && c <= 3662 
               )
            {
                return true;
            }
            return false;
        }



        public override bool IsLowerLetter(char c)
        {
            if (c >= ('a') && c <= 'z' ||
                c >= 3585 && c <= 3630 || 
                c >= 3632 && c <= 3642 || 
                c >= 3648 && c <= 3662 
               )
            {
                return true;
            }
            return false;
        }

        public override bool UsesCountrySpecificAlphabet(string str)
        {
            foreach (char c in str)
            {
                if (c >= 3585 && c <= 3630 ||
                    c >= 3632 && c <= 3642 ||
                    c >= 3648 && c <= 3662)
                {
                    return true;
                }
            }
            return false;

        }
        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (Char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the first "(" and first ")" are used. When ")" comes first nothing is removed, and
        /// a second bracketed part stays in.
        /// </summary>
        public override string NormalizeCityName(string cityName)
        {
            // identify brackets & remove content
            // handling brackets means removing the bracked area of the string if there are opening and later closing brackets in it.
            // same does not hold up for closing brackets before opening brackets
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int openingBracket = cityName.IndexOf("(");
                int closingBracket = cityName.IndexOf(")");
                if (openingBracket < closingBracket)
                {
                    cityName = cityName.Remove(openingBracket, closingBracket - openingBracket + 1);
                }
            }
            return Normalize(cityName);
        }

        /// <summary>
        /// Result from "bang kapi (x)/y" is ["kapi"]: the bracket and text after the slash are cut,
        /// and unspecific words are skipped. A stop word ends the list, but the stop word list is
        /// empty, so that never happens now.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                // identify and remove removable content
                // e.g. "washington (new south wales)" has the part which can be removed as it MUST not be found by geocoding
                // an opening bracket must be followed by a closing bracket, so everything in brackets must be ignored for geocoding
                // hint: what is identified by brackets may be recognized and removed without any brackets
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int openingBracket = cityName.IndexOf("(");
                    int closingBracket = cityName.IndexOf(")");
                    if (openingBracket < closingBracket)
                    {
                        cityName = cityName.Remove(openingBracket, closingBracket - openingBracket + 1);
                    }
                }
                if (cityName.Contains("/"))
                {
                    // Everything from the first slash on is dropped, which also cuts any later
                    // bracket text.
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }
                cityName = NormalizeCityName(cityName);
                // A leading unspecific word before a dash is also skipped, since both space and
                // dash split words.
                string[] words = cityName.Split(new char[] { ' ', '-' });
                List<string> cityWords = new List<string>();
                for (int i = 0; i < words.Length; i++)
                {
                    if (_StopWords.ContainsKey(words[i]))
                    {
                        break;
                    }
                    else if (!_UnspecificWords.ContainsKey(words[i]))
                    {
                        cityWords.Add(words[i]);
                    }
                }
                return cityWords.ToArray();
            }
            return new string[0];
        }

        #endregion 


        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box");
        }

        /// <summary>
        /// Two matches the length of the partial postcode prefix used by the postcode methods.
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        public override string GetShortPostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
            {
                return String.Empty;
            }

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 2)
            {
                return String.Empty;
            }

            // "10-110" gives "10...": non-digits are removed first, then the first two digits are
            // kept.
            return postcode.Substring(0, 2) + "...";
        }

        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public override bool HasPostcodeFormat(string postcode)
        {
            // The raw length must already be 5, so "10 110" is rejected even though it has five
            // digits.
            if (String.IsNullOrEmpty(postcode) || postcode.Length != 5)
            {
                return false;
            }

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
            {
                return false;
            }

            return true;
        }

        public override string NormalizePostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
            {
                return String.Empty;
            }

            // Separators are stripped before counting, so "10-110" normalises to "10110". Other
            // digit counts give an empty string.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
            {
                if (postcode.Length == 2) // valid partial post codes for Thailand are only 2 digits long
                {
                    // extend partial post codes to 5-digit form (wildcards for post code search)
                    postcode += "...";
                    return postcode;
                }

                return String.Empty;
            }
            
            return postcode;
        }

        /// <summary>
        /// Normalize a street name string for thailand
        /// </summary>
        /// <param name="street">word(s) representing street name</param>
        /// <returns>string with street name in normalized format</returns>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);

            // Counts letters in the current word since the last space, dash or digit. That word is
            // then checked for replacement with an abbreviation.
            int webPosition = 0;
            foreach (Char c in _specialCharFilter.ApplyTo(street))
            {
                // Spaces and dashes are removed from the output. They, and digits, only close the
                // current word.
                switch (c)
                {
                    case (' '):
                        break;
                    case ('-'):
                        break;
                    default:
                        if (!IsNumber(c))
                        {
                            webPosition++;
                            sb.Append(c);
                            continue;
                        }

                        break;
                }

                CheckStreetReplace_Multi(sb, webPosition, _OriginalWords, _Abbreviations, _TitleWord);

                webPosition = 0;

                // Digits are always appended. A leading space or dash is skipped while the buffer
                // is empty.
                if (sb.Length <= 0 && !IsNumber(c))
                {
                    continue;
                }

                sb.Append(c);
            }

            // Handles the last word when the street ends in letters.
            CheckStreetReplace_Multi(sb, webPosition, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }


        public override string NormalizeInputStreetName(string street)
        {

            // identify brackets & remove content
            // handling brackets means removing the bracked area of the string if there are opening and later closing brackets in it.
            // same does not hold up for closing brackets before opening brackets
            if (street.Contains("(") && street.Contains(")"))
            {
                int openingBracket = street.IndexOf("(");
                int closingBracket = street.IndexOf(")");
                // Same first-bracket rule as city names: removal only when ")" follows "(".
                if (closingBracket > openingBracket)
                {
                    street = street.Remove(openingBracket, closingBracket - openingBracket + 1);
                }
            }

            return NormalizeStreetName(street);
        }


        public override string FormatCity(string cityName, string districtName)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(districtName))
            {
                sb.Append(districtName);
            }
            if (!String.IsNullOrEmpty(cityName))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(cityName);
            }
            return sb.ToString();
        }

        public override string CountryCode
        {
            get { return "TH"; }
        }

        public override string[] GetLanguageOrder()
        {
            return new string[] {"THL","THA"}; ;
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        /// <summary>
        /// Scans from the right for the last digit run: "12/3b" gives 3 and 'b'. With no digits the
        /// outputs stay -1 and '\0'. An overflowing run leaves houseNumber 0 from TryParse.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int startNum = i;
                    for (; startNum - 1 >= 0; startNum--)
                    {
                        if (!IsNumber(house[startNum - 1]))
                        {
                            break;
                        }
                    }
                    houseNumber = -1;
                    int.TryParse(house.Substring(startNum, i - startNum + 1), out houseNumber);

                    // Takes the first letter after the digits, skipping other characters, so "5 a"
                    // gives 'a'.
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    // The text from the parsed number on is removed, so only text before it is
                    // searched for a range.
                    house = house.Remove(startNum);
                    // if a range is given then the middle of the range is taken
                    if (house != "" && house.Contains("-"))
                    {
                        // clear out everything behind the "-"
                        house = house.Remove(house.LastIndexOf('-'));
                        
                        // find the lower number of the range
                        for (i = house.Length - 1; i >= 0; i--)
                        {
                            if (IsNumber(house[i]))
                            {
                                startNum = i;

                                for (; startNum - 1 >= 0; startNum--)
                                {
                                    if (!IsNumber(house[startNum - 1]))
                                    {
                                        break;
                                    }
                                }
                               
                                int lowerRangeHouseNumber = -1;
                                int.TryParse(house.Substring(startNum, i - startNum + 1), out lowerRangeHouseNumber);
                                if (lowerRangeHouseNumber > -1)
                                {
                                    // With a lower bound, the two numbers are combined into one
                                    // number. The letter is cleared, because a letter does not
                                    // apply to a range.
                                    houseNumber = MiddleHouseNumber(houseNumber, lowerRangeHouseNumber);
                                }

                                houseLetter = '\0';
                                house = house.Remove(startNum);
                                return;
                            }
                        }
                    }
                    // Only the rightmost number, and at most one range, is ever used.
                    return;
                }
            }
        }

    }
}
