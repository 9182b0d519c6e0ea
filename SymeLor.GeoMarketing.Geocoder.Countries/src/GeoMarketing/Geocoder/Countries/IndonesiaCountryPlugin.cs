/*
 * Supplies Indonesia-specific text rules to the geocoder by overriding GenericCountryPlugin
 * members: city names are cut down to their distinctive words, postcodes are checked and reduced
 * to five digits, and street names and house numbers are normalized and parsed. A static
 * constructor fills all shared lookup tables once, before any member runs. These are word
 * dictionaries built from lists, three index-aligned street-word arrays, a digit-only regex and a
 * character filter with an apostrophe mapping. Normalize and NormalizeStreetName pass text through
 * that filter first. NormalizeInputStreetName builds on NormalizeStreetName and then drops a
 * standalone "no " marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class IndonesiaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor; used by Normalize and NormalizeStreetName.
        /// </summary>
        static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Lookup form of _UnspecificWordsList; GetCityMainWords skips any city word found here.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        /// <summary>
        /// Lookup form of _StopWordsList; a hit ends the word scan in GetCityMainWords, but the
        /// list is empty, so no word stops it.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        private static string[] _UnspecificWordsList;
        private static string[] _StopWordsList;
        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord are always passed together to
        /// CheckStreetReplace_NoMulti, so entries at the same position belong together and all
        /// three keep the same length, eight here.
        /// </summary>
        private static string[] _OriginalWords;
        private static string[] _Abbreviations;
        private static bool[] _TitleWord;
        /// <summary>
        /// Matches each run of non-digit characters, so replacing matches with an empty string
        /// leaves only the digits 0-9.
        /// </summary>
        private static Regex NO_NUMBER;

        static IndonesiaCountryPlugin()
        {
            _UnspecificWords = null;
            _StopWords = null;

            // Dictionary.Add below throws on a repeated key, so each entry must be unique; keys
            // are lowercase and looked up case-sensitively.
            _UnspecificWordsList = new string[]
            {
                "1",
                "2",
                "aceh",
                "barat",
                "baru",
                "bojong",
                "daya",
                "dukuh",
                "guning",
                "harjo",
                "jaya",
                "kaja",
                "kaler",
                "kali",
                "kangin",
                "karang",
                "kelod",
                "kidul",
                "kota",
                "koto",
                "kulon",
                "laok",
                "lebak",
                "lor",
                "lubuk",
                "mekar",
                "pasir",
                "rejo",
                "sari",
                "selatan",
                "suka",
                "sungai",
                "tanjung",
                "tengah",
                "timur",
                "udik",
                "ulu",
                "utara",
                "wetan"
            };

            // if finding a stopword in the city name, the city is reduced to the name before the stopword
            // meaning - only first part of the city name is taken into account by the statistics!
            _StopWordsList = new string[]
            {
                 };

            _OriginalWords = new string[]
            {
                "doktor",
                "jalan",
                "jln",
                "blok",
                "komplek",
                "kampung",
                "lorong",
                "street"
            };

            _Abbreviations = new string[]
            {
                "dr",
                "jl",
                "jl",
                "bl",
                "kompl",
                "kg",
                "lor",
                "st"
            };

            _TitleWord = new bool[]
            {
                true,
                true, true,
                true, true, true,
                true,
                true
            };

            NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
                _UnspecificWords.Add(_UnspecificWordsList[i], true);

            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
                _StopWords.Add(_StopWordsList[i], true);

            // The only mapping turns an apostrophe into an empty string.
            Dictionary<char, string> replaceSequence = new Dictionary<char, string>();
            replaceSequence['\''] = "";
            _specialCharFilter = new SpecialCharacterFilter(replaceSequence);
        }

        #region GenericCountryPlugin Overrides

        /// <summary>
        /// Returns the identifying words of a city name in their original order; "jakarta barat"
        /// splits into "jakarta" and "barat", and "barat" is unspecific, giving ["jakarta"] if
        /// NormalizeCityName leaves the text unchanged.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                // Only the first "(" and the first ")" are used; the segment between them,
                // brackets included, is cut only when "(" comes first, so "bogor (kota)" becomes
                // "bogor ".
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int l = cityName.IndexOf("(");
                    int r = cityName.IndexOf(")");
                    if (l < r)
                        cityName = cityName.Remove(l, r - l + 1);
                }

                // Everything from the first slash on is dropped, so only the first of several
                // alternative names counts.
                if (cityName.Contains("/"))
                    cityName = cityName.Remove(cityName.IndexOf("/"));

                cityName = NormalizeCityName(cityName);

                List<string> mainWords = new List<string>();

                // Spaces and hyphens both separate words; adjacent separators yield empty strings,
                // which are kept like any other word.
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


        /// <summary>
        /// Valid only when the input is exactly five characters and removing non-digits still
        /// leaves five, so "12345" passes and "1234a" fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode) || 
                (postcode.Length != 5))
                return false;
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
                return false;

            return true;
        }

        /// <summary>
        /// Keeps only the digits; five are returned as they are, four are left-padded with a zero
        /// ("1234" becomes "01234"), and any other count gives an empty string, so "kode 40115"
        /// becomes "40115".
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
                return string.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");

            if (string.IsNullOrEmpty(postcode))
                return "";

            if (postcode.Length != 5)
            {
                if (postcode.Length == 4)
                    postcode = postcode.PadLeft(5, '0');
                else
                    postcode = "";
            }
            
            return postcode;
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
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
        /// Rebuilds the filtered street text and calls CheckStreetReplace_NoMulti at each word
        /// boundary; whiteSpaceCount counts the non-separator, non-digit characters appended since
        /// the last boundary, that is the length of the word just ended.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int whiteSpaceCount = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    // A space or hyphen ends the current word and is appended only once the
                    // builder holds something, which drops leading separators.
                    case ' ':
                    case '-':
                        CheckStreetReplace_NoMulti(sb, whiteSpaceCount, _OriginalWords, _Abbreviations, _TitleWord);
                        whiteSpaceCount = 0;
                        if (sb.Length > 0 || IsNumber(c))
                            sb.Append(c);
                        continue;
                    default:
                        // A digit also ends the word before it, so in "blok5" the word "blok" is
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
            // The last word has no trailing separator, so it is handed over here.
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

            street = NormalizeStreetName(street);

            // Only the first occurrence of "no " is examined, and case matters; it is removed when
            // it starts the string or follows a space, so "merdeka no 12" becomes "merdeka 12".
            int index = street.IndexOf("no ");
            if (index > -1) // "no " exists
            { 
                if (index == 0 || street[index - 1].Equals(' ')) // beginning of the string or previous character is a space
                { 
                    if (index + 3 < street.Length) 
                        street = street.Substring(0, index) + street.Substring(index + 3);
                    else // "no " is the last in the string
                        street = street.Substring(0, index);
                }
            }

            // Trim removes spaces left at either end by the bracket cut or by removing a trailing
            // "no ".
            return street.Trim();
        }

        /// <summary>
        /// Joins the parts as "district, city"; either part alone is returned without the comma,
        /// and both empty give an empty string.
        /// </summary>
        public override string FormatCity(string cityName, string districtName)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(districtName))
                sb.Append(districtName);

            if (!string.IsNullOrEmpty(cityName))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(cityName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Case-sensitive substring tests; a null street name throws.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("kotak pos") ||
                streetName.Contains("post box");
        }
        #endregion
        #region Abstract GenericCountryPlugin Member

        public override string CountryCode
        {
            get { return "ID"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the rightmost run of digits as the house number and the first letter after it as
        /// houseLetter, so "12b" gives 12 and 'b'. If the text before that run holds a hyphen, the
        /// digit run left of the last hyphen is the other end of a range: "12-16" gives
        /// MiddleHouseNumber(16, 12) with the letter cleared. Without digits the outputs stay -1
        /// and '\0'.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; --i)
            {
                if (IsNumber(house[i]))
                {
                    int leftIdx = i;
                    for (; leftIdx - 1 >= 0; --leftIdx)
                    {
                        if (!IsNumber(house[leftIdx - 1]))
                            break;
                    }
                    houseNumber = -1;
                    // TryParse sets houseNumber to 0 when the digit run overflows an int.
                    Int32.TryParse(house.Substring(leftIdx, i - leftIdx + 1), out houseNumber);
                    // Skips any non-letters after the number until a letter is found; if none
                    // follows, houseLetter stays '\0'.
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // Cuts the string before the number so that the range check only sees what
                    // precedes it.
                    house = house.Remove(leftIdx);

                    if (house != "" && house.Contains("-"))
                    {
                        house = house.Remove(house.LastIndexOf('-'));

                        for (i = house.Length - 1; i >= 0; --i)
                        {
                            if (IsNumber(house[i]))
                            {
                                for (leftIdx = i; (leftIdx - 1 >= 0) && (IsNumber(house[leftIdx - 1])); --leftIdx) ;

                                int tmp = -1;
                                Int32.TryParse(house.Substring(leftIdx, i - leftIdx + 1), out tmp);
                                // An overflowing run leaves tmp at 0, which still passes this
                                // test.
                                if (tmp > -1)
                                    houseNumber = MiddleHouseNumber(houseNumber, tmp);
                                houseLetter = '\0';
                                house = house.Remove(leftIdx);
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
