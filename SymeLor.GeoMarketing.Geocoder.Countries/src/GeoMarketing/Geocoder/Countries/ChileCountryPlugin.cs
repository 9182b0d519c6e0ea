/*
 * Chile-specific text rules for the geocoder. They fold accented letters to plain ones, drop
 * filler words from city names, check and normalize seven-digit postcodes, abbreviate street-type
 * words and split house numbers into a number and a letter. The SpecialCharacterFilter and the
 * word lookups are built once in the static constructor and shared by every instance. Normalize
 * and NormalizeStreetName read their text through that filter. NormalizeInputStreetName first
 * strips parentheses, ordinal marks and trailing " s/n" or " c/o" tokens, then hands the rest to
 * NormalizeStreetName, which checks each finished word against the parallel street tables through
 * CheckStreetReplace_Multi.
 */
using SymeLor.GeoMarketing.Backend.Geocoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    public class ChileCountryPlugin : GenericCountryPlugin
    {
        #region Special Character Filter

        /// <summary>
        /// Assigned at the end of the static constructor, which the runtime runs before any member
        /// of the type is used.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter = null;

        /// <summary>
        /// Field initializers run before this body, including those for the word lists declared
        /// further down, so the lists are already filled here. Dictionary.Add throws on a repeated
        /// key, so each list and the character map must hold every entry only once.
        /// </summary>
        static ChileCountryPlugin()
        {
            _StopWords = new Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
                _StopWords.Add(_StopWordsList[i], true);

            _UnspecificWords = new Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
                _UnspecificWords.Add(_UnspecificWordsList[i], true);

            // Maps each accented letter, upper or lower case, to a lower-case ASCII replacement.
            // Because 'ü' expands to two letters and the apostrophe maps to nothing, the filtered
            // text can be longer or shorter than the input.
            var dict = new Dictionary<char, string>();

            dict.Add('à', "a");
            dict.Add('á', "a");

            dict.Add('ó', "o");
            dict.Add('ò', "o");

            dict.Add('ú', "u");
            dict.Add('ù', "u");
            dict.Add('ü', "ue");

            dict.Add('è', "e");
            dict.Add('é', "e");

            dict.Add('í', "i");
            dict.Add('ì', "i");

            dict.Add('ñ', "n");

            dict.Add('ç', "c");

            dict.Add('Á', "a");
            dict.Add('À', "a");

            dict.Add('Ò', "o");
            dict.Add('Ó', "o");

            dict.Add('Ù', "u");
            dict.Add('Ú', "u");
            dict.Add('Ü', "ue");

            dict.Add('È', "e");
            dict.Add('É', "e");

            dict.Add('Í', "i");
            dict.Add('Ì', "i");

            dict.Add('Ñ', "n");

            dict.Add('Ç', "c");

            dict.Add('Ï', "i");
            dict.Add('ï', "i");

            dict.Add('Ŀ', "l");
            dict.Add('ŀ', "l");

            // Dropping the apostrophe joins the two halves of an elided word into one word.
            dict.Add('\'', "");

            _specialCharFilter = new SpecialCharacterFilter(dict);
        }

        public override string Normalize(string s)
        {
            // Capacity is twice the input length because a replacement such as 'ü' to "ue" emits
            // two characters for one. A null s throws at s.Length.
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }

            return sb.ToString();
        }

        #endregion Special Character Filter

        #region Stop & Unspecific words

        static Dictionary<string, bool> _StopWords = null;
        static Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// Empty, so the stop-word break in GetCityMainWords never fires for this country.
        /// </summary>
        static string[] _StopWordsList = new string[0];
        /// <summary>
        /// Articles, prepositions and saint prefixes that GetCityMainWords skips. Matching is exact
        /// and case-sensitive, so only forms identical to these entries are skipped.
        /// </summary>
        static string[] _UnspecificWordsList = new string[] { "d", "de", "do", "el", "la", "las", "les", "los", "lo", "l", "del", "en", "santa", "san", "y" };

        #endregion Stop & Unspecific words

        #region City Name

        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {
                // Only the span from the first '(' to the first ')' is cut, and only when '('
                // comes first, so a name like "Puerto Varas (Sur)" keeps "Puerto Varas " for
                // normalizing.
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    int open = cityName.IndexOf("(");
                    int close = cityName.IndexOf(")");
                    if (open < close)
                        cityName = cityName.Remove(open, close - open + 1);
                }
                cityName = this.NormalizeCityName(cityName);

                // Splitting on dash as well as space turns hyphenated names into separate words.
                string[] citywords = cityName.Split(' ', '-');

                List<string> l_retWords = new List<string>();

                // A stop word ends the scan and drops the rest of the name, while an unspecific
                // word is skipped and the scan goes on. For example, "san pedro de la paz" gives
                // ["pedro", "paz"].
                for (int i = 0; i < citywords.Length; i++)
                {
                    if (_StopWords.ContainsKey(citywords[i]))
                        break;
                    if (!_UnspecificWords.ContainsKey(citywords[i]))
                        l_retWords.Add(citywords[i]);
                }

                return l_retWords.ToArray();
            }

            // A null name yields an empty array rather than null.
            return new string[0];
        }

        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        #endregion City Name

        #region Postcodes

        /// <summary>
        /// Matches each run of non-digit characters, so replacing matches with "" keeps only the
        /// digits.
        /// </summary>
        private static System.Text.RegularExpressions.Regex NO_NUMBER = new System.Text.RegularExpressions.Regex("[^0-9]+", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        private static System.Text.RegularExpressions.Regex ONLY_NUMBERS = new System.Text.RegularExpressions.Regex("^[0-9]+$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        /// <summary>
        /// Keeps the first three characters and pads them with four dots, the same seven-character
        /// shape NormalizePostcode gives three-digit input: "8320000" becomes "832....". Input
        /// shorter than three returns empty, and null throws at Length.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (postcode.Length < 3)
                return String.Empty;
            return postcode.Substring(0, 3) + "....";
        }

        /// <summary>
        /// Accepts only exactly seven characters that are all digits. The first test rejects other
        /// lengths, and the second rejects any string that lost a character to NO_NUMBER: "832-000"
        /// strips to six digits and fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (String.IsNullOrEmpty(postcode) || postcode.Length != 7)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");

            if (postcode.Length != 7)
                return false;

            return true;
        }

        public override string NormalizePostcode(string postcode)
        {
            // Non-digits are stripped first, so separators are tolerated and "832-0000" becomes
            // "8320000". Seven digits are returned unchanged, three digits get four dots appended
            // to match GetShortPostcode, and any other digit count returns empty.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (String.IsNullOrEmpty(postcode))
                return String.Empty;

            //First-Last case
            if (postcode.Length == 7)
            {
                return postcode;
            }
            //First case
            if (postcode.Length == 3)
            {
                postcode += "....";
                return postcode;
            }
            return String.Empty;
        }

        #endregion Postcodes

        #region Normalize Street

        /// <summary>
        /// _OriginalWords, _Abbreviations and _TitleWord are parallel arrays read by index, so an
        /// entry added to one needs its partner at the same position in the other two. Multi-word
        /// forms such as "calle de las" are listed before their shorter prefixes, and all five
        /// "calle" forms map to "c". The building, floor and unit words near the end are paired
        /// with empty strings.
        /// </summary>
        static string[] _OriginalWords = new string[] { "alameda", "avda", "avenida", "bajada", "calle de las", "calle de la", "calle del", "calle de", "calle", "camino", "carretera", "pasaje de la", "pasaje del", "pasaje de", "pasaje", "paseo", "plaza", "ronda", "rotonda", "bjo", "bajo", "bajos", "casa", "dcha", "derecha", "departamento", "dept", "depto", "edif", "edificio", "entlo", "entresuelo", "esquina", "esq", "izquierda", "izq", "izqda", "local", "loc", "lc", "lonja", "manzana", "modulo", "naves", "nave", "planta", "pta", "oficina", "piso", "plt", "ptl", "unit", "suite" };
        static string[] _Abbreviations = new string[] { "al", "av", "av", "bda", "c", "c", "c", "c", "c", "cno", "ctra", "pje", "pje", "pje", "pje", "p", "pl", "rda", "rda", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        static bool[] _TitleWord = new bool[] { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true };

        public override string NormalizeStreetName(string street)
        {
            StringBuilder result = new StringBuilder(2 * street.Length);
            // Number of characters appended since the last space, dash or digit, which is the
            // length of the word currently at the end of result.
            int consequent_non_numbers = 0;

            // Each space, dash or digit ends the current word, and CheckStreetReplace_Multi then
            // receives result together with that word's length.
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                ///Space or dash
                if (c == ' ' || c == '-' || IsNumber(c))
                {
                    /// normalize word start
                    CheckStreetReplace_Multi(result, consequent_non_numbers, _OriginalWords, _Abbreviations, _TitleWord);
                    // A leading space or dash is dropped because result is still empty, but a
                    // digit is always appended, so a digit both ends a word and stays in the text,
                    // as in "calle5".
                    consequent_non_numbers = 0;

                    ///Append space only if there is some character inserted already
                    if (result.Length > 0 || IsNumber(c))
                        result.Append(c);
                }
                else
                {
                    consequent_non_numbers++;
                    result.Append(c);
                }

            }

            // The last word has no separator after it, so it is checked once more after the loop.
            CheckStreetReplace_Multi(result, consequent_non_numbers, _OriginalWords, _Abbreviations, _TitleWord);

            return result.ToString();
        }

        /// <summary>
        /// Builds "district, city". Either part alone is returned by itself, and two empty parts
        /// give "". For example, ("Santiago", "Providencia") gives "Providencia, Santiago".
        /// </summary>
        public override string FormatCity(string cityName, string districtName)
        {
            StringBuilder format = new StringBuilder();

            if (!string.IsNullOrEmpty(districtName))
                format.Append(districtName);
            if (!string.IsNullOrEmpty(cityName))
            {
                if (format.Length > 0)
                    format.Append(", ");
                format.Append(cityName);
            }
            
            return format.ToString();
        }

        public override string NormalizeInputStreetName(string street)
        { 
            //Remove paranthesis
            if (street.Contains("(") && street.Contains(")"))
            {
                // Same rule as in GetCityMainWords: the first '(' through the first ')' is cut,
                // and only when they appear in that order.
                int open = street.IndexOf("(");
                int close = street.IndexOf(")");
                if (close > open)
                    street = street.Remove(open, close - open + 1);
            }

            // Scans backwards for the ordinal sign 'º' and removes it together with the digits
            // directly in front of it, so "Pasaje 4º B" becomes "Pasaje  B". After Remove, i
            // points where the cut began, so the loop goes on with the characters before it.
            for (int i = street.Length - 1; i >= 0; i--)
            {
                if (street[i].Equals('º'))
                {
                    int count = i;
                    while (i > 0 && IsNumber(street[i-1]))
                        i--;
                    street = street.Remove(i, count - i + 1);
                }
            } 

            // The " s/n" token counts only when it ends the string or is followed by a space. The
            // street is then cut there and everything after it is dropped, so "Los Leones s/n
            // local 2" becomes "Los Leones". The upper-case form is tried only when the lower-case
            // one is absent, and mixed forms like " S/n" are not matched.
            int pos = street.IndexOf(" s/n");
            if (pos > -1)
            {
                if (street.Length == pos + 4 ||
                    (street.Length > pos + 4 && street[pos + 4].Equals(' ')))
                    street = street.Substring(0, pos);
            }
            else
            {
                pos = street.IndexOf(" S/N");
                if (pos > -1)
                {
                    if (street.Length == pos + 4 ||
                        (street.Length > pos + 4 && street[pos + 4].Equals(' ')))
                        street = street.Substring(0, pos);
                }
            }
            // The " c/o" token is handled the same way, on whatever text is left after the s/n
            // cut.
            pos = street.IndexOf(" c/o");
            if (pos > -1)
            {
                if (street.Length == pos + 4 ||
                    (street.Length > pos + 4 && street[pos + 4].Equals(' ')))
                    street = street.Substring(0, pos);
            }
            else
            {
                pos = street.IndexOf(" C/O");
                if (pos > -1)
                {
                    if (street.Length == pos + 4 ||
                        (street.Length > pos + 4 && street[pos + 4].Equals(' ')))
                        street = street.Substring(0, pos);
                }
            }

            // The character filter and word abbreviation run only here, so the checks above see
            // the raw, unfolded characters.
            street = NormalizeStreetName(street);

            return street;
        }

        #endregion Normalize Street

        #region House Number

        /// <summary>
        /// These are case-sensitive substring tests, so they match only lower-case text, and a
        /// match anywhere in the name counts.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return
                streetName.Contains("p o box") ||
                streetName.Contains("po box") ||
                streetName.Contains("p o b") ||
                streetName.Contains("apartado") ||
                streetName.Contains("apartado") ||
                streetName.Contains("aptdo") ||
                streetName.Contains("apdo") ||
                streetName.Contains("casilla postal") ||
                streetName.Contains("casilla de correo");
        }

        public override void FormatTomTomHouseNumber(string house, out int houseNumber, out char houseLetter, bool searchEnd)
        {
            houseNumber = -1;
            houseLetter = '\0';

            // Only the first digit run counts. The text is cut at the first digit, the run is read
            // from index 0, one '/' or '-' after it is skipped, and a directly following letter is
            // taken, so "nº 12-b" gives 12 and 'b'. With no digit, the outputs stay -1 and '\0'.
            for (int i = 0; i < house.Length; i++)
            {
                if (IsNumber(house[i]))
                {
                    house = house.Substring(i);

                    // Index 0 is known to be a digit, so counting starts at 1.
                    i = 1;
                    while (i < house.Length)
                    {
                        if (!IsNumber(house[i]))
                        {
                            break;
                        }
                        i++;
                    }

                    houseNumber = -1;
                    // If the run is too long for an int, int.TryParse stores 0, replacing the -1.
                    int.TryParse(house.Substring(0, i), out houseNumber);

                    if (i < house.Length && (house[i].Equals('/') || house[i].Equals('-')))
                        i++;

                    houseLetter = '\0';
                    if (i < house.Length && IsLetter(house[i]))
                    {
                        houseLetter = house[i];
                        i++;
                    }
                    house = house.Remove(0, i);
                    
                    break;
                }
            }
        }

        public override void ParseHouseNumber(String house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';

            // Scans from the end for the last digit run, so "block 3 casa 15a" gives 15 and 'a'.
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int start = i;
                    while (start - 1 >= 0 && IsNumber(house[start - 1]))
                        start--;

                    houseNumber = -1;
                    int.TryParse(house.Substring(start, i - start + 1), out houseNumber);

                    // i moves just past the run. One '/' or '-' may sit between the number and its
                    // letter, as in "15/a".
                    i++;
                    if (i < house.Length && (house[i].Equals('/') || house[i].Equals('-')))
                        i++;
                    if (i < house.Length && IsLetter(house[i]))
                    {
                        houseLetter = house[i];
                    }
                    // Cutting house at the run's start leaves only the text before the number for
                    // the range check.
                    house = house.Remove(start);

                    // A '-' before the last number marks a range. The text is cut at the last '-',
                    // the nearest digit run before that point is parsed, it is passed with the
                    // last number to MiddleHouseNumber, and any letter is cleared. For example,
                    // "10-14" calls MiddleHouseNumber(14, 10).
                    if (!String.IsNullOrEmpty(house) && house.Contains("-"))
                    {
                        //Remove last ending point before '-'
                        house = house.Remove(house.LastIndexOf('-'));
                        //Find the number starting at end
                        i = house.Length - 1;
                        while (i >= 0)
                        {
                            if (IsNumber(house[i]))
                            {
                                start = i;
                                while (start - 1 >= 0 && IsNumber(house[start - 1]))
                                {
                                    start--;
                                }

                                int endParse = -1;
                                int.TryParse(house.Substring(start, i - start + 1), out endParse);
                                if (endParse > -1)
                                    houseNumber = MiddleHouseNumber(houseNumber, endParse);
                                houseLetter = '\0';
                                house = house.Remove(start);


                                break;
                            }

                            i--;
                        }

                    }
                    break;
                }
            }
        }

        #endregion  House Number

        #region Country code

        /// <summary>
        /// ISO 3166-1 alpha-2 code for Chile.
        /// </summary>
        public override string CountryCode
        {
            get { return "CL"; }
        }

        #endregion Country code

        #region House Number format

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        #endregion House Number format
    }
}
