/*
 * Country plugin for India that supplies the rules its base class uses to clean and compare Indian
 * address parts. One shared character filter, built once in the static constructor, drops
 * apostrophes, and every normalizer in the class runs input through it first. City names lose
 * parenthesised parts and anything after a slash, then are split into words; words in a stop list
 * end the scan and words in a second list are dropped. Street names go through a per-character
 * pass that hands each finished word to CheckStreetReplace_Multi along with three index-aligned
 * tables. Postcodes must be six digits, and house numbers are read from the last digit run, with
 * an optional letter and an optional hyphenated range.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;


namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class IndiaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Assigned only by the static constructor and shared by all instances, so every normalizer
        /// sees the same character mapping.
        /// </summary>
        static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Static field initializers run before this body, so the word lists already exist here and
        /// the null initializers of the two dictionaries are overwritten. Dictionary.Add throws on
        /// a repeated key, so a word listed twice in either list would make the type fail to
        /// initialize.
        /// </summary>
        static IndiaCountryPlugin()
        {
            _StopWords = new Dictionary<string, bool>();
            for (int idx = 0; idx < _StopWordsList.Length; idx++)
            {
                _StopWords.Add(_StopWordsList[idx], true);
            }
            _UnspecificWords = new Dictionary<string, bool>();
            for (int idx = 0; idx < _UnspecificWordsList.Length; idx++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[idx], true);
            }

            Dictionary<char, string> specialChars = new Dictionary<char, string>();
            // The only mapping here is the apostrophe to nothing, so "kings' road" becomes "kings
            // road" and no other character is changed.
            specialChars['\''] = "";
            /* 
             * If any other special characters need to be treated in the India country plugin in future 
             * than append them to this table above, following the general format: specialChars['<character>'] = "<replacement>";
            */
            _specialCharFilter = new SpecialCharacterFilter(specialChars);
        }

        /// <summary>
        /// Copies the characters produced by the shared filter into a new string. The capacity of
        /// twice the input length only pre-sizes the builder for mappings that expand one character
        /// into two, and nothing else depends on it. A null input throws at s.Length.
        /// </summary>
        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        static Dictionary<string, bool> _StopWords = null;

        // nicht relevante Zusätze von Städtenamen zählen gleichfalls zu den "Stopwords", allerdings nur für die Majorcity
        static Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// Words after any of these are ignored by GetCityMainWords; matching is exact and
        /// case-sensitive under the default string comparer.
        /// </summary>
        static string[] _StopWordsList = new string[]
            {
                "near"
            };

        /// <summary>
        /// Words skipped, not stopping the scan, when GetCityMainWords extracts city main words,
        /// e.g. "new delhi" yields only "delhi".
        /// </summary>
        static string[] _UnspecificWordsList = new string[]
            {
                "area",
                "block",
                "central",
                "city",
                "colony",
                "east",
                "housing",
                "industrial",
                "nagar",
                "new",
                "north",
                "old",
                "park",
                "quarters",
                "railway",
                "road",
                "sector",
                "south",
                "station",
                "street",
                "village",
                "town",
                "township",
                "ward",
                "west"
            };

        /// <summary>
        /// Removes at most one bracketed part, from the first "(" through the first ")", and only
        /// when "(" comes first. For example "delhi (ncr)" becomes "delhi " before Normalize runs,
        /// while ")x(" is left untouched.
        /// </summary>
        public override string NormalizeCityName(string cityName)
        {
            //Städtenamen, die in Klammern stehen, nicht berücksichtigen
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int start = cityName.IndexOf("(");
                int end = cityName.IndexOf(")");
                if (start < end)
                {
                    cityName = cityName.Remove(start, end - start + 1);
                }

            }
            return Normalize(cityName);
        }

        /* function to return most important word(s) in the token */
        public override string[] GetCityMainWords(string cityName)
        {
            // A null name returns an empty array; any other value is cut, normalized and split,
            // e.g. "sector 5 near station" gives ["5"] because "sector" is unspecific and "near"
            // ends the scan. When every word is unspecific, as in "old town", the result is empty.
            if (cityName != null)
            {
                //Städtenamen, die in Klammern stehen, nicht berücksichtigen
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    if (start < end)
                    {
                        cityName = cityName.Remove(start, end - start + 1);
                    }

                }

                /* Alles nach einem single '/' rausschmeissen */
                if (cityName.Contains("/"))
                {
                    // Everything from the first slash on is dropped, so "mumbai/bombay" keeps only
                    // "mumbai".
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                // NormalizeCityName strips a bracketed part again, so a second bracket pair left
                // by the first removal is also cut.
                cityName = NormalizeCityName(cityName);
                /* Setting the delimiter to space and hyphen */
                var words = cityName.Split(new char[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
                var result = new List<string>();
                for (int idx = 0; idx < words.Length; idx++)
                {
                    // A stop word ends the loop, so it and every later word are excluded, not just
                    // the stop word itself.
                    if (_StopWords.ContainsKey(words[idx]))
                        break;

                    if (!_UnspecificWords.ContainsKey(words[idx]))
                        result.Add(words[idx]);
                }
                return result.ToArray();
            }
            return new string[0];
        }

        public override int GetNonFuzzyLength()
        {
            // keine Fuzzy-Suche für einzelne Zeichen
            return 2;
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            // Accepts exactly six characters that are all ASCII digits: if stripping non-digits
            // still leaves six, none were removed. "110001" passes, "11 001" fails.
            if (string.IsNullOrEmpty(postcode)) return false;
            /* no postcode if string is too short */
            if (postcode.Length != 6) return false;
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 6) return false;
            /* valid postcode */
            return true;
        }

        public override string NormalizePostcode(string postcode)
        {
            // Unlike HasPostcodeFormat, separators are tolerated here: "110 001" becomes "110001",
            // and any other digit count gives an empty string.
            if (string.IsNullOrEmpty(postcode)) return string.Empty;
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 6) return string.Empty;
            return postcode;
        }

        /// <summary>
        /// Runs of letters and other non-digit, non-separator characters are buffered and counted;
        /// a space, a hyphen, a digit or the end of input first passes the buffer and the current
        /// run length to CheckStreetReplace_Multi, then resets the count. Separators at the very
        /// start are dropped, and digits are appended one at a time, each preceded by its own
        /// replacement call with a count of zero.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder strWork = new StringBuilder(street.Length * 2);
            int numberStrCheck = 0;
            foreach (char letter in _specialCharFilter.ApplyTo(street))
            {
                switch (letter)
                {
                    case ' ':
                    case '-':
                        break;

                    default:
                        if (!IsNumber(letter))
                        {
                            numberStrCheck++;
                            strWork.Append(letter);
                            continue;
                        }
                        break;
                }

                CheckStreetReplace_Multi(strWork, numberStrCheck, _OriginalWords, _Abbreviations, _TitleWord); // am Ende des Blockes ein Zusatz-Space notwendig

                numberStrCheck = 0;
                // Only separators are skipped while the buffer is empty; a leading digit is still
                // appended, so "12 road" keeps its number.
                if (strWork.Length <= 0 && !IsNumber(letter))
                    /* no leading spaces, commas* */
                    continue;
                strWork.Append(letter);
            }
            // Handles the last word, which has no following separator to trigger the call inside
            // the loop.
            CheckStreetReplace_Multi(strWork, numberStrCheck, _OriginalWords, _Abbreviations, _TitleWord); // Hausnummer immer am Ende --> nach jedem CheckStreetReplace ein zusätzlicher Space anhängen!
            return strWork.ToString();
        }

        /// <summary>
        /// Kept in the same order as _Abbreviations and _TitleWord, e.g. "national highway" and
        /// "nh" share one index; all three tables hold 33 entries, and adding or removing one entry
        /// needs the same change in the other two.
        /// </summary>
        static string[] _OriginalWords = new string[]
        {
            "avenue",
            "beach",
            "boulevard",
            "bridge",
            "bypass",
            "circle",
            "corner",
            "course",
            "crescent",
            "crossing",
            "drive",
            "estate",
            "expressway",
            "gardens",
            "garden",
            "highway",
            "hills",
            "junction",
            "lake",
            "lane",
            "national highway",
            "river",
            "road",
            "route",
            "square",
            "state highway",
            "street",
            "terrace",
            "tower",
            "trail",
            "underpass",
            "walk",
            "way"
        };


        static string[] _Abbreviations = new string[]
        {
            "ave",
            "bch",
            "blvd",
            "brdge",
            "byp",
            "cir",
            "cor",
            "crse",
            "cres",
            "xing",
            "dr",
            "est",
            "expy",
            "gdns",
            "gdn",
            "hwy",
            "hls",
            "jct",
            "lk",
            "ln",
            "nh",
            "rv",
            "rd",
            "rte",
            "sq",
            "sh",
            "st",
            "ter",
            "twr",
            "trl",
            "upas",
            "wk",
            "wy"
        };

        /// <summary>
        /// Every entry is true, one for each index of the two word tables.
        /// </summary>
        static bool[] _TitleWord = new bool[]
        {
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true
        };

        /// <summary>
        /// Matches runs of characters other than 0-9, so replacing them with "" leaves only ASCII
        /// digits.
        /// </summary>
        static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Strips the first bracketed part under the same rule as NormalizeCityName, then applies
        /// the full street normalization.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            if (street.Contains("(") && street.Contains(")"))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > start)
                {
                    street = street.Remove(start, end - start + 1);
                }
            }

            return NormalizeStreetName(street);
        }

        /// <summary>
        /// Plain case-sensitive substring tests on the given text, e.g. "po box 17" counts as a
        /// postbox and "PO Box 17" does not.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return (
                    streetName.Contains("post-office box") ||
                    streetName.Contains("po box") ||
                    streetName.Contains("p o box")
                    );
        }

        /* Country-specific consts */

        public override string CountryCode { get { return "IN"; } }

        public override bool HouseNumberBeforeStreetName
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// District first, then city, joined by ", " only when both are present: "andheri" and
        /// "mumbai" give "andheri, mumbai", and a single non-empty part comes back alone.
        /// </summary>
        public override string FormatCity(string cityName, string districtName)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(districtName))
            {
                sb.Append(districtName);
            }
            if (!string.IsNullOrEmpty(cityName))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(cityName);
            }
            return sb.ToString();
        }

        /*
         * Parsed a house number string into a number and a letter where applicable.
         */
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These defaults remain when the text holds no digit at all.
            houseNumber = -1;
            houseLetter = '\0';

            // Scans from the end so that the last digit run is taken as the house number, e.g.
            // "plot 7b" gives 7 and 'b'.
            for (int pos = house.Length - 1; pos >= 0; pos--)
            {
                if (IsNumber(house[pos]))
                {
                    int sstart = pos;
                    while (sstart - 1 >= 0)
                    {
                        if (!IsNumber(house[sstart - 1]))
                            break;
                        sstart--;
                    }

                    houseNumber = -1;
                    // The return value is ignored; when the run is too long for int, TryParse
                    // leaves 0 rather than -1.
                    int.TryParse(house.Substring(sstart, pos - sstart + 1), out houseNumber);

                    houseLetter = '\0';
                    // Takes the first letter anywhere after the digits and skips other characters,
                    // so "12 / b" still yields 'b'.
                    while ((pos + 1 < house.Length))
                    {
                        pos++;
                        if (IsLetter(house[pos]))
                        {
                            houseLetter = house[pos];
                            break;
                        }
                    }

                    //consume parsed characters
                    house = house.Remove(sstart);

                    // For a range such as "12-14a", the remaining text is "12-"; cutting at the
                    // last hyphen leaves "12", which is combined with 14 through MiddleHouseNumber
                    // and clears the letter.
                    if ((house != "") && house.Contains("-")) // 030632 --> 1. 30632 //2.032
                    {
                        house = house.Remove(house.LastIndexOf('-'));
                        for (pos = house.Length - 1; pos >= 0; pos--)
                        {
                            if (IsNumber(house[pos]))
                            {
                                sstart = pos;
                                while ((sstart - 1 >= 0) && IsNumber(house[sstart - 1]))
                                    sstart--;
                                int secondNumber = -1;
                                int.TryParse(house.Substring(sstart, pos - sstart + 1), out secondNumber);
                                if (secondNumber > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, secondNumber);
                                }
                                houseLetter = '\0';
                                house = house.Remove(sstart);
                                break;
                            }
                        }
                    }
                    // Only the last digit run, plus at most one range partner, is parsed; earlier
                    // numbers are ignored.
                    break;
                }
            }
        }
    }
}
