/*
 * Cleans Hungarian address parts before geocoding. Accented letters are folded by filters built
 * once in the static constructor. Street input has brackets, lot-number markers with their digits,
 * and floor or building suffixes stripped, and the word tables are shared with
 * CheckStreetReplace_NoMulti. Postcodes must reduce to exactly four digits, and house numbers are
 * read from the end of the house field. Inside NormalizeInputStreetName the order matters:
 * slash-keeping normalisation, then the lot search, then NormalizeStreetName, then the suffix
 * cuts, which look for the abbreviations that call produces.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

using System;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    /// <summary>
    /// Country plugin for Hungary: folds accented letters to plain ones, strips topographical lot
    /// numbers and floor or building parts from street input, and requires four-digit postcodes.
    /// </summary>
    public class HungaryCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Accent filter used by Normalize and NormalizeStreetName. It is static, assigned once in
        /// the static constructor and shared by every instance.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Second filter over the same accent table, built with the extra flag set to true. Only
        /// NormalizeKeepingSlashes uses it.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilterKeepingSlashes;
        /// <summary>
        /// Paired by index with _Abbreviations and _TitleWord; all three must hold 21 entries in
        /// matching order.
        /// </summary>
        private static String[] _OriginalWords = new string[]{   "utca",
    "utvonal",
    "koerut",
    "aleje",
    "delkelet",
    "delnyugat",
    "del",
    "eszaknyugat",
    "nyugat",
    "eszakkelet",
    "kelet",
    "eszak",
    "doktor",
    "professzor",
    "aleja",
    "emelet",
    "foldszint",
    "fszt",
    "lakohaz",
    "epulet",
    "lakotelep"
};
        /// <summary>
        /// Entry i stands for _OriginalWords[i]. Several words share an abbreviation: "aleje" and
        /// "aleja" both give "al", and "foldszint" and "fszt" both give "fsz". The abbreviations
        /// "ep", "lhaz", "em" and "fsz" are the exact forms the suffix cuts in
        /// NormalizeInputStreetName search for.
        /// </summary>
        private static String[] _Abbreviations = new String[]{  "u",
    "ut",
    "krt",
    "al",
    "dk",
    "dny",
    "d",
    "eny",
    "ny",
    "ek",
    "k",
    "e",
    "dr",
    "prof",
    "al",
    "em",
    "fsz",
    "fsz",
    "lhaz",
    "ep",
    "ltp"
};

        /// <summary>
        /// The declared size of 21 must match the initializer count, so adding a word means
        /// changing this size, this list and both word arrays together.
        /// </summary>
        private static readonly bool[] _TitleWord = new bool[21] {
        true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
        true
        };

        /// <summary>
        /// Every run of characters outside 0-9 is one match, so replacing matches with "" leaves
        /// only those digits in their original order.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// One accent table feeds two filters; the second is built with the extra flag set to true.
        /// </summary>
        static HungaryCountryPlugin()
        {
            // Upper- and lower-case accented letters both map to plain lower-case letters, so 'Ő'
            // and 'ő' each become "o". The ligatures expand to two letters ("æ" becomes "ae"),
            // which is why the normalising methods reserve twice the input length in their
            // builders.
            Dictionary<char,string> dict = new Dictionary<char,string>();
            dict.Add('à', "a");
            dict.Add('á', "a");
            dict.Add('â', "a");
            dict.Add('ç', "c");
            dict.Add('é', "e");
            dict.Add('è', "e");
            dict.Add('ê', "e");
            dict.Add('ë', "e");
            dict.Add('î', "i");
            dict.Add('í', "i");
            dict.Add('ì', "i");
            dict.Add('ï', "i");
            dict.Add('ô', "o");
            dict.Add('ő', "o");
            dict.Add('ò', "o");
            dict.Add('ó', "o");
            dict.Add('ö', "o");
            dict.Add('û', "u");
            dict.Add('ű', "u");
            dict.Add('ù', "u");
            dict.Add('ú', "u");
            dict.Add('ü', "u");
            dict.Add('ÿ', "y");
            dict.Add('ñ', "n");
            dict.Add('æ', "ae");
            dict.Add('œ', "oe");
            dict.Add('À', "a");
            dict.Add('Á', "a");
            dict.Add('Â', "a");
            dict.Add('Ç', "c");
            dict.Add('É', "e");
            dict.Add('È', "e");
            dict.Add('Ê', "e");
            dict.Add('Ë', "e");
            dict.Add('Î', "i");
            dict.Add('Ì', "i");
            dict.Add('Í', "i");
            dict.Add('Ï', "i");
            dict.Add('Ô', "o");
            dict.Add('Ò', "o");
            dict.Add('Ó', "o");
            dict.Add('Ő', "o");
            dict.Add('Ö', "o");
            dict.Add('Ù', "u");
            // Indexer assignment on an existing key replaces the value; a second Add of the same
            // key would throw.
            dict['Ù'] = "u";
            dict.Add('Ú', "u");
            dict.Add('Ü', "u");
            dict.Add('Û', "u");
            dict.Add('Ű', "u");
            dict.Add('Ÿ', "y");
            dict.Add('Ñ', "n");
            dict.Add('Æ', "ae");
            dict.Add('Œ', "oe");
            // Both filters are built from the same dictionary instance.
            _specialCharFilter = new SpecialCharacterFilter(dict);
            _specialCharFilterKeepingSlashes = new SpecialCharacterFilter(dict,true);
        }

        /// <summary>
        /// Unlike the New Zealand version, every part is kept, including empty ones from doubled
        /// separators.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            // A null name gives an empty array rather than throwing.
            if (cityName != null)
            {
                // Only the first "(" and the first ")" are used. Removing the bracket leaves the
                // spaces on both sides, so "Kis (x) Falu" becomes "Kis  Falu", and the split then
                // yields an empty part between the two words.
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
                    // Everything from the first "/" on is dropped.
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }
                // NormalizeCityName is not overridden here, so the GenericCountryPlugin
                // implementation runs.
                cityName = NormalizeCityName(cityName);
                // There is no stop-word or unspecific-word filtering, so "Kis-Falu" gives the two
                // parts "Kis" and "Falu".
                var parts = cityName.Split(new char[] { ' ', '-' });
                var result = new List<string>();
                for (int j = 0; j < parts.Length; j++)
                {
                    result.Add(parts[j]);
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
        /// Length is tested before and after stripping non-digits, so both "12a4" (three digits
        /// left) and "12345" fail, while only a string of exactly four digits passes.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 4)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
                return false;

            return true;
        }

        /// <summary>
        /// Only an exact count of four digits is kept; anything else, including three digits, gives
        /// "".
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }

            // remove every non-digit
            postcode = NO_NUMBER.Replace(postcode, "");

            // "H-1051" strips to "1051" and is kept. "105" is not padded; it becomes "".
            if (postcode.Length != 4)
            {
                postcode = "";
               
            }
            return postcode;
        }

        /// <summary>
        /// A null argument throws at s.Length. The builder capacity is doubled because a ligature
        /// expands to two letters.
        /// </summary>
        public override string Normalize(string s)
        {
            var result = new StringBuilder(2 * s.Length);
            foreach (var c in _specialCharFilter.ApplyTo(s))
            {
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// currWord counts the characters of the current word. Space, hyphen and digit each end a
        /// word. Any other character that is not a digit, such as '.' or '/', is appended and
        /// counted as part of the word.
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
                // The count of the word just finished goes to the helper along with the shared
                // tables. After two separators in a row the count passed is 0.
                CheckStreetReplace_NoMulti(result, currWord, _OriginalWords, _Abbreviations, _TitleWord);
                currWord = 0;
                // Separators are dropped while nothing has been written yet, so leading spaces and
                // hyphens vanish. A digit is always written.
                if ((result.Length > 0) || IsNumber(c))
                {
                    result.Append(c);
                }
            }
            // The final word has no separator after it, so it is checked here once more.
            CheckStreetReplace_NoMulti(result, currWord, _OriginalWords, _Abbreviations, _TitleWord);
            street = result.ToString();
            return street;
        }

        /// <summary>
        /// This mirrors Normalize but uses the second filter. It is private and called only from
        /// NormalizeInputStreetName.
        /// </summary>
        private string NormalizeKeepingSlashes(string s)
        {
            var result = new StringBuilder(2 * s.Length);
            foreach (var c in _specialCharFilterKeepingSlashes.ApplyTo(s))
            {
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Strips brackets, lot-number markers and their number, then floor and building suffixes
        /// from an input street.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            var indStart = 0;
            var indEnd = 0;
            // Only the first "(" and the first ")" count. A ")" before the "(" leaves the text
            // unchanged. A null street throws here.
            if ((street.Contains("(")) && (street.Contains(")")))
            {
                indStart = street.IndexOf("(");
                indEnd = street.IndexOf(")");
                if (indEnd > indStart)
                {
                    street = street.Remove(indStart, indEnd - indStart + 1);
                }
            }
            // Slash-keeping normalisation has to run before the lot search, because that search
            // looks for the "/" in numbers such as "8123/5".
            street = NormalizeKeepingSlashes(street);

            // remove 'helyrajzi szám' or 'hrsz'
            var ind = street.IndexOf(" helyrajzi szam");
            // The marker " helyrajzi szam" is 15 characters long and is matched only in its first
            // occurrence and case-sensitively. Accented "szám" still matches because the filter
            // has already folded 'á' to "a".
            if (ind>-1)
            {
                // If the marker ends the string, the text is simply cut at it. Otherwise the text
                // after the marker is joined back on, and ind now points at the first character
                // that followed it.
                if (street.Length > ind + 15)
                {
                    street = street.Substring(0,ind)+ street.Substring(ind + 15);
                }
                else
                {
                    street = street.Substring(0, ind);
                }
            }
            else
            {
                // Or "hrsz.":
                ind = street.IndexOf(" hrsz");
                // " hrsz" is 5 characters long. In "hrsz." the dot stays behind, so "Abc hrsz. 12"
                // becomes "Abc. 12", with ind on the dot.
                if (ind > -1)
                {
                    if (street.Length > ind + 5)
                    {
                        street = street.Substring(0, ind) + street.Substring(ind + 5);
                    }
                    else
                    {
                        street = street.Substring(0, ind);
                    }
                }
            }
            // ind still points at the place where the marker was removed, so the lot number is
            // looked for around that position.
            if (ind > -1)
            {
                // and " 8123/5, 1 /Ft" as well
                bool done = false;
                int indBeforeSlash=-1;
                int indAfterLetter = -1;
                int indAfterslash = -1;
                // First looks backwards for a digits/digits pair, with an optional space on either
                // side of the slash, and stops when it reaches two letters in a row.
                for (indBeforeSlash = ind-1; indBeforeSlash > 0; indBeforeSlash--)
                {
                    // A slash counts when a digit sits directly before it, or after one space, and
                    // likewise after it. So "12/3", "12 /3", "12/ 3" and "12 / 3" all match, but
                    // the digit after the slash must lie before ind. The loop stops at index 1, so
                    // position 0 is never tested.
                    if ((street[indBeforeSlash].Equals('/'))
                        && (((indBeforeSlash - 1 >= 0) && (IsNumber(street[indBeforeSlash - 1]))) || ((indBeforeSlash > 1) && (street[indBeforeSlash - 1].Equals(' ')) && (IsNumber(street[indBeforeSlash - 2]))))
                        && (((indBeforeSlash + 1 < ind) && (IsNumber(street[indBeforeSlash + 1]))) || ((indBeforeSlash + 2 < ind) && (street[indBeforeSlash + 1].Equals(' ')) && (IsNumber(street[indBeforeSlash + 2])))))
                    {
                        indAfterslash = indBeforeSlash;
                        // This walks back to the first digit of the run before the slash, which is
                        // where the cut starts.
                        while ((indBeforeSlash > 0) && IsNumber(street[indBeforeSlash -1]))
                        {
                            indBeforeSlash--;
                        }
                        if (indBeforeSlash > 0)
                        {
                            street = street.Substring(0, indBeforeSlash) + street.Substring(indAfterslash+1);
                        }
                        else
                        {
                            street = street.Substring(indAfterslash + 1);
                        }
                        done = true;
                        break;
                    }
                    // Two letters directly before the current position end the search, so it does
                    // not run back into the street name itself.
                    if ((indBeforeSlash>1)&&(IsLetter(street[indBeforeSlash-1]))&&(IsLetter(street[indBeforeSlash-2])))
                    {
                        break;
                    }
                }
                if (!done)
                {
                    // With no slash pair, the digit run just before the marker is removed only if
                    // it has more than three digits or starts with 0, so a short house number is
                    // kept.
                    indBeforeSlash = ind;
                    while ((indBeforeSlash - 1 >= 0) && IsNumber(street[indBeforeSlash - 1]))
                    {
                        indBeforeSlash--;
                    }
                    if (indBeforeSlash != ind)
                    {
                        // Example: "Abc 81234 hrsz" loses the marker, leaving "Abc 81234" with ind
                        // = 9. The run starts at 4, and 9 - 4 = 5 > 3, so the result is "Abc ".
                        // "Abc 12 hrsz" keeps the 12.
                        if ((ind - indBeforeSlash > 3) || (street[indBeforeSlash] == '0'))
                        {
                            // When text remains from ind on, the run is cut out and the rest
                            // joined back on. Otherwise the string is cut at the run's start, or
                            // becomes "" if the run began at 0.
                            if (street.Length > ind)
                            {
                                if (indBeforeSlash > 0)
                                {
                                    street = street.Substring(0, indBeforeSlash) + street.Substring(ind);
                                }
                                else
                                {
                                    street = street.Substring(ind);
                                }
                            }
                            else if (indBeforeSlash > 0)
                            {
                                street = street.Substring(0, indBeforeSlash);
                            }
                            else
                            {
                                street = "";
                            }
                            done = true;
                        }
                    }
                }
                // Next the same length-or-leading-zero test is applied to the digit run right
                // after the marker.
                if (!done && ind < street.Length - 1)
                {
                    // street[ind] is the first character after the removed marker, usually a
                    // space. The run starts at ind + 1.
                    indAfterLetter = ind;
                    while ((indAfterLetter + 1 < street.Length) && IsNumber(street[indAfterLetter + 1]))
                    {
                        indAfterLetter++;
                    }
                    // The index must move at least two steps, so a single digit after the marker
                    // is never removed here.
                    if (indAfterLetter > ind + 1)
                    {
                        // Example: "Abc hrsz 0123 x" becomes "Abc 0123 x" with ind = 3. The run
                        // covers 4 to 7, and 7 - 3 = 4 > 3, giving "Abc x".
                        if ((indAfterLetter - ind > 3) || (street[ind + 1] == '0'))
                        {
                            // When at most one character follows the run, everything from ind on
                            // is dropped, including that character.
                            if (indAfterLetter + 1 < street.Length -1)
                            {
                                if (ind + 1 > 0)
                                {
                                    street = street.Substring(0, ind) + street.Substring(indAfterLetter + 1);
                                }
                                else
                                {
                                    street = street.Substring(indAfterLetter + 1);
                                }
                            }
                            else if (ind > 0)
                            {
                                street = street.Substring(0, ind);
                            }
                            else
                            {
                                street = "";
                            }
                            done = true;
                        }
                    }
                }
                // Last, it looks forward for a slash pair, stopping at two letters in a row.
                if (!done)
                {
                    indAfterLetter = ind + 1;
                    for (; indAfterLetter < street.Length - 1; indAfterLetter++)
                    {
                        if ((street[indAfterLetter].Equals('/'))
                            && (((indAfterLetter - 1 > ind) && (IsNumber(street[indAfterLetter - 1]))) || ((indAfterLetter - 2 > ind) && (street[indAfterLetter - 1].Equals(' ')) && (IsNumber(street[indAfterLetter - 2]))))
                            && (((indAfterLetter + 1 < street.Length) && (IsNumber(street[indAfterLetter + 1]))) || ((indAfterLetter + 2 < street.Length) && (street[indAfterLetter + 1].Equals(' ')) && (IsNumber(street[indAfterLetter + 2])))))
                        {
                            indBeforeSlash = indAfterLetter;
                            // The walk back stops at ind + 1, so the cut never reaches text before
                            // the marker position.
                            while ((indBeforeSlash - 1 > ind) && IsNumber(street[indBeforeSlash - 1]))
                            {
                                indBeforeSlash--;
                            }
                            if (indAfterLetter + 1 < street.Length)
                            {
                                street = street.Substring(0, indBeforeSlash) + street.Substring(indAfterLetter + 1);
                            }
                            else
                            {
                                street = street.Substring(0, indBeforeSlash);
                            }
                            done = true;
                            break;
                        }
                        // Two letters right after the current position end the forward search.
                        if ((indAfterLetter < street.Length - 3) && (IsLetter(street[indAfterLetter + 1])) && (IsLetter(street[indAfterLetter + 2])))
                        {
                            break;
                        }
                    }
                }
            }

            // The suffix checks below match the abbreviations produced by this call, such as "ep"
            // and "em".
            street = NormalizeStreetName(street);

            // Remove " EP", " FSZ", " LHAZ", " EM", " X EM"
            ind = street.IndexOf(" ep");
            // Only the first " ep" is tested. If that hit is not a whole word, as in " epx", any
            // later " ep" is left in place.
            if (ind > -1)
            {
                // A suffix counts only as a whole word, at the end of the text or followed by a
                // space, and everything from it to the end is cut off.
                if ((street.Length == ind + 3) || ((street.Length > ind + 3) && (street[ind + 3].Equals(' '))))
                {
                    // Everything from the suffix to the end goes, so "5 ep a" becomes "5".
                    street = street.Substring(0, ind);
                }
            }
            ind = street.IndexOf(" lhaz");
            if (ind > -1)
            {
                // The " lhaz" check uses length 5 in the same whole-word test.
                if ((street.Length == ind + 5) || ((street.Length > ind + 5) && (street[ind + 5].Equals(' '))))
                {
                    street = street.Substring(0, ind);
                }
            }
            ind = street.IndexOf(" em");
            if (ind > -1)
            {
                // Here the whole-word test uses length 3.
                if ((street.Length == ind + 3) || ((street.Length > ind + 3) && (street[ind + 3].Equals(' '))))
                {
                    // Also removes the floor number before "em", either digits or the Roman
                    // letters i, v and x, plus one space before it. Example: "fo u 3 ii em"
                    // becomes "fo u 3".
                    while (true)
                    {
                        // remove roman numbers here
                        if ((ind > 0) && ((IsNumber(street[ind - 1]))|| (street[ind-1].Equals('i')) || (street[ind-1].Equals('v')) || (street[ind-1].Equals('x'))))
                        {
                            ind--;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Only one space before the floor number is removed. If the walk reached index
                    // 0, the whole string becomes "".
                    if ((ind > 0)&& (street[ind-1].Equals(' ')))
                    {
                        ind--;
                    }
                    street = street.Substring(0, ind);
                }
            }
            else
            {
                // "fsz" is checked only when no " em" was found at all.
                ind = street.IndexOf(" fsz");
                if (ind > -1)
                {
                    // The " fsz" check uses length 4. It covers both "foldszint" and "fszt", since
                    // each abbreviates to "fsz".
                    if ((street.Length == ind+4) || ((street.Length > ind+4) && (street[ind + 4].Equals(' '))))
                    {
                        street = street.Substring(0, ind);
                    }
                }
            }

            return street;
        }
        

        /// <summary>
        /// The match is case-sensitive and uses only the unaccented "postafiok", the spelling the
        /// accent filter produces from "postafiók".
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return ((streetName.Contains("po box"))
                || (streetName.Contains("p o box"))
                || (streetName.Contains("postafiok")));
        }

        /// <summary>
        /// "HU" is the ISO 3166-1 alpha-2 code for Hungary.
        /// </summary>
        public override string CountryCode
        {
            get { return "HU"; }
        }

        /// <summary>
        /// False here means the house number follows the street name.
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// Same house-number scan as the New Zealand plugin: the last digit run is the number, and
        /// a range before the last "-" goes through MiddleHouseNumber.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These values are returned when the house field holds no digit at all.
            houseNumber = -1;
            houseLetter = '\0';
            // The scan starts at the end, so the last digit run wins: "Block 3 no 12" gives 12.
            for (int i = house.Length-1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int j=i;
                    while ((j-1 >=0) && (IsNumber(house[j-1])))
                    {
                        j--;
                    }
                    houseNumber = -1;
                    // On a parse failure, such as a run too long for int, TryParse leaves
                    // houseNumber at 0, not -1.
                    int.TryParse(house.Substring(j, i- j + 1), out houseNumber);
                    // This skips spaces and other characters up to the first letter after the run,
                    // so "12 b" gives 'b'. Only the first such letter is taken.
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
                    if ((house != "") && (house.Contains("-")))
                    {
                        // Only text before the last "-" is searched. Example: "10-14" parses 14,
                        // trims to "10-" and then "10", and passes (14, 10) to MiddleHouseNumber.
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
                                // For a range the letter is always cleared, so "10-14a" ends with
                                // '\0'.
                                houseLetter = '\0';
                                house = house.Remove(j);
                                return;
                            }
                        }
                    }
                    // When no digit precedes the "-", as in "a-14", the loop ends and the later
                    // number stands alone.
                    return;
                }
            }
        }
    }
}
