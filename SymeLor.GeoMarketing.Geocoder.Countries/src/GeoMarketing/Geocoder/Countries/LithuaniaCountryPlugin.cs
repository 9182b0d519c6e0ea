/*
 * Lithuania-specific address handling for the geocoder, built on GenericCountryPlugin. It folds
 * letters such as ą, ė, š and ž, cuts city inputs that carry municipality, district or region
 * markers down to one part, and normalizes postcodes with an optional "LT-" prefix. It also
 * abbreviates common street and title words and parses house numbers. The static constructor
 * builds the word dictionaries and the shared character filter once, and Normalize,
 * NormalizeCityName and NormalizeStreetName all depend on that filter. NormalizeInputCityName
 * lowercases the name and trims the markers before calling NormalizeCityName, which
 * GetCityMainWords also uses before splitting. NormalizeInputStreetName drops parenthesized parts
 * and slash suffixes of numbers before calling NormalizeStreetName.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{

    public class LithuaniaCountryPlugin : GenericCountryPlugin
    {
        private static SpecialCharacterFilter _specialCharFilter;
        private static Dictionary<string, bool> _StopWords = null;
        private static Dictionary<string, bool> _UnspecificWords = null;

        private static string[] _StopWordsList = new string[] { };

        /// <summary>
        /// Tokens equal to one of these words are skipped in GetCityMainWords; matching is exact
        /// and case-sensitive, and a duplicate entry would make Dictionary.Add throw in the static
        /// constructor.
        /// </summary>
        private static string[] _UnspecificWordsList = new string[] {"apskritis" , "rajonas" };

        /// <summary>
        /// Static field initializers run first, so the lists are filled before this body reads
        /// them.
        /// </summary>
        static LithuaniaCountryPlugin()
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
            // Both cases of each letter map to the same plain lowercase letter.
            Dictionary<char, string> mappings = new Dictionary<char, string>()
            {
                {'ą',"a"},{'Ą',"a"},
                {'ė',"e"},{'Ė',"e"},
                {'ę',"e"},{'Ę',"e"},
                {'į',"i"},{'Į',"i"},
                {'ū',"u"},{'Ū',"u"},
                {'ų',"u"},{'Ų',"u"},
                {'č',"c"},{'Č',"c"},
                { 'š',"s" },{'Š',"s"},
                {'ž',"z"},{'Ž',"z" }
            };
            _specialCharFilter = new SpecialCharacterFilter(mappings);
        }

        /// <summary>
        /// The marker checks run on the lowercased raw text before diacritics are folded, so "
        /// savivaldybė" only matches when written with its ė. For each marker found while a comma
        /// is present, the code keeps the side of the first comma that holds the marker: the text
        /// after the comma when the comma comes first, and the text before it otherwise.
        /// </summary>
        public override string NormalizeInputCityName(string cityName)
        {
            // ToLower uses the current culture, and a null name throws here.
            cityName = cityName.ToLower();
            if (cityName.Contains("region"))
            {
                // "region" and "district" become "r", the same short form that NormalizeCityName
                // gives "rajonas".
                cityName = cityName.Replace("region","r");
            }
            if (cityName.Contains("district"))
            {
                cityName = cityName.Replace("district", "r");
            }
            // if city is specified with municipality, String = municipality
            int saveindex = -1;
            int index = -1;
            // For example, "žirmūnai, vilniaus m. sav." has its comma before " sav.", so "
            // vilniaus m. sav." is kept, and removing the marker leaves " vilniaus m.".
            index = cityName.IndexOf(" sav.");
            if (index > -1)
            {
                saveindex = cityName.IndexOf(",");
                if (saveindex > -1)
                {
                    if (saveindex < index)
                    {
                        cityName = cityName.Substring(saveindex + 1);
                    }
                    else
                    {
                        cityName = cityName.Substring(0, saveindex);
                    }

                }
                // Every occurrence of the marker is removed, whether or not a comma was found.
                cityName = cityName.Replace(" sav.","");
            }
            // This runs on the string already shortened above, and " sav." does not match here
            // because of its period.
            index = cityName.IndexOf(" savivaldybė");
            if (index > -1)
            {
                saveindex = cityName.IndexOf(",");
                if (saveindex > -1)
                {
                    if (saveindex < index)
                    {
                        cityName = cityName.Substring(saveindex + 1);
                    }
                    else
                    {
                        cityName = cityName.Substring(0, saveindex);
                    }

                }
                cityName = cityName.Replace(" savivaldybė", "");
            }
            index = -1;
            saveindex = -1;
            // "rajonas" picks a side of the comma but stays in the text, and NormalizeCityName
            // later turns it into "r". The "r." check runs only when "rajonas" is absent, and it
            // matches "r." anywhere, including at the end of a longer word.
            index = cityName.IndexOf("rajonas");
            if (index > -1)
            {
                saveindex = cityName.IndexOf(",");
                if (saveindex > -1)
                {
                    if (saveindex < index)
                    {
                        cityName = cityName.Substring(saveindex + 1);
                    }
                    else
                    {
                        cityName = cityName.Substring(0, saveindex);
                    }

                }
            }
            else
            {
                index = cityName.IndexOf("r.");
                if (index > -1)
                {
                    saveindex = cityName.IndexOf(",");
                    if (saveindex > -1)
                    {
                        if (saveindex < index)
                        {
                            cityName = cityName.Substring(saveindex + 1);
                        }
                        else
                        {
                            cityName = cityName.Substring(0, saveindex);
                        }

                    }
                }
            }
            // Folds diacritics and shortens "rajonas", so "kauno rajonas" ends up as "kauno r".
            cityName = this.NormalizeCityName(cityName);
            return (cityName);
        }

        public override String NormalizeCityName(string cityName)
        {

            // Normalize runs first, so "rajonas" is replaced in the filtered text, wherever the
            // substring occurs in the name.
            cityName = this.Normalize(cityName);
            if (cityName.Contains("rajonas"))
            {
                cityName = cityName.Replace("rajonas", "r");
            }
            return (cityName);
        }


        /// <summary>
        /// Uses the same splitting as the Kosovo plugin: the first parenthesized part and
        /// everything from the first slash go, and the normalized name is split on spaces and
        /// hyphens. Unspecific tokens such as "apskritis" are skipped, and a null name gives an
        /// empty array.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int start = cityName.IndexOf("(");
                    int end = cityName.IndexOf(")");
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

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        #region Postcodes

        /// <summary>
        /// Removes every non-digit run, leaving only the digits 0-9.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
		/// Checks if a certain string has the appropriate format to be a postcode
		/// </summary>
		/// <param name="postcode">the string to test</param>
		/// <returns><code>true</code>, if the string has the format of a postcode, <code>false</code> otherwise</returns>
        public override bool HasPostcodeFormat(string postcode)
        {
            // After lowercasing, only a leading "lt-" is stripped, and the rest must be exactly
            // five digits: "LT-01100" passes, while "LT01100" and "01 100" fail.
            if (string.IsNullOrEmpty(postcode))
            {
                return false;
            }
            postcode = postcode.ToLower();
            if (postcode.StartsWith("lt-"))
                postcode = postcode.Substring(3);
            if (postcode.Length != 5)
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
		/// makes a correct postcode out of a string, that is supposed to a postcode or part of a postcode
		/// </summary>
		/// <param name="postcode">the string which cotains the complete/part of a postcode</param>
		/// <returns>the normalized postcode</returns>
        public override String NormalizePostcode(String postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }
            // Letters, hyphens and spaces are all stripped, so "LT-01100" becomes "01100".
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 5)
            {
                // Four digits or one digit are left-padded with zeros, so "1100" becomes "01100"
                // and "7" becomes "00007". Two, three or more than five digits, and input without
                // digits, give an empty string.
                if (postcode.Length == 4 || postcode.Length == 1)
                {
                    postcode = postcode.PadLeft(5, '0');
                }
                else
                {
                    return string.Empty; ;
                }
            }
            return postcode;
        }

        #endregion

        #region Normalization

        /// <summary>
		/// replaces special characters in a string
		/// </summary>
		/// <param name="s">input string</param>
		/// <returns>normalized output string</returns>
        public override String Normalize(String s)
        {
            // s must not be null, since its Length is read.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region StreetNames

        /// <summary>
        /// Full street-type and title words, paired by position with _Abbreviations and _TitleWord;
        /// for example, "gatve" pairs with "g" and "profesorius" with "prof". All three arrays hold
        /// 24 entries and must keep the same order and length. The words are written without
        /// diacritics, matching the filtered text they are compared with.
        /// </summary>
        private static string[] _OriginalWords =
		{
            "aikste","aleja", "gatve", "kaimas", "kelias", "korpusas",
            "miestas", "miestelis", "pastas", "plentas", "prospektas", "skersgatvis",
            "skveras" , "takas",
            "akademikas" , "daktaras" , "destytojas" , "direktorius" , "docentas" , "kunigas" , "ponas" , "ponia" , "panele" , "profesorius"


		};

        private static string[] _Abbreviations =
		{
			"a" , "al" , "g" , "k" , "kel" , "k" , "m" , "mstl" , "pst" , "pl" , "pr" ,"skg","skv" , "tak" ,
            "akad" , "dr" , "dest" , "dir" , "doc" , "kun" , "p" , "p" , "p" , "prof" 
		};

        /// <summary>
        /// One flag per word above; every flag is true here.
        /// </summary>
        private static bool[] _TitleWord =
		{
			true, true, true, true, true, true,
            true, true, true, true, true, true,
            true, true,
            true, true, true, true, true, true,
            true, true, true, true
		};

        /// <summary>
		/// normalizes a street name (e.g. strasse->str.)
		/// </summary>
		/// <param name="street"></param>
		/// <returns>the normalized street name</returns>
        public override string NormalizeStreetName(string street)
        {
            // Uses the same word-by-word pass as the Kosovo plugin: i counts the letters of the
            // current word. Each space, hyphen or digit, and the end of the text, hands sb and
            // that count to CheckStreetReplace_NoMulti with the Lithuanian lists. Leading
            // separators are dropped because they are written only when sb is not empty.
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
                        if ((sb.Length > 0) || (IsNumber(c)))
                        {
                            sb.Append(c);
                        }
                        break;
                    default:
                        // Digits end the word too, so in "gatve12" the word "gatve" is checked
                        // before "12" is written.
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
            // Checks the last word, which no separator follows.
            CheckStreetReplace_NoMulti(sb, i, _OriginalWords, _Abbreviations, _TitleWord);
            return sb.ToString();
        }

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
            // Removes the first '/' that has a digit one or two characters before it and a digit
            // right after, together with the digit run after it. "Gedimino pr. 12/3" becomes
            // "Gedimino pr. 12", and "12 /34" becomes "12 ". The break ensures only the first such
            // slash is removed.
            for (int i = 0; i < (street.Length); i++)
            {
                if (street[i].Equals('/'))
                {
                    if (((i - 1 >= 0) && (IsNumber(street[i - 1]))) || ((i - 2 >= 0) && (IsNumber(street[i - 2]))))
                    {
                        if ((i + 1 < street.Length) && (IsNumber(street[i + 1])))
                        {
                             int index = i + 1;
                             while ((index + 1 < street.Length) && IsNumber(street[index + 1]))
                             {
                                index++;
                             }
                             street = street.Substring(0, i) + street.Substring(index + 1);
                             break;
                        }
                    }
                }
            }
            // Street normalization runs last, on the text without the slash suffix.
            street = this.NormalizeStreetName(street);

            return street;
        }

        #endregion

        #region CostumRules

        /// <summary>
        /// represents the ISO name of this country
        /// </summary>
        public override string CountryCode
        {
            get
            {
                return "LT";
            }
        }

        /// <summary>
        /// tests, if the country considers the house before the street name (e.g. US-Standard: 509 N 4th Avenue instead of
        /// 4th Avenue N 509)
        /// </summary>
        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        #endregion

        #region HouseNumbers

        /// <summary>
		/// parses house numbers. Very country specific...
		/// </summary>
		/// <param name="house">the house information to parse from</param>
		/// <param name="houseNumber">the resulting house number</param>
		/// <param name="houseLetter">the resulting house letter (or <code>'\0'</code>)</param>
        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
            // Parses the same way as the Kosovo plugin: the last digit run is the number and the
            // first letter after it is the letter. A digit run before the last hyphen is combined
            // through MiddleHouseNumber, and the letter is cleared. So "5 - 7" gives
            // MiddleHouseNumber(7, 5), and input without digits leaves -1 and '\0'.
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    // parse house number straight-forward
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
                    // If the run overflows int, TryParse sets houseNumber to 0.
                    Int32.TryParse(house.Substring(j, i - j + 1), out houseNumber);
                    // Skips non-letters after the number, so "14 b" yields 'b'.
                    while (++i < house.Length)
                    {
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    house = house.Remove(j);

                    // check for further numbers ("x-y" variants)
                    if ((!String.IsNullOrEmpty(house)) && house.Contains("-"))
                    {
                        // Cuts at the last hyphen; if no digit comes before it, the first number
                        // and its letter are kept.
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

        public override string GetFormattedHouse(int houseNumber, char houseLetter)
        {
            // Letters are upper-cased with the invariant culture, so (12, 'b') formats as "12B";
            // otherwise only the number is printed.
            if (IsLetter(houseLetter))
            {
                return houseNumber.ToString() + houseLetter.ToString().ToUpper(CultureInfo.InvariantCulture);
            }
            return houseNumber.ToString();
        }

        #endregion

        public override bool IsPostbox(string streetName)
        {
            // These are case-sensitive substring checks; "p d " counts only at the very start of
            // the text or after a space, so it is not matched inside a longer word.
            return streetName.Contains("po box") || streetName.Contains("p o box") || streetName.Contains("post-office box") || streetName.StartsWith("p d ") || streetName.Contains(" p d ") || streetName.Contains("iki pareikalavimo");
        }

    }
}
