/*
 * Normalizes Swedish addresses for geocoding: city names, street names, postcodes, postbox
 * detection and house-number parsing. A single static accent filter is built once in the static
 * constructor and shared by Normalize and NormalizeStreetName. NormalizeStreetName passes each
 * finished word, together with three index-aligned word tables, to the inherited
 * CheckStreetReplace_NoMulti. NormalizeInputStreetName first strips parenthesized text and c/o
 * parts, then calls NormalizeStreetName, then drops a "husnummer" word. Postcodes are cut down to
 * digits and formatted as "ddd dd", or as "ddd .." for the short three-digit form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class SwedenCountryPlugin : GenericCountryPlugin
    {
        #region Statics

        /// <summary>
        /// Assigned only in the static constructor, so every instance shares one filter and one
        /// replacement table.
        /// </summary>
        private static SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter _specialCharFilter;

        /// <summary>
        /// Entry i here pairs with _Abbreviations[i] and _TitleWord[i]; all three arrays hold 43
        /// entries and must keep the same length and order when edited. Spellings use "ae" and "oe"
        /// the way the static constructor's table writes ä and ö, so "vaegen" stands for "vägen".
        /// </summary>
        private static string[] _OriginalWords = new string[] {
            /* 0*/ "avenyen", 
            /* 1*/ "avenyn",
            /* 2*/ "aveny",
            /* 3*/ "centrum",
            /* 4*/ "gamla",
            /* 5*/ "kyrka",
            /* 6*/ "lilla",
            /* 7*/ "norra",
            /* 8*/ "norr",
            /* 9*/ "oester",
            /*10*/ "sankta",
            /*11*/ "sankt",
            /*12*/ "soeder",
            /*13*/ "soedra",
            /*14*/ "stora",
            /*15*/ "trappan",
            /*16*/ "trappa",
            /*17*/ "vaegen",
            /*18*/ "vaeg",
            /*19*/ "nordoestra",
            /*20*/ "nordost",
            /*21*/ "nordoest",
            /*22*/ "nordvaestra",
            /*23*/ "nordvaest",
            /*24*/ "sydoestra",
            /*25*/ "sydoest",
            /*26*/ "sydost",
            /*27*/ "sydvaestra",
            /*28*/ "sydvaest",
            /*29*/ "oestra",
            /*30*/ "nord",
            /*31*/ "ost",
            /*32*/ "oest",
            /*33*/ "syd",
            /*34*/ "vaestra",
            /*35*/ "vaester",
            /*36*/ "vaest",
            /*37*/ "vaege",
            /*38*/ "nummer",
            /*39*/ "gatan",
            /*40*/ "gatan",
            /*41*/ "gata"
            ,
            /*42*/ "gata"
		};
        /// <summary>
        /// Abbreviation for the word at the same index, e.g. index 17 "vaegen" pairs with "v" and
        /// index 4 "gamla" with "g a".
        /// </summary>
        private static string[] _Abbreviations = new string[] {
            /* 0*/ "av", 
            /* 1*/ "av",
            /* 2*/ "av",
            /* 3*/ "c",
            /* 4*/ "g a",
            /* 5*/ "k a",
            /* 6*/ "l",
            /* 7*/ "n",
            /* 8*/ "n",
            /* 9*/ "oe",
            /*10*/ "s ta",
            /*11*/ "s t",
            /*12*/ "s",
            /*13*/ "s",
            /*14*/ "st",
            /*15*/ "tr",
            /*16*/ "tr",
            /*17*/ "v",
            /*18*/ "v",
            /*19*/ "noe",
            /*20*/ "no",
            /*21*/ "noe",
            /*22*/ "nv",
            /*23*/ "nv",
            /*24*/ "soe",
            /*25*/ "soe",
            /*26*/ "so",
            /*27*/ "sv",
            /*28*/ "sv",
            /*29*/ "oe",
            /*30*/ "n",
            /*31*/ "o",
            /*32*/ "oe",
            /*33*/ "s",
            /*34*/ "v",
            /*35*/ "v",
            /*36*/ "v",
            /*37*/ "v",
            /*38*/ "nr",
            /*39*/ "g",
            /*40*/ "g",
            /*41*/ "g"
            ,
            /*42*/ "g"
        };
        /// <summary>
        /// One flag per word index, passed unchanged to CheckStreetReplace_NoMulti; e.g. index 4
        /// ("gamla") is true and index 3 ("centrum") is false.
        /// </summary>
        private static bool[] _TitleWord = new bool[] { 
            false, false, false, false, true, false, true, true, 
            true, true, true, true, true, true, true, false, false, false, false, 
            true, true, true, true, true, true, true, true, true, true, true, true, true, 
            true, true, true, true, true, false, true, false, true, false, true 
        };

        /// <summary>
        /// Matches every run of characters other than ASCII 0-9, so replacing with "" keeps only
        /// the digits, e.g. "SE-114 55" becomes "11455".
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Runs once before the class is first used. Lower- and upper-case accented letters both
        /// map to lower-case output. The indexer is used instead of Add, so keys listed twice, such
        /// as 'Í' and 'Ú', just overwrite instead of throwing.
        /// </summary>
        static SwedenCountryPlugin()
        {
            Dictionary<char, string> characters = new Dictionary<char, string>();

            characters['å'] = "a";
            characters['è'] = "e";
            characters['é'] = "e";
            characters['í'] = "i";
            characters['ì'] = "i";
            characters['ò'] = "o";
            characters['ó'] = "o";
            characters['ú'] = "u";
            characters['ù'] = "u";
            // These entries turn one character into two, which is why the builders in Normalize
            // and NormalizeStreetName reserve twice the input length.
            characters['ä'] = "ae";
            characters['ö'] = "oe";
            characters['ü'] = "ue";
            characters['ß'] = "ss";
            characters['á'] = "a";
            characters['ý'] = "y";
            characters['à'] = "a";
            characters['â'] = "a";
            characters['î'] = "i";
            characters['û'] = "u";
            characters['ô'] = "o";
            characters['ê'] = "e";
            characters['õ'] = "o";
            characters['ã'] = "a";
            characters['ñ'] = "n";
            characters['ë'] = "e";
            characters['ï'] = "i";
            characters['ÿ'] = "y";
            characters['ç'] = "c";
            characters['č'] = "c";
            characters['đ'] = "d";
            characters['ø'] = "o";
            characters['š'] = "s";
            characters['ŧ'] = "t";
            characters['ŋ'] = "n";
            characters['ž'] = "z";
            characters['æ'] = "ae";
            characters['œ'] = "oe";

            characters['Ä'] = "ae";
            characters['Ö'] = "oe";
            characters['Ü'] = "ue";
            characters['É'] = "e";
            characters['Á'] = "a";
            characters['Ú'] = "u";
            characters['Í'] = "i";
            characters['Ý'] = "y";
            characters['È'] = "e";
            characters['À'] = "a";
            characters['Ì'] = "i";
            characters['Í'] = "i";
            characters['Ù'] = "u";
            characters['Ú'] = "u";
            characters['Ò'] = "o";
            characters['Ó'] = "o";
            characters['Â'] = "a";
            characters['Î'] = "i";
            characters['Û'] = "u";
            characters['Ô'] = "o";
            characters['Ê'] = "e";
            characters['Õ'] = "o";
            characters['Ã'] = "a";
            characters['Ñ'] = "n";
            characters['Ë'] = "e";
            characters['Ï'] = "i";
            characters['Ÿ'] = "y";
            // Å reduces to a plain "a", like å, while Ä and Ö expand to "ae" and "oe".
            characters['Å'] = "a";
            characters['Ç'] = "c";
            characters['Č'] = "c";
            characters['Đ'] = "d";
            characters['Ø'] = "o";
            characters['Š'] = "s";
            characters['Ŧ'] = "t";
            characters['Ž'] = "z";
            characters['Æ'] = "ae";
            characters['Œ'] = "oe";

            _specialCharFilter = new SymeLor.GeoMarketing.Backend.Geocoder.SpecialCharacterFilter(characters);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns the words of a cleaned city name, or an empty array for null.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                int start, stop;
                // Removes the first '(' through the first ')' only when the '(' comes first, e.g.
                // "Kista (Stockholm)" becomes "Kista "; if ')' comes first the name is kept.
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    start = cityName.IndexOf("(");
                    stop = cityName.IndexOf(")");
                    if (start < stop)
                        cityName = cityName.Remove(start, stop - start + 1);
                }
                // Everything from the first '/' on is dropped.
                if (cityName.Contains("/"))
                    cityName = cityName.Remove(cityName.IndexOf("/"));

                cityName = NormalizeCityName(cityName);

                // Split is called without options, so two separators in a row yield an empty
                // entry.
                string[] names = cityName.Split(' ', '-');
                if (names.Length == 1)
                    return new string[] { cityName };

                // The while loop always leaves endIndex at names.Length - 1, so the result is a
                // full copy of names in the same order.
                int startIndex = 0;
                int endIndex = startIndex;
                while ((endIndex + 1) < names.Length) { endIndex++; }
                string[] copiedNames = new string[endIndex - startIndex + 1];
                int idx = 0;
                for (int i = startIndex; i <= endIndex && i < names.Length; i++)
                { copiedNames[idx] = names[i]; idx++; }
                return copiedNames;
            }
            return new string[0];
        }

        /// <summary>
        /// Accepts five digits or "ddd dd", optionally after an "se-" prefix in any case. Null or
        /// empty input is rejected.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return false;

            postcode = postcode.ToLower();
            // The prefix is checked after lower-casing, so "SE-123 45" becomes "123 45" and
            // passes. "SE12345" keeps its prefix, has length 7 and fails.
            if (postcode.StartsWith("se-"))
                postcode = postcode.Substring(3);

            if (postcode.Length == 5)
            {
                if (IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]) &&
                    IsNumber(postcode[3]) && IsNumber(postcode[4]))
                    return true;
            }
            else if (postcode.Length == 6)
            {
                if (IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]) &&
                    postcode[3].Equals(' ') &&
                    IsNumber(postcode[4]) && IsNumber(postcode[5]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only the digits. Three digits give the short form "114 ..", five give "114 55",
        /// and any other count gives an empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length == 3)
            {
                postcode += " ..";
                return postcode;
            }
            else if (postcode.Length == 5)
            {
                postcode = postcode.Insert(3, " ");
                return postcode;
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// s must not be null, because s.Length is read before filtering.
        /// </summary>
        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
                sb.Append(c);

            return sb.ToString();
        }

        /// <summary>
        /// Filters the street and lets CheckStreetReplace_NoMulti rewrite each word as soon as it
        /// ends. street must not be null.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);
            // Counts the letters appended since the last blank, dash or digit, i.e. the length of
            // the word now at the end of sb.
            int nonWord = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c != ' ' && c != '-' && !IsNumber(c))
                {
                    // word
                    nonWord++;
                    sb.Append(c);
                    continue;
                }

                // non-word
                CheckStreetReplace_NoMulti(sb, nonWord, _OriginalWords, _Abbreviations, _TitleWord);
                nonWord = 0;

                // Blanks and dashes are dropped while sb is empty, which removes leading
                // separators; digits are always kept.
                if (sb.Length > 0 || IsNumber(c))
                    sb.Append(c);
            }

            // Handles a word that runs to the end of the input.
            CheckStreetReplace_NoMulti(sb, nonWord, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }

        /// <summary>
        /// Cleans free-form street input: removes the first parenthesized part and a c/o part,
        /// normalizes, then drops a "husnummer" word and trims.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            int start, stop;
            if (street.Contains("(") && street.Contains(")"))
            {
                start = street.IndexOf("(");
                stop = street.IndexOf(")");
                if (stop > start)
                    street = street.Remove(start, stop - start + 1);
            }

            // Lower case is searched first and upper case only if no lower-case form exists, so a
            // mixed form such as "C/o" is never found.
            int indexOfCo = street.IndexOf("c/o");
            if (indexOfCo < 0)
                indexOfCo = street.IndexOf("C/O");
            // c/o counts only at the start or after ',', ';' or a blank, and only at the end or
            // before a blank, so a word that merely contains "c/o" is left alone.
            if (indexOfCo > -1
                && (indexOfCo == 0
                    || street[indexOfCo - 1].Equals(',')
                    || street[indexOfCo - 1].Equals(';')
                    || street[indexOfCo - 1].Equals(' '))
                    && (street.Length == indexOfCo + 3
                    || (indexOfCo + 3 < street.Length
                        && street[indexOfCo + 3].Equals(' '))))
            {
                    // c/o ist an einer sinnvollen Position im String
                    string restString = String.Empty;
                    if (indexOfCo + 3 < street.Length)
                        restString = street.Substring(indexOfCo + 3);

                    // A comma ends the c/o part; a semicolon is used only if there is no comma.
                    int firstCommaAfterCO = restString.IndexOf(',');
                    if (firstCommaAfterCO < 0)
                        firstCommaAfterCO = restString.IndexOf(';');

                    // Steps back over the separator before c/o so it is cut too. E.g. "Storgatan
                    // 5, c/o X, lgh 2": the rest is " X, lgh 2", the comma is at 2, and the result
                    // is "Storgatan 5, lgh 2". Without a comma or semicolon, everything from the
                    // separator on is dropped.
                    if (indexOfCo > 0)
                        indexOfCo--;
                    if (firstCommaAfterCO > -1 &&
                        firstCommaAfterCO + 1 < restString.Length)
                        street = street.Substring(0, indexOfCo) + restString.Substring(firstCommaAfterCO + 1);
                    else
                        street = street.Substring(0, indexOfCo);
            }

            street = NormalizeStreetName(street);

            // "husnummer " is 10 characters long. It is removed only at the start or after a
            // blank, and only in lower case, as found in the normalized text.
            indexOfCo = street.IndexOf("husnummer ");
            if (indexOfCo > -1)
            {
                if (indexOfCo == 0 || street[indexOfCo - 1].Equals(' '))
                {
                    if (indexOfCo + 10 < street.Length)
                        street = street.Substring(0, indexOfCo) + street.Substring(indexOfCo + 10);
                    else
                        street = street.Substring(0, indexOfCo);
                }
            }

            return street.Trim();
        }

        #region IsPostbox

        /// <summary>
        /// Matching is case-sensitive and works on substrings, so the input should already be
        /// normalized. "p o box" matches "P.O. Box" once dots have become blanks.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            if (streetName.Contains("postbox")
                || streetName.Contains("postfack")
                || streetName.Contains("p o box")
                || streetName.Contains("po box"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion IsPostbox
        #endregion

        public override string CountryCode
        {
            get { return "SE"; }
        }

        /// <summary>
        /// Tells callers that the house number comes after the street name.
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// Keeps the first three digits, e.g. "SE-114 55" becomes "114 ..". Fewer than three digits
        /// give an empty string.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length < 3)
                return String.Empty;

            return postcode.Substring(0, 3) + " ..";
        }

        /// <summary>
        /// Takes the last run of digits as the house number and the first letter after it as the
        /// suffix. Without digits the results stay -1 and '\0'. house must not be null.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';

            // search for the last block of numbers
            for (int pos = house.Length - 1; pos >= 0; pos--)
            {
                if (!IsNumber(house[pos]))
                    continue;

                int startPos = pos;
                // Extends backwards to the first digit of the run, e.g. for "Gata 128b" the run is
                // "128".
                while (startPos - 1 >= 0 && IsNumber(house[startPos - 1]))
                    startPos--;
				houseNumber = -1;
				// TryParse sets 0 when it fails, e.g. for a run too long for Int32, so houseNumber
				// is then 0 and not -1.
				Int32.TryParse(house.Substring(startPos, pos - startPos + 1), out houseNumber);

                // maybe there is a letter right after the number
                while (pos + 1 < house.Length)
                {
                    // Skips any non-letters and takes only the first letter, e.g. "12 b" gives
                    // 'b'.
                    pos = pos + 1;
                    if (IsLetter(house[pos]))
                    {
                        houseLetter = house[pos];
                        break;
                    }
                    else
                        continue;
                }

                // remove the housenumber from the house string
                house = house.Remove(startPos);

                // if we get an housenumber like 10-12a
                // we want to store the numbers, 
                // so we flag the value as an middle number ..
                if (house != "" && house.Contains("-"))
                {
                    // For a range like "10-12a": after "12" and 'a' are taken, house is "10-" and
                    // cutting at the last '-' leaves "10". If no digits come before the dash, the
                    // number and letter found so far stand.
                    house = house.Remove(house.LastIndexOf('-'));
                    // and search for the numbers again
                    pos = house.Length - 1;
                    for (; pos >= 0; pos--)
                    {
                        if (!IsNumber(house[pos]))
                            continue;

                        startPos = pos;
                        while (startPos - 1 >= 0 && IsNumber(house[startPos - 1]))
                            startPos--;

						Int32 middleHouseNumber = -1;
						Int32.TryParse(house.Substring(startPos, pos - startPos + 1), out middleHouseNumber);
                        // A parsed run is never negative, so both numbers are always combined. The
                        // later number goes first, e.g. MiddleHouseNumber(12, 10).
                        if (middleHouseNumber > -1)
                            houseNumber = MiddleHouseNumber(houseNumber, middleHouseNumber);

                        // A range carries no letter suffix, so the letter found after the second
                        // number is cleared.
                        houseLetter = '\0';
                        house = house.Remove(startPos);
                        break;
                    }
                }
                // Only the last run of digits, plus at most one range partner, is ever parsed.
                break;
            }
        }
    }
}
