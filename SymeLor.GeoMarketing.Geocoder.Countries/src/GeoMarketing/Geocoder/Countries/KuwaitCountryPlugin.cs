/*
 * Supplies the Kuwaiti rules that this geocoder plugin overrides, with English and Arabic text
 * both in view. These are letter tests that accept the Arabic Unicode blocks as well as ASCII
 * letters, street and city handling through a shared Arabic character filter, postcodes that are
 * either five digits or a two-digit prefix written as "NN...", and house numbers placed before the
 * street name. A static constructor fills the word dictionaries and builds the filter.
 * NormalizeInputStreetName normalizes the street and then strips house-number markers, and the
 * three-argument FormatCity builds on the two-argument one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class KuwaitCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Created in the static constructor with a map whose only entry drops apostrophes; any
        /// other change to the text comes from ArabianSpecialCharacterFilter itself, not from this
        /// map.
        /// </summary>
        private static ArabianSpecialCharacterFilter _specialCharFilter;

        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static string[] _StopWordsList = new string[] { };
        /// <summary>
        /// Words skipped by GetCityMainWords, so a name split into "al" and "ahmadi" keeps only
        /// "ahmadi". The keys compare case-sensitively, and a repeated entry would make
        /// Dictionary.Add throw during type initialization.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] { "al", "city" };
        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord hold six entries each, lined up by index
        /// and passed together to CheckStreetReplace_NoMulti; every _TitleWord entry is true.
        /// </summary>
        private static string[] _OriginalWords = new string[] {
                "avenue",
                "expressway",
                "motorway",
                "road",
                "square",
                "street",
            };
        private static string[] _Abbreviations = new string[] {
                "ave",
                "expy",
                "mtwy",
                "rd",
                "sq",
                "st",
            };
        private static bool[] _TitleWord = new bool[] {
                 true,
                 true,
                 true,
                 true,
                 true,
                 true,
            };

        /// <summary>
        /// Runs once before the type is first used and turns both word lists into lookup
        /// dictionaries.
        /// </summary>
        static KuwaitCountryPlugin()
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

            Dictionary<char, string> dict = new Dictionary<char, string>();
            dict['\''] = "";

            _specialCharFilter = new ArabianSpecialCharacterFilter(dict);
        }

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
        /// Null gives an empty array. Otherwise the name goes straight to NormalizeCityName and is
        /// split on spaces and hyphens. No stop words are defined, so the break never fires and
        /// every word that is not "al" or "city" is kept, including empty entries from doubled
        /// separators.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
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
        /// A fixed value of 1 for this country.
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return 1;
        }

        /// <summary>
        /// Strips non-digits and keeps the first two digits followed by "...", so "12345" gives
        /// "12...". Fewer than two digits gives an empty string.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 2)
            {
                return string.Empty;
            }
            return postcode.Substring(0, 2) + "...";
        }

        /// <summary>
        /// Only exactly five characters, all digits, pass; "12 34" has five characters but fails
        /// once the space is stripped.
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
        /// Two forms survive after non-digits are stripped: five digits come back unchanged, and
        /// exactly two digits become the prefix form, "12" to "12...". Any other count, such as
        /// three or four digits, gives an empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");

            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            if (postcode.Length == 5)
            {
                return postcode;
            }
            if (postcode.Length == 2)
            {
                postcode += "...";
                return postcode;
            }
            return string.Empty;
        }

        private static Regex NO_NUMBER =
            new Regex("[^0-9]+",
                RegexOptions.Compiled |
                RegexOptions.CultureInvariant);

        /// <summary>
        /// Accepts A–Z, a–z and four whole Arabic Unicode blocks, so every code point inside those
        /// ranges counts, not only letters. Other non-ASCII letters, such as 'é', return false.
        /// </summary>
        public override bool IsLetter(char c)
        {
            //cf. http://en.wikipedia.org/wiki/Unicode_block
            //a-z, A-Z, Arabic, Arabic Supplement, Arabic Presentation Forms-A, Arabic Presentation Forms-B
            if ((c >= 'a' && c <= 'z') ||
                (c >= 'A' && c <= 'Z') ||
                (c >= 0x0600 && c <= 0x06FF) ||
                (c >= 0x0750 && c <= 0x077F) ||
                (c >= 0xFB50 && c <= 0xFDFF) ||
                (c >= 0xFE70 && c <= 0xFEFF))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same ranges without A–Z; Arabic has no letter case, so every code point in the
        /// Arabic ranges counts as lowercase.
        /// </summary>
        public override bool IsLowerLetter(char c)
        {
            //cf. http://en.wikipedia.org/wiki/Unicode_block
            if ((c >= 'a' && c <= 'z') ||
                (c >= 0x0600 && c <= 0x06FF) ||
                (c >= 0x0750 && c <= 0x077F) ||
                (c >= 0xFB50 && c <= 0xFDFF) ||
                (c >= 0xFE70 && c <= 0xFEFF))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as one character lies in the Arabic ranges used by IsLetter. Text
        /// with only ASCII letters returns false, and so does an empty string.
        /// </summary>
        public override bool UsesCountrySpecificAlphabet(string str)
        {
            foreach (char c in str)
            {
                if ((c >= 0x0600 && c <= 0x06FF) ||
                    (c >= 0x0750 && c <= 0x077F) ||
                    (c >= 0xFB50 && c <= 0xFDFF) ||
                    (c >= 0xFE70 && c <= 0xFEFF))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the filtered street and tracks the length of the current word. Each word end at a
        /// space, hyphen or digit, plus the final word after the loop, goes to
        /// CheckStreetReplace_NoMulti with the English tables above. Separators are dropped until
        /// the builder holds something, while digits are always kept.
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
        /// Matches the markers against the normalized text. It removes the first "house ", and then
        /// either the first "no " or, only when "no " appears nowhere, the first "number ". A
        /// marker counts only at the start or after a space, so "house 12 abc" becomes "12 abc". In
        /// "casino 5", IndexOf finds "no " inside the word; that occurrence is left, it still
        /// blocks the "number " check, and later occurrences are not examined.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            street = NormalizeStreetName(street);

            int index = street.IndexOf("house ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    if (index + 6 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 6);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }
            index = street.IndexOf("no ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    if (index + 3 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 3);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }
            else
            {
                index = street.IndexOf("number ");
                if (index > -1)
                {
                    if (index == 0 || street[index - 1].Equals(' '))
                    {
                        if (index + 7 < street.Length)
                        {
                            street = street.Substring(0, index) + street.Substring(index + 7);
                        }
                        else
                        {
                            street = street.Substring(0, index);
                        }
                    }
                }
            }
            return street.Trim();
        }

        /// <summary>
        /// Joins the postcode and the city text with one space and leaves out whichever is empty.
        /// Postcode "12345", city "Salmiya" and district "Block 1" give "12345 Block 1, Salmiya".
        /// </summary>
        public override string FormatCity(string postcode, string cityName, string districtName)
        {
            StringBuilder name = new StringBuilder();
            if (!string.IsNullOrEmpty(postcode))
            {
                name.Append(postcode);
            }
            string city = FormatCity(cityName, districtName);
            if (!string.IsNullOrEmpty(city))
            {
                if (name.Length > 0)
                {
                    name.Append(" ");
                }
                name.Append(city);
            }
            return name.ToString();
        }

        /// <summary>
        /// Puts the district before the city, separated by ", ". When only one is present it is
        /// returned alone, and when neither is present the result is empty.
        /// </summary>
        public override string FormatCity(string city, string district)
        {
            StringBuilder name = new StringBuilder();
            if (!string.IsNullOrEmpty(district))
            {
                name.Append(district);
            }
            if (!string.IsNullOrEmpty(city))
            {
                if (name.Length > 0)
                {
                    name.Append(", ");
                }
                name.Append(city);
            }
            return name.ToString();
        }

        /// <summary>
        /// Checks for English and Arabic postbox phrases by substring. Contains compares
        /// case-sensitively, so the English phrases match only in lowercase.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("post-office box") ||
                streetName.Contains("po box") ||
                streetName.Contains("p o box") ||
                streetName.Contains("علبة البريد") ||
                streetName.Contains("صندوق البريد");
        }

        public override string CountryCode
        {
            get { return "KW"; }
        }

        /// <summary>
        /// Lists English before Arabic.
        /// </summary>
        public override string[] GetLanguageOrder()
        {
            return new string[] { "ENG", "ARA" };
        }

        /// <summary>
        /// True here means the house number is expected ahead of the street name.
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        /// <summary>
        /// Reads the house string without any slash cleaning. The last digit run gives the number
        /// and the first letter after it gives the letter, so "12b" gives 12 and 'b'. If the text
        /// before that run holds a hyphen, the nearest digit run before the last hyphen goes, with
        /// the first number, to MiddleHouseNumber and the letter is reset; "5-7" calls
        /// MiddleHouseNumber(7, 5).
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // These defaults are what the caller receives when the string holds no digit.
            houseNumber = -1;
            houseLetter = '\0';

            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int numberBegin = i;
                    for (; numberBegin - 1 >= 0; numberBegin--)
                    {
                        if (!IsNumber(house[numberBegin - 1]))
                        {
                            break;
                        }
                    }
                    houseNumber = -1;
                    Int32.TryParse(house.Substring(numberBegin, i - numberBegin + 1), out houseNumber);
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(numberBegin);

                    if (house != "" && house.Contains("-"))
                    {
                        house = house.Remove(house.LastIndexOf('-'));

                        for (i = house.Length - 1; i >= 0; i--)
                        {
                            if (IsNumber(house[i]))
                            {
                                numberBegin = i;
                                for (; numberBegin - 1 >= 0 && IsNumber(house[numberBegin - 1]); numberBegin--) { }
                                int middleHouseNumber = -1;
                                Int32.TryParse(house.Substring(numberBegin, i - numberBegin + 1), out middleHouseNumber);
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
