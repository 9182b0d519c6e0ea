/*
 * Kosovo-specific address handling for the geocoder, built on GenericCountryPlugin. It turns city
 * names into match words, folds letters such as Ç, Ë, Č and Đ to plain lowercase letters,
 * normalizes postcodes, street names and house numbers, and recognizes post-office-box lines. A
 * static constructor builds the stop-word and unspecific-word dictionaries and the shared
 * character filter once, and Normalize and NormalizeStreetName both run their text through that
 * filter. The stop-word, unspecific-word and street-word arrays are all empty here, so city
 * splitting keeps every token and street normalization passes empty word lists to the replacement
 * step. Postcodes are handled as five digits, or as a two-digit prefix written with a trailing
 * "...".
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{

    public class KosovoCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor from the character mappings there, and shared by
        /// all instances.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Lookup sets built from the lists below; only the keys matter, and the code here only
        /// calls ContainsKey on them.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// This list is empty, so the dictionary built from it is empty too; a duplicate entry in
        /// either list would make Dictionary.Add throw inside the static constructor and leave the
        /// type unusable.
        /// </summary>
        private static string[] _StopWordsList = new string[] { };

        private static string[] _UnspecificWordsList = new string[] { };

        /// <summary>
        /// Static field initializers run before this body, so the word lists and street arrays are
        /// already set when the dictionaries are filled.
        /// </summary>
        static KosovoCountryPlugin()
        {
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }
            // Upper- and lowercase forms of each letter map to the same plain lowercase letter,
            // and the apostrophe maps to nothing, so it is dropped.
            Dictionary<char, string> mappings = new Dictionary<char, string>()
            {
                {'\'',"" },
                { 'Ç',"c" },{'ç',"c"},
                {'Ë',"e" },{'ë',"e"},
                {'Č',"c" }, {'č',"c"},
                {'Ć', "c" },{'ć',"c"},
                {'Đ',"d" },{'đ',"d"},
                {'Š',"s" }, {'š',"s"},
                {'Ž',"z" }, {'ž',"z"}
            };
            _specialCharFilter = new SpecialCharacterFilter(mappings);
        }

        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord are always passed together to
        /// CheckStreetReplace_NoMulti and must keep the same length; all three are empty here.
        /// </summary>
        private static string[] _OriginalWords =  {};

        private static string[] _Abbreviations = {};

        private static bool[] _TitleWord = {};

        /// <summary>
        /// Turns a raw city name into its match words. It drops the first parenthesized part, cuts
        /// everything from the first slash, normalizes the rest and splits on spaces and hyphens.
        /// It stops at the first stop word and skips unspecific words. For example,
        /// "Mitrovica/Mitrovicë" keeps only "Mitrovica" before normalizing. A null name yields an
        /// empty array.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    // Only the first '(' and the first ')' are used, and only when the '(' comes
                    // first: "A (B) C" becomes "A  C", while ") x (" is left as is.
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    if (start < end)
                    {
                        cityName = cityName.Remove(start, end - start + 1);
                    }
                }
                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }
                cityName = this.NormalizeCityName(cityName);
                // Adjacent separators produce empty tokens, which are kept because neither
                // dictionary contains them.
                String[] splittedCityName = cityName.Split(new char[] { ' ', '-' });
                List<String> result = new List<string>();
                for (int i = 0; i < splittedCityName.Length; i++)
                {
                    // A stop word ends the list, so it and every later token are dropped, while an
                    // unspecific word is skipped and scanning continues; lookups are exact and
                    // case-sensitive.
                    if (_StopWords.ContainsKey(splittedCityName[i]))
                        break;
                    if (_UnspecificWords.ContainsKey(splittedCityName[i]))
                        continue;
                    result.Add(splittedCityName[i]);
                }

                return result.ToArray();
            }
            else
            {
                return new string[] { };
            }
        }

        public override int GetNonFuzzyLength()
        {
            return 1;
        }

        /// <summary>
        /// Matches each run of non-digit characters, so replacing with "" leaves only the digits
        /// 0-9; all postcode methods here use it.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Builds the short prefix form: after non-digits are stripped, exactly 2 or 5 digits must
        /// remain, and the first two are returned with "...". For example, "10000" or "10" both
        /// give "10...". Any other count, null or empty yields an empty string.
        /// </summary>
        public override string GetShortPostcode(String postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 2 && postcode.Length != 5)
            {
                return string.Empty;
            }
            return postcode.Substring(0, 2) + "...";
        }

        /// <summary>
		/// Checks if a certain string has the appropriate format to be a postcode
		/// </summary>
		/// <param name="postcode">the string to test</param>
		/// <returns><code>true</code>, if the string has the format of a postcode, <code>false</code> otherwise</returns>
        public override bool HasPostcodeFormat(string postcode)
        {
            // Length is checked before and after stripping, so only a string of exactly five
            // digits passes: "10 00" has five characters but four digits and fails, and a prefixed
            // form such as "AB-10000" fails on length.
            if ((string.IsNullOrEmpty(postcode)) || (postcode.Length != 5))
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

        /// <summary>
        /// makes a correct postcode out of a string, that is supposed to a postcode or part of a postcode
        /// </summary>
        /// <param name="postcode">the string which cotains the complete/part of a postcode</param>
        /// <returns>the normalized postcode</returns>
        public override String NormalizePostcode(String postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            // Input with no digits at all ends here.
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            // Five digits form a full postcode, and two digits become the same "NN..." prefix form
            // that GetShortPostcode produces; any other count is rejected.
            if (postcode.Length == 5)
            {
                return postcode;
            }
            else if (postcode.Length == 2)
            {
                return postcode + "...";
            }
            return string.Empty;
        }

        /// <summary>
        /// replaces special characters in a string
        /// </summary>
        /// <param name="s">input string</param>
        /// <returns>normalized output string</returns>
        public override String Normalize(String s)
        {
            // s must not be null, since its Length is read; the capacity is only a starting size
            // for the builder.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }


        /// <summary>
        /// normalizes a street name (e.g. strasse->str.)
        /// </summary>
        /// <param name="street"></param>
        /// <returns>the normalized street name</returns>
        public override string NormalizeStreetName(string street)
        {
            // Copies the filtered street text into sb while i counts the letters of the current
            // word. At each space, hyphen or digit, and once at the end,
            // CheckStreetReplace_NoMulti gets sb and that count, so the word just written can be
            // checked against the word lists. For "rruga 5" the call gets 5 at the space and 0 at
            // the digit and at the end.
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int i = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    case ' ':
                    case '-':
                        CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
                        i = 0;
                        // Separators are written only once sb has content, so leading spaces and
                        // hyphens are dropped; repeated separators later on are kept.
                        if ((sb.Length > 0) || (IsNumber(c)))
                        {
                            sb.Append(c);
                        }
                        break;
                    default:
                        // A digit also closes the current word, so letters directly followed by
                        // digits are checked as a word of their own.
                        if (IsNumber(c))
                        {
                            CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
                            i = 0;
                            if ((sb.Length > 0) || (IsNumber(c)))
                            {
                                sb.Append(c);
                            }
                        }
                        else
                        {
                            i++;
                            sb.Append(c);
                        }
                        break;
                }
            }
            // Closes the final word, which has no trailing separator.
            CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
            return sb.ToString();
        }

        public override string NormalizeInputStreetName(String street)
        {
            // Removes the first parenthesized part, using the same rule as GetCityMainWords,
            // before street normalization.
            if (street.Contains("(") && street.Contains(")"))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > start)
                {
                    street = street.Remove(start, end - start + 1);
                }
            }
            return this.NormalizeStreetName(street);
        }

        public override bool IsPostbox(string streetName)
        {
            // These are plain case-sensitive substring checks, so only lowercase occurrences of
            // the phrases match.
            return streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("post-office box") || streetName.Contains("kuti postare");
        }

        /// <summary>
        /// represents the ISO name of this country
        /// </summary>
        public override string CountryCode
        {
            get
            {
                return "KS";
            }
        }

        /// <summary>
        /// tests, if the country considers the house before the street name (e.g. US-Standard: 509 N 4th Avenue instead of
        /// 4th Avenue N 509)
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// gets the preferred order of languages.
        /// </summary>
        /// <returns>the preferred order of languages, if there are multiple languages given. Otherwise null.</returns>
        public override String[] GetLanguageOrder()
        {
            return new String[] { "ALB", "SCC" };
        }


        /// <summary>
        /// parses house numbers. Very country specific...
        /// </summary>
        /// <param name="house">the house information to parse from</param>
        /// <param name="houseNumber">the resulting house number</param>
        /// <param name="houseLetter">the resulting house letter (or <code>'\0'</code>)</param>
        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
            // Scans from the end for the last digit run and parses it as the house number; the
            // first letter after that run becomes the house letter. If the text before the run
            // still has a hyphen, the digit run closest before the last hyphen is parsed too. Both
            // numbers then go to MiddleHouseNumber and the letter is cleared. For "12-14a", 14 and
            // 'a' are read first, the rest "12-" is cut to "12", and the result is
            // MiddleHouseNumber(14, 12) with no letter. Input without digits keeps -1 and '\0'.
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // parse house number straight-forward
                    int j = i;
                    // Walks j left to the first digit of the run, so j..i spans the whole number.
                    while (j - 1 >= 0)
                    {
                        if (!IsNumber(house[j - 1]))
                        {
                            break;
                        }
                        j--;
                    }
                    houseNumber = -1;
                    // A run too long for int makes TryParse fail, which sets houseNumber to 0, not
                    // -1.
                    Int32.TryParse(house.Substring(j, i - j + 1), out houseNumber);
                    // Starts just past the number and skips non-letters, so "14 b" still yields
                    // 'b'.
                    while (++i < house.Length)
                    {
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(j);
                    if (!String.IsNullOrEmpty(house))
                    {
                        // check for further numbers ("x-y" variants)
                        if (house.Contains("-"))
                        {
                            // Drops the last hyphen and everything after it, then looks for the
                            // nearest digit run before it; if there is none, the first number and
                            // its letter stand, so "a-7b" gives 7 and 'b'.
                            house = house.Remove(house.LastIndexOf('-'));
                            i = house.Length - 1;
                            while (i >= 0)
                            {
                                if (IsNumber(house[i]))
                                {
                                    j = i;
                                    while (j - 1 >= 0)
                                    {
                                        if (!IsNumber(house[j - 1]))
                                        {
                                            break;
                                        }
                                        j--;
                                    }
                                    int houseNumber2 = -1;
                                    Int32.TryParse(house.Substring(j, i - j + 1), out houseNumber2);
                                    if (houseNumber2 > -1)
                                    {
                                        houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
                                    }
                                    houseLetter = '\0';
                                    house = house.Remove(j);
                                    break;
                                }
                                i--;
                            }
                        }
                    }
                    // Only the last digit group, plus at most one before a hyphen, is used; the
                    // outer loop stops here.
                    break;
                }
            }
        }

    }
}
