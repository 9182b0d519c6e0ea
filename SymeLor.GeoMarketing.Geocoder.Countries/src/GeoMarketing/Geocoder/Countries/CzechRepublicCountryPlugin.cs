/*
 * Supplies the Czech Republic rules that the generic geocoder plugin calls for text, city, street,
 * postcode and house-number handling. The static constructor turns the word lists into lookup
 * dictionaries and builds a filter that folds Czech and other accented letters to plain ASCII.
 * Normalize and NormalizeStreetName run text through that filter. Street names are shortened word
 * by word with the inherited single-word abbreviation helper and three index-aligned arrays.
 * NormalizeInputStreetName first strips a bracketed part and reduces a slash-separated number
 * pair, while postcodes are kept as five digits and ParseHouseNumber reads the rightmost digit
 * run, a following letter and an optional dash partner.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Data.SqlClient;


namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Czech address rules: folds Czech accents, cuts city names at prepositions, accepts "12345"
    /// or "123 45" postcodes, and reduces "a/b" house numbers to one number.
    /// </summary>
    public class CzechRepublicCountryPlugin : GenericCountryPlugin
    {
        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Both are built from the word lists in the static constructor and are used only for
        /// membership tests; every value is true.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static Dictionary<string, bool> _StopWords = null;
        /// <summary>
        /// A city word is skipped only on an exact match with an entry, so entries are written
        /// without accents, as the filter produces them. "hradec" is listed too, so "hradec
        /// kralove" keeps only "kralove".
        /// </summary>
        private static string[] _UnspecificWordsList =
        {
            "bele", "bila", "bile", "bily",
			"cerna", "cerne", "cerny", "cervena", "cervene", "cerveny",
            "ceska", "ceske", "cesky",
			"dlouha", "dlouhe", "dlouhy",
            "dolni",
			"hlasna",
            "horni", "horska", "hradec",
			"kamenna", "kamenne", "kamenny", "klaster",
			"klasterska", "kostelni", "kostelecke",
			"krasna", "krasne", "krasny",
			"lazne",
			"lesni",
			"mala", "male", "maly", "mestec", "mlada", "mlade", "mlady",
			"mlynske",
			"moravska", "moravske", "moravsky", "moravskoslezsky",
			"nove", "nova", "novy",
			"panenska", "panenske", "panensky",
			"pleteny",
			"polni",
			"predni", "prostredni",
			"radkova",
			"slezske", "srbska",
			"stare", "stara", "stary",
			"stribrna", "svaty",
			"trhova", "trhove", "trhovy",
			"uherske", "valasska", "valasske", "valassky",
			"velika", "velka", "velke", "velky",
			"vysoka", "vysoke", "vysoky","zadni","vyssi",
			"zelena", "zelenecka", "zlata",
        };
        /// <summary>
        /// A city name is cut at the first of these words, so "Usti nad Labem" keeps only "usti".
        /// </summary>
        private static string[] _StopWordsList = 
        { 
            "nad",
            "na",
            "u",
            "ve",
            "v",
            "pod"
        };
        /// <summary>
        /// The index of each entry must match _Abbreviations and _TitleWord. Both arrays hold 44
        /// items; any change has to keep all three aligned.
        /// </summary>
        private static string[] _OriginalWords =
        {          
             "doktora",	    "doktor",	    "generala",	        "general",	        "inzenyra",	        "inzenyr",	        "jihovychodni",	    "jihovychod",
             "jihozapadni",	"jihozapad",	    "jih",			    "jizni",		    "kapitana", 	    "kapitan",	        "majora", 		    "major",
             "nabrezi",		"nadporucika",	"nadporucik",	    "namesti",			"podplukovnika", 	"podplukovnik",	    "plukovnika",	    "plukovnik", 
             "podporucika",	"podporucik",   "porucika",			"porucik",	"profesora",		"profesor",	    "rotmistra",	    "rotmistr",
             "severozapadni",	"severozapad",	    "severovychodni",	"severovychod",	    "severni",	        "sever",	        "trida",		    "ulice",
             "vychodni",		"vychod",	    "zapadni",			"zapad",
        };
        /// <summary>
        /// Each entry replaces the _OriginalWords entry at the same index, so "namesti" becomes
        /// "nam" and "ulice" becomes "ul".
        /// </summary>
        private static string[] _Abbreviations =
        {
             "dr",		    "dr",		    "gen",	            "gen",	            "ing",	            "ing",	            "jv",     	        "jv", 	            
             "jz",	        "jz",		    "j",		        "j",		        "kpt",	            "kpt",	            "mjr", 		        "mjr", 	            
             "nabr",		"npor",             "npor",		        "nam", 		        "pplk",	            "pplk",	            "plk",	            "plk",
             "ppor",		"ppor",		    "por",		        "por",	            "prof",	            "prof",	            "rtm",	            "rtm",
             "sz",	        "sz",		    "sv",	            "sv",	            "s",	            "s",		        "tr",		        "ul",	            
             "v",	        "v",		    "z",		        "z"
        };
        /// <summary>
        /// One flag per _OriginalWords entry, passed to the abbreviation helper together with the
        /// word and abbreviation at the same index.
        /// </summary>
        private static bool[] _TitleWord =
        {
            true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
            true, true, true, true, true, true, true, true, true, true,true, true, true, true, true,
            true, true, true, true, true, true, true,true, true, true, true, true, true,true
        };

        /// <summary>
        /// Matches each run of non-digit characters; replacing those runs with an empty string
        /// keeps only the digits 0-9.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Field initializers have already run here, so the lists are complete. Dictionary.Add
        /// throws on a repeated key, so a duplicate in either list would make the type initializer
        /// fail.
        /// </summary>
        static CzechRepublicCountryPlugin()
        {
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            Dictionary<char, string> filters = new Dictionary<char, string>();
            // Lower and upper case both fold to lower-case ASCII, so the output is lower case
            // whatever the input was.
            filters['ď'] = "d";
            filters['ů'] = "u";
            filters['ť'] = "t";
            filters['í'] = "i";
            filters['ě'] = "e";
            filters['ř'] = "r";
            filters['č'] = "c";
            filters['ý'] = "y";
            filters['ú'] = "u";
            filters['á'] = "a";
            filters['é'] = "e";
            filters['ň'] = "n";
            filters['š'] = "s";
            filters['ó'] = "o";
            filters['ž'] = "z";
            // Grave-accented vowels are folded as well, so a spelling with a grave accent matches
            // the plain one.
            filters['è'] = "e";
            filters['ì'] = "i";
            filters['ù'] = "u";
            filters['à'] = "a";
            filters['ò'] = "o";

            filters['Ď'] = "d";
            filters['Ů'] = "u";
            filters['Ť'] = "t";
            filters['Í'] = "i";
            filters['Ě'] = "e";
            filters['Ř'] = "r";
            filters['Č'] = "c";
            filters['Ý'] = "y";
            filters['Ú'] = "u";
            filters['Á'] = "a";
            filters['É'] = "e";
            filters['Ň'] = "n";
            filters['Š'] = "s";
            filters['Ó'] = "o";
            filters['Ž'] = "z";
            filters['È'] = "e";
            filters['Ì'] = "i";
            filters['Ù'] = "u";
            filters['À'] = "a";
            filters['Ò'] = "o";
            // The filter is static, so all instances share it and it is built once per application
            // domain.
            _specialCharFilter = new SpecialCharacterFilter(filters);
        }


        public override string Normalize(string s)
        {
            // A null string throws here, and the builder capacity is only a starting size.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (var c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    // Only the text from the first "(" through the first ")" is removed: "Lhota
                    // (okres Kladno)" leaves "Lhota ".
                    if (start < end)
                        cityName = cityName.Remove(start, end - start + 1);
                }

                if (cityName.Contains("/"))
                {
                    // Text from the first "/" on is dropped, so only the part before it is split
                    // into words.
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                // NormalizeCityName is inherited. Its result is split on spaces and hyphens, and
                // empty pieces from doubled separators are kept as words.
                cityName = NormalizeCityName(cityName);
                string[] words = cityName.Split(new char[] { ' ', '-' });
                List<string> _result = new List<string>();
                // For normalized words "nove mesto nad metuji", "nove" is skipped, "mesto" is kept
                // and "nad" stops the scan, giving ["mesto"].
                for (int i = 0; i < words.Length; i++)
                {

                    // The word that ends the scan is left out of the result along with everything
                    // after it.
                    if (_StopWords.ContainsKey(words[i]))
                        break;
                    // Adjectives such as "nove" or "horni" are skipped so that the proper noun
                    // becomes the main word. Unlike the Turkish rules, short words and numbers are
                    // kept.
                    if (_UnspecificWords.ContainsKey(words[i]))
                        continue;

                    _result.Add(words[i]);
                }
                return _result.ToArray();
            }
            else
            {
                // A null name yields an empty array instead of throwing.
                return new string[0];
            }
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            //5 digits, also written as 3+2 digits
            if (string.IsNullOrEmpty(postcode))
                return false;
            // xxxxx => 5 digits
            if (postcode.Length == 5 && IsNumber(postcode[0]) && IsNumber(postcode[1])
                && IsNumber(postcode[2]) && IsNumber(postcode[3]) && IsNumber(postcode[4]))
                return true;
            // xxx_ __ => 3+2 digits
            if (postcode.Length == 6 && IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]))
            {
                // Position 3 must be exactly a space: "110 00" passes, while "110-00" fails.
                if (postcode[3].Equals(' ') && IsNumber(postcode[4]) && IsNumber(postcode[5]))
                    return true;
            }
            // Any other length is rejected, including the four-digit "1100" that NormalizePostcode
            // pads.
            return false;
        }

        public override string NormalizePostcode(string postCode)
        {
            if (string.IsNullOrEmpty(postCode))
                return string.Empty;
            // Removing non-digits turns "123 45" into "12345", so both accepted forms normalize
            // the same way.
            postCode = NO_NUMBER.Replace(postCode, "");
            // Four digits get a leading zero, so "1100" becomes "01100". Any count other than four
            // or five gives an empty string; for example, "12 3" reduces to "123" and is dropped.
            if (postCode.Length != 5)
            {
                if (postCode.Length == 4)
                    postCode = postCode.PadLeft(5, '0');
                else
                    postCode = "";
            }
            return postCode;
        }

        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);

            // Counts the non-digit, non-separator characters appended since the last space, hyphen
            // or digit.
            int next_number_in_street = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                // Every character except a space, hyphen or digit extends the current word and is
                // appended at once.
                if (c != ' ' && c != '-' && !IsNumber(c))
                {
                    next_number_in_street++;
                    sb.Append(c);
                    continue;
                }

                // A space, hyphen or digit ends the word, and the helper gets its length before
                // that character is appended. Unlike the Cyprus rules this uses the single-word
                // helper, and every _OriginalWords entry here is one word.
                CheckStreetReplace_NoMulti(sb, next_number_in_street, _OriginalWords, _Abbreviations, _TitleWord);
                next_number_in_street = 0;

                // Leading separators are skipped while the builder is empty, but a digit is always
                // appended.
                if (sb.Length <= 0 && !IsNumber(c))
                    continue;
                sb.Append(c);
            }
            // The last word has no terminator after it, so it is checked once more after the loop.
            CheckStreetReplace_NoMulti(sb, next_number_in_street, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            if (street.Contains("(") && street.Contains(")"))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");
                // Only the first "(" through the first ")" is removed, and only when the "(" comes
                // first.
                if (end > start)
                    street = street.Remove(start, end - start + 1);
            }

            // Scans from the right for a number pair like "2227/18" and keeps only the smaller
            // number: "2227/18" becomes "18".
            for (int i = street.Length - 1; i >= 0; i--)
            {
                // A slash counts only with a digit directly on each side, so "2227 / 18" is left
                // alone.
                if (street[i].Equals('/') && i - 1 >= 0 && i + 1 < street.Length
                    && IsNumber(street[i - 1]) && IsNumber(street[i + 1]))
                {
                    // no_a and no_b are moved outward to the first digit of the left run and the
                    // last digit of the right run.
                    int no_a = i - 1;
                    int no_b = i + 1;
                    while (no_a - 1 >= 0 && IsNumber(street[no_a - 1]))
                        no_a--;
                    while (no_b + 1 < street.Length && IsNumber(street[no_b + 1]))
                        no_b++;
                    int house_a = -1;
                    // The lengths come from the digit runs found above, so each parse sees only
                    // digits. It can still fail on overflow, which leaves 0.
                    int.TryParse(street.Substring(no_a, i - no_a), out house_a);
                    int house_b = -1;
                    int.TryParse(street.Substring(i + 1, no_b - i), out house_b);
                    if (house_a > -1 && house_b > -1)
                    {
                        // For "Vinohradska 2227/18", house_a 2227 is not below house_b 18, so the
                        // left run and the slash are removed. For "18/2227" the slash and the
                        // right run go instead, and for equal numbers the left one is dropped.
                        if (house_a < house_b)
                            street = street.Remove(i, no_b + 1 - i);
                        else
                            street = street.Remove(no_a, i + 1 - no_a);
                        // Only the last pair in the text is reduced; earlier pairs stay as
                        // written.
                        break;
                    }
                    else
                        i = no_a;
                }
            }
            // The reduced text then goes through the same normalization as stored street names.
            street = NormalizeStreetName(street);
            return street;
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, so only the lower-case forms of these phrases
        /// are recognized.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {            
            // "cp " counts only at the start of the text. Unlike the Turkish check, a null name
            // throws here.
            if (streetName.Contains("postovni box") || streetName.Contains("postovni prihradka")
                || streetName.Contains("prihradka na dopisy") || streetName.StartsWith("cp ")
                || streetName.Contains("p o box"))
                return true;
            return false;
        }

        public override string CountryCode
        {
            get { return "CZ"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }
        //9.1/91149, 2227/18, a) 389, 90 b, 9-1649, 9/91292-62, 25343/91 #154, č. 2380, č.13
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Both outputs keep these values when the text has no digit.
            houseNumber = -1;
            houseLetter = (char)0;
            
            // "/" is not treated as a separator here, so in "2227/18" only 18 is read.
            for (int i = house.Length - 1; i >= 0; i--)
            {
                // The rightmost digit starts the parse: "25343/91 #154" gives 154, "90 b" gives 90
                // and 'b', and "č. 2380" gives 2380 because the letter scan only looks to the
                // right of the number.
                if (IsNumber(house[i]))
                {
                    int n = i;
                    while (n - 1 >= 0)
                    {
                        if (!IsNumber(house[n - 1]))
                            break;
                        n--;
                    }
                    houseNumber = -1;
                    // A digit run too long for an int makes TryParse fail and leaves 0.
                    int.TryParse(house.Substring(n, i - n + 1), out houseNumber);
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(n);
                    // Without a dash before the number, the first number and letter are the
                    // result.
                    if (house == "" || !house.Contains("-"))
                        break;
                    // For "9-1649", 1649 is read first, the text left is "9-", and it is cut to
                    // "9", so MiddleHouseNumber(1649, 9) is called. For "9/91292-62" the pair is
                    // 62 and 91292.
                    house = house.Remove(house.LastIndexOf('-'));
                    // Reads the digit run before the last dash and combines it with the number
                    // already found. The letter is cleared because a range has no single letter.
                    for (i = house.Length - 1; i >= 0; i--)
                    {
                        // If no digit comes before the dash, this loop finds nothing and the first
                        // number and letter stand.
                        if (IsNumber(house[i]))
                        {
                            n = i;
                            while (n - 1 >= 0 && IsNumber(house[n - 1]))
                                n--;
                            int houseNumber2 = -1;
                            int.TryParse(house.Substring(n, i - n + 1), out houseNumber2);
                            if (houseNumber2 > -1)
                                houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
                            houseLetter = (char)0;
                            house = house.Remove(n);
                            break;
                        }
                    }
                    // The outer loop ends after the first number found, whether or not a partner
                    // was read.
                    break;
                }
            }
        }
    }
}
