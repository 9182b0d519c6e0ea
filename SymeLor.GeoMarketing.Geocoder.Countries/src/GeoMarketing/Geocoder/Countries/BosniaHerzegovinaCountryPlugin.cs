/*
 * Supplies the country rules for the plugin whose CountryCode is "BA". Its work covers five jobs:
 * city names are cut down to main words, street names and postcodes are normalized, Latin and
 * Cyrillic letters are classified, and house numbers are parsed. The static constructor fills two
 * word lookups and one character filter once, and every instance then reads them. Normalize,
 * NormalizeStreetName and NormalizeInputStreetName all read text through that filter.
 * NormalizeInputStreetName removes a bracketed part, calls NormalizeStreetName and then drops a
 * standalone "bb " or "бб " marker. Postcodes must be exactly five digits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class BosniaHerzegovinaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once from the character map in the static constructor and shared by every
        /// instance; all three normalize methods pass their text through it.
        /// </summary>
        private static CyrillicSpecialCharacterFilter _specialCharFilter;

        // ignore words will NOT be cut off and any subsequent words will be considered as well
        private static Dictionary<string, bool> _UnspecificWords = null;

        // stop words end the processing of the name
        // if any stop word is followed by additional words then these words will NOT be considered for
        // making a preranking of the city.
        private static Dictionary<string, bool> _StopWords = null;

        /// <summary>
        /// GetCityMainWords looks these lower-case entries up by exact, case-sensitive key. They
        /// must stay unique, because the static constructor uses Dictionary.Add, which throws on a
        /// duplicate key and so fails type initialization.
        /// </summary>
        private static readonly string[] _UnspecificWordsList = new string[] { "gornja", "град", "grad", "нови", "ново", "novi", "nova", "novo", "sveti", "sveta" };
        /// <summary>
        /// For example, if the normalized name is "banja luka na x", GetCityMainWords returns
        /// ["banja", "luka"], and everything after "na" is dropped.
        /// </summary>
        private static readonly string[] _StopWordsList = new string[] { "na" };

        /// <summary>
        /// Full street words, matched by position with _Abbreviations and _TitleWord. All three
        /// arrays have nine entries and NormalizeStreetName passes them together to
        /// CheckStreetReplace_NoMulti, so an entry added to one array must be added to the others
        /// at the same index.
        /// </summary>
        private static string[] _OriginalWords = { "aleja", "алеја", "bulevar", "булевар", "cesta", "doktor", "доктор", "ulica", "улица" };
        private static string[] _Abbreviations = { "al", "ал", "bul", "бул", "c", "dr", "др", "ul", "ул" };
        private static bool[] _TitleWord = { true, true, true, true, true, true, true, true, true };

        /// <summary>
        /// Matches each run of non-digit characters, so replacing the matches with "" leaves only
        /// the digits; both postcode methods rely on this.
        /// </summary>
        private static readonly Regex NO_NUMBER = new Regex(@"[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Runs once, before the type is first used, so the lookups and the filter exist before any
        /// instance method reads them.
        /// </summary>
        static BosniaHerzegovinaCountryPlugin()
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

            // Apostrophes are deleted, and each Latin letter with a caron, acute or stroke maps to
            // its plain lower-case ASCII letter; for example, 'Č' and 'ć' both become "c". Only
            // these eleven characters have an entry.
            Dictionary<char, string> specialCharMap = new Dictionary<char, string>();
            specialCharMap['\''] = "";
            specialCharMap['Č'] = "c";
            specialCharMap['č'] = "c";
            specialCharMap['Ć'] = "c";
            specialCharMap['ć'] = "c";
            specialCharMap['Đ'] = "d";
            specialCharMap['đ'] = "d";
            specialCharMap['Š'] = "s";
            specialCharMap['š'] = "s";
            specialCharMap['Ž'] = "z";
            specialCharMap['ž'] = "z";
            _specialCharFilter = new CyrillicSpecialCharacterFilter(specialCharMap);
        }


        /// <summary>
        /// Returns the words of a city name that are used for preranking, and a null name gives an
        /// empty array. The first "(...)" pair is cut out only when "(" comes before ")", and
        /// everything from the first "/" on is dropped. The rest goes through NormalizeCityName and
        /// is split at spaces and hyphens. Parts are kept in order until a stop word appears, and
        /// unspecific words are skipped.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName == null) return new string[0];
            //p.5.6.a.1.
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                // IndexOf finds the first "(" and the first ")" only; for "a) b (c" the ")" comes
                // first, so nothing is removed.
                int l_l = cityName.IndexOf("(");
                int r_l = cityName.IndexOf(")");
                if (l_l < r_l)
                {
                    // The length r_l - l_l + 1 includes both brackets: for "doboj (rs)", l_l is 6
                    // and r_l is 9, so 4 characters are removed and "doboj " remains.
                    cityName = cityName.Remove(l_l, r_l - l_l + 1);
                }
            }

            //p.5.6.a.2.
            if (cityName.Contains("/"))
            {
                // Remove(index) keeps only the text before the first slash, so "mostar/x" becomes
                // "mostar".
                cityName = cityName.Remove(cityName.IndexOf("/"));
            }

            cityName = NormalizeCityName(cityName);
            // Doubled or trailing separators produce empty parts, and these are kept because the
            // empty string is in neither lookup.
            string[] cityParts = cityName.Split(' ', '-');

            List<string> usedParts = new List<string>();

            for (int i = 0; i < cityParts.Length; i++)
            {
                // Both lookups match exactly and are case-sensitive, so a part is caught only when
                // it equals a list entry; for example, "novi grad" gives an empty array because
                // both of its parts are unspecific.
                if (_StopWords.ContainsKey(cityParts[i]))
                {
                    break;
                }
                if (!_UnspecificWords.ContainsKey(cityParts[i]))
                {
                    usedParts.Add(cityParts[i]);
                }
            }

            return usedParts.ToArray();
        }


        #region Character tests
        /// <summary>
        /// Accepts ASCII A–Z and a–z plus the Cyrillic code points 0x0410 to 0x044F; any other
        /// character, such as a digit or 'Č', returns false.
        /// </summary>
        public override bool IsLetter(char c)
        {
            if (
                // Cyrillic
                c >= 0x0410 && c <= 0x044F || 
                // ASCII letters
                c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z'
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lower case means a–z plus Cyrillic 0x0430 to 0x044F, which is the upper part of the
        /// range that IsLetter accepts.
        /// </summary>
        public override bool IsLowerLetter(char c)
        {
            if (
                // Cyrillic lower
                c >= 0x0430 && c <= 0x044F || 
                // ASCII letters
                c >= 'a' && c <= 'z'
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first character in the Cyrillic range 0x0410 to 0x044F; an empty
        /// string or Latin-only text returns false.
        /// </summary>
        public override bool UsesCountrySpecificAlphabet(string str)
        {
            foreach (char c in str)
            {
                if (
                    // Cyrillic
                    c >= 0x0410 && c <= 0x044F
                    )
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Character tests
        /// <summary>
        /// Passes only text of exactly five characters that are all digits, because stripping
        /// non-digits must leave the length at 5; "71000" passes, while "7100a" shrinks to four
        /// characters and fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return false;

            if (postcode.Length != 5)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike HasPostcodeFormat, this tolerates separators: "BA-71000" is reduced to "71000"
        /// and returned. Any result other than five digits, such as "7100", becomes the empty
        /// string, and so do null and empty input.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
                return String.Empty;

            return postcode;
        }
        /// <summary>
        /// Copies the filter's output into a new string one character at a time, with a builder
        /// that starts at twice the input length. s must not be null, because s.Length is read
        /// first.
        /// </summary>
        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length * 2);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the street name one word at a time. Each character that is not a space, hyphen or
        /// digit is appended and counted in numIgnored. When a space, hyphen or digit arrives,
        /// CheckStreetReplace_NoMulti receives the builder and that count, and only then is the
        /// character itself appended. A final call after the loop handles the last word.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(street.Length * 2);
            // Counts the characters appended since the last space, hyphen or digit, which is the
            // length of the word at the end of the builder.
            int numIgnored = 0;

            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    case ' ':
                    case '-':
                        break;
                    default:
                        if (!IsNumber(c))
                        {
                            numIgnored++;
                            sb.Append(c);
                            // continue skips the replacement call, so that call runs only at word
                            // boundaries.
                            continue;
                        }
                        break;
                }
                CheckStreetReplace_NoMulti(sb, numIgnored, _OriginalWords, _Abbreviations, _TitleWord);
                // Reset for the next word. A digit also closes a word, so "ul5" passes a count of
                // 2 before the '5' is appended.
                numIgnored = 0;
                // A space or hyphen is dropped while the builder is still empty, so leading
                // separators disappear; digits are always appended.
                if (sb.Length > 0 || IsNumber(c))
                    sb.Append(c);
            }
            // Handles the word at the very end that no separator followed; the count is zero when
            // the name ends in a separator or a digit.
            CheckStreetReplace_NoMulti(sb, numIgnored, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }

        /// <summary>
        /// Prepares a street name taken from input. It removes the first "(...)" pair, applies the
        /// standard street normalization, and then drops one "bb " and one "бб " marker if each
        /// starts a word.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            //p.4.1.a.12+10+9.a+b
            if (street.Contains("(") && street.Contains(")"))
            {
                // Same rule as in GetCityMainWords: only the first "(" and the first ")" are used,
                // and nothing is removed when ")" comes first.
                int l_l = street.IndexOf("(");
                int r_l = street.IndexOf(")");
                if (r_l > l_l)
                {
                    street = street.Remove(l_l, r_l - l_l + 1);
                }
            }

            //standard processing as in NormalizeStreetName
            street = NormalizeStreetName(street);

            // new guideline algorithm for input
            int pos = street.IndexOf("bb ");
            // Only the first occurrence of "bb " is examined; if a letter comes right before it,
            // as in "abb ", it stays and no later occurrence is tried.
            if (pos > -1)
            {
                // "XYZbb" should not be found
                if (pos == 0 || street[pos - 1].Equals(' '))
                {
                    // The marker and its trailing space are cut out, so "abc bb 3" (pos 4) becomes
                    // "abc " + "3" = "abc 3". When nothing follows the marker, only the text
                    // before it is kept.
                    if (pos + "bb ".Length < street.Length)
                        street = street.Substring(0, pos) + street.Substring(pos + "bb ".Length);
                    else
                        street = street.Substring(0, pos);
                }
            }

            // The same removal for the Cyrillic form of the marker, run on the result of the Latin
            // step.
            pos = street.IndexOf("бб ");
            if (pos > -1)
            {
                // "XYZбб" should not be found
                if (pos == 0 || street[pos - 1].Equals(' '))
                {
                    if (pos + "бб ".Length < street.Length)
                        street = street.Substring(0, pos) + street.Substring(pos + "бб ".Length);
                    else
                        street = street.Substring(0, pos);
                }
            }

            return street;
        }
        /// <summary>
        /// These are plain substring tests: Contains and StartsWith compare case-sensitively here,
        /// so only the exact forms match, and "pp " counts only at the very start.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return (streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("post-office box") || streetName.Contains("poste restante") || streetName.Contains("postanski pregradak") || streetName.Contains("vojna posta") || streetName.Contains("poštanski pretinac") || streetName.StartsWith("pp "));

        }
        public override string CountryCode
        {
            get { return "BA"; }
        }

        #region HouseNumber preprocessing
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        public override String[] GetLanguageOrder()
        {
            return new String[] { "BOS", "SCY", "SCC", "SCR" };
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        // parse house to number and letter (at the end)
        // if the input contains anything other than numbers of characters at the end then all bets are off
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These defaults are returned when the text holds no digit. The scan runs from the
            // end, so the last run of digits becomes the house number: "12a" gives 12 and 'a', and
            // "12 b" gives 12 and 'b' because non-letters after the digits are skipped.
            houseNumber = -1;
            houseLetter = char.MinValue;
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // found first number in string at position i
                    // find border of number
                    int j;
                    // j moves left to the first digit of the run, so house.Substring(j, i - j + 1)
                    // is the whole run.
                    for (j = i; j - 1 >= 0; j--)
                    {
                        if (!IsNumber(house[j - 1]))
                            break;
                    }
                    // j contains the first position of the number
                    houseNumber = -1;
                    // If parsing fails, for example on a run too long for an int, TryParse sets
                    // houseNumber to 0, not -1.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);

                    // if n is not the last element in the string then the next element is the letter
                    while (i + 1 < house.Length)
                    {
                        // Takes the first character after the digits that IsLetter accepts; any
                        // characters between are skipped, and letters further on are ignored.
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // house is this method's own copy of the reference, so cutting it to the text
                    // before the number leaves the caller's string unchanged.
                    house = house.Remove(j);
                    // A hyphen before the number marks a range. For "10-12", the prefix "10-" is
                    // cut at its last hyphen to "10", that run is passed with 12 to
                    // MiddleHouseNumber, and the letter is cleared. If the prefix holds no digit,
                    // the number and letter stay as parsed.
                    if (house != "" && house.Contains("-"))
                    {
                        //it's not critical to split multi housenumbers but done for similiarity on VC
                        house = house.Remove(house.LastIndexOf('-'));
                        for (i = house.Length - 1; i >= 0; i--)
                        {
                            if (IsNumber(house[i]))
                            {
                                //we found a middle number
                                for (j = i; j - 1 >= 0 && IsNumber(house[j - 1]); j--)
                                    ;
                                // j contains the first position of the optional middle number
                                int middleHouseNumber = -1;
                                int.TryParse(house.Substring(j, i - j + 1), out middleHouseNumber);
                                if (middleHouseNumber > -1)
                                    houseNumber = MiddleHouseNumber(houseNumber, middleHouseNumber);
                                houseLetter = char.MinValue;

                                //remove the middle number
                                house = house.Remove(j);
                                break;
                            }
                        }
                    }
                    // Only the last digit run, plus an optional range start, is used, so the outer
                    // scan stops here.
                    break;
                }
            }
        }
        #endregion
    }
}
