/*
 * Adapts the generic geocoder plugin to New Zealand address data: cleaning city, street and
 * postcode text, splitting city names into lookup words, spotting postbox addresses and pulling a
 * house number and letter out of house text. The static constructor turns the word lists into
 * lookup dictionaries and builds the apostrophe filter that Normalize, NormalizeCityName and
 * NormalizeStreetName all apply. City and street input first lose their first bracketed span, then
 * pass through the shared normalizers; street words are handed to the inherited replacement helper
 * together with the three parallel word tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class NewZealandCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Shared by every instance; it is built once in the static constructor, from a map that
        /// sends the apostrophe to an empty string.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;
        /// <summary>
        /// Empty, so _StopWords has no keys and GetCityMainWords never stops early.
        /// </summary>
        private static string[] _StopWordsList = new string[] { };
        /// <summary>
        /// Lowercase words that GetCityMainWords drops from a city name; the lookup is exact, so
        /// only parts that are already lowercase match.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] { "bay",
"beach",
"central",
"creek",
"downs",
"east",
"forest",
"heights",
"hills",
"hill",
"island",
"lake",
"lower",
"mount",
"new",
"north",
"park",
"point",
"port",
"river",
"saint",
"south",
"te",
"the",
"valley",
"west",
"upper" };

        /// <summary>
        /// Street-type words; this array, _Abbreviations and _TitleWord each hold 72 entries and
        /// are passed together, so an entry added or removed in one must be matched at the same
        /// position in the other two.
        /// </summary>
        private static String[] _OriginalWords = new string[]{   "alley",
    "apartment",
    "apt",
    "arcade",
    "avenue",
    "bend",
    "boulevard",
    "branch",
    "bridge",
    "bypass",
    "causeway",
    "center",
    "centre",
    "central",
    "chase",
    "circle",
    "close",
    "court",
    "cove",
    "crescent",
    "crest",
    "dale",
    "drive",
    "entrance",
    "esplenade",
    "expressway",
    "extension",
    "ferry",
    "flat",
    "floor",
    "gardens",
    "garden",
    "glen",
    "green",
    "grove",
    "heights",
    "highway",
    "hill",
    "key",
    "kiosk",
    "ksk",
    "level",
    "motorway",
    "parade",
    "parkway",
    "passage",
    "place",
    "plaza",
    "point",
    "port",
    "quay",
    "rest",
    "ridge",
    "road",
    "room",
    "route",
    "saint",
    "shop",
    "square",
    "state",
    "street",
    "suite",
    "terrace",
    "track",
    "trail",
    "tunnel",
    "underpass",
    "unit",
    "view",
    "villa",
    "vista",
    "walk" };
        private static String[] _Abbreviations = new String[]{   "aly",
    "",
    "",
    "arc",
    "ave",
    "bnd",
    "blvd",
    "br",
    "brdge",
    "byp",
    "cswy",
    "ctr",
    "ctr",
    "ctrl",
    "ch",
    "cir",
    "cl",
    "ct",
    "cv",
    "cres",
    "crst",
    "dl",
    "dr",
    "ent",
    "esp",
    "expy",
    "ext",
    "fry",
    "",
    "",
    "gdns",
    "gdn",
    "gln",
    "grn",
    "grv",
    "hts",
    "hwy",
    "hl",
    "ky",
    "",
    "",
    "",
    "mtwy",
    "pde",
    "pkwy",
    "psge",
    "pl",
    "plz",
    "pt",
    "prt",
    "qy",
    "rst",
    "rdg",
    "rd",
    "",
    "rte",
    "st",
    "",
    "sq",
    "s",
    "st",
    "",
    "tce",
    "trk",
    "trl",
    "tunl",
    "upas",
    "",
    "vw",
    "",
    "vis",
    "wk" };

        /// <summary>
        /// One flag per entry of _OriginalWords, kept at the same length of 72.
        /// </summary>
        private static readonly bool[] _TitleWord = new bool[72] {
        true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
        true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
        true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
        true, true, true, true, true, true, true, true, true, true, true, true};

        /// <summary>
        /// Matches each run of characters other than ASCII digits, so replacing matches with ""
        /// keeps only the digits.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);


        /// <summary>
        /// Dictionary.Add throws on a repeated key, so a duplicate in either word list makes the
        /// type fail to initialize.
        /// </summary>
        static NewZealandCountryPlugin()
        {
            int i;
            _StopWords = new Dictionary<string, bool>();
            for (i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            _UnspecificWords = new Dictionary<string, bool>();
            for (i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }
            Dictionary<char,string> dict =new Dictionary<char,string>();
            dict.Add('\'', "");
            _specialCharFilter = new SpecialCharacterFilter(dict);

            
        }

        public override string Normalize(string s)
        {
            // A null argument throws here; the filter's output is copied character by character
            // into the builder.
            var result = new StringBuilder(2 * s.Length);
            foreach (var c in _specialCharFilter.ApplyTo(s))
            {
                result.Append(c);
            }
            return result.ToString();
        }

        public override string NormalizeCityName(string cityName)
        {
            // Only the first '(' and the first ')' are used, and the span is removed only when the
            // '(' comes first; "Town (Area)" becomes "Town " with the space kept.
            if ((cityName.Contains("(")) && (cityName.Contains(")")))
            {
                var indStart = cityName.IndexOf("(");
                var indEnd =  cityName.IndexOf(")");
                if (indStart < indEnd)
                {
                    cityName= cityName.Remove(indStart, indEnd - indStart + 1);
                }
            }
            // The prefix tests are case-insensitive through ToLower, and each removes exactly the
            // prefix length, 3 for "rd " and 15 for "rural delivery ", so "RD 2 Town" becomes "2
            // Town".
            if (cityName.ToLower().StartsWith("rd "))
            {
                cityName = cityName.Remove(0, 3);
            }
            if (cityName.ToLower().StartsWith("rural delivery "))
            {
                cityName = cityName.Remove(0, 15);
            }
            // Removing " rd" keeps the following space, so the words on either side stay
            // separate.
            var ind = cityName.ToLower().IndexOf(" rd ");
            if (ind > -1)
            {
                cityName = cityName.Remove(ind, 3);
            }
            // " rural delivery" is 15 characters, so as with " rd" the trailing space survives;
            // only the first occurrence is removed.
            ind = cityName.ToLower().IndexOf(" rural delivery ");
            if (ind > -1)
            {
                cityName = cityName.Remove(ind, 15);
            }
            return Normalize(cityName);
        }

        /// <summary>
        /// Produces the words that identify a city: the bracketed span and anything from the first
        /// '/' on are dropped, then the name is normalized and split on spaces and hyphens. For
        /// example "palmerston north" gives ["palmerston"], since "north" is unspecific. Repeated
        /// separators yield empty parts, which are kept; null input returns an empty array.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if ((cityName.Contains("(")) && (cityName.Contains(")")))
                {
                    var indStart = cityName.IndexOf("(");
                    var indEnd = cityName.IndexOf(")");
                    if (indStart < indEnd)
                    {
                        cityName = cityName.Remove(indStart, indEnd - indStart + 1);
                    }
                }
                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }
                cityName = NormalizeCityName(cityName);
                var parts = cityName.Split(new char[] { ' ', '-' });
                var result = new List<string>();
                for (int j = 0; j < parts.Length; j++)
                {
                    // A stop word ends the scan, so words after it are ignored as well.
                    if (_StopWords.ContainsKey(parts[j]))
                    {
                        break;
                    }
                    if (!_UnspecificWords.ContainsKey(parts[j]))
                    {
                        result.Add(parts[j]);
                    }
                }
                return result.ToArray();
            }
            return new string[] { };
        }

        public override int GetNonFuzzyLength()
        {
            return 1;
        }

        /// <summary>
        /// Keeps only the digits, then accepts four of them or pads three with a leading zero; "NZ
        /// 632" becomes "0632", while "12345" or a text with no digits gives "".
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }

            // remove every non-digit
            postcode = NO_NUMBER.Replace(postcode, "");

            // check if post code is basically ok
            if (string.IsNullOrEmpty(postcode))
            {
                return "";
            }
            if (postcode.Length != 4)
            {
                if (postcode.Length == 3)
                {
                    postcode = "0" + postcode;
                }
                else
                {
                    postcode = string.Empty; // wrong format
                }
            }
            return postcode;
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            // Both length checks must pass, so all four characters have to be digits; unlike
            // NormalizePostcode, a three-digit code such as "632" is rejected here.
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 4)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
                return false;
            
            return true;
        }
        
        
        /// <summary>
        /// Letters build up the current word and are counted in currWord. A space, a hyphen or a
        /// digit ends the word: the inherited helper is called with that count and the count is
        /// reset. The separator is then appended unless the result is still empty, which drops
        /// leading spaces and hyphens, while digits are always kept. For "  Main Road" the helper
        /// sees counts of 4 and 4, and the output starts at "Main".
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            var result = new StringBuilder(2 * street.Length);
            var currWord = 0;
            foreach (var c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    case ' ':
                    case '-':
                        break;
                    default:
                        if (!IsNumber(c))
                        {
                            currWord += 1;
                            result.Append(c);
                            continue;
                        }
                        break;
                }
                CheckStreetReplace_NoMulti(result, currWord, _OriginalWords, _Abbreviations, _TitleWord);
                currWord = 0;
                if ((result.Length > 0) || IsNumber(c))
                {
                    result.Append(c);
                }
            }
            // The last word has no separator after it, so it needs this final call.
            CheckStreetReplace_NoMulti(result, currWord, _OriginalWords, _Abbreviations, _TitleWord);
            return result.ToString();
        }

       
        public override string NormalizeInputStreetName(string street)
        {
            // Same first-bracket removal as in NormalizeCityName, applied only to street text
            // typed as input before it is normalized.
            if ((street.Contains("(")) && (street.Contains(")")))
            {
                var indStart = street.IndexOf("(");
                var indEnd = street.IndexOf(")");
                if (indEnd > indStart)
                {
                    street = street.Remove(indStart, indEnd - indStart + 1);
                }
            }
            return NormalizeStreetName(street);
        }

        /// <summary>
        /// Builds "district, city postcode", skipping empty parts without leaving a stray
        /// separator; "Takapuna", "Auckland" and "0622" give "Takapuna, Auckland 0622".
        /// </summary>
        public override string FormatCity(string postcode, string cityName, string districtName)
        {
            var result = new StringBuilder();
            string city = FormatCity(cityName, districtName);
            if (!string.IsNullOrEmpty(city))
            {
                result.Append(city);
            }
            if (!string.IsNullOrEmpty(postcode))
            {
                if (result.Length > 0)
                    result.Append(" ");
                result.Append(postcode);
            }
            return result.ToString();
        }

        public override string FormatCity(string city, string district)
        {
            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(district))
            {
                result.Append(district);
            }
            if (!string.IsNullOrEmpty(city))
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(city);
            }
            return result.ToString();
        }

        public override bool IsPostbox(string streetName)
        {
            // The checks are case-sensitive substring tests, so the caller must pass lowercase
            // text; a null street name throws.
            return ((streetName.Contains("post-office box"))
                || (streetName.Contains("po box"))
                || (streetName.Contains("p o box"))
                || (streetName.Contains("private bag"))
                || (streetName.Contains("pigeon hole"))
                || (streetName.Contains("pigeonhole"))
                || (streetName.Contains("response bag"))
                || (streetName.Contains("poste restante"))
                || (streetName.Contains("counter delivery")));
        }

        public override string CountryCode
        {
            get { return "NZ"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        

        /// <summary>
        /// Yields -1 and '\0' when the text has no digit. Otherwise the last run of digits is the
        /// number and the first letter after it is the letter, so "5/23A" gives 23 and 'A', and the
        /// "5" is ignored.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int j = i;
                    while ((j - 1 >= 0) && (IsNumber(house[j - 1])))
                    {
                        j--;
                    }
                    houseNumber = -1;
                    // int.TryParse writes 0 when it fails, so a run of digits too long for int
                    // leaves houseNumber at 0, not -1.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);
                    // Moves past non-letter characters, so "23 A" also yields 'A'.
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(j);
                    // A hyphen before the number marks a range; the last run of digits before the
                    // last hyphen is the other end. For "12-14b", 14 and 12 go to
                    // MiddleHouseNumber and the letter 'b' is cleared.
                    if ((house != "") && (house.Contains("-")))
                    {
                        house = house.Remove(house.LastIndexOf('-'));
                        for (i = house.Length - 1; i >= 0; i--)
                        {
                            if (IsNumber(house[i]))
                            {
                                j = i;
                                while ((j - 1 >= 0) && (IsNumber(house[j - 1])))
                                {
                                    j--;
                                }
                                var houseNumberAdd = -1;
                                int.TryParse(house.Substring(j, i - j + 1), out houseNumberAdd);
                                if (houseNumberAdd > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, houseNumberAdd);
                                }
                                houseLetter = '\0';
                                house = house.Remove(j);
                                return;
                            }
                        }
                    }
                    // Reached when there is no hyphen, or no digit before it, so the last number
                    // and its letter stand as found.
                    return;
                }
            }
        }
    }
}
