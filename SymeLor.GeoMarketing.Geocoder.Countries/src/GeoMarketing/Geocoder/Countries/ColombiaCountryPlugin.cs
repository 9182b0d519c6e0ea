/*
 * Supplies the Colombian address rules by overriding GenericCountryPlugin members: character
 * folding, city search words, six-digit postcodes with a two-digit key, street-name cleanup and
 * house-number extraction. The static constructor builds the word dictionaries and a
 * SpecialCharacterFilter once, and every instance shares them. After that, the shown code only
 * reads them. NormalizeInputStreetName strips parenthesised text, ordinal markers and trailing
 * "s/n" or "c/o" parts, then passes the result to NormalizeStreetName. That method folds
 * characters through the shared filter and calls the inherited CheckStreetReplace_Multi at each
 * word boundary with the three parallel street-word arrays. The postcode methods share the
 * NO_NUMBER regex and the two length constants.
 */
using System;
using SymeLor.GeoMarketing.Backend.Geocoder;
using System.Text;
using System.Text.RegularExpressions;

namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    #region Colombia

    public class ColombiaCountryPlugin : GenericCountryPlugin
    {
        #region private members

        #region Normalize filter

        /// <summary>
        /// Built once in the static constructor and read by Normalize and NormalizeStreetName.
        /// </summary>
        static SpecialCharacterFilter _specialCharFilter;

        #endregion

        #region CityMainWords

        /// <summary>
        /// Lookup sets filled from the two word lists below; the shown code only calls ContainsKey,
        /// so the bool values carry no meaning.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, bool> _StopWords = null;
        static System.Collections.Generic.Dictionary<string, bool> _UnspecificWords = null;

        /// <summary>
        /// Empty, so _StopWords stays empty and the break in GetCityMainWords is never taken; a
        /// word added here would end the search-word list at its first occurrence.
        /// </summary>
        static string[] _StopWordsList = new string[] { };
        /// <summary>
        /// City-name parts dropped from the search words; lookups are case-sensitive against these
        /// lowercase entries, and entries must stay unique because Dictionary.Add throws on a
        /// duplicate key, which would fail type initialization.
        /// </summary>
        static string[] _UnspecificWordsList = new string[] {
            @"central",
            @"centro",
            @"ciudad",
            @"del",
            @"d",
            @"de",
            @"do",
            @"el",
            @"en",
            @"gran",
            @"industrial",
            @"la",
            @"las",
            @"les",
            @"los",
            @"lo",
            @"l",
            @"nueva",
            @"nuevo",
            @"norte",
            @"rural",
            @"santa",
            @"san",
            @"sur",
            @"urb",
            @"villa",
            @"y"
        };

        #endregion

        #region Streetname

        /// <summary>
        /// Parallel with _Abbreviations and _TitleWord: index i of each array describes one entry,
        /// and each holds 52 entries. The first 18 are street types paired with short forms, and
        /// the last 34 are building and unit words paired with empty strings.
        /// </summary>
        static string[] _OriginalWords = new string[] {
            @"alameda",
            @"avda de",
            @"avda",
            @"Avenida de",
            @"avenida",
            @"bajada",
            @"calle",
            @"camino",
            @"carrera",
            @"carretera",
            @"pasaje de la",
            @"pasaje del",
            @"pasaje de",
            @"pasaje",
            @"paseo",
            @"plaza",
            @"ronda",
            @"rotonda",
            
            @"bjo",
            @"bajo",
            @"bajos",
            @"casa",
            @"dcha",
            @"derecha",
            @"departamento",
            @"dept",
            @"depto",
            @"edif",
            @"edificio",
            @"entlo",
            @"entresuelo",
            @"esquina",
            @"esq",
            @"izquierda",
            @"izq",
            @"izqda",
            @"local",
            @"loc",
            @"lc",
            @"lonja",
            @"manzana",
            @"modulo",
            @"naves",
            @"nave",
            @"planta",
            @"pta",
            @"oficina",
            @"piso",
            @"plt",
            @"ptl",
            @"unit",
            @"suite"
        };
        /// <summary>
        /// Must keep the same length and order as _OriginalWords; for example, zero-based index 8
        /// pairs "carrera" with "cra".
        /// </summary>
        static string[] _Abbreviations = new string[] {
            @"al",
            @"av",
            @"av",
            @"av",
            @"av",
            @"bda",
            @"cll",
            @"cno",
            @"cra",
            @"ctra",
            @"pje",
            @"pje",
            @"pje",
            @"pje",
            @"p",
            @"pl",
            @"rda",
            @"rda",
            
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @"",
            @""
        };
        /// <summary>
        /// One flag per _OriginalWords entry; every entry here is true.
        /// </summary>
        static bool[] _TitleWord = new bool[] {
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true
        };


        #endregion

        #region generic

        /// <summary>
        /// Matches each run of non-digits, so Replace with "" keeps only the digits: "CO-110111"
        /// becomes "110111".
        /// </summary>
        static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A full postcode has six digits; its key is the leading two digits, which
        /// GetNonFuzzyLength also reports.
        /// </summary>
        const int NORMALIZED_POSTCODE_LENGTH = 6;
        const int KEY_LENGTH = 2;

        #endregion

        #endregion

        #region constructur

        /// <summary>
        /// Static field initializers above run first, so the word lists are already filled when the
        /// dictionaries are built here.
        /// </summary>
        static ColombiaCountryPlugin()
        {
            _StopWords = null;
            _UnspecificWords = null;
            _StopWords = new System.Collections.Generic.Dictionary<string, bool>();
            for (int i = 0; i < _StopWordsList.Length; i++)
            {
                _StopWords.Add(_StopWordsList[i], true);
            }
            _UnspecificWords = new System.Collections.Generic.Dictionary<string, bool>();
            for (int i = 0; i < _UnspecificWordsList.Length; i++)
            {
                _UnspecificWords.Add(_UnspecificWordsList[i], true);
            }

            // Folds accented lower- and upper-case letters to lowercase ASCII; ü and Ü expand to
            // two characters ("ue"), which is why callers size their buffers at twice the input
            // length, and the apostrophe maps to an empty string.
            var map = new System.Collections.Generic.Dictionary<char, string>()
            {
                { 'à', "a" },
                { 'á', "a" },
                { 'ó', "o" },
                { 'ò', "o" },
                { 'ú', "u" },
                { 'ù', "u" },
                { 'ü', "ue" },
                { 'è', "e" },
                { 'é', "e" },
                { 'í', "i" },
                { 'ì', "i" },
                { 'ï', "i" },
                { 'ñ', "n" },
                { 'ç', "c" },
                { 'ŀ', "l" },

                { 'Á', "a" },
                { 'À', "a" },
                { 'Ò', "o" },
                { 'Ó', "o" },
                { 'Ù', "u" },
                { 'Ú', "u" },
                { 'Ü', "ue" },
                { 'È', "e" },
                { 'É', "e" },
                { 'Í', "i" },
                { 'Ì', "i" },
                { 'Ï', "i" },
                { 'Ñ', "n" },
                { 'Ç', "c" },
                { 'Ŀ', "l" },

                { '\'', "" },
            };
            _specialCharFilter = new SpecialCharacterFilter(map);
        }

        #endregion

        #region functions

       #region char-mapping-function
        /// <summary>
        /// Collects the filter's output into a string; a null argument throws at s.Length.
        /// </summary>
        public override string Normalize(string s)
        {
            StringBuilder sb = new StringBuilder(2 * s.Length);
            foreach (char c in _specialCharFilter.ApplyTo(s))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }
        #endregion

        #region CityMainWords

        /// <summary>
        /// Returns the parts of a city name that are worth searching for: it cuts the first
        /// bracketed group, normalizes the name via the inherited NormalizeCityName, splits it on
        /// spaces and hyphens and drops unspecific words; null input gives an empty array, not
        /// null.
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            if (cityName != null)
            {

                int index, length;
                // Only the first "(" and the first ")" are used, and text is cut only when "("
                // comes first: "Cartagena (Bolivar)" becomes "Cartagena ", while ")x(" stays
                // unchanged.
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    index = cityName.IndexOf("(");
                    length = cityName.IndexOf(")");

                    if (index < length)
                    {
                        cityName = cityName.Remove(index, length - index + 1);
                    }
                }

                cityName = NormalizeCityName(cityName);

                // Adjacent separators yield empty parts; these are in neither dictionary, so they
                // are kept.
                string[] cityNameParts = cityName.Split(' ', '-');

                System.Collections.Generic.List<string> searchWords = new System.Collections.Generic.List<string>();

                // Example: parts ["san","jose","del","guaviare"] give ["jose","guaviare"], because
                // "san" and "del" are unspecific words.
                for (int j = 0; j < cityNameParts.Length; j++)
                {
                    if (_StopWords.ContainsKey(cityNameParts[j]))
                        break;

                    if (!_UnspecificWords.ContainsKey(cityNameParts[j]))
                        searchWords.Add(cityNameParts[j]);
                }

                return searchWords.ToArray();
            }

            return new string[] { };
        }

        #endregion

        #region PostCode

        /// <summary>
        /// Reports KEY_LENGTH (2), the number of leading postcode digits that match exactly.
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return KEY_LENGTH;
        }

        /// <summary>
        /// Keeps the two key digits and pads with four dots to the full length: "110111" becomes
        /// "11....". Input shorter than two characters gives an empty string, and null throws.
        /// </summary>
        public override string GetShortPostcode(string postcode)
        {
            if (postcode.Length < KEY_LENGTH)
                return string.Empty;

            return postcode.Substring(0, KEY_LENGTH) + ".".PadRight(NORMALIZED_POSTCODE_LENGTH - KEY_LENGTH, '.');
        }


        /// <summary>
        /// True only for exactly six characters that are all digits: "110111" passes, while "11
        /// 011" has six characters but only five digits after stripping, so it fails.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            if (string.IsNullOrEmpty(postcode) || postcode.Length != NORMALIZED_POSTCODE_LENGTH)
                return false;

            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != NORMALIZED_POSTCODE_LENGTH)
                return false;

            return true;
        }


        /// <summary>
        /// Returns six digits, a padded two-digit key, or an empty string; digit counts of 1, 3, 4
        /// or more than 6 also end in the empty result.
        /// </summary>
        public override string NormalizePostcode(string postcode)
        {
            // remove everything that's not a number
            postcode = NO_NUMBER.Replace(postcode, "");

            // exit if postcode is empty
            if (string.IsNullOrEmpty(postcode))
                return string.Empty;

            // normale postcode found - all fine
            if (postcode.Length == NORMALIZED_POSTCODE_LENGTH)
                return postcode;

            // a 5 digit postcode is also very common (org. numbers start also with 0)
            // example: 44134
            if (postcode.Length == NORMALIZED_POSTCODE_LENGTH - 1)
                return "0" + postcode;

            // short postcode found - also allow this INPUT
            // this is not allowed for match definitions
            if (postcode.Length == KEY_LENGTH)
            {
                // "11" becomes "11....", the same shape that GetShortPostcode produces.
                postcode += ".".PadRight(NORMALIZED_POSTCODE_LENGTH - KEY_LENGTH, '.');
                return postcode;
            }

            // too many numbers - no postcode is possible
            return string.Empty;
        }

        #endregion

        #region Streetnames

        #region NormalizeStreetName

        /// <summary>
        /// Copies the filtered characters into the buffer. Letters and other non-separator
        /// characters are counted in hiddenChars, and each space, hyphen or digit ends the current
        /// word. A digit counts as a boundary, so in "calle10" the word "calle" is handed to the
        /// helper before "1" is appended.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            #region StreetName

            StringBuilder sb = new StringBuilder(2 * street.Length);

            // In this method only characters "a-z" and numbers are accepted
            // as first things in original words
            int hiddenChars = 0;
            foreach (char c in _specialCharFilter.ApplyTo(street))
            {
                if (c != ' ' && c != '-' && !IsNumber(c))
                {
                    hiddenChars++;
                    sb.Append(c);
                    continue;
                }

                // Passes the buffer and the count of characters since the previous boundary; for
                // consecutive digits the count is 0.
                CheckStreetReplace_Multi(sb, hiddenChars, _OriginalWords, _Abbreviations, _TitleWord);

                hiddenChars = 0;
                // A space or hyphen is dropped while the buffer is still empty, so leading
                // separators never reach the output.
                if (sb.Length > 0 || IsNumber(c))
                    sb.Append(c);

            }

            // Handles the last word, which no boundary character follows.
            CheckStreetReplace_Multi(sb, hiddenChars, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();

            #endregion
        }

        #endregion

        #region FormatCity
        // Normalized city cannot be created
        public override string FormatCity(string cityName, string districtName)
        {
            // Build Display Name for district
            StringBuilder sbSearchName = new StringBuilder();

            if (!string.IsNullOrEmpty(districtName))
                sbSearchName.Append(districtName);

            if (!string.IsNullOrEmpty(cityName))
            {
                if (sbSearchName.Length > 0)
                    sbSearchName.Append(", ");
                sbSearchName.Append(cityName);
            }

            return sbSearchName.ToString();
        }
        #endregion

        #region NormalizeInputStreetName

        /// <summary>
        /// Strips noise from raw street input before NormalizeStreetName; a null street throws at
        /// the first Contains call.
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            int index, length;
            if (street.Contains("(") && street.Contains(")"))
            {
                index = street.IndexOf("(");
                length = street.IndexOf(")");

                if (length > index)
                {
                    street = street.Remove(index, length - index + 1);
                }
            }

            // Scans from the end and removes each 'º' together with the digits directly before it:
            // "Piso 2º" becomes "Piso ", while in "Calle 5 Nº 12" only the 'º' goes, because 'N'
            // is not a digit.
            for (index = street.Length - 1; index >= 0; index--)
            {
                if (street[index].Equals('º'))
                {
                    length = index;

                    for (; index > 0 && IsNumber(street[index - 1]); index--)
                        ;

                    street = street.Remove(index, length - index + 1);
                }
            }

            // Cuts " s/n" and everything after it, but only when it is followed by a space or the
            // end: "Carrera 7 s/n Local 3" becomes "Carrera 7". Only the first occurrence is
            // checked, and the upper-case form only when no lower-case one exists.
            index = street.IndexOf(" s/n");

            if (index > -1)
            {
                if(street.Length == index + 4 || (street.Length > index + 4 && street[index + 4].Equals(' ')))
                    street = street.Substring(0, index);
            }
            else
            {
                index = street.IndexOf(" S/N");
                if (index > -1)
                {
                    if (street.Length == index + 4 || (street.Length > index + 4 && street[index + 4].Equals(' ')))
                        street = street.Substring(0, index);
                }
            }

            // Same cut for " c/o", applied to what the s/n step left.
            index = street.IndexOf(" c/o");

            if (index > -1)
            {
                if(street.Length == index + 4 || (street.Length > index + 4 && street[index + 4].Equals(' ')))
                    street = street.Substring(0, index);
            }
            else
            {
                index = street.IndexOf(" C/O");
                if (index > -1)
                {
                    if (street.Length == index + 4 || (street.Length > index + 4 && street[index + 4].Equals(' ')))
                        street = street.Substring(0, index);
                }
            }

            street = NormalizeStreetName(street);

            return street;
        }

        #endregion

        /// <summary>
        /// Case-sensitive substring checks, so the input is expected in the same lower-case form as
        /// these phrases.
        /// </summary>
        public override bool IsPostbox(string streetName)
        {
            return streetName.Contains("p o box") || streetName.Contains("po box") || streetName.Contains("p o b")
                || streetName.Contains("apartado") || streetName.Contains("apartado") || streetName.Contains("aptdo") || streetName.Contains("apdo") || streetName.Contains("casilla postal") || streetName.Contains("casilla de correo");
        }

        #endregion

        #endregion

        #region Country Properties

        public override string CountryCode
        {
            get { return "CO"; }
        }


        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// returns the number and the letter of a houseNumberText
        /// pattern: ugly and different because of multi countries!
        /// DK: "99_A_0"
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            // Stay -1 and (char)0 when the text contains no digit.
            houseNumber = -1;
            houseLetter = (char)0;

            // Takes the last digit run: in "12-B", scanning back finds '2' at index 1, the run
            // starts at 0, and "12" is parsed.
            for (int i = house.Length - 1; i >= 0; i--)
            { //reading numbers from the end, so "3B" will find the b first

                if (IsNumber(house[i]))
                {
                    int pos = i;
                    for (int ib = pos - 1; ib >= 0; ib--)
                        if (IsNumber(house[ib]))
                            pos = ib;
                        else
                            break;

                    houseNumber = -1;
                    // If the run does not fit an int, TryParse leaves houseNumber at 0, not -1.
                    int.TryParse(house.Substring(pos, i - pos + 1), out houseNumber);

                    // Moves to the character after the run and skips one '/' or '-', so "12-B" and
                    // "12/B" both yield 'B'.
                    i++;
                    if(i < house.Length)
                        if (house[i].Equals('/') || house[i].Equals('-'))
                            i++;

                    if (i < house.Length)
                        if (IsLetter(house[i]))
                            houseLetter = house[i];

                    // remove numbers from housenumber text
                    house = house.Remove(pos);
                    break;
                } //IsNumber

            }//for
        }//ParseHouseNumber

        /// <summary>
        /// Finds every candidate house number in a street string. It returns parallel lists of
        /// numbers and letters, plus the start and end index of each match in the string. A
        /// candidate starts at a non-zero digit that begins the string or follows a space, hyphen
        /// or '0'. Example: "carrera 16b 101" gives numbers [16,101], letters ['b',(char)0],
        /// beginnings [8,12] and endings [10,14].
        /// </summary>
        public override void ParsePossibleHouseNumbers(
            string street,
            out System.Collections.Generic.List<int> houseNumbers,
            out System.Collections.Generic.List<char> houseLetters,
            out int[] houseNumberBeginnings,
            out int[] houseNumberEndings)
        {
            System.Collections.Generic.List<int> numberPositions =
                new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> numberLengths =
                new System.Collections.Generic.List<int>();
            
            System.Collections.Generic.List<string> numbers =
                new System.Collections.Generic.List<string>();
            
            System.Collections.Generic.List<char> letters =
                new System.Collections.Generic.List<char>();

            for (int i = 0; i < street.Length; i++)
            {
                if (IsNumberNotZero(street[i]))
                {
                    // A digit that follows a letter or a non-zero digit is not a start, so
                    // "calle10" gives no candidate.
                    if (i != 0 && street[i-1] != ' ' && street[i - 1] != '-' && street[i - 1] != '0')
                        continue;

                    // Within the current token, a hyphen followed by a non-zero digit moves the
                    // start to the part after the hyphen: for "16-24" the candidate is "24".
                    for (int ii = i + 1; ii < street.Length && street[ii] != ' '; ii++)
                        if (street[ii] == '-' && ii + 1 < street.Length && IsNumberNotZero(street[ii + 1]))
                        {
                            i = ii + 1;
                            break;
                        }

                    numberPositions.Add(i);
                    int length = 1;
                    // The number and length lists gain exactly one entry per numberPositions entry
                    // in each branch below, which keeps all four lists aligned for the final loop.
                    if(i + 1 < street.Length)
                    while ((++i) < street.Length)
                    {
                        // Contrary to other regions the following have no exact search match:
                        // -01 -02 (number is zero) --> Valledupar Carrera 16B 101 -01 -02
                        if (!IsNumber(street[i])) 
                        {
                            // A lower-case letter right after the digits joins the number, and
                            // length grows by one so the end index covers it.
                            if (IsLowerLetter(street[i]))
                            {
                                numbers.Add(street.Substring(numberPositions[numberPositions.Count - 1], length));
                                letters.Add(street[i]);
                                length = length + 1;
                                numberLengths.Add(length);
                            }
                            else if (i + 1 < street.Length && IsLowerLetter(street[i + 1]) && (i + 2 >= street.Length || street[i + 2] == ' ' || street[i + 2] == '-'))
                            {
                                numbers.Add(street.Substring(numberPositions[numberPositions.Count - 1], length));
                                letters.Add((char)0);
                                numberLengths.Add(length);
                                // Save letter as double house - for search with second letter
                                numberPositions.Add(numberPositions[numberPositions.Count - 1]);
                                numbers.Add(street.Substring(numberPositions[numberPositions.Count - 1], length));
                                letters.Add(street[i + 1]);
                                length = length + 2;
                                numberLengths.Add(length);
                                i++;
                            }
                            else
                            {
                                numbers.Add(street.Substring(numberPositions[numberPositions.Count - 1], length));
                                letters.Add((char)0);
                                numberLengths.Add(length);
                            }
                            break;
                        }
                        else
                        {
                            length++;
                            if (i + 1 >= street.Length)
                            {
                                numbers.Add(street.Substring(numberPositions[numberPositions.Count - 1], length));
                                letters.Add((char)0);
                                numberLengths.Add(length);
                            }
                        }
                    }
                    else
                    {
                        numbers.Add(street.Substring(i, length));
                        letters.Add((char)0);
                        numberLengths.Add(length);
                    }
                    // Stops once the scan has reached the last character.
                    if (i + 1 >= street.Length)
                        break;
                }
            }

            houseNumbers = new System.Collections.Generic.List<int>();
            houseLetters = new System.Collections.Generic.List<char>();
            var beg = new System.Collections.Generic.List<int>();
            var end = new System.Collections.Generic.List<int>();
            // If any candidate fails to parse (for example, too many digits for an int), all four
            // outputs come back empty instead of partly filled.
            for (int i = 0; i < numberPositions.Count; i++)
            {
                int houseNumber;
                if (int.TryParse(numbers[i], out houseNumber))
                {
                    houseNumbers.Add(houseNumber);
                    houseLetters.Add(letters[i]);
                    beg.Add(numberPositions[i]);
                    // The end is inclusive: start plus length minus one, so it covers an attached
                    // letter.
                    end.Add(numberPositions[i] + numberLengths[i] - 1);
                }
                else
                {
                    houseNumberBeginnings = new int[] { };
                    houseNumberEndings = new int[] { };
                    houseNumbers = new System.Collections.Generic.List<int>();
                    houseLetters = new System.Collections.Generic.List<char>();
                    return;
                }
            }
            houseNumberBeginnings = beg.ToArray();
            houseNumberEndings = end.ToArray();
        }

        #endregion
    }

    #endregion
}
