/*
 * Country plugin for Poland that supplies the rules its base class uses to clean and compare
 * Polish address parts. A shared character filter, built once in the static constructor, maps
 * Polish and other accented letters to plain Latin letters and is applied first by every
 * normalizer here. City names are trimmed of bracketed parts and anything after a slash, then
 * split into words, with stop words ending the scan and generic name parts dropped. Street names
 * go through a per-character pass that hands each word to CheckStreetReplace_Multi with three
 * index-aligned tables, and the input variant also drops a leading "ul " or "al ". Postcodes are
 * five digits, shown as "NN-NNN", with a two-digit prefix form "NN-...".
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class PolandCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Assigned only by the static constructor and shared by all instances.
        /// </summary>
        static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Static field initializers run before this body, so the word lists exist here and the
        /// null dictionary initializers are replaced. Dictionary.Add throws on a repeated key, so
        /// each word may appear only once in each list. The character table uses the indexer, which
        /// overwrites instead of throwing.
        /// </summary>
        static PolandCountryPlugin()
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
            // kleine Buchstaben
            specialChars['ł'] = "l";
            // Lowercase accented letters map to plain lowercase letters; the uppercase group
            // further down also maps to lowercase, e.g. 'Ł' becomes "l", while unaccented capitals
            // are not in the table.
            specialChars['ą'] = "a";
            specialChars['ć'] = "c";
            specialChars['ę'] = "e";
            specialChars['à'] = "a";
            specialChars['á'] = "a";
            specialChars['â'] = "a";
            specialChars['ç'] = "c";
            specialChars['é'] = "e";
            specialChars['è'] = "e";
            specialChars['ê'] = "e";
            specialChars['ë'] = "e";
            specialChars['î'] = "i";
            specialChars['í'] = "i";
            specialChars['ì'] = "i";
            specialChars['ï'] = "i";
            specialChars['ô'] = "o";
            specialChars['ò'] = "o";
            specialChars['ó'] = "o";
            specialChars['û'] = "u";
            specialChars['ù'] = "u";
            specialChars['ú'] = "u";
            // One of the few two-letter replacements (ü, æ, œ and their capitals), which is why
            // Normalize sizes its buffer at twice the input length.
            specialChars['ü'] = "ue";
            specialChars['ÿ'] = "y";
            specialChars['ñ'] = "n";
            specialChars['æ'] = "ae";
            specialChars['ń'] = "n";
            specialChars['œ'] = "oe";
            specialChars['ś'] = "s";
            specialChars['ź'] = "z";
            specialChars['ż'] = "z";
            //große Buchstaben
            specialChars['Ą'] = "a";
            specialChars['À'] = "a";
            specialChars['Á'] = "a";
            specialChars['Â'] = "a";
            specialChars['Ć'] = "c";
            specialChars['Ç'] = "c";
            specialChars['Ę'] = "e";
            specialChars['É'] = "e";
            specialChars['È'] = "e";
            specialChars['Ê'] = "e";
            specialChars['Ë'] = "e";
            specialChars['Î'] = "i";
            specialChars['Ì'] = "i";
            specialChars['Í'] = "i";
            specialChars['Ï'] = "i";
            specialChars['Ł'] = "l";
            specialChars['Ń'] = "n";
            specialChars['Ô'] = "o";
            specialChars['Ò'] = "o";
            specialChars['Ó'] = "o";
            specialChars['Ù'] = "u";
            specialChars['Ù'] = "u";
            specialChars['Ú'] = "u";
            specialChars['Ü'] = "ue";
            specialChars['Û'] = "u";
            specialChars['Ÿ'] = "y";
            specialChars['Ñ'] = "n";
            specialChars['Æ'] = "ae";
            specialChars['Œ'] = "oe";
            specialChars['Ś'] = "s";
            specialChars['Ź'] = "z";
            specialChars['Ż'] = "z";
            _specialCharFilter = new SpecialCharacterFilter(specialChars);
        }

        /// <summary>
        /// Copies the filter output into a new string, e.g. "łódź" becomes "lodz". A null input
        /// throws at s.Length.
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
        /// A word from this list ends the city-word scan, so for a name like "poznan nad ..." only
        /// the words before "nad" count.
        /// </summary>
        static string[] _StopWordsList = new string[]
            {
                "nad"//poznan
           };

        /// <summary>
        /// Generic city-name parts that GetCityMainWords drops without stopping, e.g. "gorzow
        /// wielkopolski" yields ["gorzow"]; matching is exact and case-sensitive.
        /// </summary>
        static string[] _UnspecificWordsList = new string[]
            {
                "m",
                "nowe",
                "nowa",
                "nowy",
                "wielkie",
                "zdroj",
                "miasto",
                "wielka",
                "stare",
                "stary",
                "stara",
                "wielkopolski",
                "podlaski",
                "mazowiecki",
                "male",
                "mala",
                "maly"
            };

        /// <summary>
        /// Null returns an empty array. Otherwise at most one bracketed part and everything from
        /// the first slash are cut before NormalizeCityName from the base class runs, and the words
        /// are then filtered as below.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
//Städtenamen, die in Klammern stehen, nicht berücksichtigen
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    // Requires "(" before ")"; only the first "(" and the first ")" are
                    // considered.
                    if (start < end)
                    {
                        cityName = cityName.Remove(start, end - start + 1);
                    }
                }

//Alles nach einem single '/' rausschmeissen
                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                cityName = NormalizeCityName(cityName);
                const char delimit = ' ';

                // No RemoveEmptyEntries here, so adjacent separators such as "a - b" produce empty
                // strings, and these pass both lookups and appear in the result.
                var words = cityName.Split(delimit, '-');

                var result = new List<string>();
                for (int idx = 0; idx < words.Length; idx++)
                {
                    // Stop words end the loop, so every later word is excluded as well.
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
            return 1;
        }

        /// <summary>
        /// Keeps the first two digits of the digit-only form: "61-245" and "61245" both give
        /// "61-...", and fewer than two digits give an empty string.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode)) return string.Empty;
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 2) return string.Empty;
            return postcode.Substring(0, 2) + "-...";
        }

        /// <summary>
        /// Accepts only "NNNNN" or "NN-NNN", so "61245" and "61-245" pass while "61 245" fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode)) 
                return false;
            // Five characters, each checked as a digit by IsNumber.
            if (((postcode.Length == 5) && IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]) && IsNumber(postcode[3]) && IsNumber(postcode[4])))
                return true;
            // Six characters with the hyphen fixed at index 2.
            if (postcode.Length == 6 && IsNumber(postcode[0]) && IsNumber(postcode[1]))
                if (postcode[2].Equals('-') && IsNumber(postcode[3]) && IsNumber(postcode[4]) && IsNumber(postcode[5]))
                    return true;

            return false;

        }

        /// <summary>
        /// Reduces to digits and then formats them: five digits give "NN-NNN", so "61 245" becomes
        /// "61-245", and exactly two digits give the prefix form "61-...", matching
        /// GetShortPostcode. Every other count gives an empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode)) return string.Empty;
            postcode = NO_NUMBER.Replace (postcode, "");
            if (string.IsNullOrEmpty(postcode)) return "";
            if (postcode.Length != 5)
            {
                //kleiner Gap
                if (postcode.Length == 2)
                {
                    postcode += "-...";
                    return postcode;
                }
                else return "";
            }
                // The hyphen goes after the second digit: "61245" becomes "61-245".
                postcode = postcode.Insert(2, "-");
                return postcode;
        }

        /// <summary>
        /// Buffers runs of non-digit, non-separator characters and counts them; a space, a hyphen,
        /// a digit or the end of input first passes the buffer and run length to
        /// CheckStreetReplace_Multi, then resets the count. Leading separators are dropped, and
        /// each digit is appended after its own call with a count of zero.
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

                // Called before the separator or digit is appended, so the word just finished is
                // still the tail of the buffer.
                CheckStreetReplace_Multi(strWork, numberStrCheck, _OriginalWords, _Abbreviations, _TitleWord); // am Ende des Blockes ein Zusatz-Space notwendig

                numberStrCheck = 0;
                // Only separators are skipped while the buffer is empty; a leading digit is kept.
                if (strWork.Length <= 0 && !IsNumber(letter))
                    //keine führenden Leerzeichen, Kommas, etc.
                    continue;
                strWork.Append(letter);
            }
            // Processes the last word, which has no following separator.
            CheckStreetReplace_Multi(strWork, numberStrCheck, _OriginalWords, _Abbreviations, _TitleWord); // Hausnummer immer am Ende --> nach jedem CheckStreetReplace ein zusätzlicher Space anhängen!
            return strWork.ToString();
        }

        /// <summary>
        /// Index-aligned with _Abbreviations and _TitleWord; all three hold 59 entries, e.g. "kolo"
        /// pairs with "k" and "nad" with "n", and any insertion or removal must be made at the same
        /// index in all three.
        /// </summary>
        static string[] _OriginalWords = new string[]
        {
            "admirala",
            "aleja",
            "aleje",
            "arcybiskupa",
            "biskupa",
            "blogoslawionej",
            "chorazego",
            "doktora",
            "generala",
            "harcmistrza",
            "hrabiego",
            "hrabiny",
            "inzyniera",
            "kapitana",
            "kardynala",
            "kolo",
            "kolonia",
            "komandora",
            "kontradmirala",
            "ksiecia",
            "ksiedza",
            "ksieznej",
            "mjr",
            "marszalka",
            "nad",
            "ojca",
            "ojcow",
            "osiedle",
            "plac",
            "plutonowego",
            "podporucznika",
            "podpulkownika",
            "polnocny zachod",
            "polnocny zachod",
            "polnocny wschod",
            "polnocny wschod",
            "polnoc",
            "polnoc",
            "poludnie",
            "poludnie",
            "poludniowy wschod",
            "poludniowy wschod",
            "poludniowy zachod",
            "poludniowy zachod",
            "porucznika",
            "prezydenta",
            "profesora",
            "prymasa",
            "pulkownika",
            "rotmistrza",
            "swietego",
            "swietej",
            "ulica",
            "uliczka",
            "wiceadmirala",
            "wschod",
            "wschod",
            "zachod",
            "zachod"
        };

        /// <summary>
        /// Several abbreviations repeat because several words share one, e.g. "ksiecia", "ksiedza"
        /// and "ksieznej" all map to "ks".
        /// </summary>
        static string[] _Abbreviations = new string[]
        {
            "adm",
            "al",
            "al",
            "abp",
            "bp",
            "bl",
            "chor",
            "dr",
            "gen",
            "hm",
            "hr",
            "hr",
            "inz",
            "kpt",
            "kard",
            "k",
            "kol",
            "kmdr",
            "kadm",
            "ks",
            "ks",
            "ks",
            "mjr",
            "marsz",
            "n",
            "o",
            "oo",
            "os",
            "pl",
            "plut",
            "podpor",
            "pplk",
            "pn-zach",
            "pn-zach",
            "pn-wsch",
            "pn-wsch",
            "pn",
            "pn",
            "pd",
            "pd",
            "pd-wsch",
            "pd-wsch",
            "pd-zach",
            "pd-zach",
            "por",
            "prez",
            "prof",
            "prym",
            "plk",
            "rtm",
            "sw",
            "sw",
            "ul",
            "ul",
            "wiceadm",
            "wsch",
            "wsch",
            "zach",
            "zach"
        };

        /// <summary>
        /// Mostly true; false sits at the indices of "kolo" and "nad" and on the second entry of
        /// each doubled compass-direction pair, e.g. the first "wschod"/"wsch" is true and the
        /// second false.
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
            false,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            false,
            true,
            true,
            true,
            true,
                    true,
            true,
                    true,
                    true,

            false,
            true,
            false,
            true,
            false,
            true,
            false,
            true,
            false,
            true,
            false,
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
            false,
            true,
            false
        };

        /// <summary>
        /// Matches runs of characters other than 0-9; replacing them with "" keeps only ASCII
        /// digits.
        /// </summary>
        static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

//Straße
        public override string NormalizeInputStreetName(string street)
        {
            // Removes the first bracketed part when "(" comes before ")".
            if (street.Contains("(") && street.Contains(")"))
            {
                 int start = street.IndexOf ("(");
                 int end = street.IndexOf (")");
                 if (end > start)
                 {
                     street = street.Remove (start, end - start + 1);
                 }
            }

            street = NormalizeStreetName(street);
            // Only the exact, case-sensitive prefixes "ul " and "al " with a trailing space are
            // cut, three characters each; a name that reduces to just "ul" stays as it is.
            if (street.StartsWith("ul ") || street.StartsWith("al "))
                    street = street.Substring(3);
            return street;
        }
        /// <summary>
        /// Case-sensitive substring tests, e.g. "skrytka pocztowa 5" counts as a postbox.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return (           
                    streetName.Contains("p o box") ||
                    streetName.Contains("po box") ||
                    streetName.Contains("skrytka pocztowa")
                    );
        }
 
        /* Country-specific consts */

        public override string CountryCode { get { return "PL"; } }

        public override bool HouseNumberBeforeStreetName
        {
            get
            {
                return false;
            }
        }

        /*
         * Parsed a house number string into a number and a letter where applicable.
         */
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These stay when the text holds no digit.
            houseNumber = -1;
            houseLetter = '\0';

            // The last digit run is the house number, e.g. "15a" gives 15 and 'a'; the scan for a
            // letter skips other characters after the digits.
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
                    // The result is ignored; an overlong digit run leaves 0 rather than -1.
                    int.TryParse(house.Substring(sstart, pos - sstart + 1), out houseNumber);

                    houseLetter = '\0';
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

                    // For "10-12" the text left is "10-"; cutting at the last hyphen leaves "10",
                    // which is combined with 12 through MiddleHouseNumber, and the letter is
                    // cleared.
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
                    // Stops after the first digit run found from the end, so earlier numbers in
                    // the text are not read.
                    break;                    
                }
            }
        }
    }
}
