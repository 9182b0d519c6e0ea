/*
 * Austrian address rules for the geocoder: accented Latin letters are folded into ASCII spellings
 * by one shared static character filter, city names are cut down to their distinctive words,
 * four-digit postcodes are checked and extracted, street words are handed to a replacement step
 * using three parallel word tables, and house strings are split into a number and a letter. The
 * static constructor fills every lookup before any method runs. NormalizeInputStreetName first
 * strips parentheses, then calls NormalizeStreetName, and finally removes "nr"/"nummer" markers
 * from its result.
 */
namespace SymeLor.GeoMarketing.Geocoder.Countries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    
    using SymeLor.GeoMarketing.Backend.Geocoder;

    public class AustrianCountryPlugin : GenericCountryPlugin
    {
        /// <summary>
        /// Built once in the static constructor; Normalize and NormalizeStreetName both enumerate
        /// its ApplyTo output.
        /// </summary>
        private static SpecialCharacterFilter _specialCharFilter;

        /// <summary>
        /// Used as sets: each value is true and only ContainsKey is read, with the default
        /// case-sensitive comparer, so entries match only their exact spelling.
        /// </summary>
        private static Dictionary<String, Boolean> _UnspecificWords = null;
        private static Dictionary<String, Boolean> _StopWords = null;

        /// <summary>
        /// Words in this list are skipped by GetCityMainWords, but scanning carries on past them.
        /// </summary>
        private static String[] _UnspecificWordsList = 
        {
                  "st", 
                  "sankt", 
                  "deutsch", 
                  "maria", 
                  "bad sankt", 
                  "bad st", 
                  "bad", 
                  "sanct", 
                  "bad sanct",
                  "gross",
                  "ober",
                  "klein", 
        };

        /// <summary>
        /// The first word found in this list ends the scan in GetCityMainWords, so it and every
        /// word after it are dropped.
        /// </summary>
        private static String[] _StopWordsList = 
        {
                  "bei", 
                  "an", 
                  "gfG", 
                  "am", 
                  "ob", 
                  "unter", 
                  "a",
                  "i",
                  "b",
                  "v",
                  "auf",
                  "der",
                  "vor",
                  "vorm",
                  "in",
                  "im"
        };

        /// <summary>
        /// Indexes 0 to 9 of this array, _Abbreviations and _TitleWord belong together, so all
        /// three must keep the same length and order; "strasse" appears twice with different title
        /// flags.
        /// </summary>
        private static string[] _OriginalWords = { "strasse", "strasse", "buergermeister", "doktor", "freiherr",
                                            "gebrueder", "ingenieur", "platz", "professor", "sankt" };

        private static String[] _Abbreviations = { "str", "str", "bgm", "dr", "frhr",
                                            "gebr", "ing", "pl", "prof", "st" };

        private static Boolean[] _TitleWord = { false, true, true, true, true,
                                            true, true, false, true, true };

        /// <summary>
        /// Matches each run of non-digits, so replacing with "" keeps only the characters 0 to 9.
        /// </summary>
        private static Regex NO_NUMBER = new Regex("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);


        /// <summary>
        /// Runs once before first use; Dictionary.Add throws on a duplicate key, so neither word
        /// list may repeat an entry.
        /// </summary>
        static AustrianCountryPlugin()
        {
            _UnspecificWords = new Dictionary<string, bool>();
            for (int index = 0; index < _UnspecificWordsList.Length; index++) 
            {
                _UnspecificWords.Add(_UnspecificWordsList[index],true);
            }

            _StopWords = new Dictionary<string, bool>();
            for (int index = 0; index < _StopWordsList.Length; index++)
            {
                _StopWords.Add(_StopWordsList[index], true);
            }

            // Filled through the indexer, so a repeated key would overwrite rather than throw.
            Dictionary<char, string> replacements = new Dictionary<char, string>();
            // Umlauts and sharp s become two-letter spellings; the other letters below just lose
            // their accent.
            replacements['\u00E4'] = "ae";
            replacements['\u00F6'] = "oe";
            replacements['\u00FC'] = "ue";
            replacements['\u00DF'] = "ss";

            replacements['\u00E9'] = "e";
            replacements['\u00E1'] = "a";
            replacements['\u00FA'] = "u";
            replacements['\u00ED'] = "i";
            replacements['\u00F3'] = "o";
            replacements['\u00FD'] = "y";

            replacements['\u00E8'] = "e";
            replacements['\u00E0'] = "a";
            replacements['\u00EC'] = "i";
            replacements['\u00F9'] = "u";
            replacements['\u00F2'] = "o";

            replacements['\u00E2'] = "a";
            replacements['\u00EE'] = "i";
            replacements['\u00FB'] = "u";
            replacements['\u00F4'] = "o";
            replacements['\u00EA'] = "e";
            replacements['\u00F5'] = "o";
            replacements['\u00E3'] = "a";
            replacements['\u00F1'] = "n";

            replacements['\u00EB'] = "e";
            replacements['\u00EF'] = "i";
            replacements['\u00FF'] = "y";

            // Capital umlauts also map to lowercase spellings, for example 'Ä' becomes "ae".
            replacements['\u00C4'] = "ae";
            replacements['\u00D6'] = "oe";
            replacements['\u00DC'] = "ue";

            replacements['\u00C9'] = "e";
            replacements['\u00C1'] = "a";
            replacements['\u00DA'] = "u";
            replacements['\u00CD'] = "i";
            replacements['\u00D3'] = "o";
            replacements['\u00DD'] = "y";

            replacements['\u00C8'] = "e";
            replacements['\u00C0'] = "a";
            replacements['\u00CC'] = "i";
            replacements['\u00D9'] = "u";
            replacements['\u00D2'] = "o";

            replacements['\u00C2'] = "a";
            replacements['\u00CE'] = "i";
            replacements['\u00DB'] = "u";
            replacements['\u00D4'] = "o";
            replacements['\u00CA'] = "e";
            replacements['\u00D5'] = "o";
            replacements['\u00C3'] = "a";
            replacements['\u00D1'] = "n";

            replacements['\u00CB'] = "e";
            replacements['\u00CF'] = "i";
            replacements['\u0178'] = "y";

            _specialCharFilter = new SpecialCharacterFilter(replacements);
        }

        /// <summary>
        /// A null name gives an empty array; otherwise only the words before the first stop word
        /// that are not unspecific are returned, e.g. a normalized "sankt johann im pongau" yields
        /// just "johann".
        /// </summary>
        public override string[] GetCityMainWords(string cityName)
        {
            string[] result;
            if (cityName != null)
            {
                // Remove any text between parentheses and parentheses themselves
                if (cityName.Contains("(") && cityName.Contains(")"))
                {
                    // Only the first "(" and first ")" are used, so only one bracketed part is
                    // removed, and only when it opens before it closes: "Wels (Stadt)" becomes
                    // "Wels ".
                    int indexOfFirstParenthesis = cityName.IndexOf("(");
                    int indexOfLastParenthesis = cityName.IndexOf(")");

                    if (indexOfFirstParenthesis < indexOfLastParenthesis)
                    {
                        cityName = cityName.Remove(indexOfFirstParenthesis, indexOfLastParenthesis - indexOfFirstParenthesis + 1);
                    }
                }
                if (cityName.Contains("/"))
                {
                    // Keeps the text before the first slash, so "Linz/Donau" becomes "Linz".
                    cityName = cityName.Remove(cityName.IndexOf("/"));
                }


                cityName = NormalizeCityName(cityName);

                // Two separators in a row give an empty entry, which is kept because neither list
                // contains "".
                string[] words = cityName.Split(new char[] { ' ', '-' });
                List<string> relevantWords = new List<string>();

                for (int index = 0; index < words.Length; index++)
                {
                    if (_StopWords.ContainsKey(words[index]))
                    {
                        break;
                    }
                    else if (!_UnspecificWords.ContainsKey(words[index]))
                    {
                        relevantWords.Add(words[index]);
                    }
                }
                result = relevantWords.ToArray();
            }
            else
            {
                result = new string[0];
            }
            return result;
        }

        /// <summary>
        /// Checks if the postcode has the right format.
        /// </summary>
        public override bool HasPostcodeFormat(string postcode)
        {
            // The length is checked before digits are filtered, so the input must be exactly four
            // digits: "A-1010" fails here, although NormalizePostcode turns it into "1010".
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
        /// Normalizes the postcode to the four digit austrian format
        /// </summary>
        /// <returns>The normalized postcode or <c>String.Empty</c> if the format is not correct</returns>
        public override string NormalizePostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                return string.Empty;
            }

            // All non-digits are dropped before counting, so "1010 Wien" gives "1010" while five
            // digits give String.Empty.
            postcode = NO_NUMBER.Replace(postcode, "");
            if (postcode.Length != 4)
            {
                return string.Empty;
            }

            return postcode;
        }

        public override string Normalize(string s)
        {
            // Twice the input length leaves room for two-letter replacements; it only sizes the
            // buffer. A null argument throws here.
            StringBuilder result = new StringBuilder(2 * s.Length);
            foreach (char newCharacter in _specialCharFilter.ApplyTo(s))
            {
                result.Append(newCharacter);
            }
            return result.ToString();
        }

        /// <summary>
        /// Copies the filtered text one word at a time; totalCount holds the length of the word
        /// just appended, and CheckStreetReplace_NoMulti is called with it at each space, hyphen or
        /// digit, and once more after the loop for the last word.
        /// </summary>
        public override string NormalizeStreetName(string street)
        {
            StringBuilder sb = new StringBuilder(2 * street.Length);

            int totalCount = 0;
            foreach (char newCharacter in _specialCharFilter.ApplyTo(street))
            {
                if (newCharacter == ' ' || newCharacter == '-' || IsNumber(newCharacter))
                {
                    CheckStreetReplace_NoMulti(sb, totalCount, _OriginalWords, _Abbreviations, _TitleWord);
                    totalCount = 0;
                    // Spaces and hyphens are written only after some output exists, so leading
                    // separators vanish, while digits are always written and also end the current
                    // word.
                    if (sb.Length > 0 || IsNumber(newCharacter))
                    {
                        sb.Append(newCharacter);
                    }
                }
                else
                {
                    totalCount++;
                    sb.Append(newCharacter);
                }
            }

            CheckStreetReplace_NoMulti(sb, totalCount, _OriginalWords, _Abbreviations, _TitleWord);

            return sb.ToString();
        }
        /// <summary>
        /// Normalizes a user input to a normalized street name
        /// </summary>
        public override string NormalizeInputStreetName(string street)
        {
            // remove text in parenthesis
            if (street.Contains("(") && street.Contains(")"))
            {
                // As in GetCityMainWords, only the first pair is removed, before normalization.
                int parenthesisOpenPosition = street.IndexOf("(");
                int parenthesisClosePosition = street.IndexOf(")");
                if (parenthesisClosePosition > parenthesisOpenPosition)
                {
                    street = street.Remove(parenthesisOpenPosition, parenthesisClosePosition - parenthesisOpenPosition + 1);
                }
            }

            street = NormalizeStreetName(street);

            // Searched in the normalized text; "nr" counts only when a space follows it and it
            // starts the string or follows a space, so a normalized "kirchgasse nr 5" becomes
            // "kirchgasse 5".
            int index = street.IndexOf("nr ");
            if (index > -1)
            {
                if (index != 0)
                {
                    char prevCharacter = street[index - 1];
                    if (!prevCharacter.Equals(' '))
                    {
                        // "nr " inside a longer word returns at once, and "nummer " is then not
                        // tried.
                        return street.Trim();
                    }
                }

                // When "nr " ends the string, only the text before it is kept.
                if (index + 3 < street.Length)
                {
                    street = street.Substring(0, index) + street.Substring(index + 3);
                }
                else
                {
                    street = street.Substring(0, index);
                }
            }
            else
            {
                // Tried only when "nr " occurs nowhere in the text; with a non-space before it the
                // string stays as it is.
                index = street.IndexOf("nummer ");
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

        public override bool IsPostbox(string streetName)
        {
            // A case-sensitive substring test on the text as given; a null argument throws.
            return streetName.Contains("postfach");
        }

        public override string CountryCode
        {
            get { return "AT"; }
        }

        public override bool HouseNumberBeforeStreetName
        {
            get { return false; }
        }

        /// <summary>
        /// A fixed value of 2 for this country.
        /// </summary>
        public override int GetNonFuzzyLength()
        {
            return 2;
        }

        /// <summary>
        /// Uses only the last run of digits: "12-14a" gives 14 and 'a' first, then the "12" before
        /// the hyphen is combined with it through MiddleHouseNumber and the letter is cleared.
        /// Without digits the results stay -1 and '\0'.
        /// </summary>
        public override void ParseHouseNumber(string house, out int houseNumber, out char houseLetter)
        {
            houseNumber = -1;
            houseLetter = '\0';
            for (int i = house.Length - 1; i >= 0; i--)
            {
                if (IsNumber(house[i]))
                {
                    int nStart = i;
                    while ((nStart - 1 >= 0) && IsNumber(house[nStart - 1]))
                    {
                        nStart--;
                    }
                    houseNumber = -1;
                    // int.TryParse sets 0 when the digit run overflows an int, replacing the -1
                    // set above.
                    int.TryParse(house.Substring(nStart, i - nStart + 1), out houseNumber);
                    // Takes the first letter anywhere after the digits, so "7 b" gives 'b'.
                    while (i + 1 < house.Length)
                    {
                        i++;
                        if (IsLetter(house[i]))
                        {
                            houseLetter = house[i];
                            break;
                        }
                    }
                    // Cuts the string just before the number, so only what came before it is
                    // checked for a range.
                    house = house.Remove(nStart);

                    if ((house != "") && (house.Contains("-")))
                    {
                        // Drops the last hyphen and anything after it, leaving the text that holds
                        // the range start.
                        house = house.Remove(house.LastIndexOf('-'));

                        for (int j = house.Length - 1; j >= 0; j--)
                        {
                            if (IsNumber(house[j]))
                            {
                                int kStart = j;
                                while ((kStart - 1 >= 0) && IsNumber(house[kStart - 1]))
                                {
                                    kStart--;
                                }
                                int kzwHouseNumber = -1;
                                int.TryParse(house.Substring(kStart, j - kStart + 1), out kzwHouseNumber);
                                if (kzwHouseNumber > -1)
                                {
                                    houseNumber = MiddleHouseNumber(houseNumber, kzwHouseNumber);
                                }
                                houseLetter = '\0';
                                house = house.Remove(kStart);
                                break;
                            }
                        }
                        // Once a hyphen was seen no further digits are searched, whether or not a
                        // start number was found.
                        break;
                    }


                    break;
                }
            }
            return;
        }
    }
}
