/*
 * Applies Netherlands-specific rules for a geocoder plugin. City names are cut down to their
 * significant words, and postcodes are reduced to their four digits. Street names are stripped of
 * accented characters and passed word by word, with three aligned word tables, to the inherited
 * CheckStreetReplace_Multi. House numbers are split into a number and a suffix letter, where '\0'
 * means no letter and '{' marks a "bis" suffix; ParseHouseNumber, ParsePossibleHouseNumbers and
 * FindHouseNumber produce these values, GetFormattedHouse turns them back into text, and
 * hyphenated ranges are collapsed through the inherited MiddleHouseNumber. All lookup tables and
 * the character filter are static and are built before first use, and the suffix tests and postbox
 * words match lower-case text only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Plugin class which encapsulates all Holland specific Behaviour
    /// </summary>
    public class NetherlandsCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Converts special characters to standard Alphabet characters for fuzzy geocoding 
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;

        /// <summary>
        /// Filled from _StopWordsList by the static constructor. GetCityMainWords stops collecting
        /// at the first part found here, so every word after "bij" is dropped; only the keys are
        /// looked up, never the bool values.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null; //list which determines if, and where city name has to be split
        /// <summary>
        /// Filled from _UnspecificWordsList by the static constructor. GetCityMainWords skips a
        /// part found here wherever it occurs and keeps scanning; lookups use the default
        /// case-sensitive comparer, so only lower-case parts match these entries.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null; //list with words that are removed from city name (e.g. if words like this occur at the beginning)

        /// <summary>
        /// Entries must be distinct, because the static constructor adds them with Dictionary.Add,
        /// which throws on a duplicate key and makes the type fail to initialize.
        /// </summary>
        private static string[] _StopWordsList = new string[] { "bij" };
        /// <summary>
        /// The same no-duplicate rule holds here. "sint" also appears in _OriginalWords, which does
        /// no harm because the two tables feed different methods.
        /// </summary>
        private static string[] _UnspecificWordsList ={   "aan",
                                                          "en",
                                                          "de",
                                                          "den",
                                                          "ouder", //not in Euro adress database
                                                          "s",
                                                          "op",
                                                          "sint",
                                                          "oude",
                                                          "oost",
                                                          "aa",
                                                          "van",
                                                          "hof"
                                                      };


        /// <summary>
        /// Parallel to _Abbreviations and _TitleWord. All three hold 68 entries and are passed
        /// together, in this order, to CheckStreetReplace_Multi, so the word at an index pairs with
        /// the abbreviation and flag at the same index: "burgemeester" with "burg", "meester" with
        /// "mr". Inserting or removing an entry in only one array shifts every later pair, which is
        /// why the repeated "steenweg" and "straat" are matched by repeated abbreviations.
        /// </summary>
        private static string[] _OriginalWords ={
                                                    "aalmoezenier",
                                                    "aartshertog",
                                                    "admiraal",
                                                    "bisschop",
                                                    "burgemeester",
                                                    "commissaris",
                                                    "directeur",
                                                    "doctor",
                                                    "dokter",
                                                    "dominee",
                                                    "gebroeders",
                                                    "generaal",
                                                    "gouverneur",
                                                    "grote",
                                                    "heilige",
                                                    "hertog",
                                                    "ingenieur",
                                                    "jonkheer",
                                                    "jonkvrouw",
                                                    "juffrouw",
                                                    "kapitein",
                                                    "kardinaal",
                                                    "kleine",
                                                    "koningin",
                                                    "koning",
                                                    "korte",
                                                    "laan",
                                                    "lange",
                                                    "majoor",
                                                    "meester",
                                                    "mevrouw",
                                                    "minister",
                                                    "monseigneur",
                                                    "nieuwe", //may appear before
                                                    "nieuw", //may appear before
                                                    "notaris",
                                                    "pastoor",
                                                    "president",
                                                    "prins",
                                                    "prinses",
                                                    "professor",
                                                    "secretaris",
                                                    "sint",
                                                    "steenweg", //alone
                                                    "straat", //alone
                                                    "steenweg", //alone
                                                    "straat", //alone
                                                    "van der",
                                                    "van het",
                                                    "van",
                                                    "verlengde",
                                                    "voetpad",
                                                    "weg",
                                                    "wethouder",
                                                    "zuidekijke",
                                                    "zuidoost",
                                                    "zuidwest",
                                                    "noordelijke",
                                                    "noordoost",
                                                    "noordwest",
                                                    "oostelijke",
                                                    "westelijke",
                                                    "oost",
                                                    "west",
                                                    "zuid",
                                                    "noord",
                                                    "etage",
                                                    "floor"
                                                };

            /// <summary>
            /// Index-aligned with _OriginalWords, so repeated abbreviations such as "dr", "kon",
            /// "nw" and "pr" belong to different long words. The two trailing empty strings pair
            /// with "etage" and "floor".
            /// </summary>
            private static string[] _Abbreviations ={
                                                    "aalm",
                                                    "aartsh",
                                                    "adm",
                                                    "biss",
                                                    "burg",
                                                    "comm",
                                                    "dir",
                                                    "dr",
                                                    "dr",
                                                    "ds",
                                                    "gebr",
                                                    "gen",
                                                    "gouv",
                                                    "gr",
                                                    "h",
                                                    "htg",
                                                    "ir",
                                                    "jhr",
                                                    "jkvr",
                                                    "juffr",
                                                    "kapt",
                                                    "kard",
                                                    "kl",
                                                    "kon",
                                                    "kon",
                                                    "k",
                                                    "ln",
                                                    "l",
                                                    "maj",
                                                    "mr",
                                                    "mevr",
                                                    "min",
                                                    "mgr",
                                                    "nw",
                                                    "nw",
                                                    "not",
                                                    "past",
                                                    "pres",
                                                    "pr",
                                                    "pr",
                                                    "prof",
                                                    "secr",
                                                    "st",
                                                    "stwg",
                                                    "str",
                                                    "stwg",
                                                    "str",
                                                    "vd",
                                                    "vh",
                                                    "v",
                                                    "verl",
                                                    "vtpd",
                                                    "wg",
                                                    "weth",
                                                    "z",
                                                    "zo",
                                                    "zw",
                                                    "n",
                                                    "no",
                                                    "nw",
                                                    "o",
                                                    "w",
                                                    "o",
                                                    "w",
                                                    "z",
                                                    "n",
                                                    "",
                                                    ""
                                                };  // empty entries for "etage" and "floor" are correct


            /// <summary>
            /// One flag for each entry of _OriginalWords at the same index, also 68 long. Two
            /// entries are false and the rest are true; the flags are only handed to
            /// CheckStreetReplace_Multi, which decides their effect.
            /// </summary>
            private static bool[] _TitleWord ={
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
        /// Removes everything that is not a digit
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Get all main words from the specified city name.
        /// Common words like e.g. "de", "van" etc. are not part of the main words.
        /// </summary>
        /// <param name="cityName"></param>
        /// <returns></returns>
        public override string[] GetCityMainWords(string cityName)
        {
            // A null name yields an empty array rather than an exception.
            if (cityName != null)
            {
                //remove everything in paranthesis
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    // Only the first "(" and the first ")" are used, so in "a (b) c (d)" just
                    // "(b)" is cut. If ")" comes before "(", nothing is removed.
                    var startPara = cityName.IndexOf("(");
                    var endPara = cityName.IndexOf(")");

                    if (startPara < endPara )
                    {
                        // Removes the brackets and their content inclusively. For "bergen (nh)",
                        // startPara is 7 and endPara is 10, so 4 characters go and "bergen "
                        // remains with its trailing space.
                        cityName = cityName.Remove(startPara, (endPara - startPara) + 1);
                    }
                }

                //remove everything following a "/"
                if (cityName.Contains("/"))
                {
                    // Keeps only the text before the first "/"; "den haag/scheveningen" becomes
                    // "den haag".
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                // Runs after the cuts above and before the split, so the dictionary lookups below
                // see its output; stop and unspecific words match only if that output is lower
                // case.
                cityName = NormalizeCityName(cityName);

                //split
                var parts = cityName.Split(new[] { ' ', '-' });

                //add words until stopwords or unspecificwords is hit.
                List<string> resultParts = new List<string>();
                // Parts come from splitting on spaces and hyphens. For a normalized name "alphen
                // aan den rijn" the loop skips "aan" and "den" and returns ["alphen", "rijn"]; for
                // "oosterhout bij nijmegen" it stops at "bij" and returns ["oosterhout"].
                for (int i = 0; i < parts.Length; i++)
                {
                    // break ends the scan, so words after a stop word never reach the result, even
                    // specific ones.
                    if (_StopWords.ContainsKey(parts[i]))
                        break;
                    // continue drops only this part; the parts after it are still examined.
                    if (_UnspecificWords.ContainsKey(parts[i]))
                        continue;
                        resultParts.Add(parts[i]);
                }
                return resultParts.ToArray();
            }
            return new string[0];
        }

        /// <summary>
        /// Get the number of characters that cannot be dropped or replaced during fuzzy geocoding
        /// </summary>
        /// <returns></returns>
        public override int GetNonFuzzyLength()
        {
            // A fixed count for this country, independent of any input; the caller decides how it
            // is applied.
            return 2;
        }

        /// <summary>
        /// Check if the postcode matches with the postcode format of the country
        /// </summary>
        /// <param name="postcode"></param>
        /// <returns></returns>
        public override bool HasPostcodeFormat(string postcode)
        {
            // Input shorter than four characters cannot pass this check.
            if (String.IsNullOrEmpty(postcode) || postcode.Length < 4)
                return false;

            // After the non-digits are removed, exactly four digits must remain.
            postcode = NO_NUMBER.Replace(postcode, "");
            // The length test above runs on the raw text, so "123" fails there. Here "1234 AB"
            // leaves "1234" and passes, while "12345" leaves five digits and fails; letters are
            // discarded unchecked, so "AB1234" passes too.
            if (postcode.Length != 4) return false;

            return true;
        }

        /// <summary>
        /// Normalizes a given postcode for this country, removes all country specific charachters and
        /// formatting characters
        /// </summary>
        /// <param name="postcode"></param>
        /// <returns></returns>
        public override string NormalizePostcode(string postcode)
        {
            // Null and empty both map to the empty string.
            if (String.IsNullOrEmpty(postcode))
                return string.Empty;

            // Strips every non-digit, so "1234 AB" and "1234AB" both become "1234".
            postcode = NO_NUMBER.Replace(postcode, "");
            // Any digit count other than four yields the empty string instead of a partial code.
            if (postcode.Length != 4) 
                postcode = "";
            return postcode;
        }

        /// <summary>
        /// Normalize a string for fuzzy geocoding: convert special characters to standard letters
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public override string Normalize(string s)
        {
            // A capacity of twice the input length covers the longest replacements in the static
            // table, which are two letters, such as 'ä' to "ae". s must not be null, because its
            // Length is read first.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            // Appends each character the filter yields, with no further change, so the result is
            // exactly the filter's output.
            foreach (char c in _specialCharFilter.ApplyTo(s))
                sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Normalize a street name: convert special characters and replace specific words by their abbreviations
        /// </summary>
        /// <param name="street"></param>
        /// <returns></returns>
        public override string NormalizeStreetName(string street)
        {
            // Uses the same capacity reasoning as Normalize; a null street fails on the Length
            // read.
            var streetNameBuilder = new StringBuilder(2 * street.Length);
            // Counts the characters appended since the last separator, that is, the size of the
            // word now at the end of the builder.
            var length = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                // Spaces, hyphens and characters accepted by IsNumber all end the current word, so
                // in "kerkstraat12" the digit closes "kerkstraat" before it is appended itself.
                if (c == ' ' || c == '-' || IsNumber(c))
                {
                        // Called before the separator is appended, so the helper sees the finished
                        // word as the last length characters of the builder. The three word tables
                        // are passed in their aligned order.
                        CheckStreetReplace_Multi(streetNameBuilder, length, _OriginalWords, _Abbreviations, _TitleWord);
                        length = 0;
                        // Spaces and hyphens are dropped while the builder is still empty, so
                        // leading separators vanish; a digit is always kept. Later separators are
                        // copied as they come, so a double space stays double.
                        if (streetNameBuilder.Length > 0 || IsNumber(c))
                            streetNameBuilder.Append(c);
                }
                else
                {
                        // A word character extends both the builder and the current word length.
                        length++;
                        streetNameBuilder.Append(c);
                }
            }
            // The last word has no trailing separator, so it is handed to the helper once more
            // after the loop. If the text ended in a separator, length is 0 here.
            CheckStreetReplace_Multi(streetNameBuilder, length, _OriginalWords, _Abbreviations, _TitleWord);
            return streetNameBuilder.ToString();

        }

        /// <summary>
        /// Normalize a street that did not came from the street database - for NL this removes the text in parenthesis
        /// </summary>
        /// <param name="street"></param>
        /// <returns></returns>
        public override string NormalizeInputStreetName(string street)
        {
            // Removes only the first bracket pair, by the same rule as GetCityMainWords.
            // "dorpsstraat (achter) 5" becomes "dorpsstraat  5" with two spaces, and
            // NormalizeStreetName keeps both.
            if (street.Contains("(") && street.Contains(")"))
            {
                var startpara = street.IndexOf("(");
                var endpara = street.IndexOf(")");
                // If ")" comes before "(", the text is left untouched.
                if (endpara > startpara)
                {
                    street = street.Remove(startpara, (endpara - startpara) + 1);
                }
            }
            // The result then takes the same path as database street names, so both end up in one
            // form.
            return NormalizeStreetName(street);
        }

        /// <summary>
        /// True if the the street is a post box entrance
        /// </summary>
        /// <param name="streetName"></param>
        /// <returns></returns>
        public override bool IsPostbox(string streetName)
        {
            // Plain, case-sensitive substring tests against lower-case patterns, so "Postbus 12"
            // is detected only if it was lowered first. A match anywhere counts, as in
            // "postbusweg"; a null name throws.
            return streetName.Contains("brievenbus")
                || streetName.Contains("postbus")
                || streetName.Contains("postfach")
                || streetName.Contains("po box")
                || streetName.Contains("postbox")
                 || streetName.Contains("p o box");
        }

        /// <summary>
        /// Return the ISO country code of the specific country plugin
        /// </summary>
        public override string CountryCode
        {
            get { return "NL"; }
        }

        /// <summary>
        /// The number of the house is placed after the Streetname
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// Parse the housenumber into its components, isolate letter etc.
        /// </summary>
        /// <param name="house"></param>
        /// <param name="houseNumber"></param>
        /// <param name="houseLetter"></param>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These defaults are returned when house holds no character accepted by IsNumber.
            houseNumber = -1;
            houseLetter = '\0';
            // Scans from the right, so the last number in the text wins: "12 a 3" gives 3 with no
            // letter.
            for (var i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // Move index to the beginning of this number
                    var start = i;
                    // Walks left to the first digit of this run; i keeps the index of the run's
                    // last digit.
                    for (; start - 1 >= 0; start--)
                        if (!IsNumber(house[start - 1]))
                            break;
                    houseNumber = -1;
                    // int.TryParse writes 0 when the run overflows int, so a too-long digit run
                    // gives houseNumber 0, not -1.
                    int.TryParse(house.Substring(start, i - start + 1), out houseNumber);
                    var isBis = false;
                    // The suffix is read directly after the digits, so "12bis" is recognized. "12
                    // bis" is not, because its postfix starts with a space; it falls to the letter
                    // scan below and yields 'b'.
                    if (i + 1 < house.Length)
                    {
                        var postFix = house.Substring(i + 1);
                        // '{' is the "bis" sentinel, which GetFormattedHouse turns back into
                        // "bis".
                        if (postFix.StartsWith("bis"))
                        {
                            houseLetter = '{';
                            isBis = true;
                        }
                        // These are independent ifs, and every Roman-numeral branch sets the same
                        // values, so together they amount to "the suffix starts with i or v".
                        // "12ii", "12i", "12v" and also "12vanaf" all end with letter '\0'. Unlike
                        // ParsePossibleHouseNumbers, a lone "i" counts as a numeral here, and
                        // since "bis" starts with 'b', no later test overrides its '{'.
                        if (postFix.StartsWith("iii"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("ii"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("iv"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("ix"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("i"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("viii"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("vii"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("vi"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                        if (postFix.StartsWith("v"))
                        {
                            houseLetter = '\0';
                            isBis = true;
                        }
                    }
                    // Without a recognized suffix, the first later character accepted by IsLetter
                    // becomes the letter, and anything in between is skipped: "12a" and "12 - a"
                    // both give 'a'.
                    if (!isBis)
                        while (i + 1 < house.Length)
                        {
                            i++;
                            if (IsLetter(house[i]))
                            {
                                houseLetter = house[i];
                                break;
                            }
                        }
                    // Drops this number and everything after it, leaving only the preceding text
                    // for the range check.
                    house = house.Remove(start);
                    // Without a hyphen before the number, the parse is complete and the values
                    // found above are returned.
                    if (string.IsNullOrEmpty(house) || !house.Contains("-"))
                        break;

                    // Cuts at the last hyphen and searches the text before it for an earlier
                    // number; "20-24" leaves "20".
                    house = house.Remove(house.LastIndexOf('-'));
                    i = house.Length - 1;
                    // The first digit met from the right ends the method. Its run is combined with
                    // the later number through MiddleHouseNumber and the letter is cleared, so
                    // "20-24a" returns MiddleHouseNumber(24, 20) with '\0'.
                    for (; i >= 0; i--)
                    {
                        if (IsNumber(house[i]))
                        {
                            // Move index to the beginning of this number
                            start = i;
                            for (; start - 1 >= 0 && IsNumber(house[start - 1]); start--) ;
                            var number = -1;
                            int.TryParse(house.Substring(start, i - start + 1), out number);
                            if (number > -1)
                                houseNumber = MiddleHouseNumber(houseNumber, number);
                            houseLetter = '\0';
                            house = house.Remove(start);
                            return;
                        }
                    }
                    // If no digit precedes the hyphen, the loop ends and the later run's number
                    // and letter are kept, as for "a-12", which gives 12.
                    break;
                }
            }
        }

        /// <summary>
        /// Get the complete formatted housenumber including the extension containing houseletter, ranges etc
        /// </summary>
        /// <param name="houseNumber"></param>
        /// <param name="houseLetter"></param>
        /// <returns></returns>
        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
            // A negative number, such as the -1 default of ParseHouseNumber, is formatted as "-1".
            var formatted = houseNumber.ToString();
            var extension = string.Empty;
            // '{' is the "bis" sentinel set by the parsing methods: 12 with '{' gives "12bis".
            if (houseLetter.Equals('{'))
            {
                extension = "bis";
                return formatted + extension;
            }
            else if (houseLetter == '\0')
            {
                return formatted;
            }
            // Any other letter is appended as is: 12 with 'a' gives "12a".
            return formatted + houseLetter;
        }


/// <summary>
/// Parses list of housenumbers from street-string (inside a plugin)
/// </summary>
/// <param name="street"></param>
/// <param name="houseNumbers"></param>
/// <param name="houseLetters"></param>
/// <param name="houseNumberBeginnings"></param>
/// <param name="houseNumberEndings"></param>
public override void ParsePossibleHouseNumbers(   
        string street,
        out List<int> houseNumbers,
        out List<char> houseLetters,
        out int[] houseNumberBeginnings,
        out int[] houseNumberEndings)
    {
       
        // The first of four parallel lists that get one entry per candidate and grow together on
        // every path below. This one holds the start index of the candidate's digits in street.
        var pos_begs = new List<int>();
        // Holds the candidate's span length, not an end index: the digits plus any recognized
        // suffix and, for a separated suffix, the separator. The inclusive end is start + length -
        // 1.
        var pos_ends = new List<int>();
        // Holds the digits alone, without the suffix; they are parsed to int in the second phase.
        var strings = new List<string>();
        // Holds the letter per candidate: '\0' for none or a Roman numeral, '{' for "bis",
        // otherwise the suffix letter.
        var letters = new List<char>();

        // Parse any number from the string
        for (var i = 0; i < street.Length; i++)
        {
            // Only a digit accepted by IsNumberNotZero can open a number, so leading zeros are
            // skipped: in "012" the number starts at the '1'.
            if (IsNumberNotZero(street[i]))
            {

                // Digits glued to a preceding letter are skipped, so "a12" yields nothing, since
                // the '2' follows a digit. Because a zero also counts as an opener, "a102" still
                // yields 2.
                if (i != 0 && !street[i - 1].Equals(' ') && !street[i - 1].Equals('-') && !street[i - 1].Equals('0'))
                    continue; // a number starts only at the beginning or after a space, a hyphen or a zero

                // The start is recorded before the span is measured; every branch below appends
                // the matching length, digits and letter.
                pos_begs.Add(i);
                var numberLength = 1;
                // A single digit at the very end of street is a complete candidate of length 1,
                // and break ends the scan because nothing follows.
                if (i + 1 >= street.Length)
                {
                    strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                    letters.Add('\0');
                    pos_ends.Add(1);
                    break;
                }


                    // Consumes further digits. After the inner break, the outer for's i++ skips
                    // the character that ended the number.
                    while (i + 1 < street.Length)
                    {
                        i++;
                        // Zero is accepted here, so "105" is one run, although only nonzero digits
                        // can open a run.
                        if (IsNumber(street[i]))
                        {
                            
                            numberLength += 1;
                            // The run reaches the end of street, so it is recorded with no letter,
                            // and the while condition then ends the loop.
                            if (i + 1 >= street.Length)
                            {
                                strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                letters.Add('\0');
                                pos_ends.Add(numberLength);
                            }
                        }
                        else
                        {
                            // A lower-case letter directly after the digits: the digit text is
                            // saved first, then the suffix decides the letter and the extra
                            // length. "12a" gives "12", 'a', span 3; "12bis" gives '{', span 5;
                            // "12iii" gives '\0', span 5.
                            if (IsLowerLetter(street[i]))
                            {
                                strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));

                                // The chain tests longer numerals before their prefixes, such as
                                // "iii" before "ii" and "viii" before "vii", "vi" and "v". Only
                                // the start of the text is compared, so "12vanaf" counts as
                                // numeral "v" with span 3.
                                var potential_bis = street.Substring(i);
                                if (potential_bis.StartsWith("bis"))
                                {
                                    letters.Add('{');

                                    // numberLength grows only after strings has taken the digits,
                                    // so the stored digit text never contains the suffix.
                                    numberLength += 3;
                                }
                                else if (potential_bis.StartsWith("iii"))
                                {
                                    letters.Add('\0');
                                    numberLength += 3;
                                }
                                else if (potential_bis.StartsWith("ii"))
                                {
                                    letters.Add('\0');
                                    numberLength += 2;
                                }
                                else if (potential_bis.StartsWith("iv"))
                                {
                                    letters.Add('\0');
                                    numberLength += 2;
                                }
                                else if (potential_bis.StartsWith("ix"))
                                {
                                    letters.Add('\0');
                                    numberLength += 2;
                                }
                                else if (potential_bis.StartsWith("viii"))
                                {
                                    letters.Add('\0');
                                    numberLength += 4;
                                }
                                else if (potential_bis.StartsWith("vii"))
                                {
                                    letters.Add('\0');
                                    numberLength += 3;
                                }
                                else if (potential_bis.StartsWith("vi"))
                                {
                                    letters.Add('\0');
                                    numberLength += 2;
                                }
                                else if (potential_bis.StartsWith("v"))
                                {
                                    letters.Add('\0');
                                    numberLength += 1;
                                }
                                else
                                {
                                    // Any other lower-case letter, including "i" on its own,
                                    // becomes the letter and adds one to the span.
                                    letters.Add(street[i]);
                                    numberLength += 1;
                                }
                                pos_ends.Add(numberLength);

                            }
                            else
                            {
                                // The number ended at a character other than a lower-case letter.
                                // A suffix is looked for only when a lower-case letter follows
                                // right after that one character.
                                if (i + 1 < street.Length && IsLowerLetter(street[i + 1]))
                                {
                                    // The suffix is read from the letter after the separator, and
                                    // each branch adds one more than in the direct case to cover
                                    // the separator: "12 bis" has span 6 and "12 iv" has span 5.
                                    var potential_bis = street.Substring(i + 1);
                                    if (potential_bis.StartsWith("bis"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('{');

                                        numberLength += 4;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("iii"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('\0');
                                        numberLength += 4;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("ii"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('\0');
                                        numberLength += 3;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("iv"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('\0');
                                        numberLength += 3;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("ix"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));

                                        letters.Add('\0');
                                        numberLength += 3;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("viii"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));

                                        letters.Add('\0');
                                        numberLength += 5;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("vii"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));

                                        letters.Add('\0');
                                        numberLength += 4;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("vi"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('\0');
                                        numberLength += 3;
                                        pos_ends.Add(numberLength);
                                    }
                                    else if (potential_bis.StartsWith("v"))
                                    {
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('\0');
                                        numberLength += 2;
                                        pos_ends.Add(numberLength);
                                    }
                                    else
                                        if (i + 2 >= street.Length
                                            || (street[i + 2].Equals(' ') ||
                                               street[i + 2].Equals('-')))

                                        {
                                            // A single letter standing alone after the separator,
                                            // as in "12 a" or "12 a-14", gives two candidates at
                                            // the same start. The first is the bare number with
                                            // span 2; its twin is the number with letter 'a' and
                                            // span 4, and i += 1 then steps over the letter.
                                            strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                            letters.Add('\0');
                                            pos_ends.Add(numberLength);
                                            pos_begs.Add(pos_begs[pos_begs.Count - 1]);
                                            strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                            letters.Add(street[i + 1]);
                                            numberLength += 2;
                                            pos_ends.Add(numberLength);
                                            i += 1;
                                        }
                                    else
                                    {
                                        // The letter starts a longer word, as in "12 hoog", so
                                        // only the bare number is kept.
                                        strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                        letters.Add('\0');
                                        pos_ends.Add(numberLength);
                                    }
                                }
                                else
                                {
                                    // No lower-case letter follows the separator, as in "12 " or
                                    // "12-14", so only the bare number is stored. For "12-14", the
                                    // outer loop then opens "14" after the hyphen.
                                    strings.Add(street.Substring(pos_begs[pos_begs.Count - 1], numberLength));
                                    letters.Add('\0');
                                    pos_ends.Add(numberLength);
                                }
                            }
                            // Leaves the digit loop; each path above has appended one candidate,
                            // or two in the twin case.
                            break;
                        }
                }
            }
        }

        // Second phase: each candidate is written either as a range midpoint with a later
        // candidate or on its own.
        houseNumbers = new List<int>();
        houseLetters = new List<char>();
        var hnbList = new List<int>();
        var henList = new List<int>();
        for (int i = 0; i < pos_begs.Count; i++)
        {
            bool ignoreRangeWrite = false;

            // A range is only accepted if the two numbers are separated by a hyphen, optionally with spaces, i.e. Hauptstr 20-64 (has to be numeric)
            int next_pos = pos_begs[i] + pos_ends[i];
            // Candidates are in increasing start order, with twins sharing one start, so the scan
            // can stop at the first candidate that lies too far away.
            for (int j = i + 1; j < pos_begs.Count; j++)
            {
                // Skips the twin of candidate i, which shares its start.
                if (pos_begs[i] != pos_begs[j])
                {
                    // Gaps of up to four characters get past this test, but only the separator
                    // forms below, at most three characters long, are accepted.
                    if (next_pos + 4 < pos_begs[j])
                        break;
                    // The gap runs from the first character after candidate i's span up to the
                    // start of candidate j.
                    var range = street.Substring(next_pos, (pos_begs[j] - next_pos));
                    // For "kerkstraat 20-24", "20" starts at 11 with span 2, so next_pos is 13;
                    // "24" starts at 14 and the gap "-" matches, as " - " would for "20 - 24". In
                    // "20a-24" the letter lies inside the first span, so the gap is still "-".
                    if ((range.Length == 1 && range.Equals("-")) || (range.Length == 2 && (range.Equals("- ") || range.Equals(" -"))) || (range.Length == 3 && (range.Equals(" - "))))
                    {
                        int number1;
                        int number2;
                        // Only the digit strings are combined, so a letter on either side is
                        // dropped and the range entry gets letter '\0'.
                        if (int.TryParse(strings[i], out number1) && int.TryParse(strings[j], out number2))
                        {
                            int middle = MiddleHouseNumber(number1, number2);
                            houseNumbers.Add(middle);
                            houseLetters.Add('\0');
                            hnbList.Add(pos_begs[i]);
                            // The range begins at candidate i's start and ends at the last
                            // character of candidate j, so "20-24" at 11 yields begin 11 and end
                            // 15.
                            henList.Add(pos_begs[j] + pos_ends[j] - 1);
                            // The flag only stops candidate i from being written alone; candidate
                            // j is still written in its own iteration, so "20-24" returns the
                            // midpoint and also 24. The j loop goes on as well, so a twin pair at
                            // j, as in "20-24 a", adds a second range that ends after the letter.
                            ignoreRangeWrite = true;
                        }
                        else
                        {
                            // If parsing fails we stop everything, returning an empty list
                            houseNumberBeginnings = new int[0];
                            houseNumberEndings = new int[0];
                            houseNumbers = new List<int>();
                            houseLetters = new List<char>();
                            return;
                        }
                    }
                }
            }

            // write real housenumber only, if this is not a housenumber range
            if (!ignoreRangeWrite)
            {
                int number;
                // strings hold only digits, so TryParse fails only on a run too large for int,
                // such as eleven digits.
                if (int.TryParse(strings[i], out number))
                {
                    houseNumbers.Add(number);
                    houseLetters.Add(letters[i]);
                    hnbList.Add(pos_begs[i]);
                    // The same inclusive end rule applies: "12a" at 0 with span 3 ends at 2.
                    henList.Add(pos_begs[i] + pos_ends[i] - 1);
                }
                else
                {
                    // If parsing fails we stop everything, returning an empty list
                    houseNumberBeginnings = new int[0];
                    houseNumberEndings = new int[0];
                    houseNumbers = new List<int>();
                    houseLetters = new List<char>();
                    return;
                }
            }
        }

        // These arrays stay index-aligned with houseNumbers and houseLetters, because every
        // accepted entry adds to all four lists.
        houseNumberBeginnings = hnbList.ToArray();
        houseNumberEndings = henList.ToArray();
    }




        /// <summary>
        /// Reads a number and an optional suffix from the start of s and shortens s past what it
        /// consumed. letter is assigned only on some paths; on the others the caller's value comes
        /// back unchanged.
        /// </summary>
        public override void FindHouseNumber(ref string s, ref int number, ref char letter)
        {
            // Count the leading digits
            int numberSkip = 0;
            // s must hold at least one character, because s[0] is read here before the try block.
            // When the last character is a digit, the counter still moves past it and the loop
            // stops, so numberSkip can reach s.Length without reading beyond it.
            while (IsNumber(s[numberSkip]))
            {
                if (s.Length > numberSkip + 1)
                {
                    numberSkip++;
                    continue;
                }
                numberSkip++;
                break;
            }
            // 's' contains the type numberletter (no letters allowed before numbers, only one letter)
            try
            {
                // With no leading digit the substring is empty and Convert.ToInt32 throws, as it
                // also does on overflow. The catch then reports -1 and '\0' and leaves s as it
                // was.
                number = Convert.ToInt32(s.Substring(0, numberSkip));
                // If every character was a digit, s becomes empty and letter keeps the caller's
                // value; otherwise s now starts at the first non-digit.
                if (numberSkip < s.Length) s = s.Substring(numberSkip);
                else
                {
                    s = "";
                    return; // The string ends with numbers
                }
            } // s does not contain any number => exit
            catch
            {
                number = -1;
                letter = '\0';
                return;
            }

            if (s.Length == 0) letter = '\0';
            else if (s[0].Equals('-')) return; // stops parsing numbers - the regional finder then cuts the string at this part as it thinks this has to be another one..
            else
                if (IsLetter(s[0]))
                {
                    // Two letters in a row after the digits: only "bis" and the Roman numerals are
                    // consumed, tested longest first, so "12viii" removes all four letters, and a
                    // lone "i" has no test. Any other pair, as in "12hs", sets '\0' and leaves s
                    // as "hs".
                    if ((s.Length) > 1 && IsLetter(s[1]) && s[1] != '-')
                    {
                        // special format for bis is necessary, because it consists of 3 letters
                        if (s.StartsWith("bis"))
                        {
                            // '{' is the "bis" sentinel. s keeps what follows the three letters,
                            // so "12bis-3" leaves "-3".
                            letter = '{';
                            s = s.Substring(3);
                            return;
                        }

                        if (s.StartsWith("iii"))
                        {
                            letter = '\0';
                            s = s.Substring(3);
                            return;
                        }

                        if (s.StartsWith("ii"))
                        {
                            letter = '\0';
                            s = s.Substring(2);
                            return;
                        }

                        if (s.StartsWith("iv"))
                        {
                            letter = '\0';
                            s = s.Substring(2);
                            return;
                        }
                        if (s.StartsWith("ix"))
                        {
                            letter = '\0';
                            s = s.Substring(2);
                            return;
                        }

                        if (s.StartsWith("viii"))
                        {
                            letter = '\0';
                            s = s.Substring(4);
                            return;
                        }
                        if (s.StartsWith("vii"))
                        {
                            letter = '\0';
                            s = s.Substring(3);
                            return;
                        }

                        if (s.StartsWith("vi"))
                        {
                            letter = '\0';
                            s = s.Substring(2);
                            return;
                        }
                        if (s.StartsWith("v"))
                        {
                            letter = '\0';
                            s = s.Substring(1);
                            return;
                        }
                        letter = '\0';
                        return;
                    }

                    // A single letter followed by a non-letter or the end: "12a" gives 'a' and an
                    // empty s, while "12a-14" leaves "-14".
                    letter = s[0];
                    s = s.Substring(1);
                    return;
                }
                else
                {
                    // The first character after the digits is a separator such as a space; a
                    // separator on its own gives no letter, and s keeps it.
                    if (s.Length == 1)
                    {
                        letter = '\0';
                        return;
                    }

                    // e.g. 128-1 (from street)
                    if (s[1].Equals('-')) return;

                    // The same suffix rules apply one character further on, so each cut is one
                    // longer than in the branch above: "12 bis" gives '{' and an empty s. If s[1]
                    // is neither a letter nor a hyphen, as in "12  a" with two spaces, nothing is
                    // assigned and s keeps its separator.
                    if (IsLetter(s[1]))
                    {
                        if ((s.Length) > 2 && IsLetter(s[2]) && s[2] != '-')
                        {
                            var bis = s.Substring(1);
                            // special format for bis is necessary, because it consists of 3 letters
                            if (bis.StartsWith("bis"))
                            {
                                letter = '{';
                                s = s.Substring(4);
                                return;
                            }

                            if (bis.StartsWith("iii"))
                            {
                                letter = '\0';
                                s = s.Substring(4);
                                return;
                            }

                            if (bis.StartsWith("ii"))
                            {
                                letter = '\0';
                                s = s.Substring(3);
                                return;
                            }

                            if (bis.StartsWith("iv"))
                            {
                                letter = '\0';
                                s = s.Substring(3);
                                return;
                            }
                            if (bis.StartsWith("ix"))
                            {
                                letter = '\0';
                                s = s.Substring(3);
                                return;
                            }

                            if (bis.StartsWith("viii"))
                            {
                                letter = '\0';
                                s = s.Substring(5);
                                return;
                            }
                            if (bis.StartsWith("vii"))
                            {
                                letter = '\0';
                                s = s.Substring(4);
                                return;
                            }

                            if (bis.StartsWith("vi"))
                            {
                                letter = '\0';
                                s = s.Substring(3);
                                return;
                            }

                            if (bis.StartsWith("v"))
                            {
                                letter = '\0';
                                s = s.Substring(2);
                                return;
                            }

                            // The text after the separator is a longer word, as in "12 hoog": the
                            // letter is '\0' and s stays " hoog".
                            letter = '\0';
                            return;
                        }
                        // A lone letter after the separator: "12 a" gives 'a' and an empty s.
                        letter = s[1];
                        s = s.Substring(2);
                        return;
                    }
                }
        }




        /// <summary>
        /// The static field initializers above run before this body, so the word lists are ready
        /// when the dictionaries are filled. The constructor runs once, before the type is first
        /// used.
        /// </summary>
        static NetherlandsCountryPlugin()
        {
            _StopWords = new Dictionary<string,bool>();
            // Dictionary.Add throws on a repeated word, which would surface as a
            // TypeInitializationException on first use of the plugin.
            for (var i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            _UnspecificWords = new Dictionary<string, bool>();
            for (var i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            // Maps accented letters to plain ones: 'ä', 'ö' and 'ü' become "ae", "oe" and "ue",
            // 'æ' and 'œ' become "ae" and "oe", and 'ÿ' and 'Ÿ' become "ij". Upper-case forms map
            // to the same lower-case text as their lower-case forms. Assignment through the
            // indexer lets a repeated key such as 'Ù' keep the last value instead of throwing.
            Dictionary<char, String> specialCharTable = new Dictionary<char, string>();
            specialCharTable['ÿ'] = "ij";
            specialCharTable['à'] = "a"; specialCharTable['á'] = "a"; specialCharTable['â'] = "a"; specialCharTable['ä'] = "ae";
            specialCharTable['ç'] = "c";
            specialCharTable['é'] = "e"; specialCharTable['è'] = "e"; specialCharTable['ê'] = "e"; specialCharTable['ë'] = "e";
            specialCharTable['î'] = "i"; specialCharTable['í'] = "i"; specialCharTable['ì'] = "i"; specialCharTable['ï'] = "i";
            specialCharTable['ô'] = "o"; specialCharTable['ò'] = "o"; specialCharTable['ó'] = "o"; specialCharTable['ö'] = "oe";
            specialCharTable['û'] = "u"; specialCharTable['ù'] = "u"; specialCharTable['ú'] = "u"; specialCharTable['ü'] = "ue";
            specialCharTable['ñ'] = "n";
            specialCharTable['æ'] = "ae"; specialCharTable['œ'] = "oe"; specialCharTable['Ÿ'] = "ij";
            specialCharTable['À'] = "a"; specialCharTable['Á'] = "a"; specialCharTable['Â'] = "a"; specialCharTable['Ä'] = "ae";
            specialCharTable['Ç'] = "c";
            specialCharTable['É'] = "e"; specialCharTable['È'] = "e"; specialCharTable['Ê'] = "e"; specialCharTable['Ë'] = "e";
            specialCharTable['Î'] = "i"; specialCharTable['Ì'] = "i"; specialCharTable['Í'] = "i"; specialCharTable['Ï'] = "i";
            specialCharTable['Ô'] = "o"; specialCharTable['Ò'] = "o"; specialCharTable['Ó'] = "o"; specialCharTable['Ö'] = "oe";
            specialCharTable['Ù'] = "u"; specialCharTable['Ù'] = "u"; specialCharTable['Ú'] = "u"; specialCharTable['Ü'] = "ue";
            specialCharTable['Û'] = "u"; specialCharTable['Ñ'] = "n"; specialCharTable['Æ'] = "ae"; specialCharTable['Œ'] = "oe";
            // This one filter is shared by Normalize and NormalizeStreetName for all instances;
            // what happens to characters without an entry is decided by SpecialCharacterFilter.
            _specialCharFilter = new SpecialCharacterFilter(specialCharTable);
        }

    }
}
