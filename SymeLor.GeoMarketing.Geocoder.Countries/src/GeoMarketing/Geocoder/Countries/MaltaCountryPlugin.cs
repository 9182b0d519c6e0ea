/*
 * Supplies Malta-specific text rules to the geocoder by overriding GenericCountryPlugin members
 * for city words, postcodes, street names and house numbers. A static constructor sets up shared
 * lookup tables once: a dictionary of unspecific city words, an empty stop-word dictionary, empty
 * street-word arrays and a character filter. The filter folds Maltese dotted and barred letters to
 * plain lowercase ones and deletes apostrophes. Normalize and NormalizeStreetName run text through
 * that filter, and NormalizeInputStreetName cuts a bracketed segment before delegating to
 * NormalizeStreetName. Postcodes are recognized as three letters and four digits, while
 * normalization keeps only the three letters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class MaltaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor; used by Normalize and NormalizeStreetName.
        /// </summary>
        static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Built from an empty list, so GetCityMainWords never stops early on a stop word.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        /// <summary>
        /// GetCityMainWords skips any city word found here; keys are lowercase and looked up
        /// case-sensitively.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static string[] _StopWordsList;
        private static string[] _UnspecificWordsList;
        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord are passed together to
        /// CheckStreetReplace_NoMulti; all three are empty arrays here.
        /// </summary>
        private static string[] _OriginalWords;
        private static string[] _Abbreviations;
        private static bool[] _TitleWord;

        static MaltaCountryPlugin()
        {
            _StopWords = null;
            _UnspecificWords = null;

            _StopWordsList = new string[]
            {
                 };

            // Dictionary.Add below throws on a repeated key, so each entry must be unique.
            _UnspecificWordsList = new string[]
            {
                "il",
                "san",
                "santa"
            };

            _OriginalWords = new string[0];

            _Abbreviations = new string[0];
            _TitleWord = new bool[0];

            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
                _StopWords.Add(_StopWordsList[i], true);
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
                _UnspecificWords.Add(_UnspecificWordsList[i], true);

            // Both cases of ż, ħ, ġ and ċ map to the plain lowercase letter, so "Ħ" and "ħ" both
            // become "h".
            Dictionary<char, string> replaceSequence = new Dictionary<char, string>();
            replaceSequence['\''] = "";
            replaceSequence['ż'] = "z";
            replaceSequence['Ż'] = "z";
            replaceSequence['ħ'] = "h";
            replaceSequence['Ħ'] = "h";
            replaceSequence['ġ'] = "g";
            replaceSequence['Ġ'] = "g";
            replaceSequence['ċ'] = "c";
            replaceSequence['Ċ'] = "c";
            _specialCharFilter = new SpecialCharacterFilter(replaceSequence);
        }

        #region GenericCountryPlugin Overrides

        /// <summary>
        /// Returns the identifying words of a city name in their original order; "il", "san" and
        /// "santa" are skipped, so "san gwann" gives ["gwann"] if NormalizeCityName leaves it
        /// unchanged.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                // Only the first "(" and ")" count, and the bracketed segment is cut only when "("
                // comes first.
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int l = cityName.IndexOf("(");
                    int r = cityName.IndexOf(")");
                    if (l < r)
                        cityName = cityName.Remove(l, r - l + 1);
                }

                // Everything from the first slash on is dropped, so only the first alternative
                // name counts.
                if (cityName.Contains("/"))
                    cityName = cityName.Remove(cityName.IndexOf("/"));

                cityName = NormalizeCityName(cityName);

                List<string> mainWords = new List<string>();

                // Spaces and hyphens both separate words; adjacent separators yield empty strings,
                // which are kept.
                string[] cityParts = cityName.Split(new char[] { ' ', '-' });

                for (int i = 0; i < cityParts.Length; i++)
                {
                    if (_StopWords.ContainsKey(cityParts[i]))
                        break;
                    if (_UnspecificWords.ContainsKey(cityParts[i]))
                        continue;
                    mainWords.Add(cityParts[i]);
                }
                return mainWords.ToArray();
            }

            // A null name gives an empty array rather than null.
            return new string[0];
        }

        public override int GetNonFuzzyLength()
        {
            return 3;
        }

        /// <summary>
        /// Accepts three letters followed by four digits, either directly ("abc1234", length 7) or
        /// after one space ("abc 1234", length 8); every other length fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
                return false;
            if ((postcode.Length == 7) &&
                IsLetter(postcode[0]) && IsLetter(postcode[1]) && IsLetter(postcode[2]) &&
                IsNumber(postcode[3]) && IsNumber(postcode[4]) && IsNumber(postcode[5]) && IsNumber(postcode[6]))
                return true;
            if ((postcode.Length == 8) && 
                IsLetter(postcode[0]) && IsLetter(postcode[1]) && IsLetter(postcode[2]))
            {
                if (postcode[3].Equals(' ') && IsNumber(postcode[4]) && IsNumber(postcode[5]) && IsNumber(postcode[6]) && IsNumber(postcode[7]))
                    return true;
            }
            return false;
        }

        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
                return string.Empty;

            // Delete all non-letters -> this is a fall back if the postcode pattern doesn't match...
            StringBuilder temp = new StringBuilder();
            for (int i = 0; i < postcode.Length; ++i)
            {
                if (IsLetter(postcode[i]))
                    temp.Append(postcode[i]);
            }
            // Upper-casing uses the invariant culture, so the result does not depend on the
            // current locale; "abc 1234" keeps "abc" and becomes "ABC".
            postcode = temp.ToString().ToUpper(CultureInfo.InvariantCulture);
            // return no postcode if it doesn't match the postcode structure for this country.
            if (postcode.Length != 3)
                return string.Empty;
           
            return postcode;
        }


        public override string Normalize(string s)
        {
            // Replacement values are strings, so the output can be longer than the input; a null s
            // throws here.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
                sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the filtered street text and calls CheckStreetReplace_NoMulti, with the empty
        /// arrays, at each word boundary; whiteSpaceCount holds the number of non-separator,
        /// non-digit characters appended since the last boundary.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int whiteSpaceCount = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    // A separator is appended only once the builder holds something, which drops
                    // leading spaces and hyphens.
                    case ' ':
                    case '-':
                        CheckStreetReplace_NoMulti(sb, whiteSpaceCount, _OriginalWords, _Abbreviations, _TitleWord);
                        whiteSpaceCount = 0;
                        if (sb.Length > 0 || IsNumber(c))
                            sb.Append(c);
                        continue;
                    default:
                        // A digit closes the word before it, so in "triq5" the word "triq" is
                        // handed over before the 5 is appended, and the count restarts.
                        if (IsNumber(c))
                        {
                            CheckStreetReplace_NoMulti(sb, whiteSpaceCount, _OriginalWords, _Abbreviations, _TitleWord);
                            whiteSpaceCount = 0;
                            if (sb.Length > 0 || IsNumber(c))
                                sb.Append(c);
                        }
                        else
                        {
                            whiteSpaceCount++;
                            sb.Append(c);
                        }
                        break;
                }
            }
            // Hands over the last word, which has no trailing separator.
            CheckStreetReplace_NoMulti(sb, whiteSpaceCount, _OriginalWords, _Abbreviations, _TitleWord);
            return sb.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            // delete what is written in brackets - maybe we have a word processing problem here
            if (street.Contains("(") && street.Contains(")"))
            {
                int l = street.IndexOf("(");
                int r = street.IndexOf(")");
                if (r > l)
                    street = street.Remove(l, r - l + 1);
            }

            // The result is not trimmed, so a space left where the bracketed segment was cut can
            // remain.
            return NormalizeStreetName(street);
        }

        /// <summary>
        /// Case-sensitive substring tests; a null street name throws.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("kaxxa postali") ||
                streetName.Contains("post-office box") ||
                streetName.Contains("po box") ||
                streetName.Contains("p o box") ||
                streetName.Contains("p o b");
        }

        #endregion
        #region Abstract GenericCountryPlugin Member

        public override string CountryCode
        {
            get { return "MT"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        /// <summary>
        /// Reads the rightmost digit run as the house number and the first letter after it as
        /// houseLetter, so "5a" gives 5 and 'a'. A hyphen before that run marks a range: in "3-7"
        /// the run left of the last hyphen is combined with 7 through MiddleHouseNumber and the
        /// letter is cleared. With no digits the outputs stay -1 and '\0'.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';
            int index;
            for (index = house.Length - 1; index >= 0; --index)
            {
                if (IsNumber(house[index]))
                {
                    int idx;
                    for (idx = index; idx - 1 >= 0; --idx)
                    {
                        if (!IsNumber(house[idx - 1]))
                            break;
                    }
                    houseNumber = -1;
                    // TryParse sets houseNumber to 0 when the digit run overflows an int.
                    Int32.TryParse(house.Substring(idx, index - idx + 1), out houseNumber);

                    // Skips any non-letters after the number until a letter is found; if none
                    // follows, houseLetter stays '\0'.
                    while (index + 1 < house.Length)
                    {
                        index++;
                        if (IsLetter(house[index]))
                        {
                            houseLetter = house[index];
                            break;
                        }
                    }

                    // Only the text before the number remains for the range check.
                    house = house.Remove(idx);

                    if (house != "" && house.Contains("-"))
                    {
                        house = house.Remove(house.LastIndexOf('-'));

                        for (index = house.Length - 1; index >= 0; --index)
                        {
                            if (IsNumber(house[index]))
                            {
                                // The empty loop body moves idx left to the first digit of the
                                // run.
                                for (idx = index; (idx - 1 >= 0) && IsNumber(house[idx - 1]); --idx);

                                int tmp = -1;
                                Int32.TryParse(house.Substring(idx, index - idx + 1), out tmp);
                                // An overflowing run leaves tmp at 0, which still passes this
                                // test.
                                if (tmp > -1)
                                    houseNumber = MiddleHouseNumber(houseNumber, tmp);
                                houseLetter = '\0';
                                house = house.Remove(idx);
                                break;
                            }
                        }
                    }
                    // Only the rightmost number is parsed; the outer scan ends after it.
                    break;
                }
            }
        }

        #endregion
    }
}
