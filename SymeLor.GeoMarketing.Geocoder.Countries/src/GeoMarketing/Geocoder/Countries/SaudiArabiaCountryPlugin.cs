/*
 * Supplies the country rules for the plugin whose CountryCode is "SA". It classifies Arabic-script
 * and ASCII letters and cuts city names down to main words. It checks five- and nine-digit
 * postcodes, normalizes them to five characters and shortens them. It also removes house and
 * number markers from street input and formats city lines as district, city and postcode. The
 * static constructor builds the word lookups and a filter whose only map entry deletes
 * apostrophes, and every instance shares them. NormalizeInputStreetName calls NormalizeStreetName
 * first and then removes markers from its result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Backend.Geocoder;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class SaudiArabiaCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once from a map whose single entry deletes apostrophes; Normalize and
        /// NormalizeStreetName read text through it.
        /// </summary>
        private static ArabianSpecialCharacterFilter _specialCharFilter;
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
        /// City parts that are skipped. Because GetCityMainWords also splits at hyphens,
        /// "al-khobar" gives ["khobar"] when the normalized text keeps that form.
        /// </summary>
        private static readonly string[] _UnspecificWordsList = new string[] { "al", "حي", "subdivision" };

        static SaudiArabiaCountryPlugin()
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


            Dictionary<char, string> specialCharacterMap = new Dictionary<char, string>();
            specialCharacterMap['\''] = "";
            _specialCharFilter = new ArabianSpecialCharacterFilter(specialCharacterMap);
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
        /// No bracket or slash handling happens here: the name goes straight to NormalizeCityName
        /// and is split at spaces and hyphens. A null name gives an empty array, and every part
        /// that is not an unspecific word is kept, including empty parts from doubled separators.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName == null) return new string[0];

            cityName = NormalizeCityName(cityName);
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
            return 1;
        }

        /// <summary>
        /// Postcode 5digit
        /// Normalized: 1....
        /// </summary>
        public override string GetShortPostcode(String postcode)
        {
            // Keeps only the digits and returns the first one followed by four dots: "12345-6789"
            // gives "1....", and text with no digits gives the empty string. postcode must not be
            // null, because Regex.Replace rejects null input.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 1)
                return String.Empty;
            return postcode.Substring(0, 1) + "....";
        }

        /// <summary>
        /// Accepts exactly five digits, as in "12345", or five digits, a hyphen and four digits, as
        /// in "12345-6789". Every position is tested, so spaces and other lengths fail.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return false;

            if (postcode.Length == 5 && IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]) && IsNumber(postcode[3]) && IsNumber(postcode[4]))
                return true;

            // special variant for 9 digit postcodes (Saudi Arabia)
            if (postcode.Length == 10 && IsNumber(postcode[0]) && IsNumber(postcode[1]) && IsNumber(postcode[2]) && IsNumber(postcode[3]) && IsNumber(postcode[4])
                && postcode[5].Equals('-') && IsNumber(postcode[6]) && IsNumber(postcode[7]) && IsNumber(postcode[8]) && IsNumber(postcode[9]))
                return true;

            return false;
        }

        /// <summary>
        /// Cuts the digits down to a five-character form. One to five digits are kept and padded
        /// with dots, and nine digits keep their first five. Six to eight digits, or more than
        /// nine, give the empty string. For example, "123" gives "123..", and "12345-6789" gives
        /// "12345".
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length < 1)
                return String.Empty;

            // Postcode will only be accepted up to 5 digits (+9 digits in Saudi Arabia)
            // In Saudi Arabia the postcode--5digit mandatory field will be filled with the first 5 numbers
            if (postcode.Length > 5 && postcode.Length != 9)
                return String.Empty;

            StringBuilder sb = new StringBuilder();
            // Math.Min keeps Substring in range when there are fewer than five digits, and the
            // loop then pads the result to exactly five characters.
            sb.Append(postcode.Substring(0, Math.Min(postcode.Length, 5)));
            while (sb.Length < 5)
                sb.Append('.');

            return sb.ToString();
        }



        #region Character tests
        /// <summary>
        /// Accepts ASCII letters and every code point in four blocks: Arabic, Arabic Supplement,
        /// Presentation Forms-A and Forms-B. Each check is on a single UTF-16 char.
        /// </summary>
        public override bool IsLetter(char c)
        {
            if (
                // ASCII letters
                c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' ||
                // Arabic
                c >= 0x0600 && c <= 0x06FF ||
                // Arabic-Supplement
                c >= 0x0750 && c <= 0x077F ||
                // Arabic Presentation Forms-A
                c >= 0xFB50 && c <= 0xFDFF ||
                // Arabic Forms-B
                c >= 0xFE70 && c <= 0xFEFF
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same ranges as IsLetter except A–Z, so every character in the Arabic blocks
        /// counts as lower case.
        /// </summary>
        public override bool IsLowerLetter(char c)
        {
            if (
                // ASCII letters
                c >= 'a' && c <= 'z' ||
                // Arabic
                c >= 0x0600 && c <= 0x06FF ||
                // Arabic-Supplement
                c >= 0x0750 && c <= 0x077F ||
                // Arabic Presentation Forms-A
                c >= 0xFB50 && c <= 0xFDFF ||
                // Arabic Forms-B
                c >= 0xFE70 && c <= 0xFEFF
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as one character falls into one of the four Arabic blocks;
        /// ASCII-only or empty text returns false.
        /// </summary>
        public override bool UsesCountrySpecificAlphabet(string str)
        {
            foreach (char c in str)
            {
                if (
                    // Arabic
                    c >= 0x0600 && c <= 0x06FF ||
                    // Arabic-Supplement
                    c >= 0x0750 && c <= 0x077F ||
                    // Arabic Presentation Forms-A
                    c >= 0xFB50 && c <= 0xFDFF ||
                    // Arabic Forms-B
                    c >= 0xFE70 && c <= 0xFEFF
                    )
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Character tests

        /// <summary>
        /// Sixteen full street words, matched by index with the sixteen abbreviations and flags
        /// below. NormalizeStreetName passes all three arrays together to
        /// CheckStreetReplace_NoMulti, so they must stay aligned.
        /// </summary>
        private static string[] _OriginalWords = { "alley", "avenue", "boulevard", "bridge", "circle", "court", "drive", "expressway", "highway", "island", "lane", "road", "square", "street", "trail", "way" };
        private static string[] _Abbreviations = { "aly", "ave", "blvd", "brdge", "cir", "ct", "dr", "expy", "hwy", "is", "ln", "rd", "sq", "st", "trl", "wy" };
        private static bool[] _TitleWord = { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true };


        /// <summary>
        /// The same word pass as in the other plugins. Characters that are not a separator or a
        /// digit are appended and counted. At each space, hyphen or digit,
        /// CheckStreetReplace_NoMulti receives the builder and the length of the word just ended,
        /// and the character is then appended unless it is a leading space or hyphen. The call
        /// after the loop covers the last word.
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
                CheckStreetReplace_NoMulti(sb, numIgnored, _OriginalWords, _Abbreviations, _TitleWord);
                numIgnored = 0;
                if (sb.Length > 0 || IsNumber(c))
                    sb.Append(c);
            }
            CheckStreetReplace_NoMulti(sb, numIgnored, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }


        /// <summary>
        /// Normalizes the name first, then removes markers from the result: the first "house " and
        /// the first "building ", each only at the start or after a space. It then removes "no ",
        /// or "number " if "no " does not occur anywhere, and trims the result.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            // standard processing as in NormalizeStreetName
            street = NormalizeStreetName(street);

            // for input: remove leading House/no/numbers and trailing no/numbers from street names 
            int pos = street.IndexOf("house ");
            // Only the first occurrence counts: "12 house 5" (pos 3) becomes "12 " + "5" = "12 5".
            // When the text ends in the marker, only the text before it is kept.
            if (pos > -1)
            {
                // "XYZhouse" should not be found
                if (pos == 0 || street[pos - 1].Equals(' '))
                {
                    if (pos + "house ".Length < street.Length)
                        street = street.Substring(0, pos) + street.Substring(pos + "house ".Length);
                    else
                        street = street.Substring(0, pos);
                }
            }

            pos = street.IndexOf("building ");
            if (pos > -1)
            {
                // "XYZbuilding" should not be found
                if (pos == 0 || street[pos - 1].Equals(' '))
                {
                    if (pos + "building ".Length < street.Length)
                        street = street.Substring(0, pos) + street.Substring(pos + "building ".Length);
                    else
                        street = street.Substring(0, pos);
                }
            }

            // If "no " is found but a letter comes right before it, as in "casino 5", nothing is
            // removed and the else branch is skipped, so "number " is not searched.
            pos = street.IndexOf("no ");
            if (pos > -1)
            {
                // "XYZno" should not be found
                if (pos == 0 || street[pos - 1].Equals(' '))
                {
                    // 3 is the length of "no ".
                    if (pos + 3 < street.Length)
                        street = street.Substring(0, pos) + street.Substring(pos + 3);
                    else
                        street = street.Substring(0, pos);
                }
            }
            else
            {
                pos = street.IndexOf("number ");
                if (pos > -1)
                {
                    // "XYZnumber" should not be found
                    if (pos == 0 || street[pos - 1].Equals(' '))
                    {
                        if (pos + "number ".Length < street.Length)
                            street = street.Substring(0, pos) + street.Substring(pos + "number ".Length);
                        else
                            street = street.Substring(0, pos);
                    }
                }
            }

            // Trim removes spaces left at either end by the removals; for example, "x house "
            // becomes "x " and then "x".
            return street.Trim();
        }

        /// <summary>
        /// Joins the district and city text from the two-argument overload with the postcode,
        /// separated by one space, and leaves empty parts out. For example, ("12345", "riyadh",
        /// "olaya") gives "olaya, riyadh 12345", and ("12345", "", "") gives "12345".
        /// </summary>
        public override string FormatCity(string postcode, string cityName, string districtName)
        {
            StringBuilder sb = new StringBuilder();

            string cityDistrict = FormatCity(cityName, districtName);
            if (!String.IsNullOrEmpty(cityDistrict))
                sb.Append(cityDistrict);

            if (!String.IsNullOrEmpty(postcode))
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(postcode);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The district comes first, then ", " and the city; either one may be null or empty and is
        /// then left out, along with its separator.
        /// </summary>
        public override string FormatCity(String city, String district)
        {
            StringBuilder output = new StringBuilder();
            if (!String.IsNullOrEmpty(district))
                output.Append(district);
            if (!String.IsNullOrEmpty(city))
            {
                if (output.Length > 0)
                    output.Append(", ");
                output.Append(city);
            }
            return output.ToString();
        }
        /// <summary>
        /// Case-sensitive substring tests for three English spellings and two Arabic phrases.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return (streetName.Contains("post-office box") || streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("علبة البريد") || streetName.Contains("صندوق البريد"));
        }
        public override string CountryCode
        {
            get { return "SA"; }
        }

        public override String[] GetLanguageOrder()
        {
            return new String[] { "ENG", "ARA" };
        }

        #region HouseNumber preprocessing
        /// <summary>
        /// Returns true here, while the "BA" and "LV" plugins return false.
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return true; }
        }

        /// <summary>
        /// Matches every run of non-digits; GetShortPostcode and NormalizePostcode use it to strip
        /// them.
        /// </summary>
        private static readonly Regex NO_NUMBER = new Regex(@"[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // parse house to number and letter (at the end)
        // if the input contains anything other than numbers of characters at the end then all bets are off
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Works from the end of the text: the last digit run becomes the number and the first
            // letter after it becomes the letter. With no digit, the outputs stay -1 and
            // char.MinValue. Because IsLetter here accepts Arabic letters, "12ب" gives 12 and 'ب'.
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
                    // If the run overflows int, TryParse returns false and sets houseNumber to 0.
                    int.TryParse(house.Substring(j, i - j + 1), out houseNumber);

                    // if n is not the last element in the string then the next element is the letter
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
                    // Range handling: for "3-5", the prefix "3-" is cut at its last hyphen to "3",
                    // MiddleHouseNumber(5, 3) replaces the number, and the letter is cleared.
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
    }
}
