/*
 * Supplies the Estonian text rules that this geocoder plugin overrides: folding accented letters
 * to plain ones, reducing city names to their main words, checking and cleaning five-digit
 * postcodes, handling street type words, and splitting a house string into a number and a letter.
 * A static constructor fills the shared stop-word and unspecific-word dictionaries. It also builds
 * the one character filter that Normalize, NormalizeStreetName and NormalizeInputStreetName run
 * text through. Input street names pass from NormalizeInputStreetName into NormalizeStreetName,
 * and city names pass from GetCityMainWords into NormalizeCityName and then Normalize.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class EstoniaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor, which the runtime runs before any member of the
        /// type is used, so every normalizing method can rely on it being set.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;

        /// <summary>
        /// Lookup sets filled from the two word lists below; values are only ever set to true and
        /// only the keys are checked.
        /// </summary>
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;
        /// <summary>
        /// With both lists empty, GetCityMainWords keeps every word, and an entry added here takes
        /// effect because the static constructor copies it into the dictionary. A repeated entry
        /// would make Dictionary.Add throw and fail the type's initialization.
        /// </summary>
        private static string[] _StopWordsList = new string[] { };
        private static string[] _UnspecificWordsList = new string[] {};
        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord each hold four entries that line up by
        /// index and are passed together to CheckStreetReplace_NoMulti, so an entry added to one
        /// needs its partner at the same position in the others.
        /// </summary>
        private static string[] _OriginalWords = new string[] {
                "tanav",
                "tanav",
                "maantee",
                "puiestee",
            };
        private static string[] _Abbreviations = new string[] {
                "tn",
                "tn",
                "mnt",
                "pst",
            };
        private static bool[] _TitleWord = new bool[] {
                 true,
                 false,
                 true,
                 true,
            };

        /// <summary>
        /// Copies both word lists into their dictionaries before the filter is built.
        /// </summary>
        static EstoniaCountryPlugin()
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

            // The apostrophe maps to an empty string, so it is dropped. Each Estonian letter with
            // a diacritic, in both cases, maps to a plain lowercase Latin letter; for example, 'Ö'
            // and 'ö' both become "o".
            Dictionary<char, string> dict = new Dictionary<char, string>();
            dict['\''] = "";
            dict['Ä'] = "a";
            dict['ä'] = "a";
            dict['Č'] = "c";
            dict['č'] = "c";
            dict['Õ'] = "o";
            dict['õ'] = "o";
            dict['Ö'] = "o";
            dict['ö'] = "o";
            dict['Š'] = "s";
            dict['š'] = "s";
            dict['Ü'] = "u";
            dict['ü'] = "u";
            dict['Ž'] = "z";
            dict['ž'] = "z";
            _specialCharFilter = new SpecialCharacterFilter(dict);
        }

        /// <summary>
        /// Collects the characters the shared filter yields. The builder starts at twice the input
        /// length because a map value is a string rather than a single char. A null argument throws
        /// at s.Length.
        /// </summary>
        public override string Normalize(string s)
        {
            StringBuilder builder = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Removes the first parenthesised part, from the first '(' to the first ')' inclusive,
        /// before normalizing, so "Abc (xy)" reaches Normalize as "Abc ". Only one pair is removed,
        /// and nothing is removed when ')' comes before '('.
        /// </summary>
        public override string NormalizeCityName(string cityName)
        {
            if (cityName.Contains("(") && cityName.Contains(")"))
            {
                int begin = cityName.IndexOf("(");
                int end = cityName.IndexOf(")");
                if (begin < end)
                {
                    cityName = cityName.Remove(begin, end - begin + 1);
                }
            }
            return Normalize(cityName);
        }

        /// <summary>
        /// Null yields an empty array. Otherwise the name loses its first parenthesised part and
        /// everything from the first '/' on ("Abc/Def" keeps "Abc"), then it is normalized and
        /// split on spaces and hyphens. Words are kept in order: a stop word ends the scan and
        /// unspecific words are skipped. Split without options keeps empty entries, so a doubled or
        /// trailing separator adds an empty word.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int begin = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    if (begin < end)
                    {
                        cityName = cityName.Remove(begin, end - begin + 1);
                    }
                }

                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }

                cityName = NormalizeCityName(cityName);
                string[] names = cityName.Split(new char[] { ' ', '-' });
                List<string> mainNames = new List<string>();
                for (int i = 0; i < names.Length; i++)
                {
                    if (_StopWords.ContainsKey(names[i]))
                    {
                        break;
                    }
                    if (!_UnspecificWords.ContainsKey(names[i]))
                    {
                        mainNames.Add(names[i]);
                    }
                }
                return mainNames.ToArray();
            }
            return new string[] { };
        }

        /// <summary>
        /// A fixed value of 2 for this country.
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// Only a string of exactly five characters that are all digits passes. The first test
        /// rejects other lengths, and any non-digit shortens the stripped string below five.
        /// "12345" passes, while "1234 " and "123-4" fail.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 5)
            {
                return false;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Strips non-digits before checking the length, so "EE-12345" becomes "12345". Any result
        /// other than five digits becomes an empty string rather than an error.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length != 5)
            {
                postcode = "";
            }
            return postcode;
        }

        /// <summary>
        /// Matches each run of non-digit characters, so replacing matches with an empty string
        /// leaves only ASCII digits. As a static field it is initialized before any method of the
        /// type runs.
        /// </summary>
        private static Regex NO_NUMBER =
            new Regex("[^0-9]+",
                RegexOptions.Compiled |
                RegexOptions.CultureInvariant);

        /// <summary>
        /// Copies the filtered street and counts the characters of the current word. At each space,
        /// hyphen or digit, the word just ended is passed to CheckStreetReplace_NoMulti with its
        /// length and the three tables, and then the counter resets. A space or hyphen is kept only
        /// once the builder holds something, so leading separators are dropped, while digits are
        /// always kept. The call after the loop covers the final word, which has no separator after
        /// it.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int count = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c == ' ' || c == '-' || IsNumber(c))
                {
                    CheckStreetReplace_NoMulti(sb, count, _OriginalWords, _Abbreviations, _TitleWord);
                    count = 0;
                    if (sb.Length > 0 || IsNumber(c))
                    {
                        sb.Append(c);
                    }
                    continue;
                }
                count += 1;
                sb.Append(c);
            }
            CheckStreetReplace_NoMulti(sb, count, _OriginalWords, _Abbreviations, _TitleWord);
            return sb.ToString();
        }

        /// <summary>
        /// Removes the first parenthesised part when ')' follows '(', as in NormalizeCityName,
        /// before the slash handling and street normalization.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            if (street.Contains("(") && street.Contains(")"))
            {
                int begin = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > begin)
                {
                    street = street.Remove(begin, end - begin + 1);
                }
            }

            // Drops each '/' that sits between two digits, together with the digit run after it,
            // so "Abc 12/3" becomes "Abc 12". Scanning from the end means each removal only
            // shortens text already passed, so the smaller indexes still to be visited stay valid.
            for (int i = street.Length - 1; i >= 0; i--)
            {
                if (street[i].Equals('/') && i < street.Length - 1 && IsNumber(street[i + 1]) && i - 1 >= 0 && IsNumber(street[i - 1]))
                {
                    int begin = i + 1;
                    // Moves begin to the last digit of the run after the slash, so the Remove
                    // length covers the slash and the whole run: for "Abc 12/3", i is 6, begin
                    // stays 7, and 2 characters go.
                    for (; begin + 1 < street.Length && IsNumber(street[begin + 1]); begin++) { }
                    street = street.Remove(i, begin + 1 - i);
                }
            }
            return NormalizeStreetName(street);
        }

        /// <summary>
        /// Contains and StartsWith compare case-sensitively, so only the lowercase forms match; "p
        /// p " counts only at the very start.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("postni predal") ||
                streetName.Contains("post-office box") ||
                streetName.Contains("po box") ||
                streetName.Contains("p o box") ||
                streetName.Contains("postfach") ||
                streetName.StartsWith("p p ") ||
                streetName.Contains("postni predal");
        }

        public override string CountryCode
        {
            get { return "EE"; }
        }

        /// <summary>
        /// False here means the street name is expected first and the house number after it.
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// Cleans slashes before reading the number. When a hyphen has text on both sides, each
        /// half is handled separately: a '/' followed by a letter is removed ("12/a" becomes
        /// "12a"), and a '/' followed by anything else cuts that half there ("12/3" becomes "12").
        /// Without such a hyphen, the same rule applies to the whole string. Only the first '/' in
        /// each part is examined, and one at position 0 is left.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            int index = house.IndexOf("-");
            if (index > 0 && index + 1 < house.Length)
            {
                string beforeHouseNumber = house.Substring(0, index);
                string afterHouseNumber = house.Substring(index + 1);

                index = beforeHouseNumber.IndexOf("/");
                if (index > 0)
                {
                    if (index + 1 < beforeHouseNumber.Length && IsLetter(beforeHouseNumber[index + 1]))
                    {
                        beforeHouseNumber = beforeHouseNumber.Remove(index, 1);
                    }
                    else
                    {
                        beforeHouseNumber = beforeHouseNumber.Remove(index);
                    }
                }

                index = afterHouseNumber.IndexOf("/");
                if (index > 0)
                {
                    if (index + 1 < afterHouseNumber.Length && IsLetter(afterHouseNumber[index + 1]))
                    {
                        afterHouseNumber = afterHouseNumber.Remove(index, 1);
                    }
                    else
                    {
                        afterHouseNumber = afterHouseNumber.Remove(index);
                    }
                }

                house = beforeHouseNumber + "-" + afterHouseNumber;
            }
            else
            {
                index = house.IndexOf("/");
                if (index > 0)
                {
                    if (index + 1 < house.Length && IsLetter(house[index + 1]))
                    {
                        house = house.Remove(index, 1);
                    }
                    else
                    {
                        house = house.Remove(index);
                    }
                }
            }

            // These defaults are what the caller receives when the string holds no digit.
            houseNumber = -1;
            houseLetter = '\0';

            // Takes the last digit run from the right as the number, then cuts the string before
            // that run. If the remaining text still has a hyphen, the text is cut at the last
            // hyphen and the nearest digit run before it goes, with the first number, to
            // MiddleHouseNumber; the letter is then cleared. For "10-14", 14 is read first, "10-"
            // is left, and the result is MiddleHouseNumber(14, 10).
            for (index = house.Length - 1; index >= 0; index--)
            {
                if (IsNumber(house[index]))
                {
                    int numberBegin = index;
                    for (; numberBegin - 1 >= 0; numberBegin--)
                    {
                        if (!IsNumber(house[numberBegin - 1]))
                        {
                            break;
                        }
                    }
                    houseNumber = -1;
                    Int32.TryParse(house.Substring(numberBegin, index - numberBegin + 1), out houseNumber);
                    // Scans to the end of the string for the first letter after the digit run,
                    // skipping anything in between, so "12 a" gives 'a'.
                    while (index + 1 < house.Length)
                    {
                        index++;
                        if (IsLetter(house[index]))
                        {
                            houseLetter = house[index];
                            break;
                        }
                    }
                    house = house.Remove(numberBegin);

                    if (house != "" && house.Contains("-"))
                    {
                        house = house.Remove(house.LastIndexOf('-'));

                        for (index = house.Length - 1; index >= 0; index--)
                        {
                            if (IsNumber(house[index]))
                            {
                                numberBegin = index;
                                for (; numberBegin - 1 >= 0 && IsNumber(house[numberBegin - 1]); numberBegin--) { }
                                int middleHouseNumber = -1;
                                Int32.TryParse(house.Substring(numberBegin, index - numberBegin + 1), out middleHouseNumber);
                                if (middleHouseNumber > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, middleHouseNumber);
                                }
                                houseLetter = '\0';
                                house = house.Remove(numberBegin);
                                break;
                            }
                        }
                    }
                    break;
                }
            }
        }
    }
}
