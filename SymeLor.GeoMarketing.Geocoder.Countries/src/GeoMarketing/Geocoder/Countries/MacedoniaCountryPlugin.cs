using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{

    /// <summary>
    /// Country plug-in for MK. Street words may be Latin or Cyrillic, so each street-type word
    /// appears twice: once in each script.
    /// </summary>
    public class MacedoniaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance. The only mapping it
        /// holds removes the apostrophe.
        /// </summary>
        private static CyrillicSpecialCharacterFilter _specialCharFilter;
        /// <summary>
        /// Used as a set, so only the keys matter. Since the source list is empty, nothing is ever
        /// skipped as an unspecific city word.
        /// </summary>
        private static Dictionary<string, bool> _UnspecificWords = null;
        private static Dictionary<string, bool> _StopWords = null;

        /// <summary>
        /// Every entry must be unique, because Dictionary.Add throws on a duplicate and that would
        /// make the static constructor fail.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] {};

        private static string[] _StopWordsList = new string[] {};

        /// <summary>
        /// Fills the lookup sets from the word lists. This relies on the lists above being
        /// initialised first, which holds because static field initialisers run before the static
        /// constructor body.
        /// </summary>
        static MacedoniaCountryPlugin()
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
            Dictionary<char, string> mappings = new Dictionary<char, string>()
            {
                {'\'',"" },
            };
            _specialCharFilter = new CyrillicSpecialCharacterFilter(mappings);
        }

        #region StreetNames

        /// <summary>
        /// This array, _Abbreviations and _TitleWord are parallel and are read by index, so all
        /// three must keep the same length and order. For example, "ulica" and "ul" share index 4.
        /// </summary>
        private static string[] _OriginalWords =
		{
			"bulevar", "булевар",
			"ploshtad", "плоштад",
			"ulica", "улица"
		};

        private static string[] _Abbreviations =
		{
			"bul", "бул",
			"pl","пл",
			"ul", "ул"
		};

        private static bool[] _TitleWord =
		{
			true, true,
			true, true,
			true,true,
		};

        #endregion

        /// <summary>
        /// Strips the first parenthesised part and everything from the first '/', normalises the
        /// name, and splits it on spaces and hyphens. A stop word ends the list and an unspecific
        /// word is skipped. A null name gives an empty array.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
                    // If ')' comes before '(', nothing is removed. Only the first pair is ever
                    // removed.
                    if (start < end)
                    {
                        cityName = cityName.Remove(start, end - start + 1);
                    }
                }
                if (cityName.Contains("/"))
                {
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }
                cityName = this.NormalizeCityName(cityName);
                // Consecutive separators produce empty entries, and these are kept in the result.
                String[] splittedCityName = cityName.Split(new char[] { ' ', '-' });
                List<String> result = new List<string>();
                for (int i = 0; i < splittedCityName.Length; i++)
                {
                    if (_StopWords.ContainsKey(splittedCityName[i]))
                        break;
                    if (_UnspecificWords.ContainsKey(splittedCityName[i]))
                        continue;
                    result.Add(splittedCityName[i]);
                }

                return result.ToArray();
            }
            else
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Matches every run of non-digits, so Replace with "" keeps only the digits. For example,
        /// "MK-1000" becomes "1000".
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
		/// tests, if the chracter <code>c</code> is a letter
		/// </summary>
		/// <param name="c">the character</param>
		/// <returns><code>true</code>, if the chracter <code>c</code> is a letter, <code>false</code> otherwise</returns>
        public override bool IsLetter(char c)
        {
            if ((c >= '\u0410' && c <= '\u044f') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
		/// tests, if the chracter <code>c</code> is a lower letter
		/// </summary>
		/// <param name="c">the character</param>
		/// <returns><code>true</code>, if the chracter <code>c</code> is a lower letter, <code>false</code> otherwise</returns>
        public override bool IsLowerLetter(char c)
        {
            if ((c >= '\u0430' && c <= '\u044f') || (c >= 'a' && c <= 'z'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
		/// returns true, if the country uses a country spacific character set, e.g., cyrillic.
		/// </summary>
		/// <param name="str">the string in the country specific character set</param>
		/// <returns><code>true</code>, if the country uses a country spacific character set,<code>false</code> otherwise</returns>
        public override bool UsesCountrySpecificAlphabet(string str)
        {
            foreach (char c in str)
            {
                // One character in the basic Cyrillic block is enough to report the whole string
                // as country-specific.
                if (c >= '\u0410' && c <= '\u044f')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
		/// Checks if a certain string has the appropriate format to be a postcode
		/// </summary>
		/// <param name="postcode">the string to test</param>
		/// <returns><code>true</code>, if the string has the format of a postcode, <code>false</code> otherwise</returns>
        public override bool HasPostcodeFormat(string postcode)
        {
            // The raw length is checked before digits are stripped. So "1000" passes, while
            // "MK-1000" and "1 000" fail even though they contain four digits.
            if (string.IsNullOrEmpty(postcode) || postcode.Length != 4)
            {
                return false;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
            {
                return false;
            }
            return true;
        }

        /// <summary>
		/// makes a correct postcode out of a string, that is supposed to a postcode or part of a postcode
		/// </summary>
		/// <param name="postcode">the string which cotains the complete/part of a postcode</param>
		/// <returns>the normalized postcode</returns>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            // Two digits give a prefix pattern padded with dots. For example, "10" becomes "10..".
            // Any length other than 2 or 4 gives "".
            if (postcode.Length == 2)
            {
                return postcode + "..";
            }
            else if (postcode.Length == 4)
            {
                return postcode;
            }
            return string.Empty;
        }

        public override string GetShortPostcode(String postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            postcode = NO_NUMBER.Replace(postcode, "");
            // Keeps the first two digits of whatever digit string is left. For example, "1000"
            // becomes "10..".
            if (postcode.Length < 2)
            {
                return string.Empty;
            }
            return postcode.Substring(0, 2) + "..";
        }

        /// <summary>
		/// replaces special characters in a string
		/// </summary>
		/// <param name="s">input string</param>
		/// <returns>normalized output string</returns>
        public override string Normalize(string s)
        {
            // Only the filter's output is copied. The doubled capacity just leaves room for
            // mappings that expand.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
		/// normalizes a street name (e.g. strasse->str.)
		/// </summary>
		/// <param name="street"></param>
		/// <returns>the normalized street name</returns>
        public override string NormalizeStreetName(string street)
        {
            // Walks the filtered characters while i counts the letters of the current word. At
            // each space, hyphen, digit and at the end, CheckStreetReplace_NoMulti is given the
            // builder and that count.
            StringBuilder sb = new StringBuilder(2 * street.Length);
            int i = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                switch (c)
                {
                    case ' ':
                    case '-':
                        CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
                        i = 0;
                        // IsNumber(c) is never true for a space or hyphen here, so in practice
                        // this only drops separators at the start of the output.
                        if ((sb.Length > 0) || (IsNumber(c)))
                        {
                            sb.Append(c);
                        }
                        break;
                    default:
                        if (IsNumber(c))
                        {
                            CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
                            i = 0;
                            if ((sb.Length > 0) || (IsNumber(c)))
                            {
                                sb.Append(c);
                            }
                        }
                        else
                        {
                            i++;
                            sb.Append(c);
                        }
                        break;
                }
            }
            CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
            return sb.ToString();
        }

        /// <summary>
        /// Removes the first parenthesised part, normalises the name, then removes one occurrence
        /// each of "br ", "бр ", "broj " and "број ". A match counts only at the start of the
        /// string or straight after a space.
        /// </summary>
        public override string NormalizeInputStreetName(String street)
        {
            if (street.Contains("(") && street.Contains(")"))
            {
                int start = street.IndexOf("(");
                int end = street.IndexOf(")");
                if (end > start)
                {
                    street = street.Remove(start, end - start + 1);
                }
            }
            street = this.NormalizeStreetName(street);
            // This runs after NormalizeStreetName, so it matches the normalised text. Matching is
            // case-sensitive.
            int index = street.IndexOf("br ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    // The token length is 3 here (5 for "broj "). If nothing follows the token,
                    // the string is cut at it.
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
            index = street.IndexOf("бр ");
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
            index = street.IndexOf("broj ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    if (index + 5 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 5);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }
            index = street.IndexOf("број ");
            if (index > -1)
            {
                if (index == 0 || street[index - 1].Equals(' '))
                {
                    if (index + 5 < street.Length)
                    {
                        street = street.Substring(0, index) + street.Substring(index + 5);
                    }
                    else
                    {
                        street = street.Substring(0, index);
                    }
                }
            }
            return street.Trim();
        }

        /// <summary>
        /// represents the ISO name of this country
        /// </summary>
        public override string CountryCode
        {
            get { return "MK"; }
        }

        public override bool IsPostbox(string streetName)
        {
            // The substring checks are case-sensitive, so callers must pass lowercased text.
            return streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("post-office box") || streetName.Contains("poste restante") || streetName.Contains("postanski pregradak") || streetName.Contains("vojna posta") || streetName.Contains("poštanski pretinac") || streetName.Contains("поштенски фах") || streetName.Contains("postenski fah");
        }

        /// <summary>
        /// tests, if the country considers the house before the street name (e.g. US-Standard: 509 N 4th Avenue instead of 4th Avenue N 509)
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }


        /// <summary>
		/// gets the preferred order of languages.
		/// </summary>
		/// <returns>the preferred order of languages, if there are multiple languages given. Otherwise null.</returns>
        public override string[] GetLanguageOrder()
        {
            // Language codes in order of preference. The first entry is preferred.
            return new String[] { "MAT", "MAC" };
        }


        /// <summary>
		/// gets the maximum number of misspelled characteres to accept. E.g. Germany considers two misspelled characters as
		/// appropriate
		/// </summary>
		/// <returns>depending on the culture, the amount of acceptable mispelled words</returns>
        public override int GetNonFuzzyLength()
        {
            return 1;
        }

        /// <summary>
		/// parses house numbers. Very country specific...
		/// </summary>
		/// <param name="house">the house information to parse from</param>
		/// <param name="houseNumber">the resulting house number</param>
		/// <param name="houseLetter">the resulting house letter (or <code>'\0'</code>)</param>
        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
            // Scans from the right for the last run of digits, then takes the first letter after
            // it as the house letter. For example, "12a" gives 12 and 'a'. With no digits the
            // result is -1 and '\0'.
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int j = i;
                    while (j - 1 >= 0)
                    {
                        if (!IsNumber(house[j - 1]))
                        {
                            break;
                        }
                        j--;
                    }
                    houseNumber = -1;
                    // On overflow TryParse sets houseNumber to 0 rather than leaving -1.
                    Int32.TryParse(house.Substring(j, i - j + 1), out houseNumber);
                    while (++i < house.Length)
                    {
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(j);
                    // A range such as "10-14" cuts the text at the last '-' and parses the digits
                    // before it. Both numbers go to MiddleHouseNumber and any letter is cleared.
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
                                Int32.TryParse(house.Substring(j, i - j + 1), out houseNumber2);
                                if (houseNumber2 > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, houseNumber2);
                                }
                                houseLetter = '\0';
                                house = house.Remove(j);
                                break;
                            }
                            i--;
                        }
                    }
                    break;
                }
            }
        }

    }
}
