/*
 * Supplies the country rules for the plugin whose CountryCode is "LV". It folds Latvian letters
 * with diacritics to plain ASCII, cuts city names down to main words, checks and normalizes
 * four-digit postcodes, strips house data from street input and parses house numbers. The static
 * constructor builds the two word lookups and the character filter once for all instances. Unlike
 * the "BA" plugin, NormalizeInputStreetName edits the raw text first and calls NormalizeStreetName
 * last. NormalizeCityName is overridden here, so it removes a bracketed part before calling
 * Normalize.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class LatviaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once from the character map in the static constructor; Normalize and
        /// NormalizeStreetName pass text through it.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;

        // stop words end the processing of the name
        // if any stop word is followed by additional words then these words will NOT be considered for
        // making a preranking of the city.
        private static Dictionary<string, bool> _StopWords = null;

        // ignore words will NOT be cut off and any subsequent words will be considered as well
        private static Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// This list is empty, so the loop in GetCityMainWords never stops early.
        /// </summary>
        private static readonly string[] _StopWordsList = new string[] { };
        /// <summary>
        /// City parts equal to one of these are skipped, so "x novads" gives ["x"]. Entries must
        /// stay unique, because the static constructor adds them with Dictionary.Add.
        /// </summary>
        private static readonly string[] _UnspecificWordsList = new string[] { "teritorija", "pagasts", "novads" };

        static LatviaCountryPlugin()
        {
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }


            // Apostrophes are deleted, and each upper- or lower-case Latvian letter with a macron,
            // caron or cedilla maps to the plain lower-case ASCII letter; for example, 'Ā' and 'ā'
            // both become "a".
            Dictionary<char, string> specialCharMap = new Dictionary<char, string>();
            // see 3.1.f. Removal of diacritical marks in vowels and some other letters
            // (see 3.1.d. Removal of special Latvian characters)
            specialCharMap['\''] = "";
            specialCharMap['Ā'] = "a";
            specialCharMap['ā'] = "a";
            specialCharMap['Č'] = "c";
            specialCharMap['č'] = "c";
            specialCharMap['Ē'] = "e";
            specialCharMap['ē'] = "e";
            specialCharMap['Ģ'] = "g";
            specialCharMap['ģ'] = "g";
            specialCharMap['Ī'] = "i";
            specialCharMap['ī'] = "i";
            specialCharMap['Ķ'] = "k";
            specialCharMap['ķ'] = "k";
            specialCharMap['Ļ'] = "l";
            specialCharMap['ļ'] = "l";
            specialCharMap['Ņ'] = "n";
            specialCharMap['ņ'] = "n";
            specialCharMap['Ō'] = "o";
            specialCharMap['ō'] = "o";
            specialCharMap['Ŗ'] = "r";
            specialCharMap['ŗ'] = "r";
            specialCharMap['Š'] = "s";
            specialCharMap['š'] = "s";
            specialCharMap['Ū'] = "u";
            specialCharMap['ū'] = "u";
            specialCharMap['Ž'] = "z";
            specialCharMap['ž'] = "z";

            _specialCharFilter = new SpecialCharacterFilter(specialCharMap);
        }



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
        /// Removes the first "(...)" pair when "(" comes before ")" and then applies Normalize. The
        /// name must not be null; GetCityMainWords checks for null before it calls this method.
        /// </summary>
        public override string NormalizeCityName(string cityName)
        {
            //p.5.6.a.1.
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int l_l = cityName.IndexOf("(");
                int r_l = cityName.IndexOf(")");
                if (l_l < r_l)
                {
                    cityName = cityName.Remove(l_l, r_l - l_l + 1);
                }
            }

            return Normalize(cityName);
        }

        /// <summary>
        /// A null name gives an empty array. This method removes the first bracket pair and
        /// everything from the first "/" on, and NormalizeCityName then removes one more pair if
        /// any is left. For example, in "a (b) (c)/d", "(b)" is removed here, then "/d", and "(c)"
        /// is removed in NormalizeCityName.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName == null) return new string[0];
            //p.5.6.a.1.
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int l_l = cityName.IndexOf("(");
                int r_l = cityName.IndexOf(")");
                if (l_l < r_l)
                {
                    cityName = cityName.Remove(l_l, r_l - l_l + 1);
                }
            }

            //p.5.6.a.2.
            if (cityName.Contains("/"))
            {
                cityName = cityName.Remove(cityName.IndexOf("/"));
            }

            cityName = NormalizeCityName(cityName);
            // Splits at spaces and hyphens. Empty parts from doubled or trailing separators are
            // kept, because the empty string is in neither lookup.
            string[] cityParts = cityName.Split(' ', '-');

            List<string> usedParts = new List<string>();

            for (int i = 0; i < cityParts.Length; i++)
            {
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

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// True only for exactly four characters that are all digits: "1050" passes, while
        /// "LV-1050" fails on length even though it contains four digits.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return false;

            if (postcode.Length != 4)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
                return false;

            return true;
        }

        /// <summary>
        /// Keeps only the digits and accepts exactly four of them: "LV-1050" becomes "1050", while
        /// "105" becomes the empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            //p.5.2.
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            //p.5.2.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
                postcode = "";
            return postcode;
        }


        #region Character tests
        /// <summary>
        /// Empty street word tables, which NormalizeStreetName passes unchanged to
        /// CheckStreetReplace_NoMulti; if entries are added, all three arrays must stay the same
        /// length and in the same order.
        /// </summary>
        private static string[] _OriginalWords = { };
        private static string[] _Abbreviations = { };
        private static bool[] _TitleWord = { };

        /// <summary>
        /// Matches every run of non-digits, and both postcode methods use it to strip them.
        /// </summary>
        private static readonly Regex NO_NUMBER = new Regex(@"[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);


        /// <summary>
        /// The same word-by-word pass as in the other plugins. Characters that are not a space,
        /// hyphen or digit are appended and counted. At each space, hyphen or digit,
        /// CheckStreetReplace_NoMulti receives the length of the word just ended before that
        /// character is appended, and leading spaces and hyphens are dropped. A final call handles
        /// the last word.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(street.Length * 2);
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
                            continue;
                        }
                        break;
                }
                // Called with the length of the word just finished; the count is then reset so the
                // next word starts from zero.
                CheckStreetReplace_NoMulti(sb, numIgnored, _OriginalWords, _Abbreviations, _TitleWord);
                numIgnored = 0;
                if (sb.Length > 0 || IsNumber(c))
                    sb.Append(c);
            }
            CheckStreetReplace_NoMulti(sb, numIgnored, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }


        /// <summary>
        /// Cleans raw input before normalizing it. It removes the first "(...)" pair, then each
        /// "/digits" part that follows a digit, then one " dz. " marker with the digits after it.
        /// Only then does it call NormalizeStreetName, so the matching in this method sees the
        /// original letters and case.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            //p.4.1.a.12+10+9.a+b
            if (street.Contains("(") && street.Contains(")"))
            {
                int l_l = street.IndexOf("(");
                int r_l = street.IndexOf(")");
                if (r_l > l_l)
                {
                    street = street.Remove(l_l, r_l - l_l + 1);
                }
            }

            //p.4.1.a.(9). house data in the input
            int x, y;
            // Scans backwards for a '/' with a digit on each side, then deletes the slash and the
            // digit run after it, so "brivibas 12/3" becomes "brivibas 12". Scanning from the end
            // keeps y valid after each removal, because only text at or after y is deleted.
            for (y = street.Length - 1; y >= 0; --y)
            {
                if (street[y].Equals('/') && y < street.Length - 1 && IsNumber(street[y + 1]) && (y - 1 >= 0 && IsNumber(street[y - 1])))
                {
                    // x stops on the last digit of the run, so x + 1 - y covers the slash and
                    // every digit after it.
                    for (x = y + 1; x + 1 < street.Length; x++)
                    {
                        if (!IsNumber(street[x + 1]))
                            break;
                    }

                    street = street.Remove(y, x + 1 - y);
                }
            }

            // Only the first occurrence counts; x is the space before "dz.", so the cut starts
            // there.
            x = street.IndexOf(" dz. ");
            if (x > -1)
            {
                // found el. no.
                for (y = x + 4; y + 1 < street.Length; y++)
                {
                    if (!IsNumber(street[y + 1]))
                        break;
                }

                // y starts at the space after "dz." and moves over any digits that follow. For
                // "iela 1 dz. 5 x", x is 6 and y ends at 11, so " dz. 5" is removed and "iela 1 x"
                // remains.
                street = street.Remove(x, y - x + 1);
            }

            return NormalizeStreetName(street);
        }
        /// <summary>
        /// Case-sensitive substring tests for three English post-box spellings.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return (streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box"));
        }
        public override string CountryCode
        {
            get { return "LV"; }
        }

        #region HouseNumber preprocessing
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        // parse house to number and letter (at the end)
        // if the input contains anything other than numbers of characters at the end then all bets are off
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Same parsing as in the other plugins: the last digit run is the number, the first
            // letter after it is the letter, and a hyphen before it calls MiddleHouseNumber with
            // the run before the hyphen. With no digit, the results stay -1 and char.MinValue. For
            // example, "5-7b" calls MiddleHouseNumber(7, 5) and clears the letter.
            houseNumber = -1;
            houseLetter = char.MinValue;
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // found first number in string at position i
                    // find border of number
                    int j;
                    for (j = i; j - 1 >= 0; j--)
                    {
                        if (!IsNumber(house[j - 1]))
                            break;
                    }
                    // j contains the first position of the number
                    houseNumber = -1;
                    // If the run cannot be parsed, for example because it overflows int, TryParse
                    // leaves houseNumber at 0, not -1.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);

                    // if n is not the last element in the string then the next element is the letter
                    while (i + 1 < house.Length)
                    {
                        i++;
                        // This class does not override IsLetter, so the inherited test decides
                        // which characters count as a letter.
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    house = house.Remove(j);
                    // The letter is cleared only when a digit run is found before the last hyphen.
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
                    break;
                }
            }
        }
        #endregion
        #endregion
    }
}
