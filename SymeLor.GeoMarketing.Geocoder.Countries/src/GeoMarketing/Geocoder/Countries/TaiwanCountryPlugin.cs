/*
 * Normalizes Taiwanese address parts (city names, street names, postcodes and house numbers) for
 * the generic geocoder by lowercasing Latin text, keeping CJK ideographs and reducing punctuation
 * runs to single separators. TaiwanSpecialCharacterFilter does the character-level work as a lazy
 * state machine, and TaiwanCountryPlugin routes Normalize and NormalizeStreetName through one
 * shared static instance built in its static constructor. The city and street entry points strip
 * the first parenthesised segment before normalizing, and the postcode methods reduce input to
 * digits so that both 3- and 5-digit codes come out in the same "ddd.." or "ddddd" shape.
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
    /// Lowercases text and rewrites separators, carrying only the single most recent separator
    /// forward so that it is written just before the next kept character; trailing separators are
    /// therefore never written.
    /// </summary>
    public class TaiwanSpecialCharacterFilter
    {
        /// <summary>
        /// Per-character replacements. An empty string deletes the character but still counts as a
        /// word, so any pending separator is written before it.
        /// </summary>
        Dictionary<char, string> _characters;
        bool _keepSlashes;

        /// <summary>
        /// Defaults to not keeping slashes, so '/' is treated like any other punctuation and
        /// becomes a pending space.
        /// </summary>
        public TaiwanSpecialCharacterFilter(Dictionary<char, string> characters) : this(characters, false)
        {
        }

        public TaiwanSpecialCharacterFilter(Dictionary<char, string> characters, bool keepSlashes)
        {
            this._characters = characters;
            this._keepSlashes = keepSlashes;
        }

        /// <summary>
        /// Yields the filtered characters lazily. For example, "Zhongshan  Rd.-Sec 2" yields
        /// "zhongshan rd-sec 2": the double space collapses, and the dash after '.' replaces the
        /// pending space.
        /// </summary>
        public IEnumerable<char> ApplyTo(string s)
        {
            // Start means nothing has been written yet, so separators seen in this state are
            // dropped and never lead the output.
            GenericCountryPlugin.State state = GenericCountryPlugin.State.Start;

            foreach (char c in s)
            {
                // Kept unchanged: ASCII lowercase letters, digits and the three CJK ideograph
                // ranges (U+4E00–U+9FFF, U+3400–U+4DBF, U+F900–U+FAFF).
                if (c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || c >= '一' && c <= '\u9FFF' || c >= '㐀' && c <= '䶿' || c >= '豈' && c <= '﫿')
                {
                    // A pending space or dash is written only now, when a real character follows
                    // it.
                    if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return c;
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    // Shifts by the ASCII offset, e.g. 'R' (82) - 65 + 97 = 114, which is 'r'.
                    yield return (char)(c - 'A' + 'a');
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (c == '-')
                {
                    // A dash replaces any pending space, so "a - b" becomes "a-b". A dash before
                    // the first word is ignored.
                    if (state != SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.Start)
                    {
                        state = SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterDash;
                    }
                }
                else if (this._keepSlashes && c == '/')
                {
                    // A dash pending before a slash is kept, so "a-/b" stays "a-/b".
                    if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    yield return '/';
                    // AfterSlash stops the separators that follow the slash from adding a space, so "a
                    // / b" becomes "a/b".
                    state = GenericCountryPlugin.State.AfterSlash;
                }
                else if (this._characters.ContainsKey(c))
                {
                    if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterSpace)
                    {
                        yield return ' ';
                    }
                    else if (state == SymeLor.GeoMarketing.Backend.Geocoder.GenericCountryPlugin.State.AfterDash)
                    {
                        yield return '-';
                    }
                    // Mapped characters are expanded in place. The replacement text is emitted as
                    // is, without lowercasing.
                    string sequenceForC = this._characters[c];
                    foreach (char c2 in sequenceForC)
                    {
                        yield return c2;
                    }
                    state = GenericCountryPlugin.State.AfterWord;
                }
                else if (!char.IsLetterOrDigit(c))
                {
                    // An existing pending dash, a slash or a space is not overwritten by further
                    // punctuation, so only the first separator after a word is remembered.
                    switch (state)
                    {
                        case GenericCountryPlugin.State.Start:
                        case GenericCountryPlugin.State.AfterSlash:
                        case GenericCountryPlugin.State.AfterDash:
                        case GenericCountryPlugin.State.AfterSpace:
                            break;
                        default:
                            state = GenericCountryPlugin.State.AfterSpace;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Taiwan rules on top of GenericCountryPlugin. All lookup tables are static and shared by
    /// every instance.
    /// </summary>
    public class TaiwanCountryPlugin : GenericCountryPlugin
    {
        static TaiwanSpecialCharacterFilter _specialCharFilter;
        static Regex NO_NUMBER = new Regex(@"[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Both dictionaries are used as sets and are filled by the static constructor; _StopWords
        /// is built from an empty list, so it holds no entries.
        /// </summary>
        static Dictionary<string, bool> _StopWords = null;
        static Dictionary<string, bool> _UnspecificWords = null;
        static string[] _StopWordsList = new string[0];
        static string[] _UnspecificWordsList = new string[] { "district", "township", "city", "county" };

        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord are index-aligned (19 entries each, e.g.
        /// "road" with "rd") and are always passed together to CheckStreetReplace_NoMulti.
        /// </summary>
        static string[] _OriginalWords = new string[] { "alley","avenue","boulevard","branch","bridge","expressway","freeway","highway","lane","road","section","street","trail","tunnel","underpass","north","south","west","east" };
        static string[] _Abbreviations = new string[] { "aly", "ave", "blvd", "br", "brdge", "expy", "fwy", "hwy", "ln", "rd", "sec", "st", "trl", "tunl", "upas", "n", "s", "w", "e" };
        static bool[] _TitleWord = new bool[] { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true };

        /// <summary>
        /// Dictionary.Add throws on duplicates, so adding a repeated word to either list would make
        /// the type fail to initialise.
        /// </summary>
        static TaiwanCountryPlugin()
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

            Dictionary<char, string> characters = new Dictionary<char, string>();
            // The apostrophe maps to an empty string, so "Da'an" normalizes to "daan" rather than
            // "da an".
            characters['\''] = "";

            _specialCharFilter = new TaiwanSpecialCharacterFilter(characters);
        }

        /// <summary>
        /// Same ranges as the filter. CJK ideographs have no case, so IsLowerLetter also accepts
        /// them.
        /// </summary>
        public override bool IsLetter(char c)
        {
            if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= 0x4E00 && c <= 0x9FFF || c >= 0x3400 && c <= 0x4DBF || c >= 0xF900 && c <= 0xFAFF)
            {
                return true;
            }
            return false;
        }

        public override bool IsLowerLetter(char c)
        {
            if (c >= 'a' && c <= 'z' || c >= 0x4E00 && c <= 0x9FFF || c >= 0x3400 && c <= 0x4DBF || c >= 0xF900 && c <= 0xFAFF)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True as soon as any CJK ideograph appears; a string of only Latin text or digits returns
        /// false.
        /// </summary>
        public override bool UsesCountrySpecificAlphabet(string str)
        {
            foreach (char c in str)
            {
                if (c >= 0x4E00 && c <= 0x9FFF || c >= 0x3400 && c <= 0x4DBF || c >= 0xF900 && c <= 0xFAFF)
                    return true;
            }
            return false;
        }

        public override string Normalize(string s)
        {
            // The capacity is only a presize hint; the output length depends on the filter.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the first '(' and the first ')' are considered. "Taipei (City)" becomes "Taipei "
        /// and then "taipei", because the trailing space is never written by the filter.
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
        /// Returns the distinctive words of a city name. For example, "Xinyi District/信義區" is cut
        /// at '/', normalized to "xinyi district", split into ["xinyi", "district"], and "district"
        /// is dropped, leaving ["xinyi"].
        /// </summary>
        public override String[] GetCityMainWords(string cityName)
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
                // NormalizeCityName strips a parenthesised pair again, so a second parenthetical
                // such as in "a (x) b (y)" is also removed.
                cityName = NormalizeCityName(cityName);
                // A name that normalizes to an empty string splits into one empty entry, which is
                // returned as a single empty word.
                string[] name = cityName.Split(new char[] { ' ', '-' });
                List<string> list = new List<string>();

                for (int i = 0; i < name.Length; i++)
                {
                    // A stop word ends the scan, so the words after it are ignored entirely;
                    // unspecific words are merely skipped.
                    if (_StopWords.ContainsKey(name[i]))
                    {
                        break;
                    }
                    else if (!_UnspecificWords.ContainsKey(name[i]))
                    {
                        list.Add(name[i]);
                    }
                }

                return list.ToArray();
            }
            else
            {
                return new string[0];
            }
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// Digits only, then the first three plus "..". For example, "106-44" becomes "10644" and
        /// then "106.."; fewer than three digits give an empty string.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 3)
                return String.Empty;

            return postcode.Substring(0, 3) + "..";
        }

        public override bool HasPostcodeFormat(string postcode)
        {
            // The length is checked both before and after non-digits are removed. So "10644" and
            // "106" pass, "106-4" fails (four digits), and a five-character string with exactly
            // three digits such as "106ab" passes.
            if (String.IsNullOrEmpty(postcode) || (postcode.Length != 3 && postcode.Length != 5))
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length != 3 && postcode.Length != 5)
                return false;

            return true;
        }

        /// <summary>
        /// Produces the same "ddd.." shape as GetShortPostcode for 3-digit codes, so a 3-digit
        /// input compares equal to the short form of a matching 5-digit code. Any digit count other
        /// than 3 or 5 yields an empty string.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (String.IsNullOrEmpty(postcode))
            {
                return "";
            }
            if (postcode.Length != 5)
            {
                if (postcode.Length == 3)
                {
                    postcode += "..";
                    return postcode;
                }
                return "";
            }
            else
            {
                return postcode;
            }
        }

        /// <summary>
        /// Runs the filter and tracks the length of the current word in spaceCount. At each space,
        /// dash or IsNumber character, it hands the builder and that length to
        /// CheckStreetReplace_NoMulti, then starts a new word.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int spaceCount = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c == ' ' || c == '-' || IsNumber(c))
                {
                    GenericCountryPlugin.CheckStreetReplace_NoMulti(sb, spaceCount, _OriginalWords, _Abbreviations, _TitleWord);
                    spaceCount = 0;
                    // A separator is appended only when something precedes it in the builder,
                    // while number characters are always appended.
                    if (sb.Length > 0 || IsNumber(c))
                        sb.Append(c);
                }
                else
                {
                    spaceCount++;
                    sb.Append(c);
                }
            }
            // The last word has no separator after it, so it is handed over here after the loop.
            GenericCountryPlugin.CheckStreetReplace_NoMulti(sb, spaceCount, _OriginalWords, _Abbreviations, _TitleWord);
            return sb.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        {
            // Like NormalizeCityName, this removes only the first parenthesised segment and only
            // when ')' comes after '('.
            if (street.Contains("(") && street.Contains(")"))
            {
                int begin = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > begin)
                {
                    street = street.Remove(begin, end - begin + 1);
                }
            }
            return NormalizeStreetName(street);
        }

        /// <summary>
        /// Puts the district first, e.g. ("Taipei", "Xinyi") gives "Xinyi, Taipei". If either part
        /// is empty it is left out without a comma, and if both are empty the result is an empty
        /// string.
        /// </summary>
        public override string FormatCity(string cityName, string districtName)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(districtName))
            {
                sb.Append(districtName);
            }
            if (!String.IsNullOrEmpty(cityName))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(cityName);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The Latin patterns are lowercase and spaced the way Normalize writes them; "P.O. Box"
        /// normalizes to "p o box", which matches. The two CJK patterns are matched as plain
        /// substrings.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box") ||
                    streetName.Contains("邮箱") || streetName.Contains("郵箱");
        }

        public override string CountryCode
        {
            get { return "TW"; }
        }

        public override string[] GetLanguageOrder()
        {
            return new string[] { "ENG", "CHT" };
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        /// <summary>
        /// Takes the last run of number characters as the house number and the first IsLetter
        /// character after that run as the letter. Because IsLetter accepts CJK ideographs, a CJK
        /// character after the number also becomes the letter. When there are no number characters,
        /// the result is -1 and '\0'.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';

            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int j = i;
                    while (j - 1 >= 0)
                    {
                        if (IsNumber(house[j - 1]))
                        {
                            j--;
                        }
                        else
                        {
                            break;
                        }
                    }

                    houseNumber = -1;
                    // int.TryParse writes 0 when it fails, e.g. on a run too long for an int, so
                    // houseNumber then ends up 0 rather than -1.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);

                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }

                    // The number and everything after it are cut off, leaving only the text before
                    // it for the range check below.
                    house = house.Remove(j);

                    // A dash before the number marks a range. For example, "12-16A" first gives 16
                    // and 'A', then "12-" is cut to "12" and 12 is read, and the two numbers are
                    // combined with MiddleHouseNumber.
                    if (house != "" && house.Contains("-"))
                    {
                        house = house.Remove(house.LastIndexOf('-'));
                        i = house.Length - 1;
                        while (i >= 0)
                        {
                            if (IsNumber(house[i]))
                            {
                                j = i;
                                while (j - 1 >= 0 && IsNumber(house[j - 1]))
                                {
                                    j--;
                                }

                                int houseNumber2 = -1;
                                int.TryParse(house.Substring(j, i - j + 1), out houseNumber2);
                                if (houseNumber2 > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
                                }
                                houseLetter = '\0';   //no letter, otherwise we only have the first house part (which is wrong)

                                house = house.Remove(j);

                                return;
                            }
                            i--;
                        }
                    }

                    return;
                }
            }
        }
    }
}
