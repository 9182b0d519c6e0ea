/*
 * Supplies Slovak rules to a generic geocoder base class: it folds accented letters, splits city
 * names into the words worth matching, checks postcodes and rewrites them into the "ddd dd" form,
 * shortens street words through parallel replacement tables, and parses house numbers. A static
 * constructor builds the shared lookup dictionaries and the character filter once, before the
 * first instance is created. After that the methods read this static state and never change it.
 * Street input goes through NormalizeInputStreetName, which rewrites slash house numbers on the
 * raw text, hands the result to NormalizeStreetName for accent folding and abbreviation, and then
 * strips leftover number markers. City names go through GetCityMainWords, which trims brackets and
 * slashes before the inherited NormalizeCityName and the word filtering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;


namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Overrides the generic plugin's country hooks; every table it uses is static, so all
    /// instances share one copy.
    /// </summary>
    public class SlovakiaCountryPlugin : SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin
    {
        /// <summary>
        /// Assigned once in the static constructor and read by Normalize and NormalizeStreetName;
        /// those methods would fail with a null reference if the constructor had not run.
        /// </summary>
        private static SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Only the keys are used, as a set for constant-time lookups; the bool values are always
        /// true.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        /// <summary>
        /// Same set-style use as _StopWords, filled from _UnspecificWordsList in the static
        /// constructor.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// In GetCityMainWords the first of these words ends the scan, so it and every word after
        /// it are dropped.
        /// </summary>
        private static string[] _StopWordsList = new string[3] { "na", "pri", "pod" };
        /// <summary>
        /// The declared size must equal the number of entries or the initializer does not compile.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[72]
        { 
            "hontianske",
            "spissky",
            "nitrianske",
            "zemplinske",
            "laborcom", 
            "stare",
            "vojensky",
            "obvod",
            "gemerska",
            "ves", 
            "velke",
            "nova", 
            "horne", 
            "male", 
            "velky", 
            "velka", 
            "horna", 
            "dolne", 
            "vysny", 
            "vysna", 
            "dolna", 
            "dolny", 
            "mala", 
            "nizny", 
            "vahom", 
            "stara", 
            "maly", 
            "liptovska", 
            "vysne", 
            "horny", 
            "nove", 
            "ruska", 
            "liptovsky", 
            "ostrove", 
            "zitavou",
            "sarisske",
            "svaety",
            "iplom", 
            "slovenska", 
            "cirochou", 
            "toplou", 
            "slovenske", 
            "spisske", 
            "liptovske",
            "novy", 
            "trencianske",
            "spisska",
            "puste",
            "oravska",
            "nizne", 
            "muranska", 
            "zemianske", 
            "ondavou", 
            "bebravou", 
            "oravou", 
            "zemplinska", 
            "nitrou", 
            "dobra", 
            "trnavou", 
            "rimavicou", 
            "plavecky", 
            "hornadom", 
            "kysucou", 
            "cierny", 
            "krajna", 
            "gemerske", 
            "dunajam", 
            "rimavska", 
            "cerveny", 
            "rimavske", 
            "stary",
            "nad",
        };

        /// <summary>
        /// Entry k is replaced by _Abbreviations[k] with flag _TitleWord[k]; the three arrays must
        /// stay aligned and the same length.
        /// </summary>
        private static string[] _OriginalWords = new string[] 
        { 
            // Direction
            "severovychodna",  
            "severozapadna",  
            "juhovychodna",  
            "juhozapadna",  
            "severovychodne",  
            "severozapadne",  
            "juhovychodne",  
            "juhozapadne",  
            
            "juhovychodny", 
            "juhozapadny", 
            "severovychodny", 
            "severozapadny", 

            "severovychod",  
            "severozapad",  
            "juhovychod",  
            "juhozapad",
            
            "vychodny", 
            "severny",
            
            "vychodne",  
            "severne",
            
            "vychodna",  
            "severna",
            
            "zapadne",  
            "zapadna",  
            "zapadny",  

            "vychod",
            "sever",
            "zapad",

            // Title
            "trieda",
            "namestie",            
            "ulica",            
            "dolina",            
            
            // Samples
            "juh",
            "juzny",
            "juzne",
            "juzna",
            "svaety",
            "svaeta",
            "svaeteho",
            "svaetej",
            
            // Titles
            "doktora",
            "profesora",
            "doktor",
            "profesor",
            "inzinier",
            "inziniera",
            "inzinier",
            "podplukovnika",
            "nadporucika",
            "podporucika",
            "podporucik",
            "podplukovnik",
            "plukovnik",
            "nadporucik",
            "porucika",
            "porucik",
            "plukovnik",
            "kapitana",
            "kapitan",
            "rotmajstra",
            "rotmajster",
            "generala",
            "general",
            "majora",
            "major",
            
            "cesta",
            "snp",
        };

        /// <summary>
        /// The last entry expands "snp" into the full phrase rather than shortening a word.
        /// </summary>
        private static string[] _Abbreviations = new string[] 
        { 
            // Direction
            "sv",  
            "sz",  
            "jv",  
            "jz",  
            "sv",  
            "sz",  
            "jv",  
            "jz",  
            
            "jv", 
            "jz", 
            "sv", 
            "sz",  
            
            "sv",  
            "sz",  
            "jv",  
            "jz",  
            
            "v", 
            "s",
            
            "v",  
            "s",
            
            "v",  
            "s",
            
            "z",  
            "z",  
            "z",  
            
            "v",
            "s",
            "z",
            
            // Title
            "tr", 
            "nam", 
            "ul",
            "dol",
            
            // Samples
            "j",
            "j",
            "j",
            "j",
            "sv",
            "sv",
            "sv",
            "sv",
            
            // Titles
            "dr", 
            "prof",
            "dr", 
            "prof",
            "ing",
            "ing",
            "ing",           
            "pplk", 
            "npor",
            "ppor",
            "ppor",
            "pplk",
            "plk", 
            "npor", 
            "por",
            "por",
            "plk",
            "kpt",
            "kpt",
            "rtm",
            "rtm", 
            "gen",
            "gen",   
            "mjr",
            "mjr", 
            
            "c", 
            "slovenskeho narodneho povstania",
        };

        /// <summary>
        /// The two false entries belong to "julne" and "julna".
        /// </summary>
        private static bool[] _TitleWord = new bool[] 
        { 
            // Direction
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
            
            // Title
            true, 
            true, 
            true,
            true,
            
            // Samples
            true, 
            true, 
            false, 
            false, 
            true,
            true,
            true,
            true,

            // Titles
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
        };

        /// <summary>
        /// Matches each run of characters other than ASCII 0-9; replacing matches with "" leaves
        /// only those digits, so "SK-811 01" becomes "81101".
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Runs once before first use of the type; the two lists and the character table must be
        /// ready before any normalization method is called.
        /// </summary>
        static SlovakiaCountryPlugin()
        {
            int i;
            // Dictionary.Add throws on a key that is already present, so a word listed twice in
            // _StopWordsList would make the static constructor fail, and with it every use of the
            // type.
            _StopWords = new Dictionary<string, bool>();
            for (i = 0; i < _StopWordsList.Length; i++)
                _StopWords.Add(_StopWordsList[i], true);

            // The same duplicate rule applies to _UnspecificWordsList; an unspecific word that was
            // also a stop word would never be reached, because the stop check runs first.
            _UnspecificWords = new Dictionary<string, bool>();
            for (i = 0; i < _UnspecificWordsList.Length; i++)
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
   
            // Upper and lower case accented letters both map to lowercase plain letters, and 'æ'
            // and 'œ' each expand to two letters, so filtered text can be longer than the input.
            var charOption = new Dictionary<Char, string>()
            {
                {'à', "a"},
                {'á', "a"},
                {'â', "a"},
                {'ä', "a"},
                {'ç', "c"},
                {'č', "c"},
                {'ď', "d"},
                {'é', "e"},
                {'è', "e"},
                {'ê', "e"},
                {'ë', "e"},
                {'î', "i"},
                {'í', "i"},
                {'ì', "i"},
                {'ï', "i"},
                {'ĺ', "l"},
                {'ľ', "l"},
                {'ň', "n"},
                {'ô', "o"},
                {'ò', "o"},
                {'ó', "o"},
                {'ŕ', "r"},
                {'š', "s"},
                {'ť', "t"},
                {'ù', "u"},
                {'ú', "u"},
                {'ü', "u"},
                {'û', "u"},
                {'ÿ', "y"},
                {'ý', "y"},
                {'ñ', "n"},
                {'æ', "ae"},
                {'œ', "oe"},
                {'ž', "z"},
                
                {'Ä', "a"},
                {'À', "a"},
                {'Á', "a"},
                {'Â', "a"},
                {'Ç', "c"},
                {'Č', "c"},
                {'Ď', "d"},
                {'É', "e"},
                {'È', "e"},
                {'Ê', "e"},
                {'Ë', "e"},
                {'Î', "i"},
                {'Ì', "i"},
                {'Í', "i"},
                {'Ï', "i"},
                {'Ĺ', "l"},
                {'Ľ', "l"},
                {'Ň', "n"},
                {'Ò', "o"},
                {'Ó', "o"},
                {'Ô', "o"},
                {'Ŕ', "r"},
                {'Š', "s"},
                {'Ť', "t"},
                {'Ù', "u"},
                {'Ú', "u"},
                {'Ü', "u"},
                {'Û', "u"},
                {'Ÿ', "y"},
                {'Ý', "y"},
                {'Ñ', "n"},
                {'Æ', "ae"},
                {'Œ', "oe"},
                {'Ž', "z"},
            };
            
            // The filter keeps a reference to charOption, which goes out of scope after this
            // constructor.
            _specialCharFilter = new SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter(charOption);
        }

        /// <summary>
        /// Returns an empty array for null rather than throwing, so callers can pass missing city
        /// names straight through.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName == null)
                return new string[] { };

            // Only the first '(' and the first ')' are used, so "Trnava (okres) (x)" loses
            // "(okres)" and keeps "(x)".
            if ((cityName.Contains("(")) &&
                (cityName.Contains(")")))
            {
                int start = cityName.IndexOf("(");
                int end = cityName.IndexOf(")");

                // If the first ')' comes before the first '(', as in ")a(", nothing is removed.
                if (start < end)
                    cityName = cityName.Remove(start, end - start + 1);
            }

            if (cityName.Contains("/"))
            {
                // Keeps the text before the first '/', so "Kosice/Kassa" keeps "Kosice"; a name
                // that starts with '/' becomes empty and yields one empty word.
                cityName = cityName.Remove(cityName.IndexOf("/"));
            }
            
            // Runs after the bracket and slash trimming, so the inherited normalization only sees
            // the part that is kept.
            cityName = this.NormalizeCityName(cityName);
            // A doubled or trailing separator that survives normalization yields an empty entry,
            // which is neither a stop nor an unspecific word and is kept.
            string[] words = cityName.Split(new char[] { ' ', '-' });

            List<string> mainwords = new List<string>();
            foreach (var word in words)
            {
                // The dictionary compares case-sensitively, so only lowercase words match; for
                // "mesto pod horou" the scan stops at "pod" and returns only "mesto".
                if (_StopWords.ContainsKey(word))
                    break;

                // Unspecific words are skipped without ending the scan: "nove mesto nad vahom"
                // drops "nove", "nad" and "vahom" and returns ["mesto"].
                if (!_UnspecificWords.ContainsKey(word))
                    mainwords.Add(word);
            }
            return mainwords.ToArray();
        }
		
		/// <summary>
        /// return the first //Min (GetNonFuzzyLength(), Mainwords.Length) skip the rest and no wildcard search needed
        /// </summary>
        /// <returns></returns>
        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            // A null or empty postcode is simply not a postcode here, so no exception is raised.
            if (string.IsNullOrEmpty(postcode))
                return false;

            // Accepts "81101" or "811 01"; other spacing or separators fail.
            if ((postcode.Length == 5) &&
                (IsNumber(postcode[0])) &&
                (IsNumber(postcode[1])) &&
                (IsNumber(postcode[2])) &&
                (IsNumber(postcode[3])) &&
                (IsNumber(postcode[4])))
            {
                return true;
            }

            // The six-character form needs three digits, one space and two digits; "811-01" or
            // "811  01" fail.
            if ((postcode.Length == 6) &&
                (IsNumber(postcode[0])) &&
                (IsNumber(postcode[1])) &&
                (IsNumber(postcode[2])))
            {
                if ((postcode[3].Equals(' ')) &&
                    (IsNumber(postcode[4])) &&
                    (IsNumber(postcode[5])))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The output of this method always passes HasPostcodeFormat when it is not empty.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            // A null input returns "" instead of throwing at NO_NUMBER.Replace.
            if (string.IsNullOrEmpty(postcode))
                return string.Empty;

            // Returns digits in "ddd dd" form: "81101" becomes "811 01", "8110" is padded to
            // "08110" and becomes "081 10"; other lengths give "".
            postcode = NO_NUMBER.Replace(postcode, "");

            // Every separator is stripped first, so "811 01", "811-01" and "SK81101" all reach
            // this check as five digits.
            if (postcode.Length != 5)
            {
                if (postcode.Length == 4)
                    postcode = postcode.PadLeft(5, '0');
                else
                    return string.Empty;
            }

            // Matches the six-character form accepted by HasPostcodeFormat.
            postcode = postcode.Insert(3, " ");   // neat whitespace 
            return postcode;
        }

        public override string Normalize(string s)
        {
            // The table can turn one character into two, such as 'œ' into "oe", so a capacity of
            // twice the input avoids regrowth; a null s throws at s.Length.
            var sb = new StringBuilder(2 * s.Length);
            // Characters are copied one by one from whatever sequence ApplyTo yields.
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each word is handed to CheckStreetReplace_NoMulti together with the builder, its letter
        /// count and the three parallel tables, which tie entry k of _OriginalWords to
        /// _Abbreviations[k] and _TitleWord[k].
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder result = new StringBuilder(2 * street.Length);
            // Counts the letters of the word now at the end of result; it is reset to zero each
            // time that word is handed on.
            int spaces_added = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))      
            {      
                switch (c)
                {
                    // A space or hyphen ends the current word, so "juhozapadna-ulica" is checked
                    // as two words.
                    case ' ':
                    case '-':
                    {
                        // The check runs before the separator is appended, so the word being
                        // checked is still the last text in result.
                        CheckStreetReplace_NoMulti( result, spaces_added, _OriginalWords, _Abbreviations, _TitleWord);                                                                
                        spaces_added = 0;                        
                        
                        // A leading space or hyphen is dropped, so the result never starts with a
                        // separator.
                        if ( result.Length <= 0 && ( !IsNumber ( c)) )
                            continue;
                        else
                            result.Append ( c);
                        break;
                    }
                    default:
                    {
                        // A digit also ends a word, so in "ulica12" the word "ulica" is checked
                        // before '1' is appended; digits are never counted as letters.
                        if ( IsNumber ( c ) )
                        {       
                            CheckStreetReplace_NoMulti ( result, spaces_added, _OriginalWords, _Abbreviations, _TitleWord);                                                                
                            spaces_added = 0;                             
                            
                            result.Append ( c);
                        }
                        else                        
                        {
                            // Any other character, including punctuation the filter lets through,
                            // counts toward the current word's length.
                            spaces_added ++;                                 

                            result.Append ( c); 
                        }
                        break;                                                        
                    }
                }    
            }                        
            
            // The last word has no separator after it, so without this call it would never be
            // checked.
            CheckStreetReplace_NoMulti ( result, spaces_added, _OriginalWords, _Abbreviations, _TitleWord);                                                                            

            return result.ToString();
        }

        /// <summary>
        /// Slash numbers are rewritten first, then NormalizeStreetName runs, then the "c d" and
        /// "cislo" clean-ups; the last two rely on text that NormalizeStreetName has already
        /// produced.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            // As in GetCityMainWords, only the first bracket pair is removed, and only when '('
            // comes before ')'.
            if ((street.Contains("(")) &&
                (street.Contains(")")))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");

                if (end > start)
                    street = street.Remove(start, end - start + 1);
            }

            // normalize parts like 10/2553 -> 10
            int index = street.Length - 1;
            // Scans right to left, so the rightmost qualifying slash is the one handled.
            while (index >= 0)
            {
                char c = street[index];
                
                // The slash needs a digit immediately on both sides, so "10 / 25" and "10/a" are
                // left as they are.
                if ((c.Equals('/')) &&
                    (index - 1 >= 0) && 
                    (index + 1 < street.Length) && 
                    (IsNumber(street[index - 1])) && 
                    (IsNumber(street[index + 1])))
                {
                    // These start next to the slash and grow outward over adjacent digits, so for
                    // "ulica 10/2553" they end on "10" and "2553".
                    int index_low = index - 1;
                    int index_high = index + 1;

                    // get lower number
                    while ((index_low - 1 >= 0) &&
                        (IsNumber(street[index_low - 1])))
                        index_low--;

                    // get higher number
                    while ((index_high + 1 < street.Length) &&
                        (IsNumber(street[index_high + 1])))
                        index_high++;

                    // parse the found numbers
                    int iNumberLow = -1;
                    // Digits before the '/', e.g. "4151" in "4151/48".
                    int.TryParse(street.Substring(index_low, index - index_low), out iNumberLow);

                    int iNumberHigh = -1;
                    // Digits after the '/', e.g. "48" in "4151/48".
                    int.TryParse(street.Substring(index + 1, index_high - index), out iNumberHigh);

                    // Trace for "ulica 10/2553": low 10 is smaller than high 2553 and nothing
                    // follows, so Remove(8, 5) cuts "/2553" and leaves "ulica 10".
                    if ((iNumberLow > -1) &&
                        (iNumberHigh > -1))
                    {
                        // When the left number is not smaller, the left number and '/' are
                        // removed: "4151/48" becomes "48".
                        if (iNumberLow >= iNumberHigh)
                        {
                            // tolerance case 4151/48 -> 48
                            street = street.Remove(index_low, (index + 1) - index_low);
                        }
                        else
                        {
                            // 48/49 -> 48
                            if (index_high + 1 != street.Length)
                            {
                                // A letter right after the second number leaves the street
                                // unchanged.
                                if (IsLetter(street[index_high + 1]))
                                {
                                    // this is like
                                    // Tulipánová 1213/1V
                                    break;
                                }
                                else
                                {
                                    // A further '/' after the second number leaves the street
                                    // unchanged.
                                    if (street[index_high + 1].Equals('/'))
                                    {
                                        // this is like
                                        // 896/2/853/6
                                        break;
                                    }
                                }
                            }

                            // Removes '/' and the right number: "48/49" becomes "48".
                            street = street.Remove(index, (index_high + 1) - index);
                        }
                        // Whichever branch ran, only one slash pair is rewritten per call; "1/2
                        // 3/4" becomes "1/2 3" and the left pair stays.
                        break;
                    }
                    else
                    {
                        // If a number failed to parse, the scan continues left of this number.
                        index = index_low - 1;
                    }
                }
                else
                {
                    // No qualifying slash here, so the scan moves one character left; when index
                    // drops below 0, the street goes on unchanged.
                    index--;
                }
            }

            // The "/" handling runs first, on the raw text before accents are mapped and words
            // abbreviated.
            street = this.NormalizeStreetName(street);

            // BRATISLAVA CD 2599
            const string cdProblem = " c d ";

            // Needs the normalized, lowercase street; the spaces around "c d" keep it from
            // matching inside words.
            int indexBratislava = street.IndexOf(cdProblem);
            // " c d " is five characters long, so at least one character must follow the pattern
            // before anything can be removed.
            if ((indexBratislava > -1) &&
                (street.Length > indexBratislava + 5))
            {
                // Index of the space after "c d"; the loop extends it over the digits that follow.
                int index_after = indexBratislava + (cdProblem.Length - 1);

                while (index_after + 1 < street.Length)
                {
                    if (!IsNumber(street[index_after + 1]))
                        break;

                    index_after++;
                }

                // Only when digits follow, "c d " and the digits are removed: "x c d 2599" becomes
                // "x ".
                if (index_after > indexBratislava + (cdProblem.Length - 1))
                {
                    // The removal starts one past the match, so the space before "c" stays and the
                    // words on either side remain separate.
                    street = street.Remove(indexBratislava + 1, index_after - indexBratislava);
                }
            }

            // TAK 45 remove all cislo and all cislo domu 
            street = street.Replace("cislo domu ", "");
            // "cislo domu " is removed first; doing "cislo " first would leave a stray "domu ".
            street = street.Replace("cislo ", "");

            return street;
        }

        /// <summary>
        /// Matches are case-sensitive, so the street name is expected in lowercase.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            // Each phrase may appear anywhere in the name, so a street merely containing
            // "postfach" is treated as a postbox.
            return (streetName.Contains("po box") ||
                    streetName.Contains("p o box") ||
                    streetName.Contains("post-office box") ||
                    streetName.Contains("postfach") ||
                    streetName.Contains("postovy priecinok") ||
                    streetName.Contains("postova priehradka"));
        }

        public override string CountryCode
        {
            // The ISO 3166-1 alpha-2 code for Slovakia.
            get { return "SK"; }
        }

        /// <summary>
        /// Slovak addresses put the number after the street, as in "hlavna 12".
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// Scans from the end for the last digit run; "12a" gives 12 and 'a', and with no digit the
        /// outputs stay -1 and '\0'.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // default values
            houseNumber = -1; 
            // With no digit in house the loop never matches and these defaults are returned; a
            // null house throws at house.Length.
            houseLetter = '\0';

            for (int i = house.Length-1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // Walks left from the last digit to the first digit of the same run, so j..i
                    // spans "123" in "ulica 123b".
                    int j = i;
                    while (((j - 1) >= 0) && (IsNumber(house[j - 1])))
                        j--;

                    // TryParse always assigns its out value, so this reset is overwritten either
                    // way.
                    houseNumber = -1;
                    // A run too long for int makes TryParse fail and sets houseNumber to 0, not
                    // -1.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);

                    // Moving i forward is safe because the outer loop always exits at the final
                    // break; i is later set again for the range search.
                    while ((i + 1) < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // remove the number also from house
                    house = house.Remove(j);

                    // if there is a '-' followed by a number then this is the end number of the house number
                    // the NEW hernumber is the middle between these 
                    if (
                        (!string.IsNullOrEmpty(house)) &&
                        (house.Contains("-")))
                    {
                        // remove '-' and all non numbers after it
                        house = house.Remove(house.LastIndexOf('-'));
                        // Looks for the start number of a range like "10-14" in the text before
                        // the last '-'.
                        i = house.Length - 1;

                        while (i >= 0)
                        {
                            if (IsNumber(house[i]))
                            {
                                j = i;
                                while (((j - 1) >= 0) && (IsNumber(house[j - 1])))
                                    j--;

                                int endHouseNumber = -1;
                                // Trace for "10-14": the first pass gives 14, house becomes "10-"
                                // and then "10", this parse gives 10, and both numbers go to
                                // MiddleHouseNumber with 14 first.
                                int.TryParse(house.Substring(j, i - j + 1), out endHouseNumber);

                                if (endHouseNumber > -1)
                                {
                                    // A range yields one number between both ends, computed by
                                    // MiddleHouseNumber.
                                    houseNumber = MiddleHouseNumber(houseNumber, endHouseNumber);
                                }

                                // A letter is dropped for ranges, so "10-14a" gives a number but
                                // '\0'.
                                houseLetter = '\0';
                                house = house.Remove(j);

                                break;
                            }

                            i--;
                        }
                    }

                    // Only the last digit run and at most one range before it are used; earlier
                    // numbers in house are ignored.
                    break;
                }
            }
        }
    }
}
