/*
 * Croatia-specific text rules for the geocoder. Croatian letters are folded to ASCII, city names
 * lose bracketed parts, everything after a slash and filler words, postcodes are reduced to five
 * digits, and street-type words are abbreviated. The static constructor builds the shared
 * SpecialCharacterFilter and word lookups once, and Normalize and NormalizeStreetName both read
 * their characters through that filter. NormalizeInputStreetName removes parentheses and a
 * slash-joined second number, then hands the text to NormalizeStreetName, which checks each
 * finished word with CheckStreetReplace_NoMulti. ParseHouseNumber reads the last number, a
 * following letter and an optional range.
 */
using SymeLor.GeoMarketing.Backend.Geocoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class CroatiaCountryPlugin : GenericCountryPlugin
    {
        #region Special Character Filter

        private static SpecialCharacterFilter _specialCharFilter = null;

        /// <summary>
        /// Field initializers, including those for the word lists below, run before this body.
        /// Dictionary.Add throws on a repeated key, so each list and the character map must hold
        /// every entry only once.
        /// </summary>
        static CroatiaCountryPlugin()
        {
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
                _StopWords.Add(_StopWordsList[i], true);

            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
                _UnspecificWords.Add(_UnspecificWordsList[i], true);

            var dict = new Dictionary<char, string>();
            // The apostrophe maps to nothing. Every other entry maps an upper- or lower-case
            // Croatian letter to a single lower-case ASCII letter, for example 'Đ' to "d".
            dict.Add('\'', "");

            dict.Add('Ć', "c");
            dict.Add('ć', "c");
            dict.Add('Č', "c");
            dict.Add('č', "c");
            dict.Add('Đ', "d");
            dict.Add('đ', "d");
            dict.Add('Š', "s");
            dict.Add('š', "s");
            dict.Add('Ž', "z");
            dict.Add('ž', "z");

            _specialCharFilter = new SpecialCharacterFilter(dict);
        }

        #endregion Special Character Filter

        #region Stop & Unspecific words

        static Dictionary<string, bool> _StopWords = null;
        static Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// A word in this list ends the GetCityMainWords scan, so "na" and everything after it are
        /// dropped.
        /// </summary>
        static string[] _StopWordsList = new string[] { "na" };
        /// <summary>
        /// These words are skipped without ending the scan, so "sveti juraj na bregu" gives
        /// ["juraj"].
        /// </summary>
        static string[] _UnspecificWordsList = new string[] { "sveti", "sveta", "novi", "nova", "gornja" };

        #endregion Stop & Unspecific words

        #region City Words

        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int open = cityName.IndexOf("(");
                    int close = cityName.IndexOf(")");
                    if (open < close)
                        cityName = cityName.Remove(open, close - open + 1);
                }
                // After the parentheses are removed, everything from the first '/' onward is
                // dropped, so "zagreb/sesvete" keeps only "zagreb".
                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }
                cityName = this.NormalizeCityName(cityName);

                string[] citywords = cityName.Split(' ', '-');

                List<string> l_retWords = new List<string>();

                for (int i = 0; i < citywords.Length; i++)
                {
                    if (_StopWords.ContainsKey(citywords[i]))
                        break;
                    if (!_UnspecificWords.ContainsKey(citywords[i]))
                        l_retWords.Add(citywords[i]);
                }

                return l_retWords.ToArray();
            }

            return new string[0];
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        #endregion City Words

        #region Postcodes

        /// <summary>
        /// Matches each run of non-digit characters, so replacing matches with "" keeps only the
        /// digits.
        /// </summary>
        private static System.Text.RegularExpressions.Regex NO_NUMBER = new System.Text.RegularExpressions.Regex("[^0-9]+", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        /// <summary>
        /// True only for exactly five characters that are all digits. "10 00" has five characters
        /// but strips to four digits and fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (String.IsNullOrEmpty(postcode) || postcode.Length != 5)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length != 5)
                return false;

            return true;
        }

        public override string NormalizePostcode(string postcode)
        {
            // Null or empty input returns empty before the regex runs.
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            // After stripping, five digits pass through unchanged and four digits gain a leading
            // zero, so "1000" becomes "01000". Any other digit count returns empty.
            if (postcode.Length != 5)
            {
                if (postcode.Length == 4)
                {
                    postcode = postcode.PadLeft(5, '0');
                }
                else
                    return String.Empty;
            }

            return postcode;
        }

        #endregion Postcodes

        #region Normalize Street

        public override string Normalize(string s)
        {
            // Capacity of twice the length leaves room for replacements longer than one character.
            // A null s throws here.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parallel arrays read by index: "ulica" and "ul" both map to "u", and "aleja" and "al"
        /// map to "a". An entry added to one array needs partners at the same index in the other
        /// two.
        /// </summary>
        static string[] _OriginalWords = new string[] { "cesta", "ulica", "ul", "aleja", "al", "avenija" };
        static string[] _Abbreviations = new string[] { "c", "u", "u", "a", "a", "av" };
        static bool[] _TitleWord = new bool[] { true, true, true, true, true, true };

        public override string NormalizeStreetName(string street)
        {
            StringBuilder result = new StringBuilder(2 * street.Length);

            // Number of characters appended since the last space, dash or digit, which is the
            // length of the word at the end of result.
            int consequent_non_numbers = 0;

            // Each space, dash or digit ends the current word and hands result plus that word's
            // length to CheckStreetReplace_NoMulti. Leading separators are dropped while digits
            // are always kept.
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                ///Space or dash
                if (c == ' ' || c == '-' || IsNumber(c))
                {
                    /// normalize word start
                    CheckStreetReplace_NoMulti(result, consequent_non_numbers, _OriginalWords, _Abbreviations, _TitleWord);
                    consequent_non_numbers = 0;

                    ///Append space only if there is some character inserted already
                    if (result.Length > 0 || IsNumber(c))
                        result.Append(c);
                }
                else
                {
                    consequent_non_numbers++;
                    result.Append(c);
                }

            }

            // The last word has no separator after it, so it is checked once more after the loop.
            CheckStreetReplace_NoMulti(result, consequent_non_numbers, _OriginalWords, _Abbreviations, _TitleWord);

            return result.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            // The first '(' through the first ')' is cut, and only when they appear in that order.
            if (street.Contains("(") && street.Contains(")"))
            {
                int open = street.IndexOf("(");
                int close = street.IndexOf(")");
                if (close > open)
                    street = street.Remove(open, close - open + 1);
            }

            // Looks for the first '/' with a digit one or two places before it and a digit right
            // after it, then removes the slash and the digit run that follows. So "Ilica 12/3"
            // becomes "Ilica 12" and "Ilica 12 /3" becomes "Ilica 12 ". The break limits this to
            // one slash.
            for (int i = 0; i < street.Length; i++)
            {
                if (street[i].Equals('/'))
                {
                    if ((i - 1 >= 0 && IsNumber(street[i - 1])) ||
                        (i - 2 >= 0 && IsNumber(street[i - 2])))
                    {
                        if (i + 1 < street.Length && IsNumber(street[i + 1]))
                        {
                            int j = i + 1;
                            while (j + 1 < street.Length && IsNumber(street[j + 1]))
                                j++;
                            street = street.Substring(0, i) + street.Substring(j + 1);
                            break;
                        }
                    }
                }
            }

            // The character filter and abbreviation run only here, so the slash check above sees
            // the raw text.
            street = NormalizeStreetName(street);
            
            return street;
        }

        #endregion Normalize Street

        #region House Numbers

        /// <summary>
        /// These are case-sensitive tests on lower-case forms. "pp " counts only at the start of
        /// the name, the others anywhere in it.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return
                streetName.Contains("po box") ||
                streetName.Contains("p o box") ||
                streetName.Contains("post-office box") ||
                streetName.StartsWith("pp ") ||
                streetName.Contains("postanski pretinac");
        }

        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';

            // Reads the last digit run, as the Chile plugin does, but then takes the first letter
            // found anywhere after that run rather than only one directly after an optional '/' or
            // '-'. For example, "12 - b" gives 12 and 'b'.
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int start = i;
                    while (start - 1 >= 0 && IsNumber(house[start - 1]))
                    {
                        start--;
                    }
                    houseNumber = -1;
                    // If the run overflows an int, int.TryParse stores 0, overwriting the -1.
                    int.TryParse(house.Substring(start, i - start + 1), out houseNumber);

                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    // Cutting house at the run's start leaves only the text before the number for
                    // the range check.
                    house = house.Remove(start);

                    // A '-' in that remaining text marks a range. The nearest digit run before the
                    // last '-' is parsed, MiddleHouseNumber receives the last number first and
                    // that earlier number second, and the letter is cleared. For example, "5-7"
                    // calls MiddleHouseNumber(7, 5).
                    if (!String.IsNullOrEmpty(house) && house.Contains("-"))
                    {
                        //Remove last ending point before '-'
                        house = house.Remove(house.LastIndexOf('-'));
                        //Find the number starting at end
                        i = house.Length - 1;
                        while (i >= 0)
                        {
                            if (IsNumber(house[i]))
                            {
                                start = i;
                                while (start - 1 >= 0 && IsNumber(house[start - 1]))
                                {
                                    start--;
                                }

                                int endParse = -1;
                                int.TryParse(house.Substring(start, i - start + 1), out endParse);
                                if (endParse > -1)
                                    houseNumber = MiddleHouseNumber(houseNumber, endParse);
                                houseLetter = '\0';
                                house = house.Remove(start);


                                break;
                            }

                            i--;
                        }
                    }
                    break;
                }
            }
        }

        #endregion House Numbers

        #region Country code

        /// <summary>
        /// ISO 3166-1 alpha-2 code for Croatia.
        /// </summary>
        public override string CountryCode
        {
            get { return "HR"; }
        }

        #endregion Country code

        #region House Number format

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        #endregion House Number format
    }
}
